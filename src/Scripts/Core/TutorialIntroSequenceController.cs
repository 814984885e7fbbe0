/*
 * Runs a scripted intro sequence from an inspector-configured list of steps.
 * StartTutorialIntroSequence sets the active flag and calls ActivateNextStep. That method resets
 * the previous step and prepares the UI for the current one. It then shows a dialog, hand pointer
 * or victory text, or starts a coroutine that polls a gameplay condition, and moves the step index
 * on. Dialog and pointer steps set IsWaitingForNextSequenceStep and leave advancing to another
 * caller, such as TutorialInteractionElement after a pointer click. Victory and trigger steps call
 * ActivateNextStep themselves from coroutines. Once the index passes the end of the list,
 * completion is stored and the game returns to the start screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Chimera.UI;
using UnityEngine;

public class TutorialIntroSequenceController : MonoBehaviour
{
    #region SerializedFields
    [SerializeField]
    private Animator m_battleUiSceneAnimator;

    [SerializeField]
    private float m_victoryTextTimeDelay;

    [SerializeField]
    private TutorialStateHandler m_tutorialStateHandler;

    [Header("TutorialIntroSteps")]
    [SerializeField]
    private List<TutorialIntroStep> m_tutorialIntroSteps;

    [SerializeField]
    [Header("UiState-Verification")]
    private List<TutorialIntroUiArea> m_tutorialIntroUiAreas;

    [SerializeField]
    private List<GameObject> m_gameObjectsToHide;
    #endregion

    /// <summary>
    /// Index of the step that the next ActivateNextStep call will start; it is advanced when a step
    /// begins, so while a step runs it already points past that step.
    /// </summary>
    private int m_currentIntroStepIndex;

    /// <summary>
    /// Public so TutorialInteractionElement can check whether a click should advance this sequence.
    /// </summary>
    [HideInInspector]
    public bool m_IsTutorialIntroSequenceActive;

    /// <summary>
    /// Kept so ResetPreviousStep can stop the hand pointer; only pointer steps assign it.
    /// </summary>
    private Coroutine m_displayPointerCoroutine;

    private TutorialIntroStep m_currentTutorialIntroStep;

    private Root m_root { get { return Root.Instance; } }

    private Chimera.UI.UIRoot m_uiRoot
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<Chimera.UI.UIRoot>();
        }
    }

    private TutorialUiElement m_tutorialUiElement
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<TutorialUiElement>();
        }
    } 

    #region Unity Callbacks
    /// <summary>
    /// registers in the diContainer
    /// </summary>
    private void Awake()
    {
        // Registration lets TutorialInteractionElement and other registry users find this
        // controller.
        m_root.Registry.AddMonoBehaviour<TutorialIntroSequenceController>(this);
    }
    #endregion

    /// <summary>
    /// Starts tutorial intro sequence
    /// </summary>
    public void StartTutorialIntroSequence()
    {
        m_IsTutorialIntroSequenceActive = true;
        ActivateNextStep();
    }

    /// <summary>
    /// Resumes the sequence if calling app was minimized during trigger step
    /// </summary>
    public void ResumeCurrentStep()
    {
        // m_currentTutorialIntroStep is only set by ActivateNextStep, so this must not run before
        // the sequence has started. The trigger case already advanced the index, so when the
        // polling coroutine restarted here succeeds, it moves on to the step after the trigger.
        if (m_currentTutorialIntroStep.TutorialIntroStepType == TutorialIntroStepType.Trigger)
        {
            StartCoroutine(CheckForTriggerActivation(m_currentTutorialIntroStep.StepTrigger));
        }
    }
    

    /// <summary>
    /// Activates the next step for tutorial intro sequence
    /// </summary>
    public void ActivateNextStep()
    {
        // Every step starts from a clean state: the waiting flag is cleared, any pointer coroutine
        // is stopped and the tutorial UI element is hidden.
        ResetPreviousStep();

        // With 5 configured steps, the sixth call sees index 5 >= Count and ends the sequence; a
        // null list ends it on the first call.
        if ( m_tutorialIntroSteps == null || m_tutorialIntroSteps.Count <= m_currentIntroStepIndex)
        {
            m_IsTutorialIntroSequenceActive = false;
            DebugLog.Log(GetType(),"Last TutoralIntroStep was used. Stopping TutorialIntroSequence.");

			DIContainer.StorageService.SetInt("TutorialIntroSequenceCompleted", 1);
            m_root.AudioManager.FadeAmbientVolumeOverTime(0);

            m_tutorialUiElement.RemovePreviousVictoryText();

            GoToStartScreen();
            return;
        }

        m_currentTutorialIntroStep = m_tutorialIntroSteps[m_currentIntroStepIndex];

		// The logged step number is the zero-based index of the step being started.
		var parameter = new Dictionary<string,string>() { { "sequence_step",m_currentIntroStepIndex.ToString() } };
		DIContainer.GetAnalyticsSystem().LogEventWithParameters(string.Format("Tutorial_0_TutorialIntroSequence", new object[0]),  DIContainer.AnalyticsHelper.GetStandardPayloadWithParameters(parameter));

        // UI visibility is adjusted before the step-specific action, so the step's UI is in place
        // when its dialog or pointer appears.
        VerifyUiState(m_currentTutorialIntroStep.TutorialIntroUiState);

        if (m_currentTutorialIntroStep.ClearCrowdControl)
        {
            ClearCrowdControlOnPlayer();
        }

        switch (m_currentTutorialIntroStep.TutorialIntroStepType)
        {
            case TutorialIntroStepType.Dialog:
                m_root.Gamestate.IsWaitingForNextSequenceStep = true;

                m_uiRoot.ShowUIElement("Element_Tutorial");
                StartCoroutine(m_tutorialUiElement.DisplayDialog(m_currentTutorialIntroStep.DialogIdent));

                break;
            case TutorialIntroStepType.Pointer:
                m_root.Gamestate.IsWaitingForNextSequenceStep = true;

                m_uiRoot.ShowUIElement("Element_Tutorial");
                // Passing false means a click on the highlighted element never saves a tutorial as
                // completed. The callback runs once the element is found and active, and then
                // starts the hand pointer.
                m_tutorialStateHandler.FocusTutorialElementWithId(m_currentTutorialIntroStep.TutorialElementNameToHighlight, false,

                    (TutorialStateHandler.TutorialRelevantElement tutorialRelevantElement) =>
                    {
                        m_displayPointerCoroutine = StartCoroutine(m_tutorialUiElement.DisplayHandPointer(tutorialRelevantElement, tutorialRelevantElement.m_IsCampFeature));
                    });

                break;
            case TutorialIntroStepType.Trigger:
                // Trigger steps advance the index here and return early, skipping the shared
                // increment at the end, so each step still advances the index exactly once.
                m_currentIntroStepIndex++;
                StartCoroutine(CheckForTriggerActivation(m_currentTutorialIntroStep.StepTrigger));
                //leaving this method to wait for trigger
                return;
            case TutorialIntroStepType.VictoryDisplay:
                m_root.Gamestate.IsWaitingForNextSequenceStep = true;

                m_uiRoot.ShowUIElement("Element_Tutorial");
                // The coroutine itself calls ActivateNextStep after m_victoryTextTimeDelay
                // seconds, so this step needs no outside input to advance.
                StartCoroutine(DisplayVictoryText(m_victoryTextTimeDelay));
                //leaving this method to wait to display victory, and call back the next step

                break;
            default:
                // An unknown step type throws before the index moves, so the next call would try
                // the same step again.
                throw new ArgumentOutOfRangeException();
        }

        m_currentIntroStepIndex++;
    }

    /// <summary>
    /// Handles going to start screen on tutorial intro sequence completion
    /// </summary>
    private void GoToStartScreen()
    {
        // Once loading starts, the UI switches to the StartUp state. When that switch finishes,
        // the start-sequence flag is cleared, back navigation is unblocked and the start screen is
        // loaded.
        m_root.Registry.GetMonoBehaviour<LoadingUIScene>().SetLoadingActions(null, () =>
        {
            m_root.SACUiLoader.SwitchUiMainState(UIMainState.StartUp, () =>
            {
                m_root.Gamestate.IsStartSequenceActive = false;
                ControllerContainer.UiStack.BlockBackBehaviour = false;
                m_root.ContentLoader.LoadStartScreen();
            }, false);
        }, null, null, true, LoadingScreenType.Camp);
    }

    /// <summary>
    /// Resets tutorial intro step that was used previously
    /// </summary>
    private void ResetPreviousStep()
    {
        m_root.Gamestate.IsWaitingForNextSequenceStep = false;

        if (m_displayPointerCoroutine != null)
        {
            StopCoroutine(m_displayPointerCoroutine);
        }

        m_uiRoot.HideUIElement("Element_Tutorial");
    }

      
    /// <summary>
    /// Verifies ui state
    /// </summary>
    /// <param name="tutorialIntroUiState">Selected ui state to verify</param>
    private void VerifyUiState(TutorialIntroUiState tutorialIntroUiState)
    {

        if (m_tutorialIntroUiAreas == null || m_tutorialIntroUiAreas.Count < 1)
        {
            return;
        }
        
        // NoUiVisible hides the parts of every configured area plus m_gameObjectsToHide. Any other
        // state only enables the parts of the first area with that state. Enabled areas therefore
        // accumulate across steps until a NoUiVisible step hides them again.
        if (tutorialIntroUiState == TutorialIntroUiState.NoUiVisible)
        {
            for (int i = 0; i < m_tutorialIntroUiAreas.Count; i++)
            {
                if (m_tutorialIntroUiAreas[i].UiPartsToEnable == null || m_tutorialIntroUiAreas[i].UiPartsToEnable.Count < 1)
                {
                    continue;
                }

                for (int j = 0; j < m_tutorialIntroUiAreas[i].UiPartsToEnable.Count; j++)
                {
                    m_tutorialIntroUiAreas[i].UiPartsToEnable[j].SetActive(false);
                }

            }
            if (m_gameObjectsToHide != null && m_gameObjectsToHide.Count > 0)
            {
                for (var i = 0; i < m_gameObjectsToHide.Count; i++)
                {
                    m_gameObjectsToHide[i].SetActive(false);
                }
            }
        }
        //verifiy specific ui elements
        else
        {
            TutorialIntroUiArea tutorialIntroUiAreaToVerify = m_tutorialIntroUiAreas.Find((TutorialIntroUiArea uiArea) =>
            {
                return uiArea.TutorialIntroUiState == tutorialIntroUiState;
            });

            if (tutorialIntroUiAreaToVerify == null)
            {
                return;
            }

            // Unlike the NoUiVisible path, this loop does not skip a null UiPartsToEnable list.
            for (int i = 0; i < tutorialIntroUiAreaToVerify.UiPartsToEnable.Count; i++)
            {
                tutorialIntroUiAreaToVerify.UiPartsToEnable[i].SetActive(true);
            }
        }
        
    }

    /// <summary>
    /// Clears possible crowd control effects on player
    /// </summary>
    private void ClearCrowdControlOnPlayer()
    {
        // Only Stunned and Silenced are removed; a missing unit or buff management skips this
        // silently.
        Battlefield battlefield = m_root.Registry.GetMonoBehaviour<Battlefield>();
        GEUnit unit = battlefield.PlayerGeUnit;

        if (unit != null && unit.BuffManagement != null)
        {
            unit.BuffManagement.RemoveBuff(BuffEffect.Stunned);
            unit.BuffManagement.RemoveBuff(BuffEffect.Silenced);
        }
    }

    #region TutorialSequenceCoroutines
    /// <summary>
    /// Displays victory text, and calls the next step after time delay
    /// </summary>
    /// <param name="callNextStepIn">Seconds delay</param>
    /// <returns>Iterator</returns>
    private IEnumerator DisplayVictoryText(float callNextStepIn)
    {
        m_root.Registry.GetMonoBehaviour<CameraController>().TriggerCameraAnimation(CamAnimType.Victory);
        
        m_battleUiSceneAnimator.SetTrigger("Hide");

        m_tutorialUiElement.DisplayVictoryText();

		DIContainer.GetAnalyticsSystem().LogEventWithParameters(string.Format("Tutorial_IntroSequence_Wave3Done", new object[0]),  DIContainer.AnalyticsHelper.GetStandardPayload());

        // After the wait, the step advances without any further input.
        yield return new WaitForSeconds(callNextStepIn);

        ActivateNextStep();
    }

    /// <summary>
    /// Starts coroutine for checking if a trigger is valid, and calls the next step
    /// </summary>
    /// <param name="tutorialIntroStepTrigger">The trigger to check for</param>
    /// <returns>Iterator</returns>
    private IEnumerator CheckForTriggerActivation(TutorialIntroStepTrigger tutorialIntroStepTrigger)
    {
        // Returning here never calls ActivateNextStep, and the index has already moved past this
        // step, so the sequence does not advance from this coroutine.
        if (tutorialIntroStepTrigger == TutorialIntroStepTrigger.Ignore)
        {
            DebugLog.Error(GetType(), "Wrong TutorialIntroSequence configuration. A step was defined as trigger, but the TriggerType is TutorialIntroStepTrigger.Ignore!");
            yield break;
        }

        Func<bool> triggerAction = GetTriggerAction(tutorialIntroStepTrigger);

        if (triggerAction == null)
        {
            yield break;
        }

        //wait until trigger is valid
        while (!triggerAction.Invoke())
        {
            yield return new WaitForEndOfFrame();
        }

        ActivateNextStep();
    }
    #endregion

    #region TutorialIntroStepTriggers
    /// <summary>
    /// Gets action that runs until the trigger is valid
    /// </summary>
    /// <param name="tutorialIntroStepTrigger">The trigger</param>
    /// <returns>Delegate function</returns>
    private Func<bool> GetTriggerAction(TutorialIntroStepTrigger tutorialIntroStepTrigger)
    {
        // Maps each trigger to a predicate polled by CheckForTriggerActivation; Ignore yields
        // null, which ends the coroutine.
        switch (tutorialIntroStepTrigger)
        {
            case TutorialIntroStepTrigger.Ignore:
                DebugLog.Error(GetType(),"Requested trigger of type Ignore");
                return null;
            case TutorialIntroStepTrigger.EnemiesOnScreen:
                return IsTriggerEnemiesOnScreenValid;
            case TutorialIntroStepTrigger.UltimateReady:
                return IsTriggerUltimateReadyValid;
            case TutorialIntroStepTrigger.LowHealth:
                return IsTriggerLowHealthValid;
            case TutorialIntroStepTrigger.AllEnemiesDead:
                return IsTriggerAllEnemiesDeadValid;
            default:
                throw new ArgumentOutOfRangeException("tutorialIntroStepTrigger", tutorialIntroStepTrigger, null);
        }
    }

    private bool IsTriggerEnemiesOnScreenValid()
    {
        // True only while at least one enemy is targetable and the current wave is 1.
        CoreGameplay m_coreGameplay = m_root.Registry.GetMonoBehaviour<CoreGameplay>();
        if (m_coreGameplay == null)
        {
            return false;
        }
        
        List<GEUnit> enemies = DIContainer.Targeting.GetTargets(SAC.Shared.Enums.SkillTargetType.AllEnemies, m_coreGameplay.Hero);

        return enemies.Count > 0 && m_root.Gamestate.m_CurrentWave == 1;
    }

    private bool IsTriggerUltimateReadyValid()
    {
        Battlefield battlefield = m_root.Registry.GetMonoBehaviour<Battlefield>();
        GEUnit unit = battlefield.PlayerGeUnit;

        // True in wave 3 once HitsThisWave exceeds 1, for example at 2. The check also sets
        // CurrentUltiloadAmount to 1000 as a side effect, just before the step advances.
        if (unit.HitsThisWave > 1 && m_root.Gamestate.m_CurrentWave == 3)
        {
            unit.Stats.CurrentUltiloadAmount = 1000;
            return true;
        }

        return false;
    }

    private bool IsTriggerLowHealthValid()
    {
        Battlefield battlefield = m_root.Registry.GetMonoBehaviour<Battlefield>();
        GEUnit unit = battlefield.PlayerGeUnit;
        
        // True in wave 2 once HitsThisWave is at least 3.
        return unit.HitsThisWave > 2 && m_root.Gamestate.m_CurrentWave == 2;
    }

    private bool IsTriggerAllEnemiesDeadValid()
    {
        EnemyFactory enemyFactory = m_root.Registry.GetMonoBehaviour<EnemyFactory>();
        Battlefield battlefield = m_root.Registry.GetMonoBehaviour<Battlefield>();
        BattleUIScene battleUIScene = m_root.Registry.GetMonoBehaviour<BattleUIScene>();

        // True as soon as a new wave is flagged, or once spawning has finished and no enemies
        // remain on the battlefield.
        return enemyFactory.NewWave || (battleUIScene.SpawningFinished && battlefield.EnemyCount == 0);
    }
    #endregion

    #region TutorialData
    /// <summary>
    /// One configured step; its type decides which field is read: DialogIdent for Dialog,
    /// TutorialElementNameToHighlight for Pointer, StepTrigger for Trigger.
    /// </summary>
    [Serializable]
    private class TutorialIntroStep
    {
        public TutorialIntroStepType TutorialIntroStepType;
        public TutorialIntroUiState TutorialIntroUiState;
        public bool ClearCrowdControl;

        [Header("Dialog")]
        public string DialogIdent;

        [Header("Pointer")]
        public string TutorialElementNameToHighlight;

        [Header("Trigger")]
        public TutorialIntroStepTrigger StepTrigger;  
    }

    /// <summary>
    /// Groups the objects that VerifyUiState enables for one UI state; NoUiVisible disables the
    /// parts of every area.
    /// </summary>
    [Serializable]
    private class TutorialIntroUiArea
    {
        public TutorialIntroUiState TutorialIntroUiState;

        public List<GameObject> UiPartsToEnable;
    }

    private enum TutorialIntroStepType
    {
        Dialog,

        Pointer,

        Trigger,

        VictoryDisplay
    }

    private enum TutorialIntroUiState
    {
        NoUiVisible,

        ActiveSkillsAndPortrait,

        WaveDisplay,

        Consumables,

        Ultimate
    }

    private enum TutorialIntroStepTrigger
    {
        Ignore,

        EnemiesOnScreen,

        UltimateReady,

        LowHealth,

        AllEnemiesDead
    }
    #endregion
}
