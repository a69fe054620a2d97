/*
 * Abstract ScriptableObject base for a customization piece, which groups item variants into one
 * selectable entry. Subclasses supply the variant arrays and answer the per-context availability
 * queries. This base holds the shared name, localized name, icon reference and asset GUID.
 */
using LB_Utility.Extensions;
using LB_Utility.Unity;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;

namespace ELLEDEX.CharacterCreation.Items
{
    public abstract class CharacterCustomizationItemPiece_SO : ScriptableObject, IAssetGuidProvider, ICharacterCustomizationGridItem
    {
        [SerializeField] string m_strName;
        [SerializeField] LocalizedString m_localizedName;
        [SerializeField] protected AssetReferenceSprite m_iconRef;
        [SerializeField] string m_strGUID;

        public abstract CharacterCustomizationItemVariant_SO[] arItemVariants { get; }
        public abstract ICharacterCustomizationGridItem[] arICharacterCustomizationGridItems { get; }
        /// <summary>
        /// This counts entries without checking availability in any context; use
        /// bHasAnyAvailableItemVariants to check availability.
        /// </summary>
        public bool bHasAnyItemVariants => this.arICharacterCustomizationGridItems.Length != 0;

        public abstract bool bContainsVariant(CharacterCustomizationItemVariant_SO _itemVariantSO);
        public abstract bool bHasAtLeastTwoAvailableItemVariants(CharacterCustomizationContext _eContext);
        public abstract bool bHasAnyAvailableItemVariants(CharacterCustomizationContext _eContext);
        public abstract CharacterCustomizationItemVariant_SO GetFirstAvailableItemVariant(CharacterCustomizationContext _eContext);
        public abstract bool bIsAvailable(CharacterCustomizationContext _eContext);

        protected virtual string strDefaultIconName => "Preview Icon";

        public string strGuid { get => m_strGUID; set => m_strGUID = value; }
        /// <summary>
        /// Fallback order: a non-empty localized string wins, then the serialized name, then the
        /// asset name. For example, with no localized entry and an empty m_strName, the asset's own
        /// name is shown.
        /// </summary>
        public string strDisplayName => m_localizedName.IsEmpty ? (m_strName.IsNullOrEmpty() ? name : m_strName) : m_localizedName.GetLocalizedString();
        /// <summary>
        /// A piece always reports false; variant assets report true, so a grid can tell the two
        /// apart.
        /// </summary>
        public bool bIsVariant => false;

        /// <summary>
        /// The base returns the same icon for every body type; gendered pieces override this.
        /// </summary>
        public virtual AssetReferenceSprite GetIconRef(BodyType _eBodyType)
        {
            return m_iconRef;
        }
    }
}
