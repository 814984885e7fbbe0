/*
 * Opens one or two inventory info popups side by side, with an optional connector between them.
 * OpenInfoPopup checks the amount of content against the layout, keeps the close callback and
 * fills up to two popup slots. CloseStartCallback later calls that stored callback. The scene is
 * added to the root registry in Awake and removed in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;
using SAC.Shared.Models;
using SAC.Shared.Enums;

public class InventoryPopupUIScene : Chimera.UI.BaseUIScene
{
	[SerializeField]
	private List<InventoryInfoPopup> m_infoPopups;

	[SerializeField]
	private GameObject m_popupConnection;

	private System.Action<InventorySubType, bool> m_callbackAction;

	protected override void Awake()
	{
		base.Awake();
		if (m_root == null)
		{
			return;
		}
		m_root.Registry.AddMonoBehaviour<InventoryPopupUIScene>(this);
	}

	void OnDestroy()
	{
		// Unlike Awake, this has no null check on m_root.
		m_root.Registry.RemoveMonoBehaviour<InventoryPopupUIScene>();
	}

	public void OpenInfoPopup(InfoPopupPositioning elementPositioning, List<InventoryData> contentToShow, InventoryBlind.InventoryBlindSettings inventoryBlindSettings, System.Action<InventorySubType, bool> closeCallback, System.Action<System.Action> saveInventoryChangesCallback, string callingMenu = null)
	{
		if (m_callbackAction != closeCallback)
		{
			m_callbackAction = closeCallback;
		}

		// The bottom-left/bottom-right layout needs exactly two entries and the mid layout exactly
		// one. Any other layout skips this check.
		if (elementPositioning == InfoPopupPositioning.BottomLeft_BottomRight)
		{
			if (contentToShow.Count != 2)
			{
				DebugLog.Error(GetType(), "Given content to show has an invalid amount! -> " +contentToShow.Count+ " (should be 2)");
				return;
			}
		}
		else if (elementPositioning == InfoPopupPositioning.Mid)
		{
			if (contentToShow.Count != 1)
			{
				DebugLog.Error(GetType(), "Given content to show has an invalid amount! -> " +contentToShow.Count+ " (should be 1)");
				return;
			}
		}

		m_popupConnection.SetActive(true);
		// Exactly two slots are always handled, so m_infoPopups needs at least two entries. A slot
		// with no content or null content is hidden, and the connector is hidden with it.
		for (int i = 0; i < 2; i++)
		{
			if (i <= contentToShow.Count - 1 && contentToShow[i] != null)
			{
				m_infoPopups[i].gameObject.SetActive(true);
				// The fifth argument is false only for slot 0 when a non-null second entry exists.
				// For example, with two entries slot 0 gets false and slot 1 gets true, and with
				// one entry slot 0 gets true.
				m_infoPopups[i].Initialize(contentToShow[i], inventoryBlindSettings, m_callbackAction, !(i == 0 && contentToShow.Count > 1 && contentToShow[1] != null) , false, false, saveInventoryChangesCallback, callingMenu);
			}
			else
			{
				m_infoPopups[i].gameObject.SetActive(false);
				m_popupConnection.SetActive(false);
			}
		}
	}

    public void CloseStartCallback()
    {
        if(m_callbackAction != null)
        {
            // Calls the stored callback with None and false. Nothing happens if no popup has been
            // opened yet.
            m_callbackAction.Invoke(InventorySubType.None, false);
        }
    }
}
