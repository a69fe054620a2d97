using UnityEngine;
using UnityEngine.AddressableAssets;
using LB_Utility.Unity;
using LB_Utility.Unity.EasySave3;
using System;
using Sirenix.OdinInspector;
using ELLEDEX.CharacterCreation.Items;
using ELLEDEX.SaveLoad;
using UnityEngine.Serialization;

namespace ELLEDEX.CharacterCreation
{
	/// <summary>
	/// Save data which contains customization information.
	/// The need for this SO is to circumvent the 
	/// problem of ScriptableObjects containing refs to scene instances not being serialized properly.
	/// </summary>
	[CreateAssetMenu(fileName = "CharacterCustomizationSaveData_", menuName = "Character Creation/Save Data")]
	public class CharacterCustomizationSaveData : ScriptableObject, ICustomSerializationCallbackReceiver
	{
		/// <summary>
		/// Attribute to prepend to something to include its attributes in the serialization process.
		/// </summary>
		[IncludeMyAttributes()]
		private class SerializationKeyAttribute : Attribute {}

		/// <summary>
		/// Name of the character to save.
		/// </summary>
		public string m_strCharacterName;
		/// <summary>
		/// The utc time this save was created
		/// </summary>
		public DateTime m_creationTime;
		/// <summary>
		/// The save file version of this save.
		/// </summary>
		public uint m_iSaveFileVersion;

		/// <summary>
		/// Body type
		/// </summary>
		[SerializeField]
		[ES3NonSerializable()]
		private BodyTypeCustomizationItemData m_bodyTypeData;

		/// <summary>
		/// Idle pose
		/// </summary>
		[SerializeField]
		[ES3NonSerializable()]
		private IdlePoseCustomizationItemVariant_SO m_idlePose;
		/// <summary>
		/// RGB slider color values for the skin color of the character.
		/// </summary>
		public Vector2 m_v2SkinColorSliderValues = new Vector2(0.5f, 0.5f);

		/// <summary>
		/// 2D slider which determines the overall build of the body.
		/// </summary>
		public Vector2 m_v2RelativeBodySize = new Vector2(0.5f, 0.5f);
		/// <summary>
		/// A multiplier for the body size which all the other control points use to determine what portion of each value (min or max) to use.
		/// </summary>
		public float m_fBodySizeMultiplier = 1.0f;

		/// <summary>
		/// A 2D slider for dictating the size of the head.
		/// </summary>
		public Vector2 m_v2RelativeHeadSize = new Vector2(0.5f, 0.5f);

		/// <summary>
		/// A multiplier for the head size which all the other control points use to determine what portion of each value (min or max) to use.
		/// </summary>
		public float m_fHeadSizeMultiplier = 1.0f;

		/// <summary>
		/// Face style
		/// </summary>
		[SerializeField]
		[ES3NonSerializable()]
		private FaceCustomizationItemData m_face;

		/// <summary>
		/// The face for the facial expression we have relaxed on the avatar.
		/// </summary>
		[SerializeField]
		[ES3NonSerializable()]
		private FacialExpressionCustomizationItemData m_restingFace;

		/// <summary>
		/// Face details for this save.
		/// </summary>
		[SerializeField]
		[ES3NonSerializable()]
		private TextureArrayCustomizationItemVariant_SO m_faceDetails;

		/// <summary>
		/// Eyebrows for this save.
		/// </summary>
		[SerializeField]
		[ES3NonSerializable()]
		private TextureArrayCustomizationItemVariant_SO m_eyebrows;

		/// <summary>
		/// The first color of the eyes.
		/// </summary>
		public Color m_eyeColor1 = Color.blue;
		/// <summary>
		/// The second color of the eyes.
		/// </summary>
		public Color m_eyeColor2 = Color.blue;

		/// <summary>
		/// Base hair color.
		/// </summary>
		[FormerlySerializedAs("m_hairBaseColor")]
		public Color m_baseHairColor;
		/// <summary>
		/// Second hair color.
		/// </summary>
		public Color m_secondHairColor;

		

