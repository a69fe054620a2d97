using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.PlayerProgression
{
	/// <summary>
	/// The player's progression: the guids of the non-default customization pieces unlocked so far.
	/// The set is read from its Easy Save file under Application.persistentDataPath on first use,
	/// and read again whenever that folder has changed since the last read.
	/// </summary>
	public static class ProgressionSaveData
	{
		#region Constants
		private const string c_strProgressionFileName = "Progression.es3";
		private const string c_strUnlockedPiecesKey = "UnlockedCustomizationPieces";
		#endregion Constants

		#region Member Fields
		private static HashSet<string> s_hsUnlockedPieceGuids;
		private static string s_strLoadedFromDataPath;

		/// <summary>
		/// The unlocked piece guids of the current persistent data folder, read from disc when not
		/// yet read from that folder.
		/// </summary>
		private static HashSet<string> hsUnlockedPieceGuids
		{
			get
			{
				if (s_hsUnlockedPieceGuids == null || s_strLoadedFromDataPath != Application.persistentDataPath)
				{
					s_strLoadedFromDataPath = Application.persistentDataPath;
					// A relative path is taken under Application.persistentDataPath. Without a file
					// nothing is unlocked yet.
					s_hsUnlockedPieceGuids = ES3.Load(c_strUnlockedPiecesKey, c_strProgressionFileName, new HashSet<string>());
				}

				return s_hsUnlockedPieceGuids;
			}
		}
		#endregion Member Fields

		#region Member Methods
		/// <summary>
		/// Whether the non-default piece with the given guid has been unlocked.
		/// </summary>
		public static bool bIsNonDefaultCustomizationPieceUnlocked(string _strGuid)
		{
			return hsUnlockedPieceGuids.Contains(_strGuid);
		}

		/// <summary>
		/// Unlocks the non-default piece with the given guid and saves at once, unless the save is
		/// deferred; a caller that defers saves once with SaveUnlockedCustomizationPieces.
		/// </summary>
		public static void UnlockNonDefaultCustomizationPiece(string _strGuid, bool _bDeferSave = false)
		{
			hsUnlockedPieceGuids.Add(_strGuid);

			if (!_bDeferSave)
			{
				SaveUnlockedCustomizationPieces();
			}
		}

		/// <summary>
		/// Writes the set of unlocked pieces to disc.
		/// </summary>
		public static void SaveUnlockedCustomizationPieces()
		{
			ES3.Save(c_strUnlockedPiecesKey, hsUnlockedPieceGuids, c_strProgressionFileName);
		}
		#endregion Member Methods
	}
}
