/*
 * Applies a serialized customization save asset to a CustomizableCharacter once, in Start, passing
 * true, and does nothing if either reference is unset.
 */
using UnityEngine;

namespace ELLEDEX.CharacterCreation.Character
{
	public class AutoLoadCharacterConfiguration : MonoBehaviour
	{
		[SerializeField] private CustomizableCharacter m_customizableCharacter;
		
		[SerializeField] CharacterCustomizationSaveData m_loadConfig;

		void Start()
		{
			LoadConfig();
		}

		private void LoadConfig()
		{
			if (m_customizableCharacter == null || m_loadConfig == null)
			{
				return;
			}
			
			m_customizableCharacter.LoadConfiguration(m_loadConfig, true);
		}

		/// <summary>
		/// Only changes what gets loaded when called before Start runs.
		/// </summary>
		public void SetConfigExternal(CharacterCustomizationSaveData _loadConfig)
		{
			m_loadConfig = _loadConfig;
		}
	}
}
