/*
 * Drives the game without a player. The constructor registers two scene builders in the catalog,
 * starts loading the bootstrap scene and runs one frame. After that, Execute takes one typed line
 * and RunCommand turns it into a call on the library manager, the creator or the assets. One frame
 * then runs, and the printers queued in m_liPrintAfterFrame report what that frame left behind.
 * Errors the game logs during a command are kept so that refusals can show them. The library's
 * events feed the character count and the chosen name, from which the avatar is spawned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ELLEDEX.Audio;
using ELLEDEX.CharacterCreation.Character;
using ELLEDEX.CharacterCreation.CharacterLibrary;
using ELLEDEX.CharacterCreation.Items;
using ELLEDEX.InputUtils;
using ELLEDEX.PlayerProgression;
using ELLEDEX.SaveLoad;
using ELLEDEX.SceneManagement;
using HighlightPlus;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

namespace ELLEDEX.CharacterCreation.Host
{
	/// <summary>
	/// Does the engine's part for one run of the game: loads the bootstrap scene, runs frames, and
	/// turns each typed command into the call that the game's UI or input would make. Every
	/// command is one call within a frame, and the frame is then finished.
	/// </summary>
	internal sealed class HostSession : IDisposable
	{
		#region Constants
		/// <summary>
		/// Name of the environment setting that the constructor overwrites when it is given a save
		/// folder.
		/// </summary>
		internal const string c_strSaveFolderVariable = "UNITY_PERSISTENT_DATA_PATH";
		/// <summary>
		/// Scene keys come from the same name hashing as asset keys, so any code that names a scene
		/// the same way gets the same key.
		/// </summary>
		private static readonly string s_strBootstrapSceneKey = GameAssets.strGuidOf("Bootstrap scene");
		private static readonly string s_strCreatorSceneKey = GameAssets.strGuidOf("CharacterCreator scene");
		/// <summary>
		/// The animator states BuildCharacter adds. PrintCharacter names the current state by
		/// testing these in order, and shows none for any other state.
		/// </summary>
		private static readonly string[] s_arIdleStates = { "IdleDefault", "IdleDefaultNoWand", "IdleRelaxed", "IdleConfident", "IdleOther", "Teleport" };
		#endregion Constants

		#region Member Fields
		private readonly GameAssets m_assets = GameAssets.Instance;
		private readonly StringBuilder m_sbOutput = new StringBuilder();
		/// <summary>What a command shows once its frame is finished, when its destroys have happened.</summary>
		private readonly List<Action> m_liPrintAfterFrame = new List<Action>();
		private CharacterCreatorCamera m_creatorCamera;
		/// <summary>
		/// Kept up to date only by the library's count event; the delete command compares it before
		/// and after the call.
		/// </summary>
		private int m_iCharacters;
		/// <summary>
		/// Set when the library reports a choice and never cleared by later commands.
		/// </summary>
		private string m_strChosenCharacter;
		/// <summary>
		/// Message of the last error or exception logged since the current command began; null when
		/// there was none.
		/// </summary>
		private string m_strLastError;

		internal CustomizableCharacter Avatar { get; private set; }
		/// <summary>
		/// The saved look the avatar was spawned with. A reverted in-game session loads it again.
		/// </summary>
		internal CharacterCustomizationSaveData AvatarConfiguration { get; private set; }
		internal GameAssets Assets => m_assets;
		internal CharacterCreatorCamera CreatorCamera => m_creatorCamera;
		#endregion Member Fields

		#region Setup
		/// <summary>
		/// A save folder given here replaces the one of the UNITY_PERSISTENT_DATA_PATH setting.
		/// </summary>
		internal HostSession(string _strSaveFolder = null)
		{
			// Set before the bootstrap scene loads, so the value is already in place when the save
			// system is created.
			if (_strSaveFolder != null)
			{
				Environment.SetEnvironmentVariable(c_strSaveFolderVariable, _strSaveFolder);
			}
			// Hooked before loading, so errors raised while the scenes are built are caught as
			// well.
			Application.logMessageReceived += OnLogMessage;
			// Each builder runs when its scene loads. The creator scene is loaded later, by the
			// library, through its m_characterCreatorScene reference.
			Addressables.AddSceneToCatalog(s_strBootstrapSceneKey, "Bootstrap", BuildBootstrapScene);
			Addressables.AddSceneToCatalog(s_strCreatorSceneKey, "CharacterCreator", BuildCreatorScene);
			Addressables.LoadSceneAsync(s_strBootstrapSceneKey, LoadSceneMode.Single);
			// One frame runs here, so the bootstrap load has had a frame before the first command.
			EngineLoop.RunFrame();
		}

		public void Dispose()
		{
			// Unhooked first, so messages logged while unloading no longer reach this session.
			Application.logMessageReceived -= OnLogMessage;
			while (SceneManager.sceneCount > 0)
			{
				SceneManager.UnloadSceneAsync(SceneManager.GetSceneAt(0));
			}
		}

		private void OnLogMessage(string _strCondition, string _strStackTrace, LogType _eType)
		{
			// Warnings and plain logs are ignored. A later error replaces an earlier one.
			if (_eType == LogType.Error || _eType == LogType.Exception)
			{
				m_strLastError = _strCondition;
			}
		}

		/// <summary>
		/// The menu scene: save system, input, audio, the creator camera and the character
		/// library with five slot anchors on a ring in front of the camera.
		/// </summary>
		private void BuildBootstrapScene(Scene _scene)
		{
			// The managers come first; the library built below is wired to the camera created
			// here.
			new GameObject("SaveLoadManager").AddComponent<SaveLoadManager>();
			new GameObject("RewiredControllerManager").AddComponent<RewiredControllerManager>();
			new GameObject("AudioManager").AddComponent<AudioManager>().Set("m_audioConstants", m_assets.AudioConstants);

			GameObject goCamera = new GameObject("CreatorCamera");
			goCamera.transform.position = new Vector3(0f, 1.2f, -4f);
			m_creatorCamera = goCamera.AddComponent<CharacterCreatorCamera>().Set("m_camera", goCamera.AddComponent<Camera>());

			GameObject goLibrary = new GameObject("CharacterLibrary");
			Transform[] arSlotAnchors = new Transform[5];
			for (int i = 0; i < arSlotAnchors.Length; i++)
			{
				arSlotAnchors[i] = new GameObject($"SlotAnchor_{i}").transform;
				arSlotAnchors[i].SetParent(goLibrary.transform, false);
				// Anchor i is placed at x = (i - 2) * 1.2 and z = |i - 2| * 0.6. Anchor 2 sits at
				// (0, 0, 0), anchors 1 and 3 at x = ±1.2 with z = 0.6, and anchors 0 and 4 at x =
				// ±2.4 with z = 1.2. The row curves away from the camera, which stands at z = -4.
				arSlotAnchors[i].localPosition = new Vector3((i - 2) * 1.2f, 0f, Math.Abs(i - 2) * 0.6f);
			}
			// The creator scene is given by key, so the library itself loads it. The pointer mask
			// is the single bit of layer 8, which is 256.
			CharacterLibraryManager library = goLibrary.AddComponent<CharacterLibraryManager>()
				.Set("m_characterCreatorScene", new AssetReferenceSceneAsset(s_strCreatorSceneKey))
				.Set("p_characterPrefab", m_assets.LibraryCharacterPrefab)
				.Set("m_defaultConfigurationMale", m_assets.DefaultConfigurationMale)
				.Set("m_defaultConfigurationFemale", m_assets.DefaultConfigurationFemale)
				.Set("m_defaultConfigContainer", m_assets.DefaultConfigContainer)
				.Set("p_librarySlot", m_assets.LibrarySlotPrefab)
				.Set("m_characterCreatorCam", m_creatorCamera)
				.Set("m_pointerLayerMask", (LayerMask)(1 << GameAssets.c_iLibraryCharacterLayer))
				.Set("m_arSlotAnchors", arSlotAnchors);
			// This event is the only thing that sets m_iCharacters.
			library.OnCharacterCountChanged += _iCharacters => m_iCharacters = _iCharacters;
			library.OnCharacterChosen += OnCharacterChosen;
		}

		/// <summary>
		/// The creator scene: the CharacterCreator with one camera anchor per body area, around
		/// the front slot.
		/// </summary>
		private void BuildCreatorScene(Scene _scene)
		{
			GameObject goCreator = new GameObject("CharacterCreator");
			// Five anchors named after BodyArea by index, so their order must follow BodyArea's
			// values. The first sits at the camera's own start position, (0, 1.2, -4).
			Vector3[] arAnchorPositions = { new Vector3(0f, 1.2f, -4f), new Vector3(0f, 1.6f, -1.2f), new Vector3(0f, 1.3f, -2f), new Vector3(0f, 0.7f, -2f), new Vector3(0f, 0.2f, -1.5f) };
			Transform[] arAnchors = new Transform[arAnchorPositions.Length];
			for (int i = 0; i < arAnchors.Length; i++)
			{
				arAnchors[i] = new GameObject($"CameraAnchor_{(BodyArea)i}").transform;
				arAnchors[i].SetParent(goCreator.transform, false);
				arAnchors[i].localPosition = arAnchorPositions[i];
			}
			goCreator.AddComponent<CharacterCreator>()
				.Set("m_arBodyRegionCameraPositions", arAnchors)
				.Set("m_customizationItems", m_assets.Items)
				.Set("p_customizableCharacterMale", m_assets.CharacterMalePrefab)
				.Set("p_customizableCharacterFemale", m_assets.CharacterFemalePrefab)
				.Set("m_defaultConfigurationMale", m_assets.DefaultConfigurationMale)
				.Set("m_defaultConfigurationFemale", m_assets.DefaultConfigurationFemale);
		}

		/// <summary>
		/// What the game does with the chosen character: it leaves the library (the creator scene
		/// stays) and spawns the avatar, which loads the look at Start.
		/// </summary>
		private void OnCharacterChosen(string _strCharacterName)
		{
			m_strChosenCharacter = _strCharacterName;
			SaveLoadManager.strLastPlayedCharacter = _strCharacterName;
			// The library is set inactive first and then destroyed. Destroy only takes effect at
			// the end of the frame, which is why command output is printed after the frame.
			CharacterLibraryManager.Instance.SetActiveState(CharacterLibraryManager.ActiveState.Inactive);
			UnityEngine.Object.Destroy(CharacterLibraryManager.Instance.gameObject);

			// The look comes from the save files, not from the library, and is null when no file
			// matches the name.
			AvatarConfiguration = LoadSavedCharacter(_strCharacterName);
			// The avatar is instantiated synchronously, and its configuration is handed over right
			// away, before any frame runs for the new object.
			GameObject goAvatar = Addressables.InstantiateAsync(m_assets.strAvatarKey).WaitForCompletion();
			goAvatar.GetComponent<AutoLoadCharacterConfiguration>().SetConfigExternal(AvatarConfiguration);
			Avatar = goAvatar.GetComponent<CustomizableCharacter>();
			// Subscribed so that a reverted in-game customization shows the saved look again.
			Avatar.OnCustomizationFinished += OnAvatarCustomizationFinished;
		}

		/// <summary>
		/// A reverted customization has put the snapshot back into the avatar's configuration; the
		/// game shows it again.
		/// </summary>
		private void OnAvatarCustomizationFinished(FinishCustomizationMode _eFinishMode)
		{
			// Saving needs nothing here; only a revert reloads AvatarConfiguration.
			if (_eFinishMode == FinishCustomizationMode.RevertChanges)
			{
				Avatar.LoadConfiguration(AvatarConfiguration, true);
			}
		}

		/// <summary>
		/// Walks every saved file and skips null ones. The last file whose character name matches
		/// wins, and null comes back when none match. The result is read right after the call, so
		/// only files delivered before it returns count.
		/// </summary>
		internal CharacterCustomizationSaveData LoadSavedCharacter(string _strCharacterName)
		{
			CharacterCustomizationSaveData found = null;
			SaveLoadManager.Instance.LoadCharacterCustomizationFiles<CharacterCustomizationSaveData>(_file =>
			{
				if (_file != null && _file.m_strCharacterName == _strCharacterName)
				{
					found = _file;
				}
			});
			return found;
		}

		internal void RunFrames(int _iFrames)
		{
			// A count of zero or less runs no frames.
			for (int i = 0; i < _iFrames; i++)
			{
				EngineLoop.RunFrame();
			}
		}
		#endregion Setup

		#region Commands
		/// <summary>
		/// Runs one command and the rest of its frame; returns what the command prints.
		/// </summary>
		internal string Execute(string _strCommandLine)
		{
			// Output, deferred printers and the last error all start empty for each command.
			m_sbOutput.Clear();
			m_liPrintAfterFrame.Clear();
			m_strLastError = null;
			// Splits the line into at most two parts, the command word and the rest. For "set
			// TorsoClothing leather jacket" the command is "set", strArguments is "TorsoClothing
			// leather jacket" and the word array is [TorsoClothing, leather, jacket].
			string[] arWords = _strCommandLine.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
			// A blank line returns nothing and runs no frame.
			if (arWords.Length == 0)
			{
				return string.Empty;
			}
			string strArguments = arWords.Length > 1 ? arWords[1].Trim() : string.Empty;
			try
			{
				RunCommand(arWords[0].ToLowerInvariant(), strArguments, strArguments.Split(' ', StringSplitOptions.RemoveEmptyEntries));
				// frames runs its own frames, so it does not get an extra one.
				if (arWords[0] != "frames")
				{
					EngineLoop.RunFrame();
				}
				// The printers run after the frame, so they see the state that frame produced,
				// including deferred destroys.
				m_liPrintAfterFrame.ForEach(x => x());
			}
			catch (Exception exception) when (exception is ArgumentException || exception is FormatException || exception is IndexOutOfRangeException)
			{
				// Only argument, format and index errors become a refusal, such as a missing word
				// when _arArguments[0] is read. Any other exception leaves Execute, and the output
				// gathered for that line is never returned.
				Print($"refused: {exception.Message}");
			}
			return m_sbOutput.ToString();
		}

		private void RunCommand(string _strCommand, string _strArguments, string[] _arArguments)
		{
			// Either value may be null; the cases check what they need, mostly through the Require
			// methods.
			CharacterLibraryManager library = CharacterLibraryManager.Instance;
			CharacterCreator creator = CharacterCreator.Instance;
			switch (_strCommand)
			{
				case "library":
					// Refused when the manager is gone, as it is after a choice, or when a library
					// is already loaded.
					if (library == null || CharacterLibraryManager.bLibraryInitialized)
					{
						throw new ArgumentException("the library is loaded already, or the game has left it");
					}
					// The text after the context word names a character to leave out: "library
					// <context> Ann" gives "Ann". With no words at all, reading _arArguments[0]
					// throws and the command is refused.
					CharacterLibraryManager.s_strIgnoreCharacterName = _strArguments.Substring(_arArguments[0].Length).Trim();
					library.LoadCharacterLibrary(Enum.Parse<CharacterLibraryContext>(_arArguments[0], true));
					// Entering the library waits for the initialized callback, which is registered
					// here after the load call.
					CharacterLibraryManager.AddLibraryInitializedListener(() => CharacterLibraryManager.Instance.EnterLibrary());
					m_liPrintAfterFrame.Add(PrintLibrary);
					break;
				case "next":
				case "prev":
					RequireLibrary();
					// "next" steps one slot forward and "prev" one back; the game's return value
					// decides whether the result is shown or refused.
					PrintResult(library.bNavigateSlots(_strCommand == "next" ? 1 : -1), $"front character #{library.iFrontCharacterIndex}");
					break;
				case "frames":
					// The whole argument must be a single integer.
					RunFrames(int.Parse(_strArguments, CultureInfo.InvariantCulture));
					Print($"frame {Time.frameCount}");
					break;
				case "point":
					RequireLibrary();
					// Screen x and y are parsed with the invariant culture, so decimals use a dot.
					library.HandlePointerOverCharacterSelection(new Vector2(fParse(_arArguments[0]), fParse(_arArguments[1])));
					Print($"highlighted: {strSlotCharacterName(CustomizableLibraryCharacter.PointerOverCharacter)}");
					break;
				case "click":
					RequireLibrary();
					PrintResult(library.bOnSelectCharacterInput(), $"front character #{library.iFrontCharacterIndex}");
					break;
				case "new":
					RequireLibrary();
					library.CreateNewCharacter();
					m_liPrintAfterFrame.Add(PrintSession);
					break;
				case "random":
					RequireSession();
					switch (_strArguments.ToLowerInvariant())
					{
						case "body": creator.RandomizeBodyBase(); break;
						case "head": creator.RandomizeHeadBase(); break;
						case "bodystyle": creator.RandomizeBodyStyle(); break;
						case "headstyle": creator.RandomizeHeadStyle(); break;
						default: throw new ArgumentException("random takes body, head, bodystyle or headstyle");
					}
					m_liPrintAfterFrame.Add(PrintSession);
					break;
				case "set":
					RequireSession();
					// The first word is the category and the rest is the display name, which may
					// contain spaces.
					SetItem(_arArguments[0], _strArguments.Substring(_arArguments[0].Length).Trim());
					break;
				case "skin":
					RequireSession();
					creator.SetSkinColorValues(fParse(_arArguments[0]), fParse(_arArguments[1]));
					m_liPrintAfterFrame.Add(PrintSession);
					break;
				case "body":
					RequireSession();
					creator.SetRelativeBodySize(fParse(_arArguments[0]), fParse(_arArguments[1]));
					m_liPrintAfterFrame.Add(PrintSession);
					break;
				case "head":
					RequireSession();
					creator.SetRelativeHeadSize(fParse(_arArguments[0]), fParse(_arArguments[1]));
					m_liPrintAfterFrame.Add(PrintSession);
					break;
				case "eyes":
					RequireSession();
					// With a single colour, both eyes get it.
					creator.SetEyeColors(ParseColor(_arArguments[0]), ParseColor(_arArguments[_arArguments.Length > 1 ? 1 : 0]));
					m_liPrintAfterFrame.Add(PrintSession);
					break;
				case "hair":
					RequireSession();
					// With a single colour, base and second hair colour are the same.
					creator.SetBaseAndSecondHairColor(ParseColor(_arArguments[0]), ParseColor(_arArguments[_arArguments.Length > 1 ? 1 : 0]));
					m_liPrintAfterFrame.Add(PrintSession);
					break;
				case "name":
					RequireSession();
					// Checked first, so an empty or taken name never reaches SetCharacterName.
					if (!creator.bValidateName(_strArguments))
					{
						throw new ArgumentException($"the name '{_strArguments}' is empty or taken");
					}
					creator.SetCharacterName(_strArguments);
					Print($"name: {creator.CharacterConfiguration.m_strCharacterName}");
					break;
				case "focus":
					RequireCreator();
					// Outside a session, only the camera is moved to the anchor.
					BodyArea eBodyArea = Enum.Parse<BodyArea>(_strArguments, true);
					if (CharacterCreator.bActive)
					{
						creator.SetBodyAreaFocus(eBodyArea);
					}
					else
					{
						creator.SetBodyAreaFocusForCamera(m_creatorCamera, eBodyArea);
					}
					Print($"camera anchor: {eBodyArea}");
					break;
				case "load":
					RequireSession();
					// Loaded into the running session with false as the second argument, whereas
					// the avatar's revert path passes true.
					CharacterCustomizationSaveData savedCharacter = LoadSavedCharacter(_strArguments) ?? throw new ArgumentException($"no saved character '{_strArguments}'");
					creator.LoadConfiguration(savedCharacter, false);
					m_liPrintAfterFrame.Add(PrintSession);
					break;
				case "save":
				case "play":
					RequireSession();
					FinishCustomizationMode eFinishMode = _strCommand == "save" ? FinishCustomizationMode.SaveToLibrary : FinishCustomizationMode.SaveAndPlay;
					bool bSaved = false;
					// bSaved turns true only if SaveToLibrary calls back before it returns. The
					// callback then finishes the session in save-only or save-and-play mode.
					creator.SaveToLibrary(() =>
					{
						bSaved = true;
						creator.FinishCharacterCreation(eFinishMode);
					});
					PrintResult(bSaved, "saved");
					break;
				case "revert":
					RequireSession();
					creator.RevertChangesAndFinish();
					Print("reverted");
					break;
				case "delete":
					RequireLibrary();
					// Success is judged only by the count event having lowered m_iCharacters
					// during the call.
					int iCharactersBefore = m_iCharacters;
					library.DeleteSelectedCharacter();
					PrintResult(m_iCharacters < iCharactersBefore, $"{m_iCharacters} characters");
					break;
				case "choose":
					RequireLibrary();
					library.ChooseCurrentCharacter();
					// Reports success whenever any choice has been recorded so far, showing the
					// latest chosen name.
					PrintResult(m_strChosenCharacter != null, $"chosen: {m_strChosenCharacter}");
					break;
				case "customize":
					if (Avatar == null || CharacterCreator.bActive)
					{
						throw new ArgumentException("no avatar in game, or a session is running");
					}
					// Starts an in-game session on the spawned avatar with the configuration it
					// was spawned with.
					creator.StartCharacterCreation(m_creatorCamera, CharacterCustomizationContext.IngameCustomization, Avatar, AvatarConfiguration);
					m_liPrintAfterFrame.Add(PrintSession);
					break;
				case "reward":
					// The reward is found by its localized name. The print then lists every
					// database entry that ProgressionSaveData reports as unlocked, not only the
					// reward's own items.
					RequireCreator();
					(m_assets.liRewards.Find(x => x.strGetName() == _strArguments) ?? throw new ArgumentException($"no reward '{_strArguments}'")).UnlockReward();
					Print($"unlocked: {string.Join(", ", m_assets.Database.CachedReferences.Where(x => ProgressionSaveData.bIsNonDefaultCustomizationPieceUnlocked(x.strGuid)).Select(x => ((UnityEngine.Object)x).name))}");
					break;
				case "apparelset":
					// Needs neither the library nor the creator; the set is matched by asset name
					// with case.
					CharacterCustomizationApparelSet apparelSet = m_assets.liApparelSets.Find(x => x.name == _strArguments) ?? throw new ArgumentException($"no apparel set '{_strArguments}'");
					Print($"{apparelSet.name} unlocked: {apparelSet.bIsSetUnlocked()}");
					break;
				case "style":
					RequireCreator();
					CustomizationStyleTag eStyleTag = Enum.Parse<CustomizationStyleTag>(_strArguments, true);
					// An empty guid means no locked basic or special piece carries the tag, and it
					// is printed as none.
					string strGuid = m_assets.Database.strGetRandomLockedBasicOrSpecialCustomizationPieceWithTag(eStyleTag);
					(int iUnlocked, int iTotal) = m_assets.Database.GetUnlockedAndTotalBasicSpecialPiecesWithStyleTag(eStyleTag);
					Print($"random locked piece: {(strGuid.Length == 0 ? "none" : m_assets.Database.GetScriptableObject(strGuid).name)} {strGuid}");
					Print($"unlocked {iUnlocked} of {iTotal}");
					break;
				case "locked":
					RequireCreator();
					// Each locked guid is looked up again to print its asset name.
					foreach (string strLockedGuid in m_assets.Database.GetGUIDsOfLockedPieces())
					{
						Print($"{strLockedGuid} {m_assets.Database.GetScriptableObject(strLockedGuid).name}");
					}
					break;
				case "items":
					RequireCreator();
					PrintItems(Enum.Parse<ItemCategory>(_strArguments, true));
					break;
				case "show":
					// Only queues the three printers; the frame runs as it does for any other
					// command.
					m_liPrintAfterFrame.Add(PrintLibrary);
					m_liPrintAfterFrame.Add(PrintSession);
					m_liPrintAfterFrame.Add(PrintCameraInputAndFiles);
					break;
				default:
					throw new ArgumentException($"unknown command '{_strCommand}'");
			}
		}

		private static void RequireLibrary()
		{
			// Most library commands need the loaded library, not just an existing manager.
			if (!CharacterLibraryManager.bLibraryInitialized)
			{
				throw new ArgumentException("the character library is not open");
			}
		}

		/// <summary>
		/// The creator, and the customization database that it loads, come with the creator scene
		/// that the library loads; the scene stays in game.
		/// </summary>
		private static void RequireCreator()
		{
			// Checks only that the creator exists, not that a session is running.
			if (CharacterCreator.Instance == null)
			{
				throw new ArgumentException("the creator scene is not loaded: open the library first");
			}
		}

		private static void RequireSession()
		{
			// Commands that edit the configuration need a running session.
			if (!CharacterCreator.bActive)
			{
				throw new ArgumentException("no creator session is running");
			}
		}

		/// <summary>
		/// A refusal adds the last logged error when there is one, as in "refused:
		/// &lt;message&gt;".
		/// </summary>
		private void PrintResult(bool _bDone, string _strResult) => Print(_bDone ? _strResult : $"refused{(m_strLastError != null ? ": " + m_strLastError : string.Empty)}");

		private void Print(string _strLine) => m_sbOutput.AppendLine(_strLine);

		/// <summary>
		/// Uses the invariant culture, so decimals always take a dot, whatever the machine's
		/// settings.
		/// </summary>
		private static float fParse(string _str) => float.Parse(_str, CultureInfo.InvariantCulture);

		private static Color ParseColor(string _str)
		{
			// Accepts "RGB" or "RRGGBB", with or without "#". Three digits are doubled: "f80"
			// becomes "ff8800", which gives red 1, green 136/255 ≈ 0.53 and blue 0. Alpha is
			// always 1.
			string strHex = _str.TrimStart('#');
			if (strHex.Length == 3)
			{
				strHex = string.Concat(strHex.Select(c => $"{c}{c}"));
			}
			int iRgb = int.Parse(strHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			return new Color(((iRgb >> 16) & 0xFF) / 255f, ((iRgb >> 8) & 0xFF) / 255f, (iRgb & 0xFF) / 255f);
		}
		#endregion Commands

		#region Items
		/// <summary>The categories of CharacterCreatorEnums that hold items.</summary>
		internal enum ItemCategory
		{
			/// <summary>
			/// The last five names must also exist in BodyStyleCategory, since SetItem converts
			/// them into that enum by name.
			/// </summary>
			BodyArchetype, IdlePose, FaceArchetype, RestingFace, FaceDetails, EyebrowType, Hairstyle, FaceAccessory, Glasses, Makeup,
			TorsoClothing, WristAccessory, LegClothing, FootClothing, NeckAccessory
		}

		/// <summary>The grid of a category: pieces with their variants, or variants alone.</summary>
		internal IEnumerable<ICharacterCustomizationGridItem> GetGridItems(ItemCategory _eCategory)
		{
			// RestingFace comes from the current configuration's face and is empty without one; it
			// also needs a creator instance. The final arm serves NeckAccessory.
			CharacterCustomizationItemContainer items = m_assets.Items;
			return _eCategory switch
			{
				ItemCategory.BodyArchetype => items.arBodyTypes,
				ItemCategory.IdlePose => items.arIdlePoses,
				ItemCategory.FaceArchetype => items.arFaces,
				ItemCategory.RestingFace => CharacterCreator.Instance.CharacterConfiguration?.Face?.arRestingFaces ?? new FacialExpressionCustomizationItemData[0],
				ItemCategory.FaceDetails => items.arFaceDetails,
				ItemCategory.EyebrowType => items.arEyebrows,
				ItemCategory.Hairstyle => items.arHairstyles,
				ItemCategory.FaceAccessory => items.arFaceAccessories,
				ItemCategory.Glasses => items.arGlasses,
				ItemCategory.Makeup => items.arMakeup,
				ItemCategory.TorsoClothing => items.arTorsoClothing,
				ItemCategory.WristAccessory => items.arWristAccessories,
				ItemCategory.LegClothing => items.arLegClothing,
				ItemCategory.FootClothing => items.arFootClothing,
				_ => items.arNeckAccessories,
			};
		}

		private IEnumerable<CharacterCustomizationItemVariant_SO> GetVariants(ItemCategory _eCategory)
		{
			// A piece contributes its variants and a bare variant stands for itself, so "Freckles"
			// yields "Light Freckles" and "Dense Freckles".
			return GetGridItems(_eCategory).SelectMany(x => x is CharacterCustomizationItemPiece_SO piece ? piece.arItemVariants : new[] { (CharacterCustomizationItemVariant_SO)x });
		}

		private void PrintItems(ItemCategory _eCategory)
		{
			CharacterCreator creator = CharacterCreator.Instance;
			// Male is assumed while no configuration or body type is set.
			BodyType eBodyType = creator.CharacterConfiguration?.BodyTypeData?.eBodyType ?? BodyType.Male;
			Print($"{_eCategory} in {creator.eContext} for {eBodyType}:");
			foreach (ICharacterCustomizationGridItem gridItem in GetGridItems(_eCategory))
			{
				PrintGridItem(gridItem, string.Empty, creator.eContext, eBodyType);
				if (gridItem is CharacterCustomizationItemPiece_SO piece)
				{
					// A piece's variants are printed under it, indented by two spaces.
					foreach (ICharacterCustomizationGridItem variant in piece.arICharacterCustomizationGridItems)
					{
						PrintGridItem(variant, "  ", creator.eContext, eBodyType);
					}
				}
			}
		}

		private void PrintGridItem(ICharacterCustomizationGridItem _gridItem, string _strIndent, CharacterCustomizationContext _eContext, BodyType _eBodyType)
		{
			AssetReferenceSprite iconRef = _gridItem.GetIconRef(_eBodyType);
			// An icon without a valid key prints none. A loaded icon prints its sprite name, such
			// as "Icon Round Glasses".
			string strIcon = iconRef != null && iconRef.RuntimeKeyIsValid() ? Addressables.LoadAssetAsync<Sprite>(iconRef).WaitForCompletion()?.name : "none";
			Print($"{_strIndent}{(_gridItem.bIsVariant ? "variant" : "piece")} '{_gridItem.strDisplayName}' available={_gridItem.bIsAvailable(_eContext)} icon={strIcon}");
		}

		/// <summary>
		/// Applies an item as the creator's UI would, after asking whether it may be picked in
		/// this context.
		/// </summary>
		private void SetItem(string _strCategory, string _strItemName)
		{
			ItemCategory eCategory = Enum.Parse<ItemCategory>(_strCategory, true);
			CharacterCreator creator = CharacterCreator.Instance;
			// Takes the first variant whose display name matches, ignoring case.
			CharacterCustomizationItemVariant_SO variant = GetVariants(eCategory).FirstOrDefault(x => string.Equals(x.strDisplayName, _strItemName, StringComparison.OrdinalIgnoreCase))
				?? throw new ArgumentException($"no {eCategory} item '{_strItemName}'");
			// Checked before applying, so an item that is locked or excluded in this context
			// leaves the configuration untouched.
			if (!creator.bIsItemVariantAvailableAndUnlocked(variant))
			{
				throw new ArgumentException($"'{variant.strDisplayName}' is not available in {creator.eContext}");
			}

			switch (eCategory)
			{
				case ItemCategory.BodyArchetype: creator.SetBodyBaseCustomizationItem(variant, BodyBaseCategory.BodyArchetype); break;
				case ItemCategory.IdlePose: creator.SetBodyBaseCustomizationItem(variant, BodyBaseCategory.IdlePose); break;
				case ItemCategory.FaceArchetype: creator.SetFace((FaceCustomizationItemData)variant); break;
				case ItemCategory.RestingFace: creator.SetRestingFace((FacialExpressionCustomizationItemData)variant); break;
				case ItemCategory.FaceDetails: creator.SetFaceDetails((TextureArrayCustomizationItemVariant_SO)variant); break;
				case ItemCategory.EyebrowType: creator.SetEyebrows((TextureArrayCustomizationItemVariant_SO)variant); break;
				case ItemCategory.Hairstyle: creator.SetHairstyle((HairstyleCustomizationItemData)variant); break;
				case ItemCategory.FaceAccessory: creator.SetFaceAccessory((FaceAccessoryCustomizationItemVariant_SO)variant); break;
				case ItemCategory.Glasses: creator.SetGlasses((GlassesCustomizationItemVariant_SO)variant); break;
				case ItemCategory.Makeup: creator.SetMakeup((TextureArrayCustomizationItemVariant_SO)variant); break;
				// The clothing and accessory categories share one setter, with the category name
				// converted to BodyStyleCategory.
				default: creator.SetBodyStyleCustomizationItem(variant, Enum.Parse<BodyStyleCategory>(eCategory.ToString())); break;
			}
			// The session is printed once the frame has run.
			m_liPrintAfterFrame.Add(PrintSession);
		}
		#endregion Items

		#region Show
		private void PrintLibrary()
		{
			CharacterLibraryManager library = CharacterLibraryManager.Instance;
			if (library == null)
			{
				// A missing manager means the game has left the library; once an avatar exists,
				// the chosen name is shown too.
				Print($"library: closed{(Avatar != null ? $"; in game as '{m_strChosenCharacter}'" : string.Empty)}");
				return;
			}
			Print($"library: context={library.eContext} state={library.eActiveState} characters={m_iCharacters} front=#{library.iFrontCharacterIndex}");
			// Before initialization, only the header line is printed.
			if (!CharacterLibraryManager.bLibraryInitialized)
			{
				return;
			}
			Camera camera = m_creatorCamera.Camera;
			// Slots are listed by anchor index, including inactive ones.
			foreach (CharacterLibrarySlot slot in library.GetComponentsInChildren<CharacterLibrarySlot>(true).OrderBy(x => x.iAnchorIndex))
			{
				CustomizableLibraryCharacter libraryCharacter = slot.LibraryCharacter;
				// Screen position of a point 1 m above the slot, printed rounded to whole units.
				Vector3 v3Screen = camera.WorldToScreenPoint(slot.transform.position + new Vector3(0f, 1f, 0f));
				string strCharacter = libraryCharacter == null ? "empty" : $"'{strSlotCharacterName(libraryCharacter)}'{(libraryCharacter.CustomizableCharacter.gameObject.activeInHierarchy ? string.Empty : " hidden")}";
				// The despawn effect is read through the m_vfxDespawn field.
				string strEffect = libraryCharacter != null && libraryCharacter.Get<ParticleSystem>("m_vfxDespawn").isPlaying ? " despawn effect playing" : string.Empty;
				Print($"  anchor {slot.iAnchorIndex}: {slot.name} {strCharacter} screen ({v3Screen.x:F0}, {v3Screen.y:F0}){strEffect}");
			}
			Print($"  highlighted: {strSlotCharacterName(CustomizableLibraryCharacter.PointerOverCharacter)}");
		}

		private static string strSlotCharacterName(CustomizableLibraryCharacter _libraryCharacter)
		{
			// none covers a missing character, a missing slot and a slot without a configuration.
			if (_libraryCharacter == null || _libraryCharacter.m_librarySlot == null)
			{
				return "none";
			}
			return _libraryCharacter.m_librarySlot.Get<CharacterCustomizationSaveData>("m_characterConfiguration")?.m_strCharacterName ?? "none";
		}

		private void PrintSession()
		{
			CharacterCreator creator = CharacterCreator.Instance;
			// Without a session, the avatar is still printed if there is one.
			if (creator == null || !CharacterCreator.bActive)
			{
				Print("creator: no session");
				if (Avatar != null)
				{
					PrintCharacter(Avatar);
				}
				return;
			}
			CharacterCustomizationSaveData config = creator.CharacterConfiguration;
			// The creation time is printed in the universal sortable "u" format.
			Print($"creator: context={creator.eContext} name='{config.m_strCharacterName}' created={config.m_creationTime:u}");
			Print($"  body={strName(config.BodyTypeData)} idle={strName(config.IdlePose)} skin={config.m_v2SkinColorSliderValues} bodySize={config.m_v2RelativeBodySize} headSize={config.m_v2RelativeHeadSize}");
			Print($"  face={strName(config.Face)} resting={strName(config.RestingFace)} details={strName(config.FaceDetails)} eyebrows={strName(config.Eyebrows)} eyes={config.m_eyeColor1} {config.m_eyeColor2}");
			Print($"  hairstyle={strName(config.Hairstyle)} hair={config.m_baseHairColor} {config.m_secondHairColor} faceAccessory={strName(config.FaceAccessory)} glasses={strName(config.Glasses)} makeup={strName(config.Makeup)}");
			Print($"  torso={strName(config.TorsoClothing)} wrist={strName(config.WristAccessory)} legs={strName(config.LegClothing)} feet={strName(config.FootClothing)} neck={strName(config.NeckAccessory)}");
			PrintCharacter(creator.CustomizableCharacterInstance);
		}

		private static string strName(UnityEngine.Object _object) => _object == null ? "none" : _object.name;

		/// <summary>What the character instance holds: items, scales, property blocks, idle state.</summary>
		private void PrintCharacter(CustomizableCharacter _character)
		{
			// Head items are looked for under the head bone that BuildCharacter gave the slot.
			Transform tHead = _character.Get<HeadCustomizationSlot>("m_head").Get<Transform>("m_tHeadBone");
			Print($"  character: {_character.name} scale={_character.transform.localScale}{(_character.gameObject.activeInHierarchy ? string.Empty : " hidden")}");
			// Only instantiated objects are listed, recognised by Unity's "(Clone)" name suffix.
			Print($"  head: {string.Join(", ", tHead.GetComponentsInChildren<Transform>().Where(x => x.name.EndsWith("(Clone)")).Select(x => $"{x.name} scale={x.localScale}"))}");
			Print($"  body: {string.Join(", ", _character.GetComponentsInChildren<OutfitCustomizationItem>().Select(x => x.name))}");
			CustomizableFace face = tHead.GetComponentInChildren<CustomizableFace>();
			if (face != null)
			{
				Print($"  face skin: {strPropertyBlock(face.Get<SkinnedMeshRenderer>("m_skinRenderer"), "_SkinColor", "_FaceDetailIndex", "_EyebrowIndex", "_MakeupIndex", "_BaseHairColor", "_ShavedHair")}");
				Print($"  eyes: {strPropertyBlock(face.Get<SkinnedMeshRenderer>("m_eyeRenderer"), "_EyeColor1", "_EyeColor2")}");
				Print($"  resting face: {strClip(face.GetComponent<Animator>())}");
			}
			HairCustomizationItem hair = tHead.GetComponentInChildren<HairCustomizationItem>();
			if (hair != null)
			{
				Print($"  hair: {strPropertyBlock(hair.Get<SkinnedMeshRenderer>("m_hairRenderer"), "_BaseHairColor", "_SecondHairColor")}");
			}
			// The body skin colour is read from the first outfit's first renderer only.
			OutfitCustomizationItem outfit = _character.GetComponentInChildren<OutfitCustomizationItem>();
			if (outfit != null)
			{
				Print($"  body skin: {strPropertyBlock(outfit.GetComponentInChildren<SkinnedMeshRenderer>(), "_SkinColor")}");
			}
			Animator animator = _character.Animator;
			// The state on layer 0 is matched against the known state names in order.
			string strState = s_arIdleStates.FirstOrDefault(x => animator.GetCurrentAnimatorStateInfo(0).IsName(x)) ?? "none";
			// wand shows the wand object's own active flag, not its state in the hierarchy.
			Print($"  animator: state={strState} clip={strClip(animator)} wand={_character.Get<GameObject>("m_goWand").activeSelf}");
		}

		private static string strClip(Animator _animator)
		{
			AnimatorClipInfo[] arClips = _animator.GetCurrentAnimatorClipInfo(0);
			// Only the first clip on layer 0 is shown, or none when no clip plays.
			return arClips.Length == 0 ? "none" : arClips[0].clip.name;
		}

		private static string strPropertyBlock(Renderer _renderer, params string[] _arProperties)
		{
			// Reads the renderer's property block, not its material. Names ending in "Index" are
			// read as integers, "_ShavedHair" as the texture's name, and all others as colours.
			MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
			_renderer.GetPropertyBlock(propertyBlock);
			return string.Join(" ", _arProperties.Select(strProperty =>
			{
				int iId = Shader.PropertyToID(strProperty);
				object value = strProperty.EndsWith("Index") ? propertyBlock.GetInt(iId) : strProperty == "_ShavedHair" ? strName(propertyBlock.GetTexture(iId)) : propertyBlock.GetColor(iId);
				return $"{strProperty}={value}";
			}));
		}

		private void PrintCameraInputAndFiles()
		{
			Print($"camera: position={m_creatorCamera.transform.position}");
			RewiredControllerManager input = RewiredControllerManager.Instance;
			Print($"input: stack=[{string.Join(", ", input.liRuleSetStack)}] active=[{string.Join(", ", input.ActiveRuleSets)}]");
			// Save files come from the Characters folder under persistentDataPath, sorted by name.
			// A missing folder lists nothing.
			string strFolder = Path.Combine(Application.persistentDataPath, "Characters");
			string[] arFiles = Directory.Exists(strFolder) ? Directory.GetFiles(strFolder).Select(Path.GetFileName).OrderBy(x => x).ToArray() : new string[0];
			Print($"files: {Application.persistentDataPath}: {string.Join(", ", arFiles)}");
			// A missing UIAudio prints an empty list. Otherwise every one-shot clip its audio
			// source has played is listed by name.
			UIAudio uiAudio = LB_Utility.Singletons.MonoBehaviourSingleton<UIAudio>.Instance;
			Print($"sounds: {(uiAudio == null ? string.Empty : string.Join(", ", uiAudio.GetComponent<AudioSource>().playedOneShots.Select(strName)))}");
		}
		#endregion Show
	}
}
