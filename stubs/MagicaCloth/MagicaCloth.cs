// Stand-in of the Magica Cloth plug-in for this project: the cloth components keep the colliders, bones and influence target they are given; no simulation.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MagicaCloth
{
    /// <summary>
    /// A collider that cloths can collide with.
    /// </summary>
    public class ColliderComponent : MonoBehaviour
    {
    }

    /// <summary>
    /// Settings of a mesh cloth.
    /// </summary>
    [Serializable]
    public class ClothParams
    {
        [SerializeField] private Transform m_tInfluenceTarget;

        /// <summary>
        /// The transform whose movement influences the cloth.
        /// </summary>
        public Transform GetInfluenceTarget()
        {
            return m_tInfluenceTarget;
        }

        /// <summary>
        /// Sets the transform whose movement influences the cloth.
        /// </summary>
        public void SetInfluenceTarget(Transform _tTarget)
        {
            m_tInfluenceTarget = _tTarget;
        }
    }

    /// <summary>
    /// A cloth simulated on a mesh; keeps its colliders and parameters.
    /// </summary>
    public class MagicaMeshCloth : MonoBehaviour
    {
        [SerializeField] private List<ColliderComponent> m_liColliders = new List<ColliderComponent>();
        [SerializeField] private ClothParams m_params = new ClothParams();

        /// <summary>
        /// The cloth's parameters.
        /// </summary>
        public ClothParams Params => m_params;

        /// <summary>
        /// Adds a collider the cloth collides with, once.
        /// </summary>
        public void AddCollider(ColliderComponent _collider)
        {
            if (!m_liColliders.Contains(_collider))
                m_liColliders.Add(_collider);
        }

        /// <summary>
        /// Removes a collider.
        /// </summary>
        public void RemoveCollider(ColliderComponent _collider)
        {
            m_liColliders.Remove(_collider);
        }

        /// <summary>
        /// Releases the colliders and the influence target.
        /// </summary>
        public void Dispose()
        {
            m_liColliders.Clear();
            m_params.SetInfluenceTarget(null);
        }
    }

    /// <summary>
    /// A cloth simulated on bones; keeps its colliders.
    /// </summary>
    public class MagicaBoneCloth : MonoBehaviour
    {
        [SerializeField] private List<ColliderComponent> m_liColliders = new List<ColliderComponent>();

        /// <summary>
        /// Adds a collider the cloth collides with, once.
        /// </summary>
        public void AddCollider(ColliderComponent _collider)
        {
            if (!m_liColliders.Contains(_collider))
                m_liColliders.Add(_collider);
        }

        /// <summary>
        /// Removes a collider.
        /// </summary>
        public void RemoveCollider(ColliderComponent _collider)
        {
            m_liColliders.Remove(_collider);
        }
    }

    /// <summary>
    /// A deformer driven by a list of bones.
    /// </summary>
    public class MagicaVirtualDeformer : MonoBehaviour
    {
        [SerializeField] private List<Transform> m_liBones = new List<Transform>();

        /// <summary>
        /// Replaces every bone that is a key of the dictionary by its value.
        /// </summary>
        public void ReplaceBone(Dictionary<Transform, Transform> _replacementDict)
        {
            for (int i = 0; i < m_liBones.Count; i++)
            {
                Transform tBone = m_liBones[i];
                if (tBone is not null && _replacementDict.TryGetValue(tBone, out Transform tNewBone))
                    m_liBones[i] = tNewBone;
            }
        }

        /// <summary>
        /// Releases the bones.
        /// </summary>
        public void Dispose()
        {
            m_liBones.Clear();
        }
    }
}
