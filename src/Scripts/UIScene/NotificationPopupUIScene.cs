/*
 * A general notification popup whose header, message, button text and button visibility are set by
 * the caller before it is shown. Closing steps the UI stack back. Accepting removes the next stack
 * entry and then reports the accept to the popup service.
 */
using UnityEngine;
using TMPro;

public class NotificationPopupUIScene : Chimera.UI.BaseUIScene
{
	[SerializeField]
	private TextMeshProUGUI m_notificationText;
	[SerializeField]
	private TextMeshProUGUI m_confirmButtonText;
	[SerializeField]
	private TextMeshProUGUI m_headerText;
	[SerializeField]
	private GameObject m_acceptButton;
	[SerializeField]
	private GameObject m_closeButton;

	protected override void Awake ()
	{
		base.Awake ();
		m_root.Registry.AddMonoBehaviour<NotificationPopupUIScene> (this);
	}

    public void SetHeaderText(string headerText)
    {
        m_headerText.text = headerText;
    }

	public void SetNotificationText(string notificationText)
	{
		m_notificationText.text = notificationText;
	}

	public void SetButtonText(string buttonText)
	{
		m_confirmButtonText.text = buttonText;
	}

	public void ToggleAcceptButton(bool setActive)
	{
		// Shows or hides the whole accept button object, not only its interactable state.
		m_acceptButton.SetActive(setActive);
	}

	public void ToggleCloseButton(bool setActive)
	{
		m_closeButton.SetActive(setActive);
	}

	public void OnCloseButtonPressed()
	{
		ControllerContainer.UiStack.Back();
	}

	public void OnAcceptButtonPressed()
	{
		// The stack entry is removed before the popup service is told about the accept, so any
		// handler called from it sees the updated stack.
		ControllerContainer.UiStack.RemoveNextObjectFromStack();
		DIContainer.PopupService.OnAccept(PopupType.Notification);
	}
}