		/// <summary>
		/// Hairstyle
		/// </summary>
		[SerializeField]
		[ES3NonSerializable()]
		private HairstyleCustomizationItemData m_hairstyle;

		/// <summary>
		/// Face stickers (face accessories)
		/// </summary>
		[SerializeField]
		[ES3NonSerializable()]
		private FaceAccessoryCustomizationItemVariant_SO m_faceAccessory;

		/// <summary>
		/// Glasses
		/// </summary>
		[SerializeField]
		[ES3NonSerializable()]
		private GlassesCustomizationItemVariant_SO m_glasses;

		/// <summary>
		/// Makeup
		/// </summary>
		[SerializeField]
		[ES3NonSerializable()]
		private TextureArrayCustomizationItemVariant_SO m_makeup;

		/// <summary>
		/// Torso clothing
		/// </summary>
		[SerializeField]
		[ES3NonSerializable()]
		private OutfitCustomizationItemVariant_SO m_torsoClothing;

		/// <summary>
		/// Wrist accessory
		/// </summary>
		[SerializeField]
		[ES3NonSerializable()]
		private OutfitCustomizationItemVariant_SO m_wristAccessory;

		/// <summary>
		/// Leg clothing
		/// </summary>
		[SerializeField]
		[ES3NonSerializable()]
		private OutfitCustomizationItemVariant_SO m_legClothing;

		/// <summary>
		/// Foot clothing
		/// </summary>
		[SerializeField]
		[ES3NonSerializable()]
		private OutfitCustomizationItemVariant_SO m_footClothing;

		/// <summary>
		/// Neck accessory
		/// </summary>
		[SerializeField]
		[ES3NonSerializable()]
		private OutfitCustomizationItemVariant_SO m_neckAccessory;

		//Serialized

		/// <summary>
		/// Body type key
		/// </summary>
		[SerializeField]
		[SerializationKey()]
		private string m_strBodyTypeData;

		/// <summary>
		/// Idle pose key
		/// </summary>
		[SerializeField]
		[SerializationKey()]
		private string m_strIdlePoseKey;

		/// <summary>
		/// Face style key
		/// </summary>
		[SerializeField]
		[SerializationKey()]
		private string m_strFaceKey;

		/// <summary>
		/// The key which we will use to look up the face to use for the facial expression we have relaxed on the avatar.
		/// </summary>
		[SerializeField]
		[SerializationKey()]
		private string m_strRestingFaceKey;

		/// <summary>
		/// Face details key
		/// </summary>
		[SerializeField]
		[SerializationKey()]
		private string m_strFaceDetailsKey;

		/// <summary>
		/// Eyebrows key
		/// </summary>
		[SerializeField]
		[SerializationKey()]
		private string m_strEyebrowsKey;

		/// <summary>
		/// Eyes key
		/// </summary>
		[SerializeField]
		[SerializationKey()]
		private string m_strEyesKey;

		/// <summary>
		/// Hair style key
		/// </summary>
		[SerializeField]
		[SerializationKey()]
		private string m_strHairstyleKey;

		/// <summary>
		/// Face accessory / face stickers
		/// </summary>
		[SerializeField]
		[SerializationKey()]
		private string m_strFaceAccessoryKey;
		
		/// <summary>
		/// Glasses key
		/// </summary>
		[SerializeField]
		[SerializationKey()]
		private string m_strGlassesKey;
		
		/// <summary>
		/// Makeup key
		/// </summary>
		[SerializeField]
		[SerializationKey()]
		private string m_strMakeupKey;
		
		/// <summary>
		/// Torso clothing key
		/// </summary>
		[SerializeField]
		[SerializationKey()]
		private string m_strTorsoClothingKey;
		
		/// <summary>
		/// Wrist accessory key
		/// </summary>
		[SerializeField]
		[SerializationKey()]
		private string m_strWristAccessoryKey;
		
		/// <summary>
		/// Leg clothing key
		/// </summary>
		[SerializeField]
		[SerializationKey()]
		private string m_strLegClothingKey;
		
