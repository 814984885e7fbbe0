using System.Collections.Generic;
using System.Linq;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FriendTests
{
	[Fact]
	public void OpeningTheFriendsScreenListsTheAlliesFromTheServer()
	{
		OpenFriends();
		List<FriendlistBlind> blinds = Blinds("Allies");
		string[] allies = TestServer.Server.State.Data.Friends.Where(f => f.FriendStatus == FriendStatus.Friend).Select(f => f.CharacterBundle.PlayerName).OrderBy(n => n).ToArray();
		Assert.NotEmpty(allies);
		Assert.Equal(allies, blinds.Select(b => ((Text)Get(b, "m_txtPlayerName")).text).OrderBy(n => n).ToArray());
	}

	[Fact]
	public void AcceptingAReceivedRequestMakesThePlayerAnAllyOnTheServerAndInTheAlliesList()
	{
		OpenFriends();
		FriendlistUIScene scene = Root.Instance.Registry.GetMonoBehaviour<FriendlistUIScene>();
		scene.GoToCategory("Requests");
		Game.RunUntil(() => Blinds("Requests").Count > 0, 300);
		FriendlistBlind received = Blinds("Requests").First(b => b.transform.parent.name == "trfReceivedRequestsContainer");
		FriendBundleData request = (FriendBundleData)Get(received, "m_friendBundleData");
		int allies = ControllerContainer.FriendData.GetFriendCount(FriendStatus.Friend);
		GameObject marker = scene.transform.Find("RequestsNotification").gameObject;
		Assert.True(marker.activeSelf);
		received.OnAcceptanceSelected(true);
		Game.RunUntil(() => !received, 300);
		Game.RunUntil(() => !marker.activeSelf, 60);
		Assert.Equal(FriendStatus.Friend, TestServer.Server.State.Friend(request.CharacterBundle.AccountId).FriendStatus);
		Assert.Equal(allies + 1, ControllerContainer.FriendData.GetFriendCount(FriendStatus.Friend));
		Assert.False(ControllerContainer.FriendData.HasIncomingRequests());
		Assert.False(marker.activeSelf);
		scene.GoToCategory("Allies");
		Game.RunUntil(() => Blinds("Allies").Any(b => Get(b, "m_friendBundleData") == request), 300);
		Assert.Contains(Blinds("Allies"), b => Get(b, "m_friendBundleData") == request);
	}

	[Fact]
	public void SearchingAReferralCodeFindsThePlayerAndSendingTheRequestLeavesItPending()
	{
		OpenFriends();
		FriendBundleData player = TestServer.Server.State.Data.OtherPlayers.First(p => p.CharacterBundle.AccountId == "standin-player-3");
		SearchFriendPopupUIScene popup = Search("ODO00003");
		FriendSearchResultBlind result = (FriendSearchResultBlind)Get(popup, "m_friendSearchResultBlind");
		Game.RunUntil(() => ((AnimatedButton)Get(result, "m_inviteFriendButton")).interactable, 300);
		Assert.True(result.gameObject.activeSelf);
		Assert.Equal(player.CharacterBundle.PlayerName, ((Text)Get(result, "m_playerNameText")).text);
		Assert.True(((AnimatedButton)Get(result, "m_inviteFriendButton")).gameObject.activeSelf);
		result.OnInviteButtonPressed();
		Game.RunUntil(() => ((TMPro.TextMeshProUGUI)Get(result, "m_inviteFriendNotPossibleText")).gameObject.activeSelf, 300);
		Assert.Equal(FriendStatus.OutgoingRequest, TestServer.Server.State.Friend(player.CharacterBundle.AccountId).FriendStatus);
		Assert.False(((AnimatedButton)Get(result, "m_inviteFriendButton")).gameObject.activeSelf);
		Dictionary<string, FriendBundleData> sent = null;
		ControllerContainer.FriendData.GetSentFriendRequests(list => sent = list);
		Assert.True(sent.ContainsKey(player.CharacterBundle.AccountId));
		popup.OnCloseButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Friends" && !Game.UiRoot.IsInTransition(), 300);
	}

	[Fact]
	public void ReferralSearchRefusesAWrongLengthAndShowsNoResultForTheOwnOrAnUnknownCode()
	{
		OpenFriends();
		SearchFriendPopupUIScene popup = OpenSearch();
		popup.OnInputValueChanged("abc");
		EngineLoop.RunFrames(2);
		Assert.False(((AnimatedButton)Get(popup, "m_searchButton")).interactable);
		Assert.True(((GameObject)Get(popup, "m_referralCodeNotValidError")).activeSelf);
		foreach (string code in new[] { ControllerContainer.Account.GetFriendReferralCode(), "zzzzzzzz" })
		{
			popup = Search(code);
			GameObject noResult = (GameObject)Get(popup, "m_noResultDisplayGameObject");
			Game.RunUntil(() => noResult.activeSelf, 300);
			Assert.True(noResult.activeSelf);
			Assert.False(((FriendSearchResultBlind)Get(popup, "m_friendSearchResultBlind")).gameObject.activeSelf);
		}
		popup.OnCloseButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Friends" && !Game.UiRoot.IsInTransition(), 300);
	}

	private static SearchFriendPopupUIScene OpenSearch()
	{
		if (Game.UiRoot.CurrentState == "Popup_SearchFriend")
		{
			ControllerContainer.UiStack.Back();
			Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Friends" && !Game.UiRoot.IsInTransition(), 300);
		}
		Root.Instance.Registry.GetMonoBehaviour<FriendlistUIScene>().GoToCategory("Invite");
		FriendlistReferralCodeUIElement referral = Root.Instance.Registry.GetMonoBehaviour<FriendlistUIScene>().transform.Find("Invite").GetComponentInChildren<FriendlistReferralCodeUIElement>();
		referral.OpenReferralCodeInputPopup();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_SearchFriend" && !Game.UiRoot.IsInTransition(), 300);
		Assert.Equal("Popup_SearchFriend", Game.UiRoot.CurrentState);
		return Root.Instance.Registry.GetMonoBehaviour<SearchFriendPopupUIScene>();
	}

	private static SearchFriendPopupUIScene Search(string code)
	{
		SearchFriendPopupUIScene popup = OpenSearch();
		popup.OnInputValueChanged(code);
		popup.OnInputDone();
		Game.RunUntil(() => !Game.UiRoot.ActiveUiElements.Contains("Element_LoadingSpinner"), 300);
		return popup;
	}

	private static void OpenFriends()
	{
		Game.ReachCamp();
		FriendlistUIScene scene = Root.Instance.Registry.GetMonoBehaviour<FriendlistUIScene>();
		bool initialized = false;
		scene.Initialize(() => initialized = true);
		Game.RunUntil(() => initialized, 600);
		Game.UiRoot.SwitchUiState("Menu_Friends");
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Friends" && !Game.UiRoot.IsInTransition() && !Game.UiRoot.ActiveUiElements.Contains("Element_LoadingSpinner"), 600);
		Assert.Equal("Menu_Friends", Game.UiRoot.CurrentState);
	}

	private static List<FriendlistBlind> Blinds(string category)
	{
		GameObject tab = Root.Instance.Registry.GetMonoBehaviour<FriendlistUIScene>().transform.Find(category).gameObject;
		return tab.GetComponentsInChildren<FriendlistBlind>().Where(b => b.gameObject.name.EndsWith("(Clone)")).ToList();
	}

	private static object Get(object target, string field)
	{
		return SceneData.GetField(target, field);
	}
}
