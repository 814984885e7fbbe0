/*
 * Keeps, for each screen type, the list of idents a character has already seen, backed by a JSON
 * string in the storage service. InitializeAttentionDataCache must run first: it builds the
 * storage key from character name and account id and loads any stored map into the cache. The add
 * and set methods change the in-memory map and write the whole map back as JSON when something
 * changed. GetWitnessedIdentsForScreenType reads only the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SAC.Shared.DTO;
using SAC.Shared.Models;
using UnityEngine;

public class AttentionDataController
{
    /// <summary>
    /// Set when an add changes the map and cleared by each save, so a batch of adds can write once
    /// at the end.
    /// </summary>
    private bool m_cacheIsDirty;
    private CharacterController m_characterController;
    private AccountController m_accountController;
    private Dictionary<AttentionDataType, List<string>> m_cachedAttentionData = new Dictionary<AttentionDataType, List<string>>();
    private string m_attentionDataKey;

    public void InitializeAttentionDataCache(CharacterController characterController, AccountController accountController)
    {
        m_characterController = characterController;
        m_accountController = accountController;
        // One key per character and account, so different characters keep separate seen lists.
        m_attentionDataKey = String.Format( "AttentionData_{0}_{1}", m_characterController.GetCharacterName(), m_accountController.GetAccountId() );

        string serializedAttentionData = DIContainer.StorageService.GetString( m_attentionDataKey );
        if ( !string.IsNullOrEmpty( serializedAttentionData ) )
        {
            // Replaces the empty default map; when nothing is stored the default stays.
            m_cachedAttentionData = JsonConvert.DeserializeObject<Dictionary<AttentionDataType, List<string>>>( serializedAttentionData );
        }
    }
    
    private void SaveAttentionDataCacheToStorage()
    {
        m_cacheIsDirty = false;
        string serializedMessageData = string.Empty;

        // A null or empty map writes nothing, so the previously stored string stays in storage.
        if (m_cachedAttentionData != null && m_cachedAttentionData.Count > 0)
        {
            serializedMessageData = JsonConvert.SerializeObject(m_cachedAttentionData);
        }

        if (!string.IsNullOrEmpty(serializedMessageData))
        {
            DIContainer.StorageService.SetString(m_attentionDataKey, serializedMessageData);
        }
    }

    public List<string> GetWitnessedIdentsForScreenType(AttentionDataType attentionDataType)
    {
        List<string> witnessedIdents;
        m_cachedAttentionData.TryGetValue( attentionDataType, out witnessedIdents );
        // An unknown type yields a fresh empty list instead of null; for a known type the cached
        // list itself is returned, so changing it changes the cache.
        return witnessedIdents ?? new List<string>();
    }

    private void AddWitnessedIdent(AttentionDataType attentionDataType, string witnessedIdent, bool forceSaveCachedData = true)
    {
        if (m_cachedAttentionData.ContainsKey(attentionDataType))
        {
            // Duplicates are skipped and don't mark the cache dirty.
            if (!m_cachedAttentionData[attentionDataType].Contains(witnessedIdent))
            {
                m_cachedAttentionData[attentionDataType].Add(witnessedIdent);
                m_cacheIsDirty = true;
            }
            
        }
        else
        {
            m_cachedAttentionData.Add(attentionDataType, new List<string> {witnessedIdent});
            m_cacheIsDirty = true;
        }

        // Only a forced call saves; dirty state from unforced calls carries over to the next
        // forced one.
        if (m_cacheIsDirty && forceSaveCachedData)
        {
            SaveAttentionDataCacheToStorage();
        }
    }

    public void AddWitnessedIdents(AttentionDataType attentionDataType, List<string> witnessedIdents)
    {
        for (int i = 0; i < witnessedIdents.Count; i++)
        {
            // Only the last item forces a save: for three idents the calls pass false, false,
            // true, and one write covers every new ident because the dirty flag survives the
            // earlier calls.
            AddWitnessedIdent(attentionDataType, witnessedIdents[i], i == witnessedIdents.Count - 1);
        }
    }

    public void SetWitnessedIdent(AttentionDataType attentionDataType, string witnessedIdents)
    {
        if (m_cachedAttentionData.ContainsKey(attentionDataType))
        {
            // Dropping the entry first makes the new value replace the old list instead of being
            // merged into it.
            m_cachedAttentionData.Remove(attentionDataType);
        }
        AddWitnessedIdent(attentionDataType, witnessedIdents);
    }

    public void SetWitnessedIdents(AttentionDataType attentionDataType, List<string> witnessedIdents)
    {
        if (m_cachedAttentionData.ContainsKey(attentionDataType))
        {
            m_cachedAttentionData.Remove(attentionDataType);
        }
        AddWitnessedIdents(attentionDataType, witnessedIdents);
    }

}
