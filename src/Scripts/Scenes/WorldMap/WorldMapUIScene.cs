/*
 * Drives the world map screen and its zoomed chapter map, switching between them through the
 * m_worldMapIsVisible flag, which is mirrored into Gamestate so the same view comes back when the
 * scene is added again. Choosing a chapter loads a 3x2 block of tile textures around its map
 * point. It then pans the root rect with a curve-driven coroutine, cross-fades the two cloud
 * layers and pushes a back handler onto the UI stack; going back either returns to the world map
 * or loads the camp. On the world map, chapters are walked in order up to the first unfinished one
 * at the current difficulty, which sets the visible markers, the fog of war and the
 * string-of-pearls path. Per-chapter storage flags make the reveal animation for a newly reached
 * chapter play once.
 */
using Chimera.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SAC.Shared.BalancingData;
using TMPro;
using SAC.Shared.Enums;

public class WorldMapUIScene : BaseUIScene
{
    /// <summary>
    /// Added from the fourth tile on. With 8 tiles per row, mapPointId+3+5 equals mapPointId+8, the
    /// tile directly below the first one, so the six tiles form two rows of three.
    /// </summary>
    private const int m_mapTileCountDiff = 5;
    private const int m_tilesPerDetail = 6;
    private const int m_tilesPerRow = 8;
    private const int m_tilesPerColumn = 6;
    private const float ChapterMapScale = 0.94f;
    private const float WorldMapReferenceScale = 1f / 36f;

    [SerializeField] private ChapterMapStagesGenerator m_stagesGenerator;
    [SerializeField] private RawImage[] m_mapTileImages;
    [SerializeField] private Animator m_mapAnimator;
    [SerializeField] private string m_mapTileResourcePathInclFileName;
    [SerializeField] private ScrollRect m_mainMapScrollRect;
    [SerializeField] private CanvasGroup m_mainMapCanvasGroup;
    [SerializeField] private GameObject m_detailMapParent;
    [SerializeField] private GameObject m_stagesParent;
    [SerializeField] private string[] m_difficultyStageAdditives;
    [SerializeField] private ChapterDifficultyIcon[] m_chapterMarker;
    [SerializeField] private TextMeshProUGUI m_stageHeaderText;
    [SerializeField] private DifficultyToggles m_difficultyToggles;
    [SerializeField] private Animator m_backButtonAnimator;
    [SerializeField] private Canvas m_chapterMapCanvas;

    [SerializeField, Header("Zoom Effect")] private AnimationCurve m_mapMoveCurve;
    [SerializeField] private float m_mapMoveDuration;
    [SerializeField] private RectTransform m_mapZoomObject;
    [SerializeField] private RectTransform m_rootRectTransform;
    [SerializeField] private SetSortingLayer m_worldMapClouds;
    [SerializeField] private SetSortingLayer m_chapterMapClouds;
    [SerializeField] private FOWController m_fogOfWar;

    [SerializeField, Header("String Of Pearls")] private List<int> m_chapterSplinePoints;
    [SerializeField] private StringOfPearlsController m_stringOfPearls;
    [SerializeField] private FluffyUnderware.Curvy.CurvyUISpline m_spline;

    [SerializeField, Header("Debug Stuff")] private GameObject m_testChapterButton;

    private float m_currentHeight;
    private int m_lastChapter;
    private bool m_isInitialized;

    private int m_screenWidth;
    private int m_screenHeight;

    /// <summary>
    /// Map extent in pixels. The x value is negative because horizontal pivots are measured
    /// leftward, so dividing a negative pivot x by it gives a positive fraction.
    /// </summary>
    private readonly Vector2 m_mapSize = new Vector2(-2336, 1752);
    private bool m_worldMapIsVisible = true;
    private float m_currentWidth;
    /// <summary>
    /// Stage balancing data grouped by chapter number; filled once by Initialize.
    /// </summary>
    private readonly Dictionary<int, List<StageBalancingData>> m_stageBalancingDatasPerChapter
        = new Dictionary<int, List<StageBalancingData>>();

    private RectTransform m_worldMapRect;
    private Vector2 m_boundaryOffset;

    public DifficultyToggles DifficultyToggles
    {
        get
        {
            return m_difficultyToggles;
        }
    }

    public Animator BackButtonAnimator
    {
        get
        {
            return m_backButtonAnimator;
        }
    }

