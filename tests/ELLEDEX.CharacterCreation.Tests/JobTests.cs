/*
 * Drives the character creation host through its text commands, one test per job, and checks both
 * the printed replies and the state behind them. Each test gets a fresh session on its own save
 * folder from the base class. Most tests first save characters with CreateCharacters, which
 * restarts the session, then open the library with "library MainMenu" and the creator with "new".
 * Commands whose effect plays out over time are followed by "frames N" so the result has settled
 * before it is checked. State is read through the CharacterLibraryManager and CharacterCreator
 * singletons and the Get helper with a member name, while the last test builds a skeleton and
 * renderer by hand without any commands.
 */
using System;
using System.IO;
using System.Linq;
using ELLEDEX.Audio;
using ELLEDEX.CharacterCreation.Character;
using ELLEDEX.CharacterCreation.CharacterLibrary;
using ELLEDEX.CharacterCreation.Host;
using ELLEDEX.CharacterCreation.Items;
using ELLEDEX.InputUtils;
using ELLEDEX.PlayerProgression;
using ELLEDEX.SaveLoad;
using UnityEngine;
using Xunit;

namespace ELLEDEX.CharacterCreation.Tests
{
	/// <summary>
	/// One test for each job of shared/JOBS.md, through the commands of the start.
	/// </summary>
	public class JobTests : HostTestBase
	{
		/// <summary>
		/// Both singletons are read again on every access, so after Restart or "choose" they refer
		/// to the current session's objects or to null, as Job14 checks for the library.
		/// </summary>
		private static CharacterLibraryManager Library => CharacterLibraryManager.Instance;
		private static CharacterCreator Creator => CharacterCreator.Instance;

		/// <summary>
		/// The name comes from the configuration stored in the front slot, so it names whichever
		/// character currently stands at the front of the ring.
		/// </summary>
		private static string strFrontName() => Library.FrontCharacterSlot.Get<CharacterCustomizationSaveData>("m_characterConfiguration").m_strCharacterName;

		/// <summary>
		/// Projects the spot one unit above the anchor through the creator camera, so a "point"
		/// command at these coordinates aims at the character placed on that anchor rather than at
		/// the anchor's base.
		/// </summary>
		private Vector3 v3ScreenPointOfAnchor(int _iAnchor)
		{
			Transform tAnchor = Library.Get<Transform[]>("m_arSlotAnchors")[_iAnchor];
			return m_session.CreatorCamera.Camera.WorldToScreenPoint(tAnchor.position + new Vector3(0f, 1f, 0f));
		}

		[Fact]
		public void Job01_LibraryLoadsNewestFirstSelectsLastPlayedAndSlides()
		{
			// The characters are saved in this order, and the base class pauses between saves, so
			// Cid is the newest and Ann the oldest.
			CreateCharacters("Ann", "Ben", "Cid");
			Run("library MainMenu");
			// From the first character, next moves the front to #1, Ben. The frames let that slide
			// finish, and choosing him records Ben as last played, which is what the relaunch must
			// select.
			Run("next");
			Run("frames 40");
			Assert.Equal("chosen: Ben", Run("choose").Trim());
			Restart();

			// A separate process on the same save folder shows that the order and the selection
			// are read from disk and not kept by this session.
			string strOutput = RunProgram("library MainMenu");

			// Newest first gives Cid #0, Ben #1 and Ann #2. Ben, the last played, is at the front,
			// which is anchor 2, with Cid on anchor 1 and Ann on anchor 3.
			Assert.Contains("state=Active characters=3 front=#1", strOutput);
			Assert.Contains("anchor 1: LibrarySlot(Clone)_4 'Cid'", strOutput);
			Assert.Contains("anchor 2: LibrarySlot(Clone)_0 'Ben'", strOutput);
			Assert.Contains("anchor 3: LibrarySlot(Clone)_1 'Ann'", strOutput);
			Run("library MainMenu");
			// Opening the library while it is already active is refused.
			Assert.StartsWith("refused", Run("library MainMenu"));
			Assert.Equal("front character #2", Run("next").Trim());
			// Going back is refused while the slide to #2 is still running, and after 40 frames
			// next is refused too, because #2, Ann, is the last of three characters.
			Assert.StartsWith("refused", Run("prev"));
			Run("frames 40");
			Assert.StartsWith("refused", Run("next"));
			Assert.Equal("Ann", strFrontName());
			// Once the slide has finished, the front slot sits exactly on the front anchor.
			Assert.Equal(Library.Get<Transform[]>("m_arSlotAnchors")[2].position, Library.FrontCharacterSlot.transform.position);
		}

