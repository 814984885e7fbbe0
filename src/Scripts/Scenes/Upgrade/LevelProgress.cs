/*
 * Shows a character's level and experience bar, for either regular or champion levels, and
 * animates experience gained, for example on a battle result screen. SaveCurrentExperience takes a
 * snapshot of the level, XP and max-level state before rewards are applied. Initialize then works
 * out the gained XP as the difference between that snapshot and the current inventory, and sets up
 * the bars, labels and champion badges. The AnimateGainedExperience coroutine fills the bar frame
 * by frame, handles each level-up and then invokes the finished callback. HadPlayerLevelUp
 * compares current values with the same snapshot, so calling SaveCurrentExperience first is what
 * gives every later step its meaning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelProgress : MonoBehaviour
{
    /// <summary>
    /// Index 0 receives the current level and index 1 the next level; further entries are ignored.
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI[] m_txtLevel;

    /// <summary>
    /// Same two-slot layout as m_txtLevel, filled with the reached level each time the animation
    /// crosses a level-up.
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI[] m_txtLevelUp;

    /// <summary>
    /// Every entry receives the same "xp / needed" text.
    /// </summary>
    [SerializeField]
    private List<TextMeshProUGUI> m_txtXP;

    [SerializeField]
    private Image m_progressXP;

    /// <summary>
    /// Overlay bar previewing where the XP bar will end once the gained XP is added.
    /// </summary>
    [SerializeField]
    private Image m_progressXPGained;

    /// <summary>
    /// Mirrors m_progressXP's fill every animation frame.
    /// </summary>
    [SerializeField]
    private Slider m_pfxSlider;

    [SerializeField]
    private ParticleSystem m_pfxProgressBar;

    [SerializeField]
    private Animator m_levelProgressAnimator;

    /// <summary>
    /// Seconds needed to fill one whole bar; the per-frame step is divided by it, so it must be
    /// positive.
    /// </summary>
    [SerializeField]
    private float m_fullBarTimeInSec;

    [Header("Champion Level")]
    [SerializeField]
    private Image m_currentLevelChampionImage;

    /// <summary>
    /// Shifted to x = 12 while the champion badge is visible, and to 0 otherwise.
    /// </summary>
    [SerializeField]
    private RectTransform m_currentLevelMask;

    [SerializeField]
    private Image m_nextLevelChampionImage;

    [SerializeField]
    private RectTransform m_nextLevelMask;

    [Header("Sound")]
    [SerializeField]
    private float m_progressSoundInterval;

    /// <summary>
    /// Only its name is used, as the asset key for the audio manager.
    /// </summary>
    [SerializeField]
    private GameObject m_progressSound;

    private UIRoot m_uiRoot;
    private bool m_isChampionLevel;
    private BattleResultUIScene m_battleResultUIScene;

    /// <summary>
    /// Snapshot from SaveCurrentExperience: the champion level if the character was at max level
    /// then, otherwise the character level.
    /// </summary>
    private int m_previousLevel;
    private bool m_previousWasMaxLevel;
    /// <summary>
    /// Inventory XP value at the snapshot; it keeps its earlier value, 0 at first, if the inventory
    /// entry is missing.
    /// </summary>
    private int m_previousXP;
    /// <summary>
    /// Total XP to animate; AnimateGainedExperience consumes it until it reaches zero or below.
    /// </summary>
    private float m_gainedXP;
    /// <summary>
    /// Requirement of the level after m_previousLevel, taken from balancing data and replaced after
    /// each animated level-up.
    /// </summary>
    private float m_xpNeededForNextLevel;
    /// <summary>
    /// Number of level-ups crossed so far in the current animation.
    /// </summary>
    private int m_gainedLevelCounter;
    private Action m_xpBarDisplayFinishedCallback;

    private Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }

    /// <summary>
    /// Needs SaveCurrentExperience to have run first, because both the gained XP and the balancing
    /// key come from the snapshot. isInBattleResult shows the snapshot with a gained-XP overlay;
    /// otherwise the live values are shown.
    /// </summary>
    public void Initialize(bool isChampionLevel, bool isInBattleResult, Action xpBarDisplayFinishedCallback = null)
    {
        m_isChampionLevel = isChampionLevel;
        m_xpBarDisplayFinishedCallback = xpBarDisplayFinishedCallback;
        if (m_uiRoot == null)
        {
            // Looked up once and reused on later calls.
            m_uiRoot = m_root.Registry.GetMonoBehaviour<UIRoot>();
        }

         CharacterController character = m_root.Character;

        if (m_currentLevelChampionImage != null)
        {
            m_currentLevelChampionImage.gameObject.SetActive(isChampionLevel && character.GetCurrentChampionLevel() > 0);
        }
        if (m_currentLevelMask != null)
        {
            m_currentLevelMask.anchoredPosition = new Vector2(isChampionLevel && character.GetCurrentChampionLevel() > 0 ? 12 : 0,
                                                              m_currentLevelMask.anchoredPosition.y);
        }

        // Computed once here and consumed by AnimateGainedExperience.
        m_gainedXP = CalculateGainedExperience(isChampionLevel);
        // Balancing rows are keyed by level number as a string, e.g. a previous level of 7 reads
        // row "8".
        UserProgressBalancingData progressData = DIContainer.BalancingProvider.GetBalancingData<UserProgressBalancingData>((m_previousLevel + 1).ToString());

        // At max character level with no champion level yet, the bar tracks champion experience.
        if (character.IsMaxLevel() && character.GetCurrentChampionLevel() == 0)
        {
            // If the row is missing, m_xpNeededForNextLevel keeps its previous value, which is 0
            // on the first call.
            if (progressData != null)
            {
                if (m_isChampionLevel)
                {
                    m_xpNeededForNextLevel = progressData.ChampionXP;
                }
                else
                {
                    m_xpNeededForNextLevel = progressData.CharacterXP;
                }
            }
            // Subtracting the gained XP restores the amount held before the battle.
            float currentXp = isInBattleResult ? character.GetChampionExperience() - m_gainedXP : character.GetChampionExperience();
            UpdateExperienceAndLevelText(m_txtLevel, character.GetCurrentLevel(), Mathf.RoundToInt(currentXp), (int)m_xpNeededForNextLevel);
            m_progressXP.fillAmount = currentXp / character.GetExperienceToNextLevel();
            if (isInBattleResult)
            {
                m_progressXPGained.gameObject.SetActive(true);
                ToogleParticleFX(false);
                // Shows the total after the reward; e.g. previous 40, gained 30, needed 100 gives
                // 0.4 for the base bar and 0.7 here.
                m_progressXPGained.fillAmount = (m_previousXP + m_gainedXP) / m_xpNeededForNextLevel;
            }

            if (m_nextLevelChampionImage != null)
            {
                m_nextLevelChampionImage.gameObject.SetActive(isChampionLevel);
            }
            if (m_nextLevelMask != null)
            {
                m_nextLevelMask.anchoredPosition = new Vector2(
                isChampionLevel ? 12 : 0,
                m_nextLevelMask.anchoredPosition.y
            );
            }
        }
        else
        {

            if (isInBattleResult)
            {
                m_progressXPGained.gameObject.SetActive(true);
                ToogleParticleFX(false);

                if (progressData != null)
                {
                    if (m_isChampionLevel)
                    {
                        m_xpNeededForNextLevel = progressData.ChampionXP;
                    }
                    else
                    {
                        m_xpNeededForNextLevel = progressData.CharacterXP;
                    }
                }
                // Float division, because m_xpNeededForNextLevel is a float.
                m_progressXP.fillAmount = m_previousXP / m_xpNeededForNextLevel;
                m_progressXPGained.fillAmount = (m_previousXP + m_gainedXP) / m_xpNeededForNextLevel;
                UpdateExperienceAndLevelText(m_txtLevel, m_previousLevel, m_previousXP, (int)m_xpNeededForNextLevel);

            }
            else
            {
                // Outside a battle result the live level and XP are shown, with nothing to
                // animate.
                if (isChampionLevel)
                {
                    UpdateExperienceAndLevelText(m_txtLevel, character.GetCurrentChampionLevel(), (int)character.GetChampionExperience(), character.GetExperienceToNextLevel());
                    m_progressXP.fillAmount = character.GetChampionExperience() / character.GetExperienceToNextLevel();
                }
                else
                {
                    UpdateExperienceAndLevelText(m_txtLevel, character.GetCurrentLevel(), (int)character.GetExperience(), character.GetExperienceToNextLevel());
                    m_progressXP.fillAmount = character.GetExperience() / character.GetExperienceToNextLevel();
                }
            }

            if (m_nextLevelChampionImage != null)
            {
                m_nextLevelChampionImage.gameObject.SetActive(isChampionLevel);
            }
            if (m_nextLevelMask != null)
            {
                m_nextLevelMask.anchoredPosition = new Vector2(
                isChampionLevel ? 12 : 0,
                m_nextLevelMask.anchoredPosition.y
            );
            }

        }
    }

    /// <summary>
    /// Call before rewards are applied. At max level the champion token count is stored as the XP;
    /// otherwise the character XP count is stored.
    /// </summary>
    public void SaveCurrentExperience()
    {
        bool isMaxLevel = m_root.Character.IsMaxLevel();
        m_previousWasMaxLevel = isMaxLevel;
        if (isMaxLevel)
        {
            m_previousLevel = m_root.Character.GetCurrentChampionLevel();
        }
        else
        {
            m_previousLevel = m_root.Character.GetCurrentLevel();
        }

        InventoryData experienceData = null;
        if (isMaxLevel)
        {
            experienceData = m_root.Inventory.GetInventoryByType(InventoryType.Generic).Find(invData => invData.Subtype == (int)GenericInventoryType.ChampionToken);
        }
        else
        {
            experienceData = m_root.Inventory.GetInventoryByType(InventoryType.Generic).Find(invData => invData.Subtype == (int)GenericInventoryType.CharacterXp);
        }
        if (experienceData != null)
        {
            m_previousXP = experienceData.Value;
        }
        else
        {
            // m_previousXP keeps its earlier value in this case.
            DebugLog.Log(GetType(), "Couldn't find experience in character's inventory!", gameObject);
        }
    }

    /// <summary>
    /// With no level change the result is the inventory difference. Otherwise it adds the rest of
    /// the starting level, the full requirement of each skipped level and the current inventory
    /// value. E.g. previous level 3 with 40 XP, level 4 needs 100, now level 5 with 30 XP and level
    /// 5 needs 150: (100-40)+150+30 = 240. It returns 0 if the inventory entry or the balancing row
    /// is missing.
    /// </summary>
    private int CalculateGainedExperience(bool isChampionLevel)
    {
        int gainedXp = 0;
        InventoryData experienceInv = null;
        if (!isChampionLevel)
        {
            experienceInv = m_root.Inventory.GetInventoryByType(InventoryType.Generic).Find(
                invData => invData.Subtype == (int)GenericInventoryType.CharacterXp);
        }
        else
        {
            experienceInv = m_root.Inventory.GetInventoryByType(InventoryType.Generic).Find(
                invData => invData.Subtype == (int)GenericInventoryType.ChampionToken);
        }
        if (experienceInv == null)
        {
            DebugLog.Error(GetType(), "Couldn't find experience in the Inventory!", gameObject);
            return gainedXp;
        }

        UserProgressBalancingData progressData = DIContainer.BalancingProvider.GetBalancingData<UserProgressBalancingData>((m_previousLevel + 1).ToString());
        if (progressData == null)
        {
            DebugLog.Error(GetType(), "Couldn't find user progress data for NameId: " + m_previousLevel, gameObject);
            return gainedXp;
        }

        int currentLevel = 0;
        if (isChampionLevel)
        {
            currentLevel = m_root.Character.GetCurrentChampionLevel();
        }
        else
        {
            currentLevel = m_root.Character.GetCurrentLevel();
        }

        if (m_previousLevel == currentLevel)
        {
            gainedXp = experienceInv.Value - m_previousXP;
        }
        else
        {
            gainedXp += (isChampionLevel ? progressData.ChampionXP : progressData.CharacterXP) - m_previousXP;
            // Starts at previous + 2 because the row for previous + 1 was already counted as the
            // remainder above.
            for (int i = m_previousLevel + 2; i <= currentLevel; i++)
            {
                UserProgressBalancingData progress;
                if (DIContainer.BalancingProvider.TryGetBalancingData<UserProgressBalancingData>(i.ToString(), out progress))
                {
                    gainedXp += (isChampionLevel ? progress.ChampionXP : progress.CharacterXP);
                }
                else
                {
                    // Missing rows are skipped, so their XP is left out of the total.
                    DebugLog.Error("UserProgressBalancingData " + i + " is missing", null);
                }
            }
            gainedXp += experienceInv.Value;
        }

        return gainedXp;
    }

    /// <summary>
    /// Run after Initialize. Each frame it moves the displayed XP forward by a step until
    /// m_gainedXP is used up. Filling the bar triggers the level-up animation, loads the next
    /// requirement and empties the bar.
    /// </summary>
    public IEnumerator AnimateGainedExperience()
    {
        // Gained XP left after the first level-up, used for the overlay on later bars; e.g.
        // previous 40, gained 90, needed 100 leaves 30.
        float xPForGainedSlider = m_gainedXP;
        if (m_previousXP + m_gainedXP >= m_xpNeededForNextLevel)
        {
            xPForGainedSlider -= m_xpNeededForNextLevel - m_previousXP;
        }
        float currentDisplayedXP = m_previousXP;
        m_gainedLevelCounter = 0;
        // XP per frame, taken from this frame's deltaTime; e.g. needing 100 with a 2 s fill and
        // deltaTime 0.02 gives 2 XP per frame.
        float timeXPFactor = m_xpNeededForNextLevel * (1f / m_fullBarTimeInSec) * Time.deltaTime;
        ToogleParticleFX(true);
        float currentTime = 0;

        do
        {
            // Yields first, so the starting state is shown for one frame before it moves.
            yield return null;

            currentTime += Time.deltaTime;
            if (currentTime >= m_progressSoundInterval)
            {
                m_root.AudioManager.PlayFromAsset(m_progressSound.name);
                currentTime = 0;
            }

            if (m_gainedXP > 0)
            {
                float levelUpOverFlow = 0;
                // If this step would pass the requirement, only the amount left to fill the bar is
                // recorded.
                if (currentDisplayedXP + timeXPFactor > m_xpNeededForNextLevel)
                {
                    levelUpOverFlow = m_xpNeededForNextLevel - currentDisplayedXP;
                }
                if (m_gainedXP < timeXPFactor)
                {
                    currentDisplayedXP += m_gainedXP;
                }
                else
                {
                    currentDisplayedXP += timeXPFactor;
                }
                // When the bar is crossed, only the part that filled it is deducted, so the rest
                // carries over into the next level.
                if (levelUpOverFlow == 0)
                {
                    m_gainedXP -= timeXPFactor;
                }
                else
                {
                    m_gainedXP -= levelUpOverFlow;
                }

                m_progressXP.fillAmount = currentDisplayedXP / m_xpNeededForNextLevel;
            }

            if (currentDisplayedXP >= m_xpNeededForNextLevel)
            {
                m_gainedLevelCounter++;
                UpdateExperienceAndLevelText(m_txtLevelUp, m_previousLevel + m_gainedLevelCounter, (int)currentDisplayedXP, (int)m_xpNeededForNextLevel);
                ToogleParticleFX(false);
                m_levelProgressAnimator.SetTrigger("LevelUp");
                // Waits for the length of the animator's current state on layer 0 before going on.
                yield return new WaitForSeconds(m_levelProgressAnimator.GetCurrentAnimatorStateInfo(0).length);

                // Next requirement row, e.g. previous 7 after the first level-up reads row "9".
                UserProgressBalancingData progress = DIContainer.BalancingProvider.GetBalancingData<UserProgressBalancingData>((m_previousLevel + 1 + m_gainedLevelCounter).ToString());

                if (progress != null)
                {
                    // Picks champion or character XP from the live max-level state, not from
                    // m_isChampionLevel.
                    if (m_root.Character.IsMaxLevel())
                    {
                        m_xpNeededForNextLevel = progress.ChampionXP;
                    }
                    else
                    {
                        m_xpNeededForNextLevel = progress.CharacterXP;
                    }
                }
                else
                {
                    Debug.LogError("UserProgressBalancingData: " + (m_previousLevel + 1 + m_gainedLevelCounter).ToString()  + " missing");
                }

                // The step is recomputed because the new level's requirement can differ.
                timeXPFactor = m_xpNeededForNextLevel * (1f / m_fullBarTimeInSec) * Time.deltaTime;
                m_progressXPGained.fillAmount = xPForGainedSlider / m_xpNeededForNextLevel;

                // If more than a full bar of overlay XP remains, the next bar's share is carried
                // on.
                if (xPForGainedSlider >= m_xpNeededForNextLevel)
                {
                    xPForGainedSlider -= m_xpNeededForNextLevel;
                }

                m_progressXP.fillAmount = 0f;
                currentDisplayedXP = 0f;

                // Particles restart only while XP is left to animate.
                if (m_gainedXP > 0)
                {
                    ToogleParticleFX(true);
                }
            }

            m_pfxSlider.value = m_progressXP.fillAmount;
            UpdateExperienceAndLevelText(m_txtLevel, m_previousLevel + m_gainedLevelCounter, Mathf.RoundToInt(currentDisplayedXP), (int)m_xpNeededForNextLevel);

        } while (m_gainedXP > 0);

        ToogleParticleFX(false);

        // Short pause after the bar stops, before notifying the caller.
        yield return new WaitForSeconds(0.25f);
        if (m_xpBarDisplayFinishedCallback != null)
        {
            m_xpBarDisplayFinishedCallback();
        }
    }

    /// <summary>
    /// Levels above MaxLevel are shown minus MaxLevel, e.g. MaxLevel 30 and level 32 shows 2. The
    /// next-level label wraps the same way, so level 30 shows 1 as next. XP is clamped to [0,
    /// needed], e.g. 130 of 100 shows "100 / 100".
    /// </summary>
    private void UpdateExperienceAndLevelText(TextMeshProUGUI[] levelTexts,
                                              int currentLevel,
                                              int currentXP,
                                              int xpNeededForNextLevel)
    {
        if (currentLevel > m_root.Character.MaxLevel)
        {
            currentLevel = currentLevel - m_root.Character.MaxLevel;
        }

        int playerLevel = currentLevel;

        // The badge follows the character's live champion level, not the level passed in.
        bool isChampionLevel = m_isChampionLevel && m_root.Character.GetCurrentChampionLevel() > 0;
        if (m_currentLevelChampionImage != null)
        {
            m_currentLevelChampionImage.gameObject.SetActive(isChampionLevel);
        }
        if (m_currentLevelMask != null)
        {
            m_currentLevelMask.anchoredPosition = new Vector2(isChampionLevel ? 12 : 0,
                                                              m_currentLevelMask.anchoredPosition.y);
        }

        // A champion level of 0 falls back to the character level in the first label.
        if (m_isChampionLevel && currentLevel == 0)
        {
            playerLevel = m_root.Character.GetCurrentLevel();
            if (playerLevel > m_root.Character.MaxLevel)
            {
                playerLevel -= m_root.Character.MaxLevel;
            }
            if (levelTexts.Length > 0)
            {
                levelTexts[0].text = string.Format(DIContainer.LocaService.Tr("generic_txt_levelnumber"), playerLevel);
            }
        }
        else
        {
            if (levelTexts.Length > 0)
            {
                levelTexts[0].text = string.Format(DIContainer.LocaService.Tr("generic_txt_levelnumber"), currentLevel);
            }
        }

        playerLevel = currentLevel + 1;
        if (playerLevel > m_root.Character.MaxLevel)
        {
            playerLevel -= m_root.Character.MaxLevel;
        }
        if (levelTexts.Length > 1)
        {
            levelTexts[1].text = string.Format(DIContainer.LocaService.Tr("generic_txt_levelnumber"), playerLevel);
        }

        foreach (TextMeshProUGUI xpText in m_txtXP)
        {
            xpText.text = Mathf.Clamp(currentXP, 0, xpNeededForNextLevel) + " / " + xpNeededForNextLevel + " " + DIContainer.LocaService.Tr("txt_abbr_experience");
        }
    }

    /// <summary>
    /// Does nothing when no particle system is assigned.
    /// </summary>
    private void ToogleParticleFX(bool activate)
    {
        if (m_pfxProgressBar == null)
        {
            return;
        }

        if (activate)
        {
            m_pfxProgressBar.Play();
        }
        else
        {
            m_pfxProgressBar.Stop();
        }
    }

    /// <summary>
    /// Compares champion levels only when the character was at max level both at the snapshot and
    /// now; otherwise compares character levels against the snapshot.
    /// </summary>
    public bool HadPlayerLevelUp()
    {
        if (m_root.Character.IsMaxLevel() && m_previousWasMaxLevel)
        {
            return m_root.Character.GetCurrentChampionLevel() > m_previousLevel;
        }
        return m_root.Character.GetCurrentLevel() > m_previousLevel;
    }
}
