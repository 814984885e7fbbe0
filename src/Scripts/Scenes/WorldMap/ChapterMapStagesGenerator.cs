/*
 * Builds the stage markers of one world-map chapter and links them with a spline path.
 * ShowStageMarkerWithChapterId finds the chapter in the active list and destroys the old markers.
 * It then instantiates markers in stage order up to the first unplayed stage and lays spline
 * control points and fog positions on them. When the last marker is newly unlocked, the path fills
 * to the last completed stage, that marker plays its completion, and the path animates forward
 * before the new marker spawns. Difficulty toggles are refreshed from the previous chapter's
 * stages.
 */
using FluffyUnderware.Curvy;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using SAC.Shared.Enums;

public class ChapterMapStagesGenerator : MonoBehaviour
{
    [SerializeField]
    private WorldMapUIScene m_worldMapUiScene;

    [SerializeField]
    private List<Chapter> m_storyChapter;

    [SerializeField]
    private List<Chapter> m_eventChapter;

    [SerializeField]
    private GameObject m_mainStagePrefab;

    [SerializeField]
    private GameObject m_sideStagePrefab;

    [SerializeField]
    private DifficultyToggles m_difficultyToggles;

    [SerializeField]
    private FOWController m_fogOfWarController;

    [SerializeField]
    private TutorialStateHandler m_tutorialStateHandler;

    [Header("String Of Pearls")]
    [SerializeField]
    private StringOfPearlsController m_stringOfPearls;

    [SerializeField]
    private LootPreviewController m_lootPrevieController;

    private ChapterType m_chapterType;
    private int m_currentChapterID;

    private GameObject m_fogOfWar;
    private GameObject m_currentStageGO;

    private Stage.StageType m_currentStageType;

    /// <summary>
    /// Markers from the last generation, in stage order. This is null before any chapter is shown
    /// or after a failed generation, and it is kept unchanged when the chapter ID is unknown.
    /// </summary>
    private List<StageDifficultyIcon> m_stageMarkers;
    /// <summary>
    /// Holds only markers that have a StageDifficultyIcon, which UpdateStageStates relies on.
    /// </summary>
    private List<GameObject> m_currentInstantiatedStagePrefabs = new List<GameObject>();
    private bool m_currentDisplayFinished = true;

    public enum ChapterType
    {
        Normal,
        Event,
    }

    public int ChapterID
    {
        get { return m_currentChapterID; }
    }

    private Root m_root
    {
        get { return Root.Instance; }
    }

    public List<StageDifficultyIcon> StageMarkers
    {
        get { return m_stageMarkers; }
    }

    #region Map stage marker generation

    
    /// <summary>
    /// Clears the effects of the current map marker.
    /// </summary>
    public void ClearMarkerEffect()
    {
        // The last marker is the newest shown stage, because generation stops after the first
        // unplayed one; this needs a non-null, non-empty marker list.
        m_stageMarkers[m_stageMarkers.Count - 1].DisableCurrentMarkerEffect();
    }

    /// <summary>
    /// Updates the stage state of every stage in the current chapter and
    /// highlights ready sage markers.
    /// </summary>
    public void UpdateStageStates()
    {
        foreach (GameObject marker in m_currentInstantiatedStagePrefabs)
        {
            // Every tracked marker was added only after its StageDifficultyIcon was found.
            marker.GetComponent<StageDifficultyIcon>().UpdateState();
        }
    }
    
    public void UpdateDifficultyToggles()
    {
        // For chapters 2 to 99, the toggles also depend on the previous chapter's stage scores, so
        // chapter 5 checks chapter 4. Chapter 1 and IDs of 100 or more use the level-only refresh,
        // and a missing previous chapter changes nothing.
        if (m_currentChapterID > 1 && m_currentChapterID < 100)
        {
            Chapter previousChapter = GetCurrentActiveTypebasedList().Find(chapter => chapter.ChapterID == m_currentChapterID - 1);
            if (previousChapter != null)
                m_difficultyToggles.RefreshTogglesOnStageMap(previousChapter.StagesPerLevel);
        }
        else
        {
            m_difficultyToggles.RefreshToggles();
        }
    }

