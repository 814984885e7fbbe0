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

	[SerializeField]
	private float m_claimAnimationLength = 1.25f;

	private List<MessageData> m_messageDataList;

	private List<GameObject> m_messageInstances;

	private MessageUiState m_category;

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
			GameObject gameObject = UnityEngine.Object.Instantiate(m_listElementPrefab);
			if (!(gameObject == null))
			{
				gameObject.transform.SetParent(m_listElementContainer);
				gameObject.transform.localScale = Vector3.one;
				MessageUIListElement component = gameObject.GetComponent<MessageUIListElement>();
				if (!(component == null))
				{
					component.Initialize(messageData, this, m_category);
					m_messageInstances.Add(gameObject);
				}
			}
		}
	}

	private void CleanupList()
	{
		if (!(m_listElementContainer == null))
		{
			for (int num = m_listElementContainer.childCount - 1; num >= 0; num--)
			{
				m_root.ReparentAndDestroy(m_listElementContainer.GetChild(num).gameObject);
			}
		}
	}

	public void OnAcceptAllPressed()
	{
		if (!(m_root != null) || m_messageDataList == null || m_messageDataList.Count <= 0)
		{
			return;
		}
		int num = 0;
		foreach (GameObject messageInstance in m_messageInstances)
		{
			if (messageInstance != null)
			{
				num += messageInstance.GetComponent<MessageUIListElement>().RequiredInventorySlots;
			}
		}
		if (!ControllerContainer.InventoryData.HasCharacterEnoughInventoryCapacity(num, "Menu_Messages"))
		{
			return;
		}
		m_root.Registry.GetMonoBehaviour<Chimera.UI.UIRoot>().ShowUIElement("Element_LoadingSpinner");
		m_claimStartTime = DIContainer.TimingService.GetCurrentTimestampWithMs();
		m_audioManager.PlayFromAsset(m_claimSfx.name);
		foreach (GameObject messageInstance2 in m_messageInstances)
		{
			if (messageInstance2 != null)
			{
				messageInstance2.GetComponent<MessageUIListElement>().TriggerClaimAnimation();
			}
		}
		ControllerContainer.MessageData.ReadMessages(m_root.Character.GetCharacterName(), m_messageDataList, OnMessagesReadCallback, m_category);
	}

	private void OnMessagesReadCallback()
	{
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
		float num = (float)(DIContainer.TimingService.GetCurrentTimestampWithMs() - m_claimStartTime);
		float delay = m_claimAnimationLength - num;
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
		if (!(m_txtMessageAmount == null) && !(m_btnAcceptAll == null) && !(m_noMessagesgGameObject == null))
		{
			int num = 0;
			if (m_messageDataList != null)
			{
				foreach (MessageData messageData in m_messageDataList)
				{
					if (messageData != null && !messageData.IsRead)
					{
						num++;
					}
				}
			}
			if (m_txtMessageAmount != null)
			{
				m_txtMessageAmount.text = string.Format(DIContainer.LocaService.Tr("txt_menu_messages_totalamount"), num);
			}
			m_btnAcceptAll.interactable = num > 0;
			m_noMessagesgGameObject.SetActive(num == 0);
		}
	}
}