		[Fact]
		public void Job02_PointerHighlightsTheCharacterUnderItAndTheClickStepsToIt()
		{
			CreateCharacters("Ann", "Ben");
			Run("library MainMenu");
			Vector3 v3Front = v3ScreenPointOfAnchor(2);
			Vector3 v3Right = v3ScreenPointOfAnchor(3);

			// With two characters, Ben (#0, the newest) is at the front, and pointing at him
			// reports no highlight. Ann (#1) on anchor 3 is highlighted.
			Assert.Contains("highlighted: none", Run($"point {v3Front.x} {v3Front.y}"));
			Assert.Contains("highlighted: Ann", Run($"point {v3Right.x} {v3Right.y}"));
			// Besides the printed reply, this checks that the highlight effect on the character
			// under the pointer is actually switched on.
			Assert.True(CustomizableLibraryCharacter.PointerOverCharacter.Get<HighlightPlus.HighlightEffect>("m_highlightEffect").highlighted);
			// The click steps the ring to the highlighted character, so #1 becomes the front
			// character.
			Assert.Equal("front character #1", Run("click").Trim());
		}

		[Fact]
		public void Job03_NewCharacterIsACopyOfADefaultLookInASession()
		{
			CreateCharacters("Ann");
			Run("library MainMenu");

			Run("new");

			CharacterCustomizationSaveData config = Creator.CharacterConfiguration;
			Assert.True(CharacterCreator.bActive);
			Assert.Equal(CharacterCustomizationContext.CharacterCreation, Creator.eContext);
			// A copied default keeps its source's name with "(Clone)" appended, so matching names
			// shows it came from one of the male or female defaults.
			Assert.Contains(m_session.Assets.DefaultConfigContainer.Get<CharacterCustomizationSaveData[]>("m_arMaleDefaultConfigs")
				.Concat(m_session.Assets.DefaultConfigContainer.Get<CharacterCustomizationSaveData[]>("m_arFemaleDefaultConfigs")), x => x.name + "(Clone)" == config.name);
			// The new look is built on the front slot's own character, not on a separate instance.
			Assert.Same(Library.FrontCharacterSlot.LibraryCharacter.CustomizableCharacter, Creator.CustomizableCharacterInstance);
			// The character of the slot on anchor 3 is deactivated while the creator is open.
			Assert.False(Library.GetComponentsInChildren<CharacterLibrarySlot>().Single(x => x.iAnchorIndex == 3).LibraryCharacter.gameObject.activeSelf);
			Assert.Equal(ControllerMapRuleSet.MenusAndOverlays, RewiredControllerManager.Instance.liRuleSetStack.Last());
			Assert.Equal("CameraAnchor_Whole", Creator.Get<Transform>("m_tCurrentCameraAnchor").name);
		}

