using System;
using Amazon;
using UnityEngine;
using Xunit;

public class NotificationTests
{
	static NotificationTests()
	{
		DIContainer.GetClientConfig().FyberAppId = "12345";
		DIContainer.GetClientConfig().FyberUserId = "standin-user";
		DIContainer.GetClientConfig().FyberSecurityToken = "standin-token";
	}

	[Fact]
	public void WatchedRewardedAdReachesTheRewardCallbackAndTheNextAdIsBuffered()
	{
		Game.ReachCamp();
		bool started = false;
		bool? watched = null;
		Assert.True(DIContainer.GetAdRewardsService().ShowAd(() => started = Game.UiRoot.m_EventSystem.enabled == false, w => watched = w));
		Assert.True(started);
		Assert.True(watched);
		Assert.True(Game.UiRoot.m_EventSystem.enabled);
		watched = null;
		Assert.True(DIContainer.GetAdRewardsService().ShowAd(null, w => watched = w));
		Assert.True(watched);
	}

	[Fact]
	public void AdServiceWithoutASecurityTokenHasNoAdAndAnswersUnwatched()
	{
		Game.ReachCamp();
		string token = DIContainer.GetClientConfig().FyberSecurityToken;
		DIContainer.GetClientConfig().FyberSecurityToken = null;
		FyberAdRewardsServiceImpl service = new FyberAdRewardsServiceImpl();
		Assert.Null(service.Init("12345"));
		DIContainer.GetClientConfig().FyberSecurityToken = token;
		bool? watched = null;
		Assert.False(service.ShowAd(null, w => watched = w));
		Assert.False(watched);
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_Notification", 300);
		Assert.Equal("Popup_Notification", Game.UiRoot.CurrentState);
	}

	[Fact]
	public void PushServiceRefusesAWrongRegionAndRegisteringBeforeItsPlatformIsSet()
	{
		Assert.Throws<ArgumentException>(() => new PushNotificationServiceAwsSnsImpl(new CronJobInvoker(), "mars-north-1:pool", "arn:topic"));
		PushNotificationServiceAwsSnsImpl service = new PushNotificationServiceAwsSnsImpl(new CronJobInvoker(), RegionEndpoint.EUWest1.SystemName + ":pool", "arn:topic");
		Assert.Throws<Exception>(() => service.RegisterDevice());
		Assert.Throws<ArgumentException>(() => service.InitAndroid("", "arn:app"));
	}
}
