/*
 * Keeps the player's friend lists (accepted friends, incoming and outgoing requests, server
 * suggestions and invitable social-network friends) in three lazily built caches and fills them
 * through web client calls. Most list getters call GetSpecificFriendlist, which answers from a
 * cache when it can and otherwise goes through FetchFriendsFromServer; the callback then runs
 * later, and the getter returns true. Each fetch replaces the whole cache it fills. The controller
 * also works out ally-selection order, friend cooldowns, key and stamina request eligibility, and
 * local reputation gains after a battle. It tracks one pending incentive popup state, which
 * UpdateContent and AcceptFriendRequest set and DisplayIncentivePopup reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Chimera.Library.Components.DotNet;
using Chimera.Library.Components.Unity3D;
using Chimera.UI;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO.Friend;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class FriendDataController
{
    /// <summary>
    /// The member names must match the text of the "AllySelectionSortingMode" balancing entry
    /// exactly, because SortAndSplitFriendlistForAllySelection turns that text into a value with
    /// Enum.Parse, which is case-sensitive.
    /// </summary>
    private enum AllySelectionSortingMode
    {
        CombatPower,
        FriendshipLevel,
        Level
    }

    /// <summary>
    /// Stays null until the first friends response arrives; FetchFriendsFromServer then replaces it
    /// on every response instead of merging into it.
    /// </summary>
    private FriendDataCache m_friendDataCache;
    private SocialFriendDataCache m_socialFriendDataCache;
    private SuggestedFriendDataCache m_suggestedFriendDataCache;
    
    /// <summary>
    /// Set by callers to make the next UpdateContent call fetch even when the cache is still fresh;
    /// UpdateContent clears it once it starts a fetch.
    /// </summary>
    public bool ForceUpdate { get; set; }
    /// <summary>
    /// True when no fetch has completed yet or the cache reports it has expired.
    /// </summary>
    public bool IsCacheInvalid
    {
        get
        {
            return m_friendDataCache == null || m_friendDataCache.IsCacheExpired();
        }
    }

    /// <summary>
    /// Incentive popup state gathered by UpdateContent and AcceptFriendRequest. m_IsFriend only
    /// ever goes from false to true, and nothing in this class resets any of these flags.
    /// </summary>
    private struct IncentivePopupData
    {
        public bool m_shouldDisplay;
        public bool m_IsFriend;
        public bool m_hasInvited;
    }

    /// <summary>
    /// Held as a struct field, not a property, so statements such as
    /// m_incentivePopupData.m_shouldDisplay = true change the stored value in place.
    /// </summary>
    private IncentivePopupData m_incentivePopupData;

    /// <summary>
    /// The social cache also counts as invalid when it reports that friend data needs an update,
    /// even if it has not expired.
    /// </summary>
    public bool IsSocialCacheInvalid
    {
        get
        {
            return m_socialFriendDataCache == null || m_socialFriendDataCache.IsCacheExpired() || m_socialFriendDataCache.IsFriendDataUpdateNecessary();
        }
    }
    
    /// <summary>
    /// Also invalid when the suggested cache sets its own update flag, for example after entries
    /// are removed from it.
    /// </summary>
    public bool IsSuggestedFriendCacheInvalid
    {
        get
        {
            return m_suggestedFriendDataCache == null || m_suggestedFriendDataCache.IsCacheExpired() || m_suggestedFriendDataCache.IsUpdateNecessary;
        }
    }

    /// <summary>
    /// Looked up again on every access, so this controller holds no reference to the root object.
    /// </summary>
    private Root m_root
    {
        get { return Root.Instance; }
    }

    private UIRoot m_uiRoot
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<UIRoot>();
        }
    }
    
    public FriendDataController()
    {
        
    }

    /// <summary>
    /// Returns false and passes null to the callback when the accepted-friend cache is fresh.
    /// Otherwise it starts a fetch and returns true, and the callback later receives the accepted
    /// friends as a list, which is empty when the response held nothing.
    /// </summary>
    public bool UpdateContent(Action<List<FriendBundleData>> updateFinishCallback)
    {
        // ForceUpdate only skips the freshness check; when the cache is null the method always
        // fetches.
        if (m_friendDataCache != null && !ForceUpdate && !IsCacheInvalid)
        {
            if (updateFinishCallback != null)
            {
                updateFinishCallback(null);    
            }

            return false;
        }

        // Cleared before the request so that a single forced refresh triggers exactly one fetch.
        ForceUpdate = false;
        FetchFriendsFromServer(response =>
        {
            List<FriendBundleData> extractedFriends = response != null ? new List<FriendBundleData>(response.Values) : new List<FriendBundleData>();
            // The stored value 2 suppresses the popup logic. Any other value, including the
            // default 0 when nothing is stored, lets friends with a platform id mark the popup for
            // display.
            if (ControllerContainer.SocialData.IsAchievementServiceActive() &&
                DIContainer.StorageService.GetInt("HasDisplayedIncentivePopup", 0) != 2)
            {
                // Only accepted friends with a non-empty GamecenterId take part; when there are
                // none, the popup state stays as it was.
                List<FriendBundleData> friendsWithGamecenterId = extractedFriends.FindAll(friend => friend.FriendStatus == FriendStatus.Friend && !string.IsNullOrEmpty(friend.GamecenterId));
                if (friendsWithGamecenterId.Count>0)
                {
                    bool isFriend = false;
                    foreach (FriendBundleData friendData in friendsWithGamecenterId)
                    {
                        // Stops at the first server friend who also appears in the platform
                        // service's friend list. If none match, isFriend ends as false.
                        isFriend = null != DIContainer.AchievementService.GetFriends().Find(user => user.id == friendData.GamecenterId);
                        if (isFriend)
                            break;
                    }
                    m_incentivePopupData.m_shouldDisplay = true;
                    m_incentivePopupData.m_hasInvited = true;
                    // Keeps a true value from an earlier call, so one earlier match is enough for
                    // the popup to treat the player as having a platform friend.
                    if (!m_incentivePopupData.m_IsFriend)
                        m_incentivePopupData.m_IsFriend = isFriend;
                }
            }
            if (updateFinishCallback != null)
            {
                updateFinishCallback(extractedFriends);
            }
        }, FriendStatus.Friend);

        return true;
    }

    /// <summary>
    /// Reads the popup state without clearing it. When the popup is not shown, finishCallback runs
    /// at once so the caller's flow goes on either way.
    /// </summary>
    public void DisplayIncentivePopup(Action finishCallback)
    {
        // The popup is never shown on Android, even if the state says it should be.
        if (m_incentivePopupData.m_shouldDisplay && Application.platform != RuntimePlatform.Android)
        {
            DIContainer.PopupService.DisplayIncentivePopup(m_incentivePopupData.m_IsFriend, m_incentivePopupData.m_hasInvited, finishCallback, false);
        }
        else if (finishCallback != null)
        {
            finishCallback();
        }
    }
    

    /// <summary>
    /// Example: with a cooldown of 3600 seconds and a friend last used 1000 seconds ago, 1000 &lt;
    /// 3600 gives true. A friend last used 4000 seconds ago gives false.
    /// </summary>
    public bool IsFriendOnCooldown(long lastUsedCharacterTimestamp){
        long elapsedSeconds = DIContainer.TimingService.GetCurrentTimestamp() - lastUsedCharacterTimestamp;
        // When the balancing entry is missing, the reactivation time is 0, so the result is true
        // only for timestamps in the future.
        return elapsedSeconds < GetFriendReactivationTime();
    }

    public long GetFriendReactivationTime()
    {
        // Defaults to 0, meaning no cooldown, when "BattleFriendsCooldown" is absent. The
        // configured number is cast to long.
        long reactivationTime = 0;
        GlobalBalancingData globalBalancingData;
        if (DIContainer.BalancingProvider.TryGetBalancingData("BattleFriendsCooldown", out globalBalancingData))
        {
            reactivationTime = (long)globalBalancingData.NumberValue;
        }
        return reactivationTime;
    }

    /// <summary>
    /// Builds the text as name, localized level label and level number, joined by single spaces.
    /// </summary>
    public string GetCharacterInfoString(FriendBundleData friendData)
    {
        string characterName = DIContainer.Character.GetLocalizedCharacterame(friendData.CharacterBundle.Character.CharacterId);
        string characterLevel = DIContainer.LocaService.Tr("txt_level ");
        string result = string.Format("{0} {1} {2}", characterName, characterLevel, friendData.CharacterBundle.Character.Level);
        return result;
    }

    /// <summary>
    /// Takes a snapshot of each selected ally's reputation for the battle result scene first, then
    /// adds the reputation loot to those allies. The snapshot must come before the additions, or
    /// the scene would see the new values as the pre-battle ones.
    /// </summary>
    public void AddLocalReputationToSelectedAllies()
    {
        BattleResultUIScene battleResultUIScene = m_root.Registry.GetMonoBehaviour<BattleResultUIScene>();
        // The snapshot array matches SelectedAllies index for index; a null ally slot keeps the
        // default 0.
        if (battleResultUIScene != null)
        {
            battleResultUIScene.m_PreBattleEndFriendReputations = new int[m_root.Gamestate.SelectedAllies.Length];
            for (int i = 0; i < m_root.Gamestate.SelectedAllies.Length; i++)
            {
                if (m_root.Gamestate.SelectedAllies[i] != null)
                {
                    battleResultUIScene.m_PreBattleEndFriendReputations[i] = m_root.Gamestate.SelectedAllies[i].Reputation;
                }
            }
        }

        // No reputation changes when there is no loot or no selected ally; the error is logged and
        // the method returns.
        if (m_root.Gamestate.CurrentStageLoot == null || m_root.Gamestate.SelectedAllies == null || m_root.Gamestate.SelectedAllies.Length < 1)
        {
            DebugLog.Error("Can't update local friend reputation, because CurrentStageLoot or SelectedAllies are null.");
            return;
        }

        // A loot entry whose Subtype is FriendReputation uses its Id as the receiving account id.
        // Several such entries for one account add up; for example, values 5 and 3 raise
        // reputation 40 to 48.
        for (int i = 0; i < m_root.Gamestate.CurrentStageLoot.Count; i++)
        {
            if (m_root.Gamestate.CurrentStageLoot[i].Subtype == (int)LootSubType.FriendReputation)
            {
                for (int j = 0; j < m_root.Gamestate.SelectedAllies.Length; j++)
                {
                    if (m_root.Gamestate.SelectedAllies[j] == null)
                    {
                        continue;
                    }
                    if (m_root.Gamestate.SelectedAllies[j].CharacterBundle.AccountId == m_root.Gamestate.CurrentStageLoot[i].Id)
                    {
                        // Changes only the local copy in the game state; nothing here sends the
                        // change to the server.
                        m_root.Gamestate.SelectedAllies[j].Reputation += m_root.Gamestate.CurrentStageLoot[i].Value;
                    }
                }
            }
        }
    }
    
     /// <summary>
     /// Moves the request to the accepted list in the local cache, then may show the incentive
     /// popup right away. Expects the friend cache to exist, since it is used without a null check.
     /// </summary>
     public void AcceptFriendRequest(FriendBundleData friendData)
    {
        m_friendDataCache.UpdateFriendType(friendData, FriendStatus.Friend);

        if (ControllerContainer.SocialData.IsAchievementServiceActive())
        {
            if (DIContainer.AchievementService.IsSignedIn)
            {
                // The popup is triggered here only while signed in to the achievement service and
                // when the new friend has a platform id. m_hasInvited = false tells it the request
                // came from the other player.
                if(friendData != null && !string.IsNullOrEmpty(friendData.GamecenterId))
                {
                    m_incentivePopupData.m_shouldDisplay = true;
                    m_incentivePopupData.m_hasInvited = false;
                    // The platform friend list is only searched while m_IsFriend is still false.
                    if (!m_incentivePopupData.m_IsFriend)
                        m_incentivePopupData.m_IsFriend = null != DIContainer.AchievementService.GetFriends().Find(user => user.id == friendData.GamecenterId);
                    ControllerContainer.FriendData.DisplayIncentivePopup(null);
                }
            }
        }
    }

       /// <summary>
       /// Declining and withdrawing a request both set the entry to FriendStatus.Empty in the local
       /// cache.
       /// </summary>
       public void DeclineFriendRequest(FriendBundleData friendData)
    {
        m_friendDataCache.UpdateFriendType(friendData, FriendStatus.Empty);
    }

    public void RemoveSentFriendRequest(FriendBundleData friendData)
    {
        m_friendDataCache.UpdateFriendType(friendData, FriendStatus.Empty);
    }
    
    /// <summary>
    /// False when no friends fetch has completed yet, without starting one.
    /// </summary>
    public bool HasIncomingRequests()
    {
        if (m_friendDataCache == null)
        {
            return false;
        }

        Dictionary<string, FriendBundleData> incomingRequests = m_friendDataCache.GetFriendList(FriendStatus.IncomingRequest, false);
        return incomingRequests != null && incomingRequests.Count > 0;
    }
    
    public bool CanSendKeys()
    {
        if (m_friendDataCache == null)
        {
            return false;
        }

        // Uses the same GetFriendList call as GetSpecificFriendlist, with true as the second
        // argument, while HasIncomingRequests passes false.
        Dictionary<string, FriendBundleData> friends = m_friendDataCache.GetFriendList(FriendStatus.Friend, true);
        
        if (friends == null || friends.Count == 0)
        {
            return false;
        }

        List<FriendBundleData> friendsList = new List<FriendBundleData>(friends.Values);
        
        GlobalBalancingData globalBalancingData;
        if (DIContainer.BalancingProvider.TryGetBalancingData("SendResourcesTimeout", out globalBalancingData))
        {
            long currentTime = DIContainer.TimingService.GetCurrentTimestamp();
            // The newest send time that still allows a key. Example: now 10000 and a timeout of
            // 3600 give 6400, so a friend last sent a key at 5000 qualifies and one at 7000 does
            // not.
            float compareValue = currentTime - globalBalancingData.NumberValue;
            // One eligible friend is enough to return true. If "SendResourcesTimeout" is absent,
            // the method returns false.
            FriendBundleData friend = friendsList.Find(friendDataCollection => friendDataCollection.LastKeySendTimestamp < compareValue);
            return (friend != null);
        }
        
        return false;
    }

    /// <summary>
    /// Requires a loaded friend cache with at least one friend, the "AskStaminaTimeout" balancing
    /// entry, and an earlier ask whose timeout has expired.
    /// </summary>
    public bool CanRequestStamina()
    {
        if (m_friendDataCache == null)
        {
            return false;
        }

        Dictionary<string, FriendBundleData> friends = m_friendDataCache.GetFriendList(FriendStatus.Friend, true);
        
        if (friends == null || friends.Count == 0)
        {
            return false;
        }

        GlobalBalancingData globalBalancingData;
        if (DIContainer.BalancingProvider.TryGetBalancingData("AskStaminaTimeout", out globalBalancingData))
        {
            long lastAskStaminaTimestamp = ControllerContainer.Account.SocialRequestData.LastAskStaminaTimestamp;
            // A timestamp of 0, meaning no ask has been recorded, makes the result false.
            return  lastAskStaminaTimestamp > 0 && DIContainer.TimingHelper.IsExpired(lastAskStaminaTimestamp, (long)globalBalancingData.NumberValue);
        }
        
        return false;
    }
    
    /// <summary>
    /// Moves a suggested or social-network friend into the outgoing request list. The passed object
    /// itself is changed and then added to the friend cache.
    /// </summary>
    public void InviteFriend(FriendBundleData friendData, bool isSuggested)
    {
        if (isSuggested)
        {
            RemoveSuggestedFriend(friendData);
        }
        else if(m_socialFriendDataCache != null)
        {
            m_socialFriendDataCache.RemoveFriendData(friendData, false);
        }
        
        // The status must be set before adding to the cache, because the friend cache groups its
        // entries by FriendStatus.
        friendData.FriendStatus = FriendStatus.OutgoingRequest;
        
        if (m_friendDataCache != null)
        {
            m_friendDataCache.AddFriendDatasToCache(new List<FriendBundleData>{friendData}, false);
        }
    }
    
    /// <summary>
    /// Passes straight to the friend cache, which must already exist.
    /// </summary>
    public void RemoveFriendData(FriendBundleData friendData, bool invalidateCache)
    {
        m_friendDataCache.RemoveFriendData(friendData, invalidateCache);
    }

    /// <summary>
    /// Gets the accepted friendlist from the FriendDataCache.
    /// Fetches it from server if it's not existent yet.
    /// </summary>
    /// <returns> Returns true if the friendlist had to be fetched from server. </returns>
    public bool GetAcceptedFriendlist(Action<Dictionary<string, FriendBundleData>> gotListCallback)
    {
        return GetSpecificFriendlist(gotListCallback, FriendStatus.Friend);
    }

    /// <summary>
    /// Coroutine that loads server suggestions first and then the accepted friends, waiting on each
    /// through the isLoading flag. It then hands the callback one list ordered as: up to two top
    /// picks from the friend list, then the server suggestions, then the remaining friends.
    /// </summary>
    public IEnumerator GetAllySelectionFriendlist(int allyAmount, Action<List<FriendBundleData>> gotListCallback)
    {
        List<FriendBundleData> suggestedFriendsFromFriendlist = null;
        List<FriendBundleData> suggestedFriendsFromServer = null;
        List<FriendBundleData> friendsFromFriendlist = null;
        bool isLoading = true;
        // If the suggested cache answers right away, the callback has already cleared isLoading
        // before the wait loop, so no frame is yielded.
        bool isLoadingNeccessaryForSuggested = GetSpecificFriendlist(suggestedFriends =>
        {
            suggestedFriendsFromServer = suggestedFriends !=null ? new List<FriendBundleData>(suggestedFriends.Values) : new List<FriendBundleData>();
            isLoading = false;            
        }, FriendStatus.Suggested, allyAmount);

        // The spinner is shown only when a server request is actually pending.
        if (isLoadingNeccessaryForSuggested)
        {
            m_uiRoot.ShowUIElement("Element_LoadingSpinner");
        }
        
        while (isLoading)
        {
            yield return null;
        }
        // Reset before the second request; its callback sets the flag to false again when the
        // accepted list arrives.
        isLoading = true;
        
        bool isLoadingNeccessaryForFriends = GetAcceptedFriendlist(friendlist =>
        {
            if (friendlist != null)
            {
                friendsFromFriendlist = new List<FriendBundleData>(friendlist.Values);
                // Removes the chosen top picks from friendsFromFriendlist so they are not listed
                // twice.
                SortAndSplitFriendlistForAllySelection(friendsFromFriendlist, out suggestedFriendsFromFriendlist);
            }
            isLoading = false;                        
        });

        // Shown only if the first step did not already show the spinner, so it is never shown
        // twice.
        if (!isLoadingNeccessaryForSuggested && isLoadingNeccessaryForFriends)
        {
            m_uiRoot.ShowUIElement("Element_LoadingSpinner");
        }
        
        while (isLoading)
        {
            yield return null;
        }

        // Hidden in every case, including when neither request needed the server.
        m_root.HideLoadingSpinner();
        
        List<FriendBundleData> sortedFriendList = new List<FriendBundleData>();

        // Each group is sorted with CompareAlliesByCP on its own. Because the top picks are sorted
        // again, their delta-based order from SortAndSplitFriendlistForAllySelection is replaced
        // by combat power order.
        if (suggestedFriendsFromFriendlist != null && suggestedFriendsFromFriendlist.Count>0)
        {
            suggestedFriendsFromFriendlist.Sort(CompareAlliesByCP);
            sortedFriendList.AddRange(suggestedFriendsFromFriendlist);
        }
        
        if (suggestedFriendsFromServer != null && suggestedFriendsFromServer.Count > 0)
        {
            suggestedFriendsFromServer.Sort(CompareAlliesByCP);
            sortedFriendList.AddRange(suggestedFriendsFromServer);
        }
        
        if (friendsFromFriendlist != null && friendsFromFriendlist.Count > 0)
        {
            friendsFromFriendlist.Sort(CompareAlliesByCP);
            sortedFriendList.AddRange(friendsFromFriendlist);
        }
        
        if (gotListCallback != null)
        {
            gotListCallback(sortedFriendList);
        }
    }

    /// <summary>
    /// Ignores null. Otherwise it expects the suggested cache to exist.
    /// </summary>
    public void RemoveSuggestedFriend(FriendBundleData suggestedFriend)
    {
        if (suggestedFriend == null)
        {
            return;
        }
        
        m_suggestedFriendDataCache.RemoveFriendData(suggestedFriend);
    }

    public bool GetIncomingFriendRequests(Action<Dictionary<string, FriendBundleData>> gotListCallback)
    {
        return GetSpecificFriendlist(gotListCallback, FriendStatus.IncomingRequest);
    }
    
    /// <summary>
    /// Gets the friendlist of sent friend requests.
    /// </summary>
    /// <returns> Returns true if the friendlist had to be fetched from the server. </returns>
    public bool GetSentFriendRequests(Action<Dictionary<string, FriendBundleData>> gotListCallback)
    {
        return GetSpecificFriendlist(gotListCallback, FriendStatus.OutgoingRequest);
    }

    /// <summary>
    /// Returns 0 when the cache has no list for that status. The cache itself must not be null.
    /// </summary>
    public int GetFriendCount(FriendStatus friendType)
    {
        Dictionary<string, FriendBundleData> friendList = m_friendDataCache.GetFriendList(friendType, true);
        return friendList != null ? friendList.Count : 0;
    }
    
    /// <summary>
    /// Gets the facebook friends to invite to the game.
    /// </summary>
    /// <returns> Returns true if the facebook friends had to be fetched from server / facebook. </returns>
    public bool GetInvitableSocialFriends(Action<List<SocialFriendBundleData>> finishCallback)
    {
        // Answers right away, filtered against known friends, when the social cache is usable.
        if (!IsSocialCacheInvalid)
        {
            if (finishCallback != null)
            {
                finishCallback(GetFilteredInvitableFriends());
            }
            
            return false;
        }
        
        // Created before the plugin update so the callbacks below always have a cache to write
        // into.
        if (m_socialFriendDataCache == null)
        {
            m_socialFriendDataCache = new SocialFriendDataCache();
        }
        
        // The return value comes from the social cache's plugin update. The callback decides
        // whether a server lookup of facebook ids is also needed before finishCallback runs.
        return m_socialFriendDataCache.UpdateFriendsFromPlugin(() =>
        {
            if (!m_socialFriendDataCache.IsFriendDataUpdateNecessary())
            {
                if (finishCallback != null)
                {
                    finishCallback(GetFilteredInvitableFriends());
                }

                return;
            }

            List<string> facebookIdsToUpdate = m_socialFriendDataCache.GetFacebookIdsToUpdate();

            // With nothing to look up, the refresh time is stamped after the callback so the cache
            // counts as fresh without a server request.
            if (facebookIdsToUpdate.Count == 0)
            {
                if (finishCallback != null)
                {
                    finishCallback(GetFilteredInvitableFriends());
                }

                m_socialFriendDataCache.UpdateLastCacheRefresh();
                return;
            }
            
            // Found players are added to the social cache. The callback runs even when the
            // response is null, with whatever the cache already holds.
            DIContainer.SACWebClient.FindFacebookFriends(delegate(FindFacebookFriendsResponseDto response)
            {
                if (response != null && response.FacebookFriends != null)
                {
                    m_socialFriendDataCache.AddFriendDataToCache(new List<FriendBundleData>(response.FacebookFriends.Values));
                }

                if (finishCallback != null)
                {
                    finishCallback(GetFilteredInvitableFriends());
                }
            }, facebookIdsToUpdate);

        });       
    }

    /// <summary>
    /// Builds "&lt;localized last online&gt;: " plus one time unit, picking the largest whole unit.
    /// Returns an empty string for null input.
    /// </summary>
    public string GetLastOnlineStateString(FriendBundleData friendBundleData)
    {
        if (friendBundleData == null)
        {
            return string.Empty;
        }

        long seconds = friendBundleData.LastOnlineTimestamp;
        string result = DIContainer.LocaService.Tr("menu_friendlist_txt_lastonline") + ": ";

        TimeSpan timeSinceLastOnline = TimeSpan.FromSeconds(DIContainer.TimingService.GetCurrentTimestamp() - seconds);

        string loaKeyUi;
        int integerToReplaceInTranslation;
        // Examples: 45 days shows the "more than" text with 30; exactly 30 days shows 30 days; 2
        // days 5 hours shows 2 days; 3 hours 20 minutes shows 3 hours; 40 minutes shows 40
        // minutes.
        if (timeSinceLastOnline.Days > 30)
        {
            loaKeyUi = "menu_friendlist_txt_morethanxdays";
            integerToReplaceInTranslation = 30;

        }
        else if (timeSinceLastOnline.Days > 0)
        {
            loaKeyUi = "pvp_battle_report_result_match_time_days";
            integerToReplaceInTranslation = timeSinceLastOnline.Days;
        }
        else if (timeSinceLastOnline.Hours > 0)
        {
            loaKeyUi = "pvp_battle_report_result_match_time_hours";
            integerToReplaceInTranslation = timeSinceLastOnline.Hours;
        }
        else
        {
            loaKeyUi = "pvp_battle_report_result_match_time_minutes";
            integerToReplaceInTranslation = timeSinceLastOnline.Minutes;
        }

        result += string.Format(DIContainer.LocaService.Tr(loaKeyUi), integerToReplaceInTranslation);
        return result;
    }

    /// <summary>
    /// Returns the social-network friends minus anyone already a friend or in a pending request,
    /// matched by FacebookId. Expects both the friend cache and the social cache to exist.
    /// </summary>
    private List<SocialFriendBundleData> GetFilteredInvitableFriends()
    {
        List<FriendBundleData> currentFriends = new List<FriendBundleData>();
        
        Dictionary<string, FriendBundleData> friendlist = m_friendDataCache.GetFriendList(FriendStatus.Friend, false);
        if (friendlist != null && friendlist.Count > 0)
        {
            currentFriends.AddRange(friendlist.Values);
        }

        Dictionary<string, FriendBundleData> incomingFriendRequests = m_friendDataCache.GetFriendList(FriendStatus.IncomingRequest, false);
        if (incomingFriendRequests != null && incomingFriendRequests.Count > 0)
        {
            currentFriends.AddRange(incomingFriendRequests.Values);
        }

        Dictionary<string, FriendBundleData> outgoingFriendRequests = m_friendDataCache.GetFriendList(FriendStatus.OutgoingRequest, false);
        if (outgoingFriendRequests != null && outgoingFriendRequests.Count > 0)
        {
            currentFriends.AddRange(outgoingFriendRequests.Values);
        }

        // Gathers the facebook ids of all accepted, incoming and outgoing entries so each social
        // entry needs only one set lookup.
        HashSet<long> facebookFriendDatas = new HashSet<long>();
        foreach (FriendBundleData friendData in currentFriends)
        {
            if (!facebookFriendDatas.Contains(friendData.FacebookId))
            {
                facebookFriendDatas.Add(friendData.FacebookId);
            }
        }
        
        // A null result from the social cache becomes an empty list, so the caller always gets a
        // list.
        List<SocialFriendBundleData> facebookFriendList = m_socialFriendDataCache.GetAllSocialFriendData() ?? new List<SocialFriendBundleData>();

        if (facebookFriendDatas.Count > 0)
        {
            // Walks backwards so that RemoveAt does not shift entries that have not been checked
            // yet.
            for (int i = facebookFriendList.Count-1; i >= 0; i--)
            {
                if (facebookFriendDatas.Contains(facebookFriendList[i].FacebookId))
                {
                    facebookFriendList.RemoveAt(i);
                }
            }
        }
        
        return facebookFriendList;
    }

    /// <summary>
    /// Suggested friends live in their own cache, and every other status uses the shared friend
    /// cache. Returns true when a server fetch was started; otherwise the callback has already run
    /// before this method returns.
    /// </summary>
    private bool GetSpecificFriendlist(Action<Dictionary<string, FriendBundleData>> gotFriendlistCallback, FriendStatus friendType, int suggestedFriendAmount = 0)
    {
        // A missing cache triggers a fetch that builds the cache as well as returning the list.
        if ((friendType == FriendStatus.Suggested && m_suggestedFriendDataCache == null) ||
           (friendType != FriendStatus.Suggested && m_friendDataCache == null))
        {
            FetchFriendsFromServer(gotFriendlistCallback, friendType);
            return true;
        }

        // A null list means the cache cannot answer for this status, which is also handled by
        // fetching.
        Dictionary<string, FriendBundleData> friendData = friendType == FriendStatus.Suggested ? m_suggestedFriendDataCache.GetSuggestedFriends(suggestedFriendAmount, true) : m_friendDataCache.GetFriendList(friendType, true);

        if (friendData == null)
        {
            FetchFriendsFromServer(gotFriendlistCallback, friendType);
            return true;
        }

        gotFriendlistCallback(friendData);
        return false;
    }

    /// <summary>
    /// Rebuilds the matching cache from the server response and then returns the list for
    /// friendTypeToReturn. Even a null response leaves a new, empty cache with its refresh time
    /// stamped, so later lookups do not fetch again until it expires.
    /// </summary>
    private void FetchFriendsFromServer(Action<Dictionary<string, FriendBundleData>> gotFriendlistCallback, FriendStatus friendTypeToReturn)
    {
        if (friendTypeToReturn == FriendStatus.Suggested)
        {
            // The player's own combat power is sent with the request.
            DIContainer.SACWebClient.GetSuggestedFriends(delegate(GetSuggestedFriendsResponseDto response)
            {
                m_suggestedFriendDataCache = new SuggestedFriendDataCache();
                if (response != null && response.SuggestedFriends != null)
                {
                    m_suggestedFriendDataCache.RefreshSuggestedFriends(response.SuggestedFriends);
                }
                else
                {
                    m_suggestedFriendDataCache.UpdateLastCacheRefresh();
                }
                
                if (gotFriendlistCallback != null)
                {
                    // Reads suggestions from the new cache with a count of 4, not the
                    // suggestedFriendAmount given to GetSpecificFriendlist.
                    gotFriendlistCallback(m_suggestedFriendDataCache.GetSuggestedFriends(4, true));
                }
            }, m_root.Character.GetCombatPower());
        }
        else
        {
            DIContainer.SACWebClient.GetFriends(delegate(GetFriendsResponseDto response)
            {
                m_friendDataCache = new FriendDataCache();
                if (response != null)
                {
                    // The referral counter on the account is updated from every non-null response,
                    // even one without a friend list.
                    ControllerContainer.Account.m_NumberOfFriendReferalCodesUsed = response.NumberOfFriendReferalCodesUsed;
                }
                if (response != null && response.Friends != null)
                {
                    m_friendDataCache.AddFriendDatasToCache(response.Friends, true);
                }
                else
                {
                    m_friendDataCache.UpdateLastCacheRefresh();
                }
                
                // FriendStatus.Empty, which UpdateContent never passes but other callers may,
                // gives the callback null instead of a list.
                Dictionary<string, FriendBundleData> responseData = friendTypeToReturn != FriendStatus.Empty ? m_friendDataCache.GetFriendList(friendTypeToReturn, true) : null;
                if (gotFriendlistCallback != null)
                {
                    gotFriendlistCallback(responseData);
                }

            });                                
        }
    }

    /// <summary>
    /// Moves up to two allies who are off cooldown from listToSort into suggestedList, choosing
    /// those closest by the configured sorting mode. If the balancing entry is missing, both lists
    /// are left as they are.
    /// </summary>
    private void SortAndSplitFriendlistForAllySelection(List<FriendBundleData> listToSort, out List<FriendBundleData> suggestedList)
    {
        suggestedList = new List<FriendBundleData>();
        
        GlobalBalancingData globalBalancingData;
        if (!DIContainer.BalancingProvider.TryGetBalancingData("AllySelectionSortingMode", out globalBalancingData))
        {
            DebugLog.Error(GetType(), "GlobalBalancingData with NameId: AllySelectionSortingMode not found!");
            return;
        }
        
        // Throws if the configured text is not one of the enum names.
        AllySelectionSortingMode allySelectionSortingMode = (AllySelectionSortingMode)Enum.Parse(typeof(AllySelectionSortingMode), globalBalancingData.StringValue);

        List<KeyValuePair<int, FriendBundleData>> sortingDeltas = new List<KeyValuePair<int, FriendBundleData>>();
        
        foreach (FriendBundleData friendData in listToSort)
        {
            int sortingDeltaValue = GetSortingDeltaValue(friendData, allySelectionSortingMode);
            sortingDeltas.Add(new KeyValuePair<int, FriendBundleData>(sortingDeltaValue, friendData));
        }
        
        // false sorts before true, so friends off cooldown come first, and within each group the
        // smaller delta comes first.
        sortingDeltas.Sort((friendData1, friendData2) =>
        {
            int cooldownCompareResult = IsFriendOnCooldown(friendData1.Value.LastUsedCharacterTimestamp).CompareTo(IsFriendOnCooldown(friendData2.Value.LastUsedCharacterTimestamp));
            return cooldownCompareResult != 0 ? cooldownCompareResult : friendData1.Key.CompareTo(friendData2.Key);
        });

        // Only the first two sorted entries are checked. Because off-cooldown entries sort first,
        // fewer than two picks happen only when fewer than two friends are off cooldown.
        for (int i = 0; i < 2; i++)
        {
            if (i >= sortingDeltas.Count)
            {
                break;
            }

            FriendBundleData fb = sortingDeltas[i].Value;
            if (!IsFriendOnCooldown(fb.LastUsedCharacterTimestamp))
            {
                suggestedList.Add(fb);
            }
        }
        
        // Removal happens after the loop so that listToSort is not changed while the picks are
        // chosen.
        foreach (FriendBundleData fd in suggestedList)
        {
            listToSort.Remove(fd);
        }
    }

    /// <summary>
    /// Smaller values rank higher in the ally sort.
    /// </summary>
    private int GetSortingDeltaValue(FriendBundleData friendData, AllySelectionSortingMode allySelectionSortingMode)
    {
        int sortingDeltaValue = 0;
        switch (allySelectionSortingMode)
        {
            case AllySelectionSortingMode.CombatPower:
                // Distance in combat power. Example: own 1200 and friend 1000 give 200.
                sortingDeltaValue = Mathf.Abs(m_root.Character.GetCombatPower() - friendData.CharacterBundle.Character.CombatPower);
                break;
            
            case AllySelectionSortingMode.FriendshipLevel:
                // Higher reputation gives a smaller value. Example: reputation 900 gives 100 and
                // ranks above reputation 300, which gives 700.
                sortingDeltaValue = 1000 - friendData.Reputation;
                break;
            
            case AllySelectionSortingMode.Level:
                // Distance in level. Example: own level 20 and friend level 25 give 5.
                sortingDeltaValue = Mathf.Abs(m_root.Character.GetCurrentLevel() - friendData.CharacterBundle.Character.Level);
                break;
        }

        return sortingDeltaValue;
    }

    /// <summary>
    /// A null left entry sorts first and a null right entry sorts last. Entries with an empty
    /// GamecenterId come before those with one.
    /// </summary>
    private int CompareAlliesByCP(FriendBundleData left, FriendBundleData right)
    {
        if(left == null)
        {
            return -1;
        }

        if(right == null)
        {
            return 1;
        }
        
        if (!string.IsNullOrEmpty(left.GamecenterId) && string.IsNullOrEmpty(right.GamecenterId))
        {
            return 1;
        }
        if (!string.IsNullOrEmpty(right.GamecenterId) && string.IsNullOrEmpty(left.GamecenterId))
        {
            return -1;
        }

        int cp = left.CharacterBundle.Character.CombatPower;

        // Compares right against left, so the order is descending by combat power. Example: left
        // 500 and right 800 give a positive result, which puts the 800 entry first.
        return right.CharacterBundle.Character.CombatPower.CompareTo(cp);
    }
}
