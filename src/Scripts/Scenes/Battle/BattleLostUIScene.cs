/*
 * Screen shown after a lost battle, offering replay, camp or map. Start registers it and has Root
 * clean up the battlefield once the add transition finishes. The current battle type decides both
 * whether replay is interactable on enable and whether the map button leads to the dungeon UI or
 * the world map.
 */
using Chimera.UI;
using UnityEngine;
using UnityEngine.UI;
using SAC.Shared.Enums;
using SacGame;

/// <summary>
/// Script for the information screen shown after loosing a battle.
/// </summary>
public class BattleLostUIScene : BaseUIScene {
	[SerializeField]
	private Image m_levelUpImage;
	[SerializeField]
	private Image m_upgradeImage;
	[SerializeField]
	private Image m_enhanceImage;
	[SerializeField]
	private AnimatedButton m_replayButton;

	private BattleUIScene m_battleUIScene;

	private LoadingUIScene m_loadingUiScene {
		get {
			return m_root.Registry.GetMonoBehaviour<LoadingUIScene>();
		}
	}

	private WorldMapUIScene m_worldMapUiScene {
		get {
			return m_root.Registry.GetMonoBehaviour<WorldMapUIScene>();
		}
	}

	private BattlePreparationUIScene m_battlePrepUIScene {
		get {
			return m_root.Registry.GetMonoBehaviour<BattlePreparationUIScene>();
		}
	}

	protected override void Start() {
		base.Start();

		if( m_root != null ) {
			m_root.Registry.AddMonoBehaviour<BattleLostUIScene>( this );

			m_uiChild.AddFinished.AddListener( m_root.CleanupBattlefield );
		}

		SetupImages();
	}

	private void OnEnable() {
		if( m_replayButton != null ) {
			m_replayButton.interactable = m_root.Gamestate.CurrentBattleType != BattleType.Dungeon;
		}
	}

	private void SetupImages() {
		Sprite sprite = null;
		// A banner keeps its current sprite when a lookup fails. The same local is reused for all
		// three lookups.
		if( DIContainer.AssetService.TryGetInterfaceSprite( "Banner_Level", out sprite ) ) {
			m_levelUpImage.sprite = sprite;
		}

		if( DIContainer.AssetService.TryGetInterfaceSprite( "Banner_Upgrade", out sprite ) ) {
			m_upgradeImage.sprite = sprite;
		}

		if( DIContainer.AssetService.TryGetInterfaceSprite( "Banner_Enhance", out sprite ) ) {
			m_enhanceImage.sprite = sprite;
		}
	}

	/// <summary>
	/// Restarts the current battle.
	/// </summary>
	public void GoToReplayBattle() {
		// Behind the world-map loading screen, this switches to the world map and sets the current
		// stage without the extra flag. It then rebuilds the UI stack as world map, chapter map,
		// battle preparation, each with its back handler, and hides the loading screen once battle
		// preparation is shown.
		m_loadingUiScene.SetLoadingActions( null, () => {
			m_root.SACUiLoader.SwitchUiMainState( UIMainState.WorldMap, () => {
				m_battlePrepUIScene.SetStageId( m_root.Gamestate.CurrentStageId, false );
				ControllerContainer.UiStack.ClearStack();
				ControllerContainer.UiStack.AddUiStateToStack( "Menu_WorldMap", m_worldMapUiScene.GoBack );
				ControllerContainer.UiStack.AddUiStateToStack( "Menu_ChapterMap", m_worldMapUiScene.GoBack );
				ControllerContainer.UiStack.AddUiStateToStack( "Menu_BattlePreperation", m_battlePrepUIScene.GoBackToWorldMap );
				m_uiRoot.SwitchUiState( "Menu_BattlePreparation", m_loadingUiScene.HideLoadingScreen );
			}, false );
		}, null, null, true, LoadingScreenType.Worldmap );
	}

	/// <summary>
	/// After fail screen, go to camp.
	/// </summary>
	public void GoToCamp() {
		m_root.SACUiLoader.LoadCamp( null, null, true );
	}

	public void GoToMap() {
		if( m_root.Gamestate.CurrentBattleType == BattleType.Dungeon ) {
			// Dungeon battles return to the dungeon screen with camp as the previous scene, marked
			// as not having finished the last stage.
			m_root.SACUiLoader.SwitchUiScene<DungeonUiScene>( new DungeonUiScene.DungeonUiSceneParameters() { NextUiScene = "Menu_Dungeon", PreviousScene = "Menu_Camp", IsLastStageFinished = false }, true );
		} else {
			m_root.SACUiLoader.PrepareSwitchToWorldMap( false );
		}
	}
}
