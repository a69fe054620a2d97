using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace ELLEDEX.SceneManagement
{
	/// <summary>
	/// Loads scenes through Addressables and runs callbacks registered for a scene when that scene
	/// unloads.
	/// </summary>
	public static class UnitySceneManager
	{
		#region Member Fields
		private static readonly Dictionary<Scene, Action> s_dictSceneUnloadCallbacks = new Dictionary<Scene, Action>();
		#endregion Member Fields

		#region Member Methods
		static UnitySceneManager()
		{
			SceneManager.sceneUnloaded += OnSceneUnloaded;
		}

		/// <summary>
		/// Loads the referenced scene additively. A failed load is logged.
		/// </summary>
		public static void LoadScene(AssetReferenceSceneAsset _sceneRef)
		{
			AsyncOperationHandle<SceneInstance> handle = Addressables.LoadSceneAsync(_sceneRef, LoadSceneMode.Additive);
			if (handle.Status == AsyncOperationStatus.Failed)
			{
				Debug.LogError($"Could not load scene {_sceneRef?.AssetGUID}: {handle.OperationException?.Message}");
			}
		}

		/// <summary>
		/// Runs the callback once, when the given scene unloads.
		/// </summary>
		public static void AddSceneUnloadCallbackListener(Scene _scene, Action _callback)
		{
			s_dictSceneUnloadCallbacks.TryGetValue(_scene, out Action callbacks);
			s_dictSceneUnloadCallbacks[_scene] = callbacks + _callback;
		}

		/// <summary>
		/// Removes a callback added for the given scene.
		/// </summary>
		public static void RemoveSceneUnloadCallbackListener(Scene _scene, Action _callback)
		{
			if (!s_dictSceneUnloadCallbacks.TryGetValue(_scene, out Action callbacks))
				return;

			callbacks -= _callback;
			if (callbacks == null)
			{
				s_dictSceneUnloadCallbacks.Remove(_scene);
			}
			else
			{
				s_dictSceneUnloadCallbacks[_scene] = callbacks;
			}
		}
		#endregion Member Methods

		#region Event Handling
		private static void OnSceneUnloaded(Scene _scene)
		{
			// The callbacks are taken off first: the scene is gone, so they must not run again.
			if (s_dictSceneUnloadCallbacks.Remove(_scene, out Action callbacks))
			{
				callbacks?.Invoke();
			}
		}
		#endregion Event Handling
	}
}