		[Fact]
		public void Job04_RandomizeDrawsEveryValueOfThePageFromWhatIsAvailable()
		{
			Run("library MainMenu");
			Run("new");

			// Nothing has been unlocked in this fresh session, so every piece drawn by the two
			// randomize commands must be of the Default type.
			Run("random bodystyle");
			Run("random headstyle");

			CharacterCustomizationSaveData config = Creator.CharacterConfiguration;
			CharacterCustomizationItemVariant_SO[] arPicked = { config.TorsoClothing, config.LegClothing, config.FootClothing, config.WristAccessory, config.NeckAccessory, config.Hairstyle, config.FaceAccessory, config.Glasses, config.Makeup };
			Assert.All(arPicked, x => Assert.Equal(CustomizationPieceType.Default, x.eType));
			Assert.Contains($"Outfit_{config.TorsoClothing.name}", Run("show"));
			// The drawn glasses must be mounted as a child of the face's glasses mount.
			Assert.NotNull(Creator.CustomizableCharacterInstance.GetComponentInChildren<CustomizableFace>().Get<Transform>("m_tGlasses").GetChild(0));
		}

		[Fact]
		public void Job05_PickingAnItemIsRefusedWhenUnavailableElseApplied()
		{
			Run("library MainMenu");
			Run("new");

			// Both pieces are unavailable in a fresh session, so both picks are refused.
			Assert.StartsWith("refused", Run("set Glasses Star Glasses"));
			Assert.StartsWith("refused", Run("set Hairstyle Mohawk"));
			// Picking Uniform on a Female body and then switching to Male makes the outfit be
			// rebuilt for the other body, which the assertions below check.
			Run("set BodyArchetype Female");
			Run("set TorsoClothing Uniform");
			Run("set BodyArchetype Male");
			Run("set FaceAccessory Nose Ring");

			CustomizableCharacter character = Creator.CustomizableCharacterInstance;
			// After the body swap exactly one Uniform outfit may remain, with no leftover copy
			// from the Female body.
			Assert.Equal(new[] { "Outfit_Uniform(Clone)" }, character.GetComponentsInChildren<OutfitCustomizationItem>().Select(x => x.name).Where(x => x.StartsWith("Outfit_Uniform")));
			// All Magica colliders must be the Male variants after switching back to Male.
			Assert.All(character.liCharacterMagicaColliders, x => Assert.EndsWith("_Male(Clone)", x.name));
			Assert.Equal("Accessory_Nose Ring(Clone)", character.GetComponentInChildren<CustomizableFace>().Get<Transform>("m_tNoseMid").GetChild(0).name);
		}

		[Fact]
		public void Job06_ColoursAndSizesAreStoredAndPushed()
		{
			Run("library MainMenu");
			Run("new");

			Run("skin 1 1");
			Run("body 1 1");
			// The reply to the eyes command also carries _SkinColor, the value pushed by the
			// earlier skin command. Shorthand #f00 and #0f0 become full red and full green.
			string strOutput = Run("eyes #f00 #0f0");
			Run("hair #00f");

			CharacterCustomizationSaveData config = Creator.CharacterConfiguration;
			Assert.Equal(new Vector2(1f, 1f).ToString(), config.m_v2SkinColorSliderValues.ToString());
			Assert.Contains("_SkinColor=RGBA(0.950, 0.700, 0.500, 1.000)", strOutput);
			Assert.Contains("_EyeColor1=RGBA(1.000, 0.000, 0.000, 1.000) _EyeColor2=RGBA(0.000, 1.000, 0.000, 1.000)", strOutput);
			// With both body sliders at 1, the character is scaled by 1.05 on every axis and by a
			// further 1.075 on x and z: 1.075 × 1.05 = 1.12875 on x and z, 1.05 on y.
			Assert.Equal(new Vector3(1.075f * 1.05f, 1.05f, 1.075f * 1.05f), Creator.CustomizableCharacterInstance.transform.localScale);
			// The hair command stores its colour as the second hair colour, #00f giving pure blue.
			Assert.Equal(new Color(0f, 0f, 1f), config.m_secondHairColor);
		}

		[Fact]
		public void Job07_EmptyOrDuplicateNamesAreRefused()
		{
			CreateCharacters("Ann");
			Run("library MainMenu");
			Run("new");

			// A missing name is refused, and so is "Ann", which is already taken by a saved
			// character. A new name is accepted and echoed back.
			Assert.StartsWith("refused", Run("name"));
			Assert.StartsWith("refused", Run("name Ann"));
			Assert.Equal("name: Bea", Run("name Bea").Trim());
		}

