/*
 * Outfit prefab component that moves its skinned meshes onto the character's skeleton.
 * InitializeData rebinds each renderer's bones to same-named bones under the character's root,
 * retargets Magica deformer bones and mesh cloth influence targets, and destroys the outfit's own
 * skeleton. Colliders are wired both ways: the character's colliders go into this outfit's mesh
 * cloths, and this outfit's colliders are registered with the character. DestroyItem reverses both
 * and releases the instance. While the object is disabled, its Magica components are disposed when
 * its scene unloads. A listener registered with UnitySceneManager does this, and two flags keep it
 * to one registration and block it after disposal.
 */
using LB_Utility.Unity.Extensions;
using MagicaCloth;
using ELLEDEX.CharacterCreation.Character;
using ELLEDEX.SceneManagement;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;

namespace ELLEDEX.CharacterCreation.Items
{
    public class OutfitCustomizationItem : MonoBehaviour
    {
        [SerializeField, FormerlySerializedAs("m_tBoneRoot")] Transform m_tRootBone;
        [SerializeField] SkinnedMeshRenderer[] m_arSkinnedMeshRenderers;
        [SerializeField] MagicaMeshCloth[] m_arMagicaMeshCloths;
        [SerializeField] MagicaVirtualDeformer[] m_arMagicaDeformers;
        [SerializeField] ColliderComponent[] m_arMagicaColliders;

        /// <summary>
        /// True while a DisposeMagicaComponents listener is registered for this object's scene. It
        /// prevents double registration and tells OnEnable and DestroyItem there is one to remove.
        /// </summary>
        private bool m_bRegisteredSceneUnloadCallback;
        /// <summary>
        /// Set once disposal has run or the item is destroyed while active; after that no unload
        /// listener is registered.
        /// </summary>
        private bool m_bDisposed;

        /// <summary>
        /// When re-enabled, the pending unload disposal is cancelled; disposal is only arranged
        /// while the object is disabled.
        /// </summary>
        void OnEnable()
        {
            if(m_bRegisteredSceneUnloadCallback)
            {
                UnitySceneManager.RemoveSceneUnloadCallbackListener(this.gameObject.scene, DisposeMagicaComponents);
                m_bRegisteredSceneUnloadCallback = false;
            }
        }

        void OnDisable()
        {
            TryAddSceneUnloadCallbackListener();
        }

        void TryAddSceneUnloadCallbackListener()
        {
            Scene scene = this.gameObject.scene;
            // Looks the scene up by name and checks isLoaded, so no listener is added unless that
            // scene reports itself loaded.
            bool bSceneLoaded = UnityEngine.SceneManagement.SceneManager.GetSceneByName(scene.name).isLoaded;

            if(!m_bRegisteredSceneUnloadCallback && !m_bDisposed && bSceneLoaded)
            {
                UnitySceneManager.AddSceneUnloadCallbackListener(this.gameObject.scene, DisposeMagicaComponents);
                m_bRegisteredSceneUnloadCallback = true;
            }
        }

        /// <summary>
        /// Sets the flag before disposing. Null entries are skipped, and deformers are disposed
        /// before mesh cloths.
        /// </summary>
        void DisposeMagicaComponents()
        {
            m_bDisposed = true;
            for (int i = 0; i < m_arMagicaDeformers.Length; i++)
            {
                MagicaVirtualDeformer magicaDeformer = m_arMagicaDeformers[i];
                if (magicaDeformer != null)
                    magicaDeformer.Dispose();
            }
            for (int i = 0; i < m_arMagicaMeshCloths.Length; i++)
            {
                MagicaMeshCloth magicaCloth = m_arMagicaMeshCloths[i];
                if (magicaCloth != null)
                    magicaCloth.Dispose();
            }
        }

