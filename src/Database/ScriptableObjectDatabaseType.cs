namespace ELLEDEX.Database
{
	/// <summary>
	/// The kinds of ScriptableObject databases the game loads. The enum name is the Addressables key
	/// of the database asset.
	/// </summary>
	public enum ScriptableObjectDatabaseType
	{
		CharacterCustomization
	}
}
