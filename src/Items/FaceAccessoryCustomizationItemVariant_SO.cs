/*
 * Face accessory variant: a list of prefab references, each paired with the face bone it names as
 * parent.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace ELLEDEX.CharacterCreation.Items
{
    [CreateAssetMenu(fileName = "CustomizationItem_FaceAccessory_PIECENAME_Variant_VARIANTNAME", menuName = "Character Creation/Customization Items/Face Accessory/Variant")]
    public class FaceAccessoryCustomizationItemVariant_SO : CharacterCustomizationItemVariant_SO
    {
        /// <summary>
        /// The named face bones an accessory prefab can be parented to.
        /// </summary>
        public enum ParentBone
        {
            EarLeft,
            EarRight,
            EyebrowLeft,
            EyebrowRight,
            NoseLeft,
            NoseMid,
            NoseRight,
            LipLower,
            LipUpper
        }
        
        /// <summary>
        /// Pairs one accessory prefab reference with its parent bone; both are readable only inside
        /// the assembly.
        /// </summary>
        [Serializable]
        public class AccessoryBoneData
        {
            [SerializeField] private AssetReferenceGameObject p_prefabRef;
            [SerializeField] private ParentBone m_eParentBone;

            internal AssetReferenceGameObject PrefabRef => p_prefabRef;
            internal ParentBone eParentBone => m_eParentBone;
        }

        /// <summary>
        /// One variant can hold several prefabs, for example a matching pair placed on EarLeft and
        /// EarRight.
        /// </summary>
        [SerializeField] AccessoryBoneData[] m_arAccessoryDatas;
        
        public AccessoryBoneData[] arAccessoryDatas => m_arAccessoryDatas;
    }
}
