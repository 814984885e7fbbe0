/*
 * Holds inventory entries keyed by id and lets the client apply local adds, changes and removes
 * before the server confirms them. ApplyTempUpdate edits m_content at once and records adds and
 * changes in two pending maps. The next UpdateContent checks those against the server's full set,
 * drops or overwrites entries the server disagrees with, and then merges in the remaining server
 * entries. HasUnwitnessedContent is raised when the server set brings a different count or a new
 * id, and it is only ever set to true here. Clear nulls the content, so the next UpdateContent
 * adopts the server set as it stands.
 */
using System;
using System.Collections.Generic;
using SAC.Shared.Models;
using Chimera.Library.Components.Interfaces;

// this class will help manage verifcation response
public class InventoryContainer
{
    private ILogger m_logger = null;
    public bool HasUnwitnessedContent = false;
    /// <summary>
    /// Becomes null after Clear until the next UpdateContent; the getters below read it directly,
    /// so they need content to be set.
    /// </summary>
    private Dictionary<string, InventoryData> m_content = new Dictionary<string, InventoryData>();

    /// <summary>
    /// Pending local edits awaiting server confirmation; a change to an id still pending as an add
    /// is not recorded separately.
    /// </summary>
    private Dictionary<string, InventoryData> m_unverifiedAdds = new Dictionary<string, InventoryData>();
    private Dictionary<string, InventoryData> m_unverifiedChanges = new Dictionary<string, InventoryData>();

    public InventoryContainer(ILogger logger)
    {
        m_logger = logger;
    }

    public void UpdateContent(List<InventoryData> newContentSet, bool isInventoryInitialized, bool clearContainer = false)
    {
        var updateData = new Dictionary<string, InventoryData>();
        foreach (var data in newContentSet)
        {
            // With a repeated id, the first entry is kept and later ones are only logged.
            if (updateData.ContainsKey(data.Id))
            {
                LogError("Update data contains doubled inventory id: " + data.Id);
            }
            else
            {
                updateData.Add(data.Id, data);
            }
        }

        // The count check uses the content from before Clear or merging, so it compares the server
        // set with what the client held.
        if (isInventoryInitialized && m_content != null && m_content.Count != updateData.Count)
        {
            HasUnwitnessedContent = true;
        }

        if (clearContainer)
            Clear();

        if (m_content == null)
        {
            m_content = updateData;
        }
        else
        {

            // A confirmed add stays as it is and is taken out of updateData so the final merge
            // skips it; a missing or unequal add is removed from the content.
            foreach (var ident in m_unverifiedAdds.Keys)
            {
                if (!updateData.ContainsKey(ident))
                {
                    LogError("Removing inventory ident that has not been verified by server!");
                    m_content.Remove(ident);
                }
                else
                {
                    var serverData = updateData[ident];
                    updateData.Remove(ident);
                    if (!serverData.Equals(m_unverifiedAdds[ident]))
                    {
                        LogError("Removing inventory ident that has not been verified by server!");
                        m_content.Remove(ident);
                    }
                }
            }
            m_unverifiedAdds.Clear();

            foreach (var ident in m_unverifiedChanges.Keys)
            {
                if (!updateData.ContainsKey(ident))
                {
                    LogError("Changed inventory ident exists that doesn't exist on the server!");
                    m_content.Remove(ident);
                }
                else
                {
                    var serverData = updateData[ident];
                    updateData.Remove(ident);
                    // A change whose id was later removed locally stays removed, even though the
                    // server still has it.
                    if (m_content.ContainsKey(ident))
                    {
                        if (!m_content[ident].Equals(serverData))
                        {
                            LogError("Changed inventory ident that doesn't exist on the server!");
                            m_content[ident] = serverData;
                        }
                    }
                }
            }
            m_unverifiedChanges.Clear();

            // Remaining server entries overwrite local ones; an id the client lacked raises
            // HasUnwitnessedContent, which also happens for ids removed locally, since removes are
            // not tracked.
            foreach (var newData in updateData.Values)
            {
                if (!m_content.ContainsKey(newData.Id))
                    HasUnwitnessedContent = true;
                m_content[newData.Id] = newData;
            }
        }
    }

    public void ApplyTempUpdate(ContentUpdateType updateType, string dataIdent, InventoryData newInventoryData = null)
    {
        if(m_content == null)
        {
            LogError("Trying to apply updates before content has been initialized!");
            return;
        }

        switch (updateType)
        {
            case ContentUpdateType.Add:
                if (!m_content.ContainsKey(dataIdent))
                {
                    m_content.Add(dataIdent, newInventoryData);
                    // The same object goes into both maps, and its equality with the server copy
                    // decides in UpdateContent whether it survives.
                    m_unverifiedAdds.Add(dataIdent, newInventoryData);
                }
                else
                    LogError("Can't add inventory data -> ident already exists!");

                break;
            case ContentUpdateType.Change:
                if (m_content.ContainsKey(dataIdent))
                {
                    m_content[dataIdent] = newInventoryData;
                    if (!m_unverifiedAdds.ContainsKey(dataIdent))
                    {
                        if (!m_unverifiedChanges.ContainsKey(dataIdent))
                            m_unverifiedChanges.Add(dataIdent, newInventoryData);
                        else
                            m_unverifiedChanges[dataIdent] = newInventoryData;
                    }
                }
                else
                    LogError("Can't change inventory data -> ident doesn't exist!");

                break;
            case ContentUpdateType.Remove:
                // Removes are not recorded as pending, so the next server update puts the entry
                // back if the server still has it.
                if (!m_content.Remove(dataIdent))
                    LogError("Can't remove inventory data -> ident doesn't exists!");
                break;
        }
    }

    public List<InventoryData> GetFullInventoryData()
    {
        // Returns a new list on each call, so callers may alter it without changing the container;
        // the entries themselves are shared.
        return new List<InventoryData>(m_content.Values);
    }


    public InventoryData GetInventory(string inventoryID)
    {
        InventoryData data = null;

        m_content.TryGetValue(inventoryID, out data);

        return data;
    }

    public int GetInventoryCount()
    {
        return m_content.Count;
    }

    public void Clear()
    {
        m_content = null;

        // The pending maps are emptied too, so an update after Clear does no reconciliation.
        m_unverifiedAdds.Clear();
        m_unverifiedChanges.Clear();
    }

    private void LogError(string message)
    {
        // Without a logger, errors are dropped silently.
        if (m_logger == null)
            return;

        m_logger.Error(this.GetType() + ": " + message);
    }
}
