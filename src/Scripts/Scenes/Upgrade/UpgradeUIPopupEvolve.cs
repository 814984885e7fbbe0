/*
 * Popup shown after an evolution that places blinds for the old and new item side by side, with
 * their rarity labels, and lists stat values. Initialize stores the new stats. At the end of the
 * frame it builds both item displays and fills the stat list with the old stats. Each time the
 * popup is enabled, a coroutine shows the stat container and, after m_newStatsDelay seconds,
 * replaces the list with the new stats. Both lists are rebuilt by destroying existing children
 * first. OK closes the popup and reopens the evolve category.
 */
using System.Collections;
using System.Collections.Generic;
using SAC.Shared.BalancingData;
using SAC.Shared.Models;
using TMPro;
using UnityEngine;

public class UpgradeUIPopupEvolve : Chimera.UI.BaseUIScene {

	#region Fields
	
	[SerializeField]
	private GameObject m_inventoryPrefab;

	[SerializeField]
	private Transform m_oldItemContainer;

	[SerializeField]
	private Transform m_newItemContainer;

	[SerializeField]
	private TextMeshProUGUI m_txtOldItemRarity;

	[SerializeField]
	private TextMeshProUGUI m_txtNewItemRarity;

	[SerializeField]
	private Transform m_statContainer;

	[SerializeField]
	private Transform m_statPrefab;

	/// <summary>
	/// Set by Initialize and read by the delayed coroutine that OnEnable starts.
	/// </summary>
	private Dictionary<string, float> m_newStats;

	[SerializeField]
	private float m_newStatsDelay = 0.75f;

	#endregion

	protected override void Awake() {
		base.Awake();
		if (m_root != null) {
			m_root.Registry.AddMonoBehaviour(this);
		}
	}

	private void OnEnable() {
		// Starts again on every enable, so the swap to the new stats replays each time the popup
		// is shown.
		StartCoroutine(ShowNewStatsDelayed());
	}

	public void Initialize(InventoryData oldItem, InventoryData newItem, Dictionary<string, float> oldStats, Dictionary<string, float> newStats) {
		m_newStats = newStats;
		m_root.CallDelayed(new WaitForEndOfFrame(), () => {
			CreateInfo(oldItem, m_oldItemContainer, m_txtOldItemRarity);
			CreateInfo(newItem, m_newItemContainer, m_txtNewItemRarity);

			// The old stats are shown first, and ShowNewStatsDelayed later replaces them with the
			// new ones.
			InitializeStatChanges(oldStats);
		});
	}

	private void CreateInfo(InventoryData inventoryData, Transform itemContainer, TextMeshProUGUI rarityLabel) {
		if (m_inventoryPrefab == null || inventoryData == null || itemContainer == null || rarityLabel == null) {
			return;
		}

		// Iterating backwards while removing children keeps the indices still to be visited valid.
		for (int i = itemContainer.childCount - 1; i >= 0; i--) {
			m_root.ReparentAndDestroy(itemContainer.GetChild(i).gameObject);
		}

		// The blind is instantiated one more end of frame later, after the old children were
		// removed.
		m_root.CallDelayed(new WaitForEndOfFrame(), () => {
			GameObject inventoryInstance = Instantiate(m_inventoryPrefab);
			if (inventoryInstance == null) {
				return;
			}

			inventoryInstance.transform.SetParent(itemContainer);
			inventoryInstance.transform.localScale = Vector3.one;
			
			RectTransform instanceRectTransform = inventoryInstance.GetComponent<RectTransform>();
			if (instanceRectTransform != null) {
				// Centers the blind in its container.
				instanceRectTransform.anchoredPosition = Vector3.zero;
			}

			InventoryBlind inventoryBlind = inventoryInstance.GetComponent<InventoryBlind>();
			if (inventoryBlind == null) {
				return;
			}

			inventoryBlind.Initialize(inventoryData, null, new InventoryBlind.InventoryBlindSettings(false, false,true,true,true));

			// The item's Name is converted to a name id before the equipment balancing lookup.
			// Without data, the rarity label keeps its previous text.
			string databaseId = DIContainer.BalancingProvider.DatabaseIdToNameId(inventoryData.Name);
			EquipmentBalancingData itemBalancingData = DIContainer.BalancingProvider.GetBalancingData<EquipmentBalancingData>(databaseId);
			if (itemBalancingData == null) {
				return;
			}

			// The localization key is "rarity_" followed by the rarity number, for example
			// "rarity_3".
			rarityLabel.text = DIContainer.LocaService.Tr("rarity_" + itemBalancingData.Rarity);
		});
	}

	private IEnumerator ShowNewStatsDelayed() {
		if (m_statContainer != null) {
			m_statContainer.gameObject.SetActive(true);
		}

		yield return new WaitForSeconds(m_newStatsDelay);

		InitializeStatChanges(m_newStats);
	}

	private void InitializeStatChanges(Dictionary<string, float> statsToShow) {
		if (m_statContainer == null || m_statPrefab == null) {
			return;
		}
		for (int i = m_statContainer.childCount - 1; i >= 0; i--) {
			m_root.ReparentAndDestroy(m_statContainer.GetChild(i).gameObject);
		}

		// Each stat entry gets its own row. A row whose prefab lacks AttributeStatChangeBlind
		// stays in the container without being initialized.
		foreach (KeyValuePair<string, float> keyValuePair in statsToShow) {
			string statKey = keyValuePair.Key;

			Transform statInstance = Instantiate(m_statPrefab);
			if (statInstance == null) {
				continue;
			}

			statInstance.transform.SetParent(m_statContainer);
			statInstance.transform.localScale = Vector3.one;
			
			AttributeStatChangeBlind attributeStatChangeBlind = statInstance.GetComponent<AttributeStatChangeBlind>();
			if (attributeStatChangeBlind == null) {
				continue;
			}
			
			float statValue = keyValuePair.Value;

			// Keys containing "PerCent" and the five listed flat keys are treated as fractions and
			// scaled by 100. Example: 0.15 is shown as 15 with the percentage flag set.
			bool isPercentageKey = statKey.Contains("PerCent")
			                       || statKey == "ThornsFlat"
			                       || statKey == "PenetrationFlat"
			                       || statKey == "CritDamageFlat"
			                       || statKey == "CriticalChanceFlat"
			                       || statKey == "EvasionChanceFlat";
			if (isPercentageKey) {
				statValue *= 100;
			}

			attributeStatChangeBlind.Initialize(statKey, 0, statValue, isPercentageKey);
		}
	}
	
	public void OnOkPressed() {
		m_uiRoot.RemoveUiState();
		m_root.Registry.GetMonoBehaviour<UpgradeUIScene>().OpenEvolveCategory();
	}
}