    /// <summary>
    /// Loads the chapter given by the chapterID.
    /// </summary>
    /// <param name="chapterID">Chapter id.</param>
    public void ShowStageMarkerWithChapterId(int chapterID)
    {
        m_currentDisplayFinished = false;
        m_currentChapterID = chapterID;

        // Game state records the ID before validation, so an unknown ID is still stored.
        m_root.Gamestate.CurrentChapterId = chapterID;

        m_worldMapUiScene.ShowMapTilesFromChapterId(chapterID);
        List<Chapter> selectedChapterType = GetCurrentActiveTypebasedList();

        // Unknown IDs log and return before the old markers are cleared, so the previous chapter's
        // markers stay.
        if (!selectedChapterType.Exists(chapter => chapter.ChapterID == chapterID))
        {
            DebugLog.Error("There is not stage saved with the chapterId: " + chapterID);
            return;
        }

        ClearStageMarkers();

        // Null means a missing or empty chapter; the old markers are already cleared, but display
        // and UI updates are skipped.
        m_stageMarkers = GenerateStageMarkers(selectedChapterType.Find(chapter => chapter.ChapterID == m_currentChapterID));

        if (m_stageMarkers == null)
            return;

        DisplayStageMarkers(m_stageMarkers);

        m_worldMapUiScene.UpdateDifficultyUi(m_root.Gamestate.CurrentDifficulty);
        m_worldMapUiScene.UpdateChapterHeaderText();

        UpdateDifficultyToggles();

        RefreshSpline();
    }

    /// <summary>
    /// Recalculates the spline and updates fog positions.
    /// </summary>
    public void RefreshSpline()
    {
        m_stringOfPearls.Refresh();
    }

