/*
 * Fills one row of the PvP battle report from a single result: a localized victory or defeat
 * label, a rank-change number with an up or down arrow, the opponent's avatar, level and name, and
 * how long ago the match was. Initialize sets the label and then runs the three display steps in
 * order; each step writes only its own widgets, so their order does not matter.
 */
using SAC.Shared.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PvPBattleReportListElement : MonoBehaviour
{
    [Header("Result Info")]
    [SerializeField]
    private TextMeshProUGUI m_resultText;
    [SerializeField]
    private TextMeshProUGUI m_rankIncreaseText;
    [SerializeField]
    private TextMeshProUGUI m_rankDecreaseText;
    [SerializeField]
    private Image m_rankTrendImage;

    [Header("Player Icon")]
    [SerializeField]
    private Image m_playerClassImage;
    [SerializeField]
    private TextMeshProUGUI m_playerLevelText;

    [Header("Match Info")]
    [SerializeField]
    private Text m_playerNameText;
    [SerializeField]
    private TextMeshProUGUI m_matchTimeText;

    private Root m_root
    {
        get { return Root.Instance; }
    }

    public void Initialize(PvpResultData pvpResultData)
    {
        m_resultText.text = DIContainer.LocaService.Tr(pvpResultData.Win ? "pvp_battle_report_result_victory" : "pvp_battle_report_result_defeat");
        
        InitializeRankChangeDisplay(pvpResultData);
        IntializePlayerIDisplay(pvpResultData);
        InitializeMatchTimeDisplay(pvpResultData);
    }

    private void InitializeRankChangeDisplay(PvpResultData pvpResultData)
    {
        // A win with no rank change hides the arrow and both numbers; a loss with no change still
        // takes the else branch and shows "0" with the down arrow.
        if (pvpResultData.RankChange == 0 && pvpResultData.Win)
        {
            m_rankTrendImage.enabled = false;
            m_rankIncreaseText.enabled = false;
            m_rankDecreaseText.enabled = false;
        }
        else
        {
            m_rankTrendImage.enabled = true;
            bool characterImproved = pvpResultData.RankChange > 0;
            m_rankIncreaseText.enabled = characterImproved;
            m_rankDecreaseText.enabled = !characterImproved;
            // Both texts get the same value, and only the one enabled above is visible.
            m_rankIncreaseText.text = pvpResultData.RankChange.ToString();
            m_rankDecreaseText.text = pvpResultData.RankChange.ToString();

            Sprite rankSprite = null;
            string spriteID = (characterImproved ? "StatComparison_Up" : "StatComparison_Down");
            // If the sprite is missing, the image keeps its previous sprite.
            if (m_root.SpriteAssignment.TryGetSprite(spriteID, out rankSprite))
            {
                m_rankTrendImage.sprite = rankSprite;
            }
        }
    }

    private void IntializePlayerIDisplay(PvpResultData pvpResultData)
    {
        Sprite playerClassSprite = null;
        // The avatar key is built from the enemy's character id, and the name below falls back to
        // that id when no player name is set.
        string spriteId = "Avatar_" + pvpResultData.EnemyCharacterId;
        if (m_root.SpriteAssignment.TryGetSprite(spriteId, out playerClassSprite))
        {
            m_playerClassImage.sprite = playerClassSprite;
        }

        m_playerLevelText.text = pvpResultData.Level.ToString();
        m_playerNameText.text = pvpResultData.PlayerName ?? pvpResultData.EnemyCharacterId;
    }

    private void InitializeMatchTimeDisplay(PvpResultData pvpResultData)
    {
        System.TimeSpan timeSpan = DIContainer.TimingService.TimeSince(DIContainer.TimingService.GetDateTimeFromTimestamp(pvpResultData.PvpTime));

        string formatString = "pvp_battle_report_result_match_time_";
        int passedTime = 0;

        // Only the largest non-zero unit is shown, using the TimeSpan components: 1 day 5 hours
        // gives the "day" key with 1, and 3 hours 20 minutes gives "hours" with 3. Plural keys are
        // used for values above one.
        if (timeSpan.Days > 0)
        {
            formatString += timeSpan.Days > 1 ? "days" : "day";
            passedTime = timeSpan.Days;
        }
        else if(timeSpan.Hours > 0)
        {
            formatString += timeSpan.Hours > 1 ? "hours" : "hour";
            passedTime = timeSpan.Hours;
        }
        else if (timeSpan.Minutes > 0)
        {
            formatString += timeSpan.Minutes > 1 ? "minutes" : "minute";
            passedTime = timeSpan.Minutes;
        }
        else if (timeSpan.Seconds > 0)
        {
            formatString += timeSpan.Seconds > 1 ? "seconds" : "second";
            passedTime = timeSpan.Seconds;
        }

        // When every unit is zero, the bare prefix key is looked up and formatted with 0.
        m_matchTimeText.text = string.Format(DIContainer.LocaService.Tr(formatString), passedTime);
    }
}
