using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AccountTests
{
	[Fact]
	public void RenamingThroughThePopupReachesTheServerAndTheAccountShowsTheNewName()
	{
		AccountUIScene account = OpenAccount();
		account.OnChangeNameButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_Rename" && !Game.UiRoot.IsInTransition(), 600);
		PlayerRenamePopupUIScene popup = Root.Instance.Registry.GetMonoBehaviour<PlayerRenamePopupUIScene>();
		string name = "Renamed" + (TestServer.Server.State.Data.PlayerName == "Renamed1" ? "2" : "1");
		popup.OnInputValueChanged(name);
		EngineLoop.RunFrames(1);
		popup.OnAcceptButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Account" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal(name, TestServer.Server.State.Data.PlayerName);
		Assert.Equal(name, ControllerContainer.Account.PlayerName);
		Assert.Equal(name, account.GetComponentInChildren<Text>(true).text);
	}

	private static AccountUIScene OpenAccount()
	{
		Game.ReachCamp();
		Root.Instance.Registry.GetMonoBehaviour<ResourcesUIElement>().GoToAccountSettings();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Account" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal("Menu_Account", Game.UiRoot.CurrentState);
		return Root.Instance.Registry.GetMonoBehaviour<AccountUIScene>();
	}
}
