/*
 * A ScriptableObject asset holds the item catalogues for character creation (body types, idle
 * poses, faces, hair, accessories, clothing), scale ranges, and a skin colour texture.
 * InitializeStatics copies the ranges and texture into static state, and only its first call has
 * any effect. Static helpers then turn normalized slider values into absolute body and head sizes
 * and into a skin colour sampled from the texture. The category methods return a random variant
 * that is available in a given context, either straight from a variant array or by first choosing
 * a random piece that has available variants.
 */
using System;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;

using LB_Utility.Extensions;
using ELLEDEX.CharacterCreation.Items;

namespace ELLEDEX.CharacterCreation
{
    /// <summary>
    /// Lets the asset be created from the editor's Create menu; the file name prefix is filled in
    /// by default.
    /// </summary>
    [CreateAssetMenu(fileName = "CharacterCustomizationItems_", menuName = "Character Creation/Customization Item Container")]
    public class CharacterCustomizationItemContainer : ScriptableObject
    {
        #region Delegates

        public delegate bool CustomizationItemVariantPredicate(CharacterCustomizationItemVariant_SO _customizationItemVariant);

        #endregion

        #region Serialized Fields

        [SerializeField] private BodyTypeCustomizationItemData[] m_arBodyTypes;
        [SerializeField] private IdlePoseCustomizationItemVariant_SO[] m_arIdlePoses;

        [SerializeField] private Texture m_skinColorTexture;

        /// <summary>
        /// Each range stores its lower bound in x and its upper bound in y, and a relative slider
        /// value from 0 to 1 is lerped between them.
        /// </summary>
        [SerializeField] private Vector2 m_v2HeightRange = new Vector2(0.95f, 1.05f);
        /// <summary>
        /// InitializeStatics copies this into the static body width range, while m_v2HeightRange
        /// becomes the body height range.
        /// </summary>
        [SerializeField] private Vector2 m_v2ThiccnessRange = new Vector2(0.925f, 1.075f);

        [SerializeField] private Vector2 m_v2HeadWidthRange = new Vector2(0.95f, 1.05f);
        [SerializeField] private Vector2 m_v2HeadHeightRange = new Vector2(0.925f, 1.075f);

        [SerializeField] private FaceCustomizationItemData[] m_arFaces;
        [SerializeField] private TextureArrayCustomizationItemPiece_SO[] m_arFaceDetails;
        [SerializeField] private TextureArrayCustomizationItemVariant_SO[] m_arEyebrows;

        [SerializeField] private HairstyleCustomizationItemData[] m_arHairstyles;
        [SerializeField] private FaceAccessoryCustomizationItemPiece_SO[] m_arFaceAccessories;
        [SerializeField] private GlassesCustomizationItemPiece_SO[] m_arGlasses;
        [SerializeField] private TextureArrayCustomizationItemPiece_SO[] m_arMakeup;

        [SerializeField] private OutfitCustomizationItemPiece_SO[] m_arWristAccessories;
        [SerializeField] private OutfitCustomizationItemPiece_SO[] m_arTorsoClothing;
        [SerializeField] private OutfitCustomizationItemPiece_SO[] m_arLegClothing;
        [SerializeField] private OutfitCustomizationItemPiece_SO[] m_arFootClothing;
        [SerializeField] private OutfitCustomizationItemPiece_SO[] m_arNeckAccessories;

        #endregion

        #region Static Fields

        /// <summary>
        /// These defaults stay in effect until InitializeStatics overwrites them; the head defaults
        /// here are narrower than the serialized head defaults.
        /// </summary>
        public static Vector2 v2BodyWidthRange { get; private set; } = new Vector2(0.925f, 1.075f);
        public static Vector2 v2BodyHeightRange { get; private set; } = new Vector2(0.95f, 1.05f);

        public static Vector2 v2HeadWidthRange { get; private set; } = new Vector2(0.97f, 1.03f);
        public static Vector2 v2HeadHeightRange { get; private set; } = new Vector2(0.95f, 1.05f);

