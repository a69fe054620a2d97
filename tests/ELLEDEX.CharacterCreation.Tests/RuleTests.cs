/*
 * Checks the character-creation rules by driving a host session with text commands through Run,
 * then asserting on the replies, the spawned character objects and assets fetched from the session
 * database. Most tests first run "library MainMenu", and the tests that check refusals do so
 * before or around that step. The base class supplies the shared session, save folder, character
 * files, CreateCharacters and Restart. The two helpers at the top resolve item names to assets and
 * list the worn outfit objects.
 */
using System.IO;
using System.Linq;
using ELLEDEX.CharacterCreation.Character;
using ELLEDEX.CharacterCreation.CharacterLibrary;
using ELLEDEX.CharacterCreation.Host;
using ELLEDEX.CharacterCreation.Items;
using ELLEDEX.PlayerProgression;
using ELLEDEX.SaveLoad;
using UnityEngine;
using Xunit;

namespace ELLEDEX.CharacterCreation.Tests
{
	/// <summary>
	/// The rules the jobs rest on, related cases grouped.
	/// </summary>
	public class RuleTests : HostTestBase
	{
		/// <summary>
		/// Turns the display name into a GUID with GameAssets.strGuidOf and loads the typed asset
		/// from the session database.
		/// </summary>
		private T Item<T>(string _strName) where T : ScriptableObject => m_session.Assets.Database.GetScriptableObject<T>(GameAssets.strGuidOf(_strName));

		/// <summary>
		/// Sorted so that assertions do not depend on child order; the names carry "(Clone)"
		/// because the pieces are instantiated.
		/// </summary>
		private string[] arOutfitNames() => CharacterCreator.Instance.CustomizableCharacterInstance.GetComponentsInChildren<OutfitCustomizationItem>().Select(x => x.name).OrderBy(x => x).ToArray();

		/// <summary>
		/// Each row gives the context, whether the four pieces are unlocked first, and then the
		/// expected availability of T-Shirt, Leather Jacket, Rocket Boots and Star Glasses in that
		/// order. For example, in CharacterCreation even unlocked pieces stay unavailable except
		/// the T-Shirt, while in-game unlocks make all four available.
		/// </summary>
		[Theory]
		[InlineData(CharacterCustomizationContext.EditorTestScene, false, true, true, true, true)]
		[InlineData(CharacterCustomizationContext.CharacterCreation, false, true, false, false, false)]
		[InlineData(CharacterCustomizationContext.CharacterCreation, true, true, false, false, false)]
		[InlineData(CharacterCustomizationContext.IngameCustomization, false, true, false, false, false)]
		[InlineData(CharacterCustomizationContext.IngameCustomization, true, true, true, true, true)]
		public void AvailabilityFollowsContextPieceTypeAndUnlocks(CharacterCustomizationContext _eContext, bool _bUnlocked, bool _bDefault, bool _bBasic, bool _bSpecial, bool _bPromotion)
		{
			Run("library MainMenu");
			string[] arNames = { "T-Shirt", "Leather Jacket", "Rocket Boots", "Star Glasses" };
			// T-Shirt is unlocked too, yet the rows expect it available either way.
			if (_bUnlocked)
			{
				foreach (string strName in arNames)
				{
					ProgressionSaveData.UnlockNonDefaultCustomizationPiece(GameAssets.strGuidOf(strName));
				}
			}

			// Results keep the order of arNames so they line up with the expected array.
			bool[] arAvailable = arNames.Select(x => Item<CharacterCustomizationItemVariant_SO>(x).bIsAvailable(_eContext)).ToArray();

			Assert.Equal(new[] { _bDefault, _bBasic, _bSpecial, _bPromotion }, arAvailable);
		}

