/*
 * Drives one chapter icon on the world map. Initialize resolves scene components through the
 * registry, fills the chapter number and name texts, and counts solved stages for the current
 * difficulty. UpdateChapterDifficultyIcon swaps the sprite for a difficulty and recounts.
 * SetCompletionStatus stores a status; once the object is enabled, that status either sets the
 * animator's Completed bool or, for a new completion, plays the Complete trigger and then falls
 * back to the Completed state. The current-marker particle effect is started and stopped
 * separately.
 */
using SAC.Shared;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChapterDifficultyIcon : MonoBehaviour
{
    [SerializeField]
    private Image m_difficultyIcon;
    [SerializeField]
    private TextMeshProUGUI m_chapterNumberText;
    [SerializeField]
    private TextMeshProUGUI m_chapterNameText;
    [SerializeField]
    private TextMeshProUGUI m_stagesInChapterSolvedText;
    [SerializeField]
    private int m_chapterId;
    [SerializeField]
    private Animator m_iconAnimator;
    [SerializeField]
    private ParticleSystem m_currentMarkerParticle;

    private SACAssetProvider m_assetProvider;
    private WorldMapUIScene m_worldMapUIScene;
    /// <summary>
    /// Elite tints the icon white, and the other difficulties restore this captured color.
    /// </summary>
    private Color m_normalAndVeteranIconColor;
    private ChapterBalancingData m_chapterBalancing;
    private List<StageBalancingData> m_stagesFromThisChapter;
    /// <summary>
    /// Read inside the deferred callback of UpdateCompletionAnimation; TriggerAnimatorComplete
    /// turns NewCompleted into Completed.
    /// </summary>
    private CompletionStatus m_completionStatus;

    private Root m_root
    {
        get { return Root.Instance; }
    }

    public enum CompletionStatus
    {
        NotCompleted,
        Completed,
        NewCompleted
    }

    public void Initialize()
    {
        // Lookups are cached, so repeated Initialize calls query the registry only until a
        // component is found.
        if (m_assetProvider == null)
            m_assetProvider = m_root.Registry.GetMonoBehaviour<SACAssetProvider>();

        if (m_worldMapUIScene == null)
            m_worldMapUIScene = m_root.Registry.GetMonoBehaviour<WorldMapUIScene>();

        // The stage list is fetched once, and only when the scene is registered; without it the
        // solved count is skipped.
        if (m_worldMapUIScene != null && m_stagesFromThisChapter == null)
            m_stagesFromThisChapter = m_worldMapUIScene.GetStageBalancingDatasFromChapter(m_chapterId);

        m_normalAndVeteranIconColor = m_difficultyIcon.color;

        // The chapter ID picks a localized numeral: ID 3 reads generic_romannumber_3, which is
        // formatted into the txt_chapter pattern.
        m_chapterNumberText.text = string.Format(DIContainer.LocaService.Tr("txt_chapter"), DIContainer.LocaService.Tr("generic_romannumber_" + m_chapterId));

        if (m_chapterBalancing == null)
            m_chapterBalancing = DIContainer.BalancingProvider.GetBalancingData<ChapterBalancingData>(m_chapterId.ToString());

        if(m_chapterBalancing != null)
            m_chapterNameText.text = DIContainer.LocaService.Tr(m_chapterBalancing.LocaId);

        UpdateSolvedStageCount(m_root.Gamestate.CurrentDifficulty);
    }

    public void UpdateChapterDifficultyIcon(ChapterDifficulty difficulty)
    {
        Sprite icon = null;

        // The sprite key uses the difficulty name, for example Stage_Elite. If no sprite is found,
        // the image and color stay unchanged, but the count still updates.
        if (m_assetProvider != null)
            m_root.SpriteAssignment.TryGetSprite("Stage_" + difficulty.ToString(), out icon);

        if (icon != null)
        {
            m_difficultyIcon.sprite = icon;
            m_difficultyIcon.color = difficulty == ChapterDifficulty.Elite ? Color.white : m_normalAndVeteranIconColor;
        }

        UpdateSolvedStageCount(difficulty);
    }

    public void SetCompletionStatus(CompletionStatus newStatus)
    {
        m_completionStatus = newStatus;
        UpdateCompletionAnimation();
    }

    public void UpdateCompletionAnimation()
    {
        // The switch runs in a callback tied to this GameObject being enabled, so it reads
        // m_completionStatus as it is when the callback fires.
        m_root.WaitForGameObjectEnabled(gameObject, () =>
        {
            switch (m_completionStatus)
            {
                case CompletionStatus.Completed:
                    SetCompleted(true);

                    break;
                case CompletionStatus.NotCompleted:
                    SetCompleted(false);

                    break;
                case CompletionStatus.NewCompleted:
                    PlayComplete();

                    break;
            }
        });
    }

    public void PlaySpawn()
    {
        if (m_iconAnimator)
        {
            m_iconAnimator.SetTrigger("Spawn");
        }
        else
        {
            DebugLog.Error(GetType(), $"No Animator assigned to {m_chapterNumberText.text} Icon");
        }
    }

    /// <summary>
    /// Updates the number of solved stages in an chapter.
    /// </summary>
    /// <param name="difficulty">Chapter difficulty.</param>
    private void UpdateSolvedStageCount(ChapterDifficulty difficulty)
    {
        // A null or empty stage list leaves the solved text unchanged.
        if (m_stagesFromThisChapter == null || m_stagesFromThisChapter.Count < 1)
            return;

        int overallStageCount = 0;
        int solvedStageCount = 0;

        Dictionary<string, StageStatsData> allProgressData = m_root.Character.GetFullCharacterData().CharacterStatsData.MapProgress;

        // Only stages of the given difficulty count, and a stage is solved when its progress entry
        // has more than zero stars for that difficulty. For example, three Veteran stages with 2
        // stars, 0 stars and no entry give 1/3.
        foreach (StageBalancingData stage in m_stagesFromThisChapter)
        {
            if (stage.Difficulty != difficulty)
                continue;

            overallStageCount++;
            StageStatsData stageProgressData;

            if (allProgressData != null && allProgressData.Count > 0)
                if (allProgressData.TryGetValue(stage.NameId, out stageProgressData))
                    if (stageProgressData.StarsByChapterDifficulty != null)
                        if (stageProgressData.StarsByChapterDifficulty.ContainsKey(difficulty))
                            if (stageProgressData.StarsByChapterDifficulty[difficulty] > 0)
                                solvedStageCount++;
        }

        m_stagesInChapterSolvedText.text = solvedStageCount + "/" + overallStageCount;
    }

    private void PlayComplete()
    {
        if (m_iconAnimator)
        {
            // Stops every coroutine on this component, so an earlier completion sequence cannot
            // keep running alongside the new one.
            StopAllCoroutines();
            StartCoroutine(TriggerAnimatorComplete());
        }
        else
        {
            DebugLog.Error(GetType(), $"No Animator assigned to {m_chapterNumberText.text} Icon");
        }

    }

    private IEnumerator TriggerAnimatorComplete()
    {
        // Waits a single frame when the animator is not initialized; it does not loop until it is.
        if (!m_iconAnimator.isInitialized)
            yield return null;

        //idle until circle cycle ends
        yield return new WaitForSeconds(0.5f);

        //reset all bool params just in case
        foreach (AnimatorControllerParameter parameter in m_iconAnimator.parameters)
        {
            if (parameter.type == AnimatorControllerParameterType.Bool)
            {
                m_iconAnimator.SetBool(parameter.name, false);
            }
        }

        m_iconAnimator.SetTrigger("Complete");

        //wait one frame for the transition to go into effect
        yield return null;

        // After the Completion layer leaves its transition, the status becomes Completed and the
        // rerun sets the Completed bool to hold the end state.
        while (m_iconAnimator.IsInTransition(m_iconAnimator.GetLayerIndex("Completion")))
        {
            yield return null;
        }

        m_completionStatus = CompletionStatus.Completed;

        UpdateCompletionAnimation();
    }

    private void SetCompleted(bool value)
    {
        if (m_iconAnimator)
        {
            StartCoroutine(SetAnimatorCompleted(value));
        }
        else
        {
            DebugLog.Error(GetType(), $"No Animator assigned to {m_chapterNumberText.text} Icon");
        }

    }

    private IEnumerator SetAnimatorCompleted(bool value)
    {
        if (!m_iconAnimator.isInitialized)
            yield return null;

        // Waits out a running Completion-layer transition before changing the bool.
        while (m_iconAnimator.IsInTransition(m_iconAnimator.GetLayerIndex("Completion")))
        {
            yield return null;
        }

        m_iconAnimator.SetBool("Completed", value);
    }

    /// <summary>
    /// Enables the particle effect for the current map marker.
    /// </summary>
    public void EnableCurrentMarkerEffect()
    {
        // Play is deferred until the GameObject is enabled, using the same Root helper as the
        // completion switch.
        if(m_currentMarkerParticle != null)
            m_root.WaitForGameObjectEnabled(gameObject, m_currentMarkerParticle.Play);
    }
    /// <summary>
    /// Disables the particle effect for the current map marker.
    /// </summary>
    public void DisableCurrentMarkerEffect()
    {
        // Only a playing effect is stopped; Clear(true) also removes live particles of child
        // systems.
        if (m_currentMarkerParticle != null && m_currentMarkerParticle.isPlaying) {
            m_currentMarkerParticle.Stop();
            m_currentMarkerParticle.Clear(true);
        }
    }
}
