/*
 * Shows the offered PvP opponents in slots keyed by difficulty and tracks which slot the player
 * picked. Initialize hides every slot. It then places each enemy into the slot whose
 * EnemyDifficulty matches the difficulty PvPData reports for that enemy. Next it selects slot 0,
 * pushes that slot's data to the arena category, and fills in the price for rerolling enemies.
 * OnSelectEnemy is the hook for the slot toggles, and GetCurrentlySelectedEnemy returns the stored
 * bundle for the chosen slot.
 */
using SAC.Shared.Enums;
using SAC.Shared.Models;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PvPEnemySelection : MonoBehaviour
{
    [SerializeField] private List<EnemyDisplay> m_enemyDisplays = null;
    [SerializeField] private TextMeshProUGUI m_rerollPriceText = null;
    [SerializeField] private Image m_rerollPriceImage = null;
    private Root m_root = null;
    private SpriteAssignment m_spriteAssignment = null;
    private PvPCategoryArena m_pvpCategoryArena = null;
    /// <summary>
    /// Stays -1 until Initialize runs, which resets it to 0.
    /// </summary>
    private int m_selectedEnemySlotId = -1;

    [Serializable]
    private class EnemyDisplay
    {
        public int SlotId = 0;
        public EnemyDifficulty EnemyDifficulty = EnemyDifficulty.Easy;
        public Image ClassIcon = null;
        public Image ChampionIcon = null;
        public TextMeshProUGUI LevelText = null;
        public TextMeshProUGUI CombatPowerText = null;
        public GameObject DisplayRoot = null;
        public AnimatedToggle DisplayToggle = null;

        [HideInInspector]
        public CharacterBundleData CharacterBundleData = null;
        [HideInInspector]
        public int CombatPower = 0;
    }

    public void Initialize(PvPCategoryArena pvpCategoryArena ,List<CharacterBundleData> enemyCharacterDatas)
    {
        if(m_root == null)
        {
            m_root = Root.Instance;
        }

        if(m_spriteAssignment == null)
        {
            m_spriteAssignment = m_root.SpriteAssignment;
        }

        // Only the first arena passed in is kept. Later calls with another arena still use the
        // first one.
        if(m_pvpCategoryArena == null)
        {
            m_pvpCategoryArena = pvpCategoryArena;
        }
        
        for (int i = 0; i < m_enemyDisplays.Count; i++)
        {
            m_enemyDisplays[i].DisplayRoot.SetActive(false);
        }

        for (int i = 0; i < enemyCharacterDatas.Count; i++)
        {
            // Find returns the first slot with the matching difficulty. Two enemies of the same
            // difficulty therefore go to the same slot, and the later one overwrites the earlier.
            // An enemy with no matching slot is not shown at all.
            EnemyDisplay enemyDisplay = m_enemyDisplays.Find(display => display.EnemyDifficulty == ControllerContainer.PvPData.GetEnemyDifficulty(enemyCharacterDatas[i]));
            if (enemyDisplay != null)
            {
                InitializeEnemyDisplay(enemyDisplay, enemyCharacterDatas[i]);
                enemyDisplay.DisplayRoot.SetActive(true);
            }
        }

        // Slot 0 is selected even if no enemy landed in it. In that case OnSelectEnemy(0) leaves
        // the arena display unchanged.
        VerifySelectedEnemyState();
        OnSelectEnemy(0);
        InitializeEnemyRerollPriceDisplay();
    }

    private void InitializeEnemyDisplay(EnemyDisplay enemyDisplay, CharacterBundleData enemyCharacterBundleData)
    {
        Sprite characterSprite = null;
        if(m_spriteAssignment.TryGetSprite("Avatar_" + enemyCharacterBundleData.Character.CharacterId, out characterSprite))
        {
            enemyDisplay.ClassIcon.sprite = characterSprite;
            enemyDisplay.ClassIcon.SetNativeSize();
        }

        // The champion level is shown only at max level with a positive champion level. At
        // MaxLevel with ChampionLevel 3, the text is "3" and the champion icon shows. At MaxLevel
        // with ChampionLevel 0, the plain level is shown.
        bool isChampionLevel = enemyCharacterBundleData.Character.Level == m_root.Character.MaxLevel && enemyCharacterBundleData.Character.ChampionLevel > 0;

        enemyDisplay.ChampionIcon.gameObject.SetActive(isChampionLevel);
        enemyDisplay.LevelText.text = isChampionLevel ? enemyCharacterBundleData.Character.ChampionLevel.ToString() : enemyCharacterBundleData.Character.Level.ToString();

        int combatPower = m_root.Character.GetCombatPower(enemyCharacterBundleData.Character);
        enemyDisplay.CombatPowerText.text = string.Format(DIContainer.LocaService.Tr("txt_abbr_combatpower"), DIContainer.FormattingHelper.FormatNumberToDK(combatPower));
        // Stored so OnSelectEnemy can pass the same value to the arena without recomputing it.
        enemyDisplay.CombatPower = combatPower;
        enemyDisplay.CharacterBundleData = enemyCharacterBundleData;
    }

    private void InitializeEnemyRerollPriceDisplay()
    {
        var priceInfo = ControllerContainer.PvPData.GetPvPRerollEnemiesPrice();
        // An empty key means no price is set, and the previous text and sprite remain.
        if(string.IsNullOrEmpty(priceInfo.Key))
        {
            return;
        }

        // The value is floored before the "N0" format, which would otherwise round. For example,
        // 1234.7 shows as "1,234" rather than "1,235", with the separator taken from the current
        // culture.
        m_rerollPriceText.text = Math.Floor(priceInfo.Value.Value).ToString("N0");
        ControllerContainer.ShopData.SetCurrencySprite(m_rerollPriceImage, priceInfo.Value.Key);
    }

    private void VerifySelectedEnemyState()
    {
        foreach(var enemyDisplay in m_enemyDisplays)
        {
            if(enemyDisplay.DisplayToggle != null)
            {
                // Only the toggle of slot 0 is turned on. Slots without a toggle are skipped.
                enemyDisplay.DisplayToggle.isOn = enemyDisplay.SlotId == 0;
            }
        }

        m_selectedEnemySlotId = 0;
    }

    public void OnSelectEnemy(int enemySelectionSlotId)
    {
        // The id is stored even if no slot has it, and GetCurrentlySelectedEnemy then returns
        // null.
        m_selectedEnemySlotId = enemySelectionSlotId;

        EnemyDisplay enemyDisplay = m_enemyDisplays.Find(enemy => enemy.SlotId == enemySelectionSlotId);
        if(enemyDisplay != null && enemyDisplay.CharacterBundleData != null)
        {
            // Slots without data do not update the arena display.
            m_pvpCategoryArena.IntializeEnemyDisplay(enemyDisplay.CharacterBundleData, enemyDisplay.CombatPower);
        }
    }

    public CharacterBundleData GetCurrentlySelectedEnemy()
    {
        CharacterBundleData enemyCharacterData = null;
        EnemyDisplay enemyDisplay = m_enemyDisplays.Find(enemy => enemy.SlotId == m_selectedEnemySlotId);
        if (enemyDisplay != null && enemyDisplay.CharacterBundleData != null)
        {
            enemyCharacterData = enemyDisplay.CharacterBundleData;
        }

        return enemyCharacterData;
    }
}
