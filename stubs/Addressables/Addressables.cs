// Stand-in of Unity's Addressables package for this project: a catalog that the host program
// fills (key or guid -> prefab, asset or scene), synchronous loads and instantiation, and release
// of the instances it made. Not the package's code.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly Dictionary<string, Object> s_dictAssets = new Dictionary<string, Object>();
        private static readonly Dictionary<string, (string strName, UnityAction<Scene> buildScene)> s_dictScenes = new Dictionary<string, (string, UnityAction<Scene>)>();
        private static readonly HashSet<GameObject> s_hsInstances = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);

        /// <summary>What a content build would put in the catalog: an asset or prefab under a key or guid.</summary>
        public static void AddToCatalog(string _strKey, Object _asset) => s_dictAssets[_strKey] = _asset;

        /// <summary>A scene under a key or guid; loading it runs the builder inside the new scene.</summary>
        public static void AddSceneToCatalog(string _strKey, string _strSceneName, UnityAction<Scene> _buildScene) => s_dictScenes[_strKey] = (_strSceneName, _buildScene);

        private static string strKeyOf(object _key) => _key is AssetReference reference ? reference.AssetGUID : _key as string;

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            string strKey = strKeyOf(key);
            if (strKey != null && s_dictAssets.TryGetValue(strKey, out Object asset))
            {
                if (asset is TObject result) return new AsyncOperationHandle<TObject>(result);
            }
            return new AsyncOperationHandle<TObject>(new InvalidKeyException($"No {typeof(TObject).Name} in the catalog under the key '{strKey}'."));
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false)
        {
            AsyncOperationHandle<GameObject> loadHandle = LoadAssetAsync<GameObject>(key);
            if (loadHandle.Status != AsyncOperationStatus.Succeeded) return loadHandle;

            GameObject goInstance = Object.Instantiate(loadHandle.Result, parent, instantiateInWorldSpace);
            s_hsInstances.Add(goInstance);
            return new AsyncOperationHandle<GameObject>(goInstance);
        }

        /// <summary>Destroys an instance made by InstantiateAsync; false for any other object.</summary>
        public static bool ReleaseInstance(GameObject instance)
        {
            if (instance is null || !s_hsInstances.Remove(instance)) return false;
            Object.Destroy(instance);
            return true;
        }

        public static bool ReleaseInstance(AsyncOperationHandle<GameObject> handle) => ReleaseInstance(handle.Result);

        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single)
        {
            string strKey = strKeyOf(key);
            if (strKey == null || !s_dictScenes.TryGetValue(strKey, out (string strName, UnityAction<Scene> buildScene) entry))
                return new AsyncOperationHandle<SceneInstance>(new InvalidKeyException($"No scene in the catalog under the key '{strKey}'."));

            return new AsyncOperationHandle<SceneInstance>(new SceneInstance(SceneManager.LoadScene(entry.strName, entry.buildScene, loadMode)));
        }
    }

    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(string message) : base(message) { }
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField] private string m_AssetGUID = string.Empty;

        public AssetReference() { }

        public AssetReference(string guid)
        {
            m_AssetGUID = guid;
        }

        public virtual string AssetGUID => m_AssetGUID;
        public virtual object RuntimeKey => m_AssetGUID;

        /// <summary>A key is valid when it is a guid.</summary>
        public virtual bool RuntimeKeyIsValid() => Guid.TryParse(m_AssetGUID, out _);
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }
    }

    [Serializable]
    public class AssetReferenceGameObject : AssetReferenceT<GameObject>
    {
        public AssetReferenceGameObject(string guid) : base(guid) { }
    }

    [Serializable]
    public class AssetReferenceSprite : AssetReferenceT<Sprite>
    {
        public AssetReferenceSprite(string guid) : base(guid) { }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    /// <summary>Every operation here finishes before its handle is returned.</summary>
    public struct AsyncOperationHandle<TObject>
    {
        public TObject Result { get; }
        public AsyncOperationStatus Status { get; }
        public Exception OperationException { get; }

        internal AsyncOperationHandle(TObject _result)
        {
            Result = _result;
            Status = AsyncOperationStatus.Succeeded;
            OperationException = null;
        }

        internal AsyncOperationHandle(Exception _exception)
        {
            Result = default;
            Status = AsyncOperationStatus.Failed;
            OperationException = _exception;
        }

        public TObject WaitForCompletion() => Result;
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        public Scene Scene { get; }

        internal SceneInstance(Scene _scene) { Scene = _scene; }
    }
}

/// <summary>
/// An addressable reference to a prefab that carries a component of type TComponent.
/// </summary>
[Serializable]
public class ComponentReference<TComponent> : AssetReference
{
    public ComponentReference(string guid) : base(guid) { }
}
