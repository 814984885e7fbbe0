/*
 * Shows one mission as a row with its icon, description, progress, reward, achievement button and
 * claim flow. Initialize fills the row from a MissionBundleData, resolves the reward by looking up
 * the mission's reward chest, and sets the animator state once the row is enabled. Claiming
 * records the claim in the mission data cache and refreshes the parent category's top bar and the
 * scene's attention marker. It also reports the linked achievement, if any. After the claim
 * animation, OnClaimAnimationFinished shows the reward in the resource bar. It then reinitializes
 * the row with the follow-up mission or, for quests, removes the row.
 */
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MissionListElement : MonoBehaviour 
{
	[SerializeField] private Image m_missionImage;
	[SerializeField] private TextMeshProUGUI m_descriptionText;
	[SerializeField] private TextMeshProUGUI m_progressText;
	[SerializeField] private TextMeshProUGUI m_rewardValueText;
	[SerializeField] private Image m_rewardImage;

	[SerializeField]
	private AnimatedButton m_claimButton;

	[SerializeField]
	private Animator m_animator;

	[SerializeField]
    private GameObject m_achievementButton;
    [SerializeField]
    private Image m_achievementServiceIcon;

	private MissionBundleData m_missionBundleData;
	private MissionUICategory m_parentMissionUiCategory;
	/// <summary>
	/// Reward resolved from the mission's reward chest in Initialize; null means no reward text,
	/// sprite or resource bar change.
	/// </summary>
	private LootBalancingData m_missionRewardLootBalancingData;

	public AnimatedButton ClaimButton
	{
		get { return m_claimButton; }
	}

	private Root m_root
	{
		get { return Root.Instance; }
	}

	private ResourcesUIElement m_resourcesUiElement
	{
		get { return m_root.Registry.GetMonoBehaviour<ResourcesUIElement>(); }
	}

	private MissionUIScene m_missionUiScene
	{
		get { return m_root.Registry.GetMonoBehaviour<MissionUIScene>(); }
	}

	public void Initialize (MissionBundleData missionBundleData, MissionUICategory missionUiCategory = null)
	{
		// Missing data leaves the row and its earlier bundle unchanged.
		if (missionBundleData == null || missionBundleData.m_MissionBalancingData == null)
		{
			return;
		}

		m_missionBundleData = missionBundleData;
		// A null category keeps the earlier parent, so the follow-up Initialize in
		// OnClaimAnimationFinished still refreshes the same top bar.
		if (missionUiCategory != null)
		{
			m_parentMissionUiCategory = missionUiCategory;
		}

		Sprite missionIcon = null;
		if (DIContainer.AssetService.TryGetInterfaceSprite(m_missionBundleData.m_MissionBalancingData.Icon, out missionIcon))
		{
			m_missionImage.sprite = missionIcon;
		}

		Sprite serviceLogoSprite;
        // The logo sprite name is "Logo" plus a suffix for the current social platform; if none is
        // found, the existing sprite stays.
        if (m_root.SpriteAssignment.TryGetSprite("Logo" + ControllerContainer.SocialData.GetAchievementServiceIconSuffix(DIContainer.AchievementService.GetSocialType()), out serviceLogoSprite, false))
        {
            m_achievementServiceIcon.sprite = serviceLogoSprite;
        }
        // The achievement button is shown only for missions that map to a non-empty achievement
        // ident.
        m_achievementButton.SetActive(!string.IsNullOrEmpty(ControllerContainer.SocialData.GetAchievementIdent(m_missionBundleData.m_MissionBalancingData)));

		m_descriptionText.text = GetDescriptionText(m_missionBundleData);

		// Loot is resolved from the chest using the character's full data and the unsorted
		// inventory.
		m_missionRewardLootBalancingData = DIContainer.LootService.GetLootFromChest(m_missionBundleData.m_MissionBalancingData.RewardChestId, m_root.Character.GetFullCharacterData(), m_root.Inventory.GetAllDataUnsorted());
		if (m_missionRewardLootBalancingData != null)
		{
			m_rewardValueText.text = m_missionRewardLootBalancingData.Value.ToString();
			ControllerContainer.ShopData.SetCurrencySprite(m_rewardImage, m_missionRewardLootBalancingData.InventorySubType);
		}

		// Progress is shown as current amount over objective amount, for example 3/10.
		m_progressText.text = string.Format("{0}/{1}", 
		                                    ControllerContainer.MissionDataController.GetProgressAmount(m_missionBundleData),
		                                    m_missionBundleData.m_MissionBalancingData.ObjectiveAmount);
        // Animator parameters are set only after the GameObject is enabled.
        m_root.WaitForGameObjectEnabled(gameObject, () => VerifyAnimatorState(m_missionBundleData));
    }

    private string GetDescriptionText(MissionBundleData missionData)
    {
        string descriptionText = string.Empty;

        descriptionText = DIContainer.LocaService.Tr(missionData.m_MissionBalancingData.Description);

        if (missionData.m_MissionBalancingData.MissionType == MissionType.MonthlyLogin)
        {
            // Monthly login missions use a fixed 30-day period, and the description expects the
            // days left as its {0} argument. Example: started 12 days 5 hours ago, 30 days minus
            // that is 17 days 19 hours, so 17 is shown.
            System.TimeSpan daysInMonth = new System.TimeSpan(30, 0, 0, 0);
            int remainingDays = (daysInMonth - (System.DateTime.Now - DIContainer.TimingService.GetDateTimeFromTimestamp(missionData.m_DailyData.StartTime))).Days;
            descriptionText = string.Format(descriptionText, remainingDays);
        }
        return descriptionText;
    }

	private void VerifyAnimatorState(MissionBundleData missionBundleData)
	{
		// A claimed mission sets only Claimed; otherwise Complete follows whether the objective is
		// met.
		if (missionBundleData.IsClaimed)
		{
			m_animator.SetBool("Claimed", true);
		} 
		else
		{
			m_animator.SetBool("Complete", missionBundleData.IsFulfilled);
		}
	}

	public void OnClaimButtonPressed()
	{
		// Presses on unfinished missions are ignored.
		if (!m_missionBundleData.IsFulfilled)
		{
			return;
		}

		// Reward display and the follow-up or removal happen in OnClaimAnimationFinished, not
		// here.
		m_animator.SetTrigger("Claim");

		// The claim and the meta-mission claim are both recorded in the cache before the top bar
		// is rebuilt from the cache's bundle list.
		ControllerContainer.MissionDataController.MissionDataCache.AddMissionChange(m_missionBundleData.m_MissionBalancingData, MissionResult.Claimed);
        ControllerContainer.MissionDataController.MissionDataCache.AddMetaMissionChange(m_missionBundleData.m_MissionUiType, MissionResult.MetaMissionClaimed);

		if (m_parentMissionUiCategory != null)
		{
			m_parentMissionUiCategory.MissionTopBarElement.Initialize(ControllerContainer.MissionDataController.GetProgressMission(m_missionBundleData.m_MissionUiType,
                                                                                                                                   ControllerContainer.MissionDataController.MissionDataCache.MissionBundleDataList),
                                                                     null);
		}
        m_missionUiScene.UpdateAttentionMarker(m_missionBundleData.m_MissionUiType);

        if (!string.IsNullOrEmpty(ControllerContainer.SocialData.GetAchievementIdent(m_missionBundleData.m_MissionBalancingData)))
        {
            DIContainer.AchievementService.ReportUnlocked(ControllerContainer.SocialData.GetAchievementIdent(m_missionBundleData.m_MissionBalancingData));
        }
	}

	public void OnAchievementButtonPressed()
	{
        if (!string.IsNullOrEmpty(ControllerContainer.SocialData.GetAchievementIdent(m_missionBundleData.m_MissionBalancingData)))
        {
            ControllerContainer.SocialData.ShowAchievementUi();
        }
	}

	public void OnClaimAnimationFinished()
	{
		// The reward is shown as a local change to the resource bar.
		if (m_missionRewardLootBalancingData != null)
		{
			m_resourcesUiElement.DisplayLocalInventoryChange(m_missionRewardLootBalancingData.InventorySubType, m_missionRewardLootBalancingData.Value);
		}

		if (!string.IsNullOrEmpty(m_missionBundleData.m_MissionBalancingData.FollowUp))
		{
			// The follow-up is looked up by name among the active missions; if none is found,
			// Initialize returns early and the row keeps the claimed mission.
			Initialize(ControllerContainer.MissionDataController.MissionDataCache.GetActiveMissionFromNameId(m_missionBundleData.m_MissionBalancingData.FollowUp));
		} 
		else if (m_missionBundleData.m_MissionUiType == MissionUiType.Quest)
		{
			// Daily and monthly missions are static and will reset themselves after all claims.
			// In comparison quests can be many and are therefore removed on claim.
			m_parentMissionUiCategory.RemoveMissionFromInstantiateList(this);
			Destroy(gameObject);
		}
	}
}
