using LB_Utility.Unity;
using UnityEngine.AddressableAssets;

namespace ELLEDEX.CharacterCreation
{
	/// <summary>
	/// A struct containing data on new clothing which we should display in the UI.
	/// </summary>
	public struct CustomizationPieceRuntimeDisplayData
	{
		/// <summary>
		/// The name of the piece.
		/// </summary>
		public readonly string m_strName;

		/// <summary>
		/// The clothing's icon.
		/// </summary>
		public readonly AssetReferenceSprite m_iconRef;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="_strName">The name of the piece.</param>
		/// <param name="_iconRef">The clothing's icon.</param>
		public CustomizationPieceRuntimeDisplayData(string _strName, AssetReferenceSprite _iconRef)
		{
			// Both fields are readonly, so a display entry is fixed once it is built. To change
			// it, build a new one.
			m_strName = _strName;
			m_iconRef = _iconRef;
		}
	}
}
