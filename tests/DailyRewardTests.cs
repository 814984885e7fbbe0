using System.Collections.Generic;
using System.Linq;
using SAC.Shared.BalancingData;
using SAC.Shared.Models;
using UnityEngine;
using Xunit;

public class DailyRewardTests
{
	[Fact]
	public void ThePopupHighlightsTheNextDayAloneAndClaimingItSendsItsRewardAsAMessageOnceADay()
	{
		DailyLoginRewardPopupUIScene popup = OpenPopup();
		DailyLoginRewardData data = TestServer.Server.State.Data.DailyLoginRewards;
		List<DailyRewardListElement> days = Field<List<DailyRewardListElement>>(popup, "m_dailyRewardsListElements");
		Assert.Equal(DIContainer.BalancingProvider.GetBalancingData<DailyLoginRewardBalancingData>(data.NameId).RewardNameId.Count, days.Count);
		int today = Enumerable.Range(0, days.Count).First(i => data.Days[i.ToString()].ClaimTime == 0);
		Assert.Equal(new[] { today }, Enumerable.Range(0, days.Count).Where(i => Field<GameObject>(days[i], "m_highLight").activeSelf));
		GameObject claimButton = Field<GameObject>(popup, "m_claimButton");
		int messages = TestServer.Server.State.Data.Messages.Count;
		popup.OnClaimReward();
		Game.RunUntil(() => !claimButton.activeSelf, 600);
		Assert.NotEqual(0, data.Days[today.ToString()].ClaimTime);
		Assert.Equal(messages + 1, TestServer.Server.State.Data.Messages.Count);
		Close(popup);
		popup = OpenPopup();
		Assert.False(claimButton.activeSelf);
		Assert.True(Field<GameObject>(popup, "m_closeButton").activeSelf);
		Assert.All(days.Take(today + 1), d => Assert.True(Field<Animator>(d, "m_animator").GetBool("Claimed")));
		Assert.DoesNotContain(days, d => Field<GameObject>(d, "m_highLight").activeSelf);
		Close(popup);
	}

	private static DailyLoginRewardPopupUIScene OpenPopup()
	{
		Game.ReachCamp();
		Root.Instance.Registry.GetMonoBehaviour<ResourcesUIElement>().ShowDailyRewardsUi();
		PvPTests.RunUntilShown("Popup_DailyReward", 600);
		Assert.Equal("Popup_DailyReward", Game.UiRoot.CurrentState);
		return Root.Instance.Registry.GetMonoBehaviour<DailyLoginRewardPopupUIScene>();
	}

	private static void Close(DailyLoginRewardPopupUIScene popup)
	{
		PvPTests.RunUntilShown("Popup_DailyReward", 600);
		popup.CloseUi();
		Game.RunUntil(() => !Game.UiRoot.IsInTransition() && Game.UiRoot.CurrentState != "Popup_DailyReward", 600);
		Game.RunUntil(() => false, 30);
		if (Game.UiRoot.CurrentState != "Menu_Camp")
		{
			Screens.Back("Menu_Camp");
		}
		Assert.Equal("Menu_Camp", Game.UiRoot.CurrentState);
	}

	private static T Field<T>(object target, string name)
	{
		return (T)SceneData.GetField(target, name);
	}
}