		/// <summary>
		/// Foot clothing key
		/// </summary>
		[SerializeField]
		[SerializationKey()]
		private string m_strFootClothingKey;
		
		/// <summary>
		/// Neck accessory key
		/// </summary>
		[SerializeField]
		[SerializationKey()]
		private string m_strNeckAccessoryKey;

		//Properties to save us from having to call Addressable loads everywhere we might need to access these pieces.
		/// <summary>
		/// Body type customization data
		/// </summary>
		public BodyTypeCustomizationItemData BodyTypeData
		{
			get => m_bodyTypeData;
			set
			{
				if (value != m_bodyTypeData)
				{
					m_bodyTypeData = value;
					// The key is rewritten only when the reference changes, so the saved string
					// always matches the live object. Assigning null writes an empty key.
					SerializeScriptableObjectToKey(m_bodyTypeData, out m_strBodyTypeData);
				}
			}
		}

		/// <summary>
		/// Idle pose variant
		/// </summary>
		public IdlePoseCustomizationItemVariant_SO IdlePose
		{
			get => m_idlePose;
			set
			{
				if(value != m_idlePose)
				{
					m_idlePose = value;
					SerializeScriptableObjectToKey(m_idlePose, out m_strIdlePoseKey);
				}
			}
		}

		/// <summary>
		/// Face customization data
		/// </summary>
		public FaceCustomizationItemData Face
		{
			get => m_face;
			set
			{
				if (value != m_face)
				{
					m_face = value;
					SerializeScriptableObjectToKey(m_face, out m_strFaceKey);
				}
			}
		}

		/// <summary>
		/// Face customization data for our relaxed facial expression.
		/// </summary>
		public FacialExpressionCustomizationItemData RestingFace
		{
			get => m_restingFace;
			set
			{
				if (value != m_restingFace)
				{
					m_restingFace = value;
					SerializeScriptableObjectToKey(m_restingFace, out m_strRestingFaceKey);
				}
			}
		}

		/// <summary>
		/// Face details customization data
		/// </summary>
		public TextureArrayCustomizationItemVariant_SO FaceDetails
		{
			get => m_faceDetails;
			set
			{
				if (value != m_faceDetails)
				{
					m_faceDetails = value;
					SerializeScriptableObjectToKey(m_faceDetails, out m_strFaceDetailsKey);
				}
			}
		}

		/// <summary>
		/// Eyebrows customization data
		/// </summary>
		public TextureArrayCustomizationItemVariant_SO Eyebrows
		{
			get => m_eyebrows;
			set
			{
				if (value != m_eyebrows)
				{
					m_eyebrows = value;
					SerializeScriptableObjectToKey(m_eyebrows, out m_strEyebrowsKey);
				}
			}
		}

		/// <summary>
		/// Hairstyle customization data
		/// </summary>
		public HairstyleCustomizationItemData Hairstyle
		{
			get => m_hairstyle;
			set
			{
				if (value != m_hairstyle)
				{
					m_hairstyle = value;
					SerializeScriptableObjectToKey(m_hairstyle, out m_strHairstyleKey);
				}
			}
		}

		/// <summary>
		/// Face accessory or Face sticker customization data
		/// </summary>
		public FaceAccessoryCustomizationItemVariant_SO FaceAccessory
		{
			get => m_faceAccessory;
			set
			{
				if (value != m_faceAccessory)
				{
					m_faceAccessory = value;
					SerializeScriptableObjectToKey(m_faceAccessory, out m_strFaceAccessoryKey);
				}
			}
		}

		/// <summary>
		/// Glasses customization data
		/// </summary>
		public GlassesCustomizationItemVariant_SO Glasses
		{
			get => m_glasses;
			set
			{
				if (value != m_glasses)
				{
					m_glasses = value;
					SerializeScriptableObjectToKey(m_glasses, out m_strGlassesKey);
				}
			}
		}

