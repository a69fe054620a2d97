/*
 * Face accessory piece asset; all of its variant handling comes from the generic piece base typed
 * to face accessory variants.
 */
using UnityEngine;

namespace ELLEDEX.CharacterCreation.Items
{
    [CreateAssetMenu(fileName = "CustomizationItem_FaceAccessory_PIECENAME_Piece", menuName = "Character Creation/Customization Items/Face Accessory/Piece")]
    public class FaceAccessoryCustomizationItemPiece_SO : GenericCharacterCustomizationItemPiece_SO<FaceAccessoryCustomizationItemVariant_SO>
    {
    }
}
