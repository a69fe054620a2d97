namespace ELLEDEX.SaveLoad
{
	/// <summary>
	/// An item that a store/platform promotion entitlement unlocks, identified by its asset guid.
	/// </summary>
	public interface IPromotionItem
	{
		/// <summary>
		/// Asset guid of the item.
		/// </summary>
		string strGuid { get; }
	}
}