        /// <summary>
        /// Set only while empty, so the first Texture2D it receives stays in use for every later
        /// lookup.
        /// </summary>
        private static Texture2D s_skinColorTexture2D;

        #endregion


        /// <summary>
        /// These return the serialized arrays themselves, so a caller that changes an element
        /// changes the asset's data.
        /// </summary>
        public  FaceCustomizationItemData[] arFaces => m_arFaces;
        public TextureArrayCustomizationItemPiece_SO[] arFaceDetails => m_arFaceDetails;
        public TextureArrayCustomizationItemVariant_SO[] arEyebrows => m_arEyebrows;
        public BodyTypeCustomizationItemData[] arBodyTypes => m_arBodyTypes;
        public IdlePoseCustomizationItemVariant_SO[] arIdlePoses => m_arIdlePoses;

        public HairstyleCustomizationItemData[] arHairstyles => m_arHairstyles;
        public FaceAccessoryCustomizationItemPiece_SO[] arFaceAccessories => m_arFaceAccessories;
        public GlassesCustomizationItemPiece_SO[] arGlasses => m_arGlasses;
        public TextureArrayCustomizationItemPiece_SO[] arMakeup => m_arMakeup;

        public OutfitCustomizationItemPiece_SO[] arWristAccessories => m_arWristAccessories;
        public OutfitCustomizationItemPiece_SO[] arTorsoClothing => m_arTorsoClothing;
        public OutfitCustomizationItemPiece_SO[] arLegClothing => m_arLegClothing;
        public OutfitCustomizationItemPiece_SO[] arFootClothing => m_arFootClothing;
        public OutfitCustomizationItemPiece_SO[] arNeckAccessories => m_arNeckAccessories;


        #region Interface

        /// <summary>
        /// The flag is static, so once one container has initialized, calling InitializeStatics on
        /// any other container does nothing and its ranges are never applied.
        /// </summary>
        private static bool s_bInitializedStatics = false;
        internal void InitializeStatics()
        {
            if (s_bInitializedStatics) return;

            v2BodyWidthRange = m_v2ThiccnessRange;
            v2BodyHeightRange = m_v2HeightRange;

            v2HeadWidthRange = m_v2HeadWidthRange;
            v2HeadHeightRange = m_v2HeadHeightRange;

            SetSkinColorTexture(m_skinColorTexture);

            s_bInitializedStatics = true;
        }
        public static void SetSkinColorTexture(Texture _skinColorTexture)
        {
            // A non-null cached texture is never replaced. A null argument leaves the cache as it
            // is, so a later call can still fill it.
            if (s_skinColorTexture2D != null || _skinColorTexture == null) return;

            // If the texture is not a Texture2D, the cast yields null and the cache stays empty.
            s_skinColorTexture2D = _skinColorTexture as Texture2D;
        }

        internal static Color GetSkinColor(Vector2 _v2RelativeSliderValues) => GetSkinColor(_v2RelativeSliderValues.x, _v2RelativeSliderValues.y);
        /// <summary>
        /// Without a texture the result is black. Otherwise the 0..1 slider values are scaled to
        /// pixel indices 0..size-1 and truncated; for example, x 0.5 on a 256-wide texture gives
        /// (int)127.5 = 127.
        /// </summary>
        internal static Color GetSkinColor(float _fRelativeSliderX, float _fRelativeSliderY)
        {
            if (s_skinColorTexture2D == null) return Color.black;

            return s_skinColorTexture2D.GetPixel((int)(_fRelativeSliderX * (s_skinColorTexture2D.width - 1)), (int)(_fRelativeSliderY * (s_skinColorTexture2D.height - 1)));
        }

