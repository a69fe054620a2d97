/*
 * Runs the character library, a ring of slots parked at scene anchors that shows saved character
 * configurations around a front anchor and lets the player browse, create, delete and choose
 * characters. LoadCharacterLibrary loads the creator scene; once the CharacterCreator instance
 * exists, Initialize reads the saved configurations, sorts them newest first, builds one slot per
 * anchor and fills them around the last played character. It keeps three indexes: the fixed front
 * anchor, the slot currently there and the list index of the front character. Navigation moves
 * slots between anchors and Update animates it; creation inserts a copy at list index 0, which the
 * CharacterCreator's finish event keeps or discards.
 */
using System;
using ELLEDEX.CharacterCreation.Items;
using ELLEDEX.InputUtils;
using ELLEDEX.SaveLoad;
using LB_Utility.Maths;
using LB_Utility.Singletons;
using LB_Utility.Unity;
using ELLEDEX.SceneManagement;
using Rewired;
using UnityEngine;

namespace ELLEDEX.CharacterCreation.CharacterLibrary
{
	public class CharacterLibraryManager : MonoBehaviourSingleton<CharacterLibraryManager>
	{
		#region Configuration
		[SerializeField] private AssetReferenceSceneAsset m_characterCreatorScene = null;
		[SerializeField] private CustomizableLibraryCharacter p_characterPrefab = null;
		/// <summary>
		/// Fallback configurations per body type, passed to each slot along with a character's own
		/// configuration; GetBodyTypeDefaultConfiguration picks between them.
		/// </summary>
		[SerializeField] private CharacterCustomizationSaveData m_defaultConfigurationMale;
		[SerializeField] private CharacterCustomizationSaveData m_defaultConfigurationFemale;
		
		/// <summary>
		/// Source of the random starting configuration for CreateNewCharacter.
		/// </summary>
		[SerializeField] private CharacterLibraryDefaultConfigContainer m_defaultConfigContainer = null;
		[SerializeField] private CharacterLibrarySlot p_librarySlot = null;
		
		[SerializeField] private CharacterCreatorCamera m_characterCreatorCam = null;
		[SerializeField] private LayerMask m_pointerLayerMask;
		[SerializeField, ActionIdProperty(typeof(RewiredConsts.Actions))] private int m_iSelectCharacterAction;
		
		/// <summary>
		/// Seconds one navigation move takes; Update divides the elapsed unscaled time by it to get
		/// the curve input.
		/// </summary>
		[SerializeField, Min(0f)] private float m_fLerpSlotsDuration = 0.5f;
		[SerializeField] private AnimationCurve m_lerpSlotsCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
		#endregion Configuration

		#region Custom Types
		public enum ActiveState { Inactive, Active, CharacterCreator }
		public delegate void ActiveStateChangedEvent(ActiveState _eActiveState);
		public delegate void CharacterChosenEvent(string _strCharacterName);
		public delegate void CharacterLibraryInitializedEvent(int _iCharacters);
		#endregion Custom Types

		#region Member Fields
		/// <summary>
		/// Anchor positions of the ring; Awake picks the middle one as the front anchor, and
		/// InstantiateCharacterSlots creates one slot per anchor.
		/// </summary>
		[SerializeField] private Transform[] m_arSlotAnchors;

		public CharacterCreatorCamera CharacterCreatorCamera => m_characterCreatorCam;

		/// <summary>
		/// Saved configurations, newest first after loading; while the creator is open, index 0
		/// also holds the character being created. Null until Initialize and after OnDestroy.
		/// </summary>
		private System.Collections.Generic.List<CharacterCustomizationSaveData> m_liCharacterConfigurations;

