/*
 * Serializable Addressables reference typed to the OutfitCustomizationItem component, so assets
 * can point at outfit prefabs.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;

namespace ELLEDEX.CharacterCreation.Items
{
    [System.Serializable]
    public class OutfitCustomizationItemAssetReference : ComponentReference<OutfitCustomizationItem>
    {
        public OutfitCustomizationItemAssetReference(string guid) : base(guid)
        {

        }
    }
}
