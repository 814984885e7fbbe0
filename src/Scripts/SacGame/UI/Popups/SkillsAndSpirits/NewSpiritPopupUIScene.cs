/*
 * Shows the popup for a spirit that was just gained or raised, with its large icon, star rating,
 * name and passive bonus. Awake registers the scene in the root registry. Initialize takes the
 * spirit's balancing data and inventory entry and fills every field from them. The popup leaves
 * either by removing its UI state or by stepping the UI stack back.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SAC.Shared.BalancingData;
using SAC.Shared.Models;

public class NewSpiritPopupUIScene : Chimera.UI.BaseUIScene
{
	[SerializeField]
	private TextMeshProUGUI m_headerText;
	[SerializeField]
	private RawImage m_spiritRawImage;
	[SerializeField]
	private Image[] m_spiritStars;
	[SerializeField]
	private TextMeshProUGUI m_spiritNameText;
	[SerializeField]
	private TextMeshProUGUI m_spiritPassiveBonus;

	protected override void Awake()
	{
		base.Awake();

		// There is no null check on m_root here, so this scene needs the root to exist before
		// Awake runs.
		m_root.Registry.AddMonoBehaviour<NewSpiritPopupUIScene>(this);
	}

	public void Initialize(PassiveSkillBalancingData passiveSkillBalancingData, InventoryData spiritInventoryData)
	{
		// If either argument is null the popup keeps whatever it showed last.
		if(passiveSkillBalancingData == null || spiritInventoryData == null)
		{
			return;
		}

		// The inventory value is used as the spirit's level. A value below 2 (for example 1, a
		// first summon) picks the summon header, and 2 or more picks the upgrade header.
		m_headerText.text = DIContainer.LocaService.Tr(spiritInventoryData.Value < 2 ? "ui_popup_new_spirit_summon_header" : "ui_popup_new_spirit_upgrade_header");

		Texture icon = null;
		// The large icon is looked up by the icon name plus "_Large". If no texture is found, the
		// previous texture stays in place.
		if (DIContainer.AssetService.TryGetInterfaceTexture(passiveSkillBalancingData.IconName + "_Large", out icon))
		{
			m_spiritRawImage.texture = icon;
		}

		// Star images are switched by the skill data controller from the same inventory value that
		// chose the header.
		ControllerContainer.SkillData.InitializeSpiritStars(spiritInventoryData.Value, m_spiritStars);
		m_spiritNameText.text = DIContainer.LocaService.Tr(passiveSkillBalancingData.NameId + "_name");
		// The bonus description is built from the spirit's inventory name and its current value,
		// so it matches the level shown by the stars.
		m_spiritPassiveBonus.text = DIContainer.LocaParsing.GetLocalizedSkillDescription(m_root.Inventory.GetInventoryDataName(spiritInventoryData.Name), spiritInventoryData.Value, true, true);
	}

    public void CloseNewSpiritPopup()
    {
        // Removes this popup's UI state directly, without using the UI stack.
        m_uiRoot.RemoveUiState();
    }

    public void OnOkButtonPressed()
    {
        // Steps the UI stack back. This is the path the OK button uses.
        ControllerContainer.UiStack.Back();
    }
}
