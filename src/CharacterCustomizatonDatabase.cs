using UnityEngine;
using LB_Utility.Unity;
using System.Linq;
using Sirenix.OdinInspector;
using ELLEDEX.CharacterCreation.Items;
using System.Collections.Generic;
using ELLEDEX.Database;
using LB_Utility.Extensions;
using ELLEDEX.PlayerProgression;

namespace ELLEDEX.CharacterCreation
{
	/// <summary>
	/// Contains all of our avatar customization items.
	/// </summary>
	[CreateAssetMenu()]
	public class CharacterCustomizatonDatabase : ScriptableObjectDatabase
	{
		//All customization pieces contained in the database.
		private static string[] s_arAllCustomizationPieces;

		//A list of items which matched a style, and who's guids we can return.
		private static string[] s_arCustomizationPieceCache;

		/// <summary>
		/// Whether or not this database has been initialized.
		/// </summary>
		public static bool bInitialized { get; private set; }

		/// <inheritdoc/>
		public override void Initialize()
		{
			base.Initialize();
			InitializeAllCustomizationPieces();
		}

		/// <summary>
		/// Initialize the array of all customization piece guids and the matching cache array.
		/// </summary>
		internal void InitializeAllCustomizationPieces()
		{
			// Every guid in CachedReferences is kept, whatever its item type, so both arrays are
			// sized for the whole database and can never be too short for any filter.
			s_arAllCustomizationPieces = CachedReferences.Select(x => x.strGuid).ToArray();

			// The cache is allocated once at full size and reused by every random pick, so picking
			// allocates nothing. Only the first N entries returned by the fill are valid; the rest
			// are left over from earlier calls.
			s_arCustomizationPieceCache = new string[s_arAllCustomizationPieces.Length];

			// Set only after both arrays exist, so a caller that sees true can index them.
			bInitialized = true;
		}

		/// <summary>
		/// Returns the guid of a random basic or special customization piece tagged with a specific style.
		/// NOTE: The guid returned could point to a customization item the player already has unlocked. 
		/// This usually happens if the player has previously generated a random character, and then clicks the new random character button afterwards.
		/// </summary>
		/// <param name="_eStyleTag">The style we want the customization piece tagged with.</param>
		/// <returns>The gui of the piece, or an empty string if there are no pieces tagged with the given style.</returns>
		public string strGetRandomLockedBasicOrSpecialCustomizationPieceWithTag(CustomizationStyleTag _eStyleTag)
		{
			// This refills the shared cache. The count it returns is the only bound on valid
			// entries, so read nothing past it.
			int iLockedBasicAndSpecialPiecesWithStyleTag = iCacheLockedBasicAndSpecialPiecesWithStyleTag(_eStyleTag);
			if (iLockedBasicAndSpecialPiecesWithStyleTag == 0)
			{
				// An empty string means no locked piece has this style, so callers must check for
				// it before using the result as a key.
				return string.Empty;
			}

			if (iLockedBasicAndSpecialPiecesWithStyleTag == 1)
			{
				// With exactly one match there is nothing to pick, so this skips the random call.
				return s_arCustomizationPieceCache[0];
			}
			else
			{
				//Get a random piece
				int iIndex = UnityEngine.Random.Range(0, iLockedBasicAndSpecialPiecesWithStyleTag);
				// The int overload of Random.Range excludes its upper bound, so the index stays
				// within the freshly written entries. For example, a count of 3 gives 0, 1 or 2.
				return s_arCustomizationPieceCache[iIndex];
			}
		}

