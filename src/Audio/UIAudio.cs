using LB_Utility.Singletons;
using UnityEngine;

namespace ELLEDEX.Audio
{
	/// <summary>
	/// Singleton, created on first use, that plays interface sounds on its own AudioSource.
	/// </summary>
	public class UIAudio : MonoBehaviourSingletonLazy<UIAudio>
	{
		#region Member Fields
		private AudioSource m_audioSource;
		#endregion Member Fields

		#region Member Methods
		protected override void Awake()
		{
			// The source exists before the instance is registered, so instance-created listeners
			// can already play sounds.
			m_audioSource = gameObject.AddComponent<AudioSource>();
			base.Awake();
		}

		/// <summary>
		/// Plays the clip once on the interface AudioSource.
		/// </summary>
		public static void PlayOneShot(AudioClip _clip)
		{
			Instance.m_audioSource.PlayOneShot(_clip);
		}
		#endregion Member Methods
	}
}
