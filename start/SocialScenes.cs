// The start's scene data for the friends, friend search, messages and leaderboard screens: their categories and list element prefabs.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

public static class SocialScenes
{
	private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	public static void SetUp(GameObject sceneRoot)
	{
		switch (sceneRoot.name)
		{
			case "Menu_Friends":
				SetUpFriends(sceneRoot);
				break;
			case "Popup_SearchFriend":
				SetField(sceneRoot.GetComponent<SearchFriendPopupUIScene>(), "m_friendSearchResultBlind", NewPart<FriendSearchResultBlind>(sceneRoot, "SearchResult"));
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
			SetField(scene, "m_" + state.ToString().ToLowerInvariant() + "Rankings", rankings);
			AddEntry(scene, "m_leaderboardUiCategories", "LeaderboardUiState", state, "CategoryToggle", NewPart<AnimatedToggle>(sceneRoot, state + "Toggle"),
				"CategoryRoot", rankings.gameObject, "CategoryAnimator", rankings.gameObject.AddComponent<Animator>());
		}
	}

	private static T NewPart<T>(GameObject sceneRoot, string name) where T : Component
	{
		GameObject part = new GameObject(name);
		part.SetActive(false);
		T component = part.AddComponent<T>();
		part.transform.SetParent(sceneRoot.transform, false);
		part.SetActive(true);
		return component;
	}

	private static GameObject NewChild(GameObject sceneRoot, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(sceneRoot.transform, false);
		return child;
	}

	private static void AddToPrefab<T>(object prefab) where T : Component
	{
		Transform transform = ((GameObject)prefab).transform;
		Transform parent = transform.parent;
		transform.SetParent(null, false);
		transform.gameObject.AddComponent<T>();
		transform.SetParent(parent, false);
	}

	private static void AddEntry(object target, string listField, params object[] fieldsAndValues)
	{
		IList list = (IList)GetField(target, listField);
		object entry = Activator.CreateInstance(list.GetType().GetGenericArguments()[0], true);
		for (int i = 0; i < fieldsAndValues.Length; i += 2)
		{
			SetField(entry, (string)fieldsAndValues[i], fieldsAndValues[i + 1]);
		}
		list.Add(entry);
	}

	private static FieldInfo Field(object target, string name)
	{
		for (Type type = target.GetType(); type != null; type = type.BaseType)
		{
			FieldInfo field = type.GetField(name, AnyInstance | BindingFlags.DeclaredOnly);
			if (field != null)
			{
				return field;
			}
		}
		throw new MissingFieldException(target.GetType().Name, name);
	}

	private static object GetField(object target, string name)
	{
		return Field(target, name).GetValue(target);
	}

	private static void SetField(object target, string name, object value)
	{
		Field(target, name).SetValue(target, value);
	}
}
