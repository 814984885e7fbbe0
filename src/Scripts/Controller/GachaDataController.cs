/*
 * Works out which gacha chest entry is active for each of the bronze, silver and gold chest types,
 * and whether any of them can currently be opened for free. GetCurrentGachaChestIds splits the
 * gacha balancing list by chest type. For each type it keeps the entries whose requirement the
 * character and inventory fulfil, and picks the one with the smallest Priority.
 * AreFreeTriesAvailable pairs those picks with the gacha timers on the shared Root instance,
 * matching both chest type and inventory subtype. It returns true as soon as a matching timer has
 * a positive currency value.
 */
using System;
using System.Collections.Generic;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;

public class GachaDataController
{
    public bool AreFreeTriesAvailable()
    {
        GachaBalancingData[] currentGachaIds = GetCurrentGachaChestIds();

        foreach (KeyValuePair<InventorySubType, Root.TimerTypeData> timerType in m_root.GachaTimerDictionary)
        {
            for (int i = 0; i < currentGachaIds.Length; i++)
            {
                // A slot is null when no entry of that chest type had its requirement fulfilled.
                if (currentGachaIds[i] == null)
                {
                    continue;
                }
                // The plain timer and the _Ad timer of a tier both map to the same chest type, so
                // either one can match the chest.
                bool matchingChestType = currentGachaIds[i].ChestType == GetChestTypeFromTimerType(timerType.Value.TimerType);
                // The timer's subtype matches if it is one of the chest's cost keys, or if it is
                // the subtype the chest accepts for ads.
                bool matchingInventorySubType = currentGachaIds[i].Cost.ContainsKey(timerType.Key) || currentGachaIds[i].ValidAdSubType == timerType.Key;

                // A matching timer whose currency value is 0 does not count, and the search goes
                // on to the next pair.
                if (matchingChestType && matchingInventorySubType && timerType.Value.CurrencyTimer.GetCurrentCurrencyValue() > 0)
                {
                    return true;
                }
            }
        }
        return false;
    }

    ChestType GetChestTypeFromTimerType(TimerType timerType)
    {
        // Timer types not listed fall back to Quest. GetCurrentGachaChestIds only returns Bronze,
        // Silver and Gold entries, so a Quest result never matches.
        ChestType result = ChestType.Quest;
        switch (timerType)
        {
            case TimerType.Activity_Chest_Bronze:
                result = ChestType.Bronze;
                break;
            case TimerType.Activity_Chest_Bronze_Ad:
                result = ChestType.Bronze;
                break;
            case TimerType.Activity_Chest_Silver:
                result = ChestType.Silver;
                break;
            case TimerType.Activity_Chest_Silver_Ad:
                result = ChestType.Silver;
                break;
            case TimerType.Activity_Chest_Gold:
                result = ChestType.Gold;
                break;
            case TimerType.Activity_Chest_Gold_Ad:
                result = ChestType.Gold;
                break;
        }

        return result;
    }

    public GachaBalancingData[] GetCurrentGachaChestIds()
    {
        // There are three slots, one per chest type added to the dictionary below.
        GachaBalancingData[] currentGachaChestIds = new GachaBalancingData[3];

        List<GachaBalancingData> gachaBalancings = DIContainer.BalancingProvider.GetBalancingDataProvider<GachaBalancingData>().GetBalancingDataList();
        Dictionary<ChestType, List<GachaBalancingData>> chestBalancings = new Dictionary<ChestType, List<GachaBalancingData>>()
        {
            {ChestType.Bronze, gachaBalancings.FindAll(gachaBalancing => gachaBalancing.ChestType == ChestType.Bronze)},
            {ChestType.Silver, gachaBalancings.FindAll(gachaBalancing => gachaBalancing.ChestType == ChestType.Silver)},
            {ChestType.Gold, gachaBalancings.FindAll(gachaBalancing => gachaBalancing.ChestType == ChestType.Gold)}
        };

        int outputIndex = 0;
        foreach (KeyValuePair<ChestType, List<GachaBalancingData>> chestBalancingPair in chestBalancings)
        {
            List<GachaBalancingData> matchingRequirements = new List<GachaBalancingData>();
            foreach (GachaBalancingData gachaBalancing in chestBalancingPair.Value)
            {
                // Requirements are evaluated on every call against the full character data and the
                // unsorted inventory.
                if (DIContainer.RequirementService.IsRequirementFulfilled(gachaBalancing.Requirement, m_root.Character.GetFullCharacterData(), m_root.Inventory.GetAllDataUnsorted()))
                {
                    matchingRequirements.Add(gachaBalancing);
                }
            }

            if (matchingRequirements.Count > 1)
            {
                // The sort is ascending by Priority, so index 0 holds the smallest value. For
                // example, qualifying priorities 5 and 2 select the entry with 2.
                matchingRequirements.Sort((gachaBalancing1, gachaBalancing2) => gachaBalancing1.Priority.CompareTo(gachaBalancing2.Priority));
            }

            if (matchingRequirements != null && matchingRequirements.Count > 0 && outputIndex < currentGachaChestIds.Length)
            {
                currentGachaChestIds[outputIndex] = matchingRequirements[0];
            }
            // The slot index advances even when the type produced nothing, which leaves a null gap
            // in that slot.
            outputIndex++;
        }

        return currentGachaChestIds;
    }

    /// <summary>
    /// Resolves Root.Instance on every access instead of holding a reference.
    /// </summary>
    Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }
}
