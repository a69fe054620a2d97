namespace RewiredConsts
{
	/// <summary>
	/// The action id constants Rewired generates into the game. No action ids are generated here.
	/// </summary>
	public static class Actions
	{
	}
}
