/*
 * Achievement reward that grants apparel. Unlocking it marks each referenced variant's asset GUID
 * as an unlocked non-default customization piece, then saves the unlocked set once.
 */
using LB_Utility.Extensions;
using ELLEDEX.Achievements;
using ELLEDEX.Loca;
using ELLEDEX.PlayerProgression;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;

namespace ELLEDEX.CharacterCreation.Items
{
    [CreateAssetMenu(fileName = "AchievementReward_ApparelSet_NAME", menuName = "Achievements/Rewards/Apparel")]
    public class CustomizationItemAchievementReward_SO : AchievementRewardBase_SO
    {
        [SerializeField] private CustomLocalizedString m_name;
        [SerializeField] private CustomizationItemVariantAssetReference[] m_arItems;

        public override string strGetName()
        {
            // Returns null when no localized name asset is assigned.
            return m_name?.strGetLocalizedText();
        }
        
        public override void UnlockReward()
        {
            if (m_arItems == null)
                return;
            
            foreach (CustomizationItemVariantAssetReference itemRef in m_arItems)
            {
                // References with an invalid runtime key, such as empty slots, are skipped instead
                // of unlocking an empty GUID.
                if (itemRef.RuntimeKeyIsValid())
                    ProgressionSaveData.UnlockNonDefaultCustomizationPiece(itemRef.AssetGUID, true);
            }

            // A single save after the loop. It also runs when the array is empty.
            ProgressionSaveData.SaveUnlockedCustomizationPieces();
        }
    }
}
