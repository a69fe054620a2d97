// Replacement of the outside utility library LB_Utility for this project, written from its callers: logging, coroutine host and asset GUIDs.
using System;
using UnityEngine;
using LB_Utility.Singletons;

namespace LB_Utility.Unity
{
    /// <summary>
    /// Prefix put in front of a logged message.
    /// </summary>
    public enum LogPrefix
    {
        None,
        CharacterCreation
    }

    /// <summary>
    /// Logging with a prefix naming the part of the game that logs.
    /// </summary>
    public static class DebugHelper
    {
        /// <summary>
        /// Writes the message through Debug.Log, prefixed unless the prefix is None.
        /// </summary>
        public static void Log(string _strMessage, LogPrefix _ePrefix, UnityEngine.Object _context)
        {
            string strText = _ePrefix == LogPrefix.None ? _strMessage : $"[{_ePrefix}] {_strMessage}";
            Debug.Log(strText, _context);
        }
    }

    /// <summary>
    /// An empty host that runs coroutines for objects that cannot run them themselves.
    /// </summary>
    public class Coroutiner : MonoBehaviourSingletonLazy<Coroutiner>
    {
    }

    /// <summary>
    /// An asset known by a GUID.
    /// </summary>
    public interface IAssetGuidProvider
    {
        /// <summary>
        /// The GUID of the asset.
        /// </summary>
        string strGuid { get; }
    }

    /// <summary>
    /// A serialized reference to an asset that gives its GUID.
    /// </summary>
    [Serializable]
    public class AssetGuidProviderReference<T> where T : UnityEngine.Object, IAssetGuidProvider
    {
        [SerializeField] private T m_asset;

        public AssetGuidProviderReference(T _asset)
        {
            m_asset = _asset;
        }

        /// <summary>
        /// The GUID of the referenced asset; empty when there is no asset.
        /// </summary>
        public string strGUID => m_asset != null ? m_asset.strGuid : string.Empty;
    }
}