		[Fact]
		public void Job08_CameraGlidesToTheAnchorThatFollowsTheHead()
		{
			Run("library MainMenu");
			Run("new");
			// Resizing the body first moves the head away from its default height, so the anchor
			// has to track the head's follow target.
			Run("body 1 1");

			Run("focus Head");
			// 120 frames give the camera time to glide onto the anchor before both positions are
			// compared.
			Run("frames 120");

			Transform tAnchor = Creator.Get<Transform>("m_tCurrentCameraAnchor");
			// Only the height is compared, to 4 decimal places, against the head follow target.
			Assert.Equal(Creator.CustomizableCharacterInstance.tHeadCameraAnchorFollowTarget.position.y, tAnchor.position.y, 4);
			Assert.True(Vector3.Distance(tAnchor.position, m_session.CreatorCamera.transform.position) < 0.01f);
		}

		[Fact]
		public void Job09_LoadingASavedLookFillsGapsFromTheBodyTypeDefault()
		{
			CreateCharacters("Ann");
			// Both default eyebrow GUIDs are cut out of Ann's saved file, so the loaded look has
			// no usable eyebrows, whichever body type Ann was saved with.
			File.WriteAllText(CharacterFile("Ann"), File.ReadAllText(CharacterFile("Ann")).Replace(m_session.Assets.DefaultConfigurationMale.Eyebrows.strGuid, "").Replace(m_session.Assets.DefaultConfigurationFemale.Eyebrows.strGuid, ""));
			Run("library MainMenu");
			Run("new");
			// Male is set before loading, but the gap is filled from the default of the loaded
			// look's own body type, as picked below.
			Run("set BodyArchetype Male");

			Run("load Ann");

			CharacterCustomizationSaveData config = Creator.CharacterConfiguration;
			CharacterCustomizationSaveData defaultConfig = config.BodyTypeData.eBodyType == BodyType.Male ? m_session.Assets.DefaultConfigurationMale : m_session.Assets.DefaultConfigurationFemale;
			// Loading a look does not carry over the saved character's name.
			Assert.Equal(string.Empty, config.m_strCharacterName);
			Assert.Equal(defaultConfig.Eyebrows, config.Eyebrows);
			Assert.Equal(m_session.LoadSavedCharacter("Ann").Face, config.Face);
		}

		[Fact]
		public void Job10_SaveWritesAFileStampsTheTimeAndReturnsToTheLibrary()
		{
			Run("library MainMenu");
			Run("new");

			// Saving without a name is refused, with this exact message.
			Assert.StartsWith("refused: Cannot save Character without a name!", Run("save"));
			Run("name Ann");
			// The creation time must fall between this moment and the check below, so the save
			// itself stamps it.
			DateTime before = DateTime.UtcNow;
			Assert.Equal("saved", Run("save").Trim());

			Assert.True(File.Exists(CharacterFile("Ann")));
			Assert.InRange(m_session.LoadSavedCharacter("Ann").m_creationTime, before, DateTime.UtcNow);
			Assert.Equal(CharacterLibraryManager.ActiveState.Active, Library.eActiveState);
			Assert.Equal("Ann", strFrontName());
		}

		[Fact]
		public void Job11_SaveAndPlayInCoopStarterTeleportsTheCharacterAway()
		{
			Run("library CoopStarter");
			Run("new");
			Run("name Ann");
			// The library character is kept before "play", because the assertions below check it
			// after the creator has closed.
			CustomizableLibraryCharacter libraryCharacter = Library.FrontCharacterSlot.LibraryCharacter;

			Assert.Equal("saved", Run("play").Trim());
			// Two frames let the teleport start, so the hidden character, the despawn effect and
			// the leave sound can all be observed.
			Run("frames 2");

			Assert.False(CharacterCreator.bActive);
			Assert.True(File.Exists(CharacterFile("Ann")));
			Assert.False(libraryCharacter.CustomizableCharacter.gameObject.activeSelf);
			string strOutput = Run("show");
			// After the teleport, Ann's slot stays on the front anchor but is reported as hidden.
			Assert.Contains("anchor 2: LibrarySlot(Clone)_0 'Ann' hidden screen", strOutput);
			Assert.Contains("despawn effect playing", strOutput);
			Assert.Contains("sounds: Teleport Leave", strOutput);
		}

