/*
 * Runs a character customization session as a singleton. StartCharacterCreation binds a camera,
 * context, character instance and configuration asset, snapshots that asset, and pushes a menu
 * input rule set. Most setters then write a choice both to the live CustomizableCharacter and to
 * the configuration. FinishCharacterCreation pops the rule set, restores the rotation, drops the
 * references and destroys the snapshot. RevertChangesAndFinish copies the snapshot back before
 * finishing, and SaveToLibrary writes the configuration to disk under its character name. Setters
 * and randomizers dereference the configuration and character instance without checks, so they
 * need a started session.
 */
using System;
using LB_Utility.Singletons;
using LB_Utility.Unity;
using LB_Utility.Unity.Extensions;
using ELLEDEX.CharacterCreation.Character;
using ELLEDEX.CharacterCreation.Items;
using ELLEDEX.Database;
using ELLEDEX.InputUtils;
using ELLEDEX.PlayerProgression;
using ELLEDEX.SaveLoad;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ELLEDEX.CharacterCreation
{
    /// <summary>
    /// Central script for the character creation / customization.
    /// This is the only script that should be accessed from the outside.
    /// </summary>
    public class CharacterCreator : MonoBehaviourSingleton<CharacterCreator>
    {
        #region Events

        /// <summary>
        /// Raised last in StartCharacterCreation, after every session field is set and bActive is
        /// true.
        /// </summary>
        public static event Action OnCharacterCreationStarted;
        /// <summary>
        /// Raised after the character reference is cleared but before the configuration is nulled,
        /// so handlers can still read CharacterConfiguration but get null from
        /// CustomizableCharacterInstance.
        /// </summary>
        public static event CharacterConfigurationFinishedEvent OnCharacterCreationFinished;
        /// <summary>
        /// Raised at the end of LoadConfiguration, after the loaded values are applied to the
        /// character.
        /// </summary>
        public static event CharacterConfigurationEvent OnConfigurationLoaded;
        /// <summary>
        /// Raised from the save completion callback, before the caller's own callback.
        /// </summary>
        public static event CharacterConfigurationEvent OnConfigurationSaved;
        /// <summary>
        /// Used as a single delegate: StartCharacterCreation assigns it, replacing any earlier
        /// validator, and a null value lets bValidateName accept every name.
        /// </summary>
        private event CharacterNameValidationFunction NameValidator;

        #endregion Events

        #region Data

        // Instance References
        [SerializeField]
        private Transform[] m_arBodyRegionCameraPositions;
        /// <summary>
        /// An Instantiate'd copy of the configuration taken at session start; it is the only source
        /// RevertChangesAndFinish restores from, and it is destroyed when the session finishes or
        /// this object is destroyed.
        /// </summary>
        private CharacterCustomizationSaveData m_configCache;
        /// <summary>
        /// The asset passed to StartCharacterCreation, kept by reference and edited in place, so
        /// every setter changes the caller's object directly.
        /// </summary>
        private CharacterCustomizationSaveData m_characterConfiguration;

        // Static Objects
        [SerializeField]
        private CharacterCustomizationItemContainer m_customizationItems;

        // Prefab Objects
        [SerializeField]
        private CustomizableCharacter p_customizableCharacterMale;
        /// <summary>
        /// Both prefab references, the male one above and the female one below, are read only for
        /// their liCharacterMagicaColliders, which SetBodyType copies onto the live character when
        /// the body type changes.
        /// </summary>
        [SerializeField]
        private CustomizableCharacter p_customizableCharacterFemale;

        /// <summary>
        /// Per-body-type defaults that GetBodyTypeDefaultConfiguration picks and hands to the
        /// character when a configuration is loaded.
        /// </summary>
        [SerializeField]
        private CharacterCustomizationSaveData m_defaultConfigurationMale;
        [SerializeField]
        private CharacterCustomizationSaveData m_defaultConfigurationFemale;

        //Data Objects
        private CustomizableCharacter m_customizableCharacterInstance;
        public CustomizableCharacter CustomizableCharacterInstance => m_customizableCharacterInstance;

        /// <summary>
        /// Static, so it outlives the instance; true from StartCharacterCreation until
        /// FinishCharacterCreation or OnDestroy, and it gates the per-frame head anchor follow.
        /// </summary>
        public static bool bActive { get; private set; }
        public CharacterCustomizationItemContainer CustomizationItems => m_customizationItems;
        public CharacterCustomizationSaveData CharacterConfiguration => m_characterConfiguration;
        /// <summary>
        /// Set at session start and passed to every random item query and availability check, so it
        /// decides which variants a session can pick.
        /// </summary>
        public CharacterCustomizationContext eContext { get; private set; }

        /// <summary>
        /// Current focus; the head anchor follow in Update only runs while this is BodyArea.Head.
        /// </summary>
        private BodyArea m_eBodyAreaFocus;

        /// <summary>
        /// The element of m_arBodyRegionCameraPositions for the current focus, the same scene
        /// transform rather than a copy.
        /// </summary>
        private Transform m_tCurrentCameraAnchor;
        private Transform m_tHeadCameraAnchorFollowTarget;

        /// <summary>
        /// Local rotation captured at session start and written back in FinishCharacterCreation.
        /// </summary>
        private Quaternion m_qCharacterRotationCache;

        /// <summary>
        /// Camera bound at session start; SetBodyAreaFocus needs it assigned before it is called.
        /// </summary>
        private ICharacterCreatorCamera m_ICamera;

        // Delegates
        public delegate void CharacterConfigurationEvent(CharacterCustomizationSaveData _configuration);
        /// <summary>
        /// Receives the mode passed to FinishCharacterCreation, e.g.
        /// FinishCustomizationMode.RevertChanges from RevertChangesAndFinish.
        /// </summary>
        public delegate void CharacterConfigurationFinishedEvent(FinishCustomizationMode _eFinishMode);
        /// <summary>
        /// Returns whether a proposed character name is acceptable.
        /// </summary>
        public delegate bool CharacterNameValidationFunction(string _strName);

        #endregion data

        #region Init

        /// <summary>
        /// base.Awake is not called here but only from OnCustomizationDatabaseLoaded, so whatever
        /// the singleton base does in Awake waits until the customization database has loaded.
        /// </summary>
        protected override void Awake()
        {
            // Container statics are initialized before the database load is requested.
            m_customizationItems.InitializeStatics();

            GameDatabaseLoader.LoadDatabase(ScriptableObjectDatabaseType.CharacterCustomization, OnCustomizationDatabaseLoaded);
        }

        private void OnCustomizationDatabaseLoaded(ScriptableObjectDatabase _databaseSO)
        {
            // Runs the deferred base Awake; the loaded database argument itself is not used here.
            base.Awake();
        }

        /// <summary>
        /// Both _customizableCharacterInstance and _configInstance are dereferenced without checks,
        /// and m_arBodyRegionCameraPositions needs an entry at the index of BodyArea.Whole.
        /// </summary>
        public void StartCharacterCreation(
            ICharacterCreatorCamera _ICamera, CharacterCustomizationContext _eContext,
            CustomizableCharacter _customizableCharacterInstance,
            CharacterCustomizationSaveData _configInstance, CharacterNameValidationFunction _nameValidator = null)
        {
            DebugHelper.Log($"Start Character Creation in Context {_eContext}.", LogPrefix.CharacterCreation, this);

            // Pushed once per call and popped once by FinishCharacterCreation, so two starts
            // without a finish leave one extra rule set on the stack.
            RewiredControllerManager.Instance.PushControllerMapRuleSetAllPlayers(ControllerMapRuleSet.MenusAndOverlays);

            eContext = _eContext;

            m_ICamera = _ICamera;
            NameValidator = _nameValidator;

            m_customizableCharacterInstance = _customizableCharacterInstance;
            m_characterConfiguration = _configInstance;

            // The snapshot must be taken before any setter runs, or a revert would restore
            // already-edited values.
            m_configCache = Instantiate(m_characterConfiguration);
            m_qCharacterRotationCache = m_customizableCharacterInstance.transform.localRotation;

            // Pushes the incoming configuration to the character's property blocks before the
            // camera and customization mode are set up.
            m_customizableCharacterInstance.UpdatePropertyBlocks(m_characterConfiguration);

            // Must come after m_ICamera is assigned above, because SetBodyAreaFocus calls into it.
            SetBodyAreaFocus(BodyArea.Whole);

            // Cached for the head anchor follow; SetFace refreshes it when the face changes.
            m_tHeadCameraAnchorFollowTarget = m_customizableCharacterInstance.tHeadCameraAnchorFollowTarget;
            bActive = true;

            m_customizableCharacterInstance.StartCustomization();

            OnCharacterCreationStarted?.Invoke();
        }

        /// <summary>
        /// The static events and bActive outlive this object, so they are reset here to release
        /// subscribers and stop the follow logic.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            OnCharacterCreationStarted = null;
            OnCharacterCreationFinished = null;
            OnConfigurationLoaded = null;
            OnConfigurationSaved = null;
            NameValidator = null;

            bActive = false;

            DestroyConfigCache();
        }

        private void Update()
        {
            // Outside a session the follow logic is skipped entirely.
            if (!bActive) return;

            TryHeadAnchorFollowTarget();
        }

        private void TryHeadAnchorFollowTarget()
        {
            // Needs both transforms and the Head focus; any other focus leaves the anchor alone.
            if (m_tCurrentCameraAnchor == null || m_tHeadCameraAnchorFollowTarget == null || m_eBodyAreaFocus != BodyArea.Head)
                return;

            // Only the height follows the target while x and z stay fixed. Because the anchor is
            // the scene transform from the array, its moved height persists after the focus
            // changes.
            m_tCurrentCameraAnchor.position = new Vector3(
                m_tCurrentCameraAnchor.position.x,
                m_tHeadCameraAnchorFollowTarget.position.y,
                m_tCurrentCameraAnchor.position.z);
        }

        /// <summary>
        /// With a session configuration, the loaded values are copied into that same object,
        /// keeping the caller's reference valid; otherwise a new Instantiate'd copy becomes the
        /// configuration. The character instance is dereferenced either way, so this needs a
        /// started session.
        /// </summary>
        public void LoadConfiguration(CharacterCustomizationSaveData _loadData, bool _bCopyName)
        {
            if(m_characterConfiguration != null)
            {
                m_characterConfiguration.Copy(_loadData, _bCopyName);
            }
            else
            {
                m_characterConfiguration = Instantiate(_loadData);
            }
            
            // The default configuration comes from the loaded body type, so a body type other than
            // Male or Female throws NotImplementedException here.
            m_customizableCharacterInstance.LoadConfiguration(m_characterConfiguration,
                false, GetBodyTypeDefaultConfiguration(m_characterConfiguration.BodyTypeData));

            OnConfigurationLoaded?.Invoke(m_characterConfiguration);
        }

        public void RevertChangesAndFinish()
        {
            // Without a snapshot, e.g. before a start or after a finish, nothing is reverted and
            // the session is not finished.
            if(m_configCache == null) return;

            // The snapshot values go back into the same asset; the character receives
            // RevertChanges as its finish mode in FinishCharacterCreation.
            m_characterConfiguration.Copy(m_configCache, false);

            FinishCharacterCreation(FinishCustomizationMode.RevertChanges);
        }

        /// <summary>
        /// A missing configuration or an empty name logs an error and returns without calling
        /// _finishedCallback, so callers waiting on it must not rely on it in that case.
        /// </summary>
        public void SaveToLibrary(Action _finishedCallback = null)
        {
            if(m_characterConfiguration == null || string.IsNullOrEmpty(m_characterConfiguration.m_strCharacterName))
            {
                Debug.LogError("Cannot save Character without a name!", this);
                return;
            }

            // The creation time is stamped only outside IngameCustomization, so editing an
            // existing character in game keeps its stored time.
            if(eContext != CharacterCustomizationContext.IngameCustomization)
                m_characterConfiguration.m_creationTime = System.DateTime.UtcNow;

            // The character name is passed as the save identifier; the events run only from the
            // save manager's completion callback.
            MonoBehaviourSingleton<SaveLoadManager>.Instance.SaveCharacterCustomizationDataToDisc(m_characterConfiguration, m_characterConfiguration.m_strCharacterName, () =>
                {
                    OnConfigurationSaved?.Invoke(m_characterConfiguration);
                    _finishedCallback?.Invoke();
                });

        }

        private void DestroyConfigCache()
        {
            if (m_configCache != null)
            {
                // Destroy is needed because the snapshot was created with Instantiate.
                Destroy(m_configCache);
                m_configCache = null;
            }
        }
        #endregion Init

        #region Item Accessors

        /// <summary>
        /// A piece counts as unlocked if either progression data or the promotion unlocker reports
        /// it; the first true result short-circuits the second query.
        /// </summary>
        public static bool bIsNonDefaultPieceUnlocked(string _strGUID)
        {
            return ProgressionSaveData.bIsNonDefaultCustomizationPieceUnlocked(_strGUID) ||
                MonoBehaviourSingleton<SaveLoadManager>.Instance.PromotionItemUnlocker.bIsPromotionItemUnlocked(_strGUID);
        }

        #endregion Item Accessors

        #region CharacterCreation Control

        /// <summary>
        /// Requires a live character reference, so a second call without a new start fails at the
        /// rotation restore.
        /// </summary>
        public void FinishCharacterCreation(FinishCustomizationMode _eFinishMode)
        {
            DebugHelper.Log($"Finish Character Creation in mode {_eFinishMode}.", LogPrefix.CharacterCreation, this);

            // Cleared first so Update stops moving the head anchor during teardown.
            bActive = false;

            RewiredControllerManager.Instance.PopControllerMapRuleSetAllPlayers(ControllerMapRuleSet.MenusAndOverlays);

            // The rotation is restored before the character is told to finish.
            m_customizableCharacterInstance.transform.localRotation = m_qCharacterRotationCache;

            m_customizableCharacterInstance.FinishCustomization(_eFinishMode);
            m_customizableCharacterInstance = null;

            OnCharacterCreationFinished?.Invoke(_eFinishMode);

            // Cleared after the event so handlers can still read the configuration.
            m_characterConfiguration = null;

            DestroyConfigCache();
        }

        /// <summary>
        /// Points a given camera at a region without changing the stored focus or current anchor,
        /// so it does not switch the head follow on or off.
        /// </summary>
        public void SetBodyAreaFocusForCamera(ICharacterCreatorCamera _ICamera, BodyArea _eBodyArea)
        {
            // The BodyArea value is cast to an index, so the serialized array must follow the enum
            // order; a value past its end throws IndexOutOfRangeException.
            _ICamera.ISetCameraAnchor(m_arBodyRegionCameraPositions[(int)_eBodyArea]);
        }

        public void SetBodyAreaFocus(BodyArea _eBodyArea)
        {
            // The focus is stored before the anchor lookup, and the same anchor is kept for the
            // head follow in Update.
            m_eBodyAreaFocus = _eBodyArea;

            m_tCurrentCameraAnchor = m_arBodyRegionCameraPositions[(int)m_eBodyAreaFocus];
            m_ICamera.ISetCameraAnchor(m_tCurrentCameraAnchor);
        }

        public void SetCharacterName(string _strName)
        {
            // Only the configuration changes; nothing is pushed to the character and no validation
            // runs here.
            m_characterConfiguration.m_strCharacterName = _strName;
        }

        public bool bValidateName(string _strName)
        {
            // Without a validator every name, empty included, is accepted.
            return NameValidator == null || NameValidator(_strName);
        }

        public bool bIsItemVariantAvailableAndUnlocked(CharacterCustomizationItemVariant_SO _customizationItem)
        {
            // Availability is decided entirely by the item for the current context; this method is
            // also the filter RandomizeHeadBase passes for resting faces.
            return _customizationItem.bIsAvailable(eContext);
        }

        #endregion CharacterCreation Control

        #region Body Base

        /// <summary>
        /// The body type is set first because SetBodyType re-applies gendered outfit items for the
        /// new body. The three size and color pairs are uniform draws from 0 to 1 inclusive.
        /// </summary>
        public void RandomizeBodyBase()
        {
            SetBodyType(m_customizationItems.GetRandomAvailableBodyBaseVariant<BodyTypeCustomizationItemData>(BodyBaseCategory.BodyArchetype, eContext));
            SetIdlePose(m_customizationItems.GetRandomAvailableBodyBaseVariant<IdlePoseCustomizationItemVariant_SO>(BodyBaseCategory.IdlePose, eContext));

            SetSkinColorValues(Random.Range(0f, 1f), Random.Range(0f, 1f));
            SetRelativeBodySize(Random.Range(0f, 1f), Random.Range(0f, 1f));
            SetRelativeHeadSize(Random.Range(0f, 1f), Random.Range(0f, 1f));
        }

        public void SetBodyBaseCustomizationItem(CharacterCustomizationItemVariant_SO _customizationItem, BodyBaseCategory _eCategory)
        {
            // Only BodyArchetype and IdlePose are handled; any other category leaves the
            // configuration unchanged, and an item of the wrong type throws InvalidCastException
            // at the cast.
            switch (_eCategory)
            {
                case BodyBaseCategory.BodyArchetype:
                    SetBodyType((BodyTypeCustomizationItemData)_customizationItem);
                    break;
                case BodyBaseCategory.IdlePose:
                    SetIdlePose((IdlePoseCustomizationItemVariant_SO)_customizationItem);
                    break;
            }
        }

        /// <summary>
        /// The body type is stored first so that re-applied gendered items and the collider swap
        /// see the new body.
        /// </summary>
        private void SetBodyType(BodyTypeCustomizationItemData _bodyTypeData)
        {
            m_characterConfiguration.BodyTypeData = _bodyTypeData;

            // A gendered neck accessory is re-applied through its setter, which passes the item as
            // both new and old to the character.
            if (m_characterConfiguration.NeckAccessory != null && m_characterConfiguration.NeckAccessory.bIsGendered)
                SetNeckAccessory(m_characterConfiguration.NeckAccessory);

            // Each gendered item is set again unchanged so the character can swap it for the new
            // body; null or non-gendered items are skipped.
            TryUpdateGenderedCustomizationItem(BodyStyleCategory.TorsoClothing, m_characterConfiguration.TorsoClothing);
            TryUpdateGenderedCustomizationItem(BodyStyleCategory.LegClothing, m_characterConfiguration.LegClothing);
            TryUpdateGenderedCustomizationItem(BodyStyleCategory.FootClothing, m_characterConfiguration.FootClothing);
            TryUpdateGenderedCustomizationItem(BodyStyleCategory.WristAccessory, m_characterConfiguration.WristAccessory);

            // Colliders are copied from the matching prefab; any other body type keeps the current
            // colliders.
            switch (_bodyTypeData.eBodyType)
            {
                case BodyType.Male:
                    m_customizableCharacterInstance.LoadNewCharacterMagicaColliders(p_customizableCharacterMale.liCharacterMagicaColliders);
                    break;
                case BodyType.Female:
                    m_customizableCharacterInstance.LoadNewCharacterMagicaColliders(p_customizableCharacterFemale.liCharacterMagicaColliders);
                    break;
            }
        }

        private void SetIdlePose(IdlePoseCustomizationItemVariant_SO _idlePoseSO)
        {
            m_characterConfiguration.IdlePose = _idlePoseSO;
            m_customizableCharacterInstance.SetIdlePose(_idlePoseSO, false);
        }

        private void TryUpdateGenderedCustomizationItem(BodyStyleCategory _eCategory, OutfitCustomizationItemVariant_SO _item)
        {
            if (_item != null && _item.bIsGendered)
                SetBodyStyleCustomizationItem(_item, _eCategory);
        }

        /// <summary>
        /// Only Male and Female have defaults; every other value throws.
        /// </summary>
        private CharacterCustomizationSaveData GetBodyTypeDefaultConfiguration(BodyTypeCustomizationItemData _bodyTypeData)
        {
            CharacterCustomizationSaveData defaultConfig;

            switch (_bodyTypeData.eBodyType)
            {
                case BodyType.Male:
                    defaultConfig = m_defaultConfigurationMale;
                    break;
                case BodyType.Female:
                    defaultConfig = m_defaultConfigurationFemale;
                    break;
                default:
                    throw new System.NotImplementedException();
            }

            return defaultConfig;
        }
        #endregion BodyBase

        #region Skin Color

        public void SetSkinColorValues(float _fRelativeX, float _fRelativeY)
        {
            // The raw slider values are stored, not the color, so the color is recomputed from
            // them on each change.
            m_characterConfiguration.m_v2SkinColorSliderValues.Set(_fRelativeX, _fRelativeY);

            Color customizationColor = CharacterCustomizationItemContainer.GetSkinColor(_fRelativeX, _fRelativeY);
            // The container maps the two relative values to a color, e.g. 0.3 and 0.8 pick one
            // point of its skin color range.
            m_customizableCharacterInstance.SetSkinColor(customizationColor, true);
        }

        #endregion Skin Color

        #region Body Size

        public void SetRelativeBodySize(float _fRelativeWidth, float _fRelativeHeight)
        {
            m_characterConfiguration.m_v2RelativeBodySize.Set(_fRelativeWidth, _fRelativeHeight);
            // The absolute size from the container is scaled by the configuration's multiplier: if
            // it returns (1.0, 1.2) and the multiplier is 1.1, the character gets (1.1, 1.32).
            m_customizableCharacterInstance.SetBodySize(
                CharacterCustomizationItemContainer.v2GetAbsoluteBodySize(_fRelativeWidth, _fRelativeHeight) * m_characterConfiguration.m_fBodySizeMultiplier);
        }

        #endregion Body Size

        #region  Head Base

        /// <summary>
        /// The face comes first because the resting face is then picked from the new face's list,
        /// filtered by bIsItemVariantAvailableAndUnlocked.
        /// </summary>
        public void RandomizeHeadBase()
        {
            SetFace(m_customizationItems.GetRandomAvailableHeadBaseVariant<FaceCustomizationItemData>(HeadBaseCategory.FaceArchetype, eContext));
            SetRestingFace(m_characterConfiguration.Face.GetRandomRestingFace(bIsItemVariantAvailableAndUnlocked));
            SetEyebrows(m_customizationItems.GetRandomAvailableHeadBaseVariant<TextureArrayCustomizationItemVariant_SO>(HeadBaseCategory.EyebrowType, eContext));
            SetFaceDetails(m_customizationItems.GetRandomAvailableHeadBaseVariant<TextureArrayCustomizationItemVariant_SO>(HeadBaseCategory.FaceDetails, eContext));

            // Random.Range with int bounds excludes the upper bound, giving 1 to 100, so both eyes
            // share a color 99 times in 100.
            bool bUseSameColor = Random.Range(1, 101) <= 99;

            Color eyeColor1 = Random.ColorHSV();
            Color eyeColor2 = bUseSameColor ? eyeColor1 : Random.ColorHSV();

            SetEyeColors(eyeColor1, eyeColor2);
        }

        public void SetFace(FaceCustomizationItemData _face)
        {
            if (_face == null) return;

            // The resting face's slot is taken from the old face before it is replaced; IndexOf
            // returns -1 when the resting face is not in the list, and Max turns that into 0. The
            // current Face must be set.
            int iPreviousFaceExpressionIndex = Mathf.Max(0, System.Array.IndexOf(m_characterConfiguration.Face.arRestingFaces, m_characterConfiguration.RestingFace));

            m_customizableCharacterInstance.SetFace(_face, m_characterConfiguration);

            m_characterConfiguration.Face = _face;
            // The face swap can change the follow target, so it is read again for the head anchor
            // follow.
            m_tHeadCameraAnchorFollowTarget = m_customizableCharacterInstance.tHeadCameraAnchorFollowTarget;

            // The slot carries over when the new face has it: slot 2 with a new face of two
            // resting faces falls back to 0. The new face needs at least one resting face.
            if (iPreviousFaceExpressionIndex >= _face.arRestingFaces.Length)
                iPreviousFaceExpressionIndex = 0;

            SetRestingFace(_face.arRestingFaces[iPreviousFaceExpressionIndex]);
        }

        public void SetEyebrows(TextureArrayCustomizationItemVariant_SO _eyebrows)
        {
            m_customizableCharacterInstance.SetEyebrows(_eyebrows);
            m_characterConfiguration.Eyebrows = _eyebrows;
        }
        #endregion Head Base

        #region Face

        public void SetRestingFace(FacialExpressionCustomizationItemData _facialExpressionSet)
        {
            // A null expression set is ignored, leaving the current resting face in place.
            if (_facialExpressionSet == null) return;

            m_customizableCharacterInstance.SetRestingFace(_facialExpressionSet);
            m_characterConfiguration.RestingFace = _facialExpressionSet;
        }

        public void SetFaceDetails(TextureArrayCustomizationItemVariant_SO _itemVariantSO)
        {
            m_customizableCharacterInstance.SetFaceDetails(_itemVariantSO);
            m_characterConfiguration.FaceDetails = _itemVariantSO;
        }

        public void SetFaceAccessory(FaceAccessoryCustomizationItemVariant_SO _itemVariantSO)
        {
            m_customizableCharacterInstance.SetFaceAccessory(_itemVariantSO);
            m_characterConfiguration.FaceAccessory = _itemVariantSO;
        }

        public void SetEyeColor1(Color _eyeColor1)
        {
            m_customizableCharacterInstance.SetEyeColor1(_eyeColor1);
            m_characterConfiguration.m_eyeColor1 = _eyeColor1;
        }

        public void SetEyeColor2(Color _eyeColor2)
        {
            m_customizableCharacterInstance.SetEyeColor2(_eyeColor2);
            m_characterConfiguration.m_eyeColor2 = _eyeColor2;
        }

        public void SetEyeColors(Color _eyeColor1, Color _eyeColor2)
        {
            m_customizableCharacterInstance.SetEyeColors(_eyeColor1, _eyeColor2);
            m_characterConfiguration.m_eyeColor1 = _eyeColor1;
            m_characterConfiguration.m_eyeColor2 = _eyeColor2;
        }

        #endregion Face

        #region Head Size

        public void SetRelativeHeadSize(float _fWidth, float _fHeight)
        {
            m_characterConfiguration.m_v2RelativeHeadSize.Set(_fWidth, _fHeight);
            // The vector stored on the line above is read back, so the result matches the passed
            // width and height, scaled by the head size multiplier.
            m_customizableCharacterInstance.SetHeadSize(
                CharacterCustomizationItemContainer.v2GetAbsoluteHeadSize(m_characterConfiguration.m_v2RelativeHeadSize) * m_characterConfiguration.m_fHeadSizeMultiplier);
        }

        #endregion Head Size

        #region Body Style

        /// <summary>
        /// Each category goes through SetOutfitClothingItem, so the character receives the previous
        /// item for every replacement.
        /// </summary>
        public void RandomizeBodyStyle()
        {
            SetTorsoClothing(m_customizationItems.GetRandomAvailableBodyStyleVariant<OutfitCustomizationItemVariant_SO>(BodyStyleCategory.TorsoClothing, eContext));
            SetLegClothing(m_customizationItems.GetRandomAvailableBodyStyleVariant<OutfitCustomizationItemVariant_SO>(BodyStyleCategory.LegClothing, eContext));
            SetFootClothing(m_customizationItems.GetRandomAvailableBodyStyleVariant<OutfitCustomizationItemVariant_SO>(BodyStyleCategory.FootClothing, eContext));
            SetWristAccessory(m_customizationItems.GetRandomAvailableBodyStyleVariant<OutfitCustomizationItemVariant_SO>(BodyStyleCategory.WristAccessory, eContext));
            SetNeckAccessory(m_customizationItems.GetRandomAvailableBodyStyleVariant<OutfitCustomizationItemVariant_SO>(BodyStyleCategory.NeckAccessory, eContext));
        }

        public void SetBodyStyleCustomizationItem(CharacterCustomizationItemVariant_SO _customizationItem, BodyStyleCategory _eCategory)
        {
            // The cast throws InvalidCastException for an item that is not an outfit variant.
            SetOutfitClothingItem((OutfitCustomizationItemVariant_SO)_customizationItem, _eCategory);
        }

        public void SetTorsoClothing(OutfitCustomizationItemVariant_SO _itemVariantSO)
        {
            SetOutfitClothingItem(_itemVariantSO, BodyStyleCategory.TorsoClothing);
        }

        public void SetLegClothing(OutfitCustomizationItemVariant_SO _itemVariantSO)
        {
            SetOutfitClothingItem(_itemVariantSO, BodyStyleCategory.LegClothing);
        }

        public void SetFootClothing(OutfitCustomizationItemVariant_SO _itemVariantSO)
        {
            SetOutfitClothingItem(_itemVariantSO, BodyStyleCategory.FootClothing);
        }

        public void SetWristAccessory(OutfitCustomizationItemVariant_SO _itemVariantSO)
        {
            SetOutfitClothingItem(_itemVariantSO, BodyStyleCategory.WristAccessory);
        }

        public void SetNeckAccessory(OutfitCustomizationItemVariant_SO _itemVariantSO)
        {
            SetOutfitClothingItem(_itemVariantSO, BodyStyleCategory.NeckAccessory);
        }

        /// <summary>
        /// The previous item is captured before being overwritten and passed to the character
        /// together with the new one. A category outside the five handled leaves the configuration
        /// unchanged and oldItem null, but still calls the character.
        /// </summary>
        private void SetOutfitClothingItem(OutfitCustomizationItemVariant_SO _item, BodyStyleCategory _eCategory)
        {
            OutfitCustomizationItemVariant_SO oldItem = null;
            switch (_eCategory)
            {
                case BodyStyleCategory.WristAccessory:
                    oldItem = m_characterConfiguration.WristAccessory;
                    m_characterConfiguration.WristAccessory = _item;
                    break;
                case BodyStyleCategory.TorsoClothing:
                    oldItem = m_characterConfiguration.TorsoClothing;
                    m_characterConfiguration.TorsoClothing = _item;
                    break;
                case BodyStyleCategory.LegClothing:
                    oldItem = m_characterConfiguration.LegClothing;
                    m_characterConfiguration.LegClothing = _item;
                    break;
                case BodyStyleCategory.FootClothing:
                    oldItem = m_characterConfiguration.FootClothing;
                    m_characterConfiguration.FootClothing = _item;
                    break;
                case BodyStyleCategory.NeckAccessory:
                    oldItem = m_characterConfiguration.NeckAccessory;
                    m_characterConfiguration.NeckAccessory = _item;
                    break;
            }

            m_customizableCharacterInstance.SetOutfitItemVariant(_item, _eCategory, m_characterConfiguration, true, oldItem);
        }

        #endregion Body Style

        #region Head Style

        public void RandomizeHeadStyle()
        {
            SetHairstyle(m_customizationItems.GetRandomAvailableHeadStyleVariant<HairstyleCustomizationItemData>(HeadStyleCategory.Hairstyle, eContext));
            SetFaceAccessory(m_customizationItems.GetRandomAvailableHeadStyleVariant<FaceAccessoryCustomizationItemVariant_SO>(HeadStyleCategory.FaceAccessory, eContext));
            SetGlasses(m_customizationItems.GetRandomAvailableHeadStyleVariant<GlassesCustomizationItemVariant_SO>(HeadStyleCategory.Glasses, eContext));
            SetMakeup(m_customizationItems.GetRandomAvailableHeadStyleVariant<TextureArrayCustomizationItemVariant_SO>(HeadStyleCategory.Makeup, eContext));

            // The draw gives 1 to 100, so the two hair colors match half the time.
            bool bUseSameColor = Random.Range(1, 101) <= 50;

            Color baseHairColor = Random.ColorHSV();
            Color secondHairColor = bUseSameColor ? baseHairColor : Random.ColorHSV();

            SetBaseAndSecondHairColor(baseHairColor, secondHairColor);
        }

        public void SetHairstyle(HairstyleCustomizationItemData _hairStyle)
        {
            m_customizableCharacterInstance.SetHairstyle(_hairStyle);
            m_characterConfiguration.Hairstyle = _hairStyle;
        }

        public void SetBaseHairColor(Color _baseHairColor)
        {
            m_customizableCharacterInstance.SetBaseHairColor(_baseHairColor);
            m_characterConfiguration.m_baseHairColor = _baseHairColor;
        }

        public void SetSecondHairColor(Color _secondHairColor)
        {
            m_customizableCharacterInstance.SetSecondHairColor(_secondHairColor);
            m_characterConfiguration.m_secondHairColor = _secondHairColor;
        }

        public void SetBaseAndSecondHairColor(Color _baseHairColor, Color _secondHairColor)
        {
            m_customizableCharacterInstance.SetBaseAndSecondHairColor(_baseHairColor, _secondHairColor);
            m_characterConfiguration.m_baseHairColor = _baseHairColor;
            m_characterConfiguration.m_secondHairColor = _secondHairColor;
        }

        public void SetGlasses(GlassesCustomizationItemVariant_SO _glasses)
        {
            m_customizableCharacterInstance.SetGlasses(_glasses);
            m_characterConfiguration.Glasses = _glasses;
        }

        public void SetMakeup(TextureArrayCustomizationItemVariant_SO _itemVariantSO)
        {
            m_customizableCharacterInstance.SetMakeup(_itemVariantSO);
            m_characterConfiguration.Makeup = _itemVariantSO;
        }

        #endregion Head Style
    }
}