		/// <summary>
		/// Makeup customization data.
		/// </summary>
		public TextureArrayCustomizationItemVariant_SO Makeup
		{
			get => m_makeup;
			set
			{
				if (value != m_makeup)
				{
					m_makeup = value;
					SerializeScriptableObjectToKey(m_makeup, out m_strMakeupKey);
				}
			}
		}

		/// <summary>
		/// Torso clothing customization data
		/// </summary>
		public OutfitCustomizationItemVariant_SO TorsoClothing
		{
			get => m_torsoClothing;
			set
			{
				if (value != m_torsoClothing)
				{
					m_torsoClothing = value;
					SerializeScriptableObjectToKey(m_torsoClothing, out m_strTorsoClothingKey);
				}
			}
		}

		/// <summary>
		/// Wrist accessory customization data
		/// </summary>
		public OutfitCustomizationItemVariant_SO WristAccessory
		{
			get => m_wristAccessory;
			set
			{
				if (value != m_wristAccessory)
				{
					m_wristAccessory = value;
					SerializeScriptableObjectToKey(m_wristAccessory, out m_strWristAccessoryKey);
				}
			}
		}

		/// <summary>
		/// Leg clothing customization data
		/// </summary>
		public OutfitCustomizationItemVariant_SO LegClothing
		{
			get => m_legClothing;
			set
			{
				if (value != m_legClothing)
				{
					m_legClothing = value;
					SerializeScriptableObjectToKey(m_legClothing, out m_strLegClothingKey);
				}
			}
		}

		/// <summary>
		/// Foot clothing customization data
		/// </summary>
		public OutfitCustomizationItemVariant_SO FootClothing
		{
			get => m_footClothing;
			set
			{
				if (value != m_footClothing)
				{
					m_footClothing = value;
					SerializeScriptableObjectToKey(m_footClothing, out m_strFootClothingKey);
				}
			}
		}

		/// <summary>
		/// Neck accessory customization data
		/// </summary>
		public OutfitCustomizationItemVariant_SO NeckAccessory
		{
			get => m_neckAccessory;
			set
			{
				if (value != m_neckAccessory)
				{
					m_neckAccessory = value;
					SerializeScriptableObjectToKey(m_neckAccessory, out m_strNeckAccessoryKey);
				}
			}
		}

		/// <summary>
		/// Copies another save's look into this one. The name is copied only on request, and the
		/// creation time and the body and head multipliers are never copied.
		/// </summary>
		internal void Copy(CharacterCustomizationSaveData _copyFrom, bool _bCopyName)
		{
			if(_bCopyName)
			{
				m_strCharacterName = _copyFrom.m_strCharacterName;
			}

			//Page 1, Body Type
			m_bodyTypeData = _copyFrom.BodyTypeData;
			// The backing fields are written directly, skipping the per-property key update. The
			// keys are all rebuilt at the end instead.
			m_idlePose = _copyFrom.IdlePose;
			m_v2SkinColorSliderValues = _copyFrom.m_v2SkinColorSliderValues;
			m_v2RelativeBodySize = _copyFrom.m_v2RelativeBodySize;
			m_v2RelativeHeadSize = _copyFrom.m_v2RelativeHeadSize;

			//Page 2, Face
			m_face = _copyFrom.Face;
			m_restingFace = _copyFrom.RestingFace;
			// This reads the other save's field rather than its property, but both return the same
			// reference.
			m_eyebrows = _copyFrom.m_eyebrows;
			m_faceDetails = _copyFrom.FaceDetails;
			m_eyeColor1 = _copyFrom.m_eyeColor1;
			m_eyeColor2 = _copyFrom.m_eyeColor2;

			//Page 3, Hair
			m_baseHairColor = _copyFrom.m_baseHairColor;
			m_secondHairColor = _copyFrom.m_secondHairColor;
			m_hairstyle = _copyFrom.Hairstyle;

			//Page 4, Accessories
			m_faceAccessory = _copyFrom.FaceAccessory;
			m_glasses = _copyFrom.Glasses;
			m_makeup = _copyFrom.Makeup;

			//Page 5, Clothes
			m_torsoClothing = _copyFrom.TorsoClothing;
			m_wristAccessory = _copyFrom.WristAccessory;
			m_legClothing = _copyFrom.LegClothing;
			m_footClothing = _copyFrom.FootClothing;
			m_neckAccessory = _copyFrom.NeckAccessory;

			// This must follow the field copies. Without it the string keys would still describe
			// the previous look and would be saved that way.
			SerializeItemsToKeys();
		}