		[Fact]
		public void Job12_RevertDropsTheUnsavedCopyAndRestoresTheSelection()
		{
			CreateCharacters("Ann", "Ben");
			Run("library MainMenu");
			// Newest first puts Ben at #0, so next moves the selection to #1, Ann, before the new
			// character is opened.
			Run("next");
			Run("frames 40");
			Run("new");
			Run("random bodystyle");

			// Revert discards the unsaved new character: the ring goes back to two characters with
			// #1, Ann, in front, and no third file is written.
			Run("revert");

			Assert.Contains("characters=2 front=#1", Run("show"));
			Assert.Equal("Ann", strFrontName());
			Assert.Equal(2, Directory.GetFiles(Path.Combine(m_strSaveFolder, "Characters")).Length);
		}

		[Fact]
		public void Job13_DeleteRemovesTheSelectedCharacterFromRingAndDisc()
		{
			CreateCharacters("Ann", "Ben");
			Run("library MainMenu");

			// Ben, the newest, is at the front and is the one deleted, which leaves a single
			// character.
			Assert.Equal("1 characters", Run("delete").Trim());

			Assert.False(File.Exists(CharacterFile("Ben")));
			Assert.True(File.Exists(CharacterFile("Ann")));
			Assert.Equal("Ann", strFrontName());
			// Deleting Ann as well empties the ring. Creating a new character from there must
			// still give the front slot a library character after one frame.
			Library.DeleteSelectedCharacter();
			Library.CreateNewCharacter();
			Run("frames 1");
			// The comparison uses the engine's object equality rather than a plain reference
			// check.
			Assert.True(Library.FrontCharacterSlot.LibraryCharacter != null);
		}

		[Fact]
		public void Job14_ChosenCharacterSpawnsAsAvatarWithInGameClips()
		{
			CreateCharacters("Ann");
			Run("library MainMenu");

			Assert.Equal("chosen: Ann", Run("choose").Trim());
			// One frame lets the chosen character spawn as the avatar.
			Run("frames 1");

			CustomizableCharacter avatar = m_session.Avatar;
			// Choosing closes the library, so its singleton is gone and the input rule stack is
			// empty, while the creator instance remains.
			Assert.Null(CharacterLibraryManager.Instance);
			Assert.Contains("input: stack=[]", Run("show"));
			Assert.NotNull(CharacterCreator.Instance);
			Assert.NotNull(avatar.GetComponentInChildren<CustomizableFace>());
			AnimatorOverrideController overrideController = avatar.AnimatorOverrideControllerInstance;
			// The idle pose clip is swapped for its in-game variant, named after the configured
			// idle pose with an _Ingame suffix.
			Assert.Equal($"Idle_{m_session.AvatarConfiguration.IdlePose.name}_Ingame", overrideController[avatar.DefaultIdlePose].name);
			Assert.Equal("Avatar_Wave", overrideController[avatar.Get<AnimationClip>("m_otherIdleClip")].name);
		}

