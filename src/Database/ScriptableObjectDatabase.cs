using System.Collections.Generic;
using LB_Utility.Unity;
using UnityEngine;

namespace ELLEDEX.Database
{
	/// <summary>
	/// ScriptableObject holding a set of the game's item assets, looked up by their asset guid.
	/// Initialize must run before any lookup.
	/// </summary>
	public class ScriptableObjectDatabase : ScriptableObject
	{
		#region Configuration
		[SerializeField] private ScriptableObject[] m_arScriptableObjects;
		#endregion Configuration

		#region Member Fields
		private Dictionary<string, ScriptableObject> m_dictScriptableObjectsByGuid;
		private List<IAssetGuidProvider> m_liCachedReferences;

		/// <summary>
		/// Every entry that provides a guid, in the order of the serialized array. Filled by
		/// Initialize.
		/// </summary>
		public IReadOnlyList<IAssetGuidProvider> CachedReferences => m_liCachedReferences;
		#endregion Member Fields

		#region Member Methods
		/// <summary>
		/// Builds the guid lookup from the entries that implement IAssetGuidProvider and have a
		/// guid. Entries without one are left out; for a guid found twice the first entry wins.
		/// </summary>
		public virtual void Initialize()
		{
			m_dictScriptableObjectsByGuid = new Dictionary<string, ScriptableObject>();
			m_liCachedReferences = new List<IAssetGuidProvider>();

			if (m_arScriptableObjects == null)
				return;

			for (int i = 0; i < m_arScriptableObjects.Length; i++)
			{
				ScriptableObject scriptableObject = m_arScriptableObjects[i];
				if (scriptableObject is IAssetGuidProvider guidProvider
				    && !string.IsNullOrEmpty(guidProvider.strGuid)
				    && m_dictScriptableObjectsByGuid.TryAdd(guidProvider.strGuid, scriptableObject))
				{
					m_liCachedReferences.Add(guidProvider);
				}
			}
		}

		/// <summary>
		/// Returns the entry with the given guid, or null if the database holds none.
		/// </summary>
		public ScriptableObject GetScriptableObject(string _strGuid)
		{
			return m_dictScriptableObjectsByGuid.TryGetValue(_strGuid, out ScriptableObject scriptableObject)
				? scriptableObject
				: null;
		}

		/// <summary>
		/// Returns the entry with the given guid as T, or null if it is missing or of another type.
		/// </summary>
		public T GetScriptableObject<T>(string _strGuid) where T : ScriptableObject
		{
			return GetScriptableObject(_strGuid) as T;
		}
		#endregion Member Methods
	}
}
