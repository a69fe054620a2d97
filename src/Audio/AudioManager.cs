using LB_Utility.Singletons;
using UnityEngine;

namespace ELLEDEX.Audio
{
	/// <summary>
	/// Singleton giving access to the game's audio configuration.
	/// </summary>
	public class AudioManager : MonoBehaviourSingleton<AudioManager>
	{
		#region Configuration
		[SerializeField] private AudioConstants m_audioConstants;
		#endregion Configuration

		#region Member Properties
		/// <summary>
		/// The sound effects the game plays from code.
		/// </summary>
		public AudioConstants AudioConstants => m_audioConstants;
		#endregion Member Properties
	}
}
