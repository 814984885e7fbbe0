/*
 * Runs the PvP screen's arena, rewards and rankings categories. Initialize stores the requested
 * category, builds the rankings pool and reward elements, initializes that category and refreshes
 * the rewards marker. When the UI child starts adding, a coroutine waits for the object to be
 * enabled and switches on only the requested category's toggle; once adding finishes,
 * GoToPvPCategory starts accepting switches. A switch first sends temporary PvP rewards to the
 * server, then initializes the target category, and its callback hides the shown category and
 * shows the new one through animator triggers. m_pvpUiStateToDisplay holds the requested category
 * and m_currentDisplayedPvPUiState the shown one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared.Enums;
using UnityEngine;

public class PvPUIScene : BaseUIScene
{
    //INSPECTOR TEST

    [SerializeField]
    List<PvPUICategory> m_pvpUiCategories;

    [SerializeField]
    public PvPCategoryArena m_categoryArena;

    [SerializeField]
    public PvPCategoryRewards m_categoryRewards;

    [SerializeField]
    public PvPCategoryRankings m_categoryRankings;

    //INSPECTOR TEST END

    [Serializable]
    class PvPUICategory
    {
        /// <summary>
        /// Key used by every Find over m_pvpUiCategories; with duplicate states the first entry in
        /// the list wins.
        /// </summary>
        public PvPUiState PvPUiState;
        public Animator CategoryAnimator;
        public AnimatedToggle CategoryToggle;
        public GameObject CategoryRoot;
        /// <summary>
        /// Only the Reward entry's marker is driven here, by UpdateNotifcationMarkers.
        /// </summary>
        public GameObject NotificationMarker;
    }

    /// <summary>
    /// Can run ahead of m_currentDisplayedPvPUiState while the server send and category
    /// initialization started by GoToPvPCategory are still pending.
    /// </summary>
    PvPUiState m_pvpUiStateToDisplay;
    PvPUiState m_currentDisplayedPvPUiState;
    /// <summary>
    /// Stays false until the first AddFinished, so category switches made during the add animation
    /// are ignored.
    /// </summary>
    bool m_togglesActivated;

    protected override void Awake()
    {
        base.Awake();
        m_root.Registry.AddMonoBehaviour<PvPUIScene>(this);
    }

    protected override void Start()
    {
        base.Start();

        // Both listeners run when the UI child starts adding, so the toggle check is queued before
        // the arena character display is enabled.
        m_uiChild.AddStarted.AddListener(VerifyUiStateWhenEnabled);
        m_uiChild.AddStarted.AddListener(m_categoryArena.EnableCharacterDisplay);

        m_uiChild.AddFinished.AddListener(() =>
        {
            m_togglesActivated = true;
        });
    }

    public void Initialize(PvPUiState pvpUiState, Action onPvPUiInitializedCallback, string lastSceneName = null)
    {
        m_pvpUiStateToDisplay = pvpUiState;
        // Setting both to the same state means the first category callback has nothing to hide.
        m_currentDisplayedPvPUiState = pvpUiState;

        InitializePrefabs();
        InitializePvPCategory(m_pvpUiStateToDisplay, onPvPUiInitializedCallback);
        // Runs after the category is initialized, but it does not wait for that category's
        // callback.
        UpdateNotifcationMarkers();
    }

    public void UpdateNotifcationMarkers()
    {
        SAC.Shared.Models.CharacterData characterData = m_root.Character.GetFullCharacterData();
        bool hasUnclaimedRewards = ControllerContainer.PvPData.IsUnclaimedRewardAvailable(characterData.CharacterStatsData.PvpRewardPoints);
        // Needs an entry with the Reward state; otherwise Find returns null and this line throws.
        m_pvpUiCategories.Find(pvpUiCategory => pvpUiCategory.PvPUiState == PvPUiState.Reward).NotificationMarker.SetActive(hasUnclaimedRewards);
    }

    void InitializePrefabs()
    {
        m_categoryRankings.IntializeRankElementObjectPool();
        m_categoryRewards.InstantiatePvPRewardUiElements();
    }

    public void UnloadPrefabs()
    {
        m_categoryRankings.UnloadRankElementObjectPool();
        m_categoryRewards.UnloadPvPRewardUiElements();

        // Collecting after the pools are released lets UnloadUnusedAssets free assets that only
        // those objects referenced.
        GC.Collect();
        Resources.UnloadUnusedAssets();
    }

    void InitializePvPCategory(PvPUiState pvpUiState, Action onInitializeFinishedCallback)
    {
        switch (pvpUiState)
        {
            case PvPUiState.Arena:
                m_categoryArena.Initialize(onInitializeFinishedCallback);
                break;

            case PvPUiState.Reward:
                m_categoryRewards.Initialize(onInitializeFinishedCallback, this);
                break;

            case PvPUiState.Rankings:
                m_categoryRankings.Initialize(onInitializeFinishedCallback, LeaderboardType.PvpRanking);
                break;

            default:
                // GoToPvPCategory casts a raw int without checking it, so an id outside the three
                // states ends here.
                throw new ArgumentOutOfRangeException("pvpUiState", pvpUiState, null);
        }
    }

    void VerifyUiStateWhenEnabled()
    {
        // Unity cannot start a coroutine on an inactive object, so the check waits until this
        // object is enabled.
        m_root.WaitForGameObjectEnabled(gameObject, () =>
        {
            StartCoroutine(VerifyCorrectUiState(m_pvpUiStateToDisplay));
        });
    }

    IEnumerator VerifyCorrectUiState(PvPUiState pvpUiState)
    {
        // All toggles are switched off first, so only the requested one ends up on.
        foreach(PvPUICategory pvpUiCategory in m_pvpUiCategories)
            if (pvpUiCategory.CategoryToggle != null)
                pvpUiCategory.CategoryToggle.isOn = false;

        PvPUICategory activePvPUiCategory = m_pvpUiCategories.Find(pvpUiCategory => pvpUiCategory.PvPUiState == pvpUiState);
        if (activePvPUiCategory != null)
        {
            // The target toggle is switched on a frame end later, after the others have been
            // turned off.
            yield return new WaitForEndOfFrame();
            if (activePvPUiCategory.CategoryToggle.isOn == false)
                activePvPUiCategory.CategoryToggle.isOn = true;

            // The SetActive trigger fires only when the category root is still inactive and no
            // Show is pending, so an entry already on display is not triggered again.
            if(activePvPUiCategory.CategoryRoot.activeInHierarchy == false && activePvPUiCategory.CategoryAnimator.GetBool("Show") == false)
                activePvPUiCategory.CategoryAnimator.SetTrigger("SetActive");
        }
    }

    public void GoToPvPCategory(int pvpUiStateId)
    {
        if (m_togglesActivated == false)
            return;

        // The id comes from the toggle and is cast without a range check.
        m_pvpUiStateToDisplay = (PvPUiState)pvpUiStateId;
        ControllerContainer.PvPData.SendTempPvPRewardsToServer(() => {
            // Uses the field rather than a captured value, so after several quick switches the
            // last requested category is initialized.
            InitializePvPCategory(m_pvpUiStateToDisplay, OnUiSubstateInitializedCallback);
        });
    }

    void OnUiSubstateInitializedCallback()
    {
        //Hide currently opened category
        PvPUICategory currentPvPCategoryToHide = m_pvpUiCategories.Find(pvpUiCategory => pvpUiCategory.PvPUiState == m_currentDisplayedPvPUiState);
        // Hides only a different category, and only when its animator is in the Visible state with
        // no Hide pending.
        if (currentPvPCategoryToHide != null
            && currentPvPCategoryToHide.CategoryAnimator != null
            && m_currentDisplayedPvPUiState != m_pvpUiStateToDisplay
            && currentPvPCategoryToHide.CategoryAnimator.GetBool("Hide") == false)
        {
            if (currentPvPCategoryToHide.CategoryAnimator.GetCurrentAnimatorStateInfo(0).IsName("Visible"))
                currentPvPCategoryToHide.CategoryAnimator.SetTrigger("Hide");
        }

        //Show new category
        PvPUICategory newPVpCategoryToShow = m_pvpUiCategories.Find(pvpUiCategory => pvpUiCategory.PvPUiState == m_pvpUiStateToDisplay);
        if (newPVpCategoryToShow != null
            && newPVpCategoryToShow.CategoryAnimator != null
            && newPVpCategoryToShow.CategoryAnimator.GetBool("Show") == false)
        {
            // Shows only from the Hidden state, so a category in the middle of a transition is
            // left alone.
            if (newPVpCategoryToShow.CategoryAnimator.GetCurrentAnimatorStateInfo(0).IsName("Hidden"))
                newPVpCategoryToShow.CategoryAnimator.SetTrigger("Show");
        }

        // Records the new category even when neither trigger fired.
        m_currentDisplayedPvPUiState = m_pvpUiStateToDisplay;
    }

    public override void OnBackButtonPressed()
    {
        // Leaving the screen also sends the temporary rewards first, and the base back handling
        // runs only in that callback.
        ControllerContainer.PvPData.SendTempPvPRewardsToServer(() => base.OnBackButtonPressed());
    }

    public void ClosePvPui()
    {
        // Pools and reward elements are released before going back to camp.
        UnloadPrefabs();
        m_root.SACUiLoader.GoBackToCamp();
    }

    public UIChild GetPvPUiChild()
    {
        return m_uiChild;
    }
}
