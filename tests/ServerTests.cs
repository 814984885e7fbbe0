using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Assets.Scripts.Infrastructure;
using Chimera.UI;
using GameServerStub;
using SAC.Shared.DTO.Account;
using SAC.Shared.DTO.Shop;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;
using Xunit;

public class ServerTests
{
	[Fact]
	public void PingLoginAndPurchaseReachTheirCallbacksAndAPurchaseWithTooLittleCurrencyReachesTheServerErrorHandler()
	{
		GameServer server = TestServer.Server;
		Game.ReachCamp();
		UIRoot uiRoot = Game.UiRoot;
		SacWebClient client = DIContainer.SACWebClient;
		int ping = 0;
		client.Ping(status => ping = status);
		RunUntil(() => ping != 0);
		Assert.Equal(200, ping);

		AccountResponseDto login = null;
		client.Login(response => login = response, DIContainer.StorageService.GetString("guestaccountid"), string.Empty, DIContainerConfiguration.BalancingDataVersion,
			string.Empty, ControllerContainer.SocialData.GetFacebookIdAsLong(string.Empty), string.Empty, 0, string.Empty, string.Empty, string.Empty);
		RunUntil(() => login != null);
		Assert.Equal(server.State.Data.Account.AccountId, login.Account.AccountId);
		Assert.False(string.IsNullOrEmpty(login.Account.Usertoken));

		int gold = Currency(server.State.Character("Warrior").Inventory, InventorySubType.Gold);
		BuyShopOfferResponseDTO bought = null;
		client.BuyShopOffer(response => bought = response, "Warrior", "Offer_Potion");
		RunUntil(() => bought != null);
		Assert.Equal(gold - 50, Currency(DIContainer.InventoryBlobHelper.ToInventoryList(bought.InventoryBlob), InventorySubType.Gold));

		InventoryData diamonds = server.State.Character("Seraphim").Inventory.First(i => i.Subtype == (int)InventorySubType.Diamond);
		int owned = diamonds.Value;
		diamonds.Value = 10;
		bool answered = false;
		uiRoot.ShowUIElement("Element_LoadingSpinner");
		try
		{
			client.BuyShopOffer(response => answered = true, "Seraphim", "Offer_Stamina");
			RunUntil(() => uiRoot.CurrentState == "Popup_Notification");
			Assert.Equal(10, diamonds.Value);
		}
		finally
		{
			diamonds.Value = owned;
		}
		Assert.False(answered);
		DIContainer.PopupService.OnAccept(PopupType.Notification);
		RunUntil(() => uiRoot.CurrentState == "Menu_Camp");
	}

	private static int Currency(List<InventoryData> inventory, InventorySubType currency)
	{
		return inventory.Where(i => i.Subtype == (int)currency).Sum(i => i.Value);
	}

	private static void RunUntil(Func<bool> done)
	{
		for (int frame = 0; frame < 3000 && !done(); frame++)
		{
			EngineLoop.RunFrames(1);
			Thread.Sleep(1);
		}
		Assert.True(done());
	}
}
