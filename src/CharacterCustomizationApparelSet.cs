using ELLEDEX.CharacterCreation.Items;
using ELLEDEX.PlayerProgression;
using LB_Utility.Unity;
using UnityEngine;

namespace ELLEDEX.CharacterCreation
{
	/// <summary>
	/// A distinct set of clothing which the user can unlock all at once.
	/// </summary>
	[CreateAssetMenu(fileName = "CustomizationItem_ApparelSet_SETNAME", menuName = "Character Creation/Apparel Set")]
	public class CharacterCustomizationApparelSet : ScriptableObject
	{
		//Required customization items.
		[SerializeField]
		private AssetGuidProviderReference<CharacterCustomizationItemVariant_SO>[] m_arApparelSetCustomizationItems;

		/// <summary>
		/// Whether or not all of the customization pieces we require are unlocked.
		/// </summary>
		public bool bIsSetUnlocked()
		{
			// An empty or unassigned set array gives true for an empty set. A null array throws.
			for (int iCustomizationItem = 0; iCustomizationItem < m_arApparelSetCustomizationItems.Length; iCustomizationItem++)
			{
				//If any one is locked, then we need to return false.
				if (!ProgressionSaveData.bIsNonDefaultCustomizationPieceUnlocked(m_arApparelSetCustomizationItems[iCustomizationItem].strGUID))
				{
					// This returns at the first locked piece, so the set counts as unlocked only
					// if every piece is.
					return false;
				}
			}

			//If we made it here, then all customization pieces are unlocked.
			return true;
		}
	}
}
