/*
 * Fills in the level-up popup for a newly reached level, with separate header text and icon for
 * champion levels. Awake registers the scene in the root registry so other code can look it up.
 * Initialize fills the widgets once per display, and CloseLevelupPopup leaves by stepping the UI
 * stack back.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LevelUpPopupUIScene : Chimera.UI.BaseUIScene
{
	[SerializeField]
	private TextMeshProUGUI m_levelText;
	[SerializeField]
	private TextMeshProUGUI m_powerIncreasedText;
	[SerializeField]
	private TextMeshProUGUI m_rewardsText;
	[SerializeField]
	private TextMeshProUGUI m_headerTextLevelUp;

	[SerializeField]
	private Image m_championIcon;

	protected override void Awake()
	{
		base.Awake();
		// Without a root there is no registry to join, so the scene stays unregistered and Awake
		// ends here.
		if (m_root == null)
		{
			return;
		}
		m_root.Registry.AddMonoBehaviour<LevelUpPopupUIScene>(this);
	}

	/// <summary>
	/// Initialize popup
	/// </summary>
	/// <param name="level">actual level</param>
	/// <param name="isChampionLevel">true if this level is a champion level</param>
	public void Initialize(int level, bool isChampionLevel)
	{
		// The level is reported to the controller container before any text is set, so it happens
		// even if a widget reference is missing.
		ControllerContainer.UpsightController.ProcessLevelUp(level);

		if (m_headerTextLevelUp)
		{
			// The header key depends only on the champion flag: true gives
			// "ui_popup_level_up_champion_level_header", false gives
			// "ui_popup_level_up_level_header".
			string headerLocaKey = isChampionLevel ? "ui_popup_level_up_champion_level_header" : "ui_popup_level_up_level_header";
			m_headerTextLevelUp.text = DIContainer.LocaService.Tr(headerLocaKey);
		}

		// The UI child for the "Popup_LevelUp" state is looked up on the first call and reused
		// after that.
		if (m_uiChild == null)
		{
			m_uiChild = m_uiRoot.GetUiChildForState("Popup_LevelUp");
		}

		if (m_levelText != null)
		{
			m_levelText.text = level.ToString();
		}

		if(m_rewardsText != null)
		{
			m_rewardsText.text = string.Empty;
			// The reward text for the level comes from the root's unlocks, and the champion flag
			// selects which reward set is described.
			m_rewardsText.text = m_root.Unlocks.GetRewardTextForLevel(level, isChampionLevel);
		}

		if(m_championIcon != null)
		{
			// The champion icon shows only for champion levels, so a popup reused for a normal
			// level hides it again.
			m_championIcon.gameObject.SetActive(isChampionLevel);
		}

		// Unlike the other text fields, this one has no null check, so the power text reference
		// must be assigned in the scene.
		m_powerIncreasedText.text = m_root.Unlocks.GetPowerIncreasedText(level, isChampionLevel);
	}

	public void CloseLevelupPopup()
	{
		ControllerContainer.UiStack.Back();
	}

}
