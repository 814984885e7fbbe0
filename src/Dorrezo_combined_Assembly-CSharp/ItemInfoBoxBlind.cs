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
		m_txtItemName.text = ((m_inventoryDataPackage.m_ItemBalancingData != null) ? DIContainer.LocaService.Tr(m_inventoryDataPackage.m_ItemBalancingData.LocaIdent + "_name") : DIContainer.LocaService.Tr(m_inventoryDataPackage.m_InventoryName + "_name"));
	}

	private void InitializeItemBlind(InventoryBlind.InventoryBlindSettings inventoryBlindSettings)
	{
		Root.Instance.CallDelayed(new WaitForEndOfFrame(), delegate
		{
			if (m_itemBlindContainer != null && m_inventoryBlindPrefab != null)
			{
				List<GameObject> list = new List<GameObject>();
				foreach (Transform item2 in m_itemBlindContainer.transform)
				{
					if (item2 != null && item2.gameObject != null)
					{
						list.Add(item2.gameObject);
					}
				}
				for (int num = 0; num < list.Count; num++)
				{
					Root.Instance.ReparentAndDestroy(list[num]);
				}
				GameObject gameObject = UnityEngine.Object.Instantiate(m_inventoryBlindPrefab);
				m_instantiatedInventoryBlind = gameObject.GetComponent<InventoryBlind>();
				if (m_instantiatedInventoryBlind != null)
				{
					m_instantiatedInventoryBlind.Initialize(m_inventoryDataPackage.m_InventoryData, null, inventoryBlindSettings);
				}
				gameObject.transform.SetParent(m_itemBlindContainer, true);
				gameObject.transform.localScale = Vector3.one;
				RectTransform component = gameObject.GetComponent<RectTransform>();
				if (component != null)
				{
					component.anchoredPosition = Vector3.zero;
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
		ItemRarity itemRarity = (m_inventoryDataPackage.m_ItemBalancingData == null) ? ItemRarity.Common : (ItemRarity)m_inventoryDataPackage.m_ItemBalancingData.Rarity;
		string stringPart = string.Empty;
		string item = string.Empty;
		if (m_rarityColorAssignments.TryGetValue(itemRarity, out stringPart))
		{
			item = $"<#{stringPart}>{DIContainer.LocaService.Tr("rarity_" + (int)itemRarity)}</color>";
		}
		else
		{
			item = DIContainer.LocaService.Tr("rarity_" + (int)itemRarity);
		}
		string text = string.Empty;
		if (DIContainer.InventoryHelper.IsSpiritSoul((InventorySubType)m_inventoryDataPackage.m_InventoryData.Subtype))
		{
			string spiritNameFromSpiritSoul = DIContainer.InventoryHelper.GetSpiritNameFromSpiritSoul(m_inventoryDataPackage.m_InventoryName);
			m_txtItemDesc.text = DIContainer.LocaService.Tr("equipment_spiritsoul") + " - " + DIContainer.LocaService.Tr(spiritNameFromSpiritSoul + "_name");
		}
		else
		{
			if (DIContainer.InventoryHelper.GetInventoryTypeFromInventorySubType((InventorySubType)m_inventoryDataPackage.m_InventoryData.Subtype) == InventoryType.Currency)
			{
				text = "txt_currency";
			}
			else
			{
				text = "equipment_";
				text += ((InventorySubType)m_inventoryDataPackage.m_InventoryData.Subtype).ToString().ToLower();
			}
			text = DIContainer.LocaService.Tr(text);
			m_txtItemDesc.text = ((m_inventoryDataPackage.m_ItemBalancingData != null && (ItemRarity)m_inventoryDataPackage.m_ItemBalancingData.Rarity >= ItemRarity.Common) ? (item + " - " + text) : text);
		}
	}

	private void InitializeFusionLevel()
	{
		if (!(m_txtFusionLevel == null))
		{
			string empty = string.Empty;
			bool flag = m_inventoryDataPackage.m_InventoryData.IsDisplayedInInventory();
			m_txtFusionLevel.gameObject.SetActive(flag);
			if (!flag)
			{
				return;
			}
			if (m_inventoryDataPackage.m_InventoryData.IsEquipment())
			{
				if ((ItemRarity)m_inventoryDataPackage.m_ItemBalancingData.Rarity > ItemRarity.Common)
				{
					int num = (int)(m_inventoryDataPackage.m_ItemBalancingData.Rarity - 1) * 10;
					empty = DIContainer.LocaService.Tr("txt_fusion_level") + " " + m_inventoryDataPackage.m_InventoryData.Value + "/" + num;
				}
			}
			else if (DIContainer.InventoryHelper.IsSpiritSoul((InventorySubType)m_inventoryDataPackage.m_InventoryData.Subtype))
			{
				PassiveSkillBalancingData balancingData = DIContainer.BalancingProvider.GetBalancingData<PassiveSkillBalancingData>(DIContainer.InventoryHelper.GetSpiritNameFromSpiritSoul(m_inventoryDataPackage.m_InventoryName));
				empty = ((balancingData != null) ? DIContainer.LocaService.Tr(balancingData.SkillSlot + "_name") : string.Empty);
			}
			else
			{
				empty = DIContainer.LocaService.Tr("ui_inventory_popup_subtype_desc_" + ((InventorySubType)m_inventoryDataPackage.m_InventoryData.Subtype).ToString().ToLower());
			}
			bool flag2 = !string.IsNullOrEmpty(empty);
			m_txtFusionLevel.gameObject.SetActive(flag2);
			if (flag2)
			{
				m_txtFusionLevel.text = empty;
			}
		}
	}

	public void SetFusionLevel(int level)
	{
		m_instantiatedInventoryBlind.SetFusionLevel(level);
	}

	private void InitializeItemAttackPower()
	{
		if (!(m_txtPrimaryStatValue == null))
		{
			EquipmentBalancingData equipmentBalancingData = m_inventoryDataPackage.m_ItemBalancingData as EquipmentBalancingData;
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
			string text = "none";
			string[] array = new string[4]
			{
				"AttackPowerFlat",
				"ArmorFlat",
				"MagicResistFlat",
				"HealthFlat"
			};
			if (equipmentBalancingData.PrimaryStats != null)
			{
				string[] array2 = array;
				foreach (string text2 in array2)
				{
					if (equipmentBalancingData.PrimaryStats.TryGetValue(text2, out value))
					{
						text = DIContainer.LocaService.Tr("attribute_" + text2.ToLower());
						break;
					}
				}
			}
			else
			{
				DebugLog.Error("Primary stat is not defined in balancing!");
			}
			float value2 = 0f;
			GlobalBalancingData balancingData = DIContainer.BalancingProvider.GetBalancingData<GlobalBalancingData>("EnhancementLevelFactor");
			value2 = ((balancingData == null) ? value2 : balancingData.NumberValue);
			value += value * value2 * (float)m_inventoryDataPackage.m_InventoryData.Value;
			if (m_txtPrimaryStatType == null)
			{
				m_txtPrimaryStatValue.text = text + " " + DIContainer.FormattingHelper.FormatNumberToDK(Mathf.RoundToInt(value));
				return;
			}
			m_txtPrimaryStatValue.text = DIContainer.FormattingHelper.FormatNumberToDK(Mathf.RoundToInt(value));
			m_txtPrimaryStatType.text = text;
		}
	}
}