		[Fact]
		public void OutfitsHideWhatTheyOccludeAndGiveItBack()
		{
			Run("library MainMenu");
			Run("new");
			Run("set BodyArchetype Male");
			Run("set TorsoClothing T-Shirt");
			Run("set LegClothing Shorts");
			Run("set FootClothing Sneakers");
			Run("set NeckAccessory Scarf");
			// With the T-Shirt and Scarf, the Shorts are shown in their occluded variant.
			Assert.Equal(new[] { "Outfit_Scarf(Clone)", "Outfit_Shorts_Occluded(Clone)", "Outfit_Sneakers(Clone)", "Outfit_T-Shirt(Clone)" }, arOutfitNames());

			// The Hoodie drops the Scarf object entirely, and the Shorts stay occluded.
			Run("set TorsoClothing Hoodie");
			Assert.Equal(new[] { "Outfit_Hoodie(Clone)", "Outfit_Shorts_Occluded(Clone)", "Outfit_Sneakers(Clone)" }, arOutfitNames());

			// Leaving the Hoodie gives the Scarf back, and the Jeans/Uniform pair switches the
			// occlusion to the Sneakers.
			Run("set TorsoClothing Uniform");
			Run("set LegClothing Jeans");
			Assert.Equal(new[] { "Outfit_Jeans(Clone)", "Outfit_Scarf(Clone)", "Outfit_Sneakers_Occluded(Clone)", "Outfit_Uniform(Clone)" }, arOutfitNames());
		}

		[Fact]
		public void BodyAndHeadSizesMapRelativeValuesAndHeadIgnoresBodyScale()
		{
			// Compares formatted strings rather than exact floats. Relative (0, 0) gives width
			// 0.925 × 0.95 and height 0.95, and inputs (3, 2) must match (1, 1), so values above 1
			// are clamped.
			Assert.Equal(new Vector2(0.925f * 0.95f, 0.95f).ToString(), CharacterCustomizationItemContainer.v2GetAbsoluteBodySize(0f, 0f).ToString());
			Assert.Equal(CharacterCustomizationItemContainer.v2GetAbsoluteBodySize(1f, 1f).ToString(), CharacterCustomizationItemContainer.v2GetAbsoluteBodySize(3f, 2f).ToString());
			Run("library MainMenu");
			Run("new");

			Run("body 1 0");
			Run("head 0 1");

			Vector3 v3Body = CharacterCreator.Instance.CustomizableCharacterInstance.transform.localScale;
			// Same arguments as the "head 0 1" command, so this is the size the face should end up
			// with.
			Vector2 v2Head = CharacterCustomizationItemContainer.v2GetAbsoluteHeadSize(0f, 1f);
			Transform tFace = CharacterCreator.Instance.CustomizableCharacterInstance.GetComponentInChildren<CustomizableFace>().transform;
			// The face scale divides the head size by the body scale on each axis, with the head's
			// x used for depth as well. Multiplying back by the body scale in the next assertion
			// therefore yields the head size whatever the body scale is.
			Assert.Equal(new Vector3(v2Head.x / v3Body.x, v2Head.y / v3Body.y, v2Head.x / v3Body.z), tFace.localScale);
			Assert.Equal(new Vector3(v2Head.x, v2Head.y, v2Head.x), Vector3.Scale(v3Body, tFace.localScale));
		}

		[Fact]
		public void SkinColourIsReadFromTheTextureBySliderPosition()
		{
			Texture2D texture = m_session.Assets.Items.Get<Texture2D>("m_skinColorTexture");

			// Slider positions must read these exact pixels: (1, 0) reads column 3 and (0.5, 0.9)
			// reads pixel (1, 2).
			Assert.Equal(texture.GetPixel(0, 0), CharacterCustomizationItemContainer.GetSkinColor(0f, 0f));
			Assert.Equal(texture.GetPixel(3, 0), CharacterCustomizationItemContainer.GetSkinColor(1f, 0f));
			Assert.Equal(texture.GetPixel(1, 2), CharacterCustomizationItemContainer.GetSkinColor(new Vector2(0.5f, 0.9f)));
		}