		/// <summary>
		/// Get an outfit customization item by a given outfit category.
		/// </summary>
		/// <param name="_eCategory">The category of outfit customization item fetch from the character.</param>
		/// <returns>The selected item, or null for the None category.</returns>
		internal OutfitCustomizationItemVariant_SO GetBodyStyleItemByCategory(BodyStyleCategory _eCategory)
		{
			// None deliberately yields no item. Any category not listed throws, so a new category
			// needs a case here.
			switch (_eCategory)
			{
				case BodyStyleCategory.TorsoClothing:
					return m_torsoClothing;
				case BodyStyleCategory.WristAccessory:
					return m_wristAccessory;
				case BodyStyleCategory.LegClothing:
					return m_legClothing;
				case BodyStyleCategory.FootClothing:
					return m_footClothing;
				case BodyStyleCategory.NeckAccessory:
					return m_neckAccessory;
				case BodyStyleCategory.None:
					return null;
				default:
					// Reached only for a category with no case above.
					throw new NotImplementedException();
			}
		}

		/// <inheritdoc/>
		public override string ToString()
		{
			// Used as the object's display name, so two saves with the same character name print
			// the same.
			return $"CharacterCustomizationSaveData_{m_strCharacterName}";
		}

		/// <inheritdoc/>
		public void OnAfterCustomDeserialize()
		{
			//Deserialize the AssetReferences, since we cannot store them natively in the save file.
			DeserializeCustomizationData();
		}

		/// <summary>
		/// Deserialize the customization data.
		/// </summary>
		private void DeserializeCustomizationData()
		{
			//Database is always preloaded.
			m_bodyTypeData = DeserializeCustomizationItem<BodyTypeCustomizationItemData>(m_strBodyTypeData);
			// Each key is resolved through the preloaded customization database. An empty key, or
			// one that resolves to the wrong type, leaves that slot null.
			m_idlePose = DeserializeCustomizationItem<IdlePoseCustomizationItemVariant_SO>(m_strIdlePoseKey);
			m_face = DeserializeCustomizationItem<FaceCustomizationItemData>(m_strFaceKey);
			m_restingFace = DeserializeCustomizationItem<FacialExpressionCustomizationItemData>(m_strRestingFaceKey);
			m_faceDetails = DeserializeCustomizationItem<TextureArrayCustomizationItemVariant_SO>(m_strFaceDetailsKey);
			m_eyebrows = DeserializeCustomizationItem<TextureArrayCustomizationItemVariant_SO>(m_strEyebrowsKey);
			m_faceAccessory = DeserializeCustomizationItem<FaceAccessoryCustomizationItemVariant_SO>(m_strFaceAccessoryKey);
			m_hairstyle = DeserializeCustomizationItem<HairstyleCustomizationItemData>(m_strHairstyleKey);
			m_glasses = DeserializeCustomizationItem<GlassesCustomizationItemVariant_SO>(m_strGlassesKey);
			m_makeup = DeserializeCustomizationItem<TextureArrayCustomizationItemVariant_SO>(m_strMakeupKey);
			m_torsoClothing = DeserializeCustomizationItem<OutfitCustomizationItemVariant_SO>(m_strTorsoClothingKey);
			m_wristAccessory = DeserializeCustomizationItem<OutfitCustomizationItemVariant_SO>(m_strWristAccessoryKey);
			m_legClothing = DeserializeCustomizationItem<OutfitCustomizationItemVariant_SO>(m_strLegClothingKey);
			m_footClothing = DeserializeCustomizationItem<OutfitCustomizationItemVariant_SO>(m_strFootClothingKey);
			m_neckAccessory = DeserializeCustomizationItem<OutfitCustomizationItemVariant_SO>(m_strNeckAccessoryKey);
		}