		[Fact]
		public void Job15_InGameCustomizationOffersUnlockedPiecesAndKeepsTheCreationTime()
		{
			CreateCharacters("Ann");
			Run("library MainMenu");
			Run("choose");
			Run("frames 1");
			// The creation time is taken before customizing, so the re-saved file can be shown to
			// keep it.
			DateTime created = m_session.AvatarConfiguration.m_creationTime;

			Run("customize");
			Assert.Equal(CharacterCustomizationContext.IngameCustomization, Creator.eContext);
			// Leather Jacket is locked until the Rebel Reward is granted, so it is refused first
			// and accepted after the reward.
			Assert.StartsWith("refused", Run("set TorsoClothing Leather Jacket"));
			Assert.StartsWith("unlocked: ", Run("reward Rebel Reward"));
			Run("set TorsoClothing Leather Jacket");
			Assert.Equal("saved", Run("save").Trim());

			CharacterCustomizationSaveData saved = m_session.LoadSavedCharacter("Ann");
			Assert.Equal(created, saved.m_creationTime);
			Assert.Equal("Leather Jacket", saved.TorsoClothing.name);
		}

		[Fact]
		public void Job16_RewardUnlocksItsPiecesAndSavesProgression()
		{
			Run("library MainMenu");
			Run("reward Rebel Reward");
			// The unlocks are checked after a restart, so they must come from the saved
			// progression rather than from memory.
			Restart();

			Assert.True(ProgressionSaveData.bIsNonDefaultCustomizationPieceUnlocked(GameAssets.strGuidOf("Mohawk")));
			Assert.True(ProgressionSaveData.bIsNonDefaultCustomizationPieceUnlocked(GameAssets.strGuidOf("Leather Jacket")));
			// Lip Ring is not part of this reward and stays locked.
			Assert.False(ProgressionSaveData.bIsNonDefaultCustomizationPieceUnlocked(GameAssets.strGuidOf("Lip Ring")));
		}

		[Fact]
		public void Job17_ApparelSetIsUnlockedOnlyWhenEveryPieceIs()
		{
			Run("library MainMenu");
			Assert.Contains("Rebel Basics unlocked: False", Run("apparelset Rebel Basics"));

			Run("reward Rebel Reward");

			// Rebel Basics becomes unlocked once the reward has unlocked all of its pieces. Rebel
			// Set still contains a locked piece and stays locked.
			Assert.Contains("Rebel Basics unlocked: True", Run("apparelset Rebel Basics"));
			Assert.Contains("Rebel Set unlocked: False", Run("apparelset Rebel Set"));
		}

		[Fact]
		public void Job18_StyleTagPicksALockedPieceAndCounts()
		{
			Run("library MainMenu");
			// Rebellious has three pieces and none of them is unlocked before the reward.
			Assert.Contains("unlocked 0 of 3", Run("style Rebellious"));
			Run("reward Rebel Reward");

			string strOutput = Run("style Rebellious");

			// After the reward unlocks two of the three pieces, Lip Ring is the only locked
			// Rebellious piece left, so the random pick must be Lip Ring.
			Assert.Contains($"random locked piece: Lip Ring {GameAssets.strGuidOf("Lip Ring")}", strOutput);
			Assert.Contains("unlocked 2 of 3", strOutput);
			// Each line of the locked list is stripped of its first 33 characters, the prefix
			// before the piece name, and the names are sorted before being compared.
			Assert.Equal(new[] { "Bow Tie", "Lip Ring", "Rocket Boots" }, Run("locked").Trim().Split('\n').Select(x => x.Trim().Substring(33)).OrderBy(x => x));
		}

		[Fact]
		public void Job19_ItemGridShowsNamesAvailabilityAndIcons()
		{
			Run("library MainMenu");
			Run("new");
			Run("set BodyArchetype Female");

			string strOutput = Run("items TorsoClothing");

			Assert.Contains("TorsoClothing in CharacterCreation for Female:", strOutput);
			Assert.Contains("piece 'Uniforms' available=True icon=Icon Uniforms Female", strOutput);
			// Variant lines are indented under their piece, and available variants use the female
			// icon for a Female body.
			Assert.Contains("  variant 'Uniform' available=True icon=Icon Uniform Female", strOutput);
			// The locked Leather Jacket is listed as unavailable and uses an icon without a body
			// suffix.
			Assert.Contains("  variant 'Leather Jacket' available=False icon=Icon Leather Jacket", strOutput);
		}

