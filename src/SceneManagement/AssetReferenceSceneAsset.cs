using System;
using UnityEngine.AddressableAssets;

namespace ELLEDEX.SceneManagement
{
	/// <summary>
	/// Addressables reference to a scene asset.
	/// </summary>
	[Serializable]
	public class AssetReferenceSceneAsset : AssetReference
	{
		/// <summary>
		/// Reference to the scene asset with the given guid.
		/// </summary>
		public AssetReferenceSceneAsset(string _strGuid) : base(_strGuid) { }
	}
}
