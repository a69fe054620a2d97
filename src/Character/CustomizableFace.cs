/*
 * Provides the face prefab's hooks for a head slot. It swaps the Animator controller for
 * expression overrides, maps an accessory parent-bone enum to one of nine serialized transforms,
 * and pushes material property blocks onto the eye and skin renderers. The asset reference type
 * lets Addressables address a face prefab by GUID. All references are assigned in the inspector,
 * and Reset fills in only the animator.
 */
using ELLEDEX.CharacterCreation.Items;
using System;
using UnityEngine;

namespace ELLEDEX.CharacterCreation.Character
{
    /// <summary>
    /// Serializable so the reference can be stored in inspector fields; the constructor only
    /// forwards the GUID to ComponentReference.
    /// </summary>
    [Serializable]
    public class CustomizableFaceAssetReference : ComponentReference<CustomizableFace>
    {
        public CustomizableFaceAssetReference(string guid) : base(guid)
        {
        }
    }

    /// <summary>
    /// RequireComponent guarantees an Animator exists on this object, so the GetComponent call in
    /// Reset always has one to find.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class CustomizableFace : MonoBehaviour
    {
        [SerializeField] private Animator m_animator;

        [SerializeField] private SkinnedMeshRenderer m_eyeRenderer;
        [SerializeField] private SkinnedMeshRenderer m_skinRenderer;
        [SerializeField] private Transform m_tCameraHeightFollowTarget;
        [SerializeField] private Transform m_tGlasses;

        // Face Accessory Parents
        [SerializeField] private Transform m_tEarLeft;
        [SerializeField] private Transform m_tEarRight;
        [SerializeField] private Transform m_tEyebrowLeft;
        [SerializeField] private Transform m_tEyebrowRight;
        [SerializeField] private Transform m_tNoseLeft;
        [SerializeField] private Transform m_tNoseMid;
        [SerializeField] private Transform m_tNoseRight;
        [SerializeField] private Transform m_tLipLower;
        [SerializeField] private Transform m_tLipUpper;

        internal Transform tCameraHeightFollowTarget => m_tCameraHeightFollowTarget;
        internal Transform tGlassesBone => m_tGlasses;

        /// <summary>
        /// Reset runs in the editor when the component is added or reset, filling m_animator from
        /// the required Animator; at runtime the serialized value is used as stored.
        /// </summary>
        private void Reset()
        {
            m_animator = GetComponent<Animator>();
        }

        /// <summary>
        /// Replacing runtimeAnimatorController swaps the whole controller, so the passed override
        /// decides which expression clips the face plays.
        /// </summary>
        internal void SetAnimatorOverrideController(AnimatorOverrideController _overrideController)
        {
            m_animator.runtimeAnimatorController = _overrideController;
        }

        /// <summary>
        /// Returns the serialized transform for the requested bone, which is null if that field was
        /// left unassigned, so callers must check the result. An enum value without a case throws
        /// NotImplementedException instead of returning null.
        /// </summary>
        internal Transform tGetFaceAccessoryParent(FaceAccessoryCustomizationItemVariant_SO.ParentBone _eParentBone)
        {
            return _eParentBone switch
            {
                FaceAccessoryCustomizationItemVariant_SO.ParentBone.EarLeft => m_tEarLeft,
                FaceAccessoryCustomizationItemVariant_SO.ParentBone.EarRight => m_tEarRight,
                FaceAccessoryCustomizationItemVariant_SO.ParentBone.EyebrowLeft => m_tEyebrowLeft,
                FaceAccessoryCustomizationItemVariant_SO.ParentBone.EyebrowRight => m_tEyebrowRight,
                FaceAccessoryCustomizationItemVariant_SO.ParentBone.NoseLeft => m_tNoseLeft,
                FaceAccessoryCustomizationItemVariant_SO.ParentBone.NoseMid => m_tNoseMid,
                FaceAccessoryCustomizationItemVariant_SO.ParentBone.NoseRight => m_tNoseRight,
                FaceAccessoryCustomizationItemVariant_SO.ParentBone.LipLower => m_tLipLower,
                FaceAccessoryCustomizationItemVariant_SO.ParentBone.LipUpper => m_tLipUpper,
                _ => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// SetPropertyBlock overrides per-renderer material values without creating material
        /// instances, so the shared eye material is left untouched.
        /// </summary>
        internal void SetEyeColorPropertyBlock(MaterialPropertyBlock _eyePropertyBlock)
        {
            m_eyeRenderer.SetPropertyBlock(_eyePropertyBlock);
        }

        internal void SetSkinPropertyBlock(MaterialPropertyBlock _skinPropertyBlock)
        {
            m_skinRenderer.SetPropertyBlock(_skinPropertyBlock);
        }
    }
}
