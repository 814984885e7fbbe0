using System;
using System.Collections.Generic;
using Chimera.Library.Components.Unity3D;
using Chimera.UI;
using SAC.Shared;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO;
using SAC.Shared.Enums;
using TMPro;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine.UI;

public class DailyLoginRewardPopupUIScene : BaseUIScene
{
    [SerializeField]
    private TextMeshProUGUI m_daysRemaining;

    [SerializeField]
    private GameObject m_claimButton;

    [SerializeField]
    private GameObject m_closeButton;

    [SerializeField]
    private GameObject m_claimText;

    [SerializeField]
    private List<DailyRewardListElement> m_dailyRewardsListElements = new List<DailyRewardListElement>();

    private int m_nextRewardToClaim;
    private bool m_rewardClaimedToday;
    public bool RewardClaimedToday { get { return m_rewardClaimedToday; } }
    private Camp m_camp { get { return m_root.Registry.GetMonoBehaviour<Camp>(); } }
    private ResourcesUIElement m_resourcesUiElement { get { return m_root.Registry.GetMonoBehaviour<ResourcesUIElement>(); } }

    protected override void Awake()
    {
        base.Awake();

        m_root.Registry.AddMonoBehaviour<DailyLoginRewardPopupUIScene>(this);
    }

    protected override void Start()
    {
        base.Start();

        m_uiChild.AddStarted.AddListener(delegate
        {
            if (m_camp != null && m_camp.CameraScrollCamp != null)
            {
                m_camp.CameraScrollCamp.BlockedDrag = true;
            }
        });

        m_uiChild.RemoveFinished.AddListener(delegate
        {
            if (m_camp != null && m_camp.CameraScrollCamp != null)
            {
                m_camp.CameraScrollCamp.BlockedDrag = false;
            }
        });
    }

    public void Initialize(string dailyRewardNameId, int nextRewardToClaim, int daysRemaining, bool rewardClaimedToday)
    {
        nextRewardToClaim = Mathf.Clamp(nextRewardToClaim, 0, m_dailyRewardsListElements.Count - 1);

        string remainingDaysText = string.Format(DIContainer.LocaService.Tr("txt_daily_login_reward_remaining_days"), daysRemaining);
        if (m_daysRemaining != null)
        {
            m_daysRemaining.text = remainingDaysText;
        }

        m_rewardClaimedToday = rewardClaimedToday;
        m_nextRewardToClaim = nextRewardToClaim;

        DailyLoginRewardBalancingData dailyLoginRewardBalancing;
        if (DIContainer.BalancingProvider.TryGetBalancingData(dailyRewardNameId, out dailyLoginRewardBalancing))
        {
            FillDailyRewardList(dailyLoginRewardBalancing);
        }

        for (int i = 0; i < m_dailyRewardsListElements.Count; i++)
        {
            DailyRewardListElement element = m_dailyRewardsListElements[i];
            if (i < m_nextRewardToClaim || i == m_nextRewardToClaim && m_rewardClaimedToday && 28 - daysRemaining == m_nextRewardToClaim)
            {
                element.SetClaimed();
                element.HighLight(false);
            }
            else
            {
                break;
            }
        }

        bool highlightCurrentDay = !m_rewardClaimedToday && m_nextRewardToClaim >= 0 && m_dailyRewardsListElements.Count > m_nextRewardToClaim;
        if (m_nextRewardToClaim < m_dailyRewardsListElements.Count)
        {
            m_dailyRewardsListElements[m_nextRewardToClaim].HighLight(highlightCurrentDay);
        }

        m_claimButton.SetActive(highlightCurrentDay);
        m_closeButton.SetActive(!highlightCurrentDay);
        m_claimText.SetActive(!highlightCurrentDay);
    }

