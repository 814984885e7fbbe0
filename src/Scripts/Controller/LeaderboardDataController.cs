/*
 * Serves leaderboard data to callers through callbacks, reusing copies kept in the storage service
 * under per-character keys instead of asking the server again. Top-rank data for a type is reused
 * only while its stored timestamp is within the "PvPRankingValidTime" balancing window and the
 * player's own current value for that type still equals the value stored at the last fetch.
 * Otherwise the web client is asked, and the response JSON, a timestamp and the current value are
 * stored. Friend data comes from the accepted friendlist and is converted into
 * LeaderboardRankData. Rank and trend for every type are kept in nested LeaderboardFriendData
 * objects and cached as one list that serves all types.
 */
using System;
using System.Collections.Generic;
using Chimera.UI;
using Newtonsoft.Json;
using SAC.Shared;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO.Leaderboard;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;

public class LeaderboardDataController
{
    private Action m_onPlayerLeaderboardRankUpdatedCallback;

    public LeaderboardDataController()
    {
    }

    /// <summary>
    /// Resolved from the singleton on every access, so nothing is held between calls.
    /// </summary>
    private Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }

    /// <summary>
    /// Looked up through the registry on each use rather than kept in a field.
    /// </summary>
    private UIRoot m_uiRoot
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<UIRoot>();
        }
    }

    /// <summary>
    /// On a cache hit the callback runs before this method returns; otherwise it runs when the
    /// server responds, and never runs if the response is null.
    /// </summary>
    public void GetLeaderboardRankData(Action<LeaderboardTopRanksResponseDto> onRankDataAvailableCallback, LeaderboardType leaderboardType)
    {
        // we already have the data cached and it is valid? return it
        LeaderboardTopRanksResponseDto cachedRankData = GetCachedLeaderboardRankData(leaderboardType);
        // All three checks must pass: the player's value is unchanged since the last fetch, the
        // cache is within the valid time, and it holds at least one rank. Example: if combat power
        // went from 1200 to 1250 since the stored fetch, the data is requested again even while
        // the timestamp is fresh.
        if (IsLastLeaderboardRankValueValid(leaderboardType) && cachedRankData != null && cachedRankData.Ranks.Count > 0)
        {
            onRankDataAvailableCallback(cachedRankData);
            return;
        }

        // no data cached or invalid, request new, adding a loading spinner reason, just to be sure :(
        ControllerContainer.LoadingSpinnerController.AddLoadingSpinnerReason("GetLeaderboardRankData");

        // The request carries the leaderboard type and the own character name.
        DIContainer.SACWebClient.LeaderboardTopRanks(delegate (LeaderboardTopRanksResponseDto response)
        {
            // The reason is removed before the null check, so a failed request still releases the
            // spinner.
            ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("GetLeaderboardRankData");

            if (response != null)
            {
                // update rank value for leaderboardType
                UpdateLeaderboardRankValue(leaderboardType, GetCurrentLocalLeaderboardRankValue(leaderboardType));

                // cache stuff
                string dataToCache = JsonConvert.SerializeObject(response);
                if (!string.IsNullOrEmpty(dataToCache))
                {
                    // Stored per leaderboard type and character, so each type has its own cache
                    // entry.
                    DIContainer.StorageService.SetString(GetCachedLeaderboardRankDataIdent(leaderboardType), dataToCache);
                }
                // update last leaderboard ranking request timestamp
                DIContainer.StorageService.SetString(GetLastLeaderboardRankingDataIdent(leaderboardType), DIContainer.TimingService.GetCurrentTimestamp().ToString(System.Globalization.CultureInfo.InvariantCulture));

                // trigger return of new data
                if (onRankDataAvailableCallback != null)
                {
                    onRankDataAvailableCallback(response);
                }
            }

        }, leaderboardType, m_root.Character.GetCharacterName());
    }

    /// <summary>
    /// A valid cache returns at once. Otherwise the accepted friendlist is requested; an empty or
    /// null list shows a notification popup and the callback is not called.
    /// </summary>
    public void GetLeaderboardFriendData(Action<List<LeaderboardRankData>> onFriendLeaderboardDataAvailableCallback, LeaderboardType leaderboardType)
    {
        // we already have the data cached and it is valid? return it
        List<LeaderboardRankData> cachedFriendListData = GetCachedFriendLeaderboardData(leaderboardType);
        // A cached list with any null entry is treated as unusable and causes a new friendlist
        // request.
        if (cachedFriendListData != null && cachedFriendListData.Count > 0 && !cachedFriendListData.Exists(leaderboardRankData => leaderboardRankData == null))
        {
            onFriendLeaderboardDataAvailableCallback(cachedFriendListData);
            return;
        }

        // Uses the UI root spinner directly, not the reason-based spinner controller; the spinner
        // is shown only when the request was started, and hidden in this callback.
        bool requestedFriendlist = ControllerContainer.FriendData.GetAcceptedFriendlist(delegate (Dictionary<string, FriendBundleData> friendlist)
        {
            m_root.HideLoadingSpinner();

            if (friendlist == null || friendlist.Count == 0)
            {
                DIContainer.PopupService.DisplayNotificationPopup("ui_confirmation_popup_noallies_content");
                return;
            }

            // The result follows the dictionary's enumeration order of friends.
            List<LeaderboardRankData> leaderboardRankDataList = GetFriendLeaderboardData(new List<FriendBundleData>(friendlist.Values), leaderboardType);

            if (onFriendLeaderboardDataAvailableCallback != null)
            {
                onFriendLeaderboardDataAvailableCallback(leaderboardRankDataList);
            }

        });

        if (requestedFriendlist)
        {
            m_uiRoot.ShowUIElement("Element_LoadingSpinner");
            // Show loading spinner
        }
    }

    /// <summary>
    /// Builds one rank entry per friend and records rank and trend for every type. It overwrites
    /// the friend cache with this list, then returns the entries set up for the requested type.
    /// </summary>
    private List<LeaderboardRankData> GetFriendLeaderboardData(List<FriendBundleData> friendListData, LeaderboardType leaderboardType)
    {
        List<LeaderboardRankData> retVal = new List<LeaderboardRankData>();

        // List of LeaderboardFriendData to cache after this run
        List<LeaderboardFriendData> leaderboardFriendDataList = new List<LeaderboardFriendData>();

        foreach (FriendBundleData friendBundleData in friendListData)
        {
            // server is sometimes not sending the combat power (related to deckitem combat power in character), as a workaround and as there is no visual feedback in the leaderboards, we use util to calculate the combat power instead
            int combatPower = friendBundleData.CharacterBundle.Character.CombatPower;
            // Zero or negative counts as missing, and the value is recomputed from the friend's
            // own character data.
            if (combatPower <= 0)
            {
                combatPower = m_root.Character.GetCombatPower(friendBundleData.CharacterBundle.Character);
            }

            LeaderboardRankData leaderboardRankData = new LeaderboardRankData()
            {
                AccountId = friendBundleData.CharacterBundle.AccountId,
                CharacterId = friendBundleData.CharacterBundle.Character.CharacterId,
                Combatpower = combatPower,
                EquippedItems = DIContainer.InventoryHelper.GetEquippedItemsAsInventoryData(
                    friendBundleData.CharacterBundle.Character, friendBundleData.CharacterBundle.Character.Inventory),
                EquippedSpirits = DIContainer.InventoryHelper.GetEquippedSpiritsAsInventoryData(
                    friendBundleData.CharacterBundle.Character, friendBundleData.CharacterBundle.Character.Inventory),
                Level = friendBundleData.CharacterBundle.Character.Level,
                Mastery = friendBundleData.CharacterBundle.Character.Mastery,
                Playername = friendBundleData.CharacterBundle.PlayerName,
                PvpWins = friendBundleData.CharacterBundle.Character.CharacterStatsData.TotalPvpWins
            };

            LeaderboardFriendData leaderboardFriendData = new LeaderboardFriendData(leaderboardRankData);
            // Storing all types here lets the cached list later answer any leaderboard type
            // without a new request.
            leaderboardFriendData.UpdateRankAndTrendForLeaderboardType(friendBundleData);

            // cache the LeaderboardFriendData object, for future reference
            leaderboardFriendDataList.Add(leaderboardFriendData);

            // get the LeaderboardBasedRankData based on given leaderboardType and add it to the leaderboardRankDataList
            retVal.Add(leaderboardFriendData.GetFriendLeaderboardRankData(leaderboardType));
        }

        // cache the LeaderboardFriendData list from above
        CacheFriendLeaderboardData(leaderboardFriendDataList);

        return retVal;
    }

    /// <summary>
    /// A single storage key holds the friend list for every type. The timestamp is written even
    /// when nothing was serialized.
    /// </summary>
    private void CacheFriendLeaderboardData(List<LeaderboardFriendData> leaderboardFriendDataList)
    {
        string dataToCache = JsonConvert.SerializeObject(leaderboardFriendDataList);
        if (!string.IsNullOrEmpty(dataToCache))
        {
            DIContainer.StorageService.SetString(GetCachedFriendLeaderboardDataIdent(), dataToCache);
        }

        // update last friendlist request timestamp
        DIContainer.StorageService.SetString(GetLastFriendLeaderboardDataIdent(), DIContainer.TimingService.GetCurrentTimestamp().ToString());
    }


    /// <summary>
    /// Returns cached list of LeaderboardRankData, resembling the saved friendlist of the client owner
    /// </summary>
    /// <returns>The cached leaderboard data.</returns>
    /// <param name="leaderboardType">Type of Leaderboard to get the LeaderboardRankData for</param>
    private List<LeaderboardRankData> GetCachedFriendLeaderboardData(LeaderboardType leaderboardType)
    {
        // Returns an empty list, never null, when the data is stale, the balancing entry is
        // missing, or the cache is empty.
        List<LeaderboardRankData> retVal = new List<LeaderboardRankData>();
        long currentTimestamp = DIContainer.TimingService.GetCurrentTimestamp();
        long tmpLastFriendDataRequestTimestamp = 0;
        // A missing or unparsable timestamp stays 0, so the difference equals the current
        // timestamp and the cache is normally treated as stale.
        long.TryParse(DIContainer.StorageService.GetString(GetLastFriendLeaderboardDataIdent(), "0"), out tmpLastFriendDataRequestTimestamp);
        long lastFriendDataRequestTimeDifference = currentTimestamp - tmpLastFriendDataRequestTimestamp;

        GlobalBalancingData leaderboardValidTimeBalance = DIContainer.BalancingProvider.GetBalancingData<GlobalBalancingData>("PvPRankingValidTime");
        // The window is NumberValue times 60. Example: NumberValue 5 gives 300; stored 1000 and
        // current 1200 give 200 < 300, so the cache is used.
        if (leaderboardValidTimeBalance != null && lastFriendDataRequestTimeDifference < leaderboardValidTimeBalance.NumberValue * 60)
        {
            string cachedLeaderboardFriendData = DIContainer.StorageService.GetString(GetCachedFriendLeaderboardDataIdent(), string.Empty);
            List<LeaderboardFriendData> leaderboardFriendDataList = JsonConvert.DeserializeObject<List<LeaderboardFriendData>>(cachedLeaderboardFriendData);
            if (leaderboardFriendDataList != null && leaderboardFriendDataList.Count > 0)
            {
                // Rank and Trend are written onto the cached objects for the requested type.
                retVal = GetLeaderboardRankDataList(leaderboardFriendDataList, leaderboardType);
            }

        }

        return retVal;
    }

    /// <summary>
    /// Keeps the input order and produces one entry per cached friend.
    /// </summary>
    private List<LeaderboardRankData> GetLeaderboardRankDataList(List<LeaderboardFriendData> leaderboardFriendDataList, LeaderboardType leaderboardType)
    {
        List<LeaderboardRankData> retVal = new List<LeaderboardRankData>(leaderboardFriendDataList.Count);

        for (int i = 0; i < leaderboardFriendDataList.Count; i++)
        {
            retVal.Add(leaderboardFriendDataList[i].GetFriendLeaderboardRankData(leaderboardType));
        }

        return retVal;
    }

    /// <summary>
    /// Uses the same validity window as the friend cache and returns null when stale. The player's
    /// own value is not checked here; GetLeaderboardRankData checks it.
    /// </summary>
    private LeaderboardTopRanksResponseDto GetCachedLeaderboardRankData(LeaderboardType leaderbordType)
    {
        LeaderboardTopRanksResponseDto retVal = null;

        long currentTimestamp = DIContainer.TimingService.GetCurrentTimestamp();
        long tmpLastLeaderboardRequestTimestamp = 0;
        long.TryParse(DIContainer.StorageService.GetString(GetLastLeaderboardRankingDataIdent(leaderbordType), "0"), out tmpLastLeaderboardRequestTimestamp);
        long lastLeaderboardRequestTimeDifference = currentTimestamp - tmpLastLeaderboardRequestTimestamp;

        GlobalBalancingData leaderboardValidTimeBalance = DIContainer.BalancingProvider.GetBalancingData<GlobalBalancingData>("PvPRankingValidTime");
        if (leaderboardValidTimeBalance != null && lastLeaderboardRequestTimeDifference < leaderboardValidTimeBalance.NumberValue * 60)
        {
            string cachedLeaderboardRankData = DIContainer.StorageService.GetString(GetCachedLeaderboardRankDataIdent(leaderbordType), string.Empty);
            retVal = JsonConvert.DeserializeObject<LeaderboardTopRanksResponseDto>(cachedLeaderboardRankData);
        }

        return retVal;
    }

    /// <summary>
    /// The value is stored as text under a per-type, per-character key.
    /// </summary>
    public void UpdateLeaderboardRankValue(LeaderboardType leaderboardType, long leaderboardBasedValue)
    {
        DIContainer.StorageService.SetString(GetLastLeaderboardRankingValue(leaderboardType), leaderboardBasedValue.ToString());
    }

    /// <summary>
    /// A missing stored value reads as "0". Before any fetch, this returns true only if the current
    /// value is also 0.
    /// </summary>
    public bool IsLastLeaderboardRankValueValid(LeaderboardType leaderboardType)
    {
        string lastLeaderboardRankValueString = DIContainer.StorageService.GetString(GetLastLeaderboardRankingValue(leaderboardType), "0");
        long lastLeaderboardRankValue = 0;

        long.TryParse(lastLeaderboardRankValueString, out lastLeaderboardRankValue);

        long currentLeaderboardValue = GetCurrentLocalLeaderboardRankValue(leaderboardType);

        return currentLeaderboardValue == lastLeaderboardRankValue;

    }

    /// <summary>
    /// Types not listed in the switch return 0.
    /// </summary>
    public long GetCurrentLocalLeaderboardRankValue(LeaderboardType leaderboardType)
    {
        long currentLeaderboardRankValue = 0;
        switch (leaderboardType)
        {
            case LeaderboardType.CombatPower:
                currentLeaderboardRankValue = m_root.Character.GetCombatPower(null);
                break;
            case LeaderboardType.Mastery:
                currentLeaderboardRankValue = DIContainer.InventoryHelper.GetMasteryFromInventory(m_root.Inventory.GetAllDataUnsorted());
                break;
            case LeaderboardType.PvpRank:
                currentLeaderboardRankValue = m_root.Character.GetFullCharacterData().PvpRank;
                break;
            default:
                break;
        }

        return currentLeaderboardRankValue;
    }


    #region Identifers


    /// <summary>
    /// The enum name is appended to the prefix, so CombatPower gives
    /// "CachedLeaderboardRankDataCombatPower" before it is made character-specific.
    /// </summary>
    private string GetCachedLeaderboardRankDataIdent(LeaderboardType leaderboardType)
    {
        return DIContainer.FormattingHelper.GetGenericCharacterIdent("CachedLeaderboardRankData" + leaderboardType);
    }
    private string GetLastLeaderboardRankingDataIdent(LeaderboardType leaderboardType)
    {
        return DIContainer.FormattingHelper.GetGenericCharacterIdent("LastLeaderboardRankingDataRequestTimestamp" + leaderboardType);
    }

    private string GetLastLeaderboardRankingValue(LeaderboardType leaderboardType)
    {
        return DIContainer.FormattingHelper.GetGenericCharacterIdent("LastLeaderboardRankingValue" + leaderboardType);
    }


    /// <summary>
    /// Friend keys carry no leaderboard type, because one cached list covers all types.
    /// </summary>
    private string GetCachedFriendLeaderboardDataIdent()
    {
        return DIContainer.FormattingHelper.GetGenericCharacterIdent("LastLeaderboardFriendData");
    }

    private string GetLastFriendLeaderboardDataIdent()
    {
        return DIContainer.FormattingHelper.GetGenericCharacterIdent("LastLeaderboardFriendDataRequestTimestamp");
    }

    #endregion

    /// <summary>
    /// Holds one friend's rank data together with rank and trend per leaderboard type, so one
    /// cached object can serve any type.
    /// </summary>
    [Serializable]
    public class LeaderboardFriendData
    {
        // serializable leaderboardRankData object (using default values, when serializing/deserializing)
        [SerializeField]
        public SAC.Shared.Models.LeaderboardRankData m_leaderboardRankData;

        // dictionary of rank and trend, based on LeaderboardType (using default values, when serializing/deserializing)
        public Dictionary<LeaderboardType, KeyValuePair<int, int>> m_rankAndTrendForLeaderboardType;

        public LeaderboardFriendData(LeaderboardRankData leaderboardRankData)
        {
            m_leaderboardRankData = leaderboardRankData;
        }

        /// <summary>
        /// Replaces the whole dictionary: each entry's Key is the rank and its Value is the trend.
        /// </summary>
        public void UpdateRankAndTrendForLeaderboardType(FriendBundleData friendData)
        {
            // add rank+trend entries for each LeaderboardType
            m_rankAndTrendForLeaderboardType = new Dictionary<LeaderboardType, KeyValuePair<int, int>>()
            {
                {LeaderboardType.CombatPower, new KeyValuePair<int,int>(friendData.CombatPowerRank, friendData.CombatPowerTrend) },
                {LeaderboardType.PvpRank,     new KeyValuePair<int,int>(friendData.PvpRank,         friendData.PvpTrend)         },
                {LeaderboardType.Mastery,     new KeyValuePair<int,int>(friendData.MasteryRank,     friendData.MasteryTrend)     }
            };
        }

        /// <summary>
        /// Changes and returns the same LeaderboardRankData instance. Asking for another type
        /// changes entries already handed out. If the type is absent, Rank and Trend keep their
        /// previous values.
        /// </summary>
        public LeaderboardRankData GetFriendLeaderboardRankData(LeaderboardType leaderboardType)
        {
            // TryGetValue on dictionary m_rankAndTrendForLeaderboardType
            KeyValuePair<int, int> rankAndTrendForSpecifiedType;
            if (m_rankAndTrendForLeaderboardType != null && m_rankAndTrendForLeaderboardType.TryGetValue(leaderboardType, out rankAndTrendForSpecifiedType))
            {
                m_leaderboardRankData.Rank = rankAndTrendForSpecifiedType.Key;
                m_leaderboardRankData.Trend = rankAndTrendForSpecifiedType.Value;
            }

            // return
            return m_leaderboardRankData;
        }
    }

}
