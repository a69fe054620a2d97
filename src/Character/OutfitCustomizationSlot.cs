/*
 * Holds one outfit item instance on the character and replaces it from an item variant chosen by
 * body type and an occluded-visual flag. CopyDataFromItem decides whether the old item is
 * destroyed before loading. LoadAssetPrefab then instantiates synchronously under the character's
 * transform, and SetItemInstance destroys the old item if it is still there. The skin property
 * block is applied to each new item and can be reapplied later through SetSkinPropertyBlock.
 */
using System;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.AddressableAssets;
using ELLEDEX.CharacterCreation.Items;

namespace ELLEDEX.CharacterCreation.Character
{
    [Serializable]
    public class OutfitCustomizationSlot
    {
        [SerializeField] private OutfitCustomizationItem m_item;

        /// <summary>
        /// Set whenever a variant is given, even if its asset reference is invalid, so it reflects
        /// the last request rather than a loaded item.
        /// </summary>
        internal bool bUsingOccludedVisual { get; private set; }

        internal void CopyDataFromItem(OutfitCustomizationItemVariant_SO _copyFrom, CustomizableCharacter _customizableCharacter, BodyType _eBodyType, MaterialPropertyBlock _skinPropertyBlock, bool _bUseOccludedVisual)
        {
            bool bValidCopy = _copyFrom != null;

            OutfitCustomizationItemAssetReference assetReference = bValidCopy ? _copyFrom.GetCustomizationItemReference(_eBodyType, _bUseOccludedVisual) : null;

            bool bValidAssetReference = assetReference != null && assetReference.RuntimeKeyIsValid();

            // The old item is destroyed up front only when nothing valid will replace it. Example:
            // a null variant with an item present destroys the item, leaves bUsingOccludedVisual
            // unchanged and returns.
            bool bShouldDestroyOldItem = m_item != null && (!bValidCopy || !bValidAssetReference);

            if (bShouldDestroyOldItem)
            {
                DestroyItem(_customizableCharacter);
            }

            if (!bValidCopy)
            {
                return;
            }

            bUsingOccludedVisual = _bUseOccludedVisual;

            if (!bValidAssetReference)
            {
                return;
            }

            LoadAssetPrefab(_customizableCharacter, _skinPropertyBlock, assetReference, bShouldDestroyOldItem);
        }

        private void LoadAssetPrefab(CustomizableCharacter _customizableCharacter, MaterialPropertyBlock _skinPropertyBlock, OutfitCustomizationItemAssetReference _assetReference, bool _bDestroyedOldItem)
        {
            AsyncOperationHandle<GameObject> op = Addressables.InstantiateAsync(_assetReference, _customizableCharacter.transform);
            GameObject itemInstance = op.WaitForCompletion();
            SetItemInstance(_customizableCharacter, _skinPropertyBlock, _bDestroyedOldItem, itemInstance);
        }

        /// <summary>
        /// Reached only when bShouldDestroyOldItem was false, so bDestroyedOldItem is false here
        /// and any old item is destroyed only after the new instance exists.
        /// </summary>
        private void SetItemInstance(CustomizableCharacter _customizableCharacter, MaterialPropertyBlock _skinPropertyBlock, bool bDestroyedOldItem, GameObject _gameObject)
        {
            if (!bDestroyedOldItem)
            {
                DestroyItem(_customizableCharacter);
            }

            m_item = _gameObject.GetComponent<OutfitCustomizationItem>();
            m_item.InitializeData(_customizableCharacter);
            m_item.SetSkinPropertyBlock(_skinPropertyBlock);
        }

        /// <summary>
        /// Does nothing when the slot is empty; otherwise the item cleans itself up with the
        /// character, and the reference is cleared.
        /// </summary>
        public void DestroyItem(CustomizableCharacter _customizableCharacter)
        {
            if (m_item == null) return;

            m_item.DestroyItem(_customizableCharacter);
            m_item = null;
        }

        internal void SetSkinPropertyBlock(MaterialPropertyBlock _skinPropertyBlock)
        {
            if (m_item == null)
            {
                return;
            }

            m_item.SetSkinPropertyBlock(_skinPropertyBlock);
        }

    }
}
