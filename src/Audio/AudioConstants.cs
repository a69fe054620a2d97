using UnityEngine;

namespace ELLEDEX.Audio
{
	/// <summary>
	/// The sound effects the game plays from code.
	/// </summary>
	public class AudioConstants : ScriptableObject
	{
		#region Configuration
		[SerializeField] private AudioClip m_playerTeleportLeaveSfx;
		#endregion Configuration

		#region Member Properties
		/// <summary>
		/// Played when a player teleports away.
		/// </summary>
		public AudioClip PlayerTeleportLeaveSfx => m_playerTeleportLeaveSfx;
		#endregion Member Properties
	}
}
