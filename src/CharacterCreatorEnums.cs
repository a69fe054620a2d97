/*
 * Shared enums and two small interfaces for character customization: the customization modes and
 * the categories within each, body areas for camera focus, the ways a session can finish, where
 * customization runs, body types, a camera anchor setter and a despawn completion callback.
 */
namespace ELLEDEX.CharacterCreation
{
	public enum CharacterCustomizationMode
	{
		None, BodyBase, HeadBase, BodyStyle, HeadStyle
	}

	public enum BodyBaseCategory
	{
		BodyArchetype,
		BodyShape,
		SkinColor,
		HeadShape,
		IdlePose,
		/// <summary>
		/// None comes last in each category enum, so its value, 5, equals the number of real
		/// categories.
		/// </summary>
		None
	}

	public enum HeadBaseCategory
	{
		FaceArchetype,
		RestingFace,
		FaceDetails,
		EyeColor,
		EyebrowType,
		None
	}

	public enum BodyStyleCategory
	{
		TorsoClothing,
		WristAccessory,
		LegClothing,
		FootClothing,
		NeckAccessory,
		None
	}

	public enum HeadStyleCategory
	{
		Hairstyle,
		FaceAccessory,
		Glasses,
		HairColor,
		Makeup,
		None
	}

	public enum BodyArea
	{
		Whole, Head, UpperBody, LowerBody, Feet
	}

	public enum FinishCustomizationMode
	{
		RevertChanges,
		SaveToLibrary,
		SaveAndPlay
	}

	public enum CharacterCustomizationContext
	{
		EditorTestScene, CharacterCreation, IngameCustomization
	}

	public enum BodyType
	{
		Male,
		Female
	}
	
	public interface ICharacterCreatorCamera
	{
		void ISetCameraAnchor(UnityEngine.Transform _tAnchor);
	}
	
	public interface IAnimatedDespawnBehavior
	{
		void FinishDespawn();
	}
}
