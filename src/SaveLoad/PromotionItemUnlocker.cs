namespace ELLEDEX.SaveLoad
{
	/// <summary>
	/// Answers whether a promotion item is unlocked. Promotion items are unlocked only by a
	/// store/platform entitlement, which is a purchase check. No platform store is reachable in this
	/// build, so no entitlement is ever granted and every promotion item stays locked.
	/// </summary>
	public class PromotionItemUnlocker
	{
		#region Member Methods
		/// <summary>
		/// Whether the platform store has granted the entitlement for the promotion item with the
		/// given guid. Always false here: there is no platform store to grant one.
		/// </summary>
		public bool bIsPromotionItemUnlocked(string _strGuid)
		{
			// The entitlement check stays in force; without a store nothing grants one.
			return false;
		}
		#endregion Member Methods
	}
}