        internal static Vector2 v2GetAbsoluteBodySize(Vector2 _v2RelativeBodySize) => v2GetAbsoluteBodySize(_v2RelativeBodySize.x, _v2RelativeBodySize.y);
        /// <summary>
        /// The width factor is multiplied by the height, so taller bodies widen with it. With the
        /// defaults and input (1, 0.5), the height is lerp(0.95, 1.05, 0.5) = 1.0 and the width is
        /// 1.075 × 1.0 = 1.075. Mathf.Lerp clamps t to 0..1, so out-of-range sliders stop at the
        /// bounds.
        /// </summary>
        internal static Vector2 v2GetAbsoluteBodySize(float _fRelativeWidth, float _fRelativeHeight)
        {
            float   fHeight = Mathf.Lerp(v2BodyHeightRange.x, v2BodyHeightRange.y, _fRelativeHeight);
            return new Vector2(
                Mathf.Lerp(v2BodyWidthRange.x, v2BodyWidthRange.y, _fRelativeWidth) * fHeight,
                fHeight);
        }
        internal static Vector2 v2GetAbsoluteHeadSize(Vector2 _v2RelativeHeadSize) => v2GetAbsoluteHeadSize(_v2RelativeHeadSize.x, _v2RelativeHeadSize.y);
        /// <summary>
        /// Same scheme as the body: with the default ranges, (0, 0) gives a height of 0.95 and a
        /// width of 0.97 × 0.95 = 0.9215.
        /// </summary>
        internal static Vector2 v2GetAbsoluteHeadSize(float _fRelativeWidth, float _fRelativeHeight)
        {
            float   fHeight = Mathf.Lerp(v2HeadHeightRange.x, v2HeadHeightRange.y, _fRelativeHeight);
            return new Vector2(
                Mathf.Lerp(v2HeadWidthRange.x, v2HeadWidthRange.y, _fRelativeWidth) * fHeight,
                fHeight);
        }

        /// <summary>
        /// The result is converted with "as T", so a T that does not match the stored variant type
        /// returns null, just as an empty or unavailable catalogue does. FaceDetails is chosen in
        /// two stages: first a piece, then one of its variants. A category that is not listed
        /// throws NotImplementedException.
        /// </summary>
        internal T GetRandomAvailableHeadBaseVariant<T>(HeadBaseCategory _eCategory, CharacterCustomizationContext _eContext) where T : CharacterCustomizationItemVariant_SO
        {
            return _eCategory switch
            {
                HeadBaseCategory.FaceArchetype  => GetRandomAvailableVariant(m_arFaces, _eContext) as T,
                HeadBaseCategory.FaceDetails    => GetRandomAvailableVariant(GetRandomAvailableCustomizationItemPiece(m_arFaceDetails, _eContext)?.arItemVariants, _eContext) as T,
                HeadBaseCategory.EyebrowType    => GetRandomAvailableVariant(m_arEyebrows, _eContext) as T,

                _ => throw new NotImplementedException(),
            };
        }
        /// <summary>
        /// Both body base categories draw directly from flat variant arrays, with no piece stage.
        /// </summary>
        internal T GetRandomAvailableBodyBaseVariant<T>(BodyBaseCategory _eCategory, CharacterCustomizationContext _eContext) where T : CharacterCustomizationItemVariant_SO
        {
            return _eCategory switch
            {
                BodyBaseCategory.BodyArchetype  => GetRandomAvailableVariant(m_arBodyTypes, _eContext) as T,
                BodyBaseCategory.IdlePose       => GetRandomAvailableVariant(m_arIdlePoses, _eContext) as T,

                _ => throw new NotImplementedException(),
            };
        }

