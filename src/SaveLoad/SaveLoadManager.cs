using System;
using System.IO;
using LB_Utility.Singletons;
using LB_Utility.Unity.EasySave3;
using UnityEngine;

namespace ELLEDEX.SaveLoad
{
	/// <summary>
	/// Singleton that writes and reads the character files. Each character is one Easy Save file,
	/// named by the character's name, in a folder under Application.persistentDataPath.
	/// </summary>
	public class SaveLoadManager : MonoBehaviourSingleton<SaveLoadManager>
	{
		#region Constants
		private const string c_strCharacterFolderName = "Characters";
		private const string c_strCharacterFileExtension = ".es3";
		private const string c_strCharacterKey = "CharacterCustomization";
		private const string c_strLastPlayedCharacterFileName = "LastPlayedCharacter.es3";
		private const string c_strLastPlayedCharacterKey = "LastPlayedCharacter";
		#endregion Constants

		#region Member Fields
		private readonly PromotionItemUnlocker m_promotionItemUnlocker = new PromotionItemUnlocker();

		/// <summary>
		/// Answers whether promotion items are unlocked.
		/// </summary>
		public PromotionItemUnlocker PromotionItemUnlocker => m_promotionItemUnlocker;

		private static string s_strLastPlayedCharacter;
		private static string s_strLastPlayedCharacterLoadedFromDataPath;

		/// <summary>
		/// Name of the character played last; the library selects it when it loads. It is kept on
		/// disc under Application.persistentDataPath: written when set, read back when not yet
		/// read from that folder.
		/// </summary>
		public static string strLastPlayedCharacter
		{
			get
			{
				if (s_strLastPlayedCharacterLoadedFromDataPath != Application.persistentDataPath)
				{
					s_strLastPlayedCharacterLoadedFromDataPath = Application.persistentDataPath;
					s_strLastPlayedCharacter = ES3.Load<string>(c_strLastPlayedCharacterKey, c_strLastPlayedCharacterFileName, null);
				}

				return s_strLastPlayedCharacter;
			}
			set
			{
				s_strLastPlayedCharacter = value;
				s_strLastPlayedCharacterLoadedFromDataPath = Application.persistentDataPath;
				ES3.Save(c_strLastPlayedCharacterKey, value, c_strLastPlayedCharacterFileName);
			}
		}

		/// <summary>
		/// Folder of the character files; follows Application.persistentDataPath.
		/// </summary>
		private static string strCharacterFolderPath => Path.Combine(Application.persistentDataPath, c_strCharacterFolderName);
		#endregion Member Fields

		#region Events
		/// <summary>
		/// Raised once LoadCharacterCustomizationFiles has passed every file to its callback.
		/// </summary>
		public static event Action OnLoadFromStorageFinished;
		#endregion Events

		#region Member Methods
		/// <summary>
		/// Saves the data as the file of the character with the given name, replacing an earlier
		/// file of that name, then calls back.
		/// </summary>
		public void SaveCharacterCustomizationDataToDisc<T>(T _data, string _strName, Action _onSaved)
			where T : ICustomSerializationCallbackReceiver
		{
			_data.OnBeforeCustomSerialize();
			ES3.Save(c_strCharacterKey, _data, strGetCharacterFilePath(_strName));

			_onSaved?.Invoke();
		}

		/// <summary>
		/// Loads every character file into a new T and passes each to the callback, or null for a
		/// file that fails to load; then raises OnLoadFromStorageFinished.
		/// </summary>
		public void LoadCharacterCustomizationFiles<T>(Action<T> _onFileLoaded)
			where T : ScriptableObject, ICustomSerializationCallbackReceiver
		{
			string strFolderPath = strCharacterFolderPath;
			string[] arFileNames = ES3.GetFiles(strFolderPath);

			for (int i = 0; i < arFileNames.Length; i++)
			{
				T data = ScriptableObject.CreateInstance<T>();
				try
				{
					ES3.LoadInto(c_strCharacterKey, Path.Combine(strFolderPath, arFileNames[i]), data);
					data.OnAfterCustomDeserialize();
				}
				catch (Exception e)
				{
					Debug.LogError($"Could not load character file {arFileNames[i]}: {e.Message}", this);
					Destroy(data);
					data = null;
				}

				_onFileLoaded?.Invoke(data);
			}

			OnLoadFromStorageFinished?.Invoke();
		}

		/// <summary>
		/// Deletes the file of the character with the given name. False when there is no such file.
		/// </summary>
		public bool bDeleteCharacter(string _strName)
		{
			string strFilePath = strGetCharacterFilePath(_strName);
			if (!ES3.FileExists(strFilePath))
				return false;

			ES3.DeleteFile(strFilePath);
			return true;
		}

		private static string strGetCharacterFilePath(string _strName)
		{
			return Path.Combine(strCharacterFolderPath, _strName + c_strCharacterFileExtension);
		}
		#endregion Member Methods
	}
}