		private CharacterLibrarySlot[] m_arLibrarySlots;
		/// <summary>
		/// Index into m_arSlotAnchors of the front anchor, set once in Awake.
		/// </summary>
		private int m_iFrontAnchorIndex;
		/// <summary>
		/// Offsets between the slot standing at the front anchor and that anchor, used to convert
		/// anchor indexes to slot indexes and back. With front anchor 2 and front slot 0, the
		/// slot-to-anchor offset is 2 and the anchor-to-slot offset is -2.
		/// </summary>
		private int iCurrentFrontAnchorToSlotOffset => m_iFrontSlotIndex - m_iFrontAnchorIndex;
		private int iCurrentFrontSlotToAnchorOffset => m_iFrontAnchorIndex - m_iFrontSlotIndex;
		/// <summary>
		/// Which slot currently stands at the front anchor; it starts at 0 and changes with each
		/// navigation step.
		/// </summary>
		private int m_iFrontSlotIndex;
		/// <summary>
		/// List index of the character at the front anchor; the other anchors show the neighbours
		/// at list offsets equal to their distance from the front anchor.
		/// </summary>
		private int m_iFrontCharacterIndex;
		public int iFrontCharacterIndex => m_iFrontCharacterIndex;
		public CharacterLibrarySlot FrontCharacterSlot => m_arLibrarySlots[m_iFrontSlotIndex];
		/// <summary>
		/// Front index restored when a newly created character is discarded.
		/// </summary>
		private int m_iFrontCharacterIndexBeforeCreatingNew;
		/// <summary>
		/// Count last reported through OnCharacterCountChanged; navigation and deletion read it
		/// rather than the list.
		/// </summary>
		private int m_iCharacters;

		public CharacterLibraryContext eContext { get; private set; }

		private ActiveState m_eActiveState;
		public ActiveState eActiveState
		{
			get => m_eActiveState;
			set => m_eActiveState = value;
		}

		/// <summary>
		/// Set by OnCharacterConfigurationSaved during a creation session and read when it finishes
		/// to decide whether the inserted copy stays.
		/// </summary>
		private bool m_bCreatedCharacterSaved;
		private bool m_bEnabledInputs;

		/// <summary>
		/// True while a navigation move is animating; Update only works while it is set, and
		/// bNavigateSlots refuses input until it clears.
		/// </summary>
		private bool m_bLerpingSlots;
		private float m_fLerpSlotsTime;
        #endregion Member Fields

        #region Member Properties
        /// <summary>
        /// Configurations with this name are dropped from the in-memory list during Initialize;
        /// nothing is removed from storage here.
        /// </summary>
        public static string s_strIgnoreCharacterName = null;

        /// <summary>
        /// Static, so listeners can register through AddLibraryInitializedListener before any
        /// instance exists.
        /// </summary>
        public static bool bLibraryInitialized { get; private set; }
		private static event Action OnLibraryInitialized;
		#endregion Member Properties

		#region Events
		public event ActiveStateChangedEvent OnActiveStateChanged;
		public event CharacterLibraryInitializedEvent OnCharacterCountChanged;
		public event Action<string> OnSelectedCharacterChanged;
		public event CharacterChosenEvent OnCharacterChosen;
		#endregion Events

		#region Member Methods
		protected override void Awake()
        {
			base.Awake();
			// Integer division picks the middle anchor: 5 anchors give 2, and 4 anchors also give
			// 2.
			m_iFrontAnchorIndex = m_arSlotAnchors.Length / 2;
        }

        protected override void OnDestroy()
        {
	        base.OnDestroy();
	        
	        OnActiveStateChanged = null;
	        OnCharacterCountChanged = null;
	        OnSelectedCharacterChanged = null;
	        m_liCharacterConfigurations = null;

	        // The flag, the listener event and the ignore name are static and outlive this
	        // instance, so they are reset here and a later manager starts uninitialized.
	        bLibraryInitialized = false;
	        OnLibraryInitialized = null;
	        OnCharacterChosen = null;
	        s_strIgnoreCharacterName = null;

	        // The CharacterCreator events are static and would otherwise keep calling this
	        // destroyed object.
	        CharacterCreator.OnConfigurationSaved -= OnCharacterConfigurationSaved;
	        CharacterCreator.OnCharacterCreationFinished -= OnCharacterConfigurationFinished;
        }

        private void Update()
        {
	        // Only runs during a navigation move; bNavigateSlots gives the moved slots a start
	        // anchor before setting the flag.
	        if(!m_bLerpingSlots)
		        return;
	        
	        // update lerp state
	        m_fLerpSlotsTime += Time.unscaledDeltaTime;
	        // With the default EaseInOut curve and a 0.5 s duration, 0.25 s gives input 0.5 and
	        // output 0.5, and the output reaches 1 at the full duration.
	        float fLerpProgress = m_lerpSlotsCurve.Evaluate(m_fLerpSlotsTime / m_fLerpSlotsDuration);
	        
	        // update slots
	        for (int i = 0; i < m_arLibrarySlots.Length; i++)
	        {
		        m_arLibrarySlots[i].UpdateMoveToAnchor(fLerpProgress);
	        }

	        // The move ends on the frame the curve output reaches 1, after the slots have been
	        // placed at that progress.
	        if (fLerpProgress >= 1f)
	        {
		        m_bLerpingSlots = false;
	        }
        }