        /// <summary>
        /// Hairstyle draws from a flat array. The other three categories first choose a piece, and
        /// the null-conditional access passes a null variant array through when no piece qualifies,
        /// which makes the result default.
        /// </summary>
        internal T GetRandomAvailableHeadStyleVariant<T>(HeadStyleCategory _eCategory, CharacterCustomizationContext _eContext) where T : CharacterCustomizationItemVariant_SO
        {
            return _eCategory switch
            {
                HeadStyleCategory.Hairstyle     => GetRandomAvailableVariant(m_arHairstyles, _eContext) as T,
                HeadStyleCategory.FaceAccessory => GetRandomAvailableVariant(GetRandomAvailableCustomizationItemPiece(m_arFaceAccessories, _eContext)?.arItemVariants, _eContext) as T,
                HeadStyleCategory.Glasses       => GetRandomAvailableVariant(GetRandomAvailableCustomizationItemPiece(m_arGlasses, _eContext)?.arItemVariants, _eContext) as T,
                HeadStyleCategory.Makeup        => GetRandomAvailableVariant(GetRandomAvailableCustomizationItemPiece(m_arMakeup, _eContext)?.arItemVariants, _eContext) as T,

                _ => throw new NotImplementedException(),
            };
        }
        /// <summary>
        /// Every clothing category uses the two-stage piece-then-variant selection, so the result
        /// is null when no piece has an available variant in the context.
        /// </summary>
        internal T GetRandomAvailableBodyStyleVariant<T>(BodyStyleCategory _eCategory, CharacterCustomizationContext _eContext) where T : CharacterCustomizationItemVariant_SO
        {
            return _eCategory switch
            {
                BodyStyleCategory.TorsoClothing => GetRandomAvailableVariant(GetRandomAvailableCustomizationItemPiece(m_arTorsoClothing,    _eContext)?.arItemVariants, _eContext) as T,
                BodyStyleCategory.WristAccessory=> GetRandomAvailableVariant(GetRandomAvailableCustomizationItemPiece(m_arWristAccessories, _eContext)?.arItemVariants, _eContext) as T,
                BodyStyleCategory.LegClothing   => GetRandomAvailableVariant(GetRandomAvailableCustomizationItemPiece(m_arLegClothing,     _eContext)?.arItemVariants, _eContext) as T,
                BodyStyleCategory.FootClothing  => GetRandomAvailableVariant(GetRandomAvailableCustomizationItemPiece(m_arFootClothing,    _eContext)?.arItemVariants, _eContext) as T,
                BodyStyleCategory.NeckAccessory => GetRandomAvailableVariant(GetRandomAvailableCustomizationItemPiece(m_arNeckAccessories, _eContext)?.arItemVariants, _eContext) as T,

                _ => throw new NotImplementedException(),
            };
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// A null or empty array gives null.
        /// </summary>
        private TData GetRandomAvailableCustomizationItemPiece<TData>(TData[] _array, CharacterCustomizationContext _eContext) where TData : CharacterCustomizationItemPiece_SO
        {
            if (_array == null || _array.Length == 0) return default(TData);

            // A single element is returned only if the Unity object check passes and the element
            // has available variants in the context; otherwise the result is null.
            if (_array.Length == 1) return _array[0] && _array[0].bHasAnyAvailableItemVariants(_eContext) ? _array[0] : null;

            // With two or more pieces, those without available variants are filtered out and the
            // GetRandomElement extension picks from what remains.
            return _array.Where(x => x.bHasAnyAvailableItemVariants(_eContext)).GetRandomElement();
        }
        /// <summary>
        /// Same pattern as the piece helper, but each variant's availability is checked directly
        /// with bIsAvailable.
        /// </summary>
        private T GetRandomAvailableVariant<T>(T[] _arVariants, CharacterCustomizationContext _eContext) where T : CharacterCustomizationItemVariant_SO
        {
            if (_arVariants == null || _arVariants.Length == 0) return default(T);

            if (_arVariants.Length == 1) return _arVariants[0] && _arVariants[0].bIsAvailable(_eContext) ? _arVariants[0] : default(T);

            // Only variants available in the context take part in the random pick.
            return _arVariants.Where(x => x.bIsAvailable(_eContext)).GetRandomElement();
        }

        #endregion
    }
}
