/*
 * Outfit piece asset, built on the generic piece base typed to outfit variants. It adds an
 * optional female icon, so the piece's own icon can differ by body type while each variant keeps
 * its own preview icon.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace ELLEDEX.CharacterCreation.Items
{
    [CreateAssetMenu(fileName = "CustomizationItem_REGION_PIECENAME_Piece", menuName = "Character Creation/Customization Items/Outfit/Piece")]
    public class OutfitCustomizationItemPiece_SO : GenericCharacterCustomizationItemPiece_SO<OutfitCustomizationItemVariant_SO>
    {
        [SerializeField] bool m_bIsGendered;
        [SerializeField] AssetReferenceSprite m_previewIconFemaleRef;

        /// <summary>
        /// Gendered pieces label their default icon as the male one, since the female icon is
        /// stored in a separate field.
        /// </summary>
        protected override string strDefaultIconName => m_bIsGendered ? "Preview Icon Male" : base.strDefaultIconName;

        /// <summary>
        /// Non-gendered pieces return the base icon for any body type. Gendered ones return it for
        /// Male and the female icon for Female, and throw for any other body type.
        /// </summary>
        public override AssetReferenceSprite GetIconRef(BodyType _eBodyType)
        {
            if (!m_bIsGendered) return m_iconRef;
            switch (_eBodyType)
            {
                case BodyType.Male: return m_iconRef;
                case BodyType.Female: return m_previewIconFemaleRef;
                default: throw new System.NotImplementedException();
            }
        }
    }
}
