/*
 * Popup that refills stamina for gold. Awake reads the stamina cap from balancing data.
 * RefillStamina checks the player's gold and stamina currency entries and sends a two-entry change
 * list to the web client. On a response it updates inventory and character, closes the popup and
 * refreshes stamina.
 */
using System;
using System.Collections.Generic;
using SAC.Shared;
using SAC.Shared.DTO;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using Chimera.UI;
using UnityEngine;
using Balancing = SAC.Shared.BalancingData;

public class StaminaPopupUIScene : BaseUIScene
{
    /// <summary>
    /// Fixed refill price in gold; nothing in this class changes it.
    /// </summary>
    private int m_staminaRefillCost = 100;
    private int m_staminaCap;

    protected override void Awake()
    {
        base.Awake();

        // Without a Root the cap stays 0.
        if (m_root != null)
        {
            Balancing.GlobalBalancingData globalBalancingData = DIContainer.BalancingProvider.GetBalancingData<Balancing.GlobalBalancingData>("StaminaCap");
            m_staminaCap = (int) globalBalancingData.NumberValue;
        }
    }

    public void RefillStamina()
    {
        List<InventoryData> allCurrencies = m_root.Inventory.GetInventoryByType(InventoryType.Currency);
        InventoryData goldData = allCurrencies.Find(inventoryData => inventoryData.Subtype == (int)InventorySubType.Gold);
        InventoryData staminaData = allCurrencies.Find(inventoryData => inventoryData.Subtype == (int)InventorySubType.Stamina);

        if (goldData == null)
        {
            DebugLog.Error(GetType(), "Couldn't find gold in inventory data!");
            return;
        }

        if (staminaData == null)
        {
            DebugLog.Error(GetType(), "Couldn't find stamina in inventory data!");
            return;
        }

        // With too little gold the call ends silently, with no message.
        if (goldData.Value < m_staminaRefillCost)
        {
            return;
        }

        // The found entries are overwritten, and the currency list is reused to hold only these
        // two: gold with the negative cost, e.g. -100, and stamina with the cap.
        goldData.Value = -m_staminaRefillCost;
        staminaData.Value = m_staminaCap;
        allCurrencies.Clear();
        allCurrencies.Add(goldData);
        allCurrencies.Add(staminaData);

        m_uiRoot.ShowUIElement("Element_LoadingSpinner");
        DIContainer.SACWebClient.AddLootToInventory(response =>
            {
                // The spinner is hidden whether or not a response arrived; on a null response only
                // an error is logged and the popup stays open.
                m_root.HideLoadingSpinner();
                if (response != null)
                {
                    List<InventoryData> responseInventory = response.InventoryBlob != null ? DIContainer.InventoryBlobHelper.ToInventoryList(response.InventoryBlob) : null;

                    if (responseInventory != null)
                    {
                        DebugLog.Log(GetType(), "Inventory with Loot Count:" + responseInventory.Count);
                        // The inventory is replaced only when the response carries an inventory
                        // blob.
                        m_root.Inventory.ReceiveInitialUpdate(responseInventory, true);
                    }

                    if (response.Character != null)
                    {
                        m_root.Character.UpdateCharacterData(response.Character, false);
                    }

                    CloseStaminaUI();
                    m_root.Stamina.FetchUpdateFromCharacter();
                }
                else
                {
                    DebugLog.Error(GetType(), "Inventory with Loot is null !");
                }
            },
            m_root.Character.GetFullCharacterData().CharacterId, allCurrencies);
    }

    public void CloseStaminaUI()
    {
        m_uiRoot.RemoveUiState();
    }
}
