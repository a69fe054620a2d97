/*
 * Manages what sits on a character's head: the face, hairstyle, glasses and face accessories. Each
 * is spawned synchronously from Addressables under the head bone or a face bone. Each Set method
 * first releases the current item, then instantiates the new one and reapplies shared state (head
 * scale, eye colors, skin and hair property blocks), so a freshly spawned face or hairstyle
 * matches earlier settings. Eye colors live in one static MaterialPropertyBlock shared by every
 * slot. Glasses and accessories parent to bones on the current face, so SetFace must have produced
 * a face before SetGlasses or SetFaceAccessory loads anything.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using ELLEDEX.CharacterCreation.Items;

namespace ELLEDEX.CharacterCreation.Character
{
    [Serializable]
    public class HeadCustomizationSlot
    {
        /// <summary>
        /// Property IDs are resolved once and reused for every SetColor call.
        /// </summary>
        private static readonly int s_iEyeColor1Property = Shader.PropertyToID("_EyeColor1");
        private static readonly int s_iEyeColor2Property = Shader.PropertyToID("_EyeColor2");

        [SerializeField] private Transform                 m_tHeadBone;
        [SerializeField] private CustomizableFace          m_face;
        [SerializeField] private HairCustomizationItem     m_hairstyle;
        [SerializeField] private GameObject                m_goGlasses;
        private                  GameObject[]              m_arGoFaceAccessoryObjects;
        /// <summary>
        /// Static, so every slot instance writes into the same block; the SetEyeColor methods
        /// create it lazily, and it stays null until one of them runs.
        /// </summary>
        private static           MaterialPropertyBlock     s_eyeColorPropertyBlock;
        private                  Vector3                   m_v3HeadScale      = Vector3.one;
        private                  Vector3                   m_v3LocalHeadScale = Vector3.one;
        private                  Vector3                   m_v3BodyScale      = Vector3.one;

        internal Transform tHeadCameraAnchorFollowTarget => m_face.tCameraHeightFollowTarget;

        /// <summary>
        /// Unlike the SetEyeColor methods, this does not create the block, so one of those must
        /// have run first. It also does not push the colors to the face; a later OnEyeColorChanged,
        /// for example through SetFace, applies them.
        /// </summary>
        internal void UpdateEyeColorPropertyBlock(CharacterCustomizationSaveData _customizationData)
        {
            s_eyeColorPropertyBlock.SetColor(s_iEyeColor1Property, _customizationData.m_eyeColor1);
            s_eyeColorPropertyBlock.SetColor(s_iEyeColor2Property, _customizationData.m_eyeColor2);
        }

        /// <summary>
        /// Stores the body scale so OnScaleChanged can cancel it out of the head items' local
        /// scale.
        /// </summary>
        internal void OnBodyScaleChanged(Vector3 _v3BodyScale)
        {
            m_v3BodyScale = _v3BodyScale;
            OnScaleChanged();
        }

        internal void SetHeadSize(Vector3 _v3Scale)
        {
            m_v3HeadScale = _v3Scale;
            OnScaleChanged();
        }

        /// <summary>
        /// Local scale is the head scale divided by the body scale on each axis, so items keep the
        /// requested head size under a scaled body. Example: head (1.2, 1.2, 1.2) on body (1, 1.5,
        /// 1) gives local (1.2, 0.8, 1.2). Body components are expected to be nonzero.
        /// </summary>
        private void OnScaleChanged()
        {
            // Recalculate local scale.
            m_v3LocalHeadScale.Set(m_v3HeadScale.x / m_v3BodyScale.x, m_v3HeadScale.y / m_v3BodyScale.y, m_v3HeadScale.z / m_v3BodyScale.z);

            // Update our items scales.
            ScaleToHeadSize(m_face);
            ScaleToHeadSize(m_hairstyle);
        }

        /// <summary>
        /// The old face is released first, so missing data, a missing reference or an invalid key
        /// leaves the slot with no face. WaitForCompletion blocks until the instance exists, so the
        /// face is ready when this returns.
        /// </summary>
        internal void SetFace(FaceCustomizationItemData _faceData, MaterialPropertyBlock _skinPropertyBlock, MaterialPropertyBlock _hairPropertyBlock)
        {
            DestroyItem(m_face);
            m_face = null;

            if (_faceData != null && _faceData.FaceRef != null && _faceData.FaceRef.RuntimeKeyIsValid())
            {
                AsyncOperationHandle<GameObject> op = Addressables.InstantiateAsync(_faceData.FaceRef, m_tHeadBone);
                GameObject goFaceObject = op.WaitForCompletion();
                SetFaceObject(goFaceObject, _skinPropertyBlock, _hairPropertyBlock);
            }

            void SetFaceObject(GameObject _goFace, MaterialPropertyBlock _skinPropertyBlock, MaterialPropertyBlock _hairPropertyBlock)
            {
                // The new instance starts with prefab defaults, so scale, the shared eye colors
                // and both property blocks are reapplied here.
                m_face = _goFace.GetComponent<CustomizableFace>();

                ScaleToHeadSize(m_face); // Update head scale.

                OnEyeColorChanged(); // Update preview material.
                SetSkinPropertyBlock(_skinPropertyBlock);
                SetHairPropertyBlock(_hairPropertyBlock);
            }
        }

        /// <summary>
        /// Does nothing when no face exists, so it must follow SetFace to take effect.
        /// </summary>
        internal void SetRestingFace(FacialExpressionCustomizationItemData _facialExpressionSet)
        {
            if (_facialExpressionSet == null || _facialExpressionSet.AnimatorOverride == null || m_face == null) return;
            m_face.SetAnimatorOverrideController(_facialExpressionSet.AnimatorOverride);
        }

        /// <summary>
        /// Existing accessories are released before the null checks, so passing null simply clears
        /// them. The array has one entry per accessory data item. Entries skipped for an invalid
        /// reference or a missing parent bone stay null, and DestroyFaceAccessories skips those.
        /// </summary>
        internal void SetFaceAccessory(FaceAccessoryCustomizationItemVariant_SO _itemVariantSO)
        {
            DestroyFaceAccessories();

            // Check we're valid.
            if (_itemVariantSO == null || _itemVariantSO.arAccessoryDatas == null) return;
            m_arGoFaceAccessoryObjects = new GameObject[_itemVariantSO.arAccessoryDatas.Length];

            for (int i = 0; i < _itemVariantSO.arAccessoryDatas.Length; ++i)
            {
                FaceAccessoryCustomizationItemVariant_SO.AccessoryBoneData accessoryBoneData = _itemVariantSO.arAccessoryDatas[i];

                // Check this accessory is valid.
                if (accessoryBoneData.PrefabRef == null || !accessoryBoneData.PrefabRef.RuntimeKeyIsValid()) continue;

                // Try and find a parent transform to attach this accessory to.
                Transform tParent = m_face.tGetFaceAccessoryParent(accessoryBoneData.eParentBone);

                // Check we've found a valid parent bone.
                if (tParent == null) continue;

                // Spawn accessory asset from this bone data.
                AsyncOperationHandle<GameObject> accessoryOperation = Addressables.InstantiateAsync(accessoryBoneData.PrefabRef, parent: tParent);

                m_arGoFaceAccessoryObjects[i] = accessoryOperation.WaitForCompletion();
            }
        }

        /// <summary>
        /// Every non-null entry came from InstantiateAsync, so each is released through
        /// Addressables, and the array is dropped afterwards.
        /// </summary>
        private void DestroyFaceAccessories()
        {
            // Check we have an array of accessory objects.
            if (m_arGoFaceAccessoryObjects == null) return;

            // Release instantiated accessory objects.
            for (int i = 0; i < m_arGoFaceAccessoryObjects.Length; ++i)
            {
                if (m_arGoFaceAccessoryObjects[i] == null) continue;
                Addressables.ReleaseInstance(m_arGoFaceAccessoryObjects[i].gameObject);
            }

            // Clear array.
            m_arGoFaceAccessoryObjects = null;
        }

        /// <summary>
        /// The old hairstyle is cleaned up through its own DestroyItem, which receives the
        /// character. With no valid hair data, only the skin block is reapplied, so the face still
        /// shows the current skin once the hair is removed.
        /// </summary>
        internal void SetHairStyle(HairstyleCustomizationItemData _hairData, MaterialPropertyBlock _hairPropertyBlock, MaterialPropertyBlock _skinPropertyBlock, CustomizableCharacter _customizableCharacter)
        {
            if (m_hairstyle != null)
            {
                m_hairstyle.DestroyItem(_customizableCharacter);
                m_hairstyle = null;
            }

            if (_hairData != null && _hairData.HairstyleRef != null && _hairData.HairstyleRef.RuntimeKeyIsValid())
            {
                AsyncOperationHandle<GameObject> op = Addressables.InstantiateAsync(_hairData.HairstyleRef, m_tHeadBone);
                GameObject hairstyleObject = op.WaitForCompletion();
                SetHairstyleObject(hairstyleObject, _hairPropertyBlock, _skinPropertyBlock, _customizableCharacter);
            }
            else
            {
                SetSkinPropertyBlock(_skinPropertyBlock);
            }

            void SetHairstyleObject(GameObject _hairstyleObject, MaterialPropertyBlock _hairPropertyBlock, MaterialPropertyBlock _skinPropertyBlock, CustomizableCharacter _customizableCharacter)
            {
                // The new hair is initialized for the character before it is scaled and before the
                // hair and skin blocks are applied.
                m_hairstyle = _hairstyleObject.GetComponent<HairCustomizationItem>();
                m_hairstyle.InitializeData(_customizableCharacter);

                ScaleToHeadSize(m_hairstyle); // Update head scale.

                SetHairPropertyBlock(_hairPropertyBlock);
                SetSkinPropertyBlock(_skinPropertyBlock);
            }
        }

        /// <summary>
        /// Lazily creates the shared block. SetEyeColor1, SetEyeColor2 and SetEyeColors differ only
        /// in which color properties they write before refreshing the face.
        /// </summary>
        internal void SetEyeColor1(Color _eyeColor1)
        {
            if (s_eyeColorPropertyBlock == null)
            {
                s_eyeColorPropertyBlock = new MaterialPropertyBlock();
            }
            s_eyeColorPropertyBlock.SetColor(s_iEyeColor1Property, _eyeColor1);
            OnEyeColorChanged(); // Update preview material.
        }

        internal void SetEyeColor2(Color _eyeColor2)
        {
            if (s_eyeColorPropertyBlock == null)
            {
                s_eyeColorPropertyBlock = new MaterialPropertyBlock();
            }
            s_eyeColorPropertyBlock.SetColor(s_iEyeColor2Property, _eyeColor2);
            OnEyeColorChanged(); // Update preview material.
        }

        internal void SetEyeColors(Color _eyeColor1, Color _eyeColor2)
        {
            if (s_eyeColorPropertyBlock == null)
            {
                s_eyeColorPropertyBlock = new MaterialPropertyBlock();
            }
            s_eyeColorPropertyBlock.SetColor(s_iEyeColor1Property, _eyeColor1);
            s_eyeColorPropertyBlock.SetColor(s_iEyeColor2Property, _eyeColor2);
            OnEyeColorChanged(); // Update preview material.
        }

        /// <summary>
        /// Does nothing until both a face and the shared block exist; SetFace calls it again once a
        /// face arrives.
        /// </summary>
        private void OnEyeColorChanged()
        {
            if (m_face != null && s_eyeColorPropertyBlock != null)
            {
                m_face.SetEyeColorPropertyBlock(s_eyeColorPropertyBlock);
            }
        }

        /// <summary>
        /// Null or invalid data just removes the glasses. A valid reference attaches the new
        /// glasses to the current face's glasses bone, so a face must exist at that point.
        /// </summary>
        internal void SetGlasses(GlassesCustomizationItemVariant_SO _glasses)
        {
            DestroyItem(m_goGlasses);
            m_goGlasses = null;

            if (_glasses != null && _glasses.GlassesRef != null && _glasses.GlassesRef.RuntimeKeyIsValid())
            {
                AsyncOperationHandle<GameObject> op = Addressables.InstantiateAsync(_glasses.GlassesRef, m_face.tGlassesBone);
                GameObject goGlassesObject = op.WaitForCompletion();
                SetGlassesObject(goGlassesObject);
            }

            void SetGlassesObject(GameObject _gameObject)
            {
                m_goGlasses = _gameObject;
            }
        }

        /// <summary>
        /// Forwards to the GameObject overload; both ignore null, so callers can pass an empty face
        /// or hairstyle slot.
        /// </summary>
        private void ScaleToHeadSize(Component _component)
        {
            if (_component == null) return;
            ScaleToHeadSize(_component.gameObject);
        }

        private void ScaleToHeadSize(GameObject _go)
        {
            if (_go == null) return;
            _go.transform.localScale = m_v3LocalHeadScale;
        }

        internal void SetSkinPropertyBlock(MaterialPropertyBlock _skinPropertyBlock)
        {
            if (m_face != null)
            {
                m_face.SetSkinPropertyBlock(_skinPropertyBlock);
            }
        }

        internal void SetHairPropertyBlock(MaterialPropertyBlock _hairPropertyBlock)
        {
            if (m_hairstyle != null)
            {
                m_hairstyle.SetHairPropertyBlock(_hairPropertyBlock);
            }
        }

        private void DestroyItem(Component _component)
        {
            DestroyItem(_component?.gameObject);
        }

        /// <summary>
        /// ReleaseInstance returns false for objects that Addressables did not instantiate, such as
        /// references assigned in the inspector; those are destroyed with Object.Destroy instead.
        /// </summary>
        private void DestroyItem(GameObject _gameObject)
        {
            if (_gameObject == null) return;
            bool success = Addressables.ReleaseInstance(_gameObject);

            if (!success)
            {
                UnityEngine.Object.Destroy(_gameObject);
            }
        }

        /// <summary>
        /// Returns true only for a Succeeded status; otherwise it logs the operation's exception,
        /// releases the operation and returns false.
        /// </summary>
        private bool bValidateOperationResult(AsyncOperationHandle<GameObject> _operation)
        {
            if (_operation.Status == AsyncOperationStatus.Succeeded)
            {
                return true;
            }
            else
            {
                Debug.LogException(_operation.OperationException);

                Addressables.ReleaseInstance(_operation);
                return false;
            }
        }
    }
}
