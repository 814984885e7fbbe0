/*
 * Keeps a cache of friends keyed by Facebook id and fills it in two stages.
 * UpdateFriendsFromPlugin asks the Facebook service for friends playing the app, then syncs the
 * cached set: it adds new ids and drops ids that no longer appear. Entries added that way have no
 * FriendData, and a missing FriendData is what GetFacebookIdsToUpdate and
 * IsFriendDataUpdateNecessary look for. AddFriendDataToCache then attaches game data to those ids,
 * discards any entry still without data and records the refresh time. Expiry and invalidation come
 * from DataCacheBase, and GetAllSocialFriendData yields null once the cache counts as expired.
 */
using System.Collections.Generic;
using System.Globalization;
using Facebook.Unity;
using SAC.Shared.Models;
using SAC.Shared.Enums;
using UnityEngine;

/// <summary>
/// Per-friend record; FriendData stays null until AddFriendDataToCache fills it, and a null
/// FriendData marks the entry as still waiting for game data.
/// </summary>
public class SocialFriendBundleData
{
    public long FacebookId { get; set; }
    public string FriendName { get; set; }
    public FriendBundleData FriendData { get; set; }
    public SocialType FriendType { get; set; }
    public Texture2D FriendAvatar { get; set; }
}


/// <summary>
/// Entries live in m_cachedData and are handed out by reference, so a caller changing a returned
/// SocialFriendBundleData changes the cached entry too.
/// </summary>
public class SocialFriendDataCache : DataCacheBase
{
    /**************************** Private Members *****************************/

    private Dictionary<long, SocialFriendBundleData> m_cachedData = null;

    /**************************** Constructor *********************************/

    public SocialFriendDataCache() : base(300)
    {
        m_cachedData = new Dictionary<long, SocialFriendBundleData>();
    }

    /**************************** Facebook *********************************/

    /**
     * Calls the returnFunc when the data is complete.  If this returns false, returnFunc was already called.
     */
    #region Facebook

    public bool UpdateFriendsFromPlugin(System.Action updateFinishCallback)
    {
        // Both branches call updateFinishCallback once: here after the asynchronous friend query
        // has been processed, below right away when there is no Facebook login.
        if (ControllerContainer.SocialData.IsLoggedInWithFacebook(true))
        {
            DIContainer.FacebookService.GetFriendsPlayingApp(result =>
                {
                    // The finish callback runs whether or not the result passed validation,
                    // because GotFriendsPlayingAppCallback simply returns on bad input.
                    GotFriendsPlayingAppCallback(result);
                    
                    if (updateFinishCallback != null)
                    {
                        updateFinishCallback();
                    }
                }
            );

            return true;
        }

        if (updateFinishCallback != null)
        {
            updateFinishCallback();
        }

        return false;
    }

    /// <summary>
    /// Syncs the cached id set with the friend list in the Graph result. Existing ids get their
    /// name refreshed, new ids are added without FriendData, and ids absent from the result are
    /// removed. Only an addition calls InvalidateCache; name updates and removals leave the cache
    /// state as it was.
    /// </summary>
    private void GotFriendsPlayingAppCallback<TGraphResult>(TGraphResult result) where TGraphResult : Facebook.Unity.IGraphResult
    {
        object tempVar;
        List<object> friendResults;

        // Check the important bits
        if (result.Equals(null) ||
            result.ResultDictionary == null ||
            !result.ResultDictionary.TryGetValue("data", out tempVar) ||
            (friendResults = tempVar as List<object>) == null)
        {
            // On a malformed result the cache is left untouched, including entries for people who
            // may no longer be friends.
            DebugLog.Error(GetType(), "Parameter check failed. Didn't get valid data from facebook service!");
            return;
        }

        // Get old cached facebook IDs so we know which ones disappeared
        var oldIds = new HashSet<long>(m_cachedData.Keys);
        // oldIds is a copy taken before the loop, so ids added below are never candidates for
        // removal; newIds collects only entries that parsed fully.
        var newIds = new HashSet<long>();

        // Update friend cache
        foreach (var dict in friendResults)
        {
            var friend = dict as Dictionary<string, object>;
            if (friend == null)
            {
                continue;
            }

            string id, name;
            long fbId;
            // An entry whose id is missing or not a valid long, or that lacks a name, is skipped
            // and never reaches newIds. A previously cached friend with such an entry is therefore
            // deleted by the removal pass.
            if (Utilities.TryGetValue(friend, "id", out id) &&
                long.TryParse(id, out fbId) &&
                Utilities.TryGetValue(friend, "name", out name))
            {
                SocialFriendBundleData socialFriendBundleData;

                // Update cached values if already added
                if (m_cachedData.TryGetValue(fbId, out socialFriendBundleData))
                {
                    // FriendData, FriendType and FriendAvatar are kept; only the identity fields
                    // are rewritten.
                    socialFriendBundleData.FacebookId = fbId;
                    socialFriendBundleData.FriendName = name;
                }
                // Add new values if not yet cached
                else
                {
                    m_cachedData.Add(fbId, new SocialFriendBundleData()
                    {
                        FacebookId = fbId,
                        FriendName = name,
                        FriendType = SocialType.Facebook
                    });

                    InvalidateCache();
                }

                // Keep track of cached IDs so we know which ones disappeared
                newIds.Add(fbId);
            }
        }

        // Check for IDs that are no longer in the friend list and delete their data.
        foreach (long id in oldIds)
        {
            // The loop walks the oldIds copy rather than m_cachedData, which is what allows
            // removing from the dictionary inside it.
            if (!newIds.Contains(id))
            {
                m_cachedData.Remove(id);
            }
        }
    }
    #endregion