		[Fact]
		public void SaveDataKeysRoundTripThroughTheDatabase()
		{
			Run("library MainMenu");
			CharacterCustomizationSaveData look = ScriptableObject.CreateInstance<CharacterCustomizationSaveData>();
			look.Copy(m_session.Assets.DefaultConfigurationFemale, false);
			look.m_strCharacterName = "Ann";
			look.Glasses = Item<GlassesCustomizationItemVariant_SO>("Round Glasses");
			look.NeckAccessory = Item<OutfitCustomizationItemVariant_SO>("Scarf");
			// Writes the file first so that its text can be edited below.
			SaveLoadManager.Instance.SaveCharacterCustomizationDataToDisc(look, "Ann", null);
			string strFaceGuid = look.Face.strGuid;
			// Replaces the Glasses key with the Face's key, which belongs to an asset of another
			// type, and the Makeup key with a key the test expects to resolve to nothing.
			File.WriteAllText(CharacterFile("Ann"), File.ReadAllText(CharacterFile("Ann")).Replace(look.Glasses.strGuid, strFaceGuid).Replace(look.Makeup.strGuid, "0123"));

			CharacterCustomizationSaveData loaded = m_session.LoadSavedCharacter("Ann");

			// The save file version must be 1.
			Assert.Equal(1u, loaded.m_iSaveFileVersion);
			// Every slot left untouched must load back as the same asset instance.
			Assert.Equal(new CharacterCustomizationItemVariant_SO[] { look.BodyTypeData, look.IdlePose, look.Face, look.RestingFace, look.FaceDetails, look.Eyebrows, look.Hairstyle, look.TorsoClothing, look.LegClothing, look.FootClothing, look.NeckAccessory },
				new CharacterCustomizationItemVariant_SO[] { loaded.BodyTypeData, loaded.IdlePose, loaded.Face, loaded.RestingFace, loaded.FaceDetails, loaded.Eyebrows, loaded.Hairstyle, loaded.TorsoClothing, loaded.LegClothing, loaded.FootClothing, loaded.NeckAccessory });
			// Both tampered keys must load as null instead of failing the load.
			Assert.Null(loaded.Glasses);
			Assert.Null(loaded.Makeup);
			Assert.Null(loaded.WristAccessory);
			Assert.Equal(look.m_eyeColor1, loaded.m_eyeColor1);
		}

		[Fact]
		public void RingMapsAnchorsToCharactersAndStopsAtTheEnds()
		{
			// The library lists characters newest first, hence the reversed array.
			CreateCharacters("C0", "C1", "C2", "C3", "C4", "C5", "C6");
			Run("library MainMenu");
			string[] arNewestFirst = { "C6", "C5", "C4", "C3", "C2", "C1", "C0" };

			for (int iFront = 0; iFront < arNewestFirst.Length; iFront++)
			{
				string strShow = Run("show");
				for (int iAnchor = 0; iAnchor < 5; iAnchor++)
				{
					// Five anchors, with the front character on anchor 2. For iFront 0, anchors 0
					// and 1 are empty, anchor 2 shows 'C6', anchor 3 'C5' and anchor 4 'C4'.
					int iCharacter = iFront - 2 + iAnchor;
					string strExpected = iCharacter < 0 || iCharacter >= arNewestFirst.Length ? "empty" : $"'{arNewestFirst[iCharacter]}'";
					Assert.Matches($"anchor {iAnchor}: LibrarySlot\\(Clone\\)_\\d {System.Text.RegularExpressions.Regex.Escape(strExpected)}", strShow);
				}
				// Next is refused only on the last character.
				Assert.Equal(iFront < arNewestFirst.Length - 1, !Run("next").StartsWith("refused"));
				// Runs 40 frames between steps before the next show.
				Run("frames 40");
			}
			// The front is now C0, at index 6; deleting it leaves six characters with the front on
			// #5, the new last entry.
			Run("delete");
			Assert.Contains("characters=6 front=#5", Run("show"));
		}

		[Fact]
		public void NavigationAndDeletionAreRefusedWithoutEnoughCharacters()
		{
			Run("library MainMenu");
			// Delete is refused with no characters, and with a single character navigation and
			// click are refused too.
			Assert.StartsWith("refused", Run("delete"));
			CreateCharacters("Ann");
			Run("library MainMenu");

			Assert.StartsWith("refused", Run("next"));
			Assert.StartsWith("refused", Run("prev"));
			Assert.StartsWith("refused", Run("click"));
		}

		[Fact]
		public void CommandsAreRefusedUntilTheLibraryHasLoadedTheCreatorScene()
		{
			foreach (string strCommand in new[] { "focus Head", "items Hairstyle", "locked", "style Rebellious", "reward Rebel Reward", "new", "choose" })
			{
				Assert.StartsWith("refused", Run(strCommand));
			}

			// The refused commands must not have unlocked Mohawk.
			Assert.False(ProgressionSaveData.bIsNonDefaultCustomizationPieceUnlocked(GameAssets.strGuidOf("Mohawk")));
			Assert.Contains("state=Active characters=0", Run("library MainMenu"));
		}

