/*
 * Shows and runs the evolution of one equipment item into the item its balancing data names as its
 * evolve target. InitContent sets the list filter and selection state, then defers the UI build to
 * the end of the frame. That build fills the info boxes for the current and resulting item, builds
 * stat comparison rows, and rebuilds the material rows. Any material the player has too little of
 * clears m_canEvolve, which then sets whether the evolve button is enabled. StartEvolving checks
 * the gold cost and sends the request. OnFusionEvolveResponse refreshes inventory and character
 * data and opens the result popup with the old and new stats computed earlier.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO;
using SAC.Shared.Enums;
using SAC.Shared.Models;

public class UpgradeUICategoryEvolve : UpgradeUICategory
{
	[SerializeField]
	private ItemInfoBoxBlind m_selectedItemContainer;
	[SerializeField]
	private ItemInfoBoxBlind m_resultItemContainer;
	[SerializeField]
	private Transform m_statChangeContainer;
	[SerializeField]
	private GameObject m_statChangePrefab;
	[SerializeField]
	private Transform m_materialContainer;
	[SerializeField]
	private GameObject m_materialPrefab;
	[SerializeField]
	private TMPro.TextMeshProUGUI m_txtGoldCost;
	[SerializeField]
	private AnimatedButton m_evolveButton;
	/// <summary>
	/// Wraps the item being evolved; its balancing data supplies the evolve target, the old stats
	/// and the tier and rarity used to find the evolution costs.
	/// </summary>
	private InventoryDataPackage m_selectedItemDataPackage;
	/// <summary>
	/// Placeholder inventory entry for the evolve target, built in InitializeInfoBoxes;
	/// InitializeStatChanges reads its Name and the success popup receives it.
	/// </summary>
	private InventoryData m_resulItem;
	/// <summary>
	/// Reset to true on every InitContent; only InitializeMaterials clears it, before the deferred
	/// build reads it for the button.
	/// </summary>
	private bool m_canEvolve;
	/// <summary>
	/// Filled by InitializeStatChanges and passed unchanged to the evolve popup on success,
	/// together with m_newStats.
	/// </summary>
	private Dictionary<string, float> m_oldStats;
	private Dictionary<string, float> m_newStats;
	/// <summary>
	/// Gold cost pair built in InitializeMaterials and checked against the player's currency in
	/// StartEvolving.
	/// </summary>
	private KeyValuePair<InventorySubType, float> m_evolveCost;

	protected override void InitContent()
	{
		m_selectedItemState = AdditionalInventorySlotState.Selected;
		m_itemListFilter = IsItemRelevant;
		m_selectedItemDataPackage = new InventoryDataPackage(m_itemToUpgrade);
		m_canEvolve = true;
		// InitializeInfoBoxes must run before InitializeStatChanges, which reads m_resulItem.Name.
		// InitializeMaterials must finish before the button state is set, because it may clear
		// m_canEvolve.
		m_root.CallDelayed(new WaitForEndOfFrame(), delegate
		{
			InitializeInfoBoxes();
			InitializeStatChanges();
			CleanupMaterialContainer();
			InitializeMaterials();
			if (m_evolveButton != null)
			{
				m_evolveButton.interactable = m_canEvolve;
			}
		});
	}

	private void InitializeInfoBoxes()
	{
		m_selectedItemContainer.InitializeInfoBox(m_itemToUpgrade, new InventoryBlind.InventoryBlindSettings(true, true, true, true, true));
		// Only equipment has an evolve target; for any other balancing type the result box stays
		// uninitialized and m_resulItem is not set.
		if (!(m_selectedItemDataPackage.m_ItemBalancingData is EquipmentBalancingData equipmentBalancingData))
		{
			return;
		}
		// The EvolveInto id is resolved as names balancing. Its DatabaseId becomes the
		// placeholder's Name, while Type and Subtype are copied from the source item.
		NamesBalancingData balancingData = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>(equipmentBalancingData.EvolveInto);
		if (balancingData != null)
		{
			m_resulItem = new InventoryData
			{
				Id = "EvolveResult",
				Name = balancingData.DatabaseId,
				Type = m_itemToUpgrade.Type,
				Subtype = m_itemToUpgrade.Subtype
			};
			m_resultItemContainer.InitializeInfoBox(m_resulItem, new InventoryBlind.InventoryBlindSettings(true, true, true, true, true));
		}
	}

	/// <summary>
	/// List filter: the item being evolved always passes; every other item passes only when its
	/// Subtype is 56.
	/// </summary>
	private bool IsItemRelevant(InventoryData itemInventoryData)
	{
		if (itemInventoryData.Equals(m_itemToUpgrade))
		{
			return true;
		}
		if (itemInventoryData.Subtype != 56)
		{
			return false;
		}
		return true;
	}

	private void InitializeStatChanges()
	{
		if (m_statChangeContainer == null || m_statChangePrefab == null)
		{
			return;
		}
		// Walks children from the last index down, so removing a child never shifts an index still
		// to be visited.
		for (int i = m_statChangeContainer.childCount - 1; i >= 0; i--)
		{
			Root.Instance.ReparentAndDestroy(m_statChangeContainer.GetChild(i).gameObject, 0f);
		}
		if (!(m_selectedItemDataPackage.m_ItemBalancingData is EquipmentBalancingData equipmentBalancingData))
		{
			return;
		}
		// The placeholder stores a database id, so it is turned back into a name id to look up the
		// target's equipment balancing; if that lookup fails, no rows are built.
		string databaseId = DIContainer.BalancingProvider.DatabaseIdToNameId(m_resulItem.Name);
		if (!DIContainer.BalancingProvider.TryGetBalancingData<EquipmentBalancingData>(databaseId, out var balancingData))
		{
			return;
		}
		// Merges primary and additional stats, with primary values winning on duplicate keys:
		// primary {Attack: 10} plus additional {Attack: 3, Crit: 0.05} gives {Attack: 10, Crit:
		// 0.05}.
		m_oldStats = new Dictionary<string, float>(equipmentBalancingData.PrimaryStats);
		foreach (KeyValuePair<string, float> additionalStat in equipmentBalancingData.AdditionalStats)
		{
			if (!m_oldStats.ContainsKey(additionalStat.Key))
			{
				m_oldStats.Add(additionalStat.Key, additionalStat.Value);
			}
		}
		m_newStats = new Dictionary<string, float>(balancingData.PrimaryStats);
		foreach (KeyValuePair<string, float> additionalStat2 in balancingData.AdditionalStats)
		{
			if (!m_newStats.ContainsKey(additionalStat2.Key))
			{
				m_newStats.Add(additionalStat2.Key, additionalStat2.Value);
			}
		}
		// One row is built per stat of the evolved item, so a stat that only the current item has
		// gets no row.
		foreach (KeyValuePair<string, float> newStatEntry in m_newStats)
		{
			string statKey = newStatEntry.Key;
			GameObject statChangeObject = UnityEngine.Object.Instantiate(m_statChangePrefab);
			if (statChangeObject == null)
			{
				continue;
			}
			statChangeObject.transform.SetParent(m_statChangeContainer);
			statChangeObject.transform.localScale = Vector3.one;
			AttributeStatChangeBlind statChangeBlind = statChangeObject.GetComponent<AttributeStatChangeBlind>();
			if (statChangeBlind == null)
			{
				continue;
			}
			float oldStat;
			float newStat = newStatEntry.Value;
			// Looks in primary stats first, then additional; if the key is in neither, oldStat
			// stays 0 and the row shows a rise from 0.
			if (!equipmentBalancingData.PrimaryStats.TryGetValue(statKey, out oldStat))
			{
				equipmentBalancingData.AdditionalStats.TryGetValue(statKey, out oldStat);
			}
			// Percent stats are keys containing "PerCent" plus the five listed flat keys. Their
			// values are multiplied by 100 for display, so 0.05 becomes 5, and the flag is passed
			// to the row.
			bool isPercent = statKey.Contains("PerCent") || statKey == "ThornsFlat" || statKey == "PenetrationFlat" || statKey == "CritDamageFlat" || statKey == "CriticalChanceFlat" || statKey == "EvasionChanceFlat";
			if (isPercent)
			{
				oldStat *= 100f;
				newStat *= 100f;
			}
			statChangeBlind.Initialize(statKey, oldStat, newStat, isPercent);
		}
	}

	private void CleanupMaterialContainer()
	{
		if (!(m_materialContainer == null))
		{
			for (int i = m_materialContainer.childCount - 1; i >= 0; i--)
			{
				Root.Instance.ReparentAndDestroy(m_materialContainer.GetChild(i).gameObject, 0f);
			}
		}
	}

	/// <summary>
	/// Finds the evolution costs for the item's tier and next rarity, shows the gold cost and
	/// builds one row per required material, comparing it with owned rune stock.
	/// </summary>
	private void InitializeMaterials()
	{
		if (m_materialPrefab == null)
		{
			return;
		}
		InventoryDataPackage inventoryDataPackage = new InventoryDataPackage(m_itemToUpgrade);
		// Next rarity is the current rarity value plus one, cast to ItemRarity and lowercased. A
		// tier 3 item thus looks up "Tier3_" followed by the lowercased name of the next rarity.
		string evolveRarityName = ((ItemRarity)(inventoryDataPackage.m_ItemBalancingData.Rarity + 1)).ToString().ToLower();
		if (!(inventoryDataPackage.m_ItemBalancingData is EquipmentBalancingData equipmentBalancingData))
		{
			return;
		}
		string name = "Tier" + equipmentBalancingData.Tier + "_" + evolveRarityName;
		EvolutionBalancingData balancingData = DIContainer.BalancingProvider.GetBalancingData<EvolutionBalancingData>(name);
		if (balancingData == null)
		{
			return;
		}
		if (m_txtGoldCost != null)
		{
			m_txtGoldCost.text = balancingData.GoldCost.ToString();
		}
		m_evolveCost = new KeyValuePair<InventorySubType, float>(InventorySubType.GOLD, balancingData.GoldCost);
		Dictionary<string, int> neededResources = new Dictionary<string, int>();
		// Types other than armor, weapon and jewelry keep the empty dictionary and end in the
		// error branch below, so no rows are built.
		switch ((InventoryType)m_itemToUpgrade.Type)
		{
		case InventoryType.ARMOR:
			neededResources = balancingData.EvolveResourcesArmor;
			break;
		case InventoryType.WEAPON:
			neededResources = balancingData.EvolveResourcesWeapon;
			break;
		case InventoryType.JEWELRY:
			neededResources = balancingData.EvolveResourcesJewelry;
			break;
		}
		if (neededResources == null || neededResources.Count == 0)
		{
			DebugLog.Error(GetType(), "No needed materials found for evolution balancing name: " + name);
			return;
		}
		foreach (KeyValuePair<string, int> neededResource in neededResources)
		{
			GameObject materialObject = UnityEngine.Object.Instantiate(m_materialPrefab);
			if (materialObject == null)
			{
				continue;
			}
			materialObject.transform.SetParent(m_materialContainer);
			materialObject.transform.localScale = Vector3.one;
			UpgradeUIEvolveMaterial material = materialObject.GetComponent<UpgradeUIEvolveMaterial>();
			if (material == null)
			{
				continue;
			}
			int ownedAmount = 0;
			NamesBalancingData materialNameBalancing = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>(neededResource.Key);
			if (materialNameBalancing != null)
			{
				// Owned amount is the Value of the first RUNE inventory entry whose Name matches
				// the material's DatabaseId. It stays 0 when either the names balancing or the
				// entry is missing.
				InventoryData ownedMaterial = m_root.Inventory.GetInventoryByType(InventoryType.RUNE).Find((InventoryData inventoryData) => inventoryData.Name == materialNameBalancing.DatabaseId);
				if (ownedMaterial != null)
				{
					ownedAmount = ownedMaterial.Value;
				}
			}
			material.Initialize(neededResource.Key, ownedAmount, neededResource.Value, 1, ShowTooltip);
			// A single shortfall disables evolving: owning 2 of a required 5 clears m_canEvolve.
			if (ownedAmount < neededResource.Value)
			{
				m_canEvolve = false;
			}
		}
	}

	/// <summary>
	/// Picking an item from the list has no effect in this category.
	/// </summary>
	protected override void SelectItem(InventoryData inventoryData)
	{
	}

	/// <summary>
	/// On a gold shortfall it shows the missing-currency popup and sends nothing. Otherwise it
	/// shows the spinner and sends the character name and item id; OnFusionEvolveResponse handles
	/// the reply.
	/// </summary>
	public void StartEvolving()
	{
		if (!ControllerContainer.ShopData.HasPlayerEnoughCurrency(m_evolveCost, out var needed))
		{
			DIContainer.PopupService.DisplayMissingCurrencyPopup(m_evolveCost, needed, DIContainer.LocaService.Tr("ui_menu_upgrade_enhance_equipment"), "Menu_Upgrade");
			return;
		}
		m_uiRoot.ShowUIElement("Element_LoadingSpinner");
		DIContainer.SACWebClient.FusionEvolve(OnFusionEvolveResponse, m_root.Character.GetCharacterName(), m_itemToUpgrade.Id);
	}

	/// <summary>
	/// The spinner is hidden whatever the outcome.
	/// </summary>
	private void OnFusionEvolveResponse(FusionEvolveResponseDto response)
	{
		m_root.HideLoadingSpinner();
		// On success the inventory is replaced from the blob and the character data is updated.
		// OnEvolveItem is raised, the popup gets the stats built by InitializeStatChanges, and
		// m_updateCompleteCallback runs last.
		if (response != null && response.Result == RESTResultEnum.SUCCESS)
		{
			if (response.InventoryBlob != null)
			{
				List<InventoryData> inventory = DIContainer.InventoryBlobHelper.ToInventoryList(response.InventoryBlob);
				if (inventory != null)
				{
					m_root.Inventory.ReceiveInitialUpdate(inventory);
				}
			}
			m_root.Character.UpdateCharacterData(response.Character);
			if (ControllerContainer.EventRegistry.OnEvolveItem != null)
			{
				ControllerContainer.EventRegistry.OnEvolveItem();
			}
			m_root.Registry.GetMonoBehaviour<UpgradeUIPopupEvolve>().Initialize(m_itemToUpgrade, m_resulItem, m_oldStats, m_newStats);
			m_uiRoot.AddUiState("Popup_Evolve");
			if (m_updateCompleteCallback != null)
			{
				m_updateCompleteCallback();
			}
		}
		else
		{
			m_root.Registry.GetMonoBehaviour<UpgradeUIScene>().OpenEvolveCategory();
		}
	}
}