        /// <summary>
        /// Stores the context that OnCharacterConfigurationFinished reads, then loads the creator
        /// scene; Initialize runs once the CharacterCreator instance is created.
        /// </summary>
        public void LoadCharacterLibrary(CharacterLibraryContext _eContext)
        {
	        DebugHelper.Log($"Load Character Library in Context {_eContext}.", LogPrefix.None, this);
	        
	        eContext = _eContext;
			
			// add listeners
			CharacterCreator.AddInstanceCreatedListener(Initialize);
			// Load Scene
			UnitySceneManager.LoadScene(m_characterCreatorScene);
        }
        
        private void Initialize()
        {
	        // A fresh list each time, so loading again does not duplicate configurations.
	        m_liCharacterConfigurations = new System.Collections.Generic.List<CharacterCustomizationSaveData>();

	        // when loading is completed, what should happen?
			SaveLoadManager.OnLoadFromStorageFinished += OnLoadingProcessFinished;

			// load all available files
			SaveLoadManager.Instance.LoadCharacterCustomizationFiles<CharacterCustomizationSaveData>(_file =>
			{
				// Null results are skipped, so the list holds only actual configurations.
				if (_file == null)
					return;

				m_liCharacterConfigurations.Add(_file);
			});
			
			//---------------------------------------
			void OnLoadingProcessFinished()
			{
				// Unsubscribes itself, so a later storage load does not run this again.
				SaveLoadManager.OnLoadFromStorageFinished -= OnLoadingProcessFinished;
				
				// sort configurations by creation time
				m_liCharacterConfigurations.Sort((x, y) => -DateTime.Compare(x.m_creationTime, y.m_creationTime));
				
				// find previously used character
				int iSelectedCharacter = 0;
				// Walking backwards lets RemoveAt run without skipping entries. The first
				// last-played match found, at the highest index, becomes the selection; with no
				// match the newest character at index 0 is selected.
				for (int i = m_liCharacterConfigurations.Count - 1; i >= 0; i--)
				{
					CharacterCustomizationSaveData configuration = m_liCharacterConfigurations[i];
					
					if(iSelectedCharacter == 0 && configuration.m_strCharacterName == SaveLoadManager.strLastPlayedCharacter)
						iSelectedCharacter = i;
					
					if(!String.IsNullOrEmpty(s_strIgnoreCharacterName) 
					   && configuration.m_strCharacterName == s_strIgnoreCharacterName)
					{
						m_liCharacterConfigurations.RemoveAt(i);
						if (iSelectedCharacter == i)
						{
							// Removing the first element will leave us with an invalid value of 1
							iSelectedCharacter = 0;
						}
						else if (iSelectedCharacter > i)
						{
							// The selected character sits behind the removed one and moves down with it
							iSelectedCharacter--;
						}
					}
				}
				
				// Forced, so listeners hear the initial count even when it equals the default of
				// 0.
				UpdateCharacterCount(true);
				// Slots must exist before LoadCharactersIntoSlots fills them.
				InstantiateCharacterSlots();

				// Load the stored characters into the library anchors
				LoadCharactersIntoSlots(iSelectedCharacter);
				
				// Pending listeners run once and are then cleared; listeners added later are
				// called directly by AddLibraryInitializedListener.
				bLibraryInitialized = true;
				OnLibraryInitialized?.Invoke();
				OnLibraryInitialized = null;
			}

			// Handle when a new character has been created
			CharacterCreator.OnCharacterCreationFinished += OnCharacterConfigurationFinished;
			CharacterCreator.OnConfigurationSaved += OnCharacterConfigurationSaved;
        }
		
        public static void AddLibraryInitializedListener(Action _delegate)
        {
	        // check if initialization has been completed
	        if (bLibraryInitialized)
	        {
		        // Already initialized: the queued event has fired and been cleared, so the
		        // delegate is called at once instead.
		        _delegate?.Invoke();
		        return;
	        }

	        OnLibraryInitialized += _delegate;
        }

