using UnityEngine;

namespace ELLEDEX.Achievements
{
	/// <summary>
	/// A reward an achievement grants.
	/// </summary>
	public abstract class AchievementRewardBase_SO : ScriptableObject
	{
		/// <summary>
		/// Display name of the reward.
		/// </summary>
		public abstract string strGetName();

		/// <summary>
		/// Grants the reward to the player.
		/// </summary>
		public abstract void UnlockReward();
	}
}
