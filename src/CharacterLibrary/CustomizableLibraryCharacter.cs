/*
 * Wraps the customizable character shown in a library slot with pointer highlighting and a despawn
 * effect. Each loaded configuration schedules a refresh of the highlight's renderer targets one
 * frame later and looks up the animator's despawn behaviour. One static hovered character is
 * tracked, so only one is highlighted through SetPointerOverCharacter at a time;
 * PlayTeleportAnimation sets the animator trigger and FinishDespawn ends with a sound and
 * particles.
 */
using System;
using System.Collections;
using LB_Utility.Singletons;
using LB_Utility.Unity;
using LB_Utility.Unity.Extensions;
using ELLEDEX.Audio;
using HighlightPlus;
using UnityEngine;

namespace ELLEDEX.CharacterCreation.CharacterLibrary
{
	/// <summary>
	/// Customizable character shown in a slot of the character library.
	/// </summary>
	public class CustomizableLibraryCharacter : MonoBehaviour, IAnimatedDespawnBehavior
	{
		#region Configuration
		[SerializeField] private Character.CustomizableCharacter m_customizableCharacter = null;
		[SerializeField] private HighlightEffect m_highlightEffect = null;
		[SerializeField] private Collider m_pointerCollider = null;
		[SerializeField] private ParticleSystem m_vfxDespawn = null;
		#endregion Configuration

		#region Member Fields
		public Character.CustomizableCharacter CustomizableCharacter => m_customizableCharacter;
		
		[NonSerialized] public CharacterLibrarySlot m_librarySlot; // it didn't work out with using the transform's parent directly
		
		/// <summary>
		/// Looked up on the animator after each configuration load and destroyed together with this
		/// object.
		/// </summary>
		private CharacterDespawnAnimatorSMB m_despawnSMB;
		#endregion Member Fields

		#region Member Properties
		/// <summary>
		/// Animator parameter name of the trigger parameter that needs to be enabled for the teleport animation to
		/// start.
		/// </summary>
		public static readonly int s_iTeleportAnimationParameter = Animator.StringToHash("triggerTeleport");

		/// <summary>
		/// Shared by all library characters and changed only through SetPointerOverCharacter.
		/// </summary>
		public static CustomizableLibraryCharacter PointerOverCharacter {get; private set;}

		private int m_iLayer;
		#endregion Member Properties

		#region Member Methods
		private void Awake()
		{
			m_customizableCharacter.OnConfigurationLoaded += ConfigurationLoaded;
		}

		private void OnDestroy()
		{
			if (m_customizableCharacter != null)
			{
				m_customizableCharacter.OnConfigurationLoaded -= ConfigurationLoaded;
			}

			Destroy(m_despawnSMB);
		}

        internal void EnablePointerTrigger(bool _bEnable)
        {
            // Disabling also drops the highlight, so a character that stops receiving pointer hits
            // does not stay outlined.
            m_pointerCollider.gameObject.CustomEnableCollider(_bEnable, ref m_iLayer, _bSetLayerOnSelfOnly: false);
            if(!_bEnable)
                m_highlightEffect.highlighted = false;
        }
        internal static void SetPointerOverCharacter(CustomizableLibraryCharacter _character)
        {
	        // Setting the same character again does nothing, so its highlight is not toggled.
	        if(PointerOverCharacter == _character)
		        return;

	        if(PointerOverCharacter != null)
		        PointerOverCharacter.SetHighlightEnabled(false);

	        PointerOverCharacter = _character;
	        
	        if(PointerOverCharacter != null)
		        PointerOverCharacter.SetHighlightEnabled(true);
        }
		
        public void SetHighlightEnabled(bool _bEnabled)
        {
	        m_highlightEffect.highlighted = _bEnabled;
        }

        private void ConfigurationLoaded(CharacterCustomizationSaveData obj)
        {
	        // HighlightEffect requires all children being instantiated
	        MonoBehaviourSingletonLazy<Coroutiner>.Instance.StartCoroutine(coroSetHighlightTargets());

	        m_despawnSMB = m_customizableCharacter.Animator.GetBehaviour<CharacterDespawnAnimatorSMB>();
	        if (m_despawnSMB != null)
	        {
		        m_despawnSMB.Initialize(this);
	        }
        }

        private IEnumerator coroSetHighlightTargets()
        {
	        // Waits one frame before collecting the renderers.
	        yield return null;
	        
	        m_highlightEffect.SetTargets(transform, GetComponentsInChildren<Renderer>());
        }

        public void PlayTeleportAnimation()
        {
	        m_customizableCharacter.Animator.SetTrigger(s_iTeleportAnimationParameter);
        }

        public void FinishDespawn()
        {
	        UIAudio.PlayOneShot(AudioManager.Instance.AudioConstants.PlayerTeleportLeaveSfx);
	        
	        // Detached with its world position kept, so it plays where the character stood and
	        // deactivating the character below cannot hide it.
	        m_vfxDespawn.transform.SetParent(null, true);
	        m_vfxDespawn.Play(true);
	        
	        m_customizableCharacter.gameObject.SetActive(false);
        }
        #endregion Member Methods
	}
}