		/// <summary>
		/// Opens browsing mode and points the creator camera at the whole body.
		/// </summary>
		public void EnterLibrary()
		{
			SetActiveState(ActiveState.Active);
			
			CharacterCreator.Instance.SetBodyAreaFocusForCamera(m_characterCreatorCam, BodyArea.Whole);
		}

        /// <summary>
        /// Active shows all anchors and pushes the library input rules; CharacterCreator hides
        /// every anchor except the front one, which keeps its current state; Inactive hides all
        /// anchors and pops the rules.
        /// </summary>
        public void SetActiveState(ActiveState _eActiveState)
        {
	        eActiveState = _eActiveState;

	        EnableSlotAnchors((eActiveState == ActiveState.Active), (eActiveState == ActiveState.CharacterCreator));
	        
	        if (eActiveState == ActiveState.Active)
	        {
		        EnableInputs();
	        }
	        else
	        {
		        DisableInputs();
	        }

	        OnActiveStateChanged?.Invoke(eActiveState);
        }

        /// <summary>
        /// Creates one slot per anchor, parented to this object and suffixed with its index. The
        /// front slot index is still 0 here, so each slot is mapped to its anchor through the front
        /// anchor offset; the null start makes MoveToAnchor place it immediately.
        /// </summary>
        private void InstantiateCharacterSlots()
        {
	        m_arLibrarySlots = new CharacterLibrarySlot[m_arSlotAnchors.Length];
	        for (var i = 0; i < m_arLibrarySlots.Length; i++)
	        {
		        CharacterLibrarySlot newSlot = Instantiate(p_librarySlot, transform);
		        newSlot.name += $"_{i}";
		        m_arLibrarySlots[i] = newSlot;
		        m_arLibrarySlots[i].MoveToAnchor(null, tGetAnchorForSlot(i, out int iAnchorIndex), iAnchorIndex);
	        }
        }

        /// <summary>
        /// Refills every slot for a new front character; a slot whose anchor maps outside the list
        /// gets null and drops its character. With front anchor 2 and front character 0, anchors 0
        /// and 1 map to -2 and -1 and stay empty.
        /// </summary>
        private void LoadCharactersIntoSlots(int _iFrontCharacterIndex)
        {
	        m_iFrontCharacterIndex = _iFrontCharacterIndex;

	        for (var i = 0; i < m_arLibrarySlots.Length; i++)
	        {
		        CharacterCustomizationSaveData characterConfig = GetCharacterAtSlot(i);
		        var defaultConfig = GetBodyTypeDefaultConfiguration(characterConfig?.BodyTypeData);
		        m_arLibrarySlots[i]
			        .LoadCharacterConfiguration(characterConfig, p_characterPrefab,
			                                    defaultConfig);
	        }
	        
	        // Reports an empty name when the list has no entry at the front index, for example
	        // when there are no saved characters.
	        OnSelectedCharacterChanged?.Invoke(m_liCharacterConfigurations.Count > m_iFrontCharacterIndex ? m_liCharacterConfigurations[m_iFrontCharacterIndex].m_strCharacterName : String.Empty);
        }
		
		private void EnableInputs()
		{
			if(m_bEnabledInputs)
				return;
			
			// Pushes the library rule set for all players and DisableInputs pops it; the
			// m_bEnabledInputs flag keeps each push paired with one pop.
			RewiredControllerManager.Instance.PushControllerMapRuleSetAllPlayers(ControllerMapRuleSet.CharacterLibraryCamFocused, false);
			
			m_bEnabledInputs = true;
		}
		
		private void DisableInputs()
		{
			if(!m_bEnabledInputs)
				return;
		
			RewiredControllerManager.Instance.PopControllerMapRuleSetAllPlayers(ControllerMapRuleSet.CharacterLibraryCamFocused);

			m_bEnabledInputs = false;
		}

