// Stand-in of the Unity engine for this project: logging, time, application paths, attributes,
// audio, scenes, and the frame loop that the host program calls. Not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Debug writes to standard error and raises Application.logMessageReceived; the host drives
    /// frames through EngineLoop.RunFrame, which sets Time, starts and updates behaviours, steps
    /// coroutines and animators, then destroys pending objects; SceneManager builds scenes from a
    /// callback and unloads them at once. LogType has three members here, while Unity's also has
    /// Warning and Assert and numbers them differently.
    /// </summary>
    public enum LogType { Error, Log, Exception }

    public static class Debug
    {
        /// <summary>
        /// The context argument is ignored; Unity uses it to select the object in the Editor.
        /// </summary>
        public static void Log(object message, Object context = null) => Write(LogType.Log, message);
        public static void LogError(object message, Object context = null) => Write(LogType.Error, message);
        public static void LogException(Exception exception, Object context = null) => Write(LogType.Exception, exception);

        /// <summary>Everything logged goes to standard error and to Application.logMessageReceived.</summary>
        private static void Write(LogType _eType, object _message)
        {
            string strMessage = _message?.ToString() ?? "Null";
            Console.Error.WriteLine($"[{_eType}] {strMessage}");
            Application.RaiseLogMessage(strMessage, _eType);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// The folder named by the environment variable UNITY_PERSISTENT_DATA_PATH, else
        /// SaveData in the working directory.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string strPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                return Path.GetFullPath(string.IsNullOrEmpty(strPath) ? "SaveData" : strPath);
            }
        }

        /// <summary>
        /// The stack trace is always an empty string here; Unity passes the captured stack trace.
        /// </summary>
        internal static void RaiseLogMessage(string _strMessage, LogType _eType) => logMessageReceived?.Invoke(_strMessage, string.Empty, _eType);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// Always equal to deltaTime here because there is no time scale; in Unity it is unaffected
        /// by Time.timeScale while deltaTime is scaled.
        /// </summary>
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    /// <summary>
    /// The player loop, run by the host program one frame at a time: Start and Update, coroutines,
    /// animators, then the objects destroyed during the frame.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<Object> s_liPendingDestroys = new List<Object>();
        internal static readonly List<Coroutine> s_liCoroutines = new List<Coroutine>();

        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            Time.deltaTime = Time.unscaledDeltaTime = deltaTime;

            List<MonoBehaviour> liBehaviours = CollectLive<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in liBehaviours)
            {
                if (behaviour.m_bStarted || !behaviour.isActiveAndEnabled) continue;
                behaviour.m_bStarted = true;
                Lifecycle.Send(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in liBehaviours)
            {
                if (behaviour.m_bStarted && behaviour.isActiveAndEnabled) Lifecycle.Send(behaviour, "Update");
            }

            foreach (Coroutine coroutine in s_liCoroutines.ToArray())
            {
                if (!coroutine.m_owner.isActiveAndEnabled) coroutine.m_bFinished = true;
                else if (coroutine.m_iResumeFrame <= Time.frameCount) coroutine.Step();
            }
            s_liCoroutines.RemoveAll(x => x.m_bFinished);

            foreach (Animator animator in CollectLive<Animator>())
            {
                if (animator.isActiveAndEnabled) animator.UpdateAnimator();
            }

            DestroyPending();
            Time.frameCount++;
        }

        internal static void DestroyPending()
        {
            while (s_liPendingDestroys.Count > 0)
            {
                Object obj = s_liPendingDestroys[0];
                s_liPendingDestroys.RemoveAt(0);
                obj.DestroyNow();
            }
        }

        private static List<T> CollectLive<T>()
        {
            List<T> liFound = new List<T>();
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                foreach (GameObject goRoot in SceneManager.GetSceneAt(i).GetRootGameObjects())
                    liFound.AddRange(goRoot.GetComponentsInChildren<T>());
            }
            return liFound;
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        private readonly List<AudioClip> m_liPlayedOneShots = new List<AudioClip>();

        /// <summary>The clips played so far: there is no sound device.</summary>
        public IReadOnlyList<AudioClip> playedOneShots => m_liPlayedOneShots;

        public void PlayOneShot(AudioClip clip) => m_liPlayedOneShots.Add(clip);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        /// <summary>
        /// The tooltip text is dropped here; Unity's TooltipAttribute keeps it in its tooltip
        /// field.
        /// </summary>
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MinAttribute : Attribute
    {
        public MinAttribute(float min) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent) { }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        internal string m_strName;
        internal bool m_bLoaded;
        internal readonly List<GameObject> m_liRoots = new List<GameObject>();
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData m_data;

        internal Scene(SceneData _data) { m_data = _data; }

        public string name => m_data?.m_strName;
        public bool isLoaded => m_data != null && m_data.m_bLoaded;
        public bool IsValid() => m_data != null;
        public GameObject[] GetRootGameObjects() => m_data == null ? new GameObject[0] : m_data.m_liRoots.ToArray();

        public bool Equals(Scene other) => ReferenceEquals(m_data, other.m_data);
        public override bool Equals(object other) => other is Scene scene && Equals(scene);
        public override int GetHashCode() => m_data == null ? 0 : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(m_data);
    }

    public static class SceneManager
    {
        private static readonly List<SceneData> s_liScenes = new List<SceneData>();
        internal static SceneData s_activeScene;

        public static event UnityAction<Scene> sceneUnloaded;

        public static int sceneCount => s_liScenes.Count;
        public static Scene GetSceneAt(int index) => new Scene(s_liScenes[index]);
        public static Scene GetSceneByName(string name) => new Scene(s_liScenes.Find(x => x.m_strName == name));

        /// <summary>
        /// Builds a scene the way a scene file would be read: every object is made before any of
        /// them gets Awake and OnEnable, which run once the scene counts as loaded.
        /// </summary>
        internal static Scene LoadScene(string _strName, UnityAction<Scene> _buildScene, LoadSceneMode _eMode)
        {
            if (_eMode == LoadSceneMode.Single)
            {
                foreach (SceneData loadedScene in s_liScenes.ToArray()) UnloadSceneAsync(new Scene(loadedScene));
            }

            SceneData sceneData = new SceneData { m_strName = _strName };
            s_liScenes.Add(sceneData);
            SceneData previousActiveScene = s_activeScene;
            s_activeScene = sceneData;
            _buildScene(new Scene(sceneData));
            if (previousActiveScene != null) s_activeScene = previousActiveScene;

            sceneData.m_bLoaded = true;
            foreach (GameObject goRoot in sceneData.m_liRoots.ToArray())
                if (goRoot.activeSelf) Lifecycle.HierarchyActivated(goRoot);
            return new Scene(sceneData);
        }

        /// <summary>Destroys the scene's objects at once, then tells the sceneUnloaded listeners.</summary>
        public static void UnloadSceneAsync(Scene scene)
        {
            // This returns nothing and finishes before returning, while Unity's UnloadSceneAsync
            // returns an AsyncOperation and unloads over later frames.
            if (!scene.isLoaded) return;
            foreach (GameObject goRoot in scene.GetRootGameObjects()) goRoot.DestroyNow();
            EngineLoop.DestroyPending();
            scene.m_data.m_bLoaded = false;
            s_liScenes.Remove(scene.m_data);
            if (s_activeScene == scene.m_data) s_activeScene = s_liScenes.Count > 0 ? s_liScenes[0] : null;
            sceneUnloaded?.Invoke(scene);
        }
    }
}
