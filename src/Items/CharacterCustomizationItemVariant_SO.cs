/*
 * Abstract ScriptableObject base for a single selectable customization variant. Each variant
 * carries a piece type, style tags, a display name, a preview icon and a GUID. bIsAvailable
 * decides, per customization context, whether the variant may be offered. It checks either the
 * promotion unlocker in the save system or the character creator's unlock record, both keyed by
 * strGuid.
 */
using LB_Utility.Extensions;
using LB_Utility.Unity;
using ELLEDEX.SaveLoad;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;

namespace ELLEDEX.CharacterCreation.Items
{
    /// <summary>
    /// Serializable typed Addressables reference, so other assets (such as achievement rewards) can
    /// point at variant assets by GUID.
    /// </summary>
    [System.Serializable]
    public class CustomizationItemVariantAssetReference : AssetReferenceT<CharacterCustomizationItemVariant_SO>
    {
        public CustomizationItemVariantAssetReference(string guid) : base(guid) { }
    }

    public abstract class CharacterCustomizationItemVariant_SO : ScriptableObject, IAssetGuidProvider, ICharacterCustomizationGridItem, IPromotionItem
    {
        [SerializeField] CustomizationPieceType m_eType = CustomizationPieceType.Default;
        [SerializeField] CustomizationStyleTag m_eStyleTags = CustomizationStyleTag.Stylish;
        [SerializeField] string m_strName;
        [SerializeField] LocalizedString m_localizedName;
        [SerializeField] protected AssetReferenceSprite m_previewIconRef;
        [SerializeField] string m_strGUID;

        protected virtual string strDefaultIconName => "Preview Icon";

        public string strDisplayName => m_localizedName.IsEmpty ? (m_strName.IsNullOrEmpty() ? name : m_strName) : m_localizedName.GetLocalizedString();

        public CustomizationPieceType eType => m_eType;
        public CustomizationStyleTag eStyleTags => m_eStyleTags;
        public string strGuid { get => m_strGUID; set => m_strGUID = value; }
        public bool bIsVariant => true;

        /// <summary>
        /// Each context has its own availability rule: the editor test scene allows everything.
        /// </summary>
        public bool bIsAvailable(CharacterCustomizationContext _eCurrentCustomizationContext)
        {
            switch (_eCurrentCustomizationContext)
            {
                case CharacterCustomizationContext.EditorTestScene:
                    return true;

                case CharacterCustomizationContext.CharacterCreation:
                    return bIsAvailableInCreation();

                case CharacterCustomizationContext.IngameCustomization:
                    // In game, Default variants are always available; any other type needs its
                    // GUID unlocked in the character creator.
                    return m_eType == CustomizationPieceType.Default || m_eType != CustomizationPieceType.Default && CharacterCreator.bIsNonDefaultPieceUnlocked(strGuid);

                // Any context without a case here throws, so a new context value needs a case.
                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// During character creation, Default variants are always allowed, and Promotion variants
        /// only once the promotion unlocker reports their GUID. Any other type returns false here,
        /// even if it is unlocked for in-game use.
        /// </summary>
        private bool bIsAvailableInCreation()
        {
            return m_eType == CustomizationPieceType.Default 
            || m_eType == CustomizationPieceType.Promotion && SaveLoadManager.Instance.PromotionItemUnlocker.bIsPromotionItemUnlocked(strGuid);
        }

        public virtual AssetReferenceSprite GetIconRef(BodyType _eBodyType)
        {
            return m_previewIconRef;
        }
    }
}
