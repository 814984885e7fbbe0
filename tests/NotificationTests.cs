using System;
using Amazon;
using SAC.Shared.Enums;
using UnityEngine;
using Xunit;

public class NotificationTests
{
	[Fact]
	public void TheSilverChestsAdTryWatchedFromTheGachaScreenGrantsADrawOnTheServer()
	{
		Game.PlayWarrior();
		Game.PressCampFeature(FeatureType.Gacha);
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Gacha" && !Game.UiRoot.IsInTransition(), 1500);
		GachaUIScene gacha = Root.Instance.Registry.GetMonoBehaviour<GachaUIScene>();
		GameObject adTryButton = (GameObject)SceneData.GetField(gacha, "m_adTryButtonGameObject");
		Swipe(new Vector3(600f, 300f, 0f), new Vector3(400f, 300f, 0f));
		Game.RunUntil(() => gacha.CurrentActiveGachaChest == GachaChestType.Silver && adTryButton.activeSelf, 120);
		Assert.Equal(GachaChestType.Silver, gacha.CurrentActiveGachaChest);
		Assert.True(adTryButton.activeSelf);
		SAC.Shared.Models.CharacterData server = TestServer.Server.State.Character(Root.Instance.Character.GetCharacterName());
		int opened;
		server.CharacterStatsData.OpenedGacha.TryGetValue("Gacha_Item", out opened);
		gacha.OpenAdGacha();
		Game.RunUntil(() => server.CharacterStatsData.OpenedGacha.ContainsKey("Gacha_Item") && server.CharacterStatsData.OpenedGacha["Gacha_Item"] > opened, 600);
		Assert.Equal(opened + 1, server.CharacterStatsData.OpenedGacha["Gacha_Item"]);
		Game.RunUntil(() => !Game.UiRoot.GetUIElementForState("Element_LoadingSpinner").isActiveAndEnabled && !Game.UiRoot.IsInTransition(), 600);
		gacha.CloseGacha();
		Game.RunUntil(() => false, 120);
		ControllerContainer.UiStack.Back();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Camp" && !Game.UiRoot.IsInTransition(), 1500);
	}

	[Fact]
	public void TheGameCreatesTheAwsPushServiceOfItsConfigWhichRefusesAWrongRegionAndRegisteringBeforeItsPlatformIsSet()
	{
		Game.ReachCamp();
		Assert.IsType<PushNotificationServiceAwsSnsImpl>(DIContainer.GetRemotePushNotificationService());
		Assert.Throws<ArgumentException>(() => new PushNotificationServiceAwsSnsImpl(new CronJobInvoker(), "mars-north-1:pool", "arn:topic"));
		PushNotificationServiceAwsSnsImpl service = new PushNotificationServiceAwsSnsImpl(new CronJobInvoker(), RegionEndpoint.EUWest1.SystemName + ":pool", "arn:topic");
		Assert.Throws<Exception>(() => service.RegisterDevice());
		Assert.Throws<ArgumentException>(() => service.InitAndroid("", "arn:app"));
	}

	private static void Swipe(Vector3 from, Vector3 to)
	{
		Input.mousePosition = from;
		Input.SetMouseButton(0, true);
		Game.RunUntil(() => false, 2);
		for (int i = 1; i <= 4; i++)
		{
			Input.mousePosition = Vector3.Lerp(from, to, i / 4f);
			Game.RunUntil(() => false, 1);
		}
		Input.SetMouseButton(0, false);
		Game.RunUntil(() => false, 2);
	}
}
