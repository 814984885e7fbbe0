/*
 * Fills an item info panel from one inventory entry. It shows the name, a freshly instantiated
 * item blind, a rarity and subtype line, a fusion or subtype detail line, and the primary stat
 * value. InitializeInfoBox wraps the data in an InventoryDataPackage that every later step reads,
 * then runs the steps in order. The blind is built at the end of the frame, so
 * m_instantiatedInventoryBlind is set only after that. Unassigned optional text fields are
 * skipped, while the container, prefab and name text are required. Texts come from the
 * localization service, using idents built from prefixes plus lowercased enum names or numeric
 * rarities.
 */
using System.Collections.Generic;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using UnityEngine;
using UnityEngine.UI;
using SAC.Shared.Models;

public class ItemInfoBoxBlind : MonoBehaviour
{
	private const string RarityLocaPrefix = "rarity_";

	private const string EquipmentSubtypeLocaPrefix = "equipment_";

	private const string SpiritSubtypeLocaPrefix = "spirit_";

	private const string FusionLevelLocaIdent = "txt_fusion_level";

	[SerializeField]
	private Transform m_itemBlindContainer;

	[SerializeField]
	private GameObject m_inventoryBlindPrefab;

	[SerializeField]
	private TMPro.TextMeshProUGUI m_txtItemName;

	[SerializeField]
	private TMPro.TextMeshProUGUI m_txtItemDesc;

	[SerializeField]
	private TMPro.TextMeshProUGUI m_txtFusionLevel;

	[SerializeField]
	private TMPro.TextMeshProUGUI m_txtPrimaryStatValue;

	[SerializeField]
	private TMPro.TextMeshProUGUI m_txtPrimaryStatType;

	private InventoryDataPackage m_inventoryDataPackage;

	private InventoryBlind m_instantiatedInventoryBlind;

	/// <summary>
	/// TextMeshPro color codes for the rarities that get tinted; a rarity missing here, such as
	/// Common, is shown untinted.
	/// </summary>
	private readonly Dictionary<ItemRarity, string> m_rarityColorAssignments = new Dictionary<ItemRarity, string>
	{
		{
			ItemRarity.Uncommon,
			"A8D500FF"
		},
		{
			ItemRarity.Rare,
			"4CC2D7FF"
		},
		{
			ItemRarity.Epic,
			"EE91A2FF"
		},
		{
			ItemRarity.Legendary,
			"F67F2BFF"
		}
	};

	public void InitializeInfoBox(SAC.Shared.Models.InventoryData inventoryData, InventoryBlind.InventoryBlindSettings inventoryBlindSettings)
	{
		// If any required reference is missing, nothing is built and the previous package stays in
		// place.
		if (m_itemBlindContainer == null || m_inventoryBlindPrefab == null || m_txtItemName == null)
		{
			DebugLog.Error(GetType(), "Can't intinialize, not all references are set correctly!", base.gameObject);
			return;
		}
		m_inventoryDataPackage = new InventoryDataPackage(inventoryData);
		InitializeItemName();
		InitializeItemBlind(inventoryBlindSettings);
		InitializeItemDescription();
		InitializeFusionLevel();
		InitializeItemAttackPower();
	}

	private void InitializeItemName()
	{
		// Items with balancing data use its LocaIdent and others fall back to the raw inventory
		// name, each with a "_name" suffix.
		m_txtItemName.text = ((m_inventoryDataPackage.m_ItemBalancingData != null) ? DIContainer.LocaService.Tr(m_inventoryDataPackage.m_ItemBalancingData.LocaIdent + "_name") : DIContainer.LocaService.Tr(m_inventoryDataPackage.m_InventoryName + "_name"));
	}

