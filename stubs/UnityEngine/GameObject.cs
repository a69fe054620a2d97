// Stand-in of the Unity engine for this project: game objects, components, behaviours with their
// lifecycle messages, scriptable objects. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private readonly List<Component> m_liComponents = new List<Component>();
        private bool m_bActiveSelf = true;
        /// <summary>Scene of a root object; children use their root's. Null for assets (prefabs).</summary>
        internal SceneData m_sceneData;

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf => m_bActiveSelf;
        public bool activeInHierarchy => m_bActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public GameObject gameObject => this;
        public Scene scene => new Scene(transform.root.gameObject.m_sceneData);
        internal List<Component> liComponents => m_liComponents;
        /// <summary>Objects of a loaded scene get lifecycle messages; assets never do.</summary>
        internal bool bIsLive => transform.root.gameObject.m_sceneData is SceneData data && data.m_bLoaded && !m_bDestroyed;

        public GameObject() : this("New Game Object") { }

        /// <summary>
        /// A new object joins the active scene; with no scene loaded it is an asset.
        /// </summary>
        public GameObject(string name) : this(name, true) { }

        /// <summary>Instantiate builds its copies outside any scene, then places them.</summary>
        internal GameObject(string _strName, bool _bJoinActiveScene)
        {
            this.name = _strName;
            transform = new Transform();
            transform.Attach(this);
            m_liComponents.Add(transform);
            if (_bJoinActiveScene) PlaceInScene(SceneManager.s_activeScene);
        }

        internal void PlaceInScene(SceneData _sceneData)
        {
            bool bWasLive = bIsLive && activeInHierarchy;
            m_sceneData = _sceneData;
            _sceneData?.m_liRoots.Add(this);
            if (!bWasLive && bIsLive && activeInHierarchy) Lifecycle.HierarchyActivated(this);
        }

        internal void SetActiveWithoutNotify(bool _bActive) => m_bActiveSelf = _bActive;

        public void SetActive(bool value)
        {
            if (m_bActiveSelf == value) return;
            bool bWasActive = activeInHierarchy;
            if (!value && bWasActive && bIsLive) Lifecycle.HierarchyDeactivated(this);
            m_bActiveSelf = value;
            if (value && activeInHierarchy && bIsLive) Lifecycle.HierarchyActivated(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component component = AddComponentWithoutNotify(componentType);
            if (bIsLive && activeInHierarchy && component is MonoBehaviour behaviour) Lifecycle.Activate(behaviour);
            return component;
        }

        internal Component AddComponentWithoutNotify(Type _type)
        {
            Component component = (Component)ObjectCloner.CreateRaw(_type);
            component.Attach(this);
            ObjectCloner.InitializeSerializedDefaults(component);
            m_liComponents.Add(component);
            return component;
        }

        internal void RemoveComponent(Component _component) => m_liComponents.Remove(_component);

        public T GetComponent<T>()
        {
            foreach (Component component in m_liComponents)
                if (component is T result) return result;
            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => m_liComponents.FindAll(x => x is T).ConvertAll(x => (T)(object)x).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] arFound = GetComponentsInChildren<T>(includeInactive);
            return arFound.Length > 0 ? arFound[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> liFound = new List<T>();
            CollectInChildren(transform, includeInactive, liFound);
            return liFound.ToArray();
        }

        private static void CollectInChildren<T>(Transform _t, bool _bIncludeInactive, List<T> _liFound)
        {
            if (!_bIncludeInactive && !_t.gameObject.activeInHierarchy) return;
            foreach (Component component in _t.gameObject.m_liComponents)
                if (component is T result) _liFound.Add(result);
            foreach (Transform tChild in _t) CollectInChildren(tChild, _bIncludeInactive, _liFound);
        }

        internal override void DestroyNow()
        {
            if (m_bDestroyed) return;
            if (bIsLive && activeInHierarchy) Lifecycle.HierarchyDeactivated(this);
            Lifecycle.HierarchyDestroyed(this);
            transform.Detach();
            MarkDestroyed(this);
        }

        private static void MarkDestroyed(GameObject _go)
        {
            _go.m_bDestroyed = true;
            foreach (Component component in _go.m_liComponents) component.m_bDestroyed = true;
            foreach (Transform tChild in _go.transform) MarkDestroyed(tChild.gameObject);
        }
    }

    public class Component : Object
    {
        private GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }

        internal void Attach(GameObject _go) => m_gameObject = _go;

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => m_gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);

        internal override void DestroyNow()
        {
            if (m_bDestroyed) return;
            if (this is MonoBehaviour behaviour && m_gameObject.bIsLive)
            {
                Lifecycle.Deactivate(behaviour);
                if (behaviour.m_bAwoken) Lifecycle.Send(behaviour, "OnDestroy");
            }
            // Any component is removed from its object here, a Transform included; Unity refuses
            // to destroy a Transform, logs an error and leaves the component in place.
            m_gameObject.RemoveComponent(this);
            m_bDestroyed = true;
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour behaviour && gameObject.bIsLive && gameObject.activeInHierarchy)
                {
                    if (value) Lifecycle.Activate(behaviour);
                    else Lifecycle.Deactivate(behaviour);
                }
            }
        }

        public bool isActiveAndEnabled => m_Enabled && gameObject.activeInHierarchy && !m_bDestroyed;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_bAwoken;
        internal bool m_bOnEnableCalled;
        internal bool m_bStarted;

        /// <summary>
        /// The routine starts whatever state the object is in; Unity logs an error and starts
        /// nothing when the game object is inactive.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            coroutine.Step();
            if (!coroutine.m_bFinished) EngineLoop.s_liCoroutines.Add(coroutine);
            return coroutine;
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_routine;
        internal bool m_bFinished;
        internal int m_iResumeFrame;

        internal Coroutine(MonoBehaviour _owner, IEnumerator _routine)
        {
            m_owner = _owner;
            m_routine = _routine;
        }

        /// <summary>Runs to the next yield; any yielded value resumes on the next frame.</summary>
        internal void Step()
        {
            try
            {
                m_bFinished = !m_routine.MoveNext();
            }
            catch (Exception exception)
            {
                m_bFinished = true;
                Debug.LogException(exception, m_owner);
            }
            // Here a WaitForSeconds or a nested coroutine also waits just one frame, unlike Unity,
            // which waits the given time or until the nested coroutine ends.
            m_iResumeFrame = Time.frameCount + 1;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>
        /// Nothing is sent to the new instance here, unlike Unity, which calls Awake and OnEnable
        /// when a ScriptableObject is created.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject instance = (ScriptableObject)ObjectCloner.CreateRaw(type);
            ObjectCloner.InitializeSerializedDefaults(instance);
            return instance;
        }
    }

    /// <summary>
    /// Sends the lifecycle messages, found by name on the script's class or its bases.
    /// </summary>
    internal static class Lifecycle
    {
        private static readonly Dictionary<(Type, string), MethodInfo> s_dictMessages = new Dictionary<(Type, string), MethodInfo>();

        internal static void Send(MonoBehaviour _behaviour, string _strMessage)
        {
            MethodInfo method = FindMessage(_behaviour.GetType(), _strMessage);
            if (method == null) return;
            try
            {
                method.Invoke(_behaviour, null);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException, _behaviour);
            }
        }

        private static MethodInfo FindMessage(Type _type, string _strMessage)
        {
            if (s_dictMessages.TryGetValue((_type, _strMessage), out MethodInfo method)) return method;
            for (Type t = _type; t != null && t != typeof(MonoBehaviour) && method == null; t = t.BaseType)
                method = t.GetMethod(_strMessage, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return s_dictMessages[(_type, _strMessage)] = method;
        }

        internal static void Activate(MonoBehaviour _behaviour)
        {
            if (!_behaviour.m_bAwoken)
            {
                _behaviour.m_bAwoken = true;
                Send(_behaviour, "Awake");
            }
            if (_behaviour.enabled && !_behaviour.m_bOnEnableCalled && _behaviour.gameObject.activeInHierarchy && !_behaviour.m_bDestroyed)
            {
                _behaviour.m_bOnEnableCalled = true;
                Send(_behaviour, "OnEnable");
            }
        }

        internal static void Deactivate(MonoBehaviour _behaviour)
        {
            if (!_behaviour.m_bOnEnableCalled) return;
            _behaviour.m_bOnEnableCalled = false;
            Send(_behaviour, "OnDisable");
        }

        /// <summary>Awake and OnEnable, object by object from the top, for what is now active.</summary>
        internal static void HierarchyActivated(GameObject _go)
        {
            if (!_go.activeInHierarchy) return;
            foreach (Component component in _go.liComponents.ToArray())
                if (component is MonoBehaviour behaviour && !behaviour.m_bDestroyed) Activate(behaviour);
            foreach (Transform tChild in _go.transform) HierarchyActivated(tChild.gameObject);
        }

        internal static void HierarchyDeactivated(GameObject _go)
        {
            if (!_go.activeSelf) return;
            foreach (Component component in _go.liComponents.ToArray())
                if (component is MonoBehaviour behaviour) Deactivate(behaviour);
            foreach (Transform tChild in _go.transform) HierarchyDeactivated(tChild.gameObject);
        }

        internal static void HierarchyDestroyed(GameObject _go)
        {
            if (_go.bIsLive)
            {
                foreach (Component component in _go.liComponents.ToArray())
                    if (component is MonoBehaviour behaviour && behaviour.m_bAwoken) Send(behaviour, "OnDestroy");
            }
            foreach (Transform tChild in _go.transform) HierarchyDestroyed(tChild.gameObject);
        }
    }
}
