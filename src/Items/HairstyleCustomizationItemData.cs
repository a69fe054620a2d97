/*
 * Hairstyle variant: a reference to the hair prefab component and a skin texture, both readable
 * only inside the assembly.
 */
using UnityEngine;

namespace ELLEDEX.CharacterCreation.Items
{
    [CreateAssetMenu(fileName = "HairstyleCustomizationItem_", menuName = "Character Creation/Customization Items/Hairstyle")]
    public class HairstyleCustomizationItemData : CharacterCustomizationItemVariant_SO
    {
        [SerializeField] HairCustomizationItemReference p_hairstyleRef;

        [SerializeField] Texture m_skinTexture;

        internal HairCustomizationItemReference HairstyleRef => p_hairstyleRef;
        internal Texture SkinTexture => m_skinTexture;
    }
}