        /// <summary>
        /// Starts a new character from a random default configuration and opens the CharacterCreator for it.
        /// </summary>
        public void CreateNewCharacter()
        {
	        // With no configuration available nothing changes and the creator is not opened.
	        CharacterCustomizationSaveData newCharacterConfiguration = m_defaultConfigContainer.GetRandomConfiguration();
	        
	        if(newCharacterConfiguration == null)
				return;

	        m_iFrontCharacterIndexBeforeCreatingNew = m_iFrontCharacterIndex;
			
	        // The state switches first, so inputs stop and the side anchors are hidden before the
	        // new character appears.
	        SetActiveState(ActiveState.CharacterCreator);

	        // A copy is edited, so the container's configuration is not changed;
	        // OnCharacterConfigurationFinished destroys the copy if it was never saved.
	        CharacterCustomizationSaveData newConfig =
		        Instantiate(newCharacterConfiguration);
	        // Index 0 keeps the newest-first order and is the index bValidateCharacterName skips.
	        m_liCharacterConfigurations.Insert(0, newConfig);

	        // Front index 0 puts the copy in the slot at m_iFrontSlotIndex, which targetSlot then
	        // reads.
	        LoadCharactersIntoSlots(0);
	        UpdateCharacterCount();

	        ShowCharactersExceptFront(false);

	        CharacterLibrarySlot targetSlot = m_arLibrarySlots[m_iFrontSlotIndex];

	        // Reset before the session starts, so only a save during this session keeps the copy.
	        m_bCreatedCharacterSaved = false;
	        
	        // Prevent clicking on the selected character
	        targetSlot.LibraryCharacter.EnablePointerTrigger(false);
	        
	        // bValidateCharacterName lets the creator reject empty names and names already used by
	        // other configurations.
	        CharacterCreator.Instance.StartCharacterCreation(m_characterCreatorCam,
	                                                         CharacterCustomizationContext.CharacterCreation,
	                                                         targetSlot.LibraryCharacter.CustomizableCharacter,
	                                                         newConfig, bValidateCharacterName);
        }
		
		/// <summary>
		/// Deletes the front character from the list and from storage, then refills the slots
		/// around the nearest remaining index.
		/// </summary>
		public void DeleteSelectedCharacter()
		{
			// The m_iCharacters check covers the empty case.
			if (m_iCharacters < 1 || m_iFrontCharacterIndex < 0 || m_iFrontCharacterIndex >= m_liCharacterConfigurations.Count)
				return;

			CharacterCustomizationSaveData configurationToDelete = m_liCharacterConfigurations[m_iFrontCharacterIndex];
			
			m_liCharacterConfigurations.RemoveAt(m_iFrontCharacterIndex);
			SaveLoadManager.Instance.bDeleteCharacter(configurationToDelete.m_strCharacterName);
			
			// Clamp keeps the same index unless it was the last one: deleting index 4 of 5 leaves
			// 4 entries and selects 3. On an empty list Clamp(0, 0, -1) returns -1, and Max turns
			// that into 0.
			int iNewSelectedIndex = Mathf.Max(0, Mathf.Clamp(m_iFrontCharacterIndex, 0, m_liCharacterConfigurations.Count - 1));
			LoadCharactersIntoSlots(iNewSelectedIndex);
			
			// Called after the list shrank, so OnCharacterCountChanged reports the new count.
			UpdateCharacterCount();
        }
        #endregion Member Methods

        #region Event Handling

        /// <summary>
        /// Called when a new character should be saved. Immeditiately before this event, the configuration
        /// has already been saved to disk.
        /// </summary>
        /// <param name="_configuration"></param>
        private void OnCharacterConfigurationSaved(CharacterCustomizationSaveData _configuration)
        {
	        m_bCreatedCharacterSaved = true;
        }