	private void InitializeItemBlind(InventoryBlind.InventoryBlindSettings inventoryBlindSettings)
	{
		// Creation waits for the end of the frame, so it runs after this method returns, and the
		// references are checked again at that point.
		Root.Instance.CallDelayed(new WaitForEndOfFrame(), delegate
		{
			if (m_itemBlindContainer != null && m_inventoryBlindPrefab != null)
			{
				// Old children are gathered first so that removing them does not alter the
				// container's child collection while the foreach walks it.
				List<GameObject> oldBlinds = new List<GameObject>();
				foreach (Transform child in m_itemBlindContainer.transform)
				{
					if (child != null && child.gameObject != null)
					{
						oldBlinds.Add(child.gameObject);
					}
				}
				for (int i = 0; i < oldBlinds.Count; i++)
				{
					Root.Instance.ReparentAndDestroy(oldBlinds[i]);
				}
				GameObject blindObject = UnityEngine.Object.Instantiate(m_inventoryBlindPrefab);
				m_instantiatedInventoryBlind = blindObject.GetComponent<InventoryBlind>();
				if (m_instantiatedInventoryBlind != null)
				{
					m_instantiatedInventoryBlind.Initialize(m_inventoryDataPackage.m_InventoryData, null, inventoryBlindSettings);
				}
				// Parenting with worldPositionStays true, then resetting scale and anchored
				// position, places the blind at the container's anchor with unit scale.
				blindObject.transform.SetParent(m_itemBlindContainer, true);
				blindObject.transform.localScale = Vector3.one;
				RectTransform rectTransform = blindObject.GetComponent<RectTransform>();
				if (rectTransform != null)
				{
					rectTransform.anchoredPosition = Vector3.zero;
				}
			}
		});
	}

	private void InitializeItemDescription()
	{
		if (m_txtItemDesc == null)
		{
			return;
		}
		// Without balancing data the rarity counts as Common. The loca ident uses the numeric
		// value, so rarity 2 gives "rarity_2".
		ItemRarity itemRarity = (m_inventoryDataPackage.m_ItemBalancingData == null) ? ItemRarity.Common : (ItemRarity)m_inventoryDataPackage.m_ItemBalancingData.Rarity;
		string rarityColor = string.Empty;
		string rarityText = string.Empty;
		if (m_rarityColorAssignments.TryGetValue(itemRarity, out rarityColor))
		{
			rarityText = $"<#{rarityColor}>{DIContainer.LocaService.Tr(RarityLocaPrefix + (int)itemRarity)}</color>";
		}
		else
		{
			rarityText = DIContainer.LocaService.Tr(RarityLocaPrefix + (int)itemRarity);
		}
		string subtypeText = string.Empty;
		// Spirit souls skip rarity and subtype and show the spirit soul label plus the localized
		// spirit name.
		if (DIContainer.InventoryHelper.IsSpiritSoul((InventorySubType)m_inventoryDataPackage.m_InventoryData.Subtype))
		{
			string spiritNameFromSpiritSoul = DIContainer.InventoryHelper.GetSpiritNameFromSpiritSoul(m_inventoryDataPackage.m_InventoryName);
			m_txtItemDesc.text = DIContainer.LocaService.Tr("equipment_spiritsoul") + " - " + DIContainer.LocaService.Tr(spiritNameFromSpiritSoul + "_name");
		}
		else
		{
			if (DIContainer.InventoryHelper.GetInventoryTypeFromInventorySubType((InventorySubType)m_inventoryDataPackage.m_InventoryData.Subtype) == InventoryType.Currency)
			{
				subtypeText = "txt_currency";
			}
			else
			{
				subtypeText = EquipmentSubtypeLocaPrefix;
				subtypeText += ((InventorySubType)m_inventoryDataPackage.m_InventoryData.Subtype).ToString().ToLower();
			}
			subtypeText = DIContainer.LocaService.Tr(subtypeText);
			// The rarity part is prepended only when balancing data exists and its rarity is at
			// least Common.
			m_txtItemDesc.text = ((m_inventoryDataPackage.m_ItemBalancingData != null && (ItemRarity)m_inventoryDataPackage.m_ItemBalancingData.Rarity >= ItemRarity.Common) ? (rarityText + " - " + subtypeText) : subtypeText);
		}
	}

