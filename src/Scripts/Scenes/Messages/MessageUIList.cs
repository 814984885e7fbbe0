/*
 * Builds and manages the message list for one category. Initialize sorts the given messages newest
 * first and, at the end of the frame, replaces the container's children with one list element per
 * message, then refreshes the top bar once the object is enabled. The accept-all path checks
 * inventory space for all elements' required slots, shows a spinner, plays the claim sound and
 * animations and sends a read request. Its callback marks every message read and destroys the
 * elements once the claim animation has had time to finish. The top bar shows the unread count and
 * enables accept-all only while unread messages remain.
 */
using Chimera.UI;
using SAC.Shared.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class MessageUIList : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI m_txtMessageAmount;

	[SerializeField]
	private GameObject m_noMessagesgGameObject;

	[SerializeField]
	private AnimatedButton m_btnAcceptAll;

	[SerializeField]
	private Transform m_listElementContainer;

	[SerializeField]
	private GameObject m_listElementPrefab;

	[SerializeField]
	private GameObject m_claimSfx;

	/// <summary>
	/// Minimum time the claim animation is given before the claimed elements are destroyed.
	/// </summary>
	[SerializeField]
	private float m_claimAnimationLength = 1.25f;

	private List<MessageData> m_messageDataList;

	/// <summary>
	/// Holds only instantiated elements that carry a MessageUIListElement; destroyed entries are
	/// pruned in RefreshUiStateDelayed.
	/// </summary>
	private List<GameObject> m_messageInstances;

	private MessageUiState m_category;

	/// <summary>
	/// Taken when accept-all starts and used to work out how much animation time is left when the
	/// read callback runs.
	/// </summary>
	private double m_claimStartTime;

	private Root m_root => Root.Instance;

	private MessageUIScene m_messageUiScene => m_root.Registry.GetMonoBehaviour<MessageUIScene>();

	private AudioManager m_audioManager => m_root.AudioManager;

	public void Initialize(List<MessageData> messages, MessageUiState category)
	{
		m_messageDataList = messages;
		m_category = category;
		if (m_messageDataList != null)
		{
			// List.Sort works in place, so the caller's list is reordered too.
			m_messageDataList.Sort(new Comparison<MessageData>(CompareMessageSendTime));
		}
		m_root.CallDelayed(new WaitForEndOfFrame(), delegate
		{
			InitializeMessages();
			m_root.WaitForGameObjectEnabled(base.gameObject, delegate
			{
				RefreshUiState();
			});
		});
	}

	private int CompareMessageSendTime(MessageData left, MessageData right)
	{
		// Null entries sort before all others; otherwise a later SendTime sorts first, e.g. 5
		// against 3 returns -1, putting the message sent at 5 ahead.
		if (right == null)
		{
			return 1;
		}
		if (left == null)
		{
			return -1;
		}
		if (left.SendTime < right.SendTime)
		{
			return 1;
		}
		if (left.SendTime == right.SendTime)
		{
			return 0;
		}
		return -1;
	}

	private void InitializeMessages()
	{
		CleanupList();
		m_messageInstances = new List<GameObject>();
		// The container is cleared before this check, so a null or empty list leaves no elements
		// behind.
		if (m_messageDataList == null || m_messageDataList.Count <= 0)
		{
			return;
		}
		foreach (MessageData messageData in m_messageDataList)
		{
			if (messageData == null)
			{
				continue;
			}
			GameObject listElementObject = UnityEngine.Object.Instantiate(m_listElementPrefab);
			if (!(listElementObject == null))
			{
				listElementObject.transform.SetParent(m_listElementContainer);
				listElementObject.transform.localScale = Vector3.one;
				MessageUIListElement listElement = listElementObject.GetComponent<MessageUIListElement>();
				if (!(listElement == null))
				{
					listElement.Initialize(messageData, this, m_category);
					// Only elements with a MessageUIListElement component are tracked, so
					// accept-all and refresh act on those alone.
					m_messageInstances.Add(listElementObject);
				}
			}
		}
	}

	private void CleanupList()
	{
		if (!(m_listElementContainer == null))
		{
			// Walks from last to first so that removing a child does not shift the indices still
			// to be visited.
			for (int i = m_listElementContainer.childCount - 1; i >= 0; i--)
			{
				m_root.ReparentAndDestroy(m_listElementContainer.GetChild(i).gameObject);
			}
		}
	}

	public void OnAcceptAllPressed()
	{
		if (!(m_root != null) || m_messageDataList == null || m_messageDataList.Count <= 0)
		{
			return;
		}
		int requiredSlots = 0;
		foreach (GameObject messageInstance in m_messageInstances)
		{
			if (messageInstance != null)
			{
				// Slots are summed over all tracked elements, e.g. 1, 0 and 2 give 3; if the
				// inventory cannot take that many, the claim stops before any UI changes.
				requiredSlots += messageInstance.GetComponent<MessageUIListElement>().RequiredInventorySlots;
			}
		}
		if (!ControllerContainer.InventoryData.HasCharacterEnoughInventoryCapacity(requiredSlots, "Menu_Messages"))
		{
			return;
		}
		m_root.Registry.GetMonoBehaviour<Chimera.UI.UIRoot>().ShowUIElement("Element_LoadingSpinner");
		m_claimStartTime = DIContainer.TimingService.GetCurrentTimestampWithMs();
		m_audioManager.PlayFromAsset(m_claimSfx.name);
		foreach (GameObject messageInstance in m_messageInstances)
		{
			if (messageInstance != null)
			{
				messageInstance.GetComponent<MessageUIListElement>().TriggerClaimAnimation();
			}
		}
		// The whole message list is sent, not only the unread entries.
		ControllerContainer.MessageData.ReadMessages(m_root.Character.GetCharacterName(), m_messageDataList, OnMessagesReadCallback, m_category);
	}

	private void OnMessagesReadCallback()
	{
		// Spinner and resource bar are refreshed before the null check, so they update even when
		// there is nothing left to mark or destroy.
		m_root.Registry.GetMonoBehaviour<Chimera.UI.UIRoot>().HideUIElement("Element_LoadingSpinner");
		m_root.Registry.GetMonoBehaviour<ResourcesUIElement>().RefreshResourceBar();
		if (m_messageDataList == null || m_messageInstances == null)
		{
			return;
		}
		foreach (MessageData messageData in m_messageDataList)
		{
			messageData.IsRead = true;
		}
		// Example: with a length of 1.25 and 0.5 elapsed, destruction waits 0.75; if the callback
		// came later than the animation length, Max makes the delay 0.
		float elapsedTime = (float)(DIContainer.TimingService.GetCurrentTimestampWithMs() - m_claimStartTime);
		float delay = m_claimAnimationLength - elapsedTime;
		m_root.CallDelayed(Mathf.Max(delay, 0f), delegate
		{
			foreach (GameObject messageInstance in m_messageInstances)
			{
				if (messageInstance != null)
				{
					m_root.ReparentAndDestroy(messageInstance.gameObject);
				}
				RefreshUiState();
			}
			m_messageInstances.Clear();
		});
	}

	public void RefreshUiState()
	{
		StartCoroutine(RefreshUiStateDelayed());
	}

	private IEnumerator RefreshUiStateDelayed()
	{
		if (m_messageInstances != null)
		{
			// Waits one frame because Unity destroys objects at the end of the frame; only then do
			// destroyed entries compare equal to null and get removed.
			yield return null;
			int messageIndex = m_messageInstances.Count - 1;
			while (messageIndex >= 0)
			{
				if (m_messageInstances[messageIndex] == null)
				{
					m_messageInstances.RemoveAt(messageIndex);
				}
				messageIndex--;
			}
			RefreshTopBar();
			if (m_messageUiScene != null)
			{
				m_messageUiScene.RefreshNotificationMarkers();
			}
		}
	}

	private void RefreshTopBar()
	{
		// Does nothing unless all three top-bar references are set.
		if (!(m_txtMessageAmount == null) && !(m_btnAcceptAll == null) && !(m_noMessagesgGameObject == null))
		{
			int unreadCount = 0;
			if (m_messageDataList != null)
			{
				foreach (MessageData messageData in m_messageDataList)
				{
					if (messageData != null && !messageData.IsRead)
					{
						unreadCount++;
					}
				}
			}
			if (m_txtMessageAmount != null)
			{
				m_txtMessageAmount.text = string.Format(DIContainer.LocaService.Tr("txt_menu_messages_totalamount"), unreadCount);
			}
			// Accept-all is clickable only with at least one unread message, and the empty-state
			// object shows exactly when none are unread.
			m_btnAcceptAll.interactable = unreadCount > 0;
			m_noMessagesgGameObject.SetActive(unreadCount == 0);
		}
	}
}
