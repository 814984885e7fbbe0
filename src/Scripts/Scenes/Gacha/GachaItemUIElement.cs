/*
 * Shows one item won from the gacha: its localized name, a spawn animation, its inventory slot and
 * a rarity effect. Initialize takes name and rarity from the item's balancing data when it has
 * any. Otherwise it uses the inventory name with rarity 1. RemoveSpecialFx hides all four effects.
 */
using UnityEngine;
using TMPro;
using SAC.Shared.Models;

public class GachaItemUIElement : MonoBehaviour 
{
	#region Inspector Fields
	//UI
	[SerializeField]
	private TextMeshProUGUI m_gachaItemText;
	[SerializeField]
	private Animator m_gachaItemAnimator;
	[SerializeField]
	private InventoryBlind m_inventoryItemSlot;

	[SerializeField]
	private GameObject m_effectUncommon;
	[SerializeField]
	private GameObject m_effectRare;
	[SerializeField]
	private GameObject m_effectEpic;
	[SerializeField]
	private GameObject m_effectLegendary;

	#endregion

	#region Internals
	private SACAssetProvider m_assetProvider;
	#endregion

	private Root m_root { get {return Root.Instance;}}

	public void Initialize(InventoryData gachaItemData)
	{
		// The asset provider is fetched from the registry on first use and kept.
		if(m_assetProvider == null)
		{
			m_assetProvider = Root.Instance.Registry.GetMonoBehaviour<SACAssetProvider>();
		}

		InventoryDataPackage dataPackage = new InventoryDataPackage(gachaItemData);

		string gachaItemName = string.Empty;
		int gachaItemRarity;
		if(dataPackage.m_ItemBalancingData != null)
		{
			gachaItemName = dataPackage.m_ItemBalancingData.LocaIdent + "_name";
			// A rarity of 0 or below is treated as 1, which shows no effect. Rarities 2 to 5 each
			// turn on exactly one effect, and higher values turn on none.
			gachaItemRarity = dataPackage.m_ItemBalancingData.Rarity > 0 ? dataPackage.m_ItemBalancingData.Rarity : 1;
		}
		else
		{
			gachaItemName = dataPackage.m_InventoryName + "_name";
			gachaItemRarity = 1;
		}
		m_gachaItemText.text = DIContainer.LocaService.Tr(gachaItemName);
		m_gachaItemAnimator.SetTrigger("Spawn");
		m_inventoryItemSlot.Initialize(gachaItemData,null, null);
		m_effectUncommon.SetActive(gachaItemRarity == 2);
		m_effectRare.SetActive(gachaItemRarity == 3);
		m_effectEpic.SetActive(gachaItemRarity == 4);
		m_effectLegendary.SetActive(gachaItemRarity == 5);
	}

	public void RemoveSpecialFx()
	{
		m_effectUncommon.SetActive(false);
		m_effectRare.SetActive(false);
		m_effectEpic.SetActive(false);
		m_effectLegendary.SetActive(false);
	}
}
