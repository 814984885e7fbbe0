/*
 * Runs guided tutorials. Whenever the UI root starts a state change, it looks for the first
 * unsolved sequence whose feature, item, custom-requirement and trigger checks pass for the
 * incoming state, then walks its steps one at a time. Each step waits until the UI is in its
 * state, finds a TutorialStateHandler for that state or element, and shows either an instruction
 * dialog or a hand pointer. Past the last step, the sequence is added to the account's solved
 * list, reported to the server, and the scan reruns for the current state so sequences can chain.
 */
using System.Collections.Generic;

using SAC.Shared.BalancingData;
using SAC.Shared.DTO.Player;
using SAC.Shared.Enums;
using SAC.Shared.Models;

using UnityEngine;

using Chimera.UI;

public class TutorialController : MonoBehaviour
{
    #region Types

    /// <summary>
    /// Inspector-configured tutorial. m_FeatureType ties it to features unlocked by player levels,
    /// a trigger other than NoTrigger moves it to the fallback search, and its first step's state
    /// decides which UI state can start it. The validity check reads m_TutorialSteps[0], so every
    /// sequence needs at least one step.
    /// </summary>
    [System.Serializable]
    public class TutorialSequence
    {
        public string                   m_SequenceName;
        public float                    m_OrderId;
        public bool                     m_Deactivated;
        [Header("Trigger")] public FeatureType m_FeatureType;
        public TutorialCustomTrigger     m_TutorialCustomTrigger;
        public List<RequiredItems>      m_RequiredItemsList;
        public CustomTutorialRequirement m_CustomTutorialRequirement;
        [Header("Steps")] public List<TutorialStep>    m_TutorialSteps;
    }

    /// <summary>
    /// One requirement group: it is met when any one of its items is found and qualifies. Every
    /// group of a sequence must be met.
    /// </summary>
    [System.Serializable]
    public class RequiredItems
    {
        public List<RequiredItem>       m_RequiredItems;
    }

    [System.Serializable]
    public class RequiredItem
    {
        public  string m_NameId;
        /// <summary>
        /// Only compared with the Value of stackable items; unstackable items ignore it.
        /// </summary>
        public  int m_Amount = 1;
    }

    [System.Serializable]
    public class TutorialStep
    {
        [Header("Setup")] public bool m_IsCompletionStep;
        public string m_StateName;
        [Header("Interaction")] public string m_ElementName;
        public string m_ButtonIdent;
        [Header("Instruction")] public bool m_IsInstructionStep;
        public string m_InstructionIdent;

        /// <summary>
        /// Copies every field, which gives ActivateStepWhenInRightUi a separate instance to hand to
        /// the activation callback.
        /// </summary>
        public TutorialStep(TutorialStep tutorialStep)
        {
            m_IsCompletionStep = tutorialStep.m_IsCompletionStep;
            m_StateName = tutorialStep.m_StateName;
            m_ElementName = tutorialStep.m_ElementName;
            m_ButtonIdent = tutorialStep.m_ButtonIdent;
            m_IsInstructionStep = tutorialStep.m_IsInstructionStep;
            m_InstructionIdent = tutorialStep.m_InstructionIdent;
        }
    }

    #endregion

    #region Editor Member Variables

    [SerializeField]
    private List<TutorialSequence> m_tutorialSequences;

    #endregion

    #region Properties

    private Root m_root
    {
        get { return Root.Instance; }
    }

    /// <summary>
    /// Resolved through the registry on every access, not cached.
    /// </summary>
    private UIRoot m_uiRoot
    {
        get { return m_root.Registry.GetMonoBehaviour<UIRoot>(); }
    }

    /// <summary>
    /// Starts false, so no sequence starts until a caller sets it.
    /// </summary>
    public bool ScanForTutorials { get; set; }

    public bool IsTutorialActive { get; private set; }

    public TutorialSequence CurrentTutorialSequence { get; private set; }

    #endregion

    #region Member Variables

    /// <summary>
    /// Index of the next step to show. It is incremented before that step is displayed, so while a
    /// step is shown it equals that step's one-based number.
    /// </summary>
    private int m_currentTutorialStep;

    /// <summary>
    /// Pointer coroutine of the current non-instruction step, which is stopped when the next step
    /// begins. Instruction dialogs are started without being stored here.
    /// </summary>
    private Coroutine m_currentPointerCoroutine;