		/// <summary>
		/// Caches all locked basic/special customization pieces matching a given style into the cache array. 
		/// Returns the amount of pieces that were written to the cache.
		/// </summary>
		private int iCacheLockedBasicAndSpecialPiecesWithStyleTag(CustomizationStyleTag _eStyleTag)
		{
			// This is the write position and the result count at once. Entries from an earlier,
			// larger fill stay in the array beyond it.
			int iPiecesFoundIndex = 0;
			for (int iIndexAllPieces = 0; iIndexAllPieces < s_arAllCustomizationPieces.Length; iIndexAllPieces++)
			{
				string strPieceGUID = s_arAllCustomizationPieces[iIndexAllPieces];

				CharacterCustomizationItemVariant_SO pieceVariant = GetScriptableObject<CharacterCustomizationItemVariant_SO>(strPieceGUID);
				// A guid that is not a customization variant, or that has no loaded object, is
				// skipped rather than counted.
				if (pieceVariant == null)
				{
					continue;
				}

				if (pieceVariant.eType != CustomizationPieceType.Basic && pieceVariant.eType != CustomizationPieceType.Special)
				{
					continue;
				}

				// The style tags are bit flags, so a piece with several styles matches any one of
				// them.
				if (!((int)pieceVariant.eStyleTags).bHasFlag((int)_eStyleTag))
				{
					continue;
				}

				// Pieces the player already owns are skipped so the random pick offers only new
				// unlocks.
				if (ProgressionSaveData.bIsNonDefaultCustomizationPieceUnlocked(strPieceGUID) == true)
				{
					continue;
				}

				s_arCustomizationPieceCache[iPiecesFoundIndex] = strPieceGUID;
				iPiecesFoundIndex += 1;
			}
			//NOTE: Next step is to select a random piece from the array we filled above.

			return iPiecesFoundIndex;
		}

		/// <summary>
		/// Returns the amount of basic and special customization pieces with a given style.
		/// </summary>
		/// <returns>Unlocked/Total tuple.</returns>
		public (int iUnlocked, int iTotal) GetUnlockedAndTotalBasicSpecialPiecesWithStyleTag(CustomizationStyleTag _eStyleTag)
		{
			int iTotalUnlocked = 0;
			int iTotal = 0;

			// Called before Initialize, this returns (0, 0) instead of throwing. The other two
			// scans have no such guard.
			if (s_arAllCustomizationPieces == null)
			{
				return (iTotalUnlocked, iTotal);
			}

			for (int iIndexAllPieces = 0; iIndexAllPieces < s_arAllCustomizationPieces.Length; iIndexAllPieces++)
			{
				string strPieceGUID = s_arAllCustomizationPieces[iIndexAllPieces];

				CharacterCustomizationItemVariant_SO pieceVariant = GetScriptableObject<CharacterCustomizationItemVariant_SO>(strPieceGUID);
				if (pieceVariant == null)
				{
					continue;
				}

				if (pieceVariant.eType != CustomizationPieceType.Basic && pieceVariant.eType != CustomizationPieceType.Special)
				{
					continue;
				}

				if (!((int)pieceVariant.eStyleTags).bHasFlag((int)_eStyleTag))
				{
					continue;
				}

				// The total counts every basic or special piece with the style. Only the unlocked
				// ones also add to the first value.
				iTotal += 1;

				if (ProgressionSaveData.bIsNonDefaultCustomizationPieceUnlocked(strPieceGUID) == true)
				{
					iTotalUnlocked += 1;
				}
			}

			return (iTotalUnlocked, iTotal);
		}

		/// <summary>
		/// Returns a hash set containing the guids of every locked basic/special customization item in the game.
		/// </summary>
		public HashSet<string> GetGUIDsOfLockedPieces()
		{
			// This allocates a new set on every call, unlike the shared random-pick cache, so the
			// caller owns the result. There is no style filter here.
			HashSet<string> lockedGUIDs = new HashSet<string>();

			for (int iIndexAllPieces = 0; iIndexAllPieces < s_arAllCustomizationPieces.Length; iIndexAllPieces++)
			{
				string strPieceGUID = s_arAllCustomizationPieces[iIndexAllPieces];

				CharacterCustomizationItemVariant_SO pieceVariant = GetScriptableObject<CharacterCustomizationItemVariant_SO>(strPieceGUID);
				if (pieceVariant == null)
				{
					continue;
				}

				if (pieceVariant.eType != CustomizationPieceType.Basic && pieceVariant.eType != CustomizationPieceType.Special)
				{
					continue;
				}

				if (ProgressionSaveData.bIsNonDefaultCustomizationPieceUnlocked(strPieceGUID) == false)
				{
					lockedGUIDs.Add(strPieceGUID);
				}
			}

			return lockedGUIDs;
		}
	}
}
