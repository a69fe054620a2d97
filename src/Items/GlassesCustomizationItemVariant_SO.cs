/*
 * Glasses variant that holds only an Addressables reference to the glasses prefab to spawn.
 */
using LB_Utility.Unity;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace ELLEDEX.CharacterCreation.Items
{
    [CreateAssetMenu(fileName = "CustomizationItem_Glasses_PIECENAME_Variant_VARIANTNAME", menuName = "Character Creation/Customization Items/Glasses/Variant")]
    public class GlassesCustomizationItemVariant_SO : CharacterCustomizationItemVariant_SO
    {
        [SerializeField] AssetReferenceGameObject m_glassesRef;

        public AssetReferenceGameObject GlassesRef => m_glassesRef;
    }
}