	private void InitializeFusionLevel()
	{
		if (!(m_txtFusionLevel == null))
		{
			string fusionText = string.Empty;
			bool isDisplayed = m_inventoryDataPackage.m_InventoryData.IsDisplayedInInventory();
			// Items not shown in the inventory hide the line and stop here.
			m_txtFusionLevel.gameObject.SetActive(isDisplayed);
			if (!isDisplayed)
			{
				return;
			}
			if (m_inventoryDataPackage.m_InventoryData.IsEquipment())
			{
				// Equipment at Common or below leaves the text empty, which hides the line further
				// down.
				if ((ItemRarity)m_inventoryDataPackage.m_ItemBalancingData.Rarity > ItemRarity.Common)
				{
					// The cap grows by ten for each rarity step above the first. A Rarity of 3
					// gives (3 - 1) * 10 = 20, so an item with Value 7 reads "<label> 7/20".
					int maxFusionLevel = (int)(m_inventoryDataPackage.m_ItemBalancingData.Rarity - 1) * 10;
					fusionText = DIContainer.LocaService.Tr(FusionLevelLocaIdent) + " " + m_inventoryDataPackage.m_InventoryData.Value + "/" + maxFusionLevel;
				}
			}
			else if (DIContainer.InventoryHelper.IsSpiritSoul((InventorySubType)m_inventoryDataPackage.m_InventoryData.Subtype))
			{
				PassiveSkillBalancingData balancingData = DIContainer.BalancingProvider.GetBalancingData<PassiveSkillBalancingData>(DIContainer.InventoryHelper.GetSpiritNameFromSpiritSoul(m_inventoryDataPackage.m_InventoryName));
				// Spirit souls show the localized name of their passive skill's slot instead of a
				// fusion level.
				fusionText = ((balancingData != null) ? DIContainer.LocaService.Tr(balancingData.SkillSlot + "_name") : string.Empty);
			}
			else
			{
				fusionText = DIContainer.LocaService.Tr("ui_inventory_popup_subtype_desc_" + ((InventorySubType)m_inventoryDataPackage.m_InventoryData.Subtype).ToString().ToLower());
			}
			bool hasFusionText = !string.IsNullOrEmpty(fusionText);
			m_txtFusionLevel.gameObject.SetActive(hasFusionText);
			if (hasFusionText)
			{
				m_txtFusionLevel.text = fusionText;
			}
		}
	}

	public void SetFusionLevel(int level)
	{
		// Needs the blind created by the deferred step in InitializeItemBlind; until that step
		// runs, the reference is still unset.
		m_instantiatedInventoryBlind.SetFusionLevel(level);
	}

	private void InitializeItemAttackPower()
	{
		if (!(m_txtPrimaryStatValue == null))
		{
			EquipmentBalancingData equipmentBalancingData = m_inventoryDataPackage.m_ItemBalancingData as EquipmentBalancingData;
			// Only equipment balancing data carries primary stats, so any other item hides both
			// stat texts.
			if (equipmentBalancingData == null)
			{
				m_txtPrimaryStatValue.enabled = false;
				if (m_txtPrimaryStatType != null)
				{
					m_txtPrimaryStatType.enabled = false;
				}
				return;
			}
			m_txtPrimaryStatValue.enabled = true;
			if (m_txtPrimaryStatType != null)
			{
				m_txtPrimaryStatType.enabled = true;
			}
			float value = 0f;
			string statName = "none";
			string[] primaryStatKeys = new string[4]
			{
				"AttackPowerFlat",
				"ArmorFlat",
				"MagicResistFlat",
				"HealthFlat"
			};
			if (equipmentBalancingData.PrimaryStats != null)
			{
				// Keys are tried in this order and the first one present wins. If none is present,
				// the value stays 0 and the name stays "none".
				foreach (string statKey in primaryStatKeys)
				{
					if (equipmentBalancingData.PrimaryStats.TryGetValue(statKey, out value))
					{
						statName = DIContainer.LocaService.Tr("attribute_" + statKey.ToLower());
						break;
					}
				}
			}
			else
			{
				DebugLog.Error("Primary stat is not defined in balancing!");
			}
			float enhancementLevelFactor = 0f;
			GlobalBalancingData balancingData = DIContainer.BalancingProvider.GetBalancingData<GlobalBalancingData>("EnhancementLevelFactor");
			enhancementLevelFactor = ((balancingData == null) ? enhancementLevelFactor : balancingData.NumberValue);
			// The base stat grows linearly with the item's Value. Base 100, factor 0.1 and Value 5
			// give 100 + 100 * 0.1 * 5 = 150; a missing factor entry leaves it at 100.
			value += value * enhancementLevelFactor * m_inventoryDataPackage.m_InventoryData.Value;
			// Without a separate type label, the name and the value share one text.
			if (m_txtPrimaryStatType == null)
			{
				m_txtPrimaryStatValue.text = statName + " " + DIContainer.FormattingHelper.FormatNumberToDK(Mathf.RoundToInt(value));
				return;
			}
			m_txtPrimaryStatValue.text = DIContainer.FormattingHelper.FormatNumberToDK(Mathf.RoundToInt(value));
			m_txtPrimaryStatType.text = statName;
		}
	}
}
