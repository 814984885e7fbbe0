/*
 * Fills one list row for a stage where a spirit can drop, showing a difficulty icon, chapter and
 * stage names, a chances counter, and either a go-to button or a lock. Intialize reads the loot
 * data and passes the unlock and chances flags to InitializeGoToButtonState, which picks one of
 * three visual states. Pressing the button runs SwitchToBattlePrep. That is a chain of nested
 * callbacks that closes the popup and the skills screen, loads the world map behind a loading
 * screen and ends in InitializeBattlePreparation.
 */
using Chimera.UI;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SpiritInfoStageListElement : MonoBehaviour
{
	[SerializeField]
	private Image m_difficultyImage;

	[SerializeField]
	private TextMeshProUGUI m_chapterNameText;

	[SerializeField]
	private TextMeshProUGUI m_stageNameText;

	[SerializeField]
	private TextMeshProUGUI m_chapterChancesText;

	[SerializeField]
	private Color m_chancesLeftColor;

	[SerializeField]
	private Color m_chancesEmptyColor;

	[SerializeField]
	private AnimatedButton m_gotoBattlePrepButton;

	[SerializeField]
	private GameObject m_lockedSymbol;

	[SerializeField]
	private TextMeshProUGUI m_unlockLevelText;

	private Root m_root
	{
		get
		{
			return Root.Instance;
		}
	}

	private UIRoot m_uiRoot
	{
		get
		{
			return m_root.Registry.GetMonoBehaviour<UIRoot>();
		}
	}

	private LoadingUIScene m_loadingUiScene
	{
		get
		{
			return m_root.Registry.GetMonoBehaviour<LoadingUIScene>();
		}
	}

	private BattlePreparationUIScene m_battlePreparationUiScene
	{
		get
		{
			return m_root.Registry.GetMonoBehaviour<BattlePreparationUIScene>();
		}
	}

	private WorldMapUIScene m_worldMapUiScene
	{
		get
		{
			return m_root.Registry.GetMonoBehaviour<WorldMapUIScene>();
		}
	}

	private SkillsUIScene m_skillsUiScene
	{
		get
		{
			return m_root.Registry.GetMonoBehaviour<SkillsUIScene>();
		}
	}

	private Camp m_camp
	{
		get
		{
			return m_root.Registry.GetMonoBehaviour<Camp>();
		}
	}

	public void Intialize(SpiritInfoPopupUIScene.SpiritLootData spiritLootData)
	{
		Sprite value = null;
		// The sprite key is built from the difficulty name; if no sprite is registered under it,
		// the image keeps the sprite it already had.
		if (m_root.SpriteAssignment.TryGetSprite("Stage_" + spiritLootData.m_StageBalancingData.Difficulty, out value))
		{
			m_difficultyImage.sprite = value;
		}
		m_chapterNameText.text = string.Format(DIContainer.LocaService.Tr("txt_chapter"), spiritLootData.m_StageBalancingData.Chapter);
		// The stage name is written only when balancing data exists for the chapter number used as
		// a string key; otherwise the text keeps its previous value.
		if (DIContainer.BalancingProvider.GetBalancingData<ChapterBalancingData>(spiritLootData.m_StageBalancingData.Chapter.ToString()) != null)
		{
			m_stageNameText.text = ControllerContainer.StageData.GetLocalizedStageName(spiritLootData.m_StageBalancingData);
		}
		// A stage with zero Chances has no limit to show, so the counter is hidden; for example,
		// Chances 3 with 1 left reads 1/3.
		bool hasChances = spiritLootData.m_StageBalancingData.Chances > 0;
		m_chapterChancesText.enabled = hasChances;
		if (hasChances)
		{
			m_chapterChancesText.text = $"{spiritLootData.m_ChancesLeft}/{spiritLootData.m_StageBalancingData.Chances}";
		}
		InitializeGoToButtonState(spiritLootData.m_StageBalancingData, spiritLootData.m_IsUnlocked, spiritLootData.m_ChancesLeft > 0);
	}

	private void InitializeGoToButtonState(StageBalancingData stageBalancingData, bool isStageUnlocked, bool hasChancesLeft)
	{
		// There are three cases. A locked stage shows the unlock level and the lock symbol. An
		// unlocked stage with no chances left shows only the lock. An unlocked stage with chances
		// left gets a click listener and a visible button.
		if (!isStageUnlocked)
		{
			int featureUnlockLevel = m_root.Unlocks.GetFeatureUnlockLevel(ControllerContainer.StageData.GetDifficultyFeatureType(stageBalancingData.Difficulty));
			m_unlockLevelText.text = string.Format(DIContainer.LocaService.Tr("generic_txt_levelnumber"), featureUnlockLevel);
		}
		else if (hasChancesLeft)
		{
			m_gotoBattlePrepButton.onClick.AddListener(delegate
			{
				SwitchToBattlePrep(stageBalancingData);
			});
		}
		m_chapterChancesText.color = (hasChancesLeft ? m_chancesLeftColor : m_chancesEmptyColor);
		m_unlockLevelText.gameObject.SetActive(!isStageUnlocked);
		m_lockedSymbol.SetActive(!isStageUnlocked || !hasChancesLeft);
		m_gotoBattlePrepButton.gameObject.SetActive(isStageUnlocked && hasChancesLeft);
	}

	private void SwitchToBattlePrep(StageBalancingData stageBalancingData)
	{
		// Back closes the current UI state first, and everything else waits for the UI root
		// transition; if no skills scene is registered at that point, nothing further happens.
		ControllerContainer.UiStack.Back();
		m_root.WaitForUiRootTransition(delegate
		{
			if (m_skillsUiScene != null)
			{
				m_skillsUiScene.PrepareSkillUiClose(delegate
				{
					// The loading scene is given camp activation and the switch to the world map
					// main state; battle preparation is set up only after that switch completes.
					m_loadingUiScene.SetLoadingActions(delegate
					{
						m_camp.ActivateCamp();
					}, delegate
					{
						m_root.SACUiLoader.SwitchUiMainState(UIMainState.WorldMap, delegate
						{
							InitializeBattlePreparation(stageBalancingData);
						});
					}, null, null, showLoadingUi: true, LoadingScreenType.Worldmap);
				});
			}
		});
	}

	private void InitializeBattlePreparation(StageBalancingData stageBalancingData)
	{
		m_battlePreparationUiScene.SetStageId(stageBalancingData.NameId);
		// The back stack is rebuilt from scratch, so backing out of battle preparation walks
		// through the chapter map and the world map rather than the popup this row came from.
		ControllerContainer.UiStack.ClearStack();
		ControllerContainer.UiStack.AddUiStateToStack("Menu_WorldMap", m_worldMapUiScene.GoBack);
		ControllerContainer.UiStack.AddUiStateToStack("Menu_ChapterMap", m_worldMapUiScene.GoBack);
		ControllerContainer.UiStack.AddUiStateToStack("Menu_BattlePreperation", m_battlePreparationUiScene.GoBackToWorldMap);
		m_root.Gamestate.CurrentChapterId = stageBalancingData.Chapter;
		// The camp is deactivated and the loading screen hidden only once the UI state switch has
		// completed.
		m_uiRoot.SwitchUiState("Menu_BattlePreparation", delegate
		{
			m_camp.DeactivateCamp();
			m_loadingUiScene.HideLoadingScreen();
		});
	}
}
