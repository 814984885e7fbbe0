/*
 * Shows one inbox message as a list row, with its sender, send date, text, attachment slots and a
 * live countdown to expiry. Initialize stores the message, the owning MessageUIList and the
 * category, fills the texts and attachment blinds, and adds up the inventory slots the attachments
 * would use. It then sets the initialized flag, which lets Update refresh the countdown every
 * frame. Accepting checks inventory capacity against that slot count, starts the claim sound and
 * animation, and asks the message controller to mark the message read. The read callback refreshes
 * the resource bar and the owning list, then destroys the row once the claim animation has had
 * time to play.
 */
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MessageUIListElement : MonoBehaviour
{
    [SerializeField]
	private TextMeshProUGUI m_txtDespatcher;
	[SerializeField]
	private TextMeshProUGUI m_txtSendDate;
	[SerializeField]
    private TextMeshProUGUI m_txtExpireTime;
	[SerializeField]
    private TextMeshProUGUI m_txtMessage;
	[SerializeField]
	private Animator m_messageAnimator;
	[SerializeField]
	private float m_claimAnimationLength = 1.25f;
	[SerializeField]
    private GameObject m_claimSfx;
	[SerializeField]
    private VerticalLayoutGroup m_messageLayoutGroup;
	[SerializeField]
    private List<Attachment> m_attachments;

	private MessageData m_messageData;
	private double m_claimStartTime = 0;
	private MessageUIList m_messageUiList;
	private bool m_isInitialized;
	private MessageUiState m_category;
	/// <summary>
	/// Sum built in InitializeAttachementBlinds of the new inventory slots this message's
	/// attachments would occupy; OnAcceptMessagePressed checks it against capacity.
	/// </summary>
	private int m_requiredInventorySlots;

	/// <summary>
	/// Right padding for the message layout, chosen by how many attachment slots the row has; 552
	/// is used at four or more slots, 436 below that.
	/// </summary>
	private const int WidePadding = 552;
	private const int NormalPadding = 436;
    [System.Serializable]
    private class Attachment
    {
        public GameObject m_Frame;
        public InventoryBlind m_Blind;
    }
	

	private Root m_root
	{
		get { return Root.Instance; }
	}

	private UIRoot m_uiRoot
	{
		get { return m_root.Registry.GetMonoBehaviour<UIRoot>(); }
	}

	private AudioManager m_audioManager
	{
		get { return m_root.AudioManager; }
	}

	public int RequiredInventorySlots { get { return m_requiredInventorySlots; } }


    private void Update()
    {
		// Until Initialize has run, m_messageData is unset, so the countdown must not be computed.
		if (m_isInitialized)
		{
			RefreshExpirationDate();
		}
    }

    public void Initialize(MessageData messageData, MessageUIList messageUiList, MessageUiState category)
	{
		m_messageData = messageData;
		m_messageUiList = messageUiList;
		m_category = category;

		InitializeTexts();
		InitializeAttachementBlinds();
		// The flag is set before RefreshExpirationDate because that method returns early while it
		// is false.
		m_isInitialized = true;

		RefreshExpirationDate();
	}

	public void OnAcceptMessagePressed()
	{
		if (m_root != null)
		{
			// The check uses the slot count gathered during Initialize; on failure nothing else
			// happens, so no spinner, sound or request.
			if (!ControllerContainer.InventoryData.HasCharacterEnoughInventoryCapacity(m_requiredInventorySlots, "Menu_Messages"))
			{
				return;
			}

			m_uiRoot.ShowUIElement("Element_LoadingSpinner");

			// The start time is kept so the read callback can subtract the time already spent from
			// the remaining animation delay.
			m_claimStartTime = DIContainer.TimingService.GetCurrentTimestampWithMs();
			m_audioManager.PlayFromAsset(m_claimSfx.name);
			TriggerClaimAnimation();
			// Only this row's message is sent, wrapped in a one-element list, along with the
			// category it was listed under.
			ControllerContainer.MessageData.ReadMessages(m_root.Character.GetCharacterName(), new List<MessageData> {m_messageData}, OnMessagesReadCallback, m_category);
		}
	}

	public void TriggerClaimAnimation()
	{
		if (m_messageAnimator != null)
		{
			m_messageAnimator.SetTrigger("Claim");
		}
	}

    private void OnMessagesReadCallback()
	{
        m_root.HideLoadingSpinner();

		m_root.Registry.GetMonoBehaviour<ResourcesUIElement>().RefreshResourceBar();

		// The message is flagged read locally so that the owning list's refresh, and the scene's
		// read-message filter, drop it.
		m_messageData.IsRead = true;
		m_messageUiList.RefreshUiState();

		// Example: with a length of 1.25 and 0.4 elapsed, the row is destroyed after 0.85; if the
		// request took longer than the animation, the delay is clamped to 0.
		float elapsedTime = (float) (DIContainer.TimingService.GetCurrentTimestampWithMs() - m_claimStartTime);
		float remainingTime = m_claimAnimationLength - elapsedTime;
		m_root.CallDelayed(Mathf.Max(remainingTime, 0), () => { m_root.ReparentAndDestroy(gameObject); });
	}

	private void InitializeTexts()
	{
		// For these two types the sender field holds a localization key; for all other types it is
		// shown as stored.
		bool isLocalizedString = m_messageData.Type == (int) MessageType.Achievement ||
		                         m_messageData.Type == (int) MessageType.Questmasterholiday;
		string sender = isLocalizedString ? DIContainer.LocaService.Tr(m_messageData.Sender) : m_messageData.Sender;

		if (m_txtDespatcher != null)
		{
			m_txtDespatcher.text = string.Format(DIContainer.LocaService.Tr("ui_menu_messages_txt_from"), sender);
		}

		if (m_txtSendDate != null)
        {
			// The send timestamp is converted to a date and shown in short date form.
			m_txtSendDate.text = DIContainer.TimingService.GetDateTimeFromTimestamp(m_messageData.SendTime).ToShortDateString();
        }
		
		if (m_txtMessage != null)
		{
			m_txtMessage.text = DIContainer.LocaService.Tr(m_messageData.Text);
		}
	}

	private void InitializeAttachementBlinds()
	{
		// If the attachment blob, the slot list or the layout group is missing, no slot is changed
		// and the required slot count stays 0.
		List<InventoryData> attachmentData = DIContainer.InventoryBlobHelper.ToInventoryList(m_messageData.Attach);

		if (m_attachments == null || attachmentData == null || m_messageLayoutGroup == null)
		{
			return;
		}

		for (int attachmentIndex = 0; attachmentIndex < m_attachments.Count; attachmentIndex++)
		{
			// Slots beyond the number of attachments are hidden; attachments beyond the number of
			// slots are neither shown nor counted.
			if (attachmentIndex >= attachmentData.Count)
			{
				m_attachments[attachmentIndex].m_Frame.SetActive(false);
				continue;
			}

			// Set and initilize corresponding UI object
			m_attachments[attachmentIndex].m_Frame.SetActive(true);
			m_attachments[attachmentIndex].m_Blind.Initialize(attachmentData[attachmentIndex]);

			// Check if stackable type item is already in the players inventory, otherwise it is a new stack which takes up storage
			bool isNewItem = false;
			if (attachmentData[attachmentIndex].IsStackable())
			{
				List<InventoryData> inventoryByType = m_root.Inventory.GetInventoryByType((InventoryType) attachmentData[attachmentIndex].Type);
				InventoryData existingSlotWithSameData = inventoryByType.Find(inventoryData => inventoryData.Name == attachmentData[attachmentIndex].Name);

				if (existingSlotWithSameData == null)
				{
					isNewItem = true;
				}
			}

			// Example: a stackable item whose name already exists in the inventory and that is not
			// displayed in the inventory adds 0; an item displayed in the inventory always adds 1.
			m_requiredInventorySlots += attachmentData[attachmentIndex].IsDisplayedInInventory() || isNewItem ? 1 : 0;
		}

		// The padding follows the number of configured slots, not how many attachments are
		// present.
		m_messageLayoutGroup.padding.right = m_attachments.Count >= 4 ? WidePadding : NormalPadding;
	}

	private void RefreshExpirationDate()
	{
        if (m_txtExpireTime == null || !m_isInitialized)
        {
            return;
        }

        // LifeTime is an absolute timestamp; the difference is read as seconds. Example: 90,000
        // seconds left gives a span of 1 day and 1 hour.
        long remainingTimeInSeconds = m_messageData.LifeTime - DIContainer.TimingService.GetCurrentTimestamp();
        System.TimeSpan expirationTime = System.TimeSpan.FromSeconds(remainingTimeInSeconds);

        // When the message has expired, the row removes itself and the owning list refreshes.
        // Exactly 0 seconds still shows the text.
        if (remainingTimeInSeconds < 0)
		{
            Root.Instance.ReparentAndDestroy(gameObject);
            m_messageUiList.RefreshUiState();
			return;
		}

		m_txtExpireTime.text = string.Format(DIContainer.LocaService.Tr("txt_messages_expires"), ParseExpirationTime(expirationTime));
	}

	private string ParseExpirationTime(System.TimeSpan expirationTime)
	{
		string parsedSpan = string.Empty;
		// Only the largest non-zero unit is shown, truncated, so 1 day 23 hours shows as 1 plus
		// the days label. Under a minute, the bare seconds number is shown with no unit text.
		if (expirationTime.Days > 0) 
		{
			parsedSpan = string.Format("{0} {1}", expirationTime.Days, DIContainer.LocaService.Tr("generic_txt_days"));
		} 
		else if (expirationTime.Hours > 0)
		{
			parsedSpan = string.Format("{0} {1}", expirationTime.Hours, DIContainer.LocaService.Tr("generic_txt_hours"));
		}
		else if (expirationTime.Minutes > 0)
		{
			parsedSpan = string.Format("{0} {1}", expirationTime.Minutes, DIContainer.LocaService.Tr("generic_txt_minutes"));
		}
		else
		{
			parsedSpan = expirationTime.Seconds.ToString();
		}

		return parsedSpan;
	}
}
