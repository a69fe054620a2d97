/*
 * Generic piece that stores a serialized array of one concrete variant type and implements every
 * abstract query of the piece base over that array. Availability is delegated to each variant's
 * bIsAvailable for the given context. A piece counts as available when at least one of its
 * variants is.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ELLEDEX.CharacterCreation.Items
{
    public class GenericCharacterCustomizationItemPiece_SO<T> : CharacterCustomizationItemPiece_SO where T : CharacterCustomizationItemVariant_SO
    {
        [SerializeField] T[] m_arItemVariants;

        public override CharacterCustomizationItemVariant_SO[] arItemVariants => m_arItemVariants;
        /// <summary>
        /// Array covariance lets the typed T[] be returned as the base-typed arrays without
        /// copying.
        /// </summary>
        public override ICharacterCustomizationGridItem[] arICharacterCustomizationGridItems => m_arItemVariants;

        public override bool bContainsVariant(CharacterCustomizationItemVariant_SO _itemVariantSO)
        {
            return m_arItemVariants.Contains(_itemVariantSO);
        }

        /// <summary>
        /// Stops as soon as a second available variant is found. For availability [false, true,
        /// true], the count reaches 2 at index 2 and the method returns true without reading
        /// further.
        /// </summary>
        public override bool bHasAtLeastTwoAvailableItemVariants(CharacterCustomizationContext _eContext)
        {
            int iAvailableCount = 0;
            for (int i = 0; i < m_arItemVariants.Length; i++)
            {
                if (m_arItemVariants[i].bIsAvailable(_eContext)) iAvailableCount++;
                if (iAvailableCount >= 2) return true;
            }
            return false;
        }

        public override bool bHasAnyAvailableItemVariants(CharacterCustomizationContext _eContext)
        {
            return m_arItemVariants.Any(x => x.bIsAvailable(_eContext));
        }

        public override CharacterCustomizationItemVariant_SO GetFirstAvailableItemVariant(CharacterCustomizationContext _eContext)
        {
            // Returns null when no variant is available in this context.
            return m_arItemVariants.FirstOrDefault(x => x.bIsAvailable(_eContext));
        }

        public override bool bIsAvailable(CharacterCustomizationContext _eContext)
        {
            return this.bHasAnyAvailableItemVariants(_eContext);
        }
    }
}
