/*
 * Idle pose variant that supplies separate animation clips for in-game use, in-game use without a
 * wand, and the character creator. It also names the creator's animator state. When marked
 * gendered, it keeps a second preview icon and picks the icon by body type.
 */
using LB_Utility.Extensions;
using LB_Utility.Unity;
using ELLEDEX.CharacterCreation.Character;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;

namespace ELLEDEX.CharacterCreation.Items
{
    [CreateAssetMenu(fileName = "CustomizationItem_IdlePose_NAME", menuName = "Character Creation/Customization Items/Idle Pose")]
    public class IdlePoseCustomizationItemVariant_SO : CharacterCustomizationItemVariant_SO
    {
        [SerializeField] bool m_bIsGendered;
        [SerializeField] AssetReferenceSprite m_previewIconFemaleRef;
        [SerializeField] AnimationClip m_animClipIngame;
        [SerializeField] AnimationClip m_animClipIngameNoWand;
        [SerializeField] AnimationClip m_animClipCharacterCreator;
        [SerializeField] string m_strCreatorAnimationStateName;

        /// <summary>
        /// Gendered poses label their default icon as the male one, since the female icon is stored
        /// in a separate field.
        /// </summary>
        protected override string strDefaultIconName => m_bIsGendered ? "Preview Icon Male" : base.strDefaultIconName;

        public AnimationClip AnimClipIngame => m_animClipIngame;
        public AnimationClip AnimClipIngameNoWand => m_animClipIngameNoWand;
        internal AnimationClip AnimClipCharacterCreator => m_animClipCharacterCreator;
        internal string strCreatorAnimationStateName => m_strCreatorAnimationStateName;

        /// <summary>
        /// Non-gendered poses return the shared icon for any body type. Gendered ones return the
        /// shared icon for Male and the female icon for Female, and throw for any other body type.
        /// </summary>
        public override AssetReferenceSprite GetIconRef(BodyType _eBodyType)
        {
            if (!m_bIsGendered) return m_previewIconRef;
            switch (_eBodyType)
            {
                case BodyType.Male: return m_previewIconRef;
                case BodyType.Female: return m_previewIconFemaleRef;
                default: throw new System.NotImplementedException();
            }
        }
    }
}
