/*
 * Hosts the daily and quest mission tabs. It registers itself so its elements can find it, passes
 * category parameters built from mission data to its tabs, keeps both tab attention markers in
 * line with claimable missions, and hands marked claim buttons to the tutorial. Each time the UI
 * is added, it scrolls both lists to the top and re-runs initialization with the stored category.
 * Closing waits until local mission changes are sent and fresh data is loaded.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MissionUIScene : CategorizedBaseUIScene
{
    [SerializeField]
    private ScrollRect m_missionsScrollRect;
    [SerializeField]
    private ScrollRect m_questsScrollRect;

    [SerializeField]
    private GameObject m_dailyAttentionMarker;
    [SerializeField]
    private GameObject m_questAttentionMarker;

    [SerializeField]
    private TutorialStateHandler m_tutorialStateHandler;

    private string m_currentCategory;
    private string m_lastSceneName;

    protected override void Awake()
    {
        base.Awake();

        if (m_root != null)
        {
            m_root.Registry.AddMonoBehaviour(this);
        }

        // Runs on every add, using the category and previous scene stored by InitializeUi or
        // SetCategoryParameters.
        m_uiChild.AddStarted.AddListener(() =>
            {
                StartCoroutine(ResetScrollRects());
                UpdateAttentionMarker(MissionUiType.Daily);
                UpdateAttentionMarker(MissionUiType.Quest);

                Initialize(m_currentCategory, m_lastSceneName);
            });
    }

    public void InitializeUi(List<MissionBundleData> missionBundleDataList, string uiCategory, string lastSceneName = null)
    {
        m_lastSceneName = lastSceneName;
        m_currentCategory = uiCategory;

        SetCategoryParameters(uiCategory, missionBundleDataList);
    }

    /// <summary>
    /// Initializes the current opened ui with daily or quest category parameters depending on the boolean.
    /// </summary>
    public void SetCategoryParameters(bool setParametersForDailies)
    {
        // Also overwrites the stored category, so the next add opens this tab again.
        m_currentCategory = setParametersForDailies ? "Dailies" : "Quests";

        SetCategoryParameters(m_currentCategory, ControllerContainer.MissionDataController.MissionDataCache.MissionBundleDataList);
    }

    private void SetCategoryParameters(string uiCategory, List<MissionBundleData> missionBundleDataList)
    {
        // Any string other than Dailies maps to quests.
        var missionUiType = uiCategory == "Dailies" ? MissionUiType.Daily : MissionUiType.Quest;

        SetAdditionalArguments(uiCategory, missionUiType, missionBundleDataList);
    }

    public void UpdateAttentionMarker(MissionUiType missionUiType)
    {
        if (missionUiType == MissionUiType.Daily)
        {
            ToggleCategoryNotification("Dailies", ControllerContainer.MissionDataController.IsClaimableMissionAvailable(missionUiType));
        }
        else if (missionUiType == MissionUiType.Quest)
        {
            ToggleCategoryNotification("Quests", ControllerContainer.MissionDataController.IsClaimableMissionAvailable(missionUiType));
        }
    }

    private IEnumerator ResetScrollRects()
    {
        // Waits one frame before scrolling; a normalized position of 1 puts each list at its top.
        yield return null;
        m_missionsScrollRect.verticalNormalizedPosition = 1f;
        m_questsScrollRect.verticalNormalizedPosition = 1f;
    }

    public void OnMissionPrefabInstantiated(GameObject missionPrefabGameObject)
    {
        m_tutorialStateHandler.AddTutorialElement(missionPrefabGameObject);
    }

    public override void CloseThisUi()
    {
        // The spinner reason is removed and the base close runs only in the innermost callback,
        // after both the send and the refetch have completed.
        ControllerContainer.LoadingSpinnerController.AddLoadingSpinnerReason("CloseMissionUi");
        ControllerContainer.MissionDataController.MissionDataCache.SendLocalChangesToServer(() =>
            {
                ControllerContainer.MissionDataController.GetCurrentMissionData((missionBundleDataList) =>
                    {
                        ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("CloseMissionUi");
                        base.CloseThisUi();
                    });
            });
    }
}
