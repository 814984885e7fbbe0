using System.Collections.Generic;
using System.Linq;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;
using Xunit;

public class FriendTests
{
	[Fact]
	public void TheCampButtonListsTheAlliesAndASearchAcceptsARequestAndInvitesAPlayer()
	{
		FriendlistUIScene scene = OpenFriends();
		FriendlistBlind brann = Blinds("Allies").Single(b => CampTests.Text(b, "m_txtPlayerName") == "Brann");
		Assert.StartsWith(DIContainer.Character.GetLocalizedCharacterame("Warrior"), CampTests.Text(brann, "m_txtHeroInfo"));
		brann.OnInspectButtonPressed();
		PvPTests.RunUntilShown("Popup_Friend", 300);
		FriendInfoPopupUIScene info = Root.Instance.Registry.GetMonoBehaviour<FriendInfoPopupUIScene>();
		Assert.Equal(DIContainer.Character.GetLocalizedCharacterame("Warrior"), CampTests.Text(info, "m_txtHeroInfo"));
		Assert.True(int.TryParse(CampTests.Text(info, "m_txtCombatPower"), out int combatPower));
		Screens.Back("Menu_Friends");
		Search("LYRA0002").OnInviteButtonPressed();
		Game.RunUntil(() => !Game.UiRoot.ActiveUiElements.Contains("Element_LoadingSpinner"), 300);
		Assert.Equal(FriendStatus.Friend, TestServer.Server.State.Friend("standin-friend-2").FriendStatus);
		Screens.Back("Menu_Friends");
		Search("ODO00003").OnInviteButtonPressed();
		Game.RunUntil(() => TestServer.Server.State.Player("standin-player-3").FriendStatus == FriendStatus.OutgoingRequest, 300);
		Assert.Equal(FriendStatus.OutgoingRequest, TestServer.Server.State.Player("standin-player-3").FriendStatus);
		Screens.Back("Menu_Friends");
		scene.GoToCategory("Requests");
		Game.RunUntil(() => Blinds("Requests").Any(b => CampTests.Text(b, "m_txtPlayerName") == "Odo"), 300);
		Assert.DoesNotContain(Blinds("Requests"), b => CampTests.Text(b, "m_txtPlayerName") == "Lyra");
		scene.GoToCategory("Allies");
		Game.RunUntil(() => Blinds("Allies").Any(b => CampTests.Text(b, "m_txtPlayerName") == "Lyra"), 300);
		Assert.Contains("Lyra", Blinds("Allies").Select(b => CampTests.Text(b, "m_txtPlayerName")));
		Screens.Back("Menu_Camp");
	}

	[Fact]
	public void AcceptingAReceivedRequestMakesThePlayerAnAllyAndClearsTheMarker()
	{
		FriendlistUIScene scene = OpenFriends();
		scene.GoToCategory("Requests");
		Game.RunUntil(() => Blinds("Requests").Any(b => CampTests.Text(b, "m_txtPlayerName") == "Kael"), 300);
		FriendlistBlind received = Blinds("Requests").Single(b => CampTests.Text(b, "m_txtPlayerName") == "Kael");
		received.OnAcceptanceSelected(true);
		Game.RunUntil(() => !received, 300);
		Assert.Equal(FriendStatus.Friend, TestServer.Server.State.Friend("standin-friend-4").FriendStatus);
		GameObject marker = scene.transform.Find("RequestsNotification").gameObject;
		Game.RunUntil(() => marker.activeSelf == ControllerContainer.FriendData.HasIncomingRequests(), 60);
		Assert.Equal(ControllerContainer.FriendData.HasIncomingRequests(), marker.activeSelf);
		PvPTests.RunUntilShown("Menu_Friends", 300);
		scene.GoToCategory("Allies");
		Game.RunUntil(() => Blinds("Allies").Any(b => CampTests.Text(b, "m_txtPlayerName") == "Kael"), 300);
		Assert.Contains("Kael", Blinds("Allies").Select(b => CampTests.Text(b, "m_txtPlayerName")));
		Screens.Back("Menu_Camp");
	}

	[Fact]
	public void ReferralSearchRefusesAWrongLengthAndShowsNoResultForTheOwnOrAnUnknownCode()
	{
		OpenFriends();
		SearchFriendPopupUIScene popup = Type("abc");
		Assert.False(((AnimatedButton)SceneData.GetField(popup, "m_searchButton")).interactable);
		Screens.Back("Menu_Friends");
		foreach (string code in new[] { ControllerContainer.Account.GetFriendReferralCode(), "zzzzzzzz" })
		{
			Search(code);
			GameObject noResult = (GameObject)SceneData.GetField(popup, "m_noResultDisplayGameObject");
			Game.RunUntil(() => noResult.activeSelf, 300);
			Assert.True(noResult.activeSelf);
			Assert.False(((FriendSearchResultBlind)SceneData.GetField(popup, "m_friendSearchResultBlind")).gameObject.activeSelf);
			Screens.Back("Menu_Friends");
		}
		Screens.Back("Menu_Camp");
	}

	private static SearchFriendPopupUIScene Type(string code)
	{
		FriendlistUIScene scene = Root.Instance.Registry.GetMonoBehaviour<FriendlistUIScene>();
		scene.GoToCategory("Invite");
		FriendlistReferralCodeUIElement referral = scene.GetComponentInChildren<FriendlistReferralCodeUIElement>();
		Game.RunUntil(() => CampTests.Text(referral, "m_referralCodeText") != string.Empty, 10);
		Assert.Equal(ControllerContainer.Account.GetFriendReferralCode(), CampTests.Text(referral, "m_referralCodeText"));
		referral.OpenReferralCodeInputPopup();
		PvPTests.RunUntilShown("Popup_SearchFriend", 300);
		SearchFriendPopupUIScene popup = Root.Instance.Registry.GetMonoBehaviour<SearchFriendPopupUIScene>();
		popup.OnInputValueChanged(code);
		EngineLoop.RunFrames(2);
		return popup;
	}

	private static FriendSearchResultBlind Search(string code)
	{
		SearchFriendPopupUIScene popup = Type(code);
		popup.SearchPlayersWithReferralCode();
		FriendSearchResultBlind result = (FriendSearchResultBlind)SceneData.GetField(popup, "m_friendSearchResultBlind");
		Game.RunUntil(() => (result.gameObject.activeSelf && ((AnimatedButton)SceneData.GetField(result, "m_inviteFriendButton")).interactable) || ((GameObject)SceneData.GetField(popup, "m_noResultDisplayGameObject")).activeSelf, 300);
		return result;
	}

	private static FriendlistUIScene OpenFriends()
	{
		Game.PlayWarrior();
		Screens.Press(FeatureType.Friends, "Menu_Friends");
		return Root.Instance.Registry.GetMonoBehaviour<FriendlistUIScene>();
	}

	private static List<FriendlistBlind> Blinds(string category)
	{
		GameObject tab = Root.Instance.Registry.GetMonoBehaviour<FriendlistUIScene>().transform.Find(category).gameObject;
		return tab.GetComponentsInChildren<FriendlistBlind>().Where(b => b.gameObject.name.EndsWith("(Clone)")).ToList();
	}
}
