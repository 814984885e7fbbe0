/*
 * An item slot used on the upgrade screens. Initialize stores the item, an amount label, an
 * optional press callback and a destroy-on-press flag, then sets the icon and the rarity
 * background. OnPressed passes the item to the callback and, if the flag is set, destroys the
 * slot.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO;
using SAC.Shared.Enums;
using SAC.Shared.Models;

public class UpgradeUIEnhancementMaterial : MonoBehaviour
{
	[SerializeField]
	private Image m_itemIcon;
	[SerializeField]
	private Image m_backgroundIcon;
	[SerializeField]
	private TMPro.TextMeshProUGUI m_txtAmount;
	[SerializeField]
	private GameObject m_deleteIcon;
	[SerializeField]
	private GameObject m_multiplier;
	private InventoryDataPackage m_inventoryDataPackage;
	private Action<InventoryData> m_selectionCallback;
	private bool m_destroyOnPress;

	[HideInInspector]
	public InventoryData m_InventoryDataItem;

	private Root m_root => Root.Instance;

	public void Initialize(InventoryData inventoryData, int amount, Action<InventoryData> selectionCallback, bool destroyOnPress = true)
	{
		m_InventoryDataItem = inventoryData;
		m_inventoryDataPackage = new InventoryDataPackage(inventoryData);
		m_selectionCallback = selectionCallback;
		m_destroyOnPress = destroyOnPress;
		if (m_txtAmount != null)
		{
			// The amount label is shown only above 1, so a single item shows no number.
			m_txtAmount.gameObject.SetActive(amount > 1);
			if (amount > 1)
			{
				m_txtAmount.text = amount.ToString();
			}
		}
		InitializeItemIcons();
	}

	/// <summary>
	/// If the icon name or its sprite is missing, this returns before setting the rarity background
	/// or hiding the delete icon.
	/// </summary>
	private void InitializeItemIcons()
	{
		string iconName = m_inventoryDataPackage.m_ItemBalancingData.IconName;
		if (string.IsNullOrEmpty(iconName) || !DIContainer.AssetService.TryGetInterfaceSprite(iconName, out var sprite))
		{
			return;
		}
		if (m_itemIcon != null)
		{
			m_itemIcon.sprite = sprite;
			m_itemIcon.SetNativeSize();
		}
		// Background sprite name is "InventorySlot_" followed by the rarity enum name.
		string strSpriteName = "InventorySlot_" + (ItemRarity)m_inventoryDataPackage.m_ItemBalancingData.Rarity;
		if (!m_root.SpriteAssignment.TryGetSprite(strSpriteName, out sprite))
		{
			return;
		}
		if (m_backgroundIcon != null)
		{
			m_backgroundIcon.sprite = sprite;
		}
		// The delete icon is hidden only on slots with no callback, whose press does nothing.
		if (m_deleteIcon != null && m_selectionCallback == null)
		{
			m_deleteIcon.SetActive(value: false);
		}
	}

	public void OnPressed()
	{
		if (m_selectionCallback != null)
		{
			m_selectionCallback(m_inventoryDataPackage.m_InventoryData);
		}
		if (m_destroyOnPress)
		{
			m_root.ReparentAndDestroy(base.gameObject, 0f);
		}
	}

	public void OnPress()
	{
	}

	public void OnRelease()
	{
	}

	/// <summary>
	/// A factor above 1 shows the multiplier as "x" plus the factor, so 1.5 shows "x1.5". Factors
	/// at or below 1 leave the multiplier as it was.
	/// </summary>
	public void CheckForBonusFactor(float factor)
	{
		if (!(factor <= 1f))
		{
			m_multiplier.SetActive(value: true);
			m_multiplier.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = "x" + factor;
		}
	}
}
