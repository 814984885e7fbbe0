/*
 * Bridges a highlighted tutorial button or toggle to the tutorial flow. TutorialStateHandler
 * attaches this component and calls RegisterTutorialListener. A click or toggle activation then
 * hides the pointer and has the handler restore the element. It can also save the tutorial as
 * completed, and it advances either the main tutorial or the intro sequence.
 * RemoveTutorialListener detaches the callback again. Collaborators are fetched from the registry
 * on every access rather than cached.
 */
using UnityEngine;
using Chimera.UI;
using UnityEngine.UI;

public class TutorialInteractionElement : MonoBehaviour
{
    private AnimatedButton m_animatedButton;
    private AnimatedToggle m_animatedToggle;
    private TutorialStateHandler m_tutorialStateHandler;
    private bool m_isCompletionStep;

    private Root m_root { get { return Root.Instance; } }

    private TutorialController m_tutorialController
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<TutorialController>();
        }
    }

    private TutorialUiElement m_tutorialUiElement
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<TutorialUiElement>();
        }
    }
    
    private TutorialIntroSequenceController m_tutorialIntroSequenceController
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<TutorialIntroSequenceController>();
        }
    }


    public void RegisterTutorialListener(TutorialStateHandler tutorialStateHandler, bool isCompletionStep = false)
    {
        // The button is checked first, and the toggle is only looked up when no AnimatedButton
        // exists, so an object with both gets only the button listener.
        m_animatedButton = GetComponent<AnimatedButton>();
        m_tutorialStateHandler = tutorialStateHandler;
        m_isCompletionStep = isCompletionStep;

        if (m_animatedButton != null)
        {
            m_animatedButton.onClick.AddListener(OnTutorialInteractionElementClicked);
        }
        else
        {
            m_animatedToggle = GetComponent<AnimatedToggle>();
            if (m_animatedToggle != null)
            {
                m_animatedToggle.OnActive.AddListener(OnTutorialInteractionElementClicked);
            }
            else
            {
                // Without either component, clicks on this element never advance the tutorial, so
                // only this error is left.
                DebugLog.Error(GetType(), "No tutorial interaction listener could be added. Please check if a AnimatedButton or AnimatedToggle is present on the Gameobject.");
            }
        }

    }

    public void RemoveTutorialListener()
    {
        if (m_animatedButton != null)
        {
            m_animatedButton.onClick.RemoveListener(OnTutorialInteractionElementClicked);
        }
           
        if (m_animatedToggle != null)
        {
            m_animatedToggle.OnActive.RemoveListener(OnTutorialInteractionElementClicked);
        }

    }

    /// <summary>
    /// On successful interaction with tutorial interaction element
    /// </summary>
    private void OnTutorialInteractionElementClicked()
    {
        m_tutorialUiElement.ChangeVisibiltyOfPointer(false);

        if (m_tutorialStateHandler != null)
        {
            m_tutorialStateHandler.ResetComponentsOnElement();
        }

        if (m_isCompletionStep)
        {
            m_tutorialController.SaveCurrentTutorialAsCompleted();
        }

        // The main tutorial takes precedence: the intro sequence is only advanced when
        // IsTutorialActive is false and the intro flag is set.
        if (m_tutorialController.IsTutorialActive)
        {
            m_tutorialController.ActivateNextTutorialStep();
        }
        else if (m_tutorialIntroSequenceController.m_IsTutorialIntroSequenceActive)
        {
            m_tutorialIntroSequenceController.ActivateNextStep();
        }
    }
}