    /// <summary>
    /// Looked up in the registry on every access and may be null, so callers check it.
    /// </summary>
    private ShortcutsUIElement m_shortcutsUIElement
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<ShortcutsUIElement>();
        }
    }

    private BattlePreparationUIScene m_battlePreparationUiScene
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<BattlePreparationUIScene>();
        }
    }

    private SACAssetProvider m_assetProvider
    {
        get
        {
            return DIContainer.AssetService;
        }
    }

    /// <summary>
    /// Runs the base Awake first, then registers this scene in the root registry so other scenes
    /// can look it up.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        m_worldMapRect = GetComponent<RectTransform>();

        // Turn debug object off
        if (m_testChapterButton != null)
        {
            m_testChapterButton.SetActive(false);
        }

        if(m_root != null)
        {
            m_root.Registry.AddMonoBehaviour(this);
        }

        // On re-adding the scene, restores the persisted view and reopens the chapter map if that
        // was showing.
        m_uiChild.AddStarted.AddListener(() =>
        {
            m_worldMapIsVisible = m_root.Gamestate.m_WorldChapterMapIsVisible;

            if(!m_worldMapIsVisible)
            {
                ShowPreviousDetailMap();
            }
        });

        // Added before InitializeMapState so m_boundaryOffset is already computed when
        // GetZoomPivot reads it in the hidden-world-map branch.
        m_uiChild.AddFinished.AddListener(CalculateBoundaryOffset);
        m_uiChild.AddFinished.AddListener(InitializeMapState);
    }

    /// <summary>
    /// If any required reference is missing, m_isInitialized stays false. If there is no Character,
    /// only the reference size is set and m_isInitialized also stays false, so
    /// ShowPreviousDetailMap calls this again.
    /// </summary>
    public void Initialize()
    {
        if (m_rootRectTransform == null
            || m_mapMoveCurve == null
            || m_mapZoomObject == null
            || m_worldMapClouds == null
            || m_chapterMapClouds == null
            || m_mapAnimator == null)
        {
            DebugLog.Error(GetType(), "Not all references set!");
            return;
        }

        // The viewport is normalised to a width of 1280. For example, a 1920x1080 screen gives a
        // ratio of 0.5625 and a height of 720; these sizes bound the pan target in
        // GetMapMoveTargetByPivot.
        float ratio = (float)Screen.height / (float)Screen.width;

        // Use f.e. for convention: width = 1280 and calculate the height by the ratio
        m_currentWidth = 1280;
        m_currentHeight = m_currentWidth * ratio;

        if (m_root.Character == null)
        {
            return;
        }

        // Built only once, since the dictionary is never cleared.
        if (m_stageBalancingDatasPerChapter.Count < 1)
        {
            InitializeStagePerChapterDictionary();
        }

        foreach (var chapter in m_chapterMarker)
        {
            chapter.Initialize();
        }

        m_difficultyToggles.Initialize();
        m_isInitialized = true;
    }

    /// <summary>
    /// The x offset is fixed; the y offset scales with the map's scale relative to 1/36. For
    /// example, with localScale.y of 1/36, sizeDiff is 1, and a rect height of 1000 gives (1024 -
    /// 940) / 1.88 ≈ 44.7.
    /// </summary>
    private void CalculateBoundaryOffset()
    {
        m_boundaryOffset = new Vector2(-128, 0);

        float sizeDiff = m_worldMapRect.localScale.y / WorldMapReferenceScale;
        m_boundaryOffset.y = ((1024 - m_worldMapRect.rect.height * ChapterMapScale) * sizeDiff) / 1.88f/* The world map component is smaller than the actual picture, calc y-offset with the same formular afterwords*/;
    }

    /// <summary>
    /// Ignored while animator layer 0 is in a transition, so a second tap cannot start another zoom
    /// mid-animation.
    /// </summary>
    public void ShowMapTilesFromChapterId(int chapterId)
    {
        if (m_mapAnimator.IsInTransition(0))
        {
            return;
        }

        m_root.Gamestate.CurrentChapterId = chapterId;

        int mapPointId = ControllerContainer.StageData.GetMappointIdFromChapterId(chapterId);

        if(m_shortcutsUIElement != null)
        {
            m_shortcutsUIElement.CloseShortcutMenu();
        }

        // Add Ui State to Stack
        ControllerContainer.UiStack.AddUiStateToStack("Menu_ChapterMap", GoBack);

        LoadMapTileTextures(mapPointId);
        // Zooms only when coming from the world map; if the chapter map is already showing, only
        // the tiles are swapped.
        if(m_worldMapIsVisible)
        {
            ZoomMap(mapPointId);
        }

        SetWorldMapVisible(false);
    }

    /// <summary>
    /// StopAllCoroutines cancels any pan, cloud fade or delayed tile unload this component started
    /// before the back action proceeds.
    /// </summary>
    public override void OnBackButtonPressed()
    {
        // Only trigger going back if not currently transitioning
        if (m_mapAnimator.GetCurrentAnimatorStateInfo(0).IsName("Visibility.Hide") == false)
        {
            StopAllCoroutines();
            base.OnBackButtonPressed();

            if(!m_worldMapIsVisible)
            {
                m_worldMapClouds.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Chooses the target from the visibility flag: on the world map, back leaves to the camp; on
    /// the chapter map, it returns to the world map.
    /// </summary>
    public void GoBack()
    {
        if(m_worldMapIsVisible)
        {
            GoToCamp();
        }
        else
        {
            GoToWorldMap();
        }
    }

    /// <summary>
    /// Toggling enabled off and on makes the RawImage redraw with the cleared texture.
    /// </summary>
    public void UnloadMapTileTextures()
    {
        if(m_mapTileImages != null)
        {
            foreach (RawImage tile in m_mapTileImages)
            {
                tile.texture = null;
                tile.enabled = false;
                tile.enabled = true;
            }
        }
    }

    // =================================================
    // Detail map methods
    // =================================================
    public void ShowPreviousDetailMap()
    {
        if (!m_isInitialized)
        {
            Initialize();
            DifficultyToggles.RefreshToggles();
        }
        m_stagesGenerator.UpdateDifficultyToggles();
        m_stagesGenerator.ShowStageMarkerWithChapterId(m_root.Gamestate.CurrentChapterId);
        m_detailMapParent.SetActive(true);

        m_root.CallDelayed(null, m_stagesGenerator.RefreshSpline);
    }

    /// <summary>
    /// Casts the int to ChapterDifficulty and forwards to the overload below.
    /// </summary>
    public void UpdateDifficultyUi(int chapterDifficulty)
    {
        UpdateDifficultyUi((ChapterDifficulty)chapterDifficulty);
    }

    /// <summary>
    /// The stored difficulty and its toggles or stage markers are refreshed only on a change. The
    /// icon updates and everything after them run on every call.
    /// </summary>
    public void UpdateDifficultyUi(ChapterDifficulty chapterDifficulty)
    {
        if(chapterDifficulty != m_root.Gamestate.CurrentDifficulty)
        {
            m_root.Gamestate.CurrentDifficulty = chapterDifficulty;

            if(!m_worldMapIsVisible)
            {
                m_stagesGenerator.ShowStageMarkerWithChapterId(m_stagesGenerator.ChapterID);
                m_stagesGenerator.UpdateDifficultyToggles();
            }
            else
            {
                m_difficultyToggles.RefreshToggles();
            }
        }

        if (m_worldMapIsVisible)
        {
            foreach (var marker in m_chapterMarker)
            {
                marker.UpdateChapterDifficultyIcon(chapterDifficulty);
            }
        }
        else if(m_stagesGenerator.StageMarkers != null)
        {
            foreach (var marker in m_stagesGenerator.StageMarkers)
            {
                marker.UpdateDifficultyIcon(chapterDifficulty);
            }
        }

        // Must come before UpdateFogOfWar, because it sets m_lastChapter, which decides how many
        // fog positions are added.
        RefreshChapterMarker();
        UpdateFogOfWar();

        if (m_worldMapIsVisible)
        {
            // The markers and path are rebuilt only once this object is active.
            m_root.WaitForGameObjectEnabled(gameObject, UpdateChapterMarkers);
        }
    }

    /// <summary>
    /// The result is the localized "txt_chapter" format filled with the roman-number text for the
    /// chapter id, then " - " and the chapter name. The name stays empty when no balancing data
    /// exists for the id.
    /// </summary>
    public void UpdateChapterHeaderText()
    {
        string chapterName = String.Empty;
        ChapterBalancingData balancingData;

        if (DIContainer.BalancingProvider.
            TryGetBalancingData(m_stagesGenerator.ChapterID.ToString(), out balancingData))
        {
            chapterName = DIContainer.LocaService.Tr(balancingData.LocaId);
        }

        m_stageHeaderText.text = String.Format(DIContainer.LocaService.Tr("txt_chapter"), 
            DIContainer.LocaService.Tr("generic_romannumber_" + m_stagesGenerator.ChapterID)) + " - " + chapterName;
    }

    /// <summary>
    /// The balancing data is read for Gamestate.CurrentStageId. If it has a StoryDialog, the dialog
    /// plays first and opens battle preparation from its callback. If no data is found, neither
    /// runs, but the world map is still marked hidden.
    /// </summary>
    public void LoadBattlePreparationUi(string stageId)
    {
        m_battlePreparationUiScene.SetStageId(ControllerContainer.StageData.GetFullStageId(stageId), true);
        var stageData = DIContainer.BalancingProvider.GetBalancingData<StageBalancingData>(m_root.Gamestate.CurrentStageId);

        if (stageData != null)
        {
            if (!string.IsNullOrEmpty(stageData.StoryDialog))
            {
                m_root.Registry.GetMonoBehaviour<StoryDialogPopupUIScene>()
                    .StartDialog(stageData.StoryDialog, StartBattlePreperationUi, false);
            }
            else
            {
                StartBattlePreperationUi();
            }
        }

        SetWorldMapVisible(false);
    }

    /// <summary>
    /// Switches the UI state and registers the preparation scene's GoBackToWorldMap as the handler
    /// for the new stack entry.
    /// </summary>
    private void StartBattlePreperationUi()
    {
        m_uiRoot.SwitchUiState("Menu_BattlePreparation");
        ControllerContainer.UiStack.AddUiStateToStack("Menu_BattlePreparation", m_battlePreparationUiScene.GoBackToWorldMap);
    }

    // =================================================
    // World map zoom effect methods
    // =================================================
    private void InitializeMapState()
    {
        if (m_worldMapIsVisible)
        {
            StartCoroutine(SetAnimatorActiveDelayed());
            StartCoroutine(UnloadStageMapDelayed(0));
            UpdateDifficultyUi(m_root.Gamestate.CurrentDifficulty);
        }
        else
        {
            Vector2 unNormalizedPivot = Vector2.zero;
            m_mapZoomObject.pivot = GetZoomPivot(ControllerContainer.StageData.GetMappointIdFromChapterId(m_root.Gamestate.CurrentChapterId), out unNormalizedPivot);
            m_rootRectTransform.anchoredPosition = GetMapMoveTargetByPivot(unNormalizedPivot);
        }
    }

    /// <summary>
    /// The SetActive trigger is delayed to the end of the frame.
    /// </summary>
    private IEnumerator SetAnimatorActiveDelayed()
    {
        yield return new WaitForEndOfFrame();
        m_mapAnimator.SetTrigger("SetActive");
    }

    /// <summary>
    /// Existing coroutines and marker effects are stopped first so an earlier pan or fade cannot
    /// fight this one.
    /// </summary>
    private void ZoomMap(int mapPointId)
    {
        StopAllCoroutines();
        StopAllMarkerEffects();
        SetWorldMapVisible(false);

        //Zoom
        Vector2 unNormalizedPivot = new Vector2();
        // The zoom pivot uses the boundary-clamped value, while the pan target uses the unclamped
        // one returned through the out parameter.
        m_mapZoomObject.pivot = GetZoomPivot(mapPointId, out unNormalizedPivot);
        Vector2 targetPos = GetMapMoveTargetByPivot(unNormalizedPivot);
        StartCoroutine(MoveMap(
            m_rootRectTransform.anchoredPosition,
            targetPos,
            m_mapMoveCurve,
            m_mapMoveDuration,
            m_rootRectTransform));

        m_root.WaitForGameObjectEnabled(m_worldMapClouds.gameObject, () => { StartCoroutine(m_worldMapClouds.Fade(false)); });
        m_root.WaitForGameObjectEnabled(m_chapterMapClouds.gameObject, () => { StartCoroutine(m_chapterMapClouds.Fade(true)); });

        // Sets the Hide trigger only when the animator's Hide parameter does not already read
        // true.
        if (!m_mapAnimator.GetBool("Hide"))
        {
            m_mapAnimator.SetTrigger("Hide");
        }
    }

    /// <summary>
    /// The map point gives row = floor(id/8) and col = id mod 8 - 1. For example, id 10 gives row 1
    /// and col 1, so the unnormalised pivot is (-292*2.5, 292*2) = (-730, 584). Normalised, that is
    /// 0.3125 on x and 1 - 584/1752 ≈ 0.667 on y. Columns at or below 0 or at or above 5, and rows
    /// at or below 0 or at or above 4, are replaced by boundary-offset values.
    /// </summary>
    private Vector2 GetZoomPivot(int mapPointId, out Vector2 unnormalizedPivot)
    {
        // Pixel Size of one map tile
        float tileSize = 292;
        // layout: 48 amount of tiles with approx 292x292 dims

        Vector2 targetPivot = Vector2.zero;

        int row = (int)Mathf.Floor(mapPointId / (float)m_tilesPerRow);
        int col = (int)((mapPointId / (float)m_tilesPerRow - row) * m_tilesPerRow - 1);


        // plus 1.5 for half of target tile plus one at the start
        targetPivot.x = -tileSize * (col + 1.5f);

        // plus 1 for row we are on and 1 for bottom
        targetPivot.y = tileSize * (row + 1);

        // Captured before the boundary replacement and normalisation.
        unnormalizedPivot = targetPivot;

        // catch if near boundaries
        // boundaryOffset
        // left and up
        targetPivot.x = col <= 0 ? m_boundaryOffset.x : col >= 5 ? m_mapSize.x - m_boundaryOffset.x : targetPivot.x;
        targetPivot.y = row <= 0 ? m_boundaryOffset.y : row >= 4 ? m_mapSize.y - m_boundaryOffset.y : targetPivot.y;
        // pivot need to be normalized by mapheight/width, and y-value is measured from the bottom and starting end map
        targetPivot.x /= m_mapSize.x;
        targetPivot.y /= m_mapSize.y;
        targetPivot.y = 1 - targetPivot.y;
        return targetPivot;
    }

    /// <summary>
    /// For example, pivot (-730, 584) on a 1280x720 view gives (-90, 224). That is clamped so the
    /// view stays on the map: x within [-1056, 0] and y within [0, 1032].
    /// </summary>
    private Vector2 GetMapMoveTargetByPivot(Vector2 pivot)
    {
        Vector2 endPos = pivot;
        endPos.x += m_currentWidth / 2;
        endPos.y -= m_currentHeight / 2;

        // smaller values move it to the left; x: 0 is left border, 1 right border
        endPos.x = Mathf.Clamp(endPos.x, m_mapSize.x + m_currentWidth, 0);


        // smaller values move it to the top; y: 0 is bottom border, 1 is top border
        endPos.y = Mathf.Clamp(endPos.y, 0, m_mapSize.y - m_currentHeight);

        return endPos;
    }

    /// <summary>
    /// The curve is sampled on normalised time. The loop stops once elapsed time reaches duration,
    /// and the final assignment lands exactly on end; a duration of 0 or less snaps there at once.
    /// </summary>
    private IEnumerator MoveMap(Vector2 start, Vector2 end, AnimationCurve animation, float duration, RectTransform transform)
    {
        float animationTime = 0;

        while (animationTime < duration)
        {
            transform.anchoredPosition = Vector2.Lerp(start, end, animation.Evaluate(animationTime / duration));

            animationTime += Time.deltaTime;
            yield return null;
        }

        transform.anchoredPosition = end;
    }

    // =================================================
    // Private map methods
    // =================================================
    private void StopAllMarkerEffects()
    {
        foreach (var marker in m_chapterMarker)
        {
            marker.DisableCurrentMarkerEffect();
        }
    }

    /// <summary>
    /// m_lastChapter is clamped to the marker count so m_chapterMarker[i - 1] stays in range. When
    /// it is 0, no fog positions are added.
    /// </summary>
    private void UpdateFogOfWar()
    {
        if (m_lastChapter > m_chapterMarker.Length)
        {
            m_lastChapter = m_chapterMarker.Length;
        }

        for (int i = 1; i <= m_lastChapter; i++)
        {
            m_fogOfWar.AddFogPosition(i, m_chapterMarker[i - 1].transform, false);
        }

        m_fogOfWar.SetCurrentStage(m_lastChapter);
    }

    /// <summary>
    /// Walks chapters in order. Every chapter up to and including the first unfinished one is
    /// recorded in m_lastChapter, and later markers are deactivated. For example, with 5 chapters
    /// where 1 and 2 are finished, m_lastChapter becomes 3 and markers 4 and 5 are hidden. A
    /// chapter missing from the list is logged and affects neither.
    /// </summary>
    private void RefreshChapterMarker()
    {
        bool hideAll = true;
        List<Chapter> currentChapters = m_stagesGenerator.GetCurrentActiveTypebasedList();

        for (int i = 1; i < m_chapterMarker.Length + 1; i++)
        {
            if (!currentChapters.Exists(chapter => chapter.ChapterID == i))
            {
                DebugLog.Error("There is not chapter saved with the chapterId: " + i);
                continue;
            }

            if(!hideAll)
            {
                m_chapterMarker[i - 1].gameObject.SetActive(false);
                continue;
            }

            m_lastChapter = i;

            hideAll = IsChapterFinished(currentChapters
            .Find(chapter => chapter.ChapterID == i));

            // From chapter 2 on, each reached chapter's shown flag for the current difficulty is
            // set to 1.
            if(i > 1)
            {
                string chapterString = BuildChapterShownString(i);
                bool previousChapterIsCompleted = DIContainer.StorageService.GetInt(chapterString, 0) == 1;

                if (!previousChapterIsCompleted)
                {
                    DIContainer.StorageService.SetInt(chapterString, 1);
                }
            }
        }
    }

    /// <summary>
    /// Waits until the spline has points, because DrawStringOfPearls reads distances from them.
    /// </summary>
    private void UpdateChapterMarkers()
    {
        m_root.CallDelayedCustom(new WaitWhile(() => m_stringOfPearls.Spline.Count == 0), InitializeChapterMarkers);
    }

    /// <summary>
    /// Finished chapters are marked Completed. The first unfinished one is marked NotCompleted and
    /// the path is drawn up to it, after which the loop stops. If none is unfinished, the path is
    /// drawn to the last chapter.
    /// </summary>
    private void InitializeChapterMarkers()
    {
        bool allCompleted = true;

        m_stringOfPearls.Clear();

        List<Chapter> currentChapters = m_stagesGenerator.GetCurrentActiveTypebasedList();

        for (int chapterId = 1; chapterId <= m_chapterMarker.Length; chapterId++)
        {
            ChapterDifficultyIcon marker = m_chapterMarker[chapterId - 1];

            Chapter currentChapter = currentChapters.Find(chapter => chapter.ChapterID == chapterId);

            if (currentChapter == null)
            {
                DebugLog.Error("There is not chapter saved with the chapterId: " + chapterId);
                continue;
            }

            allCompleted = IsChapterFinished(currentChapter);

            marker.gameObject.SetActive(true);

            if (!allCompleted)
            {
                marker.SetCompletionStatus(ChapterDifficultyIcon.CompletionStatus.NotCompleted);
                DrawStringOfPearls(chapterId);
                break;
            }

            marker.SetCompletionStatus(ChapterDifficultyIcon.CompletionStatus.Completed);
            marker.DisableCurrentMarkerEffect();
        }

        if (allCompleted)
        {
            DrawStringOfPearls(m_chapterMarker.Length);
        }

        foreach (var marker in m_chapterMarker)
        {
            marker.UpdateCompletionAnimation();
        }
    }

    /// <summary>
    /// The path end for a chapter is the Distance plus Length of its spline point, or 0 for chapter
    /// 1. If the chapter's shown flag is unset, the path is filled to the previous chapter's end
    /// and the rest is animated after 2 seconds; for example, previous end 300 and own end 500
    /// animate 200. Otherwise the marker is shown and the path filled at once.
    /// </summary>
    private void DrawStringOfPearls(int chapterId)
    {
        if (m_chapterSplinePoints == null || m_stringOfPearls.Spline == null)
        {
            DebugLog.Error(GetType(), "chapterSplinePoints or stringOfPearls Spline null");
            return;
        }

        int chapterIndex = chapterId - 1;

        // Rejects chapter indices outside the spline-point list and spline points outside the
        // spline.
        if (chapterIndex >= m_chapterSplinePoints.Count
            || chapterIndex < 0
            || m_chapterSplinePoints[chapterIndex] >= m_stringOfPearls.Spline.Count
            || m_chapterSplinePoints[chapterIndex] < 0)
        {
            int splinePointIndex = chapterIndex >= 0 && chapterIndex < m_chapterSplinePoints.Count
                ? m_chapterSplinePoints[chapterIndex]
                : -1;
            DebugLog.Error(GetType(), string.Format("Index out of Range: chapter Index: {0}; Spline point Index: {1}", chapterIndex, splinePointIndex));
            return;
        }

        string chapterString = BuildChapterShownString(chapterId);
        bool chapterShownState = DIContainer.StorageService.GetInt(chapterString, 0) == 1;
        bool markerShouldBeDrawn = !chapterShownState;

        float endDistance = m_stringOfPearls.Spline[m_chapterSplinePoints[chapterIndex]].Distance
            + m_stringOfPearls.Spline[m_chapterSplinePoints[chapterIndex]].Length;

        if (chapterId == 1)
        {
            endDistance = 0;
        }

        if (markerShouldBeDrawn)
        {
            float filledDistance = 0;

            if (chapterId > 1)
            {
                filledDistance = m_stringOfPearls.Spline[m_chapterSplinePoints[chapterIndex - 1]].Distance
                    + m_stringOfPearls.Spline[m_chapterSplinePoints[chapterIndex - 1]].Length;

                m_stringOfPearls.FillDistance(filledDistance);
            }

            // The marker stays hidden until the animation callback spawns it through
            // DisplayNewChapterMarker.
            m_chapterMarker[chapterIndex].gameObject.SetActive(false);

            if (chapterIndex > 0)
            {
                m_chapterMarker[chapterIndex - 1].SetCompletionStatus(ChapterDifficultyIcon.CompletionStatus.NewCompleted);
            }

            m_root.CallDelayed(2f, () => {
                if(m_stringOfPearls != null)
                {
                    m_stringOfPearls.AnimateDistance(endDistance - filledDistance, () =>
                    {
                        if (m_chapterMarker != null && chapterIndex < m_chapterMarker.Length)
                        {
                            m_chapterMarker[chapterIndex].EnableCurrentMarkerEffect();
                            StartCoroutine(DisplayNewChapterMarker(m_chapterMarker[chapterIndex]));
                        }
                    });
                }
            });

            m_fogOfWar.AddFogPosition(chapterId, m_chapterMarker[chapterIndex].transform, true);
            // The flag is saved right away, so if the screen is left before the animation ends,
            // the chapter is drawn statically the next time.
            DIContainer.StorageService.SetInt(chapterString, 1);
        }
        else
        {
            m_chapterMarker[chapterIndex].gameObject.SetActive(true);
            m_chapterMarker[chapterIndex].EnableCurrentMarkerEffect();
            m_stringOfPearls.FillDistance(endDistance);
        }
    }

    /// <summary>
    /// The marker is activated at the end of the frame, and PlaySpawn runs one frame later.
    /// </summary>
    private IEnumerator DisplayNewChapterMarker(ChapterDifficultyIcon chapterMarker)
    {
        yield return new WaitForEndOfFrame();

        chapterMarker.gameObject.SetActive(true);

        yield return null;

        chapterMarker.PlaySpawn();
    }

    /// <summary>
    /// Tile textures are released before the camp loads.
    /// </summary>
    private void GoToCamp()
    {
        UnloadMapTileTextures();
        m_root.SACUiLoader.LoadCamp(null, null, true);
    }

    /// <summary>
    /// Chapter clouds fade out and world clouds fade in. The detail tiles are unloaded only after
    /// the chapter clouds' fade-out duration has passed.
    /// </summary>
    private void GoToWorldMap()
    {
        m_stagesGenerator.ClearMarkerEffect();
        // World Map releated actions

        m_root.WaitForGameObjectEnabled(m_chapterMapClouds.gameObject, () => { StartCoroutine(m_chapterMapClouds.Fade(false)); });

        UpdateFogOfWar();

        m_root.WaitForGameObjectEnabled(m_worldMapClouds.gameObject, () => { StartCoroutine(m_worldMapClouds.Fade(true)); });

        m_mapAnimator.SetTrigger("Show");
        SetWorldMapVisible(true);

        StartCoroutine(UnloadStageMapDelayed(m_chapterMapClouds.GetFadeOutDuration()));

        UpdateChapterMarkers();

        DifficultyToggles.RefreshToggles();


        if(m_shortcutsUIElement != null)
        {
            m_shortcutsUIElement.CloseShortcutMenu();
        }
    }
    // =================================================
    // Private tile/image methods
    // =================================================

    //------- Image textures --------
    private void LoadMapTileTextures(int mapPointId)
    {
        m_detailMapParent.SetActive(true);

        if (mapPointId < 1)
        {
            DebugLog.Error(this.name + " Tile ID should NOT be lower than 1!");
            mapPointId = 1;
        }
        else if (mapPointId > 48)
        {
            DebugLog.Error(this.name + " Tile ID should NOT be higher than the max count of all tiles!");
            mapPointId = 48;
        }

        if (mapPointId > 40) { mapPointId -= 8; }

        // Iterate through textures of tiles
        for (int i = 0; i < m_tilesPerDetail; i++)
        {
            int tile = mapPointId + i;
            if (i > 2) { tile += m_mapTileCountDiff; }

            // D2 pads to two digits, so tile 5 is named WorldMap_Tile_05.
            string tileName = "WorldMap_Tile_" + tile.ToString("D2");
            Texture texture;

            if (!m_assetProvider.TryGetWorldMapTile(tileName, out texture))
            {
                DebugLog.Error(GetType(), "Couldn't load map tile: " + tileName);
            }

            //Load Map Tile Textures
            if (m_mapTileImages != null && m_mapTileImages.Length > i)
            {
                m_mapTileImages[i].texture = texture;
                m_mapTileImages[i].enabled = false;
                m_mapTileImages[i].enabled = true;
            }
        }
    }

    /// <summary>
    /// Waiting 0 seconds still defers the unload by at least a frame.
    /// </summary>
    private IEnumerator UnloadStageMapDelayed(float timeDelay)
    {
        yield return new WaitForSeconds(timeDelay);

        UnloadMapTileTextures();
        m_detailMapParent.SetActive(false);
    }

    /// <summary>
    /// A chapter counts as finished when every counted stage has a non-zero score at the current
    /// difficulty. Side stages are skipped on Normal and Epic only, and an empty stage list counts
    /// as finished.
    /// </summary>
    private bool IsChapterFinished(Chapter chapter)
    {
        List<Stage> stages = chapter.StagesPerLevel;

        foreach (Stage stage in stages)
        {
            if ((m_root.Gamestate.CurrentDifficulty == ChapterDifficulty.Normal ||
                m_root.Gamestate.CurrentDifficulty == ChapterDifficulty.Epic) &&
                (stage.CurrentStageType == Stage.StageType.Side))
            {
                continue;
            }

            if (m_root.Character.GetStageScore(ControllerContainer.StageData.GetFullStageId(stage.StageID),
                m_root.Gamestate.CurrentDifficulty) == 0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The flag is also written to Gamestate, which the AddStarted listener reads. Turning off the
    /// scroll rect and raycast blocking stops input reaching the world map while the chapter map is
    /// shown.
    /// </summary>
    public void SetWorldMapVisible(bool value)
    {
        m_worldMapIsVisible = value;
        m_root.Gamestate.m_WorldChapterMapIsVisible = m_worldMapIsVisible;
        m_mainMapScrollRect.enabled = value;
        m_mainMapCanvasGroup.blocksRaycasts = value;
    }

    /// <summary>
    /// Groups every stage balancing entry under its Chapter value, creating a list the first time a
    /// chapter appears.
    /// </summary>
    private void InitializeStagePerChapterDictionary()
    {
        List<StageBalancingData> stageBalancingDatas =
            DIContainer.BalancingProvider.GetBalancingDataProvider<StageBalancingData>().GetBalancingDataList();

        foreach (StageBalancingData tmpStageBalancingData in stageBalancingDatas)
        {
            if (m_stageBalancingDatasPerChapter.ContainsKey(tmpStageBalancingData.Chapter))
            {
                m_stageBalancingDatasPerChapter[tmpStageBalancingData.Chapter].Add(tmpStageBalancingData);
                continue;
            }

            m_stageBalancingDatasPerChapter.Add(tmpStageBalancingData.Chapter,
                new List<StageBalancingData> { tmpStageBalancingData });
        }
    }

    /// <summary>
    /// For an unknown chapter this returns null, because TryGetValue sets the out variable to its
    /// default on a miss, replacing the new list.
    /// </summary>
    public List<StageBalancingData> GetStageBalancingDatasFromChapter(int chapterId)
    {
        List<StageBalancingData> stageBalancingDatas = new List<StageBalancingData>();
        m_stageBalancingDatasPerChapter.TryGetValue(chapterId, out stageBalancingDatas);

        return stageBalancingDatas;
    }

    /// <summary>
    /// The key uses the zero-based chapter index and the difficulty, so each difficulty keeps its
    /// own flags; chapter 3 on Normal gives "MapChapterShown_2_Normal".
    /// </summary>
    private string BuildChapterShownString(int chapterId)
    {
        string chapterString = "MapChapterShown_"
            + (chapterId - 1) + "_"
            + m_root.Gamestate.CurrentDifficulty;

        return chapterString;
    }
}
