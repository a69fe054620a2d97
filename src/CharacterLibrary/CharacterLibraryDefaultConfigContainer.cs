/*
 * Holds two inspector-filled arrays of saved character configurations and returns a random one,
 * first choosing the male or female array with even odds.
 */
using UnityEngine;
using LB_Utility.Extensions;

namespace ELLEDEX.CharacterCreation.CharacterLibrary
{
	public class CharacterLibraryDefaultConfigContainer : ScriptableObject
	{
		[SerializeField]
		private CharacterCustomizationSaveData[] m_arMaleDefaultConfigs;
		[SerializeField]
		private CharacterCustomizationSaveData[] m_arFemaleDefaultConfigs;

		internal CharacterCustomizationSaveData GetRandomConfiguration()
		{
			if(Random.Range(0f, 1f) < 0.5f)
			{
				return m_arMaleDefaultConfigs.GetRandomElement();
			}
			else
			{
				return m_arFemaleDefaultConfigs.GetRandomElement();
			}
		}
	}
}