		[Fact]
		public void TheCharacterToLeaveOutIsMissingFromTheLibrary()
		{
			CreateCharacters("Ann", "Ben", "Cid");
			SaveLoadManager.strLastPlayedCharacter = "Ann";

			string strOutput = Run("library MainMenu Cid");

			// Cid is left out; with newest first, Ben is #0 and the last played Ann is front #1.
			Assert.Contains("characters=2 front=#1", strOutput);
			Assert.DoesNotContain("'Cid'", strOutput);
			// Delete acts on the front character, so Ann's file is the one removed.
			Assert.Equal("1 characters", Run("delete").Trim());
			Assert.False(File.Exists(CharacterFile("Ann")));
		}

		[Fact]
		public void UnreadableCharacterFilesAreLeftOut()
		{
			CreateCharacters("Ann");
			// An unparsable file is skipped, so only Ann counts.
			File.WriteAllText(CharacterFile("Broken"), "{ not json");

			Assert.Contains("characters=1 front=#0", Run("library MainMenu"));
		}

		[Fact]
		public void DeferredUnlocksReachTheDiscOnlyWhenSaved()
		{
			// The extra true argument defers the write: no progression file exists until
			// SaveUnlockedCustomizationPieces runs.
			ProgressionSaveData.UnlockNonDefaultCustomizationPiece(GameAssets.strGuidOf("Bow Tie"), true);
			Assert.False(File.Exists(Path.Combine(m_strSaveFolder, "Progression.es3")));

			ProgressionSaveData.SaveUnlockedCustomizationPieces();
			// Restart makes the check below read the unlock back from disc.
			Restart();

			Assert.True(ProgressionSaveData.bIsNonDefaultCustomizationPieceUnlocked(GameAssets.strGuidOf("Bow Tie")));
		}

		[Fact]
		public void StyleTagsMatchAnyOfAPiecesFlags()
		{
			Run("library MainMenu");
			// Two pieces carry the Dark tag, and none carries Sporty, so no locked piece can be
			// picked.
			Assert.Contains("unlocked 0 of 2", Run("style Dark"));
			string strOutput = Run("style Sporty");

			Assert.Contains("random locked piece: none", strOutput);
			Assert.Contains("unlocked 0 of 0", strOutput);
		}

		[Fact]
		public void IconsFollowTheBodyTypeForGenderedItemsOnly()
		{
			// Returns the GUID of the icon reference chosen for the body type.
			static string strIcon(ICharacterCustomizationGridItem _item, BodyType _eBodyType) => _item.GetIconRef(_eBodyType).AssetGUID;
			Run("library MainMenu");

			// Shy has a female icon of its own, while Relaxed keeps one icon for both body types.
			Assert.Equal(GameAssets.strGuidOf("Icon Shy Female"), strIcon(Item<IdlePoseCustomizationItemVariant_SO>("Shy"), BodyType.Female));
			Assert.Equal(GameAssets.strGuidOf("Icon Shy"), strIcon(Item<IdlePoseCustomizationItemVariant_SO>("Shy"), BodyType.Male));
			Assert.Equal(GameAssets.strGuidOf("Icon Relaxed"), strIcon(Item<IdlePoseCustomizationItemVariant_SO>("Relaxed"), BodyType.Female));
			Assert.Equal(GameAssets.strGuidOf("Icon Uniform Female"), strIcon(Item<OutfitCustomizationItemVariant_SO>("Uniform"), BodyType.Female));
			Assert.Equal(GameAssets.strGuidOf("Icon T-Shirt"), strIcon(Item<OutfitCustomizationItemVariant_SO>("T-Shirt"), BodyType.Female));
			// The first torso-clothing entry must yield the generic Tops icon.
			Assert.Equal(GameAssets.strGuidOf("Icon Tops"), strIcon(m_session.Assets.Items.arTorsoClothing[0], BodyType.Female));
		}
	}
}
