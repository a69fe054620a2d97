/*
 * Contract for items shown in the customization grid: a display name, availability per
 * customization context, a variant flag, and an addressable icon chosen by body type.
 */
using UnityEngine.AddressableAssets;

namespace ELLEDEX.CharacterCreation.Items
{
    public interface ICharacterCustomizationGridItem
    {
        string strDisplayName { get; }
        bool bIsAvailable(CharacterCustomizationContext _eContext);
        bool bIsVariant { get; }
        AssetReferenceSprite GetIconRef(BodyType _eBodyType);
    }
}