    /// <summary>
    /// True while a step waits for its UI state. ActivateNextTutorialStep does nothing while it is
    /// set, and this class clears it only when the step's state is already current.
    /// </summary>
    public bool WaitingForCorrectUiState {get;set;}

    /// <summary>
    /// Cache for tutorial state handlers. On visiting the next tutorial step's ui state, the fitting buttons or other UI elements
    /// to mark are determined via a state handler. By caching the state handlers by there state name, so searching the scene
    /// is avoided again and again.
    /// </summary>
    private readonly Dictionary<string, TutorialStateHandler> m_tutorialStateHandlerCache = new Dictionary<string, TutorialStateHandler>();

    #endregion

    #region Initializations

    /// <summary>
    /// Registers this component in Root's registry.
    /// </summary>
    private void Awake()
    {
        m_root.Registry.AddMonoBehaviour(this);
    }

    /// <summary>
    /// Until this is called, state changes trigger no scan and no sequence ever starts. The UIRoot
    /// must already be registered.
    /// </summary>
    public void Initialize()
    {
        m_uiRoot.StateChangeStarted.AddListener(CheckForActiveTutorialSequence);
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Returns when a sequence is already running, scanning is off, no valid sequence exists for
    /// the incoming state, or tutorials are disabled by Root or by the stored setting.
    /// </summary>
    private void CheckForActiveTutorialSequence(string nextUiState)
    {

        if (IsTutorialActive || !ScanForTutorials || !IsUncompletedTutorialAvailable(nextUiState) || !IsTutorialActivated())
        {
            return;
        }

        TutorialSequence firstValidSequenceFound = GetOldestValidTutorialSequence(nextUiState);
        // The Count test guards the read of step 0; the state and Deactivated tests repeat checks
        // already made in IsTutorialSequenceCurrentlyValid.
        if (firstValidSequenceFound != null && firstValidSequenceFound.m_TutorialSteps.Count > 0
            && firstValidSequenceFound.m_TutorialSteps[0].m_StateName == nextUiState
            && !firstValidSequenceFound.m_Deactivated)
        {
            IsTutorialActive = true;
            CurrentTutorialSequence = firstValidSequenceFound;
            m_currentTutorialStep = 0;
            DebugLog.Log(string.Format("Started tutorial-sequence: '{0}'",firstValidSequenceFound.m_SequenceName));

            ActivateNextTutorialStep();
            // The event name joins order id and sequence name, e.g. order 3 and name "Intro" give
            // "Tutorial_3_Intro".
            DIContainer.GetAnalyticsSystem().LogEventWithParameters(string.Format("Tutorial_{0}_{1}", firstValidSequenceFound.m_OrderId, firstValidSequenceFound.m_SequenceName), DIContainer.AnalyticsHelper.GetStandardPayload());
        }
    }

    /// <summary>
    /// Shows the step at m_currentTutorialStep or finishes the sequence once the index is past the
    /// last step. It is called right after a sequence starts.
    /// </summary>
    public void ActivateNextTutorialStep()
    {
        if (CurrentTutorialSequence == null || WaitingForCorrectUiState)
        {
            return;
        }

        //Hide current pointer before loading the next tutorial object
        m_uiRoot.HideUIElement("Element_Tutorial");

        // Stops the previous step's pointer so that it does not keep running during the next step.
        if (m_currentPointerCoroutine != null)
        {
            StopCoroutine(m_currentPointerCoroutine);
        }

        // With 3 steps, the calls show steps 0, 1 and 2 and raise the index to 3, so the fourth
        // call lands here.
        if (m_currentTutorialStep >= CurrentTutorialSequence.m_TutorialSteps.Count)
        {
            //Last tutorial step has been shown
            if (!ControllerContainer.Account.m_SolvedTutorials.Contains(CurrentTutorialSequence.m_SequenceName))
            {
                // Skipped when the name is already in the solved list, so the server is not told
                // twice.
                SaveCurrentTutorialAsCompleted();
            }

            m_currentTutorialStep = 0;
            CurrentTutorialSequence = null;
            IsTutorialActive = false;

            // Rescans with the state the UI is in now, so a follow-up sequence whose first step
            // uses this same state can start at once.
            CheckForActiveTutorialSequence(m_uiRoot.CurrentState);
        }
        else
        {
            //First call the needed ui state

            TutorialStep nextTutorialStep = CurrentTutorialSequence.m_TutorialSteps[m_currentTutorialStep];
            // Blocks further advancing until this step is actually shown.
            WaitingForCorrectUiState = true;
            ActivateStepWhenInRightUi(nextTutorialStep);
        }
    }

    /// <summary>
    /// Shows the step now if the UI is already in its state; otherwise it asks Root to call
    /// ActivateTutorialStep with a copy of the step once that state is reached.
    /// </summary>
    private void ActivateStepWhenInRightUi(TutorialStep nextTutorialStep)
    {
        if (nextTutorialStep == null)
        {
            return;
        }

        string uiState = nextTutorialStep.m_StateName;
        TutorialStep tutorialStepToTransfer = new TutorialStep(nextTutorialStep);

        // Incremented before the wait, so the index already points past this step while it waits.
        m_currentTutorialStep++;
        //The following method call usually doesn't have an effect when tutorial was freshly activated
        if (m_root.Registry.GetMonoBehaviour<UIRoot>().CurrentState != tutorialStepToTransfer.m_StateName)
        {
            // On this path WaitingForCorrectUiState stays true after this method returns.
            m_root.WaitForUiRootInUiState(uiState, tutorialStepToTransfer, ActivateTutorialStep);
        }
        else
        {
            // Cleared before showing, so the next ActivateNextTutorialStep call can advance.
            WaitingForCorrectUiState = false;
            ActivateTutorialStep(tutorialStepToTransfer);
        }
    }

    /// <summary>
    /// Shows a tutorial step by finding the relevant tutorial object in the ui and displaying the pointer there.
    /// </summary>
    private void ActivateTutorialStep(TutorialStep tutorialStep)
    {
        if (tutorialStep == null)
        {
            return;
        }

        // The element name takes precedence, so a step can target a UI element's handler instead
        // of the state's own handler.
        TutorialStateHandler tutorialStateHandler = GetTutorialStateHandlerFromUiState(string.IsNullOrEmpty(tutorialStep.m_ElementName) ? tutorialStep.m_StateName : tutorialStep.m_ElementName);

        Root.Instance.Registry.GetMonoBehaviour<UIRoot>().ShowUIElement("Element_Tutorial");

        TutorialUiElement tutorialUiController = Root.Instance.Registry.GetMonoBehaviour<TutorialUiElement>();

        if (tutorialStep.m_IsInstructionStep)
        {
            StartCoroutine(tutorialUiController.DisplayDialog(tutorialStep.m_InstructionIdent, null));
        }
        else
        {
            // The handler calls back with the element it found, and the pointer coroutine started
            // there is stored so that the next step can stop it.
            tutorialStateHandler.FocusTutorialElementWithId(tutorialStep.m_ButtonIdent, tutorialStep.m_IsCompletionStep, delegate(TutorialStateHandler.TutorialRelevantElement tutorialElement)
            {
                m_currentPointerCoroutine = StartCoroutine(tutorialUiController.DisplayHandPointer(tutorialElement, tutorialElement.m_IsCampFeature));
            });
        }

        // The step counter has already been incremented, so the first FirstBattle step logs
        // "Tutorial_FirstBattle_Step1".
        if (CurrentTutorialSequence.m_SequenceName.Equals("FirstBattle"))
        {
            DIContainer.GetAnalyticsSystem().LogEventWithParameters(string.Format("Tutorial_FirstBattle_Step{0}", m_currentTutorialStep), DIContainer.AnalyticsHelper.GetStandardPayload());
        }
    }

    #endregion

    #region Validation methods

    /// <summary>
    /// A missing key reads as 0, so tutorials are on by default; only a stored 1 turns them off.
    /// </summary>
    public bool IsTutorialActivated()
    {
        bool tutorialActivated = !m_root.m_DisableTutorial &&
                                 DIContainer.StorageService.GetInt("TutorialDeactivated", 0) != 1;
        return tutorialActivated;
    }

    private bool IsUncompletedTutorialAvailable(string nextUiState)
    {
        return GetOldestValidTutorialSequence(nextUiState) != null;
    }

    /// <summary>
    /// Walks levels 1 up to the player's level. For each feature a level unlocks, it checks that
    /// feature's sequences in list order and returns the first valid one with NoTrigger. Failing
    /// that, the first valid sequence in the list whose custom trigger is active is returned. A
    /// NoTrigger sequence is never returned by that fallback, so it can start only through a level
    /// that unlocks its feature.
    /// </summary>
    private TutorialSequence GetOldestValidTutorialSequence(string nextUiState)
    {
        int userLevel = m_root.Character.GetCurrentLevel();
        // A level below 1 skips the loop and goes straight to the fallback.
        for (int currentLevelToCheck = 1; currentLevelToCheck <= userLevel; ++currentLevelToCheck)
        {
            // Balancing data is keyed by the level number as a string, e.g. "4".
            UserProgressBalancingData userProgressBalancingData = DIContainer.BalancingProvider.GetBalancingData<UserProgressBalancingData>(currentLevelToCheck.ToString());
            if (userProgressBalancingData.UnlockedFeatures == null || userProgressBalancingData.UnlockedFeatures.Count <= 0)
            {
                continue;
            }

            foreach (FeatureType feature in userProgressBalancingData.UnlockedFeatures)
            {
                List<TutorialSequence> tutorialSequencesForOneFeature = m_tutorialSequences.FindAll((TutorialSequence tutorialSequenceToCheck) => (tutorialSequenceToCheck.m_FeatureType == feature));
                if (tutorialSequencesForOneFeature == null || tutorialSequencesForOneFeature.Count <= 0)
                {
                    continue;
                }

                foreach (TutorialSequence sequenceToCheck in tutorialSequencesForOneFeature)
                {
                    if (IsTutorialSequenceCurrentlyValid(sequenceToCheck, nextUiState) && sequenceToCheck.m_TutorialCustomTrigger == TutorialCustomTrigger.NoTrigger)
                    {
                        return sequenceToCheck;
                    }
                }
            }
        }

        //In case there are no normal tutorial sequences anymore, check for special tutorial sequences
        return m_tutorialSequences.Find((TutorialSequence tutorialSequence) => IsTutorialSequenceCurrentlyValid(tutorialSequence, nextUiState) && IsSpecificCustomTriggerActive(tutorialSequence));
    }

    /// <summary>
    /// Checks if a user has every item requirement and already unlocked the needed features
    /// </summary>
    /// <returns><c>true</c>, if the user fulfills all requirements and the user has unlocked the neccessay feature, <c>false</c> otherwise.</returns>
    private bool IsTutorialSequenceCurrentlyValid(TutorialSequence tutorialSequence, string nextUiState)
    {
        // A sequence can start only as the UI enters its first step's state, and only if it is not
        // yet solved, not deactivated, its feature is unlocked, its item groups are met and its
        // custom requirement holds.
        return !GetCompletedTutorials().Contains(tutorialSequence.m_SequenceName) && !tutorialSequence.m_Deactivated && tutorialSequence.m_TutorialSteps[0].m_StateName == nextUiState
            && m_root.Unlocks.IsFeatureUnlocked(tutorialSequence.m_FeatureType) && DoesUserHaveNeededItems(tutorialSequence.m_RequiredItemsList) && IsCustomRequirementFulfilled(tutorialSequence.m_CustomTutorialRequirement);
    }

    /// <summary>
    /// Checks if a user has every item requirement.
    /// </summary>
    /// <returns><c>true</c>, if the user fulfills all requirements, <c>false</c> otherwise.</returns>
    /// <param name="requiredItemsList">Required items.</param>
    private bool DoesUserHaveNeededItems(List<RequiredItems> requiredItemsList)
    {
        // Example: with groups [[SwordA, SwordB], [Potion x3]], an unequipped SwordB and 2
        // potions, 1 of 2 groups is met, so the result is false. An empty list yields true because
        // 0 equals 0.
        List<InventoryData> inventory = m_root.Inventory.GetAllDataUnsorted();
        int fulfilledRequirements = 0;

        for (int indexRequiredItems = 0; indexRequiredItems < requiredItemsList.Count; indexRequiredItems++)
        {
            for (int indexItem = 0; indexItem < requiredItemsList[indexRequiredItems].m_RequiredItems.Count; indexItem++)
            {
                string nameId = requiredItemsList[indexRequiredItems].m_RequiredItems[indexItem].m_NameId;
                int dbId = DIContainer.BalancingProvider.NameIdToDatabaseId(nameId);

                // Only the first inventory entry with the matching id is checked.
                InventoryData itemFound = inventory.Find((InventoryData invData) => invData.Name == dbId);
                if(itemFound == null)
                {
                    continue;
                }

                // Unstackable items count only when they are not equipped; stackable items count
                // when Value reaches m_Amount. The break moves on to the next group after one
                // match.
                if((!itemFound.IsStackable() && !m_root.Character.IsItemEquipped(itemFound) || (itemFound.IsStackable() && itemFound.Value >= requiredItemsList[indexRequiredItems].m_RequiredItems[indexItem].m_Amount)))
                {
                    fulfilledRequirements++;
                    break;
                }
            }
        }

        return fulfilledRequirements == requiredItemsList.Count;
    }

    #endregion

    #region Tutorial save methods

    private TutorialStateHandler GetTutorialStateHandlerFromUiState(string stateName)
    {
        //Check if cache already contains the state handler of this ui state
        TutorialStateHandler existingTutorialStateHandler = null;
        // A cached entry that now compares equal to null, as a destroyed Unity object does, falls
        // through to a fresh search.
        if (m_tutorialStateHandlerCache.TryGetValue(stateName, out existingTutorialStateHandler)
            && existingTutorialStateHandler != null)
        {
            return existingTutorialStateHandler;
        }

        //Otherwise search the scene for the appropriate ui state, get its state handler
        //and then save that as reference in cache for next time
        UIChild uiChildForState = m_uiRoot.GetUiChildForState(stateName);
        // States are searched first; the element lookup runs only when no UIChild exists for the
        // name.
        if (uiChildForState != null)
        {
            existingTutorialStateHandler = uiChildForState.gameObject.GetComponent<TutorialStateHandler>();
        }
        else
        {
            BaseUIElement uiElement = m_uiRoot.GetUIElementForState(stateName);
            if (uiElement != null)
            {
                existingTutorialStateHandler = uiElement.gameObject.GetComponent<TutorialStateHandler>();
            }
        }

        if (existingTutorialStateHandler != null)
        {
            // Remove comes before Add to replace a stale entry, because Add throws on an existing
            // key.
            m_tutorialStateHandlerCache.Remove(stateName);
            m_tutorialStateHandlerCache.Add(stateName, existingTutorialStateHandler);
        }

        // A failed lookup returns null and is not cached, so the next call searches again.
        return existingTutorialStateHandler;
    }

    public void SaveCurrentTutorialAsCompleted()
    {
        // The local solved list is updated at once, so validity checks exclude this sequence
        // before the server answers.
        ControllerContainer.Account.m_SolvedTutorials.Add(CurrentTutorialSequence.m_SequenceName);
        SaveSpecificTutorialAsCompleted(CurrentTutorialSequence.m_SequenceName, null);
    }

    public void SaveSpecificTutorialAsCompleted(string sequenceName, System.Action callback)
    {
        // The spinner shows before the request and is hidden on any response, even a null or
        // failed one. The callback runs only for a non-null response not marked as a validation
        // failure. This method does not touch the local solved list.
        m_uiRoot.ShowUIElement("Element_LoadingSpinner");

        DIContainer.SACWebClient.TutorialTaskFinished(delegate(TutorialTaskFinishedResponseDto response)
        {
            m_root.HideLoadingSpinner();
            if (response != null && response.Result != RESTResultEnum.RESTValidationFailed)
            {
                DebugLog.Log(string.Format("Completed tutorial-sequence: '{0}'", sequenceName));
                if (callback != null)
                {
                    callback();
                }
            }
        }, sequenceName);
    }

    private List<string> GetCompletedTutorials()
    {
        return ControllerContainer.Account.m_SolvedTutorials;
    }

    #endregion

    #region Custom Trigger

    public bool IsSpecificCustomTriggerActive(TutorialSequence tutorialSequence)
    {
        // NoTrigger and any unlisted value reach default and return false.
        switch(tutorialSequence.m_TutorialCustomTrigger)
        {
        case TutorialCustomTrigger.FirstMultiplayerBattle:
            {
                if(IsFirstMultiPlayerBattleTriggerActive())
                {
                    return true;   
                }
                break;
            }

        case TutorialCustomTrigger.FirstDailyMissionClaimable:
            {
                if(IsFirstDailyMissionClaimableTriggerActive())
                {
                    return true;   
                }
                break;
            }

        case TutorialCustomTrigger.EnoughSpiritSoulsForSpirit:
            {
                if(IsEnoughSpiritSoulsForSpiritTriggerActive())
                {
                    return true;   
                }
                break;
            }

        case TutorialCustomTrigger.EnoughPvPPointsToClaim:
            {
                if(IsEnoughPvPPointsToClaimTriggerActive())
                {
                    return true;   
                }
                break;
            }
        default:
            //Do nothing
            break;
        }

        return false;
    }

    private bool IsFirstMultiPlayerBattleTriggerActive()
    {
        StageBalancingData stageBalancingData = DIContainer.BalancingProvider.GetBalancingData<StageBalancingData>(m_root.Gamestate.CurrentStageId);

        // The trigger holds when the current stage's balancing lists more than one player.
        return stageBalancingData != null && stageBalancingData.Players > 1;
    }

    private bool IsFirstDailyMissionClaimableTriggerActive()
    {
        // Holds while at least one daily mission is claimable.
        return ControllerContainer.MissionDataController.MissionDataCache.GetClaimableMissionAmount(MissionUiType.Daily) >= 1;
    }

    private bool IsEnoughSpiritSoulsForSpiritTriggerActive()
    {
        List<InventoryData> spiritsFound = null;
        Dictionary<SpiritSlot, List<InventoryData>> spirits = m_root.Inventory.GetPlayerSpirits();

        if(spirits != null)
        {
            // A null dictionary or a missing Armor slot leaves spiritsFound null, which makes the
            // result false.
            spirits.TryGetValue(SpiritSlot.Armor, out spiritsFound);
        }           

        NamesBalancingData namesBalancingData = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("SpiritArmorRating");
            
        InventoryData armorSpirit = null;
        if (spiritsFound != null && namesBalancingData != null)
        {
            // Only the spirit whose id matches the "SpiritArmorRating" names entry is considered.
            armorSpirit = spiritsFound.Find((InventoryData inventoryData) => inventoryData.Name == namesBalancingData.DatabaseId);
        }

        int armorSpiritLevel = 0;
        if(armorSpirit != null)
        {
            armorSpiritLevel = armorSpirit.Value;
        }

        // True only for an armor spirit that exists, has a Value below 1 and can be upgraded;
        // Value 0 with an upgrade possible gives true.
        return armorSpiritLevel < 1 && armorSpirit != null && ControllerContainer.SkillData.IsUpgradingPossible(armorSpirit, false);
    }

    private bool IsEnoughPvPPointsToClaimTriggerActive()
    {
        CharacterData characterData = m_root.Character.GetFullCharacterData();

        // PvpRewardPoints must be at least 2, and the claimed list must be absent or lack the
        // entry "2".
        return characterData != null && characterData.CharacterStatsData != null && characterData.CharacterStatsData.PvpRewardPoints > 1 &&
        (characterData.CharacterStatsData.PvpRewardsClaimed == null || (characterData.CharacterStatsData.PvpRewardsClaimed != null && !characterData.CharacterStatsData.PvpRewardsClaimed.Contains("2")));
    }

    #endregion

    #region Custom Requirements

    private bool IsCustomRequirementFulfilled(CustomTutorialRequirement customTutorialRequirement)
    {
        bool neededRequirementIsFulfilled = false;
        // NoCustomRequirement passes at once; enum values without a case below stay false.
        if (customTutorialRequirement == CustomTutorialRequirement.NoCustomRequirement)
        {
            return true;
        }
        switch (customTutorialRequirement)
        {
            case CustomTutorialRequirement.HasEnoughStaminaToPlayNormalStage:
                neededRequirementIsFulfilled = HasEnoughStaminaToPlayNormalStage();
                break;
            case CustomTutorialRequirement.CanUpgradeStaminaPassive:
                neededRequirementIsFulfilled = CanUpgradeStaminaPassive();
                break;
            case CustomTutorialRequirement.CanEquipTutorialItemCorrectly:
                neededRequirementIsFulfilled = CanEquipTutorialItemCorrectly();
                break;
            case CustomTutorialRequirement.IsBronzeGachaFreeTryAvailable:
                neededRequirementIsFulfilled = IsBronzeGachaFreeTryAvailable();
                break;
            case CustomTutorialRequirement.HasEnoughChancesToPlayAPvPBattle:
                neededRequirementIsFulfilled = HasEnoughChancesToPlayAPvPBattle();
                break;
            case CustomTutorialRequirement.IsEvolveOffhandMaxEnhanced:
                neededRequirementIsFulfilled = IsEvolveOffhandMaxEnhanced();
                break;
        }

        return neededRequirementIsFulfilled;
    }

    private bool HasEnoughStaminaToPlayNormalStage()
    {
        StageBalancingData firstNormalStage = DIContainer.BalancingProvider.GetBalancingData<StageBalancingData>("Stage_c1_1_m_normal");
        InventoryData stamina = m_root.Inventory.GetStackableInventoryDataBySubType(InventorySubType.StageStamina);

        // Compares stamina with the cost of that stage; stamina 5 against a cost of 6 gives false.
        return firstNormalStage != null && stamina != null && stamina.Value >= firstNormalStage.StaminaCost;
    }

    private bool CanUpgradeStaminaPassive()
    {
        NamesBalancingData namesBalancingData = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("BoostHealth");
        InventoryData staminaPassive = null;

        if (namesBalancingData != null)
        {
            // The passive is found by the id of the "BoostHealth" names entry among the player's
            // passive skills.
            staminaPassive = m_root.Inventory.GetPassivePlayerSkills().Find((InventoryData inventoryData) => inventoryData.Name == namesBalancingData.DatabaseId);
        }

        return staminaPassive != null && ControllerContainer.SkillData.IsUpgradingPossible(staminaPassive, false);
    }

    private bool CanEquipTutorialItemCorrectly()
    {
        // True while at most 20 items are displayed in the inventory.
        return(m_root.Inventory.GetDisplayedInventoryCount() < 21);
    }

    private bool IsBronzeGachaFreeTryAvailable()
    {
        Root.TimerTypeData bronzeTypeData = null;
        m_root.GachaTimerDictionary.TryGetValue(InventorySubType.ChestBronze, out bronzeTypeData);

        GachaBalancingData[] currentGachaChestsBalancingData = ControllerContainer.GachaData.GetCurrentGachaChestIds();
       
        // Only the first chest from GetCurrentGachaChestIds is checked, for a ChestBronze key in
        // its Cost.
        bool bronzeCostContainsPremium = currentGachaChestsBalancingData.Length > 0 && currentGachaChestsBalancingData[0] != null && currentGachaChestsBalancingData[0].Cost != null
            && currentGachaChestsBalancingData[0].Cost.ContainsKey(InventorySubType.ChestBronze);
        
        // A timer value above 0 is also required; a missing bronze timer entry gives false.
        return bronzeTypeData != null && bronzeTypeData.CurrencyTimer.GetCurrentCurrencyValue() > 0 && bronzeCostContainsPremium;
    }

    private bool HasEnoughChancesToPlayAPvPBattle()
    {
        CharacterData characterData = m_root.Character.GetFullCharacterData();

        // Example: 5 chances per day with 5 tries today gives 0, so the result is false.
        return characterData != null && characterData.CharacterStatsData != null
            && (DIContainer.PvpHelper.GetMaxChancesPerDay() - characterData.CharacterStatsData.NumberOfPvpTriesToday > 0);
    }

    private bool IsEvolveOffhandMaxEnhanced()
    {
        List<InventoryData>  offHands = m_root.Inventory.GetInventoryByType(InventoryType.OffHand);

        InventoryData firstOffhand = null;
        if (offHands != null)
        {
            // Only the off-hand with this name id is considered.
            int offHandId = DIContainer.BalancingProvider.NameIdToDatabaseId("OffHand_11_L11_R2"); 
            firstOffhand = offHands.Find((InventoryData inventoryData) => inventoryData.Name == offHandId);
        }

        int itemRarity = 0;
        int itemMaxRarity = 0;
        
        // Both rarities stay 0 when the item is missing or its balancing data isn't
        // EquipmentBalancingData.
        if (firstOffhand != null)
        {
            EquipmentBalancingData balancingData = DIContainer.Inventory.GetItemBalancingData(firstOffhand) as EquipmentBalancingData;

            if (balancingData != null)
            {
                itemRarity = balancingData.Rarity;
                itemMaxRarity = balancingData.MaxRarity;
            }
        }

        return firstOffhand != null && DIContainer.InventoryHelper.IsItemEvolvable(itemRarity, itemMaxRarity, firstOffhand.Value);
    }

    #endregion
}
