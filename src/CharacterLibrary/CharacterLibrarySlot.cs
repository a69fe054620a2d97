/*
 * Holds one library character and moves it between anchors. The manager loads configurations into
 * it, which creates the character object on first use and destroys it when the configuration is
 * null, and moves it either instantly when there is no start anchor or step by step through
 * UpdateMoveToAnchor with progress from 0 to 1.
 */
using LB_Utility.Unity;
using ELLEDEX.Audio;
using UnityEngine;

namespace ELLEDEX.CharacterCreation.CharacterLibrary
{
	public class CharacterLibrarySlot : MonoBehaviour
	{
		#region Member Fields
		/// <summary>
		/// Start and target of the current move; a null start means the slot was placed directly.
		/// </summary>
		private Transform m_tMoveToAnchorStart;
		private Transform m_tMoveToAnchorTarget;
		#endregion Member Fields

		#region Member Properties
        public CustomizableLibraryCharacter LibraryCharacter { get; private set; }

        private CharacterCustomizationSaveData m_characterConfiguration;
        /// <summary>
        /// Anchor the slot stands at or is moving to; the manager compares it with the front anchor
        /// for pointer selection.
        /// </summary>
        internal int iAnchorIndex { get; private set; }
		#endregion Member Properties

		#region Member Methods
		
		/// <summary>
		/// An existing character object is reused for a new configuration, so browsing reloads
		/// characters instead of creating them again.
		/// </summary>
		internal void LoadCharacterConfiguration(CharacterCustomizationSaveData _configuration, CustomizableLibraryCharacter _customizableCharacterPrefab, CharacterCustomizationSaveData _defaultConfiguration)
		{
			m_characterConfiguration = _configuration;
			if (_configuration == null)
			{
				if (LibraryCharacter != null)
				{
					// Unity destroys the object only at the end of the frame, so the reference is
					// cleared now and a configuration given later in this frame gets a new character.
					Destroy(LibraryCharacter.gameObject);
					LibraryCharacter = null;
				}

				return;
			}
			
			if (LibraryCharacter == null)
			{
				LibraryCharacter = Instantiate(_customizableCharacterPrefab, transform);
				LibraryCharacter.m_librarySlot = this;
			}

			LibraryCharacter.CustomizableCharacter.LoadConfiguration(_configuration, false, _defaultConfiguration);
		}
		
		internal void ShowCharacter(bool _bShow)
		{
			if (LibraryCharacter == null)
			{
				return;
			}
			
			LibraryCharacter.gameObject.SetActive(_bShow);
			// Showing re-applies the stored configuration's idle pose.
			if (_bShow && m_characterConfiguration != null)
			{
				LibraryCharacter.CustomizableCharacter.SetIdlePose(m_characterConfiguration.IdlePose, false);
			}
		}
		
		internal void MoveToAnchor(Transform _tStart, Transform _tTarget, int _iAnchorIndex)
		{
			iAnchorIndex = _iAnchorIndex;
			m_tMoveToAnchorStart = _tStart;
			m_tMoveToAnchorTarget = _tTarget;
			
			if (m_tMoveToAnchorStart == null)
			{
				transform.SetPositionAndRotation(_tTarget.position, _tTarget.rotation);
			}
		}
		
		internal void UpdateMoveToAnchor(float _fProgress)
		{
			// Reads both anchors' current transforms on each call; progress 0 gives the start pose
			// and 1 the target pose.
			Vector3 v3Position = Vector3.Lerp(m_tMoveToAnchorStart.position, m_tMoveToAnchorTarget.position, _fProgress);
			Quaternion qRotation = Quaternion.Lerp(m_tMoveToAnchorStart.rotation, m_tMoveToAnchorTarget.rotation, _fProgress);
			
			transform.SetPositionAndRotation(v3Position, qRotation);
		}
		#endregion Member Methods
	}
}
