/*
 * Abstract base for one panel of the upgrade screen, where subclasses supply the item filter,
 * InitContent and SelectItem. Initialize must run first, because it sets m_root, the UI root and
 * the completion callback that the other methods rely on. ShowCategory defers its work to the end
 * of the frame. It then builds the subclass content and the item list, marks the item being
 * upgraded and plays the show animation.
 */
using System;
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;

public abstract class UpgradeUICategory : MonoBehaviour
{
	[SerializeField]
	public GameObject m_itemListRoot;

	[SerializeField]
	public UpgradeUIItemList m_itemList;

	protected Transform m_itemContainer;

	protected UpgradeUIScene.CategorySetup m_categorySetup;

	protected InventoryData m_itemToUpgrade;

	protected UIRoot m_uiRoot;

	protected Root m_root;

	protected System.Action m_updateCompleteCallback;

	/// <summary>
	/// Accepts every item by default; subclasses can narrow it before ShowCategory builds the list.
	/// </summary>
	protected Predicate<InventoryData> m_itemListFilter = (InventoryData inventoryData) => true;

	/// <summary>
	/// This state is applied in the item list to the item being upgraded, and it stays Blocked
	/// unless a subclass changes it.
	/// </summary>
	protected AdditionalInventorySlotState m_selectedItemState = AdditionalInventorySlotState.Blocked;

	private InventoryPopupUIScene m_inventoryPopupUiScene
	{
		get
		{
			return m_root.Registry.GetMonoBehaviour<InventoryPopupUIScene>();
		}
	}

	private ResourcesUIElement m_resourceUIElement
	{
		get
		{
			return m_root.Registry.GetMonoBehaviour<ResourcesUIElement>();
		}
	}

	protected abstract void InitContent();

	protected abstract void SelectItem(InventoryData inventoryData);

	public void Initialize(UpgradeUIScene.CategorySetup setup, System.Action<UpgradeUIScene.Category> updateCompleteCallback)
	{
		m_root = Root.Instance;
		// The UI root is looked up only once and reused on later calls.
		if (m_uiRoot == null)
		{
			m_uiRoot = m_root.Registry.GetMonoBehaviour<UIRoot>();
		}
		m_categorySetup = setup;
		if (m_itemList != null)
		{
			m_itemContainer = m_itemList.transform;
		}
		// Builds a multicast callback. Enhance and Evolve both notify Enhance and then Evolve, and
		// Forge notifies Forge and then Evolve. Any other category starts empty. In every case the
		// Mythstone resource bar is refreshed last.
		switch (m_categorySetup.m_Category)
		{
		case UpgradeUIScene.Category.Enhance:
		case UpgradeUIScene.Category.Evolve:
			m_updateCompleteCallback = delegate
			{
				updateCompleteCallback(UpgradeUIScene.Category.Enhance);
			};
			m_updateCompleteCallback += delegate
			{
				updateCompleteCallback(UpgradeUIScene.Category.Evolve);
			};
			break;
		case UpgradeUIScene.Category.Forge:
			m_updateCompleteCallback = delegate
			{
				updateCompleteCallback(UpgradeUIScene.Category.Forge);
			};
			m_updateCompleteCallback += delegate
			{
				updateCompleteCallback(UpgradeUIScene.Category.Evolve);
			};
			break;
		}
		m_updateCompleteCallback += delegate
		{
			m_resourceUIElement.RefreshResourceBarByType(InventorySubType.Mythstone);
		};
	}

	public void ShowCategory(InventoryData inventoryData, bool useAnimations = true)
	{
		m_itemToUpgrade = inventoryData;
		// At the end of the frame, the selected-state mark is applied only if an item to upgrade
		// was given. The Show trigger fires only when an animator is set and animations are
		// requested.
		m_root.CallDelayed(new WaitForEndOfFrame(), delegate
		{
			InitContent();
			m_itemList.Initialize(m_itemListFilter, SelectItem, m_categorySetup.m_AvailableAmountInCategoryLocaIdent);
			if (m_itemToUpgrade != null)
			{
				m_itemList.SetAdditionalState(inventoryData.Id, m_selectedItemState);
			}
			if (m_categorySetup.m_CategoryAnimator != null && useAnimations)
			{
				m_categorySetup.m_CategoryAnimator.SetTrigger("Show");
			}
		});
	}

	public void HideCategory()
	{
		if (m_categorySetup.m_CategoryAnimator != null)
		{
			m_categorySetup.m_CategoryAnimator.SetTrigger("Hide");
		}
	}

	public void ShowTooltip(InventoryData inventoryDataToDisplay)
	{
		m_uiRoot.AddUiState("Popup_Inventory", delegate
		{
			if (m_inventoryPopupUiScene != null)
			{
				m_root.AudioManager.PlayFromAsset("Sfx_UI_TooltipOpen");
				// The item is passed as the second entry, after null. Closing the popup removes
				// the UI state added here, and CloseStartCallback is also registered on the UI
				// stack.
				m_inventoryPopupUiScene.OpenInfoPopup(InfoPopupPositioning.LeftRight, new List<InventoryData>
				{
					null,
					inventoryDataToDisplay
				}, new InventoryBlind.InventoryBlindSettings(true, true, true, true, true), delegate(InventorySubType inventorySubType, bool inventoryChanged)
				{
					m_uiRoot.RemoveUiState();
				}, null, "Menu_Upgrade");
				ControllerContainer.UiStack.AddUiStateToStack("InventoryPopupUIScene", m_inventoryPopupUiScene.CloseStartCallback);
			}
		});
	}

	public void ToggleItemListRoot(bool setActive)
	{
		m_itemListRoot.gameObject.SetActive(setActive);
	}
}
