/*
 * Keeps a persistent queue of pending item operations for the current account and character,
 * stored as JSON under one storage key. Initialize must run first: it sets the storage service and
 * logger, maps operation types to private handlers, and reloads any saved queue. Public operation
 * methods call EnqueueAction, which uses CheckQueueType to start a fresh queue whenever the queue
 * type changes, then appends the element and rewrites the whole backup. ClearQueue drops both the
 * in-memory copy and the stored key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Chimera.Library.Components.Interfaces;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using SAC.Shared.Enums;
using SAC.Shared.Models;

public class OperationBackupService
{
    /// <summary>
    /// Storage key shared by saving, loading and clearing.
    /// </summary>
    private const string OperationBackupName = "OperationBackup";

    /// <summary>
    /// Available operation types to store.
    /// </summary>
    public enum OperationType
    {
        /// <summary>
        /// Newtonsoft writes enums as integers unless configured otherwise, so stored backups
        /// depend on this member order.
        /// </summary>
        None,
        EquipOrUnequip,
        Unequip
    }

    /// <summary>
    /// The storage content. Used for unmarshalling json.
    /// </summary>
    [System.Serializable]
    class OperationBackupData
    {
        [System.Serializable]
        public class OperationQueueElement
        {
            public OperationType OperationType { get; set; }
            public string OperationParameter { get; set; }
        }

        public string AccountId { get; set; }
        public string CharacterId { get; set; }
        public OperationQueueType OperationQueueType { get; set; }

        /// <summary>
        /// Serialized as a JSON array in enqueue order and read back into a queue, so the order
        /// survives a reload.
        /// </summary>
        public Queue<OperationQueueElement> OperationQueue { get; set; }
    }

    /// <summary>
    /// Only EquipOrUnequip gets a handler, which is registered in Initialize.
    /// </summary>
    private Dictionary<OperationType, Action<InventoryData>> m_operationMapping;
    private OperationBackupData m_backupData;

    private IStorageService m_storageService;
    private ILogger m_logger;

    public OperationBackupService()
    {
    }

    private Root m_root
    {
        // Read on every access, so this always uses the current Root instance.
        get { return Root.Instance; }
    }
	    
    public OperationBackupService Initialize(IStorageService storageService, ILogger logger)
    {
        m_storageService = storageService;
        m_logger = logger;
        
        m_operationMapping = new Dictionary<OperationType, Action<InventoryData>>
        {
            {OperationType.EquipOrUnequip, this.PrivateEquipOrUnequipItem}
        };

        // Runs after the mapping is built. With no stored backup, m_backupData keeps its previous
        // value, which is null on the first call.
        LoadBackupData();

        // Returned so the call can be chained after construction.
        return this;
    }

    /// <summary>
    /// Clear current queue and backup data.
    /// </summary>
    public void ClearQueue()
    {
        m_logger.Log(GetType(), "Clearing operation backup data.");

        m_backupData = null;
        m_storageService.DeleteKey(OperationBackupName);
    }

    /// <summary>
    /// Processes the queued actions, invoking the attached functions by the stored parameters.
    /// </summary>
    public void ProcessBackup(Action finishCallback)
    {
        m_logger.Log(GetType(), "Processing operation backup data.");
    }

    //
    // OPERATIONS
    //

    /// <summary>
    /// Triggers the equip / unequip operation of a character item.
    /// </summary>
    /// <param name="inventoryData">The item's inventory data to equip</param>
    public void EquipOrUnequipItem(InventoryData inventoryData)
    {
        // Queued under the inventory queue type, with the item's Id stored as the parameter rather
        // than the whole item.
        EnqueueAction(OperationQueueType.Inventory, OperationType.EquipOrUnequip, inventoryData.Id);
    }

    //
    // PRIVATE OPERATIONS
    //

    private void PrivateEquipOrUnequipItem(InventoryData inventoryData)
    {
        m_logger.Log(GetType(), "Internal equipping/unequipping an item.");

        // Acts as a toggle: an equipped item is removed through its subtype slot, and any other
        // item is equipped.
        var isItemEquipped = m_root.Character.IsItemEquipped(inventoryData);
        if (isItemEquipped)
        {
            InventorySubType inventorySubType = (InventorySubType)inventoryData.Subtype;
            m_root.Character.UnequipItem(inventorySubType);
        }
        else
        {
            m_root.Character.EquipItem(inventoryData, false);
        }
    }

    //
    // PRIVATE FUNCTIONS
    //

    private void CheckQueueType(OperationQueueType queueType)
    {
        // If none, clear the current queue.
        if (queueType == OperationQueueType.None)
        {
            ClearQueue();
            return;
        }

        // If recreation of the backup is required.
        if (m_backupData == null || m_backupData.OperationQueueType != queueType)
        {
            m_logger.Log(GetType(), "Reinitializing operation backup data.");   

            m_backupData = new OperationBackupData
            {
                AccountId = ControllerContainer.Account.GetAccountId(),
                CharacterId = m_root.Character.GetCharacterName(),
                OperationQueueType = queueType,
                OperationQueue = new Queue<OperationBackupData.OperationQueueElement>()
            };
        }
    }

    private void EnqueueAction(OperationQueueType operationQueueType, OperationType operationType, string operationParameter)
    {
        CheckQueueType(operationQueueType);

        // This is null here only after a None queue type, which CheckQueueType turned into a
        // clear.
        if (m_backupData == null || operationType == OperationType.None)
        {
            return;
        }

        m_logger.Log(GetType(), "Enqueuing operation: " + operationType);
        m_backupData.OperationQueue.Enqueue(new OperationBackupData.OperationQueueElement 
            { 
                OperationType = operationType,
                OperationParameter = operationParameter
            });

        // Every enqueue rewrites the full serialized backup, not just the new element.
        SaveBackupData();
    }

    private void SaveBackupData()
    {
        string serializedOperationData = Newtonsoft.Json.JsonConvert.SerializeObject(m_backupData);
        if (serializedOperationData != null && !string.IsNullOrEmpty(serializedOperationData))
        {
            m_logger.Log(GetType(), "Data to save: " + serializedOperationData);
            m_storageService.SetString(OperationBackupName, serializedOperationData);
        }
    }

    private void LoadBackupData()
    {
        string serializedData = m_storageService.GetString(OperationBackupName, string.Empty);
        if (string.IsNullOrEmpty(serializedData))
        {
            m_logger.Log(GetType(), "No action backup found!");    
            return;
        }

        m_logger.Log(GetType(), "Operation data backup read: " + serializedData );

        // Malformed JSON makes JsonConvert throw, and nothing here catches it, so the exception
        // propagates out of Initialize.
        var deserializedData = Newtonsoft.Json.JsonConvert.DeserializeObject<OperationBackupData>(serializedData);
        if (deserializedData == null)
        {
            m_logger.Log(GetType(), "Couldn't deserialize operation backup.");
            m_backupData = null;
            return;
        }

        m_backupData = deserializedData; 
    }
}
