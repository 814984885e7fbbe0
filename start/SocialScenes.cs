// The start's scene data for the friends, friend search, messages and leaderboard screens: their categories and list element prefabs.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using static SceneData;

public static class SocialScenes
{
	public static void SetUp(GameObject sceneRoot)
	{
		switch (sceneRoot.name)
		{
			case "Menu_Friends":
				SetUpFriends(sceneRoot);
				break;
			case "Popup_SearchFriend":
				SetField(sceneRoot.GetComponent<SearchFriendPopupUIScene>(), "m_friendSearchResultBlind", NewPart<FriendSearchResultBlind>(sceneRoot, "SearchResult"));
				GiveTextsOwnObjects(sceneRoot, true);
				break;
			case "Popup_Friend":
				GiveTextsOwnObjects(sceneRoot, true);
				break;
			case "Menu_Messages":
				SetUpMessages(sceneRoot);
				break;
			case "Menu_Leaderboards":
				SetUpLeaderboards(sceneRoot);
				break;
		}
	}

	private static void SetUpFriends(GameObject sceneRoot)
	{
		FriendlistUICategoryAllies allies = NewPart<FriendlistUICategoryAllies>(sceneRoot, "Allies");
		AddToPrefab<FriendlistBlind>(GetField(allies, "m_listElementPrefab"));
		FriendlistUICategoryRequests requests = NewPart<FriendlistUICategoryRequests>(sceneRoot, "Requests");
		foreach (string side in new[] { "Received", "Sent" })
		{
			AddToPrefab<FriendlistBlind>(GetField(requests, "m_pfbFriendRequest" + side));
			Transform container = (Transform)GetField(requests, "m_trf" + side + "RequestsContainer");
			((GameObject)GetField(requests, "m_gmoNo" + side + "RequestsDisplay")).transform.SetParent(container, false);
			((Component)GetField(requests, side == "Received" ? "m_btnAcceptAllReceived" : "m_btnRemoveAllSent")).transform.SetParent(container, false);
		}
		FriendlistUICategoryInvite invite = NewPart<FriendlistUICategoryInvite>(sceneRoot, "Invite");
		AddToPrefab<FriendlistSocialBlind>(GetField(invite, "m_fbBlindPrefab"));
		IList rewards = (IList)GetField(invite, "m_inviteRewards");
		for (int i = 0; i < 3; i++)
		{
			rewards.Add(NewPart<FriendlistUIInviteReward>(sceneRoot, "InviteReward" + i));
		}
		foreach (InvitationApp app in new[] { InvitationApp.Twitter, InvitationApp.Whatsapp, InvitationApp.EMail, InvitationApp.SMS })
		{
			SetField(NewPart<InviteButtonController>(invite.gameObject, app + "Invite"), "m_invitationApp", app);
		}
		FriendlistUIScene scene = sceneRoot.GetComponent<FriendlistUIScene>();
		foreach (CategorizedBaseUISceneTab tab in new CategorizedBaseUISceneTab[] { allies, requests, invite })
		{
			AddEntry(scene, "m_categories", "m_CategoryName", tab.name, "m_CategoryTab", tab, "m_NotificationMarker", NewChild(sceneRoot, tab.name + "Notification"));
		}
		GiveTextsOwnObjects(sceneRoot, true);
	}

	private static void SetUpMessages(GameObject sceneRoot)
	{
		MessageUIScene scene = sceneRoot.GetComponent<MessageUIScene>();
		foreach (MessageUiState state in new[] { MessageUiState.Messages, MessageUiState.Requests })
		{
			MessageUIList list = NewPart<MessageUIList>(sceneRoot, state + "List");
			AddToPrefab<MessageUIListElement>(GetField(list, "m_listElementPrefab"));
			SetField(scene, state == MessageUiState.Messages ? "m_messageCategoryScript" : "m_requestCategoryScript", list);
			AddEntry(scene, "m_messageUiCategories", "m_MessageUiState", state, "NotificationObject", NewChild(sceneRoot, state + "Notification"));
		}
	}

	private static void SetUpLeaderboards(GameObject sceneRoot)
	{
		LeaderboardUIScene scene = sceneRoot.GetComponent<LeaderboardUIScene>();
		foreach (LeaderboardUiState state in Enum.GetValues(typeof(LeaderboardUiState)))
		{
			PvPCategoryRankings rankings = NewPart<PvPCategoryRankings>(sceneRoot, state + "Rankings");
			GameObject prefab = (GameObject)GetField(rankings, "m_pvpRankingUiElementPrefab");
			AddToPrefab<AnimatedToggle>(prefab);
			AddToPrefab<PvPRankUIElement>(prefab);
			GiveTextsOwnObjects(prefab, false);
			SetField(scene, "m_" + state.ToString().ToLowerInvariant() + "Rankings", rankings);
			AddEntry(scene, "m_leaderboardUiCategories", "LeaderboardUiState", state, "CategoryToggle", NewPart<AnimatedToggle>(sceneRoot, state + "Toggle"),
				"CategoryRoot", rankings.gameObject, "CategoryAnimator", rankings.gameObject.AddComponent<Animator>());
		}
	}
}
