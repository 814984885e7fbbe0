/*
 * Caches suggested friends keyed by account id on top of DataCacheBase, which supplies expiry and
 * invalidation. RefreshSuggestedFriends replaces the whole map. It keeps the first entry per
 * account id, fills null equipment dictionaries, and decodes each inventory blob before recording
 * the refresh time. Readers get a new dictionary, or null when the cache is expired or missing.
 * Fewer than four entries marks the cache as needing an update, and a removal that drops it below
 * four invalidates it.
 */
using System.Collections.Generic;
using Chimera.Library.Components.DotNet;
using SAC.Shared.Enums;
using SAC.Shared.Models;

public class SuggestedFriendDataCache : DataCacheBase
{
    private Dictionary<string, FriendBundleData> m_cachedData;


    public SuggestedFriendDataCache() : base(300)
    {
        this.m_cachedData = new Dictionary<string, FriendBundleData>();
    }
	
    public bool IsUpdateNecessary
    {
        // Same threshold of four that RemoveFriendData uses to invalidate.
        get { return this.m_cachedData.Count < 4; }
    }

    public void RefreshSuggestedFriends(List<FriendBundleData> friendDatas)
    {
        this.m_cachedData = new Dictionary<string, FriendBundleData>();
        foreach (FriendBundleData friendBundleData in friendDatas)
        {
            // The first entry per AccountId wins; later duplicates are ignored and not normalized.
            if (!this.m_cachedData.ContainsKey(friendBundleData.CharacterBundle.AccountId))
            {
                this.m_cachedData.Add(friendBundleData.CharacterBundle.AccountId, friendBundleData);

                if (friendBundleData.CharacterBundle.Character.EquippedItems == null)
                {
                    friendBundleData.CharacterBundle.Character.EquippedItems = new Dictionary<InventorySubType, string>();
                }

                if (friendBundleData.CharacterBundle.Character.EquippedSkills == null)
                {
                    friendBundleData.CharacterBundle.Character.EquippedSkills = new Dictionary<SkillSlot, string>();
                }

                if (friendBundleData.CharacterBundle.Character.EquippedSpirits == null)
                {
                    friendBundleData.CharacterBundle.Character.EquippedSpirits = new Dictionary<SpiritSlot, string>();
                }

                // Each cached character's inventory is rebuilt from its inventory blob.
                friendBundleData.CharacterBundle.Character.Inventory = DIContainer.InventoryBlobHelper.ToInventoryList(friendBundleData.CharacterBundle.InventoryBlob);
            }
        }

        this.UpdateLastCacheRefresh();
    }

    public Dictionary<string, FriendBundleData> GetSuggestedFriends(int friendAmount, bool checkExpiration = true)
    {
        // && binds tighter than ||, so this returns null when the cache is expired and expiry is
        // checked, or when there is no data; passing false for checkExpiration returns stale data.
        if (this.IsCacheExpired() && checkExpiration || this.m_cachedData == null)
        {
            return null;
        }

        // Too few friends is only logged; all cached friends are returned, not trimmed to
        // friendAmount.
        if (this.m_cachedData.Count < friendAmount)
        {
            DebugLog.Error("Amount of suggested friends from the server is lower then the requested amount!");
        }


        List<FriendBundleData> suggestedFriends = new List<FriendBundleData>(this.m_cachedData.Values);
        // A new dictionary, so adding or removing keys in the result leaves the cache unchanged.
        Dictionary<string, FriendBundleData> suggestedFriendDictionary = new Dictionary<string, FriendBundleData>();
        for (int friendIndex = 0; friendIndex < suggestedFriends.Count; friendIndex++)
        {
            suggestedFriendDictionary.Add(suggestedFriends[friendIndex].CharacterBundle.AccountId, suggestedFriends[friendIndex]);
        }


        return suggestedFriendDictionary;
    }

    public void RemoveFriendData(FriendBundleData friendData)
    {
        // Only a removal that actually happened can invalidate: with 4 entries, removing one
        // leaves 3, which invalidates the cache and makes IsUpdateNecessary true.
        if (this.m_cachedData.Remove(friendData.CharacterBundle.AccountId))
        {
            if (this.m_cachedData.Count < 4)
            {
                this.InvalidateCache();
            }
        }
    }
}
