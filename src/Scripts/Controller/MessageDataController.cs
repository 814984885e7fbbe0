/*
 * Caches the current character's message list and refreshes it from the web client when nothing is
 * cached, when ForceUpdate is set, or when the cache has expired. UpdateContent either hands back
 * the cached list straight away or fetches it, stores the reply, stamps the refresh time and then
 * calls back. ReadMessages opens a set of messages on the server and applies any inventory that
 * comes back; for request messages it also gives stamina to their senders.
 * IsNewMessageContentAvailable reads the same cached list and flag, so its answer depends on
 * UpdateContent having filled the list.
 */
using System.Collections.Generic;
using SAC.Shared.DTO;
using SAC.Shared.Models;

// ReSharper disable once CheckNamespace
public class MessageDataController
{
    //Because the data also needed in different class via Root instance we deliver the data itself instead of the request
    private List<MessageData> m_messages;

    /// <summary>
    /// Built with 60 * 3 = 180 as its lifetime argument; IsCacheExpired and UpdateLastCacheRefresh
    /// are the only calls made on it here.
    /// </summary>
    private DataCacheBase m_dataCacheBase = new DataCacheBase(60 * 3);

    /// <summary>
    /// While true, the next UpdateContent fetches regardless of the cache, and
    /// IsNewMessageContentAvailable reports new content.
    /// </summary>
    public bool ForceUpdate { get; set; }

    private Root m_root
    {
        get { return Root.Instance; }
    }

    /// <summary>
    /// Returns false and calls back synchronously when the cached list is served; returns true when
    /// a fetch was started, and the callback then runs from the reply.
    /// </summary>
    public bool UpdateContent(System.Action<List<MessageData>> finishCallback)
    {
        if (m_messages != null && !ForceUpdate && !m_dataCacheBase.IsCacheExpired())
        {
            if (finishCallback != null)
            {
                finishCallback(m_messages);
            }

            return false;
        }

        // Cleared when the request is sent rather than when it succeeds, so one set of the flag
        // causes exactly one forced fetch.
        ForceUpdate = false;
        // Messages are requested by the current character's name taken from Root.
        DIContainer.SACWebClient.FetchMessages(dto =>
            {
                if (dto != null && dto.Messages != null)
                {
                    m_messages = dto.Messages;
                }
                else
                {
                    // A null reply or null list becomes an empty list, so m_messages is non-null
                    // after any reply and is served from cache until the cache expires.
                    m_messages = new List<MessageData>();
                }

                m_dataCacheBase.UpdateLastCacheRefresh();

                if (finishCallback != null)
                {
                    finishCallback(m_messages);
                }
            }, m_root.Character.GetCharacterName());

        return true;
    }

    /// <summary>
    /// Only General and Requests invoke finishCallback; any other category completes without
    /// calling it.
    /// </summary>
    public void ReadMessages(string characterId, List<MessageData> messages, System.Action finishCallback, MessageUiState category)
    {
        List<string> messageIds = new List<string>();
        foreach (var message in messages)
        {
            messageIds.Add(message.MessageId);
        }

        DIContainer.SACWebClient.OpenMessages(dto =>
            {
                // Inventory is replaced and stamina refetched only when the reply carries an
                // inventory blob; the category handling below runs even for a null reply.
                if (dto != null && dto.InventoryBlob != null)
                {
                    var inventory = DIContainer.InventoryBlobHelper.ToInventoryList(dto.InventoryBlob);
                    if (inventory != null)
                    {
                        Root.Instance.Inventory.ReceiveInitialUpdate(inventory, false);
                    }

                    Root.Instance.Stamina.FetchUpdateFromCharacter();
                }
                switch (category)
                {
                    case MessageUiState.General:
                    {
                        if (finishCallback != null)
                        {
                            finishCallback();
                        }
                        break;
                    }
                    case MessageUiState.Requests:
                    {
                        var senderIds = new List<string>();
                        foreach (var message in messages)
                        {
                            senderIds.Add(message.SenderId);
                        }
                        // Each message's SenderId is sent, duplicates included; for requests the
                        // callback waits for this second call.
                        DIContainer.SACWebClient.GiveStamina(response =>
                        {
                            if (finishCallback != null)
                                finishCallback();
                            }, senderIds);
                        break;
                    }
                }
            }, characterId, messageIds.ToArray());
    }

    /// <summary>
    /// ForceUpdate wins first; a list that was never fetched reports false, otherwise any unread
    /// message reports true.
    /// </summary>
    public bool IsNewMessageContentAvailable()
    {
        if (ForceUpdate)
        {
            return true;
        }
        if (m_messages == null)
        {
            return false;
        }

        foreach (var message in m_messages)
        {
            if (!message.IsRead)
            {
                return true;
            }
        }
        return false;
    }
}
