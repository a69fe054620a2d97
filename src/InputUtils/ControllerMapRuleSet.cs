namespace ELLEDEX.InputUtils
{
	/// <summary>
	/// The controller-map rule sets that can be applied to all players.
	/// </summary>
	public enum ControllerMapRuleSet
	{
		MenusAndOverlays,
		CharacterLibraryCamFocused
	}
}
