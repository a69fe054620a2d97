/*
 * Glasses piece asset whose variants are glasses variants; all behaviour comes from the generic
 * piece base.
 */
using UnityEngine;

namespace ELLEDEX.CharacterCreation.Items
{
    [CreateAssetMenu(fileName = "CustomizationItem_Glasses_PIECENAME_Piece", menuName = "Character Creation/Customization Items/Glasses/Piece")]
    public class GlassesCustomizationItemPiece_SO : GenericCharacterCustomizationItemPiece_SO<GlassesCustomizationItemVariant_SO>
    {

    }
}
