/*
 * Animates an item's enhancement bar from its current level and fusion XP toward a target level
 * and XP. Initialize loads the equipment balancing data, takes the rarity's max enhancable level
 * and draws the start state. UpdateDesiredValues sets the target and, once the GameObject is
 * enabled, starts a coroutine. The coroutine calls UpdateVisuals each frame, or after a delay on a
 * level-up, until level and XP both match the target. Each step moves the XP by m_animationSpeed
 * and rolls into the next or previous level, raising OnLevelUp on each gain and OnFinished at the
 * end. RefreshCurrentlyNeededXp sets the current level's XP cost and the step size derived from
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SAC.Shared.BalancingData;

using SAC.Shared.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeUILevelProgress : MonoBehaviour {

    #region Fields

    [SerializeField]
    private TextMeshProUGUI m_txtPrevLevel;

    [SerializeField]
    private TextMeshProUGUI m_txtNextLevel;

    [SerializeField]
    private List<TextMeshProUGUI> m_txtLevelProgress;

    [SerializeField]
    private Image m_imgLevelProgress;

    [SerializeField]
    private Color m_normalColor;

    [SerializeField]
    private Color m_maxLevelColor;

    /// <summary>
    /// Fraction of the level's XP cost moved per step while animating the target level. The other
    /// factor applies to other levels, so with the defaults the final level moves 10 times slower.
    /// </summary>
    [SerializeField]
    private float m_animationSpeedFactorTargetLevel = 0.025f;
    [SerializeField]
    private float m_animationSpeedFactor = 0.25f;

    #endregion
    
    /// <summary>
    /// Raised with the new level each time the animation crosses into a higher level.
    /// </summary>
    public Action<int> OnLevelUp;
    public Action OnFinished;

    /// <summary>
    /// The displayed level and XP, which walk toward the desired pair below.
    /// </summary>
    private int m_tempFusionXP;
    private int m_tempLevel;

    private int m_desiredFusionXP;
    private int m_desiredLevel;

    private InventoryData m_currentItemToUpgrade;
    private InventoryDataPackage m_itemPackage;
    private int m_currentMaxLevel;
    private int m_currentlyNeededFusionXp;
    /// <summary>
    /// XP moved per step. RefreshCurrentlyNeededXp recomputes it, so the initial 10 holds only
    /// until its first call.
    /// </summary>
    private int m_animationSpeed = 10;
    private EquipmentBalancingData m_currentEquipmentBalancingData;
    private bool m_isInitialUpdate = true;
    private bool m_delayOnLevelUp;
    private float m_delayTimeOnLevelUp;

    /// <summary>
    /// Non-null while the animation runs, so a second coroutine is not started.
    /// </summary>
    private Coroutine m_updateCoroutine;


    public void Initialize(InventoryData itemToUpgrade, bool resetLvl)
    {
        m_currentItemToUpgrade = itemToUpgrade;
        m_itemPackage = new InventoryDataPackage(m_currentItemToUpgrade);

        // Items that are not equipment stop here, before any max level or XP cost is read.
        m_currentEquipmentBalancingData = m_itemPackage.m_ItemBalancingData as EquipmentBalancingData;
        if(m_currentEquipmentBalancingData == null) {
            DebugLog.Error(this.GetType(), "Couldn't find equipment balancing data for item: " + m_itemPackage.m_InventoryName);
            return;
        }

        
        m_currentMaxLevel = DIContainer.InventoryHelper.GetMaxEnhancableLevel(m_itemPackage.m_ItemBalancingData.Rarity);
        // Without resetLvl, the animated level and XP keep their current values, so a new target
        // continues from where the bar stands.
        if (resetLvl)
        {
            m_tempLevel = m_currentItemToUpgrade.Value;
            m_tempFusionXP = m_currentItemToUpgrade.FusionXp + 1;
        }

        RefreshCurrentlyNeededXp(m_tempLevel);
        UpdateVisuals();
    }

    public void UpdateDesiredValues(int levelUps, int newFusionXp, bool delayOnLevelUp = false)
    {
        m_delayOnLevelUp = delayOnLevelUp;

        if (m_txtPrevLevel == null
            || m_txtNextLevel == null
            || m_txtLevelProgress == null
            || m_imgLevelProgress == null
            || m_currentItemToUpgrade == null)
        {
            return;
        }

        RefreshCurrentlyNeededXp(Mathf.Min(m_tempLevel, m_currentMaxLevel));

        // With no level-ups, a new XP that is not above the item's current XP is replaced by the
        // current XP. Example: current 40, new 30 and 0 level-ups give a target of 40.
        m_desiredFusionXP = levelUps == 0 && newFusionXp <= m_currentItemToUpgrade.FusionXp
            ? m_currentItemToUpgrade.FusionXp
            : newFusionXp;
        // Example: level 8, 5 level-ups and max 10 give a target level of 10.
        m_desiredLevel = Mathf.Min(m_currentItemToUpgrade.Value + levelUps, m_currentMaxLevel);

        // Starting a coroutine needs an active GameObject, so the start waits for it to be
        // enabled. A coroutine that is already running picks up the new targets on its next step.
        Root.Instance.WaitForGameObjectEnabled(gameObject, () =>
        {
            if (m_updateCoroutine == null)
            {
                m_updateCoroutine = StartCoroutine(UpdateProgressBarCoroutine());
            }
        });
    }

    public void Clear() {
        // Drops the coroutine handle and the item references. UpdateDesiredValues returns early
        // until Initialize sets an item again.
        m_updateCoroutine = null;
        m_currentItemToUpgrade = null;
        m_itemPackage = null;
    }

    #region Helper Methods

    private IEnumerator UpdateProgressBarCoroutine()
    {
        if (m_itemPackage == null) {
            m_updateCoroutine = null;
            yield break;
        }

        // The do-while always runs at least one step, so the labels are redrawn even when the bar
        // already sits at the target.
        do 
        {
            // After a level-up, the coroutine waits m_delayTimeOnLevelUp seconds when a delay was
            // requested. Otherwise each step waits one frame.
            if(UpdateVisuals() && m_delayOnLevelUp) {
                yield return new WaitForSeconds(m_delayTimeOnLevelUp);
            } else {
                yield return null;
            }

        } while(m_tempFusionXP != m_desiredFusionXP || m_tempLevel != m_desiredLevel);
        
        if(OnFinished != null) {
            OnFinished();
        }
        m_updateCoroutine = null;
    }

    private bool UpdateVisuals()
    {
        bool changedLevel = false;
        // Rising case: add the step and carry the overflow into the next level. Example: cost 200,
        // step 50 and XP 180 give 230, then XP 30 at the next level.
        if (m_tempLevel < m_desiredLevel)
        {
            m_tempFusionXP += m_animationSpeed;
            if(m_tempFusionXP >= m_currentlyNeededFusionXp) {
                m_tempFusionXP = m_tempFusionXP - m_currentlyNeededFusionXp;
                m_tempLevel++;
                RefreshCurrentlyNeededXp(m_tempLevel);

                if(OnLevelUp != null) {
                    OnLevelUp(m_tempLevel);
                }
                changedLevel = true;
            }
        }
        else if (m_tempLevel > m_desiredLevel)
        {
            // Falling case: drain the XP to zero, then drop a level and refill to that level's
            // full cost so draining continues from the top.
            m_tempFusionXP = Mathf.Max(m_tempFusionXP - m_animationSpeed, 0);
            if(m_tempFusionXP == 0) {
                m_tempLevel--;
                RefreshCurrentlyNeededXp(m_tempLevel);
                m_tempFusionXP = m_currentlyNeededFusionXp;
            }
        }
        else
        {
            // Same level: step toward the target XP in either direction and snap to it once within
            // one step, so the loop can end. Example: XP 10, target 45, step 20 gives 30, and
            // since 15 <= 20 it then snaps to 45.
            m_tempFusionXP += (int) Mathf.Sign(m_desiredFusionXP - m_tempFusionXP) * m_animationSpeed;
            if (Mathf.Abs(m_desiredFusionXP - m_tempFusionXP) <= m_animationSpeed)
            {
                m_tempFusionXP = m_desiredFusionXP;
            }
        }

        m_txtPrevLevel.text = string.Format(DIContainer.LocaService.Tr("generic_txt_levelnumber"), m_tempLevel);
        // The next-level label never exceeds the max, so at the max level both labels show the
        // same number.
        int nextLevel = Mathf.Min(m_tempLevel + 1, m_currentMaxLevel);
        m_txtNextLevel.text = string.Format(DIContainer.LocaService.Tr("generic_txt_levelnumber"), nextLevel);

        bool isMaxLevel = m_tempLevel == m_currentMaxLevel;
        int percentageToShow;
        string displayString;
        if (isMaxLevel)
        {
            percentageToShow = 100;
            displayString = DIContainer.LocaService.Tr("generic_txt_max");
            m_imgLevelProgress.color = m_maxLevelColor;
        }
        else
        {
            // The integer cast truncates the percentage. Example: 30 of 120 XP gives 25%.
            percentageToShow = (int)(((float)m_tempFusionXP / m_currentlyNeededFusionXp) * 100);
            displayString = percentageToShow + "%";
            m_imgLevelProgress.color = m_normalColor;
        }

        foreach (var txtLevelProgress in m_txtLevelProgress) {
            txtLevelProgress.text = displayString;
        }

        // Clamping keeps the fill within 0 to 1 even if the percentage leaves that range.
        m_imgLevelProgress.fillAmount = Mathf.Clamp01(percentageToShow / 100f);

        return changedLevel;
    }

    private void RefreshCurrentlyNeededXp(int desiredLevel)
    {
        // The level used for the cost lookup is capped at 39.
        desiredLevel = Mathf.Min(desiredLevel, 39);
        m_currentlyNeededFusionXp = DIContainer.InventoryHelper.GetFusionXpCostForItem(desiredLevel, m_currentEquipmentBalancingData.Tier, DIContainer.BalancingProvider);
        // The slower target-level factor applies only when this level is the target and differs
        // from the item's stored level. Example: a cost of 400 gives a step of 10 there and 100
        // otherwise.
        m_animationSpeed = desiredLevel == m_desiredLevel && desiredLevel != m_currentItemToUpgrade.Value ? (int) (m_currentlyNeededFusionXp * m_animationSpeedFactorTargetLevel) : (int) (m_currentlyNeededFusionXp * m_animationSpeedFactor);
    }

    #endregion
}