        /// <summary>
        /// Bones are rebound before colliders are wired, so the cloths already point at the
        /// character's skeleton.
        /// </summary>
        internal void InitializeData(CustomizableCharacter _customizableCharacter)
        {
            CopyBoneStructure(_customizableCharacter.tRootBone);
            AddMagicaColliders(_customizableCharacter.liRuntimeMagicaColliders);
            _customizableCharacter.AddRuntimeMagicaColliders(m_arMagicaColliders, true);
            _customizableCharacter.OnMagicaCollidersAdded += AddMagicaColliders;
            _customizableCharacter.OnMagicaCollidersRemoved += RemoveMagicaColliders;
            // OnDisable fires only when an object goes from enabled to disabled, so an item
            // initialized while already inactive registers its unload listener here.
            if (!gameObject.activeInHierarchy)
            {
                TryAddSceneUnloadCallbackListener();
            }
        }

        /// <summary>
        /// Applies the same block to every renderer, skipping empty slots.
        /// </summary>
        internal void SetSkinPropertyBlock(MaterialPropertyBlock _skinPropertyBlock)
        {
            for (int i = 0; i < m_arSkinnedMeshRenderers.Length; i++)
            {
                SkinnedMeshRenderer renderer = m_arSkinnedMeshRenderers[i];
                if (renderer == null)
                    continue;

                renderer.SetPropertyBlock(_skinPropertyBlock);
            }
        }

        internal void DestroyItem(CustomizableCharacter _customizableCharacter)
        {
            _customizableCharacter.OnMagicaCollidersAdded -= AddMagicaColliders;
            _customizableCharacter.OnMagicaCollidersRemoved -= RemoveMagicaColliders;
            _customizableCharacter.RemoveRuntimeMagicaColliders(m_arMagicaColliders, true);

            // Destroying an active object fires OnDisable. Setting the flag here stops that
            // OnDisable from registering an unload listener for an object that is going away.
            if (gameObject.activeInHierarchy)
            {
                m_bDisposed = true;
            }
            else if (m_bRegisteredSceneUnloadCallback)
            {
                UnitySceneManager.RemoveSceneUnloadCallbackListener(this.gameObject.scene, DisposeMagicaComponents);
                m_bRegisteredSceneUnloadCallback = false;
            }

            // Addressables.ReleaseInstance returns false for objects it did not instantiate; those
            // are destroyed directly.
            if (!Addressables.ReleaseInstance(gameObject))
                Destroy(gameObject);
        }