		[Fact]
		public void Job20_SkinnedMeshRendererDataCopiesOntoAnotherSkeleton()
		{
			Transform tSourceRoot = Bone("Root", null);
			Transform tSpine = Bone("Spine", tSourceRoot);
			SkinnedMeshRenderer source = new GameObject("Source").AddComponent<SkinnedMeshRenderer>();
			source.sharedMesh = new Mesh { name = "Body" };
			source.bones = new[] { tSourceRoot, tSpine };
			Material skinMaterial = new Material(Shader.Find("Skin")) { name = "Skin" };
			source.sharedMaterials = new[] { skinMaterial, new Material(Shader.Find("Cloth")) { name = "Cloth" } };
			Cloth sourceCloth = source.gameObject.AddComponent<Cloth>();
			sourceCloth.damping = 0.3f;
			CapsuleCollider sourceCollider = Bone("ClothCollider", tSpine).gameObject.AddComponent<CapsuleCollider>();
			sourceCollider.radius = 0.2f;
			sourceCloth.capsuleColliders = new[] { sourceCollider };
			// Set returns the data itself, so the image texture is attached as the secondary
			// texture in the same expression.
			SkinnedMeshRendererData sourceData = new SkinnedMeshRendererData(source).Set("m_secondaryTexture", new Texture2D(1, 1) { name = "Image" });

			Transform tTargetRoot = Bone("Root", null);
			// The target skeleton repeats the source's bone names, and the copy's bones are
			// matched to the target's bones by those names.
			Transform tTargetSpine = Bone("Spine", tTargetRoot);
			// The copy gets a new parent and the target root, and it receives the skin material
			// that must take the first material slot.
			SkinnedMeshRendererData copy = new SkinnedMeshRendererData(sourceData, Bone("Parent", null), tTargetRoot, skinMaterial);

			SkinnedMeshRenderer copyRenderer = copy.MeshRenderer;
			Assert.Equal(new[] { tTargetRoot, tTargetSpine }, copyRenderer.bones);
			// The first material is the exact instance passed in, not a copy of it.
			Assert.Same(skinMaterial, copyRenderer.materials[0]);
			// The second material is rebuilt with the image keyword enabled and the secondary
			// texture placed under _Image.
			Assert.True(copyRenderer.materials[1].IsKeywordEnabled("_HASIMAGETEXTURE_ON"));
			Assert.Equal("Image", copyRenderer.materials[1].GetTexture("_Image").name);
			Assert.Equal(0.3f, copy.Cloth.damping);
			// The cloth collider is recreated under the target's Spine with the same radius, not
			// shared with the source.
			Assert.Same(tTargetSpine, copy.Cloth.capsuleColliders[0].transform.parent);
			Assert.Equal(0.2f, copy.Cloth.capsuleColliders[0].radius);

			// The source's material array is replaced after sourceData was built, and the copy
			// follows it, so the data reads the renderer's current materials rather than a
			// snapshot.
			source.sharedMaterials = new[] { skinMaterial, null };
			copy.CopyData(sourceData, tTargetRoot, skinMaterial);
			Assert.Equal(new[] { skinMaterial, null }, copyRenderer.materials);

			// Copying from null disables the renderer and clears its mesh.
			copy.CopyData(null, tTargetRoot, skinMaterial);
			Assert.False(copyRenderer.enabled);
			Assert.Null(copyRenderer.sharedMesh);
			copy.Dispose();
			EngineLoop.RunFrame();
			// Dispose takes effect once a frame has run, and == uses UnityEngine.Object equality,
			// under which a destroyed object compares equal to null even though the C# reference
			// still exists.
			Assert.True(copyRenderer == null);
		}

		private static Transform Bone(string _strName, Transform _tParent)
		{
			Transform tBone = new GameObject(_strName).transform;
			// worldPositionStays false keeps the new bone's default local pose under its parent,
			// and a null parent makes the bone a root.
			tBone.SetParent(_tParent, false);
			return tBone;
		}
	}
}
