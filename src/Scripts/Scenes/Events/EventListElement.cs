/*
 * Shows one event row in the event popup list: the icon, the headline, status markers for locked,
 * attention and claimed, and a time label. The time label shows a countdown for events not yet
 * claimed, and a completed text for claimed ones. Initialize can run again on the same row. It
 * stops any earlier countdown, and starts the new one only once the GameObject is enabled. The
 * row's toggle belongs to the shared ToggleGroup, so only one row is on at a time. A click passes
 * the row's list position back to EventPopupUIScene.SelectEvent.
 */
using System;
using System.Collections;
using SAC.Shared;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

public class EventListElement : MonoBehaviour
{
    [SerializeField]
    private Image m_icon;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_headlineText;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_activityTimeText;

    [SerializeField]
    private Color m_activeColor;

    [SerializeField]
    private Color m_inactiveColor;

    [SerializeField]
    private Animator m_animator;

    [SerializeField]
    private AnimatedToggle m_animatedToggle;

    [Header("Status")]
    [SerializeField]
    private GameObject m_attentionMarkerGameObject;

    [SerializeField]
    private GameObject m_lockedMarkerGameObject;

    [SerializeField]
    private GameObject m_claimedMarkerGameObject;

    private Root m_root { get { return Root.Instance; } }
    private EventPopupUIScene m_eventUI;
    /// <summary>
    /// The index passed to EventPopupUIScene.SelectEvent when this row is clicked.
    /// </summary>
    private int m_listPos;

    /// <summary>
    /// Kept so that calling Initialize again stops the running countdown instead of starting a
    /// second one that writes the same label.
    /// </summary>
    private Coroutine m_timerCountdownCoroutine;

    public void Initialize(EventData eventData, EventController.EventStatusType eventStatusType, EventPopupUIScene eventUi, int listPos, ToggleGroup toggleGroup)
    {
        m_eventUI = eventUi;
        m_listPos = listPos;

        if (m_animatedToggle != null)
        {
            m_animatedToggle.group = toggleGroup;
        }

        if (eventData.EventBalancingData != null)
        {
            Sprite icon;
            if (DIContainer.AssetService.TryGetInterfaceSprite(eventData.EventBalancingData.IconName, out icon))
            {
                m_icon.sprite = icon;
                m_icon.SetNativeSize();
            }

            m_headlineText.text = DIContainer.LocaService.Tr(eventData.EventBalancingData.ListName);
        }

        InitializeElementState(eventStatusType);

        if (m_timerCountdownCoroutine != null)
        {
            StopCoroutine(m_timerCountdownCoroutine);
        }

        if (eventStatusType != EventController.EventStatusType.Claimed)
        {
            // StartCoroutine cannot run on an inactive GameObject, so the countdown starts only
            // after the row is enabled.
            m_root.WaitForGameObjectEnabled(gameObject, delegate
            {
                m_timerCountdownCoroutine = StartCoroutine(CountdownStatusTimer(eventData));
            });
        }
        else
        {
            m_activityTimeText.text = DIContainer.LocaService.Tr("txt_event_completed");
        }

        // The label color is decided once, at initialization. The countdown does not change it
        // when the event goes from upcoming to active.
        m_activityTimeText.color = eventData.IsActive ? m_activeColor : m_inactiveColor;
    }

    /// <summary>
    /// Refreshes the label every frame until the coroutine is stopped or the row is disabled. An
    /// active event shows its time remaining. An upcoming event shows StartsInSeconds as a time
    /// until start.
    /// </summary>
    private IEnumerator CountdownStatusTimer(EventData eventData)
    {
        while (true)
        {
            if (eventData.IsActive)
            {
                m_activityTimeText.text = DIContainer.FormattingHelper.GetDurationFormatRunning(eventData.TimeRemaining, true);
            }
            else
            {
                TimeSpan timeSpanUntilStart = TimeSpan.FromSeconds(eventData.StartsInSeconds);
                m_activityTimeText.text = DIContainer.FormattingHelper.GetDurationFormatTeasing(timeSpanUntilStart, true);
            }

            yield return null;
        }
    }

    private void InitializeElementState(EventController.EventStatusType eventStatusType)
    {
        m_lockedMarkerGameObject.SetActive(eventStatusType == EventController.EventStatusType.Inactive);
        m_attentionMarkerGameObject.SetActive(eventStatusType == EventController.EventStatusType.Fulfilled);
        m_claimedMarkerGameObject.SetActive(eventStatusType == EventController.EventStatusType.Claimed);
        // Inactive and claimed events show the icon at 20% alpha; fulfilled and other statuses
        // show it at full alpha.
        m_icon.color = eventStatusType == EventController.EventStatusType.Inactive || eventStatusType == EventController.EventStatusType.Claimed ? new Color(1f, 1f, 1f, 0.2f) : new Color(1f, 1f, 1f, 1f);
    }

    public void SetActive()
    {
        // Switching this toggle on turns off the other rows in the same ToggleGroup.
        m_animatedToggle.isOn = true;
    }

    public void OnClickActive()
    {
        if (m_eventUI != null)
        {
            m_eventUI.SelectEvent(m_listPos);
        }
    }
}
