/*
 * Drives a character's look from a customization save record. LoadConfiguration first replaces
 * null entries with values from a default record and clamps the slider values, then pushes skin,
 * body and head size, face, hair, makeup and outfit choices into a head slot and five outfit
 * slots. Colors and texture-array indices go into three static MaterialPropertyBlocks shared by
 * every instance, which are then handed to the slots to apply. Idle poses run through an
 * AnimatorOverrideController created on demand, cloth colliders are tracked in a runtime list
 * whose changes are announced through events, and outfit occlusion is recomputed from the record
 * whenever an outfit item changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MagicaCloth;
using ELLEDEX.CharacterCreation.Items;
using LB_Utility.Unity.Extensions;
using UnityEngine;
using UnityEngine.Serialization;

namespace ELLEDEX.CharacterCreation.Character
{
	/// <summary>
	/// Awake or LoadConfiguration must have run before the runtime collider list is touched,
	/// because only InitRuntimeMagicaColliders creates it.
	/// </summary>
	public class CustomizableCharacter : MonoBehaviour
	{
		/// <summary>
		/// Raised by SetBodySize with the same vector just written to transform.localScale, after
		/// the head slot has been told.
		/// </summary>
		public event ScaleChangedEvent OnBodyScaleChanged;
		/// <summary>
		/// Both collider events receive the exact list passed to Add/RemoveRuntimeMagicaColliders,
		/// and fire only when that list is non-empty and the invoke flag is true.
		/// </summary>
		internal event MagicaCollidersChangedEvent OnMagicaCollidersAdded;
		internal event MagicaCollidersChangedEvent OnMagicaCollidersRemoved;

		internal delegate void MagicaCollidersChangedEvent(IList<ColliderComponent> _liChangedColliders);
		public delegate void ScaleChangedEvent(Vector3 _v3Scale);

		#region editor

		/// <summary>
		/// FormerlySerializedAs keeps values saved under the old field name.
		/// LoadNewCharacterMagicaColliders searches below this bone by name to find parents for
		/// cloned colliders.
		/// </summary>
		[FormerlySerializedAs("m_tBoneRoot"), SerializeField] private Transform m_tRootBone;
		
		/// <summary>
		/// The five outfit slots are reached by category through GetOutfitSlot; the head slot is
		/// driven by its own setters.
		/// </summary>
		[SerializeField] private OutfitCustomizationSlot m_neckAccessory;
		[SerializeField] private HeadCustomizationSlot   m_head;
		[SerializeField] private OutfitCustomizationSlot m_upperBodyClothing;
		[SerializeField] private OutfitCustomizationSlot m_handAccessory;
		[SerializeField] private OutfitCustomizationSlot m_lowerBodyClothing;
		[SerializeField] private OutfitCustomizationSlot m_shoes;

		/// <summary>
		/// Duration in seconds for the fixed-time crossfade SetIdlePose uses in the creator; Min(0)
		/// keeps the inspector value non-negative.
		/// </summary>
		[SerializeField, Min(0f)] private float m_fIdlePoseTransitionTime = .5f;
		
		/// <summary>
		/// Serialized colliders of this character; LoadNewCharacterMagicaColliders destroys and
		/// replaces its contents.
		/// </summary>
		[SerializeField] private List<ColliderComponent> m_liMagicaColliders;
		#endregion

		#region private

		/// <summary>
		/// Working collider set, seeded once as a copy of m_liMagicaColliders and then changed only
		/// through Add/RemoveRuntimeMagicaColliders; OnDestroy sets it back to null.
		/// </summary>
		private List<ColliderComponent> m_liRuntimeMagicaColliders;
		
		/// <summary>
		/// Property IDs are resolved once for the type; _SkinColor is written into both the body
		/// and the head skin blocks.
		/// </summary>
		private static readonly int s_iSkinColorProperty       = Shader.PropertyToID("_SkinColor");
		private static readonly int s_iFaceDetailIndexProperty = Shader.PropertyToID("_FaceDetailIndex");
		private static readonly int s_iEyebrowIndexProperty    = Shader.PropertyToID("_EyebrowIndex");
		private static readonly int s_iMakeupIndexProperty     = Shader.PropertyToID("_MakeupIndex");
		private static readonly int s_iBaseHairColorProperty   = Shader.PropertyToID("_BaseHairColor");
		private static readonly int s_iSecondHairColorProperty = Shader.PropertyToID("_SecondHairColor");
		/// <summary>
		/// The head skin block carries the current hairstyle's SkinTexture under this property.
		/// </summary>
		private static readonly int s_iHairSkinTexProperty     = Shader.PropertyToID("_ShavedHair");

		/// <summary>
		/// Either created by SetIdlePose or supplied through SetAnimatorOverrideControllerInstance.
		/// </summary>
		private AnimatorOverrideController m_animatorOverrideControllerInstance;
		/// <summary>
		/// True only when SetIdlePose built the controller; OnDestroy destroys the controller only
		/// in that case.
		/// </summary>
		private bool                       m_bCreatedOwnAnimatorOverrideControllerInstance;

		/// <summary>
		/// Static, so one block of each kind is shared by every character. Each setter writes into
		/// it and then hands it to a slot, so values a character left behind stay in the block
		/// until overwritten.
		/// </summary>
		private static MaterialPropertyBlock s_bodySkinPropertyBlock;
		private static MaterialPropertyBlock s_hairPropertyBlock;
		private static MaterialPropertyBlock s_headSkinPropertyBlock;

		/// <summary>
		/// Shared cache from idle-pose variant to animator state hash, created on first lookup.
		/// </summary>
		private static Dictionary<IdlePoseCustomizationItemVariant_SO, int> s_dictIdlePoseStateHashes;
		/// <summary>
		/// Trigger that sends the animator into the generic other-idle state, whose clip
		/// SetIdlePose overrides.
		/// </summary>
		private static readonly int s_iIdleOtherStateHash = Animator.StringToHash("triggerIdleOther");
		#endregion

		#region public
		public Animator Animator => m_animator;

		internal Transform tRootBone => m_tRootBone;
		/// <summary>
		/// Forwarded from the head slot, which owns the anchor transform.
		/// </summary>
		internal Transform tHeadCameraAnchorFollowTarget => m_head.tHeadCameraAnchorFollowTarget;

		internal List<ColliderComponent> liCharacterMagicaColliders => m_liMagicaColliders;
		internal List<ColliderComponent> liRuntimeMagicaColliders => m_liRuntimeMagicaColliders;
		
		[SerializeField] private UnityEngine.Animator m_animator;
		public AnimationClip               DefaultIdlePose     => m_defaultIdlePose;
		[SerializeField] private AnimationClip m_defaultIdlePose;
		[SerializeField] private AnimationClip m_defaultIdlePoseNoWand;
		[SerializeField] private AnimationClip m_otherIdleClip;
		[SerializeField] private GameObject    m_goWand;
		public event System.Action<CharacterCustomizationSaveData> OnConfigurationLoaded;
		
		
		public AnimatorOverrideController AnimatorOverrideControllerInstance => m_animatorOverrideControllerInstance;
		#endregion

		#region Unity Message

		/// <summary>
		/// Subclasses that override Awake need to call this base, or the runtime collider list
		/// stays null until LoadConfiguration.
		/// </summary>
		protected virtual void Awake()
		{
			InitRuntimeMagicaColliders();
		}

		/// <summary>
		/// Runs only while the list is null, so repeat calls from Awake and LoadConfiguration keep
		/// the existing contents.
		/// </summary>
		private void InitRuntimeMagicaColliders()
		{
			if(m_liRuntimeMagicaColliders == null)
				m_liRuntimeMagicaColliders = new(m_liMagicaColliders);
		}
		
		/// <summary>
		/// The blocks are created once for the type; setters that write blocks before any character
		/// has run LoadConfiguration would find them null.
		/// </summary>
		private void CreatePropertyBlocks()
		{
			if (s_bodySkinPropertyBlock == null) s_bodySkinPropertyBlock = new();
			if (s_hairPropertyBlock == null) s_hairPropertyBlock = new();
			if (s_headSkinPropertyBlock == null) s_headSkinPropertyBlock = new();
		}

		/// <summary>
		/// Clears every subscriber so listeners are released with this object, then tears down the
		/// items in the five outfit slots.
		/// </summary>
		private void OnDestroy()
		{
			OnConfigurationLoaded = null;
			OnMagicaCollidersAdded = null;
			OnMagicaCollidersRemoved = null;
			OnCustomizationStarted = null;
			OnCustomizationFinished = null;

			m_upperBodyClothing.DestroyItem(this);
			m_lowerBodyClothing.DestroyItem(this);
			m_shoes.DestroyItem(this);
			m_handAccessory.DestroyItem(this);
			m_neckAccessory.DestroyItem(this);

			// The ownership flag keeps a controller supplied from outside from being destroyed
			// here.
			if (m_bCreatedOwnAnimatorOverrideControllerInstance && m_animatorOverrideControllerInstance != null)
				Destroy(m_animatorOverrideControllerInstance);
			
			m_liRuntimeMagicaColliders = null;
		}
		#endregion
		
		public void EnableWand(bool _bEnable)
		{
			m_goWand.SetActive(_bEnable);
		}

		#region loading / applying (initial) configuration
		
		/// <summary>
		/// Validation edits the passed record in place before any setter reads it; a null default
		/// skips validation and clamping. The event fires last, after all setters have run.
		/// </summary>
		public void LoadConfiguration(CharacterCustomizationSaveData _customizationData, bool _bIngame, CharacterCustomizationSaveData _defaultConfiguration = null)
		{
			InitRuntimeMagicaColliders();
			CreatePropertyBlocks();
			
			ValidateLoadedConfiguration(_customizationData, _defaultConfiguration);
			
			// In game only the default idle clips are overridden; in the creator the animator
			// crossfades or triggers to the pose.
			SetIdlePose(_customizationData.IdlePose, _bIngame); //? only change / save idle pose in pause menu
			// false leaves the blocks un-applied here: the head receives the head block through
			// SetFaceDetails below, and outfit slots receive the body block through
			// CopyDataFromItem.
			SetSkinColor(CharacterCustomizationItemContainer.GetSkinColor(_customizationData.m_v2SkinColorSliderValues), false);
			// Relative size is converted to absolute and then scaled; with absolute (1, 1) and a
			// multiplier of 1.1 the transform scale becomes (1.1, 1.1, 1.1).
			SetBodySize(CharacterCustomizationItemContainer.v2GetAbsoluteBodySize(_customizationData.m_v2RelativeBodySize) * _customizationData.m_fBodySizeMultiplier);
			// SetFace also re-applies the record's FaceAccessory and Glasses once the face is in
			// place.
			SetFace(_customizationData.Face, _customizationData);
			SetRestingFace(_customizationData.RestingFace);
			SetFaceDetails(_customizationData.FaceDetails);
			SetEyeColors(_customizationData.m_eyeColor1, _customizationData.m_eyeColor2);
			SetEyebrows(_customizationData.Eyebrows);
			
			SetHeadSize(CharacterCustomizationItemContainer.v2GetAbsoluteHeadSize(_customizationData.m_v2RelativeHeadSize) * _customizationData.m_fHeadSizeMultiplier);
			SetHairstyle(_customizationData.Hairstyle);
			SetBaseAndSecondHairColor(_customizationData.m_baseHairColor, _customizationData.m_secondHairColor);
			SetMakeup(_customizationData.Makeup);

			// false skips the extra pass over other slots; each item still checks its own
			// occlusion against the whole record, which already holds every final choice, so the
			// order of these five calls does not change the result.
			SetOutfitItemVariant(_customizationData.TorsoClothing,   BodyStyleCategory.TorsoClothing,   _customizationData, false);
			SetOutfitItemVariant(_customizationData.WristAccessory,  BodyStyleCategory.WristAccessory,  _customizationData, false);
			SetOutfitItemVariant(_customizationData.LegClothing,     BodyStyleCategory.LegClothing,     _customizationData, false);
			SetOutfitItemVariant(_customizationData.FootClothing,    BodyStyleCategory.FootClothing,    _customizationData, false);
			SetOutfitItemVariant(_customizationData.NeckAccessory,   BodyStyleCategory.NeckAccessory,   _customizationData, false);

			OnConfigurationLoaded?.Invoke(_customizationData);
		}
		
		/// <summary>
		/// Null default means the record is used as loaded, without replacements or clamping.
		/// </summary>
		private void ValidateLoadedConfiguration(CharacterCustomizationSaveData _customizationData, CharacterCustomizationSaveData _defaultConfiguration)
		{
			if (_defaultConfiguration == null)
				return;
			
			ValidateBodyBase(_customizationData, _defaultConfiguration);
			ValidateHeadBase(_customizationData, _defaultConfiguration);
			ValidateHeadStyle(_customizationData, _defaultConfiguration);
			ValidateBodyStyle(_customizationData, _defaultConfiguration);
		}

		#region standard

		/// <summary>
		/// Each slider vector is clamped per component to 0..1, e.g. (1.3, -0.2) becomes (1, 0).
		/// </summary>
		private void ValidateBodyBase(CharacterCustomizationSaveData _customizationData, CharacterCustomizationSaveData _defaultConfiguration)
		{
			// Only a null variant counts as invalid; any non-null one is kept.
			if (!bValidateItemVariant(_customizationData.IdlePose, _defaultConfiguration.IdlePose))
				_customizationData.IdlePose = _defaultConfiguration.IdlePose;
			
			_customizationData.m_v2SkinColorSliderValues = _customizationData.m_v2SkinColorSliderValues.ClampXY(0, 1, 0, 1);
			_customizationData.m_v2RelativeBodySize = _customizationData.m_v2RelativeBodySize.ClampXY(0, 1, 0, 1);
			_customizationData.m_v2RelativeHeadSize = _customizationData.m_v2RelativeHeadSize.ClampXY(0, 1, 0, 1);
		}

		private void ValidateHeadBase(CharacterCustomizationSaveData _customizationData, CharacterCustomizationSaveData _defaultConfiguration)
		{
			ValidateFaceArchetype(_customizationData, _defaultConfiguration);
			ValidateRestingFace(_customizationData, _defaultConfiguration);
			ValidateEyebrows(_customizationData, _defaultConfiguration);
			ValidateFaceDetails(_customizationData, _defaultConfiguration);
		}
		
		private void ValidateFaceArchetype(CharacterCustomizationSaveData _customizationData, CharacterCustomizationSaveData _defaultConfiguration)
		{
			if (!bValidateItemVariant(_customizationData.Face, _defaultConfiguration.Face))
				_customizationData.Face = _defaultConfiguration.Face;
		}

		private void ValidateRestingFace(CharacterCustomizationSaveData _customizationData, CharacterCustomizationSaveData _defaultConfiguration)
		{
			if (!bValidateItemVariant(_customizationData.RestingFace, _defaultConfiguration.RestingFace))
				_customizationData.RestingFace = _defaultConfiguration.RestingFace;
		}
		
		private void ValidateEyebrows(CharacterCustomizationSaveData _customizationData, CharacterCustomizationSaveData _defaultConfiguration)
		{
			if (!bValidateItemVariant(_customizationData.Eyebrows, _defaultConfiguration.Eyebrows))
				_customizationData.Eyebrows = _defaultConfiguration.Eyebrows;
		}
		
		private void ValidateFaceDetails(CharacterCustomizationSaveData _customizationData, CharacterCustomizationSaveData _defaultConfiguration)
		{
			if (!bValidateItemVariant(_customizationData.FaceDetails, _defaultConfiguration.FaceDetails))
				_customizationData.FaceDetails = _defaultConfiguration.FaceDetails;
		}

		#endregion

		#region style
		
		/// <summary>
		/// NeckAccessory is validated here in the head group, not in ValidateBodyStyle.
		/// </summary>
		private void ValidateHeadStyle(CharacterCustomizationSaveData _customizationData, CharacterCustomizationSaveData _defaultConfiguration)
		{
			ValidateHairstyle(_customizationData, _defaultConfiguration);
			ValidateNeckAccessory(_customizationData, _defaultConfiguration);
			ValidateFaceAccessory(_customizationData, _defaultConfiguration);
			ValidateGlasses(_customizationData, _defaultConfiguration);
			ValidateMakeup(_customizationData, _defaultConfiguration);
		}
		
		private void ValidateFaceAccessory(CharacterCustomizationSaveData _customizationData, CharacterCustomizationSaveData _defaultConfiguration)
		{
			if (!bValidateItemVariant(_customizationData.FaceAccessory, _defaultConfiguration.FaceAccessory))
				_customizationData.FaceAccessory = _defaultConfiguration.FaceAccessory;
		}
		
		private void ValidateMakeup(CharacterCustomizationSaveData _customizationData, CharacterCustomizationSaveData _defaultConfiguration)
		{
			if (!bValidateItemVariant(_customizationData.Makeup, _defaultConfiguration.Makeup))
				_customizationData.Makeup = _defaultConfiguration.Makeup;
		}

		private void ValidateHairstyle(CharacterCustomizationSaveData _customizationData, CharacterCustomizationSaveData _defaultConfiguration)
		{
			if (!bValidateItemVariant(_customizationData.Hairstyle, _defaultConfiguration.Hairstyle))
				_customizationData.Hairstyle = _defaultConfiguration.Hairstyle;
		}
		
		private void ValidateNeckAccessory(CharacterCustomizationSaveData _customizationData, CharacterCustomizationSaveData _defaultConfiguration)
		{
			if (!bValidateItemVariant(_customizationData.NeckAccessory, _defaultConfiguration.NeckAccessory))
				_customizationData.NeckAccessory = _defaultConfiguration.NeckAccessory;
		}
		
		private void ValidateGlasses(CharacterCustomizationSaveData _customizationData, CharacterCustomizationSaveData _defaultConfiguration)
		{
			if (!bValidateItemVariant(_customizationData.Glasses, _defaultConfiguration.Glasses))
				_customizationData.Glasses = _defaultConfiguration.Glasses;
		}

		#endregion

		#region body style
		
		private void ValidateBodyStyle(CharacterCustomizationSaveData _customizationData, CharacterCustomizationSaveData _defaultConfiguration)
		{
			ValidateWristAccessory(_customizationData, _defaultConfiguration);
			ValidateTorsoClothing(_customizationData, _defaultConfiguration);
			ValidateLegClothing(_customizationData, _defaultConfiguration);
			ValidateFootClothing(_customizationData, _defaultConfiguration);
		}
		
		private void ValidateWristAccessory(CharacterCustomizationSaveData _customizationData, CharacterCustomizationSaveData _defaultConfiguration)
		{
			if (!bValidateItemVariant(_customizationData.WristAccessory, _defaultConfiguration.WristAccessory))
				_customizationData.WristAccessory = _defaultConfiguration.WristAccessory;
		}
		
		private void ValidateTorsoClothing(CharacterCustomizationSaveData _customizationData, CharacterCustomizationSaveData _defaultConfiguration)
		{
			if (!bValidateItemVariant(_customizationData.TorsoClothing, _defaultConfiguration.TorsoClothing))
				_customizationData.TorsoClothing = _defaultConfiguration.TorsoClothing;
		}
		
		private void ValidateLegClothing(CharacterCustomizationSaveData _customizationData, CharacterCustomizationSaveData _defaultConfiguration)
		{
			if (!bValidateItemVariant(_customizationData.LegClothing, _defaultConfiguration.LegClothing))
				_customizationData.LegClothing = _defaultConfiguration.LegClothing;
		}
		
		private void ValidateFootClothing(CharacterCustomizationSaveData _customizationData, CharacterCustomizationSaveData _defaultConfiguration)
		{
			if (!bValidateItemVariant(_customizationData.FootClothing, _defaultConfiguration.FootClothing))
				_customizationData.FootClothing = _defaultConfiguration.FootClothing;
		}

		#endregion
		
		/// <summary>
		/// Same null test as bValidateItemVariant, but for item pieces; logs the default it names
		/// when the input is null.
		/// </summary>
		private bool bValidateItemData(CharacterCustomizationItemPiece_SO _itemDataSO, CharacterCustomizationItemPiece_SO _defaultItemDataSO)
		{
			if (_itemDataSO != null)
				return true;
			
			Debug.Log($"Loaded Customization Item Data was not valid (null), replacing with default value {_defaultItemDataSO}", this);
			return false;
		}

		/// <summary>
		/// Returns false only for null and logs the replacement; the caller then copies the default
		/// value, which may itself be null.
		/// </summary>
		private bool bValidateItemVariant(CharacterCustomizationItemVariant_SO _itemVariantSO, CharacterCustomizationItemVariant_SO _defaultVariantSO)
		{
			if (_itemVariantSO != null)
				return true;
			
			Debug.Log($"Loaded Customization Item Variant was not valid (null), replacing with default value {_defaultVariantSO}", this);
			return false;
		}
		
		#endregion
		
		/// <summary>
		/// Rewrites all three blocks from a record but only passes the eye colors on to the head;
		/// the other blocks reach renderers on the next hand-off. FaceDetails, Makeup and Eyebrows
		/// are dereferenced directly and must be non-null, while a null Hairstyle yields a null
		/// texture.
		/// </summary>
		internal void UpdatePropertyBlocks(CharacterCustomizationSaveData _customizationData)
		{
			var skinColor = CharacterCustomizationItemContainer.GetSkinColor(_customizationData.m_v2SkinColorSliderValues);
			s_bodySkinPropertyBlock.SetColor(s_iSkinColorProperty, skinColor);
			
			s_hairPropertyBlock.SetColor(s_iBaseHairColorProperty, _customizationData.m_baseHairColor);
			s_hairPropertyBlock.SetColor(s_iSecondHairColorProperty, _customizationData.m_secondHairColor);

			s_headSkinPropertyBlock.SetColor(s_iSkinColorProperty, skinColor);
			s_headSkinPropertyBlock.SetInt(s_iFaceDetailIndexProperty, _customizationData.FaceDetails.iTextureArrayIndex);
			s_headSkinPropertyBlock.SetInt(s_iMakeupIndexProperty, _customizationData.Makeup.iTextureArrayIndex);
			s_headSkinPropertyBlock.SetInt(s_iEyebrowIndexProperty, _customizationData.Eyebrows.iTextureArrayIndex);
			s_headSkinPropertyBlock.SetColor(s_iBaseHairColorProperty, _customizationData.m_baseHairColor);
			s_headSkinPropertyBlock.SetTexture(s_iHairSkinTexProperty, _customizationData.Hairstyle?.SkinTexture);
			
			m_head.UpdateEyeColorPropertyBlock(_customizationData);
		}

		#region customization process start / finish

		public event Action OnCustomizationStarted;
		public event Action<FinishCustomizationMode> OnCustomizationFinished;
		
		/// <summary>
		/// Start and finish only forward to subscribers; no state changes here.
		/// </summary>
		internal void StartCustomization()
		{
			OnCustomizationStarted?.Invoke();
		}

		internal void FinishCustomization(FinishCustomizationMode _eFinishMode)
		{
			OnCustomizationFinished?.Invoke(_eFinishMode);
		}

		#endregion
		
		#region head customization

		/// <summary>
		/// Destroys whatever controller is held, including one SetIdlePose created, then keeps the
		/// new one without ownership so OnDestroy leaves it to the caller. The animator's
		/// runtimeAnimatorController is not changed here.
		/// </summary>
		public void SetAnimatorOverrideControllerInstance(AnimatorOverrideController _instance)
		{
			if (m_animatorOverrideControllerInstance != null)
				Destroy(m_animatorOverrideControllerInstance);

			m_animatorOverrideControllerInstance = _instance;
			m_bCreatedOwnAnimatorOverrideControllerInstance = false;
		}
		
		#region magica ragdoll
		
		/// <summary>
		/// Takes the current serialized colliders out of the runtime list (firing the removed
		/// event), destroys their GameObjects, then clones each template under the bone in this
		/// hierarchy whose name matches the template's parent, and adds the clones (firing the
		/// added event). Each template needs a parent transform.
		/// </summary>
		internal void LoadNewCharacterMagicaColliders(IList<ColliderComponent> _liColliders)
		{
			RemoveRuntimeMagicaColliders(m_liMagicaColliders);
			for (int iColliderIndex = m_liMagicaColliders.Count - 1; iColliderIndex >= 0; iColliderIndex--)
				Destroy(m_liMagicaColliders[iColliderIndex].gameObject);
			
			m_liMagicaColliders.Clear();

			for (int i = 0; i < _liColliders.Count; i++)
			{
				Transform tParent = m_tRootBone.tFindChildByName(_liColliders[i].transform.parent.name);
				m_liMagicaColliders.Add(Instantiate(_liColliders[i], tParent));
			}
			
			AddRuntimeMagicaColliders(m_liMagicaColliders);
		}

		internal void AddRuntimeMagicaColliders(IList<ColliderComponent> _liColliders, bool _bInvokeChangedEvent = true)
		{
			// Null or empty input changes nothing and fires no event.
			if (_liColliders == null || _liColliders.Count == 0)
				return;
			
			// AddRange does not check for duplicates, so adding a collider twice leaves two
			// entries.
			m_liRuntimeMagicaColliders.AddRange(_liColliders);

			if (_bInvokeChangedEvent)
				OnMagicaCollidersAdded?.Invoke(_liColliders);
		}

		internal void RemoveRuntimeMagicaColliders(IList<ColliderComponent> _liColliders, bool _bInvokeChangedEvent = true)
		{
			if (_liColliders == null || _liColliders.Count == 0)
				return;
			
			// List.Remove drops only the first matching entry and ignores colliders not in the
			// list.
			for (int i = 0; i < _liColliders.Count; i++)
				m_liRuntimeMagicaColliders.Remove(_liColliders[i]);
			
			if (_bInvokeChangedEvent)
				OnMagicaCollidersRemoved?.Invoke(_liColliders);

		}

		#endregion
		
		/// <summary>
		/// Returns without change when the face data, its reference, or the reference's runtime key
		/// is not valid, so the previous face stays.
		/// </summary>
		internal void SetFace(FaceCustomizationItemData _faceData, CharacterCustomizationSaveData _config)
		{
			if (_faceData == null || _faceData.FaceRef == null || !_faceData.FaceRef.RuntimeKeyIsValid())
				return;
			
			// Face accessory and glasses are applied after the face, using the record's current
			// values.
			m_head.SetFace(_faceData, s_headSkinPropertyBlock, s_hairPropertyBlock);
			
			m_head.SetFaceAccessory(_config.FaceAccessory);
			m_head.SetGlasses(_config.Glasses);
		}

		internal void SetRestingFace(FacialExpressionCustomizationItemData _facialExpressionSet)
		{
			if (_facialExpressionSet == null)
				return;
			
			m_head.SetRestingFace(_facialExpressionSet);
		}

		/// <summary>
		/// The index is written into the shared head block, which is then re-applied to the head;
		/// _faceDetail must be non-null.
		/// </summary>
		internal void SetFaceDetails(TextureArrayCustomizationItemVariant_SO _faceDetail)
		{
			s_headSkinPropertyBlock.SetInt(s_iFaceDetailIndexProperty, _faceDetail.iTextureArrayIndex);
			m_head.SetSkinPropertyBlock(s_headSkinPropertyBlock);
		}

		internal void SetEyebrows(TextureArrayCustomizationItemVariant_SO _eyebrows)
		{
			s_headSkinPropertyBlock.SetInt(s_iEyebrowIndexProperty, _eyebrows.iTextureArrayIndex);
			m_head.SetSkinPropertyBlock(s_headSkinPropertyBlock);
		}
		
		internal void SetEyeColor1(Color _eyeColor1)
		{
			m_head.SetEyeColor1(_eyeColor1);
		}

		internal void SetEyeColor2(Color _eyeColor2)
		{
			m_head.SetEyeColor2(_eyeColor2);
		}

		internal void SetEyeColors(Color _eyeColor1, Color _eyeColor2)
		{
			m_head.SetEyeColors(_eyeColor1, _eyeColor2);
		}

		/// <summary>
		/// Width is reused for depth: (0.9, 1.2) becomes (0.9, 1.2, 0.9).
		/// </summary>
		internal void SetHeadSize(Vector2 _v2AbsoluteHeadSize) => m_head.SetHeadSize(new Vector3(_v2AbsoluteHeadSize.x, _v2AbsoluteHeadSize.y, _v2AbsoluteHeadSize.x));

		public void OverrideIdlePose(IdlePoseCustomizationItemVariant_SO _idlePoseSO, bool _bIngame) //? only change / save idle pose in pause menu
		{
			SetIdlePose(_idlePoseSO, _bIngame);
		}
		
		/// <summary>
		/// Does nothing until an override controller exists.
		/// </summary>
		public void OverrideAnimationClip(AnimationClip _clipKey, AnimationClip _clipOverride)
		{
			if (m_animatorOverrideControllerInstance != null)
				m_animatorOverrideControllerInstance[_clipKey] = _clipOverride;
		}

		/// <summary>
		/// _idlePoseSO must be non-null. In game, the with-wand and no-wand default idle clips are
		/// each replaced only when the variant supplies one. In the creator, a variant naming a
		/// state is crossfaded to directly; otherwise its clip replaces the other-idle clip and the
		/// trigger fires.
		/// </summary>
		public void SetIdlePose(IdlePoseCustomizationItemVariant_SO _idlePoseSO, bool _bIngame) //? only change / save idle pose in pause menu
		{
			//? create override controller when it doesn't exist
			if (m_animatorOverrideControllerInstance == null && m_animator.runtimeAnimatorController != null)
			{
				// Wraps the animator's current controller, swaps the wrapper in and rebinds so the
				// animator picks up the new controller; skipped when the animator has no
				// controller, leaving poses unapplied.
				m_animatorOverrideControllerInstance = new AnimatorOverrideController(m_animator.runtimeAnimatorController);
				m_animator.runtimeAnimatorController = m_animatorOverrideControllerInstance;
				m_animator.Rebind();
				m_bCreatedOwnAnimatorOverrideControllerInstance = true;
			}

			//? apply idle pose
			if (m_animatorOverrideControllerInstance != null)
			{
				if (_bIngame)
				{
					if (_idlePoseSO.AnimClipIngame != null)
						m_animatorOverrideControllerInstance[m_defaultIdlePose] = _idlePoseSO.AnimClipIngame;
					
					if (_idlePoseSO.AnimClipIngameNoWand != null)
						m_animatorOverrideControllerInstance[m_defaultIdlePoseNoWand] = _idlePoseSO.AnimClipIngameNoWand;
				}
				else if(_idlePoseSO.AnimClipCharacterCreator != null)
				{
					int iAnimation = iGetIdlePoseStateHash(_idlePoseSO);
					// Zero means the variant has no state name, so the trigger path below is used.
					if (iAnimation != 0)
					{
						// Clearing the trigger first stops a pending other-idle trigger from
						// pulling the animator back after the crossfade.
						m_animator.ResetTrigger(s_iIdleOtherStateHash);
						m_animator.CrossFadeInFixedTime(iAnimation, m_fIdlePoseTransitionTime);
						return;
					}

					m_animatorOverrideControllerInstance[m_otherIdleClip] = _idlePoseSO.AnimClipCharacterCreator;
					m_animator.SetTrigger(s_iIdleOtherStateHash);
				}
			}
		}

		/// <summary>
		/// Hashes the variant's state name once and caches it. A variant with an empty name is
		/// never cached and yields 0 on each call.
		/// </summary>
		private static int iGetIdlePoseStateHash(IdlePoseCustomizationItemVariant_SO _variantSO)
		{
			s_dictIdlePoseStateHashes ??= new Dictionary<IdlePoseCustomizationItemVariant_SO, int>();

			if (!s_dictIdlePoseStateHashes.TryGetValue(_variantSO, out int iHashValue)
				&& !string.IsNullOrEmpty(_variantSO.strCreatorAnimationStateName))
			{

				iHashValue = Animator.StringToHash(_variantSO.strCreatorAnimationStateName);
				s_dictIdlePoseStateHashes[_variantSO] = iHashValue;
			}

			return iHashValue;
		}

		/// <summary>
		/// Both skin blocks always receive the color; only with _bUpdateBody are they pushed to the
		/// head and the five outfit slots, otherwise the color waits in the blocks for the next
		/// hand-off.
		/// </summary>
		internal void SetSkinColor(Color _skinColor, bool _bUpdateBody = true)
		{
			s_bodySkinPropertyBlock.SetColor(s_iSkinColorProperty, _skinColor);
			s_headSkinPropertyBlock.SetColor(s_iSkinColorProperty, _skinColor);

			//? update body only when on character creation (this function is only called on character creation and never updated in game)
			if (_bUpdateBody)
			{
				m_head.SetSkinPropertyBlock(s_headSkinPropertyBlock);
				m_upperBodyClothing.SetSkinPropertyBlock(s_bodySkinPropertyBlock);
				m_lowerBodyClothing.SetSkinPropertyBlock(s_bodySkinPropertyBlock);
				m_shoes.SetSkinPropertyBlock(s_bodySkinPropertyBlock);
				m_handAccessory.SetSkinPropertyBlock(s_bodySkinPropertyBlock);
				m_neckAccessory.SetSkinPropertyBlock(s_bodySkinPropertyBlock);
			}
		}

		/// <summary>
		/// Width is reused for depth: (1.05, 0.95) gives localScale (1.05, 0.95, 1.05). The head
		/// slot is notified before the public event.
		/// </summary>
		internal void SetBodySize(Vector2 _v2AbsoluteBodySize)
		{
			Vector3 size = new Vector3(_v2AbsoluteBodySize.x, _v2AbsoluteBodySize.y, _v2AbsoluteBodySize.x);
			transform.localScale = size;
			m_head.OnBodyScaleChanged(size);
			OnBodyScaleChanged?.Invoke(size);
		}

		internal void SetFaceAccessory(FaceAccessoryCustomizationItemVariant_SO _itemVariantSO)
		{
			m_head.SetFaceAccessory(_itemVariantSO);
		}

		/// <summary>
		/// The skin texture goes into the head block before SetHairStyle, so the head receives a
		/// block already holding it; _hairData must be non-null.
		/// </summary>
		internal void SetHairstyle(HairstyleCustomizationItemData _hairData)
		{
			s_headSkinPropertyBlock.SetTexture(s_iHairSkinTexProperty, _hairData.SkinTexture);
			m_head.SetHairStyle(_hairData, s_hairPropertyBlock, s_headSkinPropertyBlock, this);
		}

		/// <summary>
		/// The base color goes into the hair block and the head skin block; the second color
		/// (below) only into the hair block.
		/// </summary>
		internal void SetBaseHairColor(Color _color)
		{
			s_hairPropertyBlock.SetColor(s_iBaseHairColorProperty, _color);
			m_head.SetHairPropertyBlock(s_hairPropertyBlock);
			
			s_headSkinPropertyBlock.SetColor(s_iBaseHairColorProperty, _color);
			m_head.SetSkinPropertyBlock(s_headSkinPropertyBlock);
		}

		internal void SetSecondHairColor(Color _color)
		{
			s_hairPropertyBlock.SetColor(s_iSecondHairColorProperty, _color);
			m_head.SetHairPropertyBlock(s_hairPropertyBlock);
		}

		/// <summary>
		/// Sets both colors before a single hand-off of each block.
		/// </summary>
		internal void SetBaseAndSecondHairColor(Color _baseHairColor, Color _secondHairColor)
		{
			s_hairPropertyBlock.SetColor(s_iBaseHairColorProperty, _baseHairColor);
			s_hairPropertyBlock.SetColor(s_iSecondHairColorProperty, _secondHairColor);
			m_head.SetHairPropertyBlock(s_hairPropertyBlock);
			
			s_headSkinPropertyBlock.SetColor(s_iBaseHairColorProperty, _baseHairColor);
			m_head.SetSkinPropertyBlock(s_headSkinPropertyBlock);
		}

		internal void SetGlasses(GlassesCustomizationItemVariant_SO _glasses)
		{
			m_head.SetGlasses(_glasses);
		}

		internal void SetMakeup(TextureArrayCustomizationItemVariant_SO _makeup)
		{
			s_headSkinPropertyBlock.SetInt(s_iMakeupIndexProperty, _makeup.iTextureArrayIndex);
			m_head.SetSkinPropertyBlock(s_headSkinPropertyBlock);
		}

		#endregion
		
		#region body customization

		/// <summary>
		/// With _bUpdatePotentialOccludees, slots the former item could occlude are rechecked
		/// before the swap, and slots the new item can occlude after it. Both passes read items
		/// from _config, not from the slots.
		/// </summary>
		internal void SetOutfitItemVariant(OutfitCustomizationItemVariant_SO _copyFrom, BodyStyleCategory _eCategory, CharacterCustomizationSaveData _config, bool _bUpdatePotentialOccludees, OutfitCustomizationItemVariant_SO _formerVariantSO = null)
		{
			if (_bUpdatePotentialOccludees && _formerVariantSO != null)
				TryUpdateOccludeesOfItem(_formerVariantSO, _config);
			
			OutfitCustomizationSlot slot = GetOutfitSlot(_eCategory);
			// The slot receives the item together with the body type, the shared body skin block
			// and whether it must show its occluded visual.
			slot.CopyDataFromItem(_copyFrom, this, _config.BodyTypeData.eBodyType, s_bodySkinPropertyBlock, bShouldOutfitItemBeOccluded(_copyFrom, _config));
			
			if (_bUpdatePotentialOccludees)
				TryUpdateOccludeesOfItem(_copyFrom, _config);
		}
		
		/// <summary>
		/// An item is occluded when any category in its arOccludedBy currently holds an item whose
		/// arOccludees lists this item's eOcclusionOutfitType. Example: a leg item occluded by
		/// TorsoClothing is hidden when the torso item's arOccludees contains the leg item's type.
		/// Any exception is logged and treated as not occluded.
		/// </summary>
		private bool bShouldOutfitItemBeOccluded(OutfitCustomizationItemVariant_SO _variantSO, CharacterCustomizationSaveData _config)
		{
			try
			{
				if (_variantSO == null || _variantSO.arOccludedBy == null || _variantSO.arOccludedBy.Length == 0)
					return false;

				for (int iIndex = 0; iIndex < _variantSO.arOccludedBy.Length; iIndex++)
				{
					OutfitCustomizationItemVariant_SO variantSO = _config.GetBodyStyleItemByCategory(_variantSO.arOccludedBy[iIndex]);
					if (variantSO?.arOccludees != null && variantSO.arOccludees.Contains(_variantSO.eOcclusionOutfitType))
						return true;
				}
				return false;
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
				return false;
			}
		}

		/// <summary>
		/// For each category the item can occlude, occlusion is recomputed and the slot rebuilt
		/// only when the result differs from its bUsingOccludedVisual, so unchanged slots are left
		/// alone.
		/// </summary>
		private void TryUpdateOccludeesOfItem(OutfitCustomizationItemVariant_SO _checkOccludees, CharacterCustomizationSaveData _config)
		{
			if (_checkOccludees?.arOccludees == null)
				return;

			for (int i = 0; i < _checkOccludees.arOccludees.Length; i++)
			{
				OutfitCustomizationSlot slot = GetOutfitSlot(_checkOccludees.arOccludees[i]);
				OutfitCustomizationItemVariant_SO variantSO = _config.GetBodyStyleItemByCategory(_checkOccludees.arOccludees[i]);
				
				bool bShouldBeOccluded = bShouldOutfitItemBeOccluded(variantSO, _config);
				if (bShouldBeOccluded != slot.bUsingOccludedVisual)
					slot.CopyDataFromItem(variantSO, this, _config.BodyTypeData.eBodyType, s_bodySkinPropertyBlock, bShouldBeOccluded);
			}
		}
		
		/// <summary>
		/// Maps the five outfit categories to their slots; any other value throws
		/// NotImplementedException, which callers here do not catch.
		/// </summary>
		private OutfitCustomizationSlot GetOutfitSlot(BodyStyleCategory _eCategory) => _eCategory switch
		{
			BodyStyleCategory.TorsoClothing  => m_upperBodyClothing,
			BodyStyleCategory.WristAccessory => m_handAccessory,
			BodyStyleCategory.LegClothing    => m_lowerBodyClothing,
			BodyStyleCategory.FootClothing   => m_shoes,
			BodyStyleCategory.NeckAccessory  => m_neckAccessory,
			_                                => throw new NotImplementedException()
		};

		#endregion

		#region runtime instancing
		
		/// <summary>
		/// Null input is ignored; otherwise the material is destroyed.
		/// </summary>
		private void TryDestroyMaterialInstance(Material _materialInstance)
		{
			if (_materialInstance == null)
				return;
			
			Destroy(_materialInstance);
		}

		#endregion
	}
}
