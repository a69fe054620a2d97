// Stand-in of the Unity engine for this project: Transform (parent chain, local and world
// position, rotation and scale). Not Unity's code.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        private Transform m_tParent;
        private readonly List<Transform> m_liChildren = new List<Transform>();
        private Vector3 m_v3LocalPosition;
        private Quaternion m_qLocalRotation = Quaternion.identity;
        private Vector3 m_v3LocalScale = Vector3.one;

        public Transform parent { get => m_tParent; set => SetParent(value, true); }
        public Transform root => m_tParent == null ? this : m_tParent.root;
        public int childCount => m_liChildren.Count;
        public Transform GetChild(int index) => m_liChildren[index];

        public Vector3 localPosition { get => m_v3LocalPosition; set => m_v3LocalPosition = value; }
        public Quaternion localRotation { get => m_qLocalRotation; set => m_qLocalRotation = value; }
        public Vector3 localScale { get => m_v3LocalScale; set => m_v3LocalScale = value; }

        public Vector3 position
        {
            get => m_tParent == null ? m_v3LocalPosition : m_tParent.TransformPoint(m_v3LocalPosition);
            set => m_v3LocalPosition = m_tParent == null ? value : m_tParent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_tParent == null ? m_qLocalRotation : m_tParent.rotation * m_qLocalRotation;
            set => m_qLocalRotation = m_tParent == null ? value : Quaternion.Inverse(m_tParent.rotation) * value;
        }

        public Vector3 lossyScale => m_tParent == null ? m_v3LocalScale : Vector3.Scale(m_tParent.lossyScale, m_v3LocalScale);

        /// <summary>
        /// Scale is applied per axis before rotation, so under a rotated parent with non-uniform
        /// scale the result can differ from Unity, which transforms through the full local-to-world
        /// matrix including skew.
        /// </summary>
        public Vector3 TransformPoint(Vector3 position) => this.position + rotation * Vector3.Scale(lossyScale, position);

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 v3Local = Quaternion.Inverse(rotation) * (position - this.position);
            Vector3 v3Scale = lossyScale;
            return new Vector3(v3Local.x / v3Scale.x, v3Local.y / v3Scale.y, v3Local.z / v3Scale.z);
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        /// <summary>
        /// Moving an object under an active parent of a loaded scene runs its Awake and OnEnable;
        /// under an inactive one, its OnDisable.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            GameObject go = gameObject;
            bool bWasActive = go.bIsLive && go.activeInHierarchy;
            Vector3 v3Position = position;
            Quaternion qRotation = rotation;
            Vector3 v3Scale = lossyScale;
            SceneData sceneData = root.gameObject.m_sceneData;

            if (bWasActive && parent != null && !(parent.gameObject.bIsLive && parent.gameObject.activeInHierarchy))
                Lifecycle.HierarchyDeactivated(go);

            Detach();
            m_tParent = parent;
            if (parent != null)
                parent.m_liChildren.Add(this);
            else
                go.m_sceneData = sceneData;
            if (parent == null) sceneData?.m_liRoots.Add(go);

            if (worldPositionStays)
            {
                this.position = v3Position;
                this.rotation = qRotation;
                Vector3 v3ParentScale = parent == null ? Vector3.one : parent.lossyScale;
                m_v3LocalScale = new Vector3(v3Scale.x / v3ParentScale.x, v3Scale.y / v3ParentScale.y, v3Scale.z / v3ParentScale.z);
            }

            if (!bWasActive && go.bIsLive && go.activeInHierarchy) Lifecycle.HierarchyActivated(go);
        }

        /// <summary>Takes the object out of its parent's children or its scene's roots.</summary>
        internal void Detach()
        {
            if (m_tParent != null)
                m_tParent.m_liChildren.Remove(this);
            else
                gameObject.m_sceneData?.m_liRoots.Remove(gameObject);
            m_tParent = null;
            gameObject.m_sceneData = null;
        }

        public IEnumerator GetEnumerator() => new List<Transform>(m_liChildren).GetEnumerator();
    }
}
