/*
 * Forges runes from blueprints. The chosen blueprint and the rune it produces are shown side by
 * side with an amount that starts at 1. Selecting the blueprint again in the list raises the
 * amount, up to the owned count, and pressing its slot lowers it. Each change rescales the gold
 * cost in UpdateAmountLabels and the material requirements in UpdateMaterials. m_canForge is set
 * to true before every recheck and cleared by any unmet requirement, then copied to the forge
 * button. StartForging sends the amount, and OnFusionForgeResponse refreshes inventory, raises the
 * forge event with the rune's rarity and hands the shown slots to the result popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO;
using SAC.Shared.Enums;
using SAC.Shared.Models;

public class UpgradeUICategoryForge : UpgradeUICategory
{
	[SerializeField]
	private TMPro.TextMeshProUGUI m_txtSelectedItemName;
	[SerializeField]
	private TMPro.TextMeshProUGUI m_txtResultItemName;
	[SerializeField]
	private TMPro.TextMeshProUGUI m_txtSelectedItemAmount;
	[SerializeField]
	private TMPro.TextMeshProUGUI m_txtResultItemAmount;
	[SerializeField]
	private Transform m_selectedItemContainer;
	[SerializeField]
	private Transform m_resultItemContainer;
	[SerializeField]
	private GameObject m_itemsPrefab;
	[SerializeField]
	private Transform m_materialContainer;
	[SerializeField]
	private GameObject m_materialPrefab;
	[SerializeField]
	private TMPro.TextMeshProUGUI m_txtGoldCost;
	[SerializeField]
	private AnimatedButton m_forgeButton;

	/// <summary>
	/// Found in InitializeInfoBoxes; UpdateAmountLabels and InitializeMaterials both read it, so
	/// they must run after it is set.
	/// </summary>
	private BlueprintBalancingData m_blueprintBalancingData;
	/// <summary>
	/// Balancing of the produced rune; its Rarity is passed to OnForgeItem on success.
	/// </summary>
	private ResourceBalancingData m_resultRuneBalancing;
	private InventoryDataPackage m_selectedInventoryDataPackage;
	/// <summary>
	/// The selected and result slot objects, kept so the success popup can reuse them.
	/// </summary>
	private GameObject m_selectedItemBlind;
	private GameObject m_runeItemBlind;
	/// <summary>
	/// Material rows built by InitializeMaterials; UpdateMaterials rescales each one to the current
	/// amount.
	/// </summary>
	private List<UpgradeUIEvolveMaterial> m_materialInstances;
	/// <summary>
	/// Number of blueprints to forge at once, kept between 1 and the owned count of the blueprint.
	/// </summary>
	private int m_selectedAmount = 1;
	private bool m_canForge;
	private KeyValuePair<InventorySubType, float> m_forgeCost;

	protected override void InitContent()
	{
		m_selectedItemState = AdditionalInventorySlotState.Selected;
		m_itemListFilter = IsItemRelevant;
		m_selectedInventoryDataPackage = new InventoryDataPackage(m_itemToUpgrade);
		m_selectedAmount = 1;
		m_canForge = true;
		// Old slots are cleared before new ones are created. InitializeInfoBoxes sets
		// m_blueprintBalancingData, which UpdateAmountLabels and InitializeMaterials then read.
		m_root.CallDelayed(new WaitForEndOfFrame(), delegate
		{
			CleanupItemContainers();
			InitializeInfoBoxes();
			UpdateAmountLabels();
			CleanupMaterialContainer();
			InitializeMaterials();
			if (m_forgeButton != null)
			{
				m_forgeButton.interactable = m_canForge;
			}
		});
	}

	/// <summary>
	/// Removes only the first child of each container, the single slot InitializeInfoBoxes places
	/// there.
	/// </summary>
	private void CleanupItemContainers()
	{
		if (m_selectedItemContainer != null && m_selectedItemContainer.childCount > 0)
		{
			Root.Instance.ReparentAndDestroy(m_selectedItemContainer.GetChild(0).gameObject, 0f);
		}
		if (m_resultItemContainer != null && m_resultItemContainer.childCount > 0)
		{
			Root.Instance.ReparentAndDestroy(m_resultItemContainer.GetChild(0).gameObject, 0f);
		}
	}

	private void InitializeInfoBoxes()
	{
		if (m_itemsPrefab == null)
		{
			return;
		}
		if (m_selectedItemContainer != null)
		{
			m_selectedItemBlind = UnityEngine.Object.Instantiate(m_itemsPrefab);
			if (m_selectedItemBlind != null)
			{
				m_selectedItemBlind.transform.SetParent(m_selectedItemContainer);
				m_selectedItemBlind.transform.localScale = Vector3.one;
				RectTransform rectTransform = m_selectedItemBlind.GetComponent<RectTransform>();
				if (rectTransform != null)
				{
					rectTransform.anchoredPosition = Vector3.zero;
				}
				UpgradeUIEnhancementMaterial selectedMaterial = m_selectedItemBlind.GetComponent<UpgradeUIEnhancementMaterial>();
				if (selectedMaterial != null)
				{
					// The selected slot gets DecreaseSelectedAmount as its callback and is not
					// destroyed on press, so pressing it lowers the amount.
					selectedMaterial.Initialize(m_itemToUpgrade, m_selectedAmount, DecreaseSelectedAmount, destroyOnPress: false);
				}
			}
			if (m_txtSelectedItemName != null)
			{
				m_txtSelectedItemName.text = DIContainer.LocaService.Tr(m_selectedInventoryDataPackage.m_ItemBalancingData.LocaIdent + "_name");
			}
		}
		if (!(m_resultItemContainer != null))
		{
			return;
		}
		// The blueprint balancing is looked up by the name id of the item's database name; its
		// Product is the rune id.
		string databaseId = DIContainer.BalancingProvider.DatabaseIdToNameId(m_itemToUpgrade.Name);
		if (!DIContainer.BalancingProvider.TryGetBalancingData<BlueprintBalancingData>(databaseId, out m_blueprintBalancingData))
		{
			DebugLog.Error(GetType(), "Couldn't find blueprint balancing data for blueprint name: " + databaseId);
			return;
		}
		string runeId = m_blueprintBalancingData.Product;
		m_resultRuneBalancing = null;
		if (!DIContainer.BalancingProvider.TryGetBalancingData<ResourceBalancingData>(runeId, out m_resultRuneBalancing))
		{
			DebugLog.Error(GetType(), "Couldn't find resources balancing data for rune name: " + runeId);
			return;
		}
		if (!DIContainer.BalancingProvider.TryGetBalancingData<NamesBalancingData>(runeId, out var runeNameBalancing))
		{
			DebugLog.Error(GetType(), "Couldn't find names balancing data for rune name: " + runeId);
			return;
		}
		// Builds a temporary RUNE / Material_Ingredient entry so the same slot prefab can show the
		// rune's icon, rarity and name.
		InventoryDataPackage inventoryDataPackageForItem = new InventoryDataPackage(new InventoryData
		{
			Name = runeNameBalancing.DatabaseId,
			Type = (int)InventoryType.RUNE,
			Subtype = (int)InventorySubType.Material_Ingredient
		});
		m_runeItemBlind = UnityEngine.Object.Instantiate(m_itemsPrefab);
		if (m_runeItemBlind != null)
		{
			m_runeItemBlind.transform.SetParent(m_resultItemContainer);
			m_runeItemBlind.transform.localScale = Vector3.one;
			RectTransform runeRectTransform = m_runeItemBlind.GetComponent<RectTransform>();
			if (runeRectTransform != null)
			{
				runeRectTransform.anchoredPosition = Vector3.zero;
			}
			UpgradeUIEnhancementMaterial runeMaterial = m_runeItemBlind.GetComponent<UpgradeUIEnhancementMaterial>();
			if (runeMaterial != null)
			{
				// Passing no callback makes pressing the result slot do nothing.
				runeMaterial.Initialize(inventoryDataPackageForItem.m_InventoryData, m_selectedAmount, null, destroyOnPress: false);
			}
		}
		if (m_txtResultItemName != null)
		{
			m_txtResultItemName.text = DIContainer.LocaService.Tr(inventoryDataPackageForItem.m_ItemBalancingData.LocaIdent + "_name");
		}
	}

	/// <summary>
	/// At amount 1 this reopens the forge category instead of going to 0. Otherwise it lowers the
	/// amount, rechecks the materials and refreshes the labels. m_canForge is set first because
	/// UpdateMaterials can only clear it.
	/// </summary>
	private void DecreaseSelectedAmount(InventoryData inventoryData)
	{
		m_canForge = true;
		if (m_selectedAmount <= 1)
		{
			m_root.Registry.GetMonoBehaviour<UpgradeUIScene>().OpenForgeCategory();
			return;
		}
		m_selectedAmount--;
		UpdateMaterials();
		UpdateAmountLabels();
		if (m_forgeButton != null)
		{
			m_forgeButton.interactable = m_canForge;
		}
	}

	private void UpdateAmountLabels()
	{
		// Cost scales linearly with amount: a GoldCost of 50 with 3 selected stores and shows 150.
		m_forgeCost = new KeyValuePair<InventorySubType, float>(InventorySubType.GOLD, m_blueprintBalancingData.GoldCost * m_selectedAmount);
		if (m_txtGoldCost != null)
		{
			m_txtGoldCost.text = (m_blueprintBalancingData.GoldCost * m_selectedAmount).ToString();
		}
		if (m_txtSelectedItemAmount != null)
		{
			m_txtSelectedItemAmount.text = m_selectedAmount.ToString();
		}
		if (m_txtResultItemAmount != null)
		{
			m_txtResultItemAmount.text = m_selectedAmount.ToString();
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

	private void InitializeMaterials()
	{
		if (m_materialPrefab == null || m_blueprintBalancingData == null)
		{
			return;
		}
		// Recreated on each pass so that rows removed by CleanupMaterialContainer are no longer
		// checked.
		m_materialInstances = new List<UpgradeUIEvolveMaterial>();
		Dictionary<string, int> neededResources = m_blueprintBalancingData.NeededResources;
		if (neededResources == null || neededResources.Count == 0)
		{
			DebugLog.Error(GetType(), "No needed materials found for evolution balancing name: " + m_blueprintBalancingData.NameId);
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
				InventoryData ownedMaterial = m_root.Inventory.GetInventoryByType(InventoryType.RUNE).Find((InventoryData inventoryData) => inventoryData.Name == materialNameBalancing.DatabaseId);
				if (ownedMaterial != null)
				{
					ownedAmount = ownedMaterial.Value;
				}
			}
			// Each row is set up with its base requirement; UpdateMaterials then applies the
			// selected amount as the factor.
			material.Initialize(neededResource.Key, ownedAmount, neededResource.Value, 1, ShowTooltip);
			m_materialInstances.Add(material);
		}
		UpdateMaterials();
	}

	/// <summary>
	/// Only ever sets m_canForge to false, so callers set it to true before calling.
	/// </summary>
	public void UpdateMaterials()
	{
		foreach (UpgradeUIEvolveMaterial materialInstance in m_materialInstances)
		{
			materialInstance.UpdateAmountFactor(m_selectedAmount);
			if (!materialInstance.CanServeRequirement)
			{
				m_canForge = false;
			}
		}
	}

	/// <summary>
	/// List filter: the blueprint being forged always passes; any other item passes only if it is a
	/// Resource_Blueprint.
	/// </summary>
	private bool IsItemRelevant(InventoryData itemInventoryData)
	{
		if (m_itemToUpgrade.Equals(itemInventoryData))
		{
			return true;
		}
		if (itemInventoryData.Subtype != (int)InventorySubType.Resource_Blueprint)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Only reselecting the same blueprint counts, adding one up to its owned Value: owning 4 with
	/// 4 selected, further selections are ignored.
	/// </summary>
	protected override void SelectItem(InventoryData inventoryData)
	{
		if (inventoryData.Equals(m_itemToUpgrade) && m_selectedAmount < inventoryData.Value)
		{
			m_canForge = true;
			m_selectedAmount++;
			UpdateAmountLabels();
			UpdateMaterials();
			if (m_forgeButton != null)
			{
				m_forgeButton.interactable = m_canForge;
			}
		}
	}

	/// <summary>
	/// On a gold shortfall it shows the missing-currency popup and sends nothing; otherwise it
	/// requests forging m_selectedAmount blueprints.
	/// </summary>
	public void StartForging()
	{
		if (!ControllerContainer.ShopData.HasPlayerEnoughCurrency(m_forgeCost, out var needed))
		{
			DIContainer.PopupService.DisplayMissingCurrencyPopup(m_forgeCost, needed, DIContainer.LocaService.Tr("ui_menu_upgrade_enhance_equipment"), "Menu_Upgrade");
			return;
		}
		string id = m_itemToUpgrade.Id;
		m_uiRoot.ShowUIElement("Element_LoadingSpinner");
		DIContainer.SACWebClient.FusionForge(OnFusionForgeResponse, m_root.Character.GetCharacterName(), id, m_selectedAmount);
	}

	private void OnFusionForgeResponse(FusionForgeResponseDto response)
	{
		m_root.HideLoadingSpinner();
		// On success the inventory is replaced from the blob and OnForgeItem is raised if the rune
		// balancing was found. The popup gets the existing slots, material rows and result name,
		// and m_updateCompleteCallback runs last.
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
			if (ControllerContainer.EventRegistry.OnForgeItem != null && m_resultRuneBalancing != null)
			{
				ControllerContainer.EventRegistry.OnForgeItem(m_resultRuneBalancing.Rarity);
			}
			m_root.Registry.GetMonoBehaviour<UpgradeUIPopupForge>().Initialize(m_selectedItemBlind, m_runeItemBlind, m_materialInstances, m_txtResultItemName.text);
			m_uiRoot.AddUiState("Popup_Forge");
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
