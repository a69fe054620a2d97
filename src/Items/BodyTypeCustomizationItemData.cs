using UnityEngine;
namespace ELLEDEX.CharacterCreation.Items
{
	/// <summary>
	/// Scriptable object which represents a base body type, which affects the character of CharacterBuilder.
	/// </summary>
	[CreateAssetMenu(fileName = "BodyTypeCustomizationItem_", menuName = "Character Creation/Customization Items/Body Type")]
	public class BodyTypeCustomizationItemData : CharacterCustomizationItemVariant_SO
	{
		/// <summary>
		/// This is set in the asset inspector. The body type exposes it read-only.
		/// </summary>
		[SerializeField]
		private BodyType m_eBodyType;

		/// <summary>
		/// Gets the body type of this body button.
		/// </summary>
		public BodyType eBodyType => m_eBodyType;
	}
}
