using System.Collections.Generic;
using System.Linq;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using TMPro;
using UnityEngine;
using Xunit;

public class DailyRewardTests
{
	[Fact]
	public void PopupShowsTheDaysOfTheRewardDataAndClaimingTodaySendsItsRewardOnce()
	{
		DailyLoginRewardPopupUIScene popup = OpenPopup();
		DailyLoginRewardData data = TestServer.Server.State.Data.DailyLoginRewards;
		DailyLoginRewardBalancingData balancing = DIContainer.BalancingProvider.GetBalancingData<DailyLoginRewardBalancingData>(data.NameId);
		List<DailyRewardListElement> days = Days(popup);
		Assert.Equal(balancing.RewardNameId.Count, days.Count);
		for (int day = 0; day < days.Count; day++)
		{
			Requirement doubled = DIContainer.BalancingProvider.GetBalancingData<DailyRewardLootBalancingData>(balancing.RewardNameId[day]).DoubleRequirement;
			bool vip = doubled != null && doubled.RequirementType == RequirementType.VIP;
			Assert.Equal(vip, Field<GameObject>(days[day], "m_vipMarker").activeSelf);
			if (vip)
			{
				Assert.Equal(string.Format(DIContainer.LocaService.Tr("txt_resource_vip_level"), int.Parse(doubled.RequirementValue)), Field<TextMeshProUGUI>(days[day], "m_vipLevel").text);
			}
		}
		int today = Enumerable.Range(0, days.Count).First(i => data.Days[i.ToString()].ClaimTime == 0);
		Assert.True(Field<GameObject>(days[today], "m_highLight").activeSelf);
		GameObject claimButton = Field<GameObject>(popup, "m_claimButton");
		Assert.True(claimButton.activeSelf);
		int messages = TestServer.Server.State.Data.Messages.Count;
		popup.OnClaimReward();
		Game.RunUntil(() => !claimButton.activeSelf, 600);
		Assert.False(claimButton.activeSelf);
		Assert.NotEqual(0, data.Days[today.ToString()].ClaimTime);
		Assert.Equal(messages + 1, TestServer.Server.State.Data.Messages.Count);
		Assert.False(ControllerContainer.DailyReward.IsDailyRewardClaimAvailable());
	}

	[Fact]
	public void AfterTodaysClaimThePopupOffersNoSecondClaimAndMarksTheClaimedDays()
	{
		DailyLoginRewardPopupUIScene popup = OpenPopup();
		GameObject claimButton = Field<GameObject>(popup, "m_claimButton");
		if (claimButton.activeSelf)
		{
			popup.OnClaimReward();
			Game.RunUntil(() => !claimButton.activeSelf, 600);
			popup = OpenPopup();
		}
		Assert.True(popup.RewardClaimedToday);
		Assert.False(claimButton.activeSelf);
		Assert.True(Field<GameObject>(popup, "m_closeButton").activeSelf);
		int claimed = TestServer.Server.State.Data.DailyLoginRewards.Days.Values.Count(d => d.ClaimTime != 0);
		List<DailyRewardListElement> days = Days(popup);
		for (int day = 0; day < claimed; day++)
		{
			Assert.True(Field<Animator>(days[day], "m_animator").GetBool("Claimed"));
			Assert.False(Field<GameObject>(days[day], "m_highLight").activeSelf);
		}
		Assert.False(Field<GameObject>(days[claimed], "m_highLight").activeSelf);
		Assert.False(ControllerContainer.DailyReward.IsDailyRewardClaimAvailable());
	}

	private static DailyLoginRewardPopupUIScene OpenPopup()
	{
		Game.ReachCamp();
		Root.Instance.Registry.GetMonoBehaviour<ResourcesUIElement>().ShowDailyRewardsUi();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_DailyReward" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal("Popup_DailyReward", Game.UiRoot.CurrentState);
		return Root.Instance.Registry.GetMonoBehaviour<DailyLoginRewardPopupUIScene>();
	}

	private static List<DailyRewardListElement> Days(DailyLoginRewardPopupUIScene popup)
	{
		return Field<List<DailyRewardListElement>>(popup, "m_dailyRewardsListElements");
	}

	private static T Field<T>(object target, string name)
	{
		return (T)SceneData.GetField(target, name);
	}
}