        /// <summary>
        /// Runs when the creator closes: the front character becomes clickable again, then the
        /// inserted copy is kept or removed depending on whether it was saved.
        /// </summary>
        private void OnCharacterConfigurationFinished(FinishCustomizationMode _eFinishMode)
        {
	        m_arLibrarySlots[m_iFrontSlotIndex].LibraryCharacter.EnablePointerTrigger(true);
	        
	        if (m_bCreatedCharacterSaved)
	        {
		        // Saved: the copy stays at index 0 and is already at the front, so only the
		        // selected name is announced again.
		        SetFrontCharacterIndex(m_iFrontCharacterIndex);
	        }
	        else
	        {
		        // Not saved: the copy is destroyed and removed, and because it sat at index 0 the
		        // earlier front index again points to the same character.
		        Destroy(m_liCharacterConfigurations[0]);
		        m_liCharacterConfigurations.RemoveAt(0);
		        
		        LoadCharactersIntoSlots(m_iFrontCharacterIndexBeforeCreatingNew);
	        }

	        // SaveAndPlay outside CoopStarter takes neither branch below, so the library stays
	        // hidden with inputs off.
	        if (_eFinishMode == FinishCustomizationMode.SaveAndPlay)
	        {
		        // Submit character to coop lobby
		        if (eContext == CharacterLibraryContext.CoopStarter)
		        {
			        // The teleport animation plays on the front character, which now holds the
			        // saved configuration.
			        FrontCharacterSlot.LibraryCharacter.PlayTeleportAnimation();
			        
					// leave part of the character focus execution to the state machine of the library character
					return;
		        }
	        }
	        else
	        {
		        // Restore character library input handling
		        ShowCharacters(true);
		        // Refreshed because a discarded copy has shrunk the list again.
		        UpdateCharacterCount();
				EnterLibrary();
	        }
        }

        #endregion Event Handling

        #region Other Methods

        /// <summary>
        /// Fires only when the count differs from the last reported one, unless _bForce is set.
        /// </summary>
        private void UpdateCharacterCount(bool _bForce = false)
        {
            if(m_iCharacters == m_liCharacterConfigurations.Count && !_bForce)
                return;

            m_iCharacters = m_liCharacterConfigurations.Count;
            OnCharacterCountChanged?.Invoke(m_iCharacters);
        }

        /// <summary>
        /// Hides or shows the side characters and leaves the front slot as it is.
        /// </summary>
        public void ShowCharactersExceptFront(bool _bShow)
        {
	        ShowCharacters(_bShow, m_iFrontSlotIndex);
        }

        /// <summary>
        /// The default skip index of -1 matches no slot, so every slot is changed.
        /// </summary>
        private void ShowCharacters(bool _bShow, int _iSkipSlot = -1)
        {
	        // Set library characters invisible
	        for (int i = 0; i < m_arLibrarySlots.Length; i++)
	        {
		        if (i != _iSkipSlot)
		        {
			        m_arLibrarySlots[i].ShowCharacter(_bShow);
		        }
	        }
        }

		/// <summary>
		/// Only updates the index and announces the name; the slots are not reloaded here.
		/// </summary>
		private void SetFrontCharacterIndex(int _iSelectedCharacter)
        {
	        m_iFrontCharacterIndex = _iSelectedCharacter;
	        
	        OnSelectedCharacterChanged?.Invoke(m_liCharacterConfigurations.Count > m_iFrontCharacterIndex
		                                         ? m_liCharacterConfigurations[m_iFrontCharacterIndex].m_strCharacterName
		                                         : String.Empty);
        }

        /// <summary>
        /// A name passes if it is not empty and no configuration other than the copy at index 0
        /// already uses it.
        /// </summary>
        private bool bValidateCharacterName(String _strName)
        {
	        // Is the provided name invalid?
	        if (String.IsNullOrEmpty(_strName))
	        {
		        return false;
	        }
	        
                
	        // Does the name already exist in our character configurations?
	        // Start off iterating at index 1, because index 0 will always return true
	        for (int i = 1; i < m_liCharacterConfigurations.Count; i++)
	        {
		        if (_strName == m_liCharacterConfigurations[i].m_strCharacterName)
		        {
			        return false;
		        }
	        }

	        return true;
        }

        /// <summary>
        /// Anchors are hidden by deactivating their GameObjects; with _bSkipCenter the front anchor
        /// is left in whatever state it has.
        /// </summary>
        public void EnableSlotAnchors(bool _bEnable, bool _bSkipCenter)
        {
	        for (int i = 0; i < m_arSlotAnchors.Length; i++)
	        {
		        if(_bSkipCenter && i == m_iFrontAnchorIndex) continue;
		        
		        m_arSlotAnchors[i].gameObject.SetActive(_bEnable);
	        }
        }
        
        /// <summary>
        /// Announces the front character's name to OnCharacterChosen listeners.
        /// </summary>
        public void ChooseCurrentCharacter()
        {
	        // fail-safe, theoretically never reached
			if (m_liCharacterConfigurations.Count <= m_iFrontCharacterIndex)
			{
				return;
			}
				
			OnCharacterChosen?.Invoke(m_liCharacterConfigurations[m_iFrontCharacterIndex].m_strCharacterName);
		}

