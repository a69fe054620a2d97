/*
 * Builds every asset the character creator needs as in-memory objects, in one constructor run:
 * item variants and pieces, the item container, the customization database, default looks,
 * rewards, apparel sets and the character, library, slot and avatar prefabs. Each small factory
 * method creates one object and registers its prefab or icon under a key that strGuidOf derives
 * from a name. It then hands the object back so the constructor can wire it into containers
 * through Set. Variant and Piece also append to m_liDatabaseEntries, which the constructor turns
 * into the database, so every item must exist before that step. Instance makes the whole build
 * happen once, on first access.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using ELLEDEX.Achievements;
using ELLEDEX.Audio;
using ELLEDEX.CharacterCreation.Character;
using ELLEDEX.CharacterCreation.CharacterLibrary;
using ELLEDEX.CharacterCreation.Items;
using ELLEDEX.Database;
using ELLEDEX.Loca;
using HighlightPlus;
using LB_Utility.Unity;
using MagicaCloth;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;

namespace ELLEDEX.CharacterCreation.Host
{
	/// <summary>
	/// The game's content as a build would hold it: item assets, prefabs, default looks and the
	/// customization database, all registered in the Addressables catalog. Art is a blank
	/// placeholder. Built once per process, before any scene exists, so every object here is an
	/// asset and gets no lifecycle messages.
	/// </summary>
	internal sealed class GameAssets
	{
		#region Constants
		/// <summary>
		/// Layer of the library character's pointer collider. HostSession turns it into the mask 1
		/// &lt;&lt; 8 = 256 for its pointer tests, so both sides must keep using this one constant.
		/// </summary>
		internal const int c_iLibraryCharacterLayer = 8;
		#endregion Constants

		#region Member Fields
		private static GameAssets s_instance;
		/// <summary>
		/// Created on first access and kept from then on, so every session sees the same asset
		/// objects and the same registered keys.
		/// </summary>
		internal static GameAssets Instance => s_instance ??= new GameAssets();

		/// <summary>
		/// Collects every variant and piece in creation order. It is read once, when the database
		/// is built, so entries added after that step would not reach the database.
		/// </summary>
		private readonly List<ScriptableObject> m_liDatabaseEntries = new List<ScriptableObject>();
		/// <summary>
		/// One skin material and one cloth material; BuildOutfit gives these same two instances to
		/// the renderer of every outfit.
		/// </summary>
		private readonly Material m_skinMaterial = new Material(Shader.Find("Character/Skin")) { name = "Skin" };
		private readonly Material m_clothMaterial = new Material(Shader.Find("Character/Cloth")) { name = "Cloth" };

		internal CharacterCustomizationItemContainer Items { get; }
		internal CharacterCustomizatonDatabase Database { get; }
		internal CharacterLibraryDefaultConfigContainer DefaultConfigContainer { get; }
		internal CharacterCustomizationSaveData DefaultConfigurationMale { get; }
		internal CharacterCustomizationSaveData DefaultConfigurationFemale { get; }
		internal AudioConstants AudioConstants { get; }
		internal CustomizableLibraryCharacter LibraryCharacterPrefab { get; }
		internal CustomizableCharacter CharacterMalePrefab { get; }
		internal CustomizableCharacter CharacterFemalePrefab { get; }
		internal CharacterLibrarySlot LibrarySlotPrefab { get; }
		/// <summary>
		/// Catalog key of the avatar prefab, the strGuidOf value of "Avatar". HostSession
		/// instantiates it by this key once a character is chosen.
		/// </summary>
		internal string strAvatarKey { get; }
		/// <summary>
		/// Filled by the constructor. HostSession looks rewards up by their localized name and
		/// apparel sets by asset name.
		/// </summary>
		internal List<CustomizationItemAchievementReward_SO> liRewards { get; } = new List<CustomizationItemAchievementReward_SO>();
		internal List<CharacterCustomizationApparelSet> liApparelSets { get; } = new List<CharacterCustomizationApparelSet>();
		#endregion Member Fields

		#region Building
		/// <summary>
		/// The steps run in a fixed order. Items come first, because everything later refers to
		/// them. The database is then built from the entries gathered so far. Looks, rewards and
		/// sets follow, and they only reuse existing items. Prefabs come last.
		/// </summary>
		private GameAssets()
		{
			// A 4x4 grid of skin colours. Pixel (x, y) gets red 0.35 + 0.2x, green 0.25 + 0.15y
			// and blue 0.2 + 0.1x. So (0, 0) is (0.35, 0.25, 0.2) and (3, 3) is (0.95, 0.7, 0.5),
			// with red and blue rising together along x.
			Texture2D skinColorTexture = new Texture2D(4, 4) { name = "SkinColors" };
			for (int x = 0; x < 4; x++)
			{
				for (int y = 0; y < 4; y++)
				{
					skinColorTexture.SetPixel(x, y, new Color(0.35f + x * 0.2f, 0.25f + y * 0.15f, 0.2f + x * 0.1f));
				}
			}

			// Body base
			BodyTypeCustomizationItemData male = Variant<BodyTypeCustomizationItemData>("Male").Set("m_eBodyType", BodyType.Male);
			BodyTypeCustomizationItemData female = Variant<BodyTypeCustomizationItemData>("Female").Set("m_eBodyType", BodyType.Female);
			// Each pose pairs a name with a creator animator state, and that state name must match
			// a state that BuildCharacter adds. Shy has no state name and is marked gendered, so
			// it also gets a separate female preview icon.
			IdlePoseCustomizationItemVariant_SO[] arIdlePoses =
			{
				IdlePose("Relaxed", "IdleRelaxed"),
				IdlePose("Confident", "IdleConfident"),
				IdlePose("Shy", null).Set("m_bIsGendered", true).Set("m_previewIconFemaleRef", new AssetReferenceSprite(strIcon("Shy Female"))),
			};

			// Head base
			FaceCustomizationItemData[] arFaces = { Face("Round", "Calm", "Smile"), Face("Sharp", "Calm", "Smirk") };
			// Each Face call above makes its expression variants before the face variant itself,
			// so "Round Calm" and "Round Smile" enter the database ahead of "Round". A
			// texture-array variant is a layer index: "No Details" and "Thin Brows" both use index
			// 0, each of its own array.
			TextureArrayCustomizationItemVariant_SO noDetails = TextureArray("No Details", 0);
			TextureArrayCustomizationItemVariant_SO lightFreckles = TextureArray("Light Freckles", 1);
			// Pieces group variants under one grid entry. noDetails and lightFreckles stay as
			// named locals because the default looks pick them directly.
			TextureArrayCustomizationItemPiece_SO[] arFaceDetails =
			{
				Piece<TextureArrayCustomizationItemPiece_SO, TextureArrayCustomizationItemVariant_SO>("Clean Skin", noDetails),
				Piece<TextureArrayCustomizationItemPiece_SO, TextureArrayCustomizationItemVariant_SO>("Freckles", lightFreckles, TextureArray("Dense Freckles", 2)),
			};
			// Eyebrows are bare variants with no piece around them, so the host's GetGridItems
			// returns them without a piece level.
			TextureArrayCustomizationItemVariant_SO[] arEyebrows = { TextureArray("Thin Brows", 0), TextureArray("Bold Brows", 1) };

			// Head style
			HairstyleCustomizationItemData[] arHairstyles =
			{
				Hairstyle("Short Hair"), Hairstyle("Long Hair"),
				Hairstyle("Mohawk", CustomizationPieceType.Basic, CustomizationStyleTag.Rebellious),
			};
			// The Lip Ring is the third variant of Piercings. The Rebel Set below picks it by
			// index 2, so reordering these accessories changes that set.
			FaceAccessoryCustomizationItemPiece_SO[] arFaceAccessories =
			{
				Piece<FaceAccessoryCustomizationItemPiece_SO, FaceAccessoryCustomizationItemVariant_SO>("Piercings",
					FaceAccessory("Ear Stud", FaceAccessoryCustomizationItemVariant_SO.ParentBone.EarLeft),
					FaceAccessory("Nose Ring", FaceAccessoryCustomizationItemVariant_SO.ParentBone.NoseMid),
					FaceAccessory("Lip Ring", FaceAccessoryCustomizationItemVariant_SO.ParentBone.LipLower, CustomizationPieceType.Special, CustomizationStyleTag.Rebellious | CustomizationStyleTag.Dark)),
			};
			// Star Glasses is the only Promotion item in the whole build.
			GlassesCustomizationItemPiece_SO[] arGlasses =
			{
				Piece<GlassesCustomizationItemPiece_SO, GlassesCustomizationItemVariant_SO>("Glasses",
					Glasses("Round Glasses"), Glasses("Square Glasses"), Glasses("Star Glasses", CustomizationPieceType.Promotion)),
			};
			// Kept as locals because the default looks choose these two directly.
			TextureArrayCustomizationItemVariant_SO noMakeup = TextureArray("No Makeup", 0);
			TextureArrayCustomizationItemVariant_SO eyeliner = TextureArray("Eyeliner", 1);
			TextureArrayCustomizationItemPiece_SO[] arMakeup =
			{
				Piece<TextureArrayCustomizationItemPiece_SO, TextureArrayCustomizationItemVariant_SO>("Makeup", noMakeup, eyeliner),
			};

			// Body style, with the occlusion pairs that GetOccludeesList and GetOccludedByList offer.
			BodyStyleCategory[] arNone = new BodyStyleCategory[0];
			// Each outfit names its own category, the categories it occludes and the categories
			// that occlude it. The hoodie occludes neck, leg and wrist clothing. Jeans and shorts
			// are occluded by torso clothing and have an occluded visual. The scarf is also
			// occluded by torso clothing but has no such visual.
			BodyStyleCategory[] arByTorso = { BodyStyleCategory.TorsoClothing };
			OutfitCustomizationItemVariant_SO tShirt = Outfit("T-Shirt", BodyStyleCategory.TorsoClothing, new[] { BodyStyleCategory.LegClothing }, arNone);
			OutfitCustomizationItemVariant_SO hoodie = Outfit("Hoodie", BodyStyleCategory.TorsoClothing, new[] { BodyStyleCategory.NeckAccessory, BodyStyleCategory.LegClothing, BodyStyleCategory.WristAccessory }, arNone);
			// The uniform is the only gendered outfit, so it alone gets a female prefab and a
			// female icon. Its piece is marked gendered as well when the container is filled.
			OutfitCustomizationItemVariant_SO uniform = Outfit("Uniform", BodyStyleCategory.TorsoClothing, arNone, arNone, _bGendered: true);
			OutfitCustomizationItemVariant_SO leatherJacket = Outfit("Leather Jacket", BodyStyleCategory.TorsoClothing, new[] { BodyStyleCategory.NeckAccessory }, arNone, CustomizationPieceType.Basic, CustomizationStyleTag.Rebellious | CustomizationStyleTag.Dark);
			OutfitCustomizationItemVariant_SO jeans = Outfit("Jeans", BodyStyleCategory.LegClothing, new[] { BodyStyleCategory.FootClothing }, arByTorso, _bOccludedVisual: true);
			OutfitCustomizationItemVariant_SO shorts = Outfit("Shorts", BodyStyleCategory.LegClothing, arNone, arByTorso, _bOccludedVisual: true);
			OutfitCustomizationItemVariant_SO sneakers = Outfit("Sneakers", BodyStyleCategory.FootClothing, arNone, new[] { BodyStyleCategory.LegClothing }, _bOccludedVisual: true);
			OutfitCustomizationItemVariant_SO boots = Outfit("Boots", BodyStyleCategory.FootClothing, arNone, new[] { BodyStyleCategory.LegClothing }, _bOccludedVisual: true);
			// Sneakers, boots and rocket boots are all occluded by leg clothing, but only the
			// first two carry an occluded visual.
			OutfitCustomizationItemVariant_SO rocketBoots = Outfit("Rocket Boots", BodyStyleCategory.FootClothing, arNone, new[] { BodyStyleCategory.LegClothing }, CustomizationPieceType.Special, CustomizationStyleTag.Fantastic);
			OutfitCustomizationItemVariant_SO watch = Outfit("Watch", BodyStyleCategory.WristAccessory, arNone, arByTorso);
			OutfitCustomizationItemVariant_SO bracelet = Outfit("Bracelet", BodyStyleCategory.WristAccessory, arNone, arByTorso);
			OutfitCustomizationItemVariant_SO scarf = Outfit("Scarf", BodyStyleCategory.NeckAccessory, arNone, arByTorso);
			OutfitCustomizationItemVariant_SO bowTie = Outfit("Bow Tie", BodyStyleCategory.NeckAccessory, arNone, arByTorso, CustomizationPieceType.Basic, CustomizationStyleTag.Formal | CustomizationStyleTag.Nerdy);

			// The container is filled field by field through Set. All outfit pieces are built
			// inline in these arguments, and that still happens before the database is built, so
			// they enter it too.
			Items = ScriptableObject.CreateInstance<CharacterCustomizationItemContainer>();
			Items.name = "CharacterCustomizationItems_Main";
			Items.Set("m_arBodyTypes", new[] { male, female })
				.Set("m_arIdlePoses", arIdlePoses)
				.Set("m_skinColorTexture", skinColorTexture)
				.Set("m_arFaces", arFaces)
				.Set("m_arFaceDetails", arFaceDetails)
				.Set("m_arEyebrows", arEyebrows)
				.Set("m_arHairstyles", arHairstyles)
				.Set("m_arFaceAccessories", arFaceAccessories)
				.Set("m_arGlasses", arGlasses)
				.Set("m_arMakeup", arMakeup)
				.Set("m_arTorsoClothing", new[] { OutfitPiece("Tops", tShirt, hoodie, leatherJacket), OutfitPiece("Uniforms", uniform).Set("m_bIsGendered", true).Set("m_previewIconFemaleRef", new AssetReferenceSprite(strIcon("Uniforms Female"))) })
				.Set("m_arLegClothing", new[] { OutfitPiece("Trousers", jeans, shorts) })
				.Set("m_arFootClothing", new[] { OutfitPiece("Shoes", sneakers, boots, rocketBoots) })
				.Set("m_arWristAccessories", new[] { OutfitPiece("Wristwear", watch, bracelet) })
				.Set("m_arNeckAccessories", new[] { OutfitPiece("Neckwear", scarf, bowTie) });

			// Holds exactly the Variant and Piece results made up to here. It is registered under
			// the enum member's name rather than under a strGuidOf key.
			Database = ScriptableObject.CreateInstance<CharacterCustomizatonDatabase>();
			Database.name = "CharacterCustomizationDatabase";
			Database.Set("m_arScriptableObjects", m_liDatabaseEntries.ToArray());
			Addressables.AddToCatalog(nameof(ScriptableObjectDatabaseType.CharacterCustomization), Database);

			// Default looks
			DefaultConfigurationMale = Look("Default Male", male, arIdlePoses[0], arFaces[0], noDetails, arEyebrows[0], arHairstyles[0], noMakeup, tShirt, jeans, sneakers);
			// Look takes a face's first resting face, so every face used here needs at least one.
			// The default female look wears the gendered uniform.
			DefaultConfigurationFemale = Look("Default Female", female, arIdlePoses[1], arFaces[1], noDetails, arEyebrows[1], arHairstyles[1], noMakeup, uniform, shorts, boots);
			// Each body type's list starts with its default look and adds one alternative.
			DefaultConfigContainer = ScriptableObject.CreateInstance<CharacterLibraryDefaultConfigContainer>();
			DefaultConfigContainer.Set("m_arMaleDefaultConfigs", new[] { DefaultConfigurationMale, Look("Sporty Male", male, arIdlePoses[1], arFaces[1], lightFreckles, arEyebrows[1], arHairstyles[1], noMakeup, hoodie, shorts, sneakers) })
				.Set("m_arFemaleDefaultConfigs", new[] { DefaultConfigurationFemale, Look("Casual Female", female, arIdlePoses[0], arFaces[0], noDetails, arEyebrows[0], arHairstyles[0], eyeliner, tShirt, jeans, sneakers) });

			// Rewards and sets
			CustomizationItemAchievementReward_SO reward = ScriptableObject.CreateInstance<CustomizationItemAchievementReward_SO>();
			// The reward's items refer to variants through their strGuid, so they resolve to the
			// same objects the database holds. Its name is a localized string from the
			// "Achievements" table.
			reward.name = "AchievementReward_ApparelSet_Rebel";
			reward.Set("m_name", new CustomLocalizedString(new LocalizedString("Achievements", "Rebel Reward")))
				.Set("m_arItems", Array.ConvertAll(new CharacterCustomizationItemVariant_SO[] { leatherJacket, arHairstyles[2] }, x => new CustomizationItemVariantAssetReference(x.strGuid)));
			liRewards.Add(reward);
			// The two sets share the leather jacket and the mohawk; only "Rebel Set" adds the lip
			// ring.
			liApparelSets.Add(ApparelSet("Rebel Set", leatherJacket, arHairstyles[2], (CharacterCustomizationItemVariant_SO)arFaceAccessories[0].arItemVariants[2]));
			liApparelSets.Add(ApparelSet("Rebel Basics", leatherJacket, arHairstyles[2]));

			// Only the teleport-leave sound is filled in.
			AudioConstants = ScriptableObject.CreateInstance<AudioConstants>().Set("m_playerTeleportLeaveSfx", new AudioClip { name = "Teleport Leave" });

			// Prefabs
			CharacterMalePrefab = BuildCharacter("CharacterMale", "Male");
			CharacterFemalePrefab = BuildCharacter("CharacterFemale", "Female");
			// The library character and the avatar each build a character of their own with the
			// male collider suffix, separate from CharacterMalePrefab.
			LibraryCharacterPrefab = BuildLibraryCharacter();
			LibrarySlotPrefab = new GameObject("LibrarySlot").AddComponent<CharacterLibrarySlot>();
			// Registered last. The avatar is the only prefab that is kept as a catalog key rather
			// than held as a property.
			strAvatarKey = strRegister("Avatar", BuildAvatar());
		}
		#endregion Building

		#region Items
		/// <summary>
		/// Hashes the UTF-8 bytes of the name with MD5 into 16 bytes, forms a Guid and formats it
		/// as 32 hex digits without hyphens. The same name always gives the same key, which is how
		/// HostSession computes scene keys from names. Strings that would otherwise repeat, such as
		/// a variant and its icon, are kept apart by prefixes like "Icon ".
		/// </summary>
		internal static string strGuidOf(string _strName) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(_strName))).ToString("N");

		private static string strRegister(string _strName, UnityEngine.Object _asset)
		{
			// The key is returned so that callers can wrap it in an asset reference.
			string strGuid = strGuidOf(_strName);
			Addressables.AddToCatalog(strGuid, _asset);
			return strGuid;
		}

		/// <summary>
		/// A placeholder sprite registered under strGuidOf("Icon " + name). Its name carries the
		/// same prefix, and that name is what the host prints as the icon.
		/// </summary>
		private static string strIcon(string _strName) => strRegister("Icon " + _strName, new Sprite { name = "Icon " + _strName });

		/// <summary>
		/// With the default arguments an item is of type Default with the Stylish tag. Each variant
		/// gets a guid hashed from its display name and a preview icon, and is appended to the
		/// database entries. Two variants sharing a name would therefore share a guid.
		/// </summary>
		private T Variant<T>(string _strName, CustomizationPieceType _eType = CustomizationPieceType.Default, CustomizationStyleTag _eStyleTags = CustomizationStyleTag.Stylish) where T : CharacterCustomizationItemVariant_SO
		{
			T variant = ScriptableObject.CreateInstance<T>();
			variant.name = _strName;
			variant.strGuid = strGuidOf(_strName);
			variant.Set("m_strName", _strName).Set("m_eType", _eType).Set("m_eStyleTags", _eStyleTags).Set("m_previewIconRef", new AssetReferenceSprite(strIcon(_strName)));
			m_liDatabaseEntries.Add(variant);
			return variant;
		}

		/// <summary>
		/// The piece's guid hashes the name plus " Piece", while its icon key uses the bare name. A
		/// piece therefore gets a different guid from any variant with the same name.
		/// </summary>
		private TPiece Piece<TPiece, TVariant>(string _strName, params TVariant[] _arVariants) where TPiece : GenericCharacterCustomizationItemPiece_SO<TVariant> where TVariant : CharacterCustomizationItemVariant_SO
		{
			TPiece piece = ScriptableObject.CreateInstance<TPiece>();
			piece.name = _strName;
			piece.strGuid = strGuidOf(_strName + " Piece");
			piece.Set("m_strName", _strName).Set("m_iconRef", new AssetReferenceSprite(strIcon(_strName))).Set("m_arItemVariants", _arVariants);
			m_liDatabaseEntries.Add(piece);
			return piece;
		}

		/// <summary>
		/// Outfit pieces need no extra fields, so this only fixes the type arguments.
		/// </summary>
		private OutfitCustomizationItemPiece_SO OutfitPiece(string _strName, params OutfitCustomizationItemVariant_SO[] _arVariants) => Piece<OutfitCustomizationItemPiece_SO, OutfitCustomizationItemVariant_SO>(_strName, _arVariants);

		/// <summary>
		/// Three clips per pose, named from the pose name, such as "Idle_Relaxed_Creator". The
		/// state name links the pose to a state in BuildCharacter's controller.
		/// </summary>
		private IdlePoseCustomizationItemVariant_SO IdlePose(string _strName, string _strStateName)
		{
			return Variant<IdlePoseCustomizationItemVariant_SO>(_strName)
				.Set("m_animClipIngame", Clip($"Idle_{_strName}_Ingame"))
				.Set("m_animClipIngameNoWand", Clip($"Idle_{_strName}_Ingame_NoWand"))
				.Set("m_animClipCharacterCreator", Clip($"Idle_{_strName}_Creator"))
				.Set("m_strCreatorAnimationStateName", _strStateName);
		}

		/// <summary>
		/// Builds one base controller with a Neutral state. Each expression becomes an override
		/// that swaps the neutral clip for its own, so "Round Smile" plays Face_Round_Smile where
		/// the bare controller plays Face_Round_Neutral.
		/// </summary>
		private FaceCustomizationItemData Face(string _strName, params string[] _arExpressions)
		{
			RuntimeAnimatorController faceController = new RuntimeAnimatorController { name = $"Face_{_strName}_Controller" };
			AnimationClip neutralClip = Clip($"Face_{_strName}_Neutral");
			faceController.AddState("Neutral", neutralClip);
			FacialExpressionCustomizationItemData[] arRestingFaces = Array.ConvertAll(_arExpressions, strExpression =>
			{
				AnimatorOverrideController expressionOverride = new AnimatorOverrideController(faceController) { name = $"Face_{_strName}_{strExpression}" };
				expressionOverride[neutralClip] = Clip($"Face_{_strName}_{strExpression}");
				return Variant<FacialExpressionCustomizationItemData>($"{_strName} {strExpression}").Set("m_animatorOverride", expressionOverride);
			});
			// The face prefab is registered under strGuidOf("Face_" + name), and the face variant
			// refers to it through that key.
			string strFaceKey = strRegister($"Face_{_strName}", BuildFace($"Face_{_strName}", faceController));
			return Variant<FaceCustomizationItemData>(_strName).Set("m_faceRef", new CustomizableFaceAssetReference(strFaceKey)).Set("m_arRestingFaces", arRestingFaces);
		}

		private TextureArrayCustomizationItemVariant_SO TextureArray(string _strName, int _iIndex) => Variant<TextureArrayCustomizationItemVariant_SO>(_strName).Set("m_iTextureArrayIndex", _iIndex);

		/// <summary>
		/// The hair prefab has a skinned renderer and one bone cloth on a child object, and is
		/// registered as Hair_&lt;name&gt;. The extra 1x1 texture is named Shaved_&lt;name&gt;.
		/// </summary>
		private HairstyleCustomizationItemData Hairstyle(string _strName, CustomizationPieceType _eType = CustomizationPieceType.Default, CustomizationStyleTag _eStyleTags = CustomizationStyleTag.Stylish)
		{
			GameObject goHair = new GameObject($"Hair_{_strName}");
			SkinnedMeshRenderer hairRenderer = goHair.AddComponent<SkinnedMeshRenderer>();
			MagicaBoneCloth boneCloth = new GameObject("HairCloth").AddComponent<MagicaBoneCloth>();
			boneCloth.transform.SetParent(goHair.transform, false);
			goHair.AddComponent<HairCustomizationItem>().Set("m_hairRenderer", hairRenderer).Set("m_arMagicaBoneCloths", new[] { boneCloth });
			return Variant<HairstyleCustomizationItemData>(_strName, _eType, _eStyleTags)
				.Set("p_hairstyleRef", new HairCustomizationItemReference(strRegister($"Hair_{_strName}", goHair)))
				.Set("m_skinTexture", new Texture2D(1, 1) { name = $"Shaved_{_strName}" });
		}

		/// <summary>
		/// Each accessory has one prefab attached at the given face bone. BuildFace creates a
		/// transform for every bone name used here.
		/// </summary>
		private FaceAccessoryCustomizationItemVariant_SO FaceAccessory(string _strName, FaceAccessoryCustomizationItemVariant_SO.ParentBone _eParentBone, CustomizationPieceType _eType = CustomizationPieceType.Default, CustomizationStyleTag _eStyleTags = CustomizationStyleTag.Stylish)
		{
			FaceAccessoryCustomizationItemVariant_SO.AccessoryBoneData accessoryBoneData = new FaceAccessoryCustomizationItemVariant_SO.AccessoryBoneData()
				.Set("p_prefabRef", new AssetReferenceGameObject(strRegister($"Accessory_{_strName}", new GameObject($"Accessory_{_strName}"))))
				.Set("m_eParentBone", _eParentBone);
			return Variant<FaceAccessoryCustomizationItemVariant_SO>(_strName, _eType, _eStyleTags).Set("m_arAccessoryDatas", new[] { accessoryBoneData });
		}

		/// <summary>
		/// The glasses prefab is an empty GameObject registered as Glasses_&lt;name&gt;.
		/// </summary>
		private GlassesCustomizationItemVariant_SO Glasses(string _strName, CustomizationPieceType _eType = CustomizationPieceType.Default)
		{
			return Variant<GlassesCustomizationItemVariant_SO>(_strName, _eType).Set("m_glassesRef", new AssetReferenceGameObject(strRegister($"Glasses_{_strName}", new GameObject($"Glasses_{_strName}"))));
		}

		/// <summary>
		/// An outfit with its prefab, and a second "tucked" prefab where it has an occluded visual;
		/// without one, an occluded outfit is taken off.
		/// </summary>
		private OutfitCustomizationItemVariant_SO Outfit(string _strName, BodyStyleCategory _eCategory, BodyStyleCategory[] _arOccludees, BodyStyleCategory[] _arOccludedBy,
			CustomizationPieceType _eType = CustomizationPieceType.Default, CustomizationStyleTag _eStyleTags = CustomizationStyleTag.Stylish, bool _bGendered = false, bool _bOccludedVisual = false)
		{
			// Only torso clothing gets cloth on its main prefab. For the uniform, the keys are
			// Outfit_Uniform and Outfit_Uniform_Female, and both have cloth. An occluded visual
			// such as Outfit_Jeans_Occluded never has cloth.
			OutfitCustomizationItemVariant_SO outfit = Variant<OutfitCustomizationItemVariant_SO>(_strName, _eType, _eStyleTags)
				.Set("m_eOcclusionOutfitType", _eCategory)
				.Set("m_arOccludees", _arOccludees)
				.Set("m_arOccludedBy", _arOccludedBy)
				.Set("m_bIsGendered", _bGendered)
				.Set("p_itemRef", OutfitReference($"Outfit_{_strName}", _eCategory == BodyStyleCategory.TorsoClothing));
			if (_bGendered)
			{
				outfit.Set("p_itemFemaleRef", OutfitReference($"Outfit_{_strName}_Female", true))
					.Set("m_previewIconFemaleRef", new AssetReferenceSprite(strIcon(_strName + " Female")));
			}
			if (_bOccludedVisual)
			{
				outfit.Set("p_itemOccludedRef", OutfitReference($"Outfit_{_strName}_Occluded", false));
			}
			return outfit;
		}

		/// <summary>
		/// Builds the prefab, registers it under strGuidOf of the same name, and wraps the key in a
		/// reference.
		/// </summary>
		private OutfitCustomizationItemAssetReference OutfitReference(string _strName, bool _bWithCloth) => new OutfitCustomizationItemAssetReference(strRegister(_strName, BuildOutfit(_strName, _bWithCloth)));

		/// <summary>
		/// Assigns body, pose, face, details, eyebrows, hair, makeup, torso, legs and feet. Face
		/// accessory, glasses, wrist and neck are not assigned here. Both hair colours get the same
		/// brown, (0.3, 0.2, 0.1).
		/// </summary>
		private CharacterCustomizationSaveData Look(string _strName, BodyTypeCustomizationItemData _bodyType, IdlePoseCustomizationItemVariant_SO _idlePose, FaceCustomizationItemData _face,
			TextureArrayCustomizationItemVariant_SO _faceDetails, TextureArrayCustomizationItemVariant_SO _eyebrows, HairstyleCustomizationItemData _hairstyle, TextureArrayCustomizationItemVariant_SO _makeup,
			OutfitCustomizationItemVariant_SO _torso, OutfitCustomizationItemVariant_SO _legs, OutfitCustomizationItemVariant_SO _feet)
		{
			CharacterCustomizationSaveData look = ScriptableObject.CreateInstance<CharacterCustomizationSaveData>();
			look.name = _strName;
			look.BodyTypeData = _bodyType;
			look.IdlePose = _idlePose;
			look.Face = _face;
			// Throws if the face has no resting faces.
			look.RestingFace = _face.arRestingFaces[0];
			look.FaceDetails = _faceDetails;
			look.Eyebrows = _eyebrows;
			look.Hairstyle = _hairstyle;
			look.Makeup = _makeup;
			look.TorsoClothing = _torso;
			look.LegClothing = _legs;
			look.FootClothing = _feet;
			look.m_baseHairColor = look.m_secondHairColor = new Color(0.3f, 0.2f, 0.1f);
			return look;
		}

		/// <summary>
		/// The items are held as AssetGuidProviderReference values built from the variant objects
		/// themselves.
		/// </summary>
		private static CharacterCustomizationApparelSet ApparelSet(string _strName, params CharacterCustomizationItemVariant_SO[] _arItems)
		{
			CharacterCustomizationApparelSet apparelSet = ScriptableObject.CreateInstance<CharacterCustomizationApparelSet>();
			apparelSet.name = _strName;
			return apparelSet.Set("m_arApparelSetCustomizationItems", Array.ConvertAll(_arItems, x => new AssetGuidProviderReference<CharacterCustomizationItemVariant_SO>(x)));
		}

		/// <summary>
		/// Clips are empty and carry only a name, so two calls with one name give two distinct
		/// clips.
		/// </summary>
		private static AnimationClip Clip(string _strName) => new AnimationClip { name = _strName };
		#endregion Items

		#region Prefabs
		/// <summary>
		/// SetParent with worldPositionStays false keeps the given position local to the parent;
		/// the default argument puts the child at the parent's origin.
		/// </summary>
		private static GameObject Child(string _strName, Transform _tParent, Vector3 _v3LocalPosition = default)
		{
			GameObject go = new GameObject(_strName);
			go.transform.SetParent(_tParent, false);
			go.transform.localPosition = _v3LocalPosition;
			return go;
		}

		/// <summary>Root > Hips > (Spine > Chest > (Neck > Head, HandL), LegL > FootL).</summary>
		private static Dictionary<string, Transform> BuildSkeleton(Transform _tParent)
		{
			// Each call makes a new hierarchy and returns its bones by name. With these offsets
			// the head sits 1.7 above Root (1 + 0.15 + 0.25 + 0.2 + 0.1), the left hand 1.1 above
			// it and the left foot 0.05 above it.
			Dictionary<string, Transform> dictBones = new Dictionary<string, Transform>();
			Transform tRoot = Child("Root", _tParent).transform;
			dictBones["Root"] = tRoot;
			dictBones["Hips"] = Child("Hips", tRoot, new Vector3(0f, 1f, 0f)).transform;
			dictBones["Spine"] = Child("Spine", dictBones["Hips"], new Vector3(0f, 0.15f, 0f)).transform;
			dictBones["Chest"] = Child("Chest", dictBones["Spine"], new Vector3(0f, 0.25f, 0f)).transform;
			dictBones["Neck"] = Child("Neck", dictBones["Chest"], new Vector3(0f, 0.2f, 0f)).transform;
			dictBones["Head"] = Child("Head", dictBones["Neck"], new Vector3(0f, 0.1f, 0f)).transform;
			dictBones["HandL"] = Child("HandL", dictBones["Chest"], new Vector3(-0.5f, -0.3f, 0f)).transform;
			dictBones["LegL"] = Child("LegL", dictBones["Hips"], new Vector3(-0.1f, -0.5f, 0f)).transform;
			dictBones["FootL"] = Child("FootL", dictBones["LegL"], new Vector3(0f, -0.45f, 0f)).transform;
			return dictBones;
		}

		/// <summary>
		/// The face root holds the animator and the CustomizableFace. Eyes and skin get renderers
		/// of their own. The camera target sits at (0, 0.12, 0) and the glasses bone at (0, 0.1,
		/// 0.1) from the root.
		/// </summary>
		private GameObject BuildFace(string _strName, RuntimeAnimatorController _controller)
		{
			GameObject goFace = new GameObject(_strName);
			Animator animator = goFace.AddComponent<Animator>();
			animator.runtimeAnimatorController = _controller;
			CustomizableFace face = goFace.AddComponent<CustomizableFace>()
				.Set("m_animator", animator)
				.Set("m_eyeRenderer", Child("Eyes", goFace.transform).AddComponent<SkinnedMeshRenderer>())
				.Set("m_skinRenderer", Child("Skin", goFace.transform).AddComponent<SkinnedMeshRenderer>())
				.Set("m_tCameraHeightFollowTarget", Child("CameraTarget", goFace.transform, new Vector3(0f, 0.12f, 0f)).transform)
				.Set("m_tGlasses", Child("GlassesBone", goFace.transform, new Vector3(0f, 0.1f, 0.1f)).transform);
			// Each bone goes into the field m_t<bone>, for example m_tNoseMid. The list must cover
			// every ParentBone value that FaceAccessory uses.
			foreach (string strBone in new[] { "EarLeft", "EarRight", "EyebrowLeft", "EyebrowRight", "NoseLeft", "NoseMid", "NoseRight", "LipLower", "LipUpper" })
			{
				face.Set("m_t" + strBone, Child(strBone, goFace.transform).transform);
			}
			return goFace;
		}

		/// <summary>
		/// An outfit on a skeleton of its own, which OutfitCustomizationItem rebinds onto the
		/// character's. Tops carry a mesh cloth, a deformer and a collider of their own.
		/// </summary>
		private GameObject BuildOutfit(string _strName, bool _bWithCloth)
		{
			GameObject goOutfit = new GameObject(_strName);
			// The outfit's skeleton sits under an "Armature" child, so its Root bone is not the
			// outfit's root object.
			Dictionary<string, Transform> dictBones = BuildSkeleton(Child("Armature", goOutfit.transform).transform);
			SkinnedMeshRenderer meshRenderer = Child("Mesh", goOutfit.transform).AddComponent<SkinnedMeshRenderer>();
			meshRenderer.sharedMesh = new Mesh { name = _strName };
			// Two material slots, skin first and cloth second, filled with the two instances this
			// class holds.
			meshRenderer.sharedMaterials = new[] { m_skinMaterial, m_clothMaterial };
			// Only five bones are bound to the mesh; Root, Neck, Head and HandL are left out.
			meshRenderer.bones = new[] { dictBones["Hips"], dictBones["Spine"], dictBones["Chest"], dictBones["LegL"], dictBones["FootL"] };
			OutfitCustomizationItem outfit = goOutfit.AddComponent<OutfitCustomizationItem>().Set("m_tRootBone", dictBones["Root"]).Set("m_arSkinnedMeshRenderers", new[] { meshRenderer });
			if (_bWithCloth)
			{
				MagicaMeshCloth meshCloth = Child("Cloth", goOutfit.transform).AddComponent<MagicaMeshCloth>();
				// The cloth is influenced by the chest. It is deformed by the spine and chest
				// bones and gets a collider on the outfit's own chest bone.
				meshCloth.Params.SetInfluenceTarget(dictBones["Chest"]);
				MagicaVirtualDeformer deformer = meshCloth.gameObject.AddComponent<MagicaVirtualDeformer>().Set("m_liBones", new List<Transform> { dictBones["Spine"], dictBones["Chest"] });
				ColliderComponent collider = Child("Collider_Outfit", dictBones["Chest"]).AddComponent<ColliderComponent>();
				outfit.Set("m_arMagicaMeshCloths", new[] { meshCloth }).Set("m_arMagicaDeformers", new[] { deformer }).Set("m_arMagicaColliders", new[] { collider });
			}
			return goOutfit;
		}

		/// <summary>
		/// The customizable character: skeleton with the body's cloth colliders, animator, wand
		/// and slots. The animator has the idle states that the idle poses name, the other-idle
		/// state and the teleport state with the despawn behaviour.
		/// </summary>
		private CustomizableCharacter BuildCharacter(string _strName, string _strColliderSuffix)
		{
			// The suffix only names the two body colliders, for example Collider_Chest_Male.
			GameObject goCharacter = new GameObject(_strName);
			Dictionary<string, Transform> dictBones = BuildSkeleton(goCharacter.transform);
			List<ColliderComponent> liColliders = new List<ColliderComponent>
			{
				Child($"Collider_Chest_{_strColliderSuffix}", dictBones["Chest"]).AddComponent<ColliderComponent>(),
				Child($"Collider_Hips_{_strColliderSuffix}", dictBones["Hips"]).AddComponent<ColliderComponent>(),
			};

			// The default and other-idle clips stay as locals because the character component also
			// receives them.
			AnimationClip defaultIdle = Clip("Idle_Default");
			AnimationClip defaultIdleNoWand = Clip("Idle_Default_NoWand");
			AnimationClip otherIdle = Clip("Idle_Other");
			RuntimeAnimatorController controller = new RuntimeAnimatorController { name = "CharacterController" };
			controller.AddState("IdleDefault", defaultIdle);
			controller.AddState("IdleDefaultNoWand", defaultIdleNoWand);
			// These clips share their names with the creator clips IdlePose makes, but they are
			// separate objects.
			controller.AddState("IdleRelaxed", Clip("Idle_Relaxed_Creator"));
			controller.AddState("IdleConfident", Clip("Idle_Confident_Creator"));
			controller.AddState("IdleOther", otherIdle);
			// Teleport carries the despawn state behaviour. Both trigger transitions below have a
			// null source state.
			controller.AddState("Teleport", Clip("Teleport"), ScriptableObject.CreateInstance<CharacterDespawnAnimatorSMB>());
			controller.AddTriggerTransition(null, "triggerIdleOther", "IdleOther");
			controller.AddTriggerTransition(null, "triggerTeleport", "Teleport");
			Animator animator = goCharacter.AddComponent<Animator>();
			animator.runtimeAnimatorController = controller;

			// The head slot gets the Head bone, and the host looks for instantiated head items
			// under it.
			HeadCustomizationSlot head = new HeadCustomizationSlot().Set("m_tHeadBone", dictBones["Head"]);
			return goCharacter.AddComponent<CustomizableCharacter>()
				.Set("m_tRootBone", dictBones["Root"])
				.Set("m_head", head)
				.Set("m_liMagicaColliders", liColliders)
				.Set("m_animator", animator)
				.Set("m_defaultIdlePose", defaultIdle)
				.Set("m_defaultIdlePoseNoWand", defaultIdleNoWand)
				.Set("m_otherIdleClip", otherIdle)
				.Set("m_goWand", Child("Wand", dictBones["HandL"]));
		}

		/// <summary>
		/// The library character: pointer collider on the library layer, highlight, despawn
		/// effect, and the customizable character below it.
		/// </summary>
		private CustomizableLibraryCharacter BuildLibraryCharacter()
		{
			// Putting this object on layer 8 lets the library's pointer mask hit its collider.
			GameObject goLibraryCharacter = new GameObject("LibraryCharacter") { layer = c_iLibraryCharacterLayer };
			// A trigger capsule 2 m tall with radius 0.4, centred 1 m up, so it reaches from the
			// feet to 2 m.
			CapsuleCollider pointerCollider = goLibraryCharacter.AddComponent<CapsuleCollider>();
			pointerCollider.center = new Vector3(0f, 1f, 0f);
			pointerCollider.radius = 0.4f;
			pointerCollider.height = 2f;
			pointerCollider.isTrigger = true;
			HighlightEffect highlight = goLibraryCharacter.AddComponent<HighlightEffect>();
			// Parented with its local placement kept, so the character stands at the library
			// character's origin.
			CustomizableCharacter character = BuildCharacter("Character", "Male");
			character.transform.SetParent(goLibraryCharacter.transform, false);
			// The despawn effect sits 1 m up, at the capsule's centre.
			ParticleSystem despawnVfx = Child("DespawnVfx", goLibraryCharacter.transform, new Vector3(0f, 1f, 0f)).AddComponent<ParticleSystem>();
			return goLibraryCharacter.AddComponent<CustomizableLibraryCharacter>()
				.Set("m_customizableCharacter", character)
				.Set("m_highlightEffect", highlight)
				.Set("m_pointerCollider", pointerCollider)
				.Set("m_vfxDespawn", despawnVfx);
		}

		/// <summary>
		/// The in-game avatar: loads its look at Start and swaps the other-idle and teleport clips
		/// for its own.
		/// </summary>
		private GameObject BuildAvatar()
		{
			CustomizableCharacter character = BuildCharacter("Avatar", "Male");
			// AutoLoadCharacterConfiguration is given the character it should apply the look to.
			character.gameObject.AddComponent<AutoLoadCharacterConfiguration>().Set("m_customizableCharacter", character);
			// The key is the very clip that BuildCharacter stored as m_otherIdleClip, read back so
			// that the pair matches that object; it is paired with Avatar_Wave.
			List<AnimationPair> liOverrides = new List<AnimationPair>
			{
				new AnimationPair { m_key = character.Get<AnimationClip>("m_otherIdleClip"), m_override = Clip("Avatar_Wave") },
			};
			character.gameObject.AddComponent<CharacterOverrideAnimations>().Set("m_character", character).Set("m_liOverrides", liOverrides);
			return character.gameObject;
		}
		#endregion Prefabs
	}
}
