/*
 * Shows the PvP leaderboard: the player's own row, a pooled list of rank rows, and an inspection
 * panel for the selected character. The pool must be built with IntializeRankElementObjectPool
 * before data arrives, because rows are filled only into existing pool elements;
 * UnloadRankElementObjectPool destroys them so the pool can be rebuilt. Initialize requests the
 * top ranks for the given leaderboard type and fills the rows, and SwitchToFriendLeaderboard swaps
 * the same rows between friend data and top data. After a fill, a coroutine resets the toggle
 * group and selects the first row, which sends its character to the inspection panel through
 * OnRankElementSelected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SAC.Shared.DTO.Leaderboard;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PvPCategoryRankings : MonoBehaviour
{

    [SerializeField]
    private PvPRankUIElement m_playerPvPRankUiElement;

    [SerializeField]
    private CharacterInspectionDisplay m_PvpSelectedCharacterInspectionDisplay;

    [SerializeField]
    private ToggleGroup m_pvpRankingUiElementsToggleGroup;

    [SerializeField]
    private Transform m_pvpRankingUiElementRoot;

    [SerializeField]
    private GameObject m_pvpRankingUiElementPrefab;

    [SerializeField]
    private TextMeshProUGUI m_compareWithFriendsButtonText;

    /// <summary>
    /// Initialize checks this to choose between fetching ranks and only invoking the callback;
    /// nothing here sets it.
    /// </summary>
    private bool m_initializedRankings;
    private AnimatedToggle m_pvpRankUiFirstElementToggle;
    private Action m_onInitializeFinishedCallback;

    private readonly List<PvPRankUIElement> m_pvpRankUiElementPool = new List<PvPRankUIElement>();

    private LeaderboardType m_currentLeaderboardType;
    /// <summary>
    /// Tracks which list the rows show: true for friends, false for top ranks.
    /// </summary>
    private bool m_compareWithFriendsActive;

    private Root m_root
    {
        get { return Root.Instance; }
    }

    public void Initialize(Action onInitializeFinishedCallback, LeaderboardType leaderboardType)
    {
        m_onInitializeFinishedCallback = onInitializeFinishedCallback;
        m_currentLeaderboardType = leaderboardType;
        m_compareWithFriendsActive = false;

        if (!m_initializedRankings)
        {
            ControllerContainer.LeaderboardData.GetLeaderboardRankData(leaderboardTopRanksResponseDto =>
            {
                // The player's own row is built locally from character, account and inventory
                // data; only rank and trend come from the response.
                LeaderboardRankData playerRankData = new LeaderboardRankData()
                {
                    Combatpower = m_root.Character.GetCombatPower(),
                    CharacterId = m_root.Character.GetCharacterName(),
                    Level = m_root.Character.GetCurrentLevel(),
                    Playername = ControllerContainer.Account.PlayerName,
                    PvpWins = m_root.Character.GetFullCharacterData().CharacterStatsData.TotalPvpWins,
                    Rank = leaderboardTopRanksResponseDto.CharacterRank,
                    Mastery = DIContainer.InventoryHelper.GetMasteryFromInventory(m_root.Inventory.GetAllDataUnsorted()),
                    Trend = leaderboardTopRanksResponseDto.CharacterTrend
                };

                m_playerPvPRankUiElement.Initialize(this, playerRankData, leaderboardType);
                InitializeRankUiElements(leaderboardTopRanksResponseDto.Ranks, leaderboardType);
            }, leaderboardType);
        }
        else
        {
            // This path makes no request: the callback runs, and the first row is reselected once
            // the object is enabled.
            if ( m_onInitializeFinishedCallback != null )
            {
                m_onInitializeFinishedCallback();
                m_root.WaitForGameObjectEnabled(gameObject,() => StartCoroutine(VerifyRankUiElementToggleStates()));
            }
        }
    }

    private void InitializeRankUiElements(List<LeaderboardRankData> leaderboardRankData, LeaderboardType leaderboardType, bool ignoreCallback = false)
    {
        if (leaderboardRankData != null)
        {
            // Sorts ascending by rank and changes the passed list in place.
            leaderboardRankData.Sort((leaderboardRankData1, leaderboardRankData2) => leaderboardRankData1.Rank.CompareTo(leaderboardRankData2.Rank));

            // Rows past the data count are hidden, and data past the pool size is dropped; e.g. 50
            // rows with 12 entries shows 12 rows. A null list leaves the rows unchanged.
            for (int i = 0; i < m_pvpRankUiElementPool.Count; i++)
            {
                if (i < leaderboardRankData.Count)
                {
                    m_pvpRankUiElementPool[i].Initialize(this, leaderboardRankData[i], leaderboardType);
                }
                m_pvpRankUiElementPool[i].gameObject.SetActive(i < leaderboardRankData.Count);
            }
        }

        // Reselection happens only when a callback was stored, even when ignoreCallback suppresses
        // the call itself.
        if (m_onInitializeFinishedCallback != null)
        {
            if (!ignoreCallback)
            {
                m_onInitializeFinishedCallback();
            }

            m_root.WaitForGameObjectEnabled(gameObject, () => StartCoroutine(VerifyRankUiElementToggleStates()));
        }
    }

    private IEnumerator VerifyRankUiElementToggleStates()
    {
        if (m_pvpRankUiElementPool != null && m_pvpRankUiElementPool.Count > 0)
        {
            // Turning every toggle off and waiting a frame lets the group settle before the first
            // row is selected and switched on.
            m_pvpRankingUiElementsToggleGroup.SetAllTogglesOff();
            yield return new WaitForEndOfFrame();

            var m_pvpRankUiFirstElement = m_pvpRankUiElementPool[0];
            if (m_pvpRankUiFirstElement == null)
                yield break;

            m_pvpRankUiFirstElement.OnRankUiElementSelected();
            var m_pvpRankUiFirstElementToggle = m_pvpRankUiFirstElement.GetComponent<AnimatedToggle>();
            if (m_pvpRankUiFirstElementToggle != null)
            {
                m_pvpRankUiFirstElementToggle.isOn = true;
            }
        }
    }

    public void OnRankElementSelected(CharacterData characterData, string playerName)
    {
        m_PvpSelectedCharacterInspectionDisplay.DisplayCharacter(characterData, playerName);
    }

    public void IntializeRankElementObjectPool()
    {
        // The pool is built only while it is empty, so repeated calls do not add more rows.
        if (m_pvpRankUiElementPool == null || m_pvpRankUiElementPool.Count < 1)
        {
            // The pool size comes from the PvPRankingSize balancing value; instances without a
            // rank element component stay in the hierarchy but are not pooled.
            int rankingSize = (int) DIContainer.BalancingProvider.GetBalancingData<SAC.Shared.BalancingData.GlobalBalancingData>("PvPRankingSize").NumberValue;
            for (int i = 0; i < rankingSize; i++)
            {
                GameObject newRankingElement = Instantiate(m_pvpRankingUiElementPrefab);
                newRankingElement.transform.SetParent(m_pvpRankingUiElementRoot);
                newRankingElement.transform.localScale = Vector3.one;

                AnimatedToggle animatedToggle = newRankingElement.GetComponent<AnimatedToggle>();
                if (animatedToggle != null)
                {
                    animatedToggle.group = m_pvpRankingUiElementsToggleGroup;
                }

                PvPRankUIElement pvpRankUiElement = newRankingElement.GetComponent<PvPRankUIElement>();
                if (pvpRankUiElement != null)
                {
                    m_pvpRankUiElementPool.Add(pvpRankUiElement);
                }
            }
        }
    }

    public void UnloadRankElementObjectPool()
    {
        for (int i = 0; i < m_pvpRankUiElementPool.Count; i++)
        {
            if (m_pvpRankUiElementPool[i] != null)
            {
                m_root.ReparentAndDestroy(m_pvpRankUiElementPool[i].gameObject, 0f);
                // Entries are set to null before the list itself is emptied, and after this the
                // pool can be rebuilt.
                m_pvpRankUiElementPool[i] = null;
            }
        }

        m_pvpRankUiElementPool.Clear();
    }

    public void DisplayBattleReportPopup()
    {
        ControllerContainer.PvPData.ShowBattleReportPopup();
    }

    public void SwitchToFriendLeaderboard()
    {
        if (!m_compareWithFriendsActive)
        {
            ControllerContainer.LeaderboardData.GetLeaderboardFriendData(friendLeaderboardList =>
            {
                // The label is read before the flag changes: moving to friends shows the top-ranks
                // label, and moving back shows the compare label.
                m_compareWithFriendsButtonText.text = DIContainer.LocaService.Tr(m_compareWithFriendsActive ? "ui_menu_pvp_btn_compare" : "ui_menu_pvp_btn_top50");
                InitializeRankUiElements(friendLeaderboardList, m_currentLeaderboardType, true);
                // The flag flips only when the friend data arrives, whereas the return path below
                // sets it to false at once.
                m_compareWithFriendsActive = true;
            }, m_currentLeaderboardType);
        }
        else
        {
            m_compareWithFriendsButtonText.text = DIContainer.LocaService.Tr(m_compareWithFriendsActive ? "ui_menu_pvp_btn_compare" : "ui_menu_pvp_btn_top50");
            ControllerContainer.LeaderboardData.GetLeaderboardRankData(leaderboardTopRanksResponseDto =>
            {
                InitializeRankUiElements(leaderboardTopRanksResponseDto.Ranks, m_currentLeaderboardType, true);
            }, m_currentLeaderboardType);
            m_compareWithFriendsActive = false;
        }
    }
}