        /// <summary>
        /// False before Initialize and after OnDestroy, when the list is null.
        /// </summary>
        public bool bHasAnyCharacterInLibrary() => m_liCharacterConfigurations != null
                                                   && m_liCharacterConfigurations.Count > 0;

        /// <summary>
        /// Returns null for a missing body type item or for any type other than Male and Female.
        /// </summary>
        private CharacterCustomizationSaveData GetBodyTypeDefaultConfiguration(BodyTypeCustomizationItemData _bodyTypeData)
        {
	        if (_bodyTypeData == null)
	        {
		        return null;
	        }

	        return _bodyTypeData.eBodyType switch
	        {
		        BodyType.Male   => m_defaultConfigurationMale,
		        BodyType.Female => m_defaultConfigurationFemale,

		        _ => null
	        };
        }

        /// <summary>
        /// Maps the slot to its anchor through the current offset, then the anchor to its
        /// character.
        /// </summary>
        private CharacterCustomizationSaveData GetCharacterAtSlot(int _iSlotIndex)
        {
	        return GetCharacterAtAnchor(iGetAnchorForSlot(_iSlotIndex));
        }

        private CharacterCustomizationSaveData GetCharacterAtAnchor(int _iAnchorIndex)
        {
	        return GetCharacterAtAnchor(_iAnchorIndex, m_iFrontCharacterIndex);
        }

        private CharacterCustomizationSaveData GetCharacterAtAnchor(int _iAnchorIndex, int _iFrontCharacterIndex)
        {
	        // Each anchor step away from the front shifts the list index by one: front character 3
	        // at front anchor 2 puts index 1 at anchor 0 and index 5 at anchor 4. Results outside
	        // the list return null, which leaves that slot empty.
	        int iCharacterIndex = _iFrontCharacterIndex - (m_iFrontAnchorIndex - _iAnchorIndex);
	        if (iCharacterIndex < 0 || m_liCharacterConfigurations.Count <= iCharacterIndex)
	        {
		        return null;
	        }

	        return m_liCharacterConfigurations[iCharacterIndex];
        }

        private int iGetSlotAtAnchor(int _iAnchorIndex)
        {
	        return iGetSlotAtAnchor(_iAnchorIndex, iCurrentFrontAnchorToSlotOffset);
        }

        /// <summary>
        /// Anchor to slot uses the front-slot-minus-front-anchor offset; iGetAnchorForSlot uses the
        /// reverse offset.
        /// </summary>
        private int iGetSlotAtAnchor(int _iAnchorIndex, int _iFrontAnchorToSlotOffset)
        {
	        int iSlotIndex = _iAnchorIndex;
	        iSlotIndex.ModifyZeroBasedIndex(_iFrontAnchorToSlotOffset, m_arLibrarySlots.Length);
	        return iSlotIndex;
        }

        private Transform tGetAnchorForSlot(int _iSlotIndex, out int o_iIndex)
        {
	        o_iIndex = iGetAnchorForSlot(_iSlotIndex);
	        return m_arSlotAnchors[o_iIndex];
        }

        private int iGetAnchorForSlot(int _iSlotIndex)
        {
	        return iGetAnchorForSlot(_iSlotIndex, iCurrentFrontSlotToAnchorOffset);
        }

        private int iGetAnchorForSlot(int _iSlotIndex, int _iFrontSlotToAnchorOffset)
        {
	        int iAnchorIndex = _iSlotIndex;
	        iAnchorIndex.ModifyZeroBasedIndex(_iFrontSlotToAnchorOffset, m_arSlotAnchors.Length);
	        return iAnchorIndex;
        }

        /// <summary>
        /// Raycasts from the creator camera against m_pointerLayerMask, trigger colliders included.
        /// Only a character away from the front anchor becomes the hovered one; otherwise the hover
        /// is cleared.
        /// </summary>
        public void HandlePointerOverCharacterSelection(Vector2 _v2PointerScreenPosition)
        {
	        Ray ray = m_characterCreatorCam.Camera.ScreenPointToRay(_v2PointerScreenPosition);
	        if (Physics.Raycast(ray, out var hit, Mathf.Infinity, m_pointerLayerMask, QueryTriggerInteraction.Collide))
	        {
		        if (hit.collider.TryGetComponent(out CustomizableLibraryCharacter libraryCharacter)
		            && libraryCharacter.m_librarySlot.iAnchorIndex != m_iFrontAnchorIndex)
		        {
			        CustomizableLibraryCharacter.SetPointerOverCharacter(libraryCharacter);
			        return;
		        }
	        }

	        CustomizableLibraryCharacter.SetPointerOverCharacter(null);
        }

