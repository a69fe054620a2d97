/*
 * Replaces animation clips on a character's animator override controller each time its
 * configuration loads. Awake subscribes to the OnConfigurationLoaded event and OnDestroy
 * unsubscribes. The handler turns the serialized clip pairs into key/value pairs for
 * ApplyOverrides.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.CharacterCreation.Character
{
	[System.Serializable]
	public class AnimationPair
	{
		public AnimationClip m_key;
		public AnimationClip m_override;
	}
	
	[RequireComponent(typeof(CustomizableCharacter))]
	public class CharacterOverrideAnimations : MonoBehaviour
	{
		[SerializeField] CustomizableCharacter m_character;
		[SerializeField] List<AnimationPair> m_liOverrides;

		private void OnDestroy()
		{
			if (m_character == null)
			{
				return;
			}
			
			// Removing a handler that Awake never added is a harmless no-op for C# events.
			m_character.OnConfigurationLoaded -= OnConfigurationLoaded;
		}

		void Awake()
		{
			// With no subscription on an empty or missing list, the handler never sees a null
			// list.
			if (m_character == null || m_liOverrides == null || m_liOverrides.Count == 0)
			{
				return;
			}
			
			m_character.OnConfigurationLoaded += OnConfigurationLoaded;
		}

		private void OnConfigurationLoaded(CharacterCustomizationSaveData obj)
		{
			List<KeyValuePair<AnimationClip, AnimationClip>> clipOverrides = new List<KeyValuePair<AnimationClip, AnimationClip>>();
			
			foreach (AnimationPair animationPair in m_liOverrides)
			{
				clipOverrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(animationPair.m_key, animationPair.m_override));
			}

			m_character.AnimatorOverrideControllerInstance.ApplyOverrides(clipOverrides);
		}
	}
}