    /// <summary>
    /// Displays the stage markers based on the saved stage balancing datas.
    /// </summary>
    /// <param name="stageMarkers">Stage markers.</param>
    private void DisplayStageMarkers(List<StageDifficultyIcon> stageMarkers)
    {
        if (m_stringOfPearls.Spline == null)
        {
            DebugLog.Error(GetType(), "spline reference not set");
            return;
        }

        //disable pooling to always get Control Points in order, if deleted they are added to the end of the list
        m_stringOfPearls.Spline.UsePooling = false;

        // A single marker needs no path: it spawns directly and gets fog position 1 without the
        // new-stage flag.
        if (stageMarkers.Count == 1)
        {
            StartCoroutine(DisplayNewStageMarker(stageMarkers[0]));
            m_currentDisplayFinished = true;
            m_fogOfWarController.AddFogPosition(1, stageMarkers[0].transform, false);
            m_fogOfWarController.SetCurrentStage(stageMarkers.Count);

            return;
        }

        if (stageMarkers.Count > 0)
        {
            CurvySplineSegment spline = null;
            int lastCompletedIndex = 0;

            // Existing control points are reused by index, and extra points are inserted after the
            // previous one. Fog positions are numbered from 1, so marker i gets i + 1.
            for (int i = 0; i < stageMarkers.Count; i++)
            {
                if (i < m_stringOfPearls.Spline.ControlPoints.Count)
                {
                    spline = m_stringOfPearls.Spline.ControlPoints[i];
                }
                else
                {
                    spline = m_stringOfPearls.Spline.InsertAfter(spline);
                }

                spline.localPosition = stageMarkers[i].transform.localPosition;
                spline.AutoHandleDistance = m_stringOfPearls.Spline.AutoHandleDistance;
                m_fogOfWarController.AddFogPosition(i + 1, stageMarkers[i].transform, stageMarkers[i].m_newStage);

                // Ends at the highest visible marker that is not flagged new: with markers 0 to 3
                // where marker 3 is new and hidden, the result is 2.
                if (stageMarkers[i].gameObject.activeInHierarchy && !stageMarkers[i].m_newStage)
                {
                    lastCompletedIndex = i;
                }

            }

            // Each delete shortens ControlPoints, so the loop ends when the counts match: 6 points
            // and 4 markers delete index 4 twice.
            while (stageMarkers.Count < m_stringOfPearls.Spline.ControlPoints.Count)
            {
                //delete last n spline points that are not in the stagemarkers list
                m_stringOfPearls.Spline.ControlPoints[stageMarkers.Count].Delete();
            }

            m_fogOfWarController.SetCurrentStage(stageMarkers.Count);

            //recalculate length
            m_stringOfPearls.Spline.Refresh();
            // Read after Refresh so the length reflects the points moved and deleted above.
            float currentMapLength = m_stringOfPearls.Spline.Length;

            //check if the last stage in the current map was unlocked
            if (stageMarkers[stageMarkers.Count - 1].m_newStage)
            {
                // The remaining length past the last completed stage is animated: a length of 100
                // with a distance of 70 animates 30.
                float lastCompletedStageDistance = m_stringOfPearls.Spline[lastCompletedIndex].Distance;
                float animatedDistance = currentMapLength - lastCompletedStageDistance;

                //fill spline to last completed stage
                m_stringOfPearls.FillDistance(lastCompletedStageDistance);

                //hide the stage marker after the lastCompletedIndex
                if (stageMarkers.Count > 1)
                    stageMarkers[stageMarkers.Count - 2].HideMarker();


                // The callbacks run in order: the completed marker's sequence first, then, once
                // this object is enabled, the path animation, then the new marker's spawn. The new
                // flag is cleared as soon as the completion sequence ends, not after the
                // animation.
                m_root.WaitForCoroutineFinished(DisplayCompletedStageMarker(stageMarkers[lastCompletedIndex]), () =>
                {
                    m_root.WaitForGameObjectEnabled(gameObject, () =>
                    {
                        m_stringOfPearls.AnimateDistance(animatedDistance, () =>
                        {
                            StartCoroutine(DisplayNewStageMarker(stageMarkers[stageMarkers.Count - 1]));
                            m_currentDisplayFinished = true;
                        });
                    });

                    stageMarkers[stageMarkers.Count - 1].m_newStage = false;
                });
            }
            else
            {
                //"fill" whole spline
                m_stringOfPearls.FillDistance(currentMapLength);

                //Shows effect at current map marker
                if (stageMarkers[stageMarkers.Count - 1].Score == 0)
                {
                    stageMarkers[stageMarkers.Count - 1].EnableCurrentMarkerEffect();
                }
            }
        }
    }

    private IEnumerator DisplayNewStageMarker(StageDifficultyIcon stageMarker)
    {
        yield return new WaitForEndOfFrame();
        stageMarker.ShowMarker();
        yield return null;
        stageMarker.PlaySpawn();
        stageMarker.EnableCurrentMarkerEffect();
    }

    /// <summary>
    /// Takes about two seconds: reveal after 0.5 s, completion trigger, complete state 0.5 s later,
    /// and a state update after 1 s more. The null check covers a marker destroyed meanwhile.
    /// </summary>
    private IEnumerator DisplayCompletedStageMarker(StageDifficultyIcon stageMarker)
    {
        yield return new WaitForSeconds(0.5f);
        stageMarker.ShowMarker();
        yield return null;
        stageMarker.PlayComplete();
        yield return new WaitForSeconds(0.5f);
        stageMarker.SetComplete(true);
        yield return new WaitForSeconds(1);
        if (stageMarker != null)
        {
            stageMarker.UpdateState();
        }
    }

