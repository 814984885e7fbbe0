/*
 * Fills one friend search result row with a player's name, last-online text, avatar, platform icon
 * and per-class levels. It then works out whether the action button should send a request, accept
 * one, or be replaced by a notice. That state comes from three chained asynchronous friend-list
 * lookups. A coroutine started alongside shows the loading spinner only if a lookup reports that
 * it must wait, and the final callback stops the coroutine and hides any spinner it opened. Button
 * presses then call the web client and move the row to its next state.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Chimera.UI;
using SAC.Shared.Enums;
using SAC.Shared.DTO.Friend;
using SAC.Shared.Models;

public class FriendSearchResultBlind : MonoBehaviour
{
	[SerializeField]
	private RawImage m_playerAvatar;
	[SerializeField]
	private Image m_imgSocialPlatform;
	[SerializeField]
	private Text m_playerNameText;
	[SerializeField]
	private TextMeshProUGUI m_lastOnlineTimeText;
	/// <summary>
	/// Each entry pairs a class with the text that shows that class's level;
	/// InitializeClassLevelIcons fills them from the level dictionary.
	/// </summary>
	[SerializeField]
	private List<ClassLevelIcon> m_classLevelIcons;

	[SerializeField]
	private AnimatedButton m_inviteFriendButton;
	[SerializeField]
	private TextMeshProUGUI m_inviteFriendButtonText;
	[SerializeField]
	private TextMeshProUGUI m_inviteFriendNotPossibleText;
	

	private FriendBundleData m_currentFriendBundleData;

	/// <summary>
	/// Holds the bool each friend-list lookup returns; the spinner coroutine polls it every frame
	/// and goes on once it turns true.
	/// </summary>
	private bool m_displayLoadingSpinner;
	/// <summary>
	/// True only after the coroutine has shown the spinner, so the state callback hides a spinner
	/// only when this row opened it.
	/// </summary>
	private bool m_loadingSpinnerActive;
	private Coroutine m_loadingSpinnerActivationListener;

	private Root m_root { get { return Root.Instance; } }
	private UIRoot m_uiRoot { get { return m_root.Registry.GetMonoBehaviour<UIRoot>(); } }
	

	[System.Serializable]
	private class ClassLevelIcon
	{
		public ClassSelection m_ClassSelection;
		public TextMeshProUGUI m_LevelText;
	}

	#region InviteFriendButtonState
	private enum InviteFriendButtonState
	{
		RequestPossible,
		AlreadyInFriendList,
		FriendRequestAvailable,
		RequestPending
	}

	/// <summary>
	/// Decides what OnInviteButtonPressed does; only RequestPossible and FriendRequestAvailable
	/// lead to a web call.
	/// </summary>
	private InviteFriendButtonState m_inviteFriendButtonState;
	#endregion

	public void Initialize(FriendBundleData friendBundleData, Dictionary<ClassSelection, int> characterLevel)
	{
		m_currentFriendBundleData = friendBundleData;

		m_playerNameText.text = m_currentFriendBundleData.CharacterBundle.PlayerName;
		m_lastOnlineTimeText.text = ControllerContainer.FriendData.GetLastOnlineStateString(m_currentFriendBundleData);

		ControllerContainer.SocialData.SetSocialAvatar(this, m_playerAvatar, m_playerNameText, m_currentFriendBundleData);
		ControllerContainer.SocialData.UpdateAchievementServiceAvatars();

		Sprite socialPlatformIcon;
		if (ControllerContainer.SocialData.TryGetSocialPlatformIcon(friendBundleData, out socialPlatformIcon))
		{
			m_imgSocialPlatform.gameObject.SetActive(true);
			m_imgSocialPlatform.sprite = socialPlatformIcon;
		}
		else
		{
			m_imgSocialPlatform.gameObject.SetActive(false);
		}
		

		InitializeClassLevelIcons(characterLevel);

		// The button stays hidden and non-interactive until the lookup chain settles, since the
		// field's default value, RequestPossible, would otherwise let a press send a request
		// before the real state is known.
		m_inviteFriendButton.gameObject.SetActive(false);
		m_inviteFriendNotPossibleText.gameObject.SetActive(false);
		m_inviteFriendButton.interactable = false;

		GetInviteFriendButtonState(friendBundleData, inviteFriendButtonState => 
		{
			m_inviteFriendButtonState = inviteFriendButtonState;
			InitializeInviteButtonState(m_inviteFriendButtonState);
			m_inviteFriendButton.interactable = true;

			// Stopping the coroutine here keeps it from showing the spinner after the state is
			// already known.
			if (m_loadingSpinnerActivationListener != null)
				StopCoroutine(m_loadingSpinnerActivationListener);

			if (m_loadingSpinnerActive)
			{
				m_root.HideLoadingSpinner();
				m_loadingSpinnerActive = false;
			}
		});
	}

	private void InitializeInviteButtonState(InviteFriendButtonState inviteFriendButtonState)
	{
		// For example, RequestPending hides the button and shows the notice with the pending text,
		// while RequestPossible shows the button labelled with the send-request text.
		bool displayInviteFriendButton = (inviteFriendButtonState == InviteFriendButtonState.FriendRequestAvailable || inviteFriendButtonState == InviteFriendButtonState.RequestPossible);

		this.m_inviteFriendButton.gameObject.SetActive(displayInviteFriendButton);
		this.m_inviteFriendNotPossibleText.gameObject.SetActive(!displayInviteFriendButton);

		switch (inviteFriendButtonState)
		{
			case InviteFriendButtonState.RequestPossible:
				this.m_inviteFriendButtonText.text = DIContainer.LocaService.Tr("friends_list_send_friend_request");
				break;
			case InviteFriendButtonState.FriendRequestAvailable:
				this.m_inviteFriendButtonText.text = DIContainer.LocaService.Tr("ui_generic_btn_accept");
				break;
			case InviteFriendButtonState.AlreadyInFriendList:
				this.m_inviteFriendNotPossibleText.text = DIContainer.LocaService.Tr("friends_list_already_in_friend_list");
				break;
			case InviteFriendButtonState.RequestPending:
				this.m_inviteFriendNotPossibleText.text = DIContainer.LocaService.Tr("friends_list_request_pending");
				break;
		}
	}

	private void InitializeClassLevelIcons(Dictionary<ClassSelection, int> characterLevel)
	{
		for (int i = 0; i < this.m_classLevelIcons.Count; i++)
		{
			int level;
			// Classes missing from the dictionary keep whatever level text the icon already had.
			if (characterLevel.TryGetValue(m_classLevelIcons[i].m_ClassSelection, out level))
			{
				this.m_classLevelIcons[i].m_LevelText.text = level.ToString();
			}
		}
	}

	
	#region OnButtonPressed
	public void OnInviteButtonPressed()
	{
		// A press in either of the other two states has no effect.
		if (m_inviteFriendButtonState == InviteFriendButtonState.RequestPossible)
		{
			m_uiRoot.ShowUIElement("Element_LoadingSpinner");
			// This is true when the player's GamecenterId appears among the achievement service's
			// friend ids, and the flag is passed to the web client with the invite.
			bool isSteamFriend = DIContainer.AchievementService.GetFriends().Find(friend => friend.id == m_currentFriendBundleData.GamecenterId) != null;

			DIContainer.SACWebClient.InviteFriend(delegate (InviteFriendResponseDto response) 
			{
				// Once the server responds, the row switches to the pending notice and the local
				// friend data records the invite.
				m_inviteFriendButtonState = InviteFriendButtonState.RequestPending;
				InitializeInviteButtonState(m_inviteFriendButtonState);
				ControllerContainer.FriendData.InviteFriend(m_currentFriendBundleData, false);
				m_root.HideLoadingSpinner();
			}, m_currentFriendBundleData.CharacterBundle.AccountId, false, isSteamFriend, false);

			
		}
		else if (m_inviteFriendButtonState == InviteFriendButtonState.FriendRequestAvailable)
		{
			m_uiRoot.ShowUIElement("Element_LoadingSpinner");

			DIContainer.SACWebClient.AcceptFriend(delegate (AcceptFriendResponseDto response) 
			{
				// Accepting moves the row straight to the already-a-friend notice.
				m_inviteFriendButtonState = InviteFriendButtonState.AlreadyInFriendList;
				InitializeInviteButtonState(m_inviteFriendButtonState);

				m_currentFriendBundleData.FriendStatus = FriendStatus.IncomingRequest;
				ControllerContainer.FriendData.AcceptFriendRequest(m_currentFriendBundleData);

				m_root.HideLoadingSpinner();
			}, new List<string>() { m_currentFriendBundleData.CharacterBundle.AccountId });
		}
	}

	public void OnInspectButtonPressed()
	{
		DIContainer.PopupService.DisplayFriendInfoPopup(m_currentFriendBundleData, null);
	}

	#endregion

	/// <summary>
	/// Checks accepted friends first, then incoming requests, then sent requests, and stops at the
	/// first list that contains the account id. A null list counts as not containing it, and an
	/// account found in none of them yields RequestPossible.
	/// </summary>
	private void GetInviteFriendButtonState(FriendBundleData friendBundleData, System.Action<InviteFriendButtonState> onInviteFriendButtonStateDefined)
	{
		// The flag is cleared before the coroutine starts, so the coroutine waits for this call's
		// lookups rather than for a value left by an earlier Initialize.
		m_displayLoadingSpinner = false;
		m_loadingSpinnerActivationListener = StartCoroutine(ListenToLoadingSpinnerActivation());

		m_displayLoadingSpinner = ControllerContainer.FriendData.GetAcceptedFriendlist(delegate (Dictionary<string, FriendBundleData> acceptedFriendList) 
		{
			if (acceptedFriendList != null && acceptedFriendList.ContainsKey(friendBundleData.CharacterBundle.AccountId))
			{
				onInviteFriendButtonStateDefined(InviteFriendButtonState.AlreadyInFriendList);

			}
			else
			{
				m_displayLoadingSpinner = ControllerContainer.FriendData.GetIncomingFriendRequests(delegate (Dictionary<string, FriendBundleData> incomingFriendRequests)
				{
					if (incomingFriendRequests != null && incomingFriendRequests.ContainsKey(friendBundleData.CharacterBundle.AccountId))
					{
						onInviteFriendButtonStateDefined(InviteFriendButtonState.FriendRequestAvailable);
					}
					else
					{
						m_displayLoadingSpinner = ControllerContainer.FriendData.GetSentFriendRequests(delegate (Dictionary<string, FriendBundleData> sentFriendRequests)
						{
							onInviteFriendButtonStateDefined((sentFriendRequests != null && sentFriendRequests.ContainsKey(friendBundleData.CharacterBundle.AccountId) ? InviteFriendButtonState.RequestPending : InviteFriendButtonState.RequestPossible ));
						});
					}
				});
			}
		});
	}

	/// <summary>
	/// Waits frame by frame until a lookup reports that it must wait. It then waits for any spinner
	/// already shown to close before showing its own and marking it active.
	/// </summary>
	private IEnumerator ListenToLoadingSpinnerActivation()
	{
		while (!m_displayLoadingSpinner)
			yield return null;

		var loadingSpinnerElement = m_uiRoot.GetUIElementForState("Element_LoadingSpinner");
		if (loadingSpinnerElement != null)
		{
			while (loadingSpinnerElement.gameObject.activeSelf)
				yield return null;
		}

		m_loadingSpinnerActive = true;
		m_uiRoot.ShowUIElement("Element_LoadingSpinner");
	}
}
