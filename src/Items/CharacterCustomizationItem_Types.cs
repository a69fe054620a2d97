/*
 * Defines ScriptableObject assets for customization item variants. An outfit variant chooses an
 * addressable item reference by body type and an occluded flag. When it is gendered, it uses
 * separate female references and a separate female icon. It also records which body-style
 * categories it occludes and which occlude it, and builds fixed Odin dropdown option lists from
 * its own occlusion category. A texture-array variant holds only a non-negative index into a
 * texture array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;
using Sirenix.OdinInspector;
using UnityEngine.Localization;
using MagicaCloth;

namespace ELLEDEX.CharacterCreation.Items
{
	// Stores Data for a specific variant of an Outfit Customization Item
	[CreateAssetMenu(fileName = "CustomizationItem_REGION_PIECENAME_Variant_VARIANTNAME",
		menuName = "Character Creation/Customization Items/Outfit/Variant")]
	public class OutfitCustomizationItemVariant_SO : CharacterCustomizationItemVariant_SO
	{
		/// <summary>
		/// When false, the female body type reuses the shared references and icon, and the female
		/// fields are ignored.
		/// </summary>
		[field: SerializeField] private bool m_bIsGendered;
		
		[field: SerializeField] OutfitCustomizationItemAssetReference p_itemRef;
		[field: SerializeField] OutfitCustomizationItemAssetReference p_itemFemaleRef;
		[field: SerializeField] AssetReferenceSprite m_previewIconFemaleRef;
		
		/// <summary>
		/// Selects which hard-coded list the two dropdown builders return; None makes both throw.
		/// </summary>
		[field: SerializeField] private BodyStyleCategory m_eOcclusionOutfitType;
		
		/// <summary>
		/// These are returned instead of the normal references when the caller asks for the
		/// occluded visual.
		/// </summary>
		[field: SerializeField] OutfitCustomizationItemAssetReference p_itemOccludedRef;
		[field: SerializeField] OutfitCustomizationItemAssetReference p_itemFemaleOccludedRef;
		
		[Tooltip("The List of Item Types this Item can occlude.")]
		[field: SerializeField] BodyStyleCategory[] m_arOccludees;
		[Tooltip("The List of Item Types this Item can be occluded by.")]
		[field: SerializeField] BodyStyleCategory[] m_arOccludedBy;

		/// <summary>
		/// A gendered item labels the shared icon as the male one: true gives "Preview Icon Male",
		/// while false falls back to the base class name.
		/// </summary>
		protected override string strDefaultIconName => m_bIsGendered ? "Preview Icon Male" : base.strDefaultIconName;
		/// <summary>
		/// Follows the same rule as the icon label, naming the shared reference slot as male only
		/// for gendered items.
		/// </summary>
		private string strOccludedDefaultItemName => m_bIsGendered ? "Occluded Male Item" : "Occluded Item";
		private string strDefaultItemName => m_bIsGendered ? "Male Item" : "Item";

		internal bool bIsGendered => m_bIsGendered;
		internal BodyStyleCategory eOcclusionOutfitType => m_eOcclusionOutfitType;
		
		internal BodyStyleCategory[] arOccludees => m_arOccludees;
		internal BodyStyleCategory[] arOccludedBy => m_arOccludedBy;


		/// <summary>
		/// Maps the outfit's category to the categories that may occlude it. For example,
		/// FootClothing yields LegClothing, while TorsoClothing yields an empty list. None throws,
		/// and so does any other value, since the switch has no default arm.
		/// </summary>
		private ValueDropdownList<BodyStyleCategory> GetOccludedByList()
		{
			return m_eOcclusionOutfitType switch
			{
				BodyStyleCategory.TorsoClothing => new ValueDropdownList<BodyStyleCategory>
				{
				},
				BodyStyleCategory.WristAccessory => new ValueDropdownList<BodyStyleCategory>
				{
					{ BodyStyleCategory.TorsoClothing }
				},
				BodyStyleCategory.LegClothing => new ValueDropdownList<BodyStyleCategory>
				{
					{ BodyStyleCategory.TorsoClothing }
				},
				BodyStyleCategory.FootClothing => new ValueDropdownList<BodyStyleCategory>
				{
					{ BodyStyleCategory.LegClothing }
				},
				BodyStyleCategory.NeckAccessory => new ValueDropdownList<BodyStyleCategory>
				{
					{ BodyStyleCategory.TorsoClothing }
				},
				BodyStyleCategory.None => throw new NotImplementedException()
			};
		}

		/// <summary>
		/// Mirrors GetOccludedByList in the other direction. TorsoClothing occludes Neck, Leg and
		/// Wrist items, LegClothing occludes FootClothing, and the remaining categories occlude
		/// nothing.
		/// </summary>
		private ValueDropdownList<BodyStyleCategory> GetOccludeesList()
		{
			return m_eOcclusionOutfitType switch
			{
				BodyStyleCategory.TorsoClothing => new ValueDropdownList<BodyStyleCategory>
				{
					{ BodyStyleCategory.NeckAccessory },
					{ BodyStyleCategory.LegClothing },
					{ BodyStyleCategory.WristAccessory }
				},
				BodyStyleCategory.WristAccessory => new ValueDropdownList<BodyStyleCategory>
				{
				},
				BodyStyleCategory.LegClothing => new ValueDropdownList<BodyStyleCategory>
				{
					{ BodyStyleCategory.FootClothing }
				},
				BodyStyleCategory.FootClothing => new ValueDropdownList<BodyStyleCategory>
				{
				},
				BodyStyleCategory.NeckAccessory => new ValueDropdownList<BodyStyleCategory>
				{
				},
				BodyStyleCategory.None => throw new NotImplementedException()
			};
		}

		/// <summary>
		/// Picks one of four references. Male always uses the shared pair, and Female uses the
		/// female pair only when gendered; the flag then chooses the occluded member of the pair.
		/// For example, Female, not gendered, occluded returns p_itemOccludedRef. Any other body
		/// type throws.
		/// </summary>
		public OutfitCustomizationItemAssetReference GetCustomizationItemReference(BodyType _eBodyType, bool _bUseOccludedVisual)
		{
			switch (_eBodyType)
			{
				case BodyType.Male:

					return _bUseOccludedVisual ? p_itemOccludedRef : p_itemRef;

				case BodyType.Female:

					if (m_bIsGendered)
					{
						return _bUseOccludedVisual ? p_itemFemaleOccludedRef : p_itemFemaleRef;
					}
					else // Female Base Mesh is used instead
					{
						return _bUseOccludedVisual ? p_itemOccludedRef : p_itemRef;
					}

				default:

					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// A non-gendered item returns the shared icon for every body type, so an unexpected
		/// BodyType throws only for gendered items.
		/// </summary>
		public override AssetReferenceSprite GetIconRef(BodyType _eBodyType)
		{
			if (!m_bIsGendered)
			{
				return m_previewIconRef;
			}

			return _eBodyType switch
			{
				BodyType.Male => m_previewIconRef,
				BodyType.Female => m_previewIconFemaleRef,
				_ => throw new NotImplementedException()
			};
		}

	}

	// Stores Data for an Item with Multiple Variations, all within a Texture Array
	[CreateAssetMenu(fileName = "CustomizationItem_TEXTUREARRAYNAME_PIECENAME_Piece",
		menuName = "Character Creation/Customization Items/Texture Array/Piece")]
	public class TextureArrayCustomizationItemPiece_SO : GenericCharacterCustomizationItemPiece_SO<TextureArrayCustomizationItemVariant_SO>
	{

	}

	// Stores Data for a specific variant of a TextureArray Customization Item
	[CreateAssetMenu(fileName = "CustomizationItem_TEXTUREARRAYNAME_PIECENAME_Variant_VARIANTNAME",
		menuName = "Character Creation/Customization Items/Texture Array/Variant")]
	public class TextureArrayCustomizationItemVariant_SO : CharacterCustomizationItemVariant_SO
	{
		/// <summary>
		/// Min(0) keeps the inspector value non-negative, but nothing here checks it against the
		/// texture array's size.
		/// </summary>
		[field: SerializeField, Min(0)] private int m_iTextureArrayIndex;
		public int iTextureArrayIndex => m_iTextureArrayIndex;

	}
}
