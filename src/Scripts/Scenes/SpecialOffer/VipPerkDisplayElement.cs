/*
 * Fills a VIP perk panel from one VIPBalancingData record: a header with the level name, a line
 * with the diamonds purchase figure, and one row per serialized perk entry. UpdatePerkDisplay
 * walks the inspector-configured list and, for each entry, sets its localized name. It then asks
 * GetPerkBonusTextForPerkType for the bonus text and whether the perk applies. Rows whose perk
 * does not apply at this level are hidden.
 */
using System.Collections.Generic;
using SAC.Shared.BalancingData;
using UnityEngine;

public class VipPerkDisplayElement : MonoBehaviour
{
    /// <summary>
    /// Selects which VIPBalancingData field a row reads; the switch in GetPerkBonusTextForPerkType
    /// has one case per member.
    /// </summary>
    private enum VipPerkType
    {
        SCperCentIncrease = 0,
        XPperCentIncrease = 1,
        StaminaRefill = 2,
        InventoryUnlocks = 3,
        SkillPointRefresh = 4,
        MultiBlitz = 5,
        RefreshLimitedTriesVeteran = 6,
        RefreshLimitedTriesElite = 7,
        FreeAutoLootPerDay = 8,
    }
    
    [System.Serializable]
    private class VipPerk
    {
        public VipPerkType m_PerkType;
        public GameObject m_VipPerk;
        public TMPro.TextMeshProUGUI m_VipPerkNameText;
        public TMPro.TextMeshProUGUI m_VipPerkBonusText;
        public string m_VipPerkNameLocaIdent;
    }
    
    [SerializeField]
    private TMPro.TextMeshProUGUI m_perkLevelHeaderText;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_neededDiamondsText;
    
    [SerializeField]
    private List<VipPerk> m_vipPerks;

    /// <summary>
    /// On null data it logs and returns without touching any text, so the panel keeps whatever it
    /// showed before. Entries are handled in list order, and a perk type listed twice is filled
    /// twice.
    /// </summary>
    public void UpdatePerkDisplay(VIPBalancingData vipBalancingData)
    {
        if (vipBalancingData == null)
        {
            DebugLog.Error(GetType(), "VIPBalancingData is null!");
            return;
        }

        m_perkLevelHeaderText.text = string.Format(DIContainer.LocaService.Tr("txt_vip_ui_perks_level"),vipBalancingData.NameId);
        m_neededDiamondsText.text = string.Format(DIContainer.LocaService.Tr("txt_vip_ui_perks_diamonds"),vipBalancingData.DiamondsPurchased);
        
        for (var i = 0; i < m_vipPerks.Count; i++)
        {
            var vipPerk = m_vipPerks[i];
            var activePerk = false;
            vipPerk.m_VipPerkNameText.text = DIContainer.LocaService.Tr(vipPerk.m_VipPerkNameLocaIdent);
            vipPerk.m_VipPerkBonusText.text = GetPerkBonusTextForPerkType(vipBalancingData, vipPerk.m_PerkType, out activePerk);
            // A perk with no effect at this level, such as a zero stamina refill, hides its whole
            // row rather than showing zero.
            vipPerk.m_VipPerk.SetActive(activePerk);
        }
    }

    /// <summary>
    /// Returns the bonus text and reports through active whether the value is non-zero (or true,
    /// for MultiBlitz); a type without a case returns an empty string and false.
    /// </summary>
    private string GetPerkBonusTextForPerkType(VIPBalancingData vipBalancingData, VipPerkType vipPerkType, out bool active)
    {
        var display = string.Empty;
        active = false;
        switch (vipPerkType)
        {
            case VipPerkType.SCperCentIncrease:
                // Balancing stores fractions, so 0.15 becomes Mathf.Round(15) and shows as 15%;
                // rounding also removes float noise such as 14.999998.
                display = Mathf.Round(vipBalancingData.SCperCentIncrease * 100) + "%";
                active = vipBalancingData.SCperCentIncrease > 0;
                break;
            case VipPerkType.XPperCentIncrease:
                display = Mathf.Round(vipBalancingData.XPperCentIncrease * 100) + "%";
                active = vipBalancingData.XPperCentIncrease > 0;
                break;
            case VipPerkType.StaminaRefill:
                display = vipBalancingData.StaminaRefill.ToString();
                active = vipBalancingData.StaminaRefill > 0;
                break;
            case VipPerkType.InventoryUnlocks:
                display = vipBalancingData.InventoryUnlocks.ToString();
                active = vipBalancingData.InventoryUnlocks > 0;
                break;
            case VipPerkType.SkillPointRefresh:
                display = vipBalancingData.SkillPointRefresh.ToString();
                active = vipBalancingData.SkillPointRefresh > 0;
                break;
            case VipPerkType.MultiBlitz:
                display = DIContainer.LocaService.Tr(vipBalancingData.MultiBlitz ? "txt_vip_ui_perks_multi_blitz_active" : "txt_vip_ui_perks_multi_blitz_inactive");
                active = vipBalancingData.MultiBlitz;
                break;
            case VipPerkType.RefreshLimitedTriesVeteran:
                display = vipBalancingData.RefreshLimitedTriesVeteran.ToString();
                active = vipBalancingData.RefreshLimitedTriesVeteran > 0;
                break;
            case VipPerkType.RefreshLimitedTriesElite:
                display = vipBalancingData.RefreshLimitedTriesElite.ToString();
                active = vipBalancingData.RefreshLimitedTriesElite > 0;
                break;
            case VipPerkType.FreeAutoLootPerDay:
                // Sums every consumable amount granted per day, and a null dictionary counts as
                // zero. For amounts 2 and 1, the row shows 3 and is active.
                var free = 0;
                if (vipBalancingData.DailyPayOutFreeConsumables != null)
                {
                    foreach (var item in vipBalancingData.DailyPayOutFreeConsumables.Values)
                    {
                        free += item;   
                    }
                }

                display = free.ToString();
                active = free != 0;
                break;
        }
        return display;
    }
}