        /// <summary>
        /// Any exception is logged rather than thrown, so InitializeData still goes on to wire
        /// colliders. An exception thrown before TryDestroyBoneRoot leaves the outfit's own
        /// skeleton in place.
        /// </summary>
        void CopyBoneStructure(Transform _tNewRootBone)
        {
            try
            {
                for (int i = 0; i < m_arSkinnedMeshRenderers.Length; i++)
                {
                    CopyBoneStructure(m_arSkinnedMeshRenderers[i], _tNewRootBone);
                }
                // Runs only after every renderer has been rebound, because the renderers and
                // Magica components referenced these bones until then.
                TryDestroyBoneRoot();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Destroys the whole intermediate object when the root bone sits below one. For example,
        /// with Outfit/Armature/Hips and Hips as the root bone, Armature is destroyed; a root bone
        /// directly under this object is destroyed alone.
        /// </summary>
        void TryDestroyBoneRoot()
        {
            if (m_tRootBone == null)
                return;

            if (m_tRootBone.parent != transform)
            {
                Destroy(m_tRootBone.parent.gameObject);
            }
            else
            {
                Destroy(m_tRootBone.gameObject);
            }
        }

        /// <summary>
        /// Replaces each bone in this renderer with the child of the same name under the new root.
        /// A null old bone leaves its slot null; an unmatched bone is logged and also left null.
        /// </summary>
        void CopyBoneStructure(SkinnedMeshRenderer _renderer, Transform _tNewRootBone)
        {
            Dictionary<Transform, Transform> oldBoneToNewBoneDict = new Dictionary<Transform, Transform>();
            // The new array keeps the original length and indices, so the mesh's bone weights
            // still point at the matching bones.
            Transform[] bones = new Transform[_renderer.bones.Length];
            for (int i = 0; i < _renderer.bones.Length; i++)
            {
                Transform tOldBone = _renderer.bones[i];
                if (tOldBone == null)
                    continue;

                Transform boneInNewSkeleton = _tNewRootBone.tFindChildByName(tOldBone.name);

                if (boneInNewSkeleton == null)
                {
                    Debug.LogError($"Could not find Bone {tOldBone.name} under new root {_tNewRootBone} of asset {_renderer.name}", this);
                }
                else
                {
                    bones[i] = boneInNewSkeleton;
                    // Old-to-new pairs are collected for the Magica deformers, which still
                    // reference the outfit's original bones.
                    oldBoneToNewBoneDict[tOldBone] = boneInNewSkeleton;
                }
            }
            _renderer.bones = bones;
            _renderer.rootBone = _tNewRootBone;
            //needs to happen before we destroy anything thats part of the original skeleton (aka the magicbones are connected to)
            ReplaceMagicaBones(oldBoneToNewBoneDict);
            // Called once per renderer. Calls after the first look up a target already under the
            // new root by name and find the same transform.
            ReplaceWorldInfluenceTarget(_tNewRootBone);
        }

        /// <summary>
        /// Each non-null deformer receives the map. Because this runs once per renderer, a deformer
        /// gets one ReplaceBone call per renderer, each with that renderer's pairs.
        /// </summary>
        void ReplaceMagicaBones(Dictionary<Transform, Transform> _replacementDict)
        {
            for (int i = 0; i < m_arMagicaDeformers.Length; i++)
            {
                MagicaVirtualDeformer magicaDeformer = m_arMagicaDeformers[i];
                if (magicaDeformer == null)
                    continue;

                magicaDeformer.ReplaceBone(_replacementDict);
            }
        }

        /// <summary>
        /// Moves each cloth's influence target to the same-named transform under the new root, and
        /// leaves it unchanged when there is no such transform or no target.
        /// </summary>
        void ReplaceWorldInfluenceTarget(Transform _tNewRootBone)
        {
            for (int i = 0; i < m_arMagicaMeshCloths.Length; i++)
            {
                MagicaMeshCloth magicaCloth = m_arMagicaMeshCloths[i];
                if (magicaCloth == null)
                    continue;

                Transform tInfluenceTarget = magicaCloth.Params.GetInfluenceTarget();
                if (tInfluenceTarget != null)
                {
                    Transform tNewInfluenceTarget = _tNewRootBone.tFindChildByName(tInfluenceTarget.name);
                    if (tNewInfluenceTarget != null)
                    {
                        magicaCloth.Params.SetInfluenceTarget(tNewInfluenceTarget);
                    }
                }
            }
        }

        /// <summary>
        /// Every non-null mesh cloth receives every collider in the list; null cloth slots are
        /// skipped.
        /// </summary>
        void AddMagicaColliders(IList<ColliderComponent> _liColliders)
        {
            for (int i = 0; i < m_arMagicaMeshCloths.Length; i++)
            {
                for (int j = 0; j < _liColliders.Count; j++)
                {
                    MagicaMeshCloth magicaMeshCloth = m_arMagicaMeshCloths[i];
                    if (magicaMeshCloth == null)
                        continue;

                    magicaMeshCloth.AddCollider(_liColliders[j]);
                }
            }
        }

        /// <summary>
        /// Mirrors AddMagicaColliders, removing each listed collider from every non-null mesh
        /// cloth.
        /// </summary>
        void RemoveMagicaColliders(IList<ColliderComponent> _liColliders)
        {
            for (int i = 0; i < m_arMagicaMeshCloths.Length; i++)
            {
                for (int j = 0; j < _liColliders.Count; j++)
                {
                    MagicaMeshCloth magicaMeshCloth = m_arMagicaMeshCloths[i];
                    if (magicaMeshCloth == null)
                        continue;

                    magicaMeshCloth.RemoveCollider(_liColliders[j]);
                }
            }
        }
    }
}