    /// <summary>
    /// Generates the stage markers for given chapter.
    /// </summary>
    /// <returns>The stage markers.</returns>
    /// <param name="currentChapter">Current chapter.</param>
    private List<StageDifficultyIcon> GenerateStageMarkers(Chapter currentChapter)
    {
        if (currentChapter == null)
        {
            DebugLog.Error(GetType(), $"Chapter not found when generating Stage Markers");
            return null;
        }

        if (currentChapter.StagesPerLevel == null || currentChapter.StagesPerLevel.Count == 0)
        {
            DebugLog.Error(GetType(), $"Current Chapter has no stages");
            return null;
        }

        List<StageDifficultyIcon> stageMarkerList = new List<StageDifficultyIcon>();

        Vector3 lastStageMarkerPosition = Vector3.zero;

        bool newStage = false;

        // Stops after the first stage that IsLastStage accepts, so only stages up to the first
        // unplayed one get markers.
        for (int i = 0; i < currentChapter.StagesPerLevel.Count; i++)
        {
            if (newStage)
                break;

            Stage currentStage = currentChapter.StagesPerLevel[i];
            // The full ID is built with difficulty None; it names the GameObject and is passed to
            // score lookups and marker initialization.
            string currentFullStageID = ControllerContainer.StageData.GetFullStageId(currentStage.StageID, ChapterDifficulty.None);

            //Assign Keys with Actions
            GameObject stageMarkerPrefab = null;
            GameObject stagePrefab = null;

            switch (currentStage.CurrentStageType)
            {
                case Stage.StageType.Main:
                    stagePrefab = m_mainStagePrefab;
                    break;
                case Stage.StageType.Side:
                    stagePrefab = m_sideStagePrefab;
                    break;
            }

            //If Key is not null instantiate the prefab
            if (stagePrefab != null)
                stageMarkerPrefab = Instantiate(stagePrefab);

            //if the instantiate is not null set the transform and action up
            if (stageMarkerPrefab != null)
            {
                stageMarkerPrefab.transform.SetParent(transform);
                stageMarkerPrefab.transform.localPosition = currentStage.PositionOnMap;
                stageMarkerPrefab.transform.localScale = Vector3.one;

                stageMarkerPrefab.name = "Stage: " + currentFullStageID;

                //Assign click action to the instantiate button component
                ForceTouchButton stageMarkerButton = stageMarkerPrefab.GetComponent<ForceTouchButton>();

                // The score is 0 when no character exists.
                int scoreOfTheStage = m_root.Character != null ? m_root.Character.GetStageScore(currentFullStageID, m_root.Gamestate.CurrentDifficulty) : 0;

                // Since && binds tighter than ||, Main stages are always clickable, while Side
                // stages are clickable only on Normal difficulty with a score of 0 or below; all
                // others are shown but not interactable.
                if (m_root.Gamestate.CurrentDifficulty == ChapterDifficulty.Normal && (scoreOfTheStage <= 0 || currentStage.CurrentStageType != Stage.StageType.Side) || currentStage.CurrentStageType == Stage.StageType.Main)
                {
                    string stageIDRef = currentStage.StageID;

                    if (stageMarkerButton != null)
                    {
                        // On Single Tap => Battle start
                        stageMarkerButton.OnClickAction = () => m_worldMapUiScene.LoadBattlePreparationUi(stageIDRef);
                        // On Force Touch => Show loot preview
                        stageMarkerButton.OnForceTouch.AddListener(() => m_lootPrevieController.SetLootOverlayActive(true));
                        // While Force Touch => Animate Loot Preview
                        stageMarkerButton.OnForceTouchChange.AddListener(m_lootPrevieController.ChangeOverlayVisibility);
                    }
                    else
                    {
                        DebugLog.Error(GetType(), $"Stage marker prefab has no animated button component.");
                    }
                }
                else
                {
                    if (stageMarkerButton != null)
                        stageMarkerButton.interactable = false;
                }

                StageDifficultyIcon stageMarkerComponent = stageMarkerPrefab.GetComponent<StageDifficultyIcon>();

                if (stageMarkerComponent == null)
                {
                    DebugLog.Error(GetType(), $"Stage marker prefab has no StageDifficultyIcon component.");
                }
                else
                {
                    stageMarkerList.Add(stageMarkerComponent);

                    // This is always true here because the loop breaks once newStage is set.
                    // lastStageMarkerPosition is still zero for the first marker, so
                    // CheckForNewStage never treats the first stage as new.
                    if (!newStage)
                    {
                        stageMarkerComponent.Initialize(currentFullStageID, m_root.Gamestate.CurrentDifficulty, (int)currentStage.CurrentStageType);
                        newStage = IsLastStage(stageMarkerComponent);

                        if (newStage)
                        {
                            CheckForNewStage(lastStageMarkerPosition, stageMarkerComponent);
                        }

                        lastStageMarkerPosition = currentStage.PositionOnMap;
                    }

                    m_tutorialStateHandler.AddTutorialElement(stageMarkerPrefab);
                    m_currentInstantiatedStagePrefabs.Add(stageMarkerPrefab);
                }
            }
        }

        return stageMarkerList;
    }

