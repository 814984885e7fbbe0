/*
 * Renders one leaderboard row from LeaderboardRankData. When the row is selected, it hands the
 * player's equipment to the rankings category for display. Initialize must run first, because it
 * stores the rank data and the rankings category that OnRankUiElementSelected uses. The row's
 * first value depends on the leaderboard type. The champion icon, trend text and trend arrow are
 * optional in the prefab and are skipped when not assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SAC.Shared.Models;
using SAC.Shared.Enums;
using System.Collections.Generic;
using System.Globalization;

public class PvPRankUIElement : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI m_rankText = null;
    [SerializeField] private Text m_characterNameText = null;
    [SerializeField] private TextMeshProUGUI m_firstDataText = null;
    [SerializeField] private TextMeshProUGUI m_secondDataText = null;
    [Header("Character Image")]
    [SerializeField] private Image m_championLevelIcon = null;
    [SerializeField] private TextMeshProUGUI m_characterLevelText = null;
    [SerializeField] private Image m_characterClassImage = null;
    [Header("Trend")]
    [SerializeField] private TextMeshProUGUI m_rankTrendText = null;
    [SerializeField] private Image m_rankTrendArrowImage = null;
    private LeaderboardRankData m_pvpRankData = null;
    private PvPCategoryRankings m_pvpCategoryRankings = null;
    private Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }

    public void Initialize(PvPCategoryRankings pvpCategoryRankings, LeaderboardRankData pvpRankData, LeaderboardType leaderboardType)
    {
        m_pvpRankData = pvpRankData;
        m_pvpCategoryRankings = pvpCategoryRankings;

        // A rank of 0 shows as "-". Other ranks go through ShortenRankStringWhenNeeded.
        m_rankText.text = (pvpRankData.Rank == 0) ? "-" : DIContainer.FormattingHelper.ShortenRankStringWhenNeeded(pvpRankData.Rank);
        // Falls back to the character id only when the name is null. An empty name stays empty.
        m_characterNameText.text = pvpRankData.Playername ?? pvpRankData.CharacterId;
        // Mastery leaderboards show mastery, and every other type shows combat power.
        m_firstDataText.text = (leaderboardType == LeaderboardType.Mastery) ? string.Format(DIContainer.LocaService.Tr("txt_mastery"), DIContainer.FormattingHelper.FormatNumberToDK(pvpRankData.Mastery)) : string.Format(DIContainer.LocaService.Tr("txt_abbr_combatpower"), DIContainer.FormattingHelper.FormatNumberToDK(pvpRankData.Combatpower));
        
        bool isChampionLevel = pvpRankData.Level == m_root.Character.MaxLevel && pvpRankData.ChampionLevel > 0;
        if (m_championLevelIcon != null)
        {
            m_championLevelIcon.gameObject.SetActive(isChampionLevel);
        }
        // Uses the same champion rule as the enemy selection: the champion level replaces the
        // level only at max level with a positive champion level.
        m_characterLevelText.text = isChampionLevel ? pvpRankData.ChampionLevel.ToString(CultureInfo.InvariantCulture) : pvpRankData.Level.ToString(CultureInfo.InvariantCulture);

        Sprite sprite = null;
        if (m_root.SpriteAssignment.TryGetSprite("Avatar_" + pvpRankData.CharacterId, out sprite))
        {
            m_characterClassImage.sprite = sprite;
        }

        // The wins text is always filled but is only visible on the PvP leaderboard.
        m_secondDataText.gameObject.SetActive(leaderboardType == LeaderboardType.Leaderboard_PvP);
        m_secondDataText.text = string.Format(DIContainer.LocaService.Tr("txt_pvp_wins"), DIContainer.FormattingHelper.FormatNumberToDK(pvpRankData.PvpWins));

        if(m_rankTrendText != null)
        {
            m_rankTrendText.text = DIContainer.FormattingHelper.FormatNumberToDK(pvpRankData.Trend);
        }

        // Without an arrow image the method stops here, since everything after this line concerns
        // the arrow.
        if (m_rankTrendArrowImage == null)
        {
            return;
        }

        // A trend of 0 hides the arrow. A positive trend picks "StatComparison_Up" and a negative
        // one "StatComparison_Down", so Trend -3 gives the down arrow.
        if (pvpRankData.Trend == 0)
        {
            m_rankTrendArrowImage.gameObject.SetActive(false);
        }
        else
        {
            m_rankTrendArrowImage.gameObject.SetActive(true);
            Sprite trendArrowSprite = null;
            string spriteName = "StatComparison_" + (pvpRankData.Trend > 0 ? "Up" : "Down");
            if (m_root.SpriteAssignment.TryGetSprite(spriteName, out trendArrowSprite))
            {
                m_rankTrendArrowImage.sprite = trendArrowSprite;
            }
        }
    }

    /// <summary>
    /// Builds a minimal CharacterData from the row. Each equipped item or spirit is mapped from its
    /// slot to its id and is also added to Inventory.
    /// </summary>
    public void OnRankUiElementSelected()
    {
        CharacterData characterData = new CharacterData()
        {
            CharacterId = m_pvpRankData.CharacterId,
            EquippedItems = new Dictionary<InventorySubType, string>(),
            EquippedSpirits = new Dictionary<SpiritSlot, string>(),
            Inventory = new List<InventoryData>()
        };

        if(m_pvpRankData.EquippedItems != null)
        {
            foreach(var inventoryData in m_pvpRankData.EquippedItems)
            {
                characterData.EquippedItems.Add(inventoryData.Key, inventoryData.Value.Id);
                characterData.Inventory.Add(inventoryData.Value);
            }
        }

        if(m_pvpRankData.EquippedSpirits != null)
        {
            foreach (var spirit in m_pvpRankData.EquippedSpirits)
            {
                characterData.EquippedSpirits.Add(spirit.Key, spirit.Value.Id);
                characterData.Inventory.Add(spirit.Value);
            }
        }

        // Passes Playername as stored, which may be null. The displayed name, by contrast, falls
        // back to the character id.
        m_pvpCategoryRankings.OnRankElementSelected(characterData, m_pvpRankData.Playername);
    }
}
