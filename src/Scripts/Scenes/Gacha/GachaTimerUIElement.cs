/*
 * Shows a gacha cooldown timer, or a free label when no timer is shown, and moves both aside to
 * make room for an optional ad icon.
 */
using UnityEngine;
using System;
using TMPro;

public class GachaTimerUIElement : MonoBehaviour
{
	#region Inspector

	//UI
	[SerializeField]
	private TextMeshProUGUI 		m_txtTimer;
	
	[SerializeField]
	private GameObject				m_freeText;

	[SerializeField]
	private RectTransform			m_freeTextRect;

	[SerializeField]
	private GameObject 				m_timerParent;

	[SerializeField]
	private GameObject				m_adIconGameObject;

	#endregion

	#region API
	public void UpdateTimer(TimeSpan currentTime, bool displayTimer)
	{
		if(m_freeText != null)
		{
			m_freeText.SetActive(!displayTimer);
		}
		if(m_timerParent != null)
		{
			m_timerParent.SetActive(displayTimer);
		}
		m_txtTimer.gameObject.SetActive(displayTimer);
		// The text is refreshed even when the timer is hidden.
		m_txtTimer.text = DIContainer.FormattingHelper.FormatTimeSpanToString(currentTime);
	}

	public void SetAdIconActive(bool setActive)
	{
		if(m_adIconGameObject != null)
		{
			m_adIconGameObject.SetActive(setActive);
		}

		// The timer moves 20 units right only when an ad icon exists and is shown. The free label
		// moves 20 and narrows from 200 to 160 whenever setActive is true.
		m_txtTimer.rectTransform.anchoredPosition = new Vector2(setActive && m_adIconGameObject != null ? 20 : 0, 0);
		if(m_freeTextRect != null)
		{
		m_freeTextRect.anchoredPosition = new Vector2(setActive? 20 : 0, m_freeTextRect.anchoredPosition.y);
		m_freeTextRect.sizeDelta = new Vector2(setActive? 160 : 200, m_freeTextRect.sizeDelta.y);
		}
	}

	#endregion
}
