/*
 * Face variant that references a customizable face asset and the resting facial expressions that
 * go with it. A random resting face can be drawn from those that pass a caller-supplied predicate.
 */
using LB_Utility.Extensions;
using ELLEDEX.CharacterCreation.Character;
using System.Linq;
using UnityEngine;

namespace ELLEDEX.CharacterCreation.Items
{
    [CreateAssetMenu(fileName = "FaceCustomizationItem_", menuName = "Character Creation/Customization Items/Face")]
    public class FaceCustomizationItemData : CharacterCustomizationItemVariant_SO
    {
        [SerializeField] CustomizableFaceAssetReference m_faceRef;
        [SerializeField] FacialExpressionCustomizationItemData[] m_arRestingFaces;

        public CustomizableFaceAssetReference FaceRef => m_faceRef;
        public FacialExpressionCustomizationItemData[] arRestingFaces => m_arRestingFaces;

        /// <summary>
        /// Filters the resting faces through the predicate first, so only faces that pass it can be
        /// picked, then takes a random element of the result.
        /// </summary>
        internal FacialExpressionCustomizationItemData GetRandomRestingFace(CharacterCustomizationItemContainer.CustomizationItemVariantPredicate _predicate)
        {
            return m_arRestingFaces.Where(x => _predicate.Invoke(x)).GetRandomElement();
        }
    }
}