    /**************************** Friend Update  *********************************/

    public void AddFriendDataToCache(List<FriendBundleData> friendDatas)
    {
        // Only ids already cached by the Facebook step are accepted; data for any other id is
        // logged and dropped.
        foreach (FriendBundleData friendData in friendDatas)
        {
            if (m_cachedData.ContainsKey(friendData.FacebookId))
            {
                m_cachedData[friendData.FacebookId].FriendData = friendData;

                // These null checks run on friendData after it has been stored, and the cache
                // entry references that same object, so the entry sees non-null equipment
                // dictionaries.
                if (friendData.CharacterBundle.Character.EquippedItems == null)
                {
                    friendData.CharacterBundle.Character.EquippedItems = new Dictionary<InventorySubType, string>();
                }

                if (friendData.CharacterBundle.Character.EquippedSkills == null)
                {
                    friendData.CharacterBundle.Character.EquippedSkills = new Dictionary<SkillSlot, string>();
                }

                if (friendData.CharacterBundle.Character.EquippedSpirits == null)
                {
                    friendData.CharacterBundle.Character.EquippedSpirits = new Dictionary<SpiritSlot, string>();
                }

                // Inventory is rebuilt from InventoryBlob on every call, replacing whatever list
                // the character held.
                friendData.CharacterBundle.Character.Inventory = DIContainer.InventoryBlobHelper.ToInventoryList(friendData.CharacterBundle.InventoryBlob);
            }
            else
            {
                DebugLog.Error(GetType(), "Got social friend data for a player that is not a social friend!");
            }
        }

        //Delete un-updated friend entries
        List<SocialFriendBundleData> socialFriendBundleDatas = new List<SocialFriendBundleData>(m_cachedData.Values);
        // The values are copied into a separate list first, because removing from m_cachedData
        // while enumerating its Values would break that enumeration. Any friend the server sent no
        // data for is dropped here.
        List<SocialFriendBundleData> unupdatedFriendDatas = socialFriendBundleDatas.FindAll(socialFriendData => socialFriendData.FriendData == null);

        foreach (SocialFriendBundleData unupdateSocialFriend in unupdatedFriendDatas)
        {
            m_cachedData.Remove(unupdateSocialFriend.FacebookId);
        }

        // The refresh time is recorded even when friendDatas was empty; in that case every entry
        // without FriendData has just been removed.
        UpdateLastCacheRefresh();
    }

    /// <summary>
    /// True as soon as one entry still has no FriendData; an empty cache gives false.
    /// </summary>
    public bool IsFriendDataUpdateNecessary()
    {
        foreach (var entry in m_cachedData)
        {
            if (entry.Value.FriendData == null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the ids of entries still lacking FriendData as strings; InvariantCulture keeps the
    /// number's text independent of the device culture.
    /// </summary>
    public List<string> GetFacebookIdsToUpdate()
    {
        var facebookIdsToUpdate = new List<string>();

        foreach (var entry in m_cachedData)
        {
            if (entry.Value.FriendData == null)
            {
                facebookIdsToUpdate.Add(entry.Key.ToString(CultureInfo.InvariantCulture));
            }
        }

        return facebookIdsToUpdate;
    }

    /// <summary>
    /// Returns null, not an empty list, once DataCacheBase reports expiry; otherwise a new list
    /// holding the cached objects themselves.
    /// </summary>
    public List<SocialFriendBundleData> GetAllSocialFriendData()
    {
        if (IsCacheExpired())
        {
            return null;
        }

        return new List<SocialFriendBundleData>(m_cachedData.Values);
    }

    /// <summary>
    /// Removing an id that isn't cached has no effect; invalidateCache lets the caller decide
    /// whether InvalidateCache is called as well.
    /// </summary>
    public void RemoveFriendData(FriendBundleData friendData, bool invalidateCache)
    {
        m_cachedData.Remove(friendData.FacebookId);

        if (invalidateCache)
        {
            InvalidateCache();
        }
    }
}