        /// <summary>
        /// The direction is the hovered character's anchor distance from the front: hovering anchor
        /// 4 with front anchor 2 navigates by 2. Returns false when nothing is hovered or
        /// navigation is refused.
        /// </summary>
        public bool bOnSelectCharacterInput()
        {
	        if (CustomizableLibraryCharacter.PointerOverCharacter == null)
		        return false;

	        int iDirection = CustomizableLibraryCharacter.PointerOverCharacter.m_librarySlot.iAnchorIndex
	                         - m_iFrontAnchorIndex;
	        return iDirection != 0 && bNavigateSlots(iDirection);
        }

        public bool bNavigateSlots(int _iDirection)
        {
	        // Needs at least two characters and no move in progress; the next two checks refuse
	        // moving forward from the last character and back from the first.
	        if(m_iCharacters < 2 || m_bLerpingSlots)
				return false;
			
			if(_iDirection > 0 && m_iFrontCharacterIndex == m_iCharacters - 1)
				return false;
			
			if(_iDirection < 0 && m_iFrontCharacterIndex == 0)
				return false;
				
			// The new front slot is computed from the current one before any slot moves.
			int iFrontSlotIndex = m_iFrontSlotIndex;
			iFrontSlotIndex.ModifyZeroBasedIndex(_iDirection, m_arLibrarySlots.Length);
			
			int iNewFrontCharacterIndex = m_iFrontCharacterIndex + _iDirection;
			// Each anchor's current slot moves by -direction. With 5 anchors and direction 1, the
			// slot at anchor 0 targets -1, wraps to anchor 4 and is reloaded there, while the slot
			// at anchor 3 moves to 2 and becomes the front.
			for (int i = 0; i < m_arSlotAnchors.Length; i++)
			{
				bool bLoadNewCharacter = false;
				int iTargetAnchor = i - _iDirection;
				if (iTargetAnchor >= m_arSlotAnchors.Length)
				{
					iTargetAnchor %= m_arSlotAnchors.Length;
					bLoadNewCharacter = true;
				}
				else if (iTargetAnchor < 0)
				{
					iTargetAnchor += m_arSlotAnchors.Length;
					bLoadNewCharacter = true;
				}

				// Reads the old m_iFrontSlotIndex, which is why that field is only updated after
				// the loop.
				int iCurrentSlot = iGetSlotAtAnchor(i);
				
				if (bLoadNewCharacter)
				{
					// Only wrapped slots get new content, chosen for their target anchor relative
					// to the new front character: new front 4 and target anchor 4 load index 6, or
					// nothing if that is past the end.
					LoadCharacterAtAnchor(iNewFrontCharacterIndex, iTargetAnchor, iCurrentSlot);
				}
				m_arLibrarySlots[iCurrentSlot].MoveToAnchor(m_arSlotAnchors[i], m_arSlotAnchors[iTargetAnchor], iTargetAnchor);
			}
				
			m_iFrontSlotIndex = iFrontSlotIndex;
			SetFrontCharacterIndex(iNewFrontCharacterIndex);

			// Starts the animation that Update plays out; further navigation returns false until
			// it ends.
			m_fLerpSlotsTime = 0f;
			m_bLerpingSlots = true;
			
			//---------------------------------------
			void LoadCharacterAtAnchor(int _iNewFrontCharacterIndex, int _iTargetAnchor, int _iCurrentSlot)
			{
				CharacterCustomizationSaveData newCharacterConfiguration = GetCharacterAtAnchor(_iTargetAnchor, _iNewFrontCharacterIndex);
				m_arLibrarySlots[_iCurrentSlot].LoadCharacterConfiguration(newCharacterConfiguration, p_characterPrefab,
				                                                           GetBodyTypeDefaultConfiguration(
					                                                           newCharacterConfiguration?.BodyTypeData));
			}

			return true;
        }
        #endregion Other Methods
	}
}
