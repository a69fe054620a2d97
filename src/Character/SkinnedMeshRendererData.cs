/*
 * Wraps one skinned mesh renderer and its optional cloth, and can turn it into a runtime copy of
 * another wrapper. The copying constructor clones the source renderer under a parent, then
 * CopyData rebinds bones by name under a bone root, replaces materials with new instances that
 * carry the source's textures, and mirrors cloth settings and capsule colliders. Passing null to
 * CopyData blanks and hides the renderer instead. Material copies and cloth colliders made here
 * are kept in fields so a later CopyData or Dispose can destroy them, while the caller's skin
 * material is only assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ELLEDEX.CharacterCreation.Character
{
    [Serializable]
    public class SkinnedMeshRendererData : IDisposable
    {
        /// <summary>
        /// Shader property names that receive the copied textures, and the keyword switched on or
        /// off in each material copy depending on whether a secondary texture is set.
        /// </summary>
        private const string c_strPrimaryTextureName    = "_ColorMap";
        private const string c_strSecondaryTextureName  = "_Image";
        private const string c_strImageTextureKeyword   = "_HASIMAGETEXTURE_ON";

        [SerializeField]
        private SkinnedMeshRenderer m_meshRenderer;
        public SkinnedMeshRenderer MeshRenderer
            => m_meshRenderer;

        [SerializeField]
        private Texture m_primaryTexture;
        public Texture PrimaryTexture
            => m_primaryTexture;

        [SerializeField]
        private Texture m_secondaryTexture;
        public Texture SecondaryTexture
            => m_secondaryTexture;

        [SerializeField]
        private Cloth m_cloth;
        public Cloth Cloth
            => m_cloth;

        /// <summary>
        /// Colliders created by CopyClothData, each paired with the source collider's name so a
        /// later copy can reuse or destroy it by that name.
        /// </summary>
        private List<(string, CapsuleCollider)> m_liClothColliders;

        /// <summary>
        /// Set only by the copying constructor.
        /// </summary>
        public bool bInstantiatedAtRuntime { get; private set; }

        /// <summary>
        /// Materials CopyMaterials last assigned; non-skin entries were created here and are
        /// destroyed by DestroyMaterialInstances.
        /// </summary>
        private Material[] m_arMaterialInstances;

        /// <summary>
        /// Wraps an existing renderer without copying; the cloth comes from the same GameObject, or
        /// stays null if there is none.
        /// </summary>
        public SkinnedMeshRendererData(SkinnedMeshRenderer _meshRenderer)
        {
            m_meshRenderer  = _meshRenderer;
            m_cloth         = _meshRenderer.GetComponent<Cloth>();
        }

        /// <summary>
        /// Clones the source renderer's GameObject under _tParent, then CopyData points its bones
        /// and colliders at _tBoneRoot rather than at the source's skeleton.
        /// </summary>
        public SkinnedMeshRendererData(
            SkinnedMeshRendererData _copyFrom,
            Transform _tParent,
            Transform _tBoneRoot,
            Material _skinMaterialInstance)
        {
            bInstantiatedAtRuntime = true;
            
            if(m_meshRenderer == null)
            {
                m_meshRenderer  = UnityEngine.Object.Instantiate(_copyFrom.m_meshRenderer, _tParent);
                m_cloth         = m_meshRenderer.GetComponent<Cloth>();
            }

            CopyData(_copyFrom, _tBoneRoot, _skinMaterialInstance);
        }

        /// <summary>
        /// Destroys the material copies, then the cloth and its colliders, then the renderer's
        /// whole GameObject, so the wrapper cannot be reused afterwards.
        /// </summary>
        public void Dispose()
        {
            DestroyMaterialInstances();
            TryDestroyClothComponent();
            UnityEngine.Object.Destroy(m_meshRenderer.gameObject);
        }

        public void CopyData(
            SkinnedMeshRendererData _copyFrom,
            Transform _tBoneRoot,
            Material _skinMaterialInstance)
        {
            if(_copyFrom != null)
            {
                // When the source has no cloth, the cloth is removed before anything else; when it
                // has one, cloth setup runs last, after the new mesh and materials are assigned.
                bool bCopyingCloth = _copyFrom.Cloth != null;

                if(!bCopyingCloth)
                {
                    TryDestroyClothComponent();
                }

                CopyMeshRendererData(_copyFrom.MeshRenderer, _tBoneRoot);
                // The old copies must be destroyed before CopyMaterials overwrites the array that
                // tracks them, or they could no longer be reached.
                DestroyMaterialInstances();
                CopyMaterials(_copyFrom, _skinMaterialInstance);
                m_meshRenderer.enabled = true;

                if(bCopyingCloth)
                {
                    CopyClothData(_copyFrom.Cloth, _tBoneRoot);
                }
            }
            else
            {
                // A null source clears mesh, bones, cloth and materials and disables the renderer
                // without destroying it, so a later CopyData can fill the same wrapper again.
                m_meshRenderer.sharedMesh   = null;
                m_meshRenderer.bones        = null;
                TryDestroyClothComponent();
                DestroyMaterialInstances();
                m_meshRenderer.materials    = new Material[0];
                m_meshRenderer.enabled      = false;
            }
        }

        private void CopyMeshRendererData(SkinnedMeshRenderer _copyFrom, Transform _tBoneRoot)
        {
            if(_copyFrom == null)
            {
                return;
            }

            m_meshRenderer.sharedMesh               = _copyFrom.sharedMesh;
            m_meshRenderer.updateWhenOffscreen      = _copyFrom.updateWhenOffscreen;
            // Transform values are copied as local values, so the copy sits the same way relative
            // to its own parent.
            m_meshRenderer.transform.localPosition  = _copyFrom.transform.localPosition;
            m_meshRenderer.transform.localRotation  = _copyFrom.transform.localRotation;
            m_meshRenderer.transform.localScale     = _copyFrom.transform.localScale;

            // Bones are looked up by name under _tBoneRoot in the source's index order, so the
            // mesh's bone weights still line up; a name with no match leaves a null slot.
            var arBones = new Transform[_copyFrom.bones.Length];

            for(int i = 0; i < arBones.Length; i++)
            {
                arBones[i] = tFindChildByName(_copyFrom.bones[i].name, _tBoneRoot);
            }

            m_meshRenderer.localBounds  = _copyFrom.localBounds;
            m_meshRenderer.bones        = arBones;
        }

        /// <summary>
        /// Depth-first search that tests _tParent itself before its children and returns the first
        /// match in child order, or null; if two transforms share a name, the one reached first
        /// wins.
        /// </summary>
        private Transform tFindChildByName(string _strName, Transform _tParent)
        {
            if(_tParent == null)
            {
                return null;
            }

            if(_tParent.name.Equals(_strName))
            {
                return _tParent;
            }
            
            Transform tFind;

            foreach(Transform tChild in _tParent)
            {
                tFind = tFindChildByName(_strName, tChild);

                if(tFind != null)
                {
                    return tFind;
                }
            }

            return null;
        }

        private void DestroyMaterialInstances()
        {
            if(m_arMaterialInstances == null)
            {
                return;
            }
            
            for(int i = 0; i < m_arMaterialInstances.Length; i++)
            {
                // Skin slots hold the instance passed in by the caller, not a copy made here, so
                // they are skipped.
                if(!bIsSkinMaterial(m_arMaterialInstances[i]))
                {
                    TryDestroyMaterialInstance(m_arMaterialInstances[i]);
                }   
            }
            
            m_arMaterialInstances = null;
        }

        private void TryDestroyMaterialInstance(Material _materialInstance)
        {
            if(_materialInstance == null)
            {
                return;
            }

            UnityEngine.Object.Destroy(_materialInstance);
        }

        private void CopyMaterials(SkinnedMeshRendererData _copyFrom, Material _skinMaterialInstance)
        {
            // One slot per source shared material. For example, the sources [Shirt, BodySkin,
            // null] give [copy of Shirt, _skinMaterialInstance, null].
            m_arMaterialInstances = new Material[_copyFrom.MeshRenderer.sharedMaterials.Length];

            for(int i = 0; i < _copyFrom.MeshRenderer.sharedMaterials.Length; i++)
            {
                var copyMaterial = _copyFrom.MeshRenderer.sharedMaterials[i];

                if(bIsSkinMaterial(copyMaterial))
                {
                    m_arMaterialInstances[i] = _skinMaterialInstance;
                }
                else if(copyMaterial != null)
                {
                    // Each non-skin material is copied, so the textures set below change only this
                    // renderer and not the shared asset.
                    var materialInstance = new Material(copyMaterial);

                    materialInstance.SetTexture(c_strPrimaryTextureName     , _copyFrom.PrimaryTexture);
                    materialInstance.SetTexture(c_strSecondaryTextureName   , _copyFrom.SecondaryTexture);

                    // The keyword is set or cleared on every copy, because a copy starts with
                    // whatever keyword state the source material had.
                    if(_copyFrom.SecondaryTexture != null)
                    {
                        materialInstance.EnableKeyword(c_strImageTextureKeyword);
                    }
                    else
                    {
                        materialInstance.DisableKeyword(c_strImageTextureKeyword);
                    }
                    
                    m_arMaterialInstances[i] = materialInstance;
                }
            }

            m_meshRenderer.materials = m_arMaterialInstances;
        }

        private bool bIsSkinMaterial(Material _material)
        {
            // Skin is recognised only by the substring "Skin" in the material name, and the check
            // is case-sensitive. An empty slot is no skin.
            return _material != null && _material.name.Contains("Skin");
        }

        private void CopyClothData(Cloth _copyFrom, Transform _tBoneRoot)
        {
            // Reuses the cloth already on the renderer, or adds one when an earlier copy removed
            // it.
            if(m_cloth == null)
            {
                m_cloth = m_meshRenderer.gameObject.AddComponent<Cloth>();
            }

            m_cloth.stretchingStiffness             = _copyFrom.stretchingStiffness;
            m_cloth.bendingStiffness                = _copyFrom.bendingStiffness;
            m_cloth.useTethers                      = _copyFrom.useTethers;
            m_cloth.useGravity                      = _copyFrom.useGravity;
            m_cloth.damping                         = _copyFrom.damping;
            m_cloth.externalAcceleration            = _copyFrom.externalAcceleration;
            m_cloth.randomAcceleration              = _copyFrom.randomAcceleration;
            m_cloth.worldVelocityScale              = _copyFrom.worldVelocityScale;
            m_cloth.worldAccelerationScale          = _copyFrom.worldAccelerationScale;
            m_cloth.friction                        = _copyFrom.friction;
            m_cloth.collisionMassScale              = _copyFrom.collisionMassScale;
            m_cloth.enableContinuousCollision       = _copyFrom.enableContinuousCollision;
            m_cloth.useVirtualParticles             = _copyFrom.useVirtualParticles;
            m_cloth.clothSolverFrequency            = _copyFrom.clothSolverFrequency;
            m_cloth.sleepThreshold                  = _copyFrom.sleepThreshold;
            m_cloth.coefficients                    = _copyFrom.coefficients;

            // Self-collision indices and virtual particle weights are moved through temporary
            // lists filled by the get calls.
            var liIndices = new List<uint>();
            _copyFrom.GetSelfAndInterCollisionIndices(liIndices);
            m_cloth.SetSelfAndInterCollisionIndices(liIndices);

            var liVertexWeights = new List<Vector3>();
            _copyFrom.GetVirtualParticleWeights(liVertexWeights);
            m_cloth.SetVirtualParticleWeights(liVertexWeights);

            if(m_liClothColliders == null)
            {
                m_liClothColliders = new List<(string, CapsuleCollider)>();
            }

            // Walks backwards so RemoveAt does not shift entries still waiting to be checked; a
            // tracked collider whose name no longer appears among the source's colliders is
            // destroyed and dropped.
            for(int i = m_liClothColliders.Count - 1; i >= 0; i--)
            {
                if(!_copyFrom.capsuleColliders.Any(c => c != null && c.name.Equals(m_liClothColliders[i].Item1)))
                {
                    if(m_liClothColliders[i].Item2 != null)
                    {
                        UnityEngine.Object.Destroy(m_liClothColliders[i].Item2);
                    }

                    m_liClothColliders.RemoveAt(i);
                }
            }

            // Keeps the source's length and order; a slot stays null when the source collider is
            // null or no bone matches its parent's name.
            var arColliders = new CapsuleCollider[_copyFrom.capsuleColliders.Length];

            for(int i = 0; i < _copyFrom.capsuleColliders.Length; i++)
            {
                var copyCollider = _copyFrom.capsuleColliders[i];

                if(copyCollider == null)
                {
                    continue;
                }

                // Reuses a collider made by an earlier copy with the same name; with no match,
                // FirstOrDefault yields a default tuple whose collider is null.
                var collider = m_liClothColliders.FirstOrDefault(e => e.Item1.Equals(copyCollider.name)).Item2;

                if(collider == null)
                {
                    // A new collider is cloned under the bone named like the source collider's
                    // parent, so it follows the rebound skeleton.
                    var tParent = tFindChildByName(copyCollider.transform.parent.name, _tBoneRoot);

                    if(tParent != null)
                    {
                        collider = UnityEngine.Object.Instantiate(copyCollider, tParent);
                        m_liClothColliders.Add((copyCollider.name, collider));
                    }
                }

                if(collider != null)
                {
                    // Shape values are applied to reused colliders as well, because the source may
                    // have changed since they were cloned.
                    collider.center     = copyCollider.center;
                    collider.radius     = copyCollider.radius;
                    collider.height     = copyCollider.height;
                    collider.direction  = copyCollider.direction;
                }

                arColliders[i] = collider;
            }

            m_cloth.capsuleColliders    = arColliders;
            m_cloth.enabled             = true;
        }

        private void TryDestroyClothComponent()
        {
            if(m_cloth != null)
            {
                if(m_liClothColliders != null)
                {
                    // Every tracked collider is destroyed, whatever its name, and the list is set
                    // to null so the next CopyClothData starts a new one.
                    for(int i = m_liClothColliders.Count -1; i >= 0; i--)
                    {
                        UnityEngine.Object.Destroy(m_liClothColliders[i].Item2);
                        m_liClothColliders.RemoveAt(i);
                    }

                    m_liClothColliders = null;
                }

                UnityEngine.Object.Destroy(m_cloth);
                m_cloth = null;
            }
        }
    }

}
