/*
 * Caches friend bundles in one dictionary per friend status, each keyed by the account id of the
 * friend's character bundle. Adding entries fills in missing equipment dictionaries and rebuilds
 * the character inventory from its blob before storing, and by default refreshes the base class's
 * expiry time. Reads return null once the cache has expired, unless the caller skips that check.
 * Moving a friend to another status removes it from the old bucket before changing its status, so
 * the status field on the object decides which bucket later lookups use.
 */
using System.Collections.Generic;
using SAC.Shared.Enums;
using SAC.Shared.Models;

public class FriendDataCache : DataCacheBase
{
    private Dictionary<FriendStatus, Dictionary<string, FriendBundleData>> m_cachedData;

    public FriendDataCache() : base(300)
    {
        // Every enum value gets an empty bucket up front, so a lookup by any defined status finds
        // a dictionary; only an undefined status value misses, and the methods below then skip or
        // return.
        m_cachedData = new Dictionary<FriendStatus, Dictionary<string, FriendBundleData>>();
        foreach (FriendStatus friendStatus in System.Enum.GetValues(typeof(FriendStatus)))
            m_cachedData[friendStatus] = new Dictionary<string, FriendBundleData>();
    }

    public void AddFriendDatasToCache(List<FriendBundleData> friendDatas, bool updateCacheExpiration = true)
    {
        foreach(var t in friendDatas)
        {
            Dictionary<string, FriendBundleData> friendDataDict;
            if(!m_cachedData.TryGetValue(t.FriendStatus, out friendDataDict))
                continue;
            
            // A later bundle for the same account replaces the earlier one, so adding an
            // overlapping friend list overwrites entries instead of throwing.
            if(friendDataDict.ContainsKey(t.CharacterBundle.AccountId))
                friendDataDict[t.CharacterBundle.AccountId] = t;
            else
                friendDataDict.Add(t.CharacterBundle.AccountId, t);
            
            // Null equipment dictionaries are replaced with empty ones on the cached object
            // itself, so code reading cached friends gets empty dictionaries there instead of
            // null.
            if(t.CharacterBundle.Character.EquippedItems == null)
                t.CharacterBundle.Character.EquippedItems = new Dictionary<InventorySubType, string>();

            if(t.CharacterBundle.Character.EquippedSkills == null)
                t.CharacterBundle.Character.EquippedSkills = new Dictionary<SkillSlot, string>();

            if(t.CharacterBundle.Character.EquippedSpirits == null)
                t.CharacterBundle.Character.EquippedSpirits = new Dictionary<SpiritSlot, string>();

            // The inventory is rebuilt from the blob on every add, overwriting any list already
            // set on the character.
            t.CharacterBundle.Character.Inventory = DIContainer.InventoryBlobHelper.ToInventoryList(t.CharacterBundle.InventoryBlob);
        }

        if(updateCacheExpiration)
            UpdateLastCacheRefresh();
    }

    public Dictionary<string, FriendBundleData> GetFriendList(FriendStatus friendType, bool checkExpiration = true)
    {
        // An expired cache returns null, the same result as a missing bucket, so null can mean
        // either case; otherwise the live dictionary is returned and any change the caller makes
        // alters the cache.
        if(checkExpiration && IsCacheExpired())
            return null;

        Dictionary<string, FriendBundleData> friendDataDict;
        
        return m_cachedData.TryGetValue(friendType, out friendDataDict) ? friendDataDict : null;
    }

    public void RemoveFriendData(FriendBundleData friendData, bool invalidateCache)
    {
        Dictionary<string, FriendBundleData> friendDataDict;
        // The bucket is chosen by the status stored on the passed object, so the entry is only
        // found if that status still matches the bucket it was added to.
        if(!m_cachedData.TryGetValue(friendData.FriendStatus, out friendDataDict))
            return;

        friendDataDict.Remove(friendData.CharacterBundle.AccountId);

        if(invalidateCache)
            InvalidateCache();
    }

    public void UpdateFriendType(FriendBundleData friendData, FriendStatus switchToType)
    {
        Dictionary<string, FriendBundleData> friendDataDict;
        if(!m_cachedData.TryGetValue(friendData.FriendStatus, out friendDataDict))
            return;
        
        // The entry is removed from the old bucket before the status changes, because the old
        // status is needed to find it. If the new bucket already holds this account id, the
        // existing entry stays and the passed object ends up in neither bucket.
        friendDataDict.Remove(friendData.CharacterBundle.AccountId);
        
        friendData.FriendStatus = switchToType;

        Dictionary<string, FriendBundleData> updateDict;
        if(!m_cachedData.TryGetValue(friendData.FriendStatus, out updateDict))
            return;

        if(updateDict.ContainsKey(friendData.CharacterBundle.AccountId))
            return;
        
        updateDict.Add(friendData.CharacterBundle.AccountId, friendData);
    }
}