		/// <summary>
		/// Common method for deserializing a customization item.
		/// </summary>
		/// <typeparam name="T">The kind of scriptable object item we are deserializing.</typeparam>
		/// <param name="_strKey">Key of the item in the customization database.</param>
		/// <returns>The loaded item, or null if the key is empty or the item is not of the given type.</returns>
		private T DeserializeCustomizationItem<T>(string _strKey) where T : ScriptableObject
		{
			// An empty key is what SerializeScriptableObjectToKey writes for an empty slot, so it
			// restores as null without a database lookup.
			if (string.IsNullOrEmpty(_strKey))
			{
				return null;
			}

			// This assumes the customization database is already loaded. It is not checked here.
			ScriptableObject scriptableObject = GameDatabaseLoader.GetLoadedDatabase(Database.ScriptableObjectDatabaseType.CharacterCustomization).GetScriptableObject(_strKey);
			// The "as" cast gives null instead of throwing when the stored guid points to a
			// different item type.
			return scriptableObject as T;
		}

		/// <inheritdoc/>
		public void OnBeforeCustomSerialize()
		{
			// NOTE: Bump when breaking change.
			// Changes:
			// - Removed face details asset references.
			m_iSaveFileVersion = 1;
		}

		/// <summary>
		/// Once our items are modified, serialize them.
		/// </summary>
		private void SerializeItemsToKeys()
		{
			// NOTE: Bump when breaking change.
			// Changes:
			// - Removed face details asset references.
			m_iSaveFileVersion = 1;

			//Serialize them to easily transferable strings, because SOs don't know their own asset refs at runtime.
			SerializeScriptableObjectToKey(m_face, out m_strFaceKey);
			// The order does not matter here, because each key depends only on its own field.
			SerializeScriptableObjectToKey(m_restingFace, out m_strRestingFaceKey);
			SerializeScriptableObjectToKey(m_faceDetails, out m_strFaceDetailsKey);
			SerializeScriptableObjectToKey(m_eyebrows, out m_strEyebrowsKey);
			SerializeScriptableObjectToKey(m_bodyTypeData, out m_strBodyTypeData);
			SerializeScriptableObjectToKey(m_idlePose, out m_strIdlePoseKey);
			SerializeScriptableObjectToKey(m_faceAccessory, out m_strFaceAccessoryKey);
			SerializeScriptableObjectToKey(m_hairstyle, out m_strHairstyleKey);
			SerializeScriptableObjectToKey(m_glasses, out m_strGlassesKey);
			SerializeScriptableObjectToKey(m_makeup, out m_strMakeupKey);
			SerializeScriptableObjectToKey(m_torsoClothing, out m_strTorsoClothingKey);
			SerializeScriptableObjectToKey(m_wristAccessory, out m_strWristAccessoryKey);
			SerializeScriptableObjectToKey(m_legClothing, out m_strLegClothingKey);
			SerializeScriptableObjectToKey(m_footClothing, out m_strFootClothingKey);
			SerializeScriptableObjectToKey(m_neckAccessory, out m_strNeckAccessoryKey);
		}

		/// <summary>
		/// Common method for serializing a scriptable object to a string key.
		/// </summary>
		/// <typeparam name="T">The kind of ScriptableObject we are going to serialize.</typeparam>
		/// <param name="_scriptableObject">The SO to serialize.</param>
		/// <param name="r_strKey">Out key.</param>
		private static void SerializeScriptableObjectToKey<T>(T _scriptableObject, out string r_strKey) where T : ScriptableObject, IAssetGuidProvider
		{
			// Unity's overloaded equality also treats a destroyed object as null here, so its key
			// becomes empty.
			if (_scriptableObject == null)
			{
				r_strKey = string.Empty;
				return;
			}

			// The saved value is only the item's guid, which is the same key
			// DeserializeCustomizationItem looks up in the database.
			r_strKey = _scriptableObject.strGuid;
		}
	}
}