    /// <summary>
    /// Check if a stage is new and update the storage if so.
    /// </summary>
    /// <param name="lastPosition">Last position.</param>
    /// <param name="stageDifficultyIcon">Stage difficulty icon.</param>
    private void CheckForNewStage(Vector3 lastPosition, StageDifficultyIcon stageDifficultyIcon)
    {
        //hide newest marker behind stop signal
        string currentStageSavedKey = "MapLastStageShown" + m_root.Gamestate.CurrentDifficulty;
        // The key is per difficulty, for example MapLastStageShownVeteran, so each difficulty
        // remembers its last revealed stage separately.
        string currentStageMarkerID = DIContainer.StorageService.GetString(currentStageSavedKey, string.Empty);

        // A stage counts as newly unlocked once only: when a non-zero previous marker position
        // exists and its ID differs from the stored one. It is then stored, hidden and flagged for
        // the reveal animation.
        if (lastPosition != Vector3.zero
                && currentStageMarkerID != stageDifficultyIcon.StageID)
        {
            DIContainer.StorageService.SetString(currentStageSavedKey, stageDifficultyIcon.StageID);
            stageDifficultyIcon.HideMarker();
            stageDifficultyIcon.m_newStage = true;
        }
    }

    /// <summary>
    /// Clears all the previous generated stage markers in the chapter.
    /// </summary>
    private void ClearStageMarkers()
    {
        m_stringOfPearls.Clear();

        List<GameObject> instantiatedMarkersCopy = new List<GameObject>();

        foreach (GameObject previousMarkers in m_currentInstantiatedStagePrefabs)
        {
            instantiatedMarkersCopy.Add(previousMarkers);
        }

        for (int i = 0; i < instantiatedMarkersCopy.Count; i++)
        {
            m_root.ReparentAndDestroy(instantiatedMarkersCopy[i], 0);
        }

        m_currentInstantiatedStagePrefabs.Clear();
    }

    /// <summary>
    /// Gets the active typebased list.
    /// </summary>
    /// <returns>The active typebased list.</returns>
    public List<Chapter> GetCurrentActiveTypebasedList()
    {
        List<Chapter> selectedList = new List<Chapter>();

        // Returns the serialized list itself, so callers share it; an unmatched type yields the
        // new empty list.
        switch (m_chapterType)
        {
            case ChapterType.Normal:
                selectedList = m_storyChapter;
                break;
            case ChapterType.Event:
                selectedList = m_eventChapter;
                break;
        }

        return selectedList;
    }

    /// <summary>
    /// Determines whether this instance is last stage the specified stage.
    /// </summary>
    /// <returns><c>true</c> if this instance is last stage the specified stage; otherwise, <c>false</c>.</returns>
    /// <param name="stage">Stage.</param>
    private bool IsLastStage(StageDifficultyIcon stage)
    {
        // An unplayed stage ends generation for any type on Normal difficulty, but only for Main
        // stages on other difficulties, so unplayed Side stages are passed over there.
        if (stage.Score == 0)
        {
            if (m_root.Gamestate.CurrentDifficulty == ChapterDifficulty.Normal || stage.StageType == (int)Stage.StageType.Main)
                return true;
        }

        return false;
    }

    #endregion
}
