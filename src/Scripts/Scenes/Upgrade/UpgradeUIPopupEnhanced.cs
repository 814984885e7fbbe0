/*
 * Popup shown after an enhancement that replays the gained levels. Initialize stores the item, the
 * number of level-ups and the new fusion XP, and fills the info box. When the UI child's add
 * starts, the level bar is reset to the item's stored values, and two seconds later it animates to
 * the new ones with a pause on each level-up. Every level the bar reports updates the info box,
 * the "+N level" and stat-change texts, plays the level-up sound and drives the animator. OK
 * closes the popup and reopens the enhance category.
 */
using System;
using System.Collections;
using Chimera.UI;
using SAC.Shared.Models;
using TMPro;
using UnityEngine;

public class UpgradeUIPopupEnhanced : BaseUIScene {
    #region Fields

    [SerializeField]
    private ItemInfoBoxBlind m_infoBox;

    [SerializeField]
    private TextMeshProUGUI m_txtLevelUps;

    [SerializeField]
    private TextMeshProUGUI m_txtStatChange;
    
    [SerializeField]
    private Animator m_enhanceAnimator;

    [SerializeField]
    private UpgradeUILevelProgress m_lvlProgress;

    [SerializeField]
    private GameObject m_levelUpSound;

    private InventoryData m_inventoryData;
    private int m_levelUps;
    private int m_newFusionXp;

    #endregion
    
    private AudioManager m_audioPlayer {
        get { return (m_root != null ? m_root.AudioManager : null); }
    }

    protected override void Awake() {
        base.Awake();
        if (m_root != null) {
            // Registers this popup in the registry so it can be found through it.
            m_root.Registry.AddMonoBehaviour(this);
        }
        if (m_lvlProgress != null) {
            // Handlers are attached once, in Awake, for the lifetime of this instance.
            m_lvlProgress.OnLevelUp += OnLevelChange;

            if (m_enhanceAnimator != null) {
                // The bar's completion also sets "Finished", so it is set even when no level is
                // gained, since 0 level-ups raise no OnLevelUp.
                m_lvlProgress.OnFinished += () => {
                    m_enhanceAnimator.SetBool("Finished", true);
                };
            }
        }

        m_uiChild.AddStarted.AddListener(() => {
            if (m_inventoryData != null && m_lvlProgress != null) {
                // resetLvl is true, so the bar restarts from the item's stored level and XP every
                // time the popup opens.
                m_lvlProgress.Initialize(m_inventoryData, true);
            }
            StartCoroutine(ShowLevelProgressDelayed());
        });
    }

    #region Public API

    public void Initialize(InventoryData inventoryData, int levelUps, string statChangeString, int newFusionXp) {
        this.m_inventoryData = inventoryData;
        this.m_levelUps = levelUps;
        this.m_newFusionXp = newFusionXp;

        if (m_infoBox != null) {
            m_infoBox.InitializeInfoBox(inventoryData, new InventoryBlind.InventoryBlindSettings(true, true, true, true, true));
        }
    }

    private IEnumerator ShowLevelProgressDelayed() {
        yield return new WaitForSeconds(2f);
        if (m_lvlProgress != null) {
            m_lvlProgress.UpdateDesiredValues(m_levelUps, m_newFusionXp, true);
        }
    }

    #endregion

    #region Callbacks

    private void OnLevelChange(int currentLevel) {
        m_infoBox.SetFusionLevel(currentLevel);
        // Counts levels gained relative to the item's stored level. Example: stored 5 and reported
        // 7 give "+2".
        int levelChange = currentLevel - m_inventoryData.Value;
        if (m_txtLevelUps != null) {
            m_txtLevelUps.text = String.Format("+{0} {1}", levelChange, DIContainer.LocaService.Tr("txt_level"));
        }
        if (m_txtStatChange != null) {
            m_txtStatChange.text = DIContainer.FormattingHelper.GetAttributeUpgradeString(m_inventoryData.Name, levelChange);
        }
        
        if (m_levelUpSound != null && m_audioPlayer != null) {
            m_audioPlayer.PlayFromAsset(m_levelUpSound.name);
        }

        if (m_enhanceAnimator != null) {
            // The "LevelUp" trigger fires only on the last expected level. "Finished" is set once
            // the count reaches or passes that level.
            if(levelChange == m_levelUps) {
                m_enhanceAnimator.SetTrigger("LevelUp");
            }
            if (levelChange >= m_levelUps) {
                m_enhanceAnimator.SetBool("Finished", true);
            }
        }
    }

    public void OnOkPressed() {
        if (m_enhanceAnimator != null) {
            // Reset so the next opening starts unfinished.
            m_enhanceAnimator.SetBool("Finished", false);
        }
        m_uiRoot.RemoveUiState();
        m_root.Registry.GetMonoBehaviour<UpgradeUIScene>().OpenEnhanceCategory();
    }
    #endregion
}
