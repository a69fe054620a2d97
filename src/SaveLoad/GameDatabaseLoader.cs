using System;
using System.Collections.Generic;
using ELLEDEX.Database;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace ELLEDEX.SaveLoad
{
	/// <summary>
	/// Loads the game's ScriptableObject databases through Addressables, keyed by the name of their
	/// type, and keeps each one once it is loaded and initialized.
	/// </summary>
	public static class GameDatabaseLoader
	{
		#region Member Fields
		private static readonly Dictionary<ScriptableObjectDatabaseType, ScriptableObjectDatabase> s_dictLoadedDatabases =
			new Dictionary<ScriptableObjectDatabaseType, ScriptableObjectDatabase>();
		#endregion Member Fields

		#region Member Methods
		/// <summary>
		/// Loads the database of the given type, initializes it once and passes it to the callback.
		/// A database that is already loaded is passed at once. When the load fails an error is
		/// logged and the callback is not called.
		/// </summary>
		public static void LoadDatabase(ScriptableObjectDatabaseType _eType, Action<ScriptableObjectDatabase> _onLoaded)
		{
			if (!s_dictLoadedDatabases.TryGetValue(_eType, out ScriptableObjectDatabase database))
			{
				AsyncOperationHandle<ScriptableObjectDatabase> handle = Addressables.LoadAssetAsync<ScriptableObjectDatabase>(_eType.ToString());
				database = handle.WaitForCompletion();
				if (handle.Status != AsyncOperationStatus.Succeeded || database == null)
				{
					Debug.LogError($"Could not load the {_eType} database: {handle.OperationException?.Message}");
					return;
				}

				database.Initialize();
				s_dictLoadedDatabases.Add(_eType, database);
			}

			_onLoaded?.Invoke(database);
		}

		/// <summary>
		/// Returns the database of the given type if LoadDatabase has loaded it, otherwise null.
		/// </summary>
		public static ScriptableObjectDatabase GetLoadedDatabase(ScriptableObjectDatabaseType _eType)
		{
			return s_dictLoadedDatabases.TryGetValue(_eType, out ScriptableObjectDatabase database) ? database : null;
		}
		#endregion Member Methods
	}
}