    private void FillDailyRewardList(DailyLoginRewardBalancingData dailyLoginRewardBalancing)
    {
        for (int listPos = 0; listPos < dailyLoginRewardBalancing.RewardNameId.Count; listPos++)
        {
            string rewardNameId = dailyLoginRewardBalancing.RewardNameId[listPos];
            DailyRewardLootBalancingData rewardLootBalancing;
            if (!DIContainer.BalancingProvider.TryGetBalancingData(rewardNameId, out rewardLootBalancing))
            {
                continue;
            }

            LootBalancingData lootBalancing;
            if (!DIContainer.BalancingProvider.TryGetBalancingData(rewardLootBalancing.LootNameId, out lootBalancing))
            {
                continue;
            }

            string iconSpriteName = string.Empty;
            Sprite icon = null;
            Sprite raritySprite = null;
            switch (DIContainer.InventoryHelper.GetInventoryTypeFromInventorySubType(lootBalancing.InventorySubType))
            {
                case InventoryType.Currency:
                    iconSpriteName = "Icon_" + lootBalancing.InventorySubType + "_Large";
                    if (m_root != null)
                    {
                        m_root.SpriteAssignment.TryGetSprite(iconSpriteName, out icon, false);
                    }

                    break;
                case InventoryType.ClaimableResource:
                case InventoryType.ResourceFragment:
                    ResourceBalancingData resource = DIContainer.BalancingProvider.GetBalancingData<ResourceBalancingData>(lootBalancing.ContentName);
                    if (resource != null && resource.Rarity > 0 && resource.Rarity < 5 && !m_root.SpriteAssignment.TryGetSprite("InventorySlot_" + GetRarityName(resource.Rarity), out raritySprite, false))
                    {
                        Debug.LogError("Icon: InventorySlot_" + GetRarityName(resource.Rarity) + " not found!");
                    }
                    if (resource != null)
                    {
                        iconSpriteName = resource.IconName;
                    }

                    if (!DIContainer.AssetService.TryGetInterfaceSprite(iconSpriteName, out icon))
                    {
                        Debug.LogError("Icon: " + iconSpriteName + " not found!");
                    }

                    break;
            }

            InitDailyRewardListElement(listPos, icon, raritySprite, rewardLootBalancing, DIContainer.InventoryHelper.GetInventoryTypeFromInventorySubType(lootBalancing.InventorySubType), iconSpriteName.Contains("Spirit"), lootBalancing.Value);
        }
    }

    private void InitDailyRewardListElement(int positionInGrid, Sprite icon, Sprite rarity, DailyRewardLootBalancingData rewardLootBalancing, InventoryType inventoryType, bool spirit, int lootValue)
    {
        if (positionInGrid >= m_dailyRewardsListElements.Count)
        {
            return;
        }

        DailyRewardListElement element = m_dailyRewardsListElements[positionInGrid];
        if (element == null)
        {
            return;
        }

        if (icon != null)
        {
            element.SetIcon(icon, rarity, inventoryType, spirit, lootValue);
        }

        if (rewardLootBalancing.DoubleRequirement != null && rewardLootBalancing.DoubleRequirement.RequirementValue != null)
        {
            rewardLootBalancing.DoubleRequirement.RequirementValue = rewardLootBalancing.DoubleRequirement.RequirementValue.Trim(';', ' ', ',');
        }
        int vipLevel;
        if (rewardLootBalancing.DoubleRequirement != null && rewardLootBalancing.DoubleRequirement.RequirementType == RequirementType.VIP && int.TryParse(rewardLootBalancing.DoubleRequirement.RequirementValue, out vipLevel))
        {
            element.SetVIP(vipLevel);
        }

        element.transform.localScale = new Vector3(1f, 1f, 1f);
        element.transform.localRotation = Quaternion.identity;
    }

    public void OnClaimReward()
    {
        if (m_claimButton != null)
        {
            m_claimButton.GetComponent<AnimatedButton>().interactable = false;
        }

        ControllerContainer.LoadingSpinnerController.AddLoadingSpinnerReason("ClaimingDailyLoginReward");
        DIContainer.SACWebClient.ClaimDailyLoginReward(delegate(ClaimDailyLoginRewardResponseDto claimDailyLoginRewardResponse) { OnClaimDailyLoginReward(claimDailyLoginRewardResponse); });
    }

    private void OnClaimDailyLoginReward(ClaimDailyLoginRewardResponseDto claimDailyLoginRewardResponse)
    {
        ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("ClaimingDailyLoginReward");

        if (claimDailyLoginRewardResponse.Result != RESTResultEnum.Success)
        {
            if (m_claimButton != null)
            {
                m_claimButton.GetComponent<AnimatedButton>().interactable = true;
            }

            return;
        }

        ControllerContainer.MessageData.ForceUpdate = true;

        if (m_dailyRewardsListElements != null && m_nextRewardToClaim < m_dailyRewardsListElements.Count)
        {
            m_dailyRewardsListElements[m_nextRewardToClaim].Claim();
        }

        ControllerContainer.DailyReward.SaveLocalDailyRewardClaim();
        m_resourcesUiElement.UpdateDailyRewardAttentionMarker();
        m_claimButton.SetActive(false);
        m_claimText.SetActive(true);
        m_closeButton.SetActive(true);
        m_rewardClaimedToday = true;

        ControllerContainer.DailyReward.ScheduleNextDailyRewardNotification();
    }

    public override void CloseUi()
    {
        ControllerContainer.UiStack.Back();

        m_root.CallDelayed(null, delegate
        {
            m_root.WaitForUiRootTransition(delegate
            {
               if (ControllerContainer.Event.IsNewEventAvailable() && !ControllerContainer.Event.HaveEventsBeenShownToday())
               {
                   ControllerContainer.Event.ShowEventUI();
               }
            });
        });
    }

    private string GetRarityName(int rarity)
    {
        return ((ItemRarity)rarity).ToString();
    }
}
