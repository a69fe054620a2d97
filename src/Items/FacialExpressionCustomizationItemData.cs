/*
 * Facial expression variant; applying it means using its AnimatorOverrideController to replace
 * clips on the character's animator.
 */
using LB_Utility.Unity;
using ELLEDEX.CharacterCreation.Character;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;

namespace ELLEDEX.CharacterCreation.Items
{
    [CreateAssetMenu(fileName = "FacialExpressionCustomizationItem_", menuName = "Character Creation/Customization Items/Facial Expressions")]
    public class FacialExpressionCustomizationItemData : CharacterCustomizationItemVariant_SO
    {
        [SerializeField] AnimatorOverrideController m_animatorOverride;

        public AnimatorOverrideController AnimatorOverride => m_animatorOverride;
    }
}
