/*
 * Manages the difficulty toggles and their lock texts, indexed by ChapterDifficulty value.
 * Initialize reads the Veteran and Elite unlock levels once and runs RefreshToggles.
 * RefreshToggles gates toggles on character level, lowers the current difficulty to an unlocked
 * one and ticks the matching toggle. RefreshTogglesOnStageMap reuses the stored level and unlock
 * levels and also disables difficulties where a previous-chapter stage is unscored, so one of the
 * other two methods must run first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SAC.Shared.Enums;
using TMPro;

public class DifficultyToggles : MonoBehaviour
{
    [SerializeField]
    private Toggle[] m_difficultyToggles;

    [SerializeField]
    private TextMeshProUGUI[] m_lockedTexts;

    private Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }

    private int m_characterLevel;
    private int m_veteranUnlockLevel;
    private int m_eliteUnlockLevel;

    private bool m_isInitialized;
   
    public void Initialize()
    {
        if (m_isInitialized)
            return;

        m_veteranUnlockLevel = DIContainer.BalancingProvider.GetFeatureUnlockLevel(FeatureType.UnlockVeteranDifficulty);
        m_eliteUnlockLevel = DIContainer.BalancingProvider.GetFeatureUnlockLevel(FeatureType.UnlockEliteDifficulty);

        if(m_lockedTexts.Length > 0)
            m_lockedTexts[0].text = DIContainer.LocaService.Tr("txt_difficulty_normal");

        RefreshToggles();

        m_isInitialized = true;
    }

    public void RefreshToggles()
    {
        // Without a Root the level keeps its previous value, which is zero on first use.
        if (m_root != null)
        {
            m_characterLevel = m_root.Character.GetCurrentLevel();
        }

        bool veteranUnlockMet = m_characterLevel >= m_veteranUnlockLevel;
        bool eliteUnlockMet = m_characterLevel >= m_eliteUnlockLevel;

        m_difficultyToggles[0].interactable = true;

        m_difficultyToggles[1].interactable = veteranUnlockMet;
        // When the level suffices, the text shows the locked label; otherwise it shows the
        // required level, so an unlock level of 10 is formatted into generic_txt_levelnumber.
        m_lockedTexts[1].text = veteranUnlockMet ? DIContainer.LocaService.Tr("txt_locked") : string.Format(DIContainer.LocaService.Tr("generic_txt_levelnumber"), m_veteranUnlockLevel);

        m_difficultyToggles[2].interactable = eliteUnlockMet;
        m_lockedTexts[2].text = eliteUnlockMet ? DIContainer.LocaService.Tr("txt_locked") : string.Format(DIContainer.LocaService.Tr("generic_txt_levelnumber"), m_eliteUnlockLevel);

        // Elite without its level drops to Veteran if that is open, else to Normal; the Veteran
        // check below then catches Veteran without its level.
        if (!eliteUnlockMet && m_root.Gamestate.CurrentDifficulty == SAC.Shared.Enums.ChapterDifficulty.Elite)
        {
            if(veteranUnlockMet)
                m_root.Gamestate.CurrentDifficulty = SAC.Shared.Enums.ChapterDifficulty.Veteran;
            else
                m_root.Gamestate.CurrentDifficulty = SAC.Shared.Enums.ChapterDifficulty.Normal;
        }

        if (!veteranUnlockMet && m_root.Gamestate.CurrentDifficulty == SAC.Shared.Enums.ChapterDifficulty.Veteran)
        {
            m_root.Gamestate.CurrentDifficulty = SAC.Shared.Enums.ChapterDifficulty.Normal;
            
        }

        for (int i = 0; i < m_difficultyToggles.Length; i++)
        {
            // A null toggle ends the loop, so later toggles keep their previous isOn state.
            if (m_difficultyToggles[i] == null)
                return;

            m_difficultyToggles[i].isOn = i == (int)m_root.Gamestate.CurrentDifficulty;
        }
    }

    public void RefreshTogglesOnStageMap(List<Stage> previousChapterStages)
    {
        bool veteranUnlockMet = m_characterLevel >= m_veteranUnlockLevel;
        bool eliteUnlockMet = m_characterLevel >= m_eliteUnlockLevel;

        // Every stage counts for index 0, while Side stages are skipped for higher indices. The
        // first counted stage with score 0 disables that toggle, sets its text and ends the stage
        // loop. This method only disables toggles.
        for (int i = 0; i < m_difficultyToggles.Length; i++)
        {
            foreach (Stage prevStage in previousChapterStages)
            {
                //skip till first main stage in a chapter in order to unlock the veteran and elite difficulty
                if ((i > 0) && prevStage.CurrentStageType == Stage.StageType.Side)
                    continue;

                // The index is cast straight to ChapterDifficulty, so toggle order must match the
                // enum values.
                ChapterDifficulty difficulty = (ChapterDifficulty)i;
                string fullStageId = ControllerContainer.StageData.GetFullStageId(prevStage.StageID, difficulty);

                if (m_root.Character.GetStageScore(fullStageId, difficulty) == 0)
                {
                    m_difficultyToggles[i].interactable = false;

                    string lockedText = DIContainer.LocaService.Tr("txt_locked");

                    if (i == 1)
                        lockedText = veteranUnlockMet ? DIContainer.LocaService.Tr("txt_locked") : string.Format(DIContainer.LocaService.Tr("generic_txt_levelnumber"), m_veteranUnlockLevel);
                    else if (i == 2)
                        lockedText = eliteUnlockMet ? DIContainer.LocaService.Tr("txt_locked") : string.Format(DIContainer.LocaService.Tr("generic_txt_levelnumber"), m_eliteUnlockLevel);

                    m_lockedTexts[i].text = lockedText;
                    break;
                }
            }
        }
    }
}
