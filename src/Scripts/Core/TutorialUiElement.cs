using System;
using System.Collections;
using Chimera.UI;
using TMPro;
using UnityEngine;

public class TutorialUiElement : BaseUIElement
{
	[SerializeField]
	private Transform m_tutorialInteractionRoot;

	[SerializeField]
	private GameObject m_dialogRoot;

	[SerializeField]
	private TextMeshProUGUI m_dialogText;

	[SerializeField]
	private RectTransform m_handPointer;

	[SerializeField]
	private Animator m_handPointerAnimator;

	[SerializeField]
	private GameObject m_victoryText;

	private bool m_isDialogOpen;
	private bool m_isCampDragBlocked;

	public Transform TutorialInteractionRoot
	{
		get { return m_tutorialInteractionRoot; }
	}

	protected override void Awake()
	{
		base.Awake();

		m_root.Registry.AddMonoBehaviour(this);
	}

	private void OnDestroy()
	{
		if (m_root != null)
		{
			m_root.Registry.RemoveMonoBehaviour<TutorialUiElement>();
		}
	}

	public IEnumerator DisplayDialog(string dialogIdent, Action dialogClosedCallback = null)
	{
		ChangeVisibiltyOfPointer(false);

		m_dialogText.text = DIContainer.LocaService.Tr(dialogIdent);
		m_dialogRoot.SetActive(true);
		m_isDialogOpen = true;

		while (m_isDialogOpen)
		{
			yield return null;
		}

		m_dialogRoot.SetActive(false);

		if (dialogClosedCallback != null)
		{
			dialogClosedCallback();
			yield break;
		}

		TutorialController tutorialController = m_root.Registry.GetMonoBehaviour<TutorialController>();
		TutorialIntroSequenceController introSequenceController = m_root.Registry.GetMonoBehaviour<TutorialIntroSequenceController>();

		if (tutorialController != null && tutorialController.IsTutorialActive)
		{
			tutorialController.ActivateNextTutorialStep();
		}
		else if (introSequenceController != null && introSequenceController.m_IsTutorialIntroSequenceActive)
		{
			introSequenceController.ActivateNextStep();
		}
	}

	public void OnDialogContinuePressed()
	{
		m_isDialogOpen = false;
	}

	public IEnumerator DisplayHandPointer(TutorialStateHandler.TutorialRelevantElement tutorialElement, bool isCampFeature)
	{
		ChangeVisibiltyOfPointer(false);

		if (tutorialElement == null || tutorialElement.m_GameObject == null)
		{
			yield break;
		}

		yield return new WaitForSeconds(tutorialElement.m_DelayTime);

		Camp camp = m_root.Registry.GetMonoBehaviour<Camp>();
		if (isCampFeature && camp != null && camp.CameraScrollCamp != null)
		{
			camp.CameraScrollCamp.BlockedDrag = true;
			m_isCampDragBlocked = true;
		}

		m_handPointer.localRotation = Quaternion.Euler(0f, 0f, tutorialElement.m_pointerRotationZ);
		if (m_handPointerAnimator != null)
		{
			m_handPointerAnimator.SetBool("Swipe", tutorialElement.m_DisplaySwipeHand);
			m_handPointerAnimator.SetBool("SwipeLeft", tutorialElement.m_SwipeLeft);
		}

		ChangeVisibiltyOfPointer(true);

		while (tutorialElement.m_GameObject != null && m_handPointer.gameObject.activeSelf)
		{
			m_handPointer.position = tutorialElement.m_GameObject.transform.position;
			m_handPointer.anchoredPosition += new Vector2(tutorialElement.m_pointerOffsetX, tutorialElement.m_pointerOffsetY);
			yield return null;
		}
	}

	public void ChangeVisibiltyOfPointer(bool isVisible)
	{
		m_handPointer.gameObject.SetActive(isVisible);

		if (!isVisible && m_isCampDragBlocked)
		{
			Camp camp = m_root.Registry.GetMonoBehaviour<Camp>();
			if (camp != null && camp.CameraScrollCamp != null)
			{
				camp.CameraScrollCamp.BlockedDrag = false;
			}

			m_isCampDragBlocked = false;
		}
	}

	public void DisplayVictoryText()
	{
		m_victoryText.SetActive(true);
	}

	public void RemovePreviousVictoryText()
	{
		m_victoryText.SetActive(false);
	}
}
