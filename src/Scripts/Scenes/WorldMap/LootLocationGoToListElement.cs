/*
 * Shows one list entry that names a feature where loot can be found, together with its loot
 * chance. On a go-to press it leaves the current screen for that feature. Initialize stores the
 * feature and two callbacks and fills both texts from localization. OnGoToButtonPressed pops the
 * UI stack, runs the before-switch callback and dispatches on the feature type. Each destination
 * is handed m_mainStateName, and the expedition and gacha paths also get the switch-back callback.
 */
using System;
using SAC.Shared.Enums;
using TMPro;
using UnityEngine;
using SacGame;

public class LootLocationGoToListElement : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI m_lootFeatureNameText;

	[SerializeField]
	private TextMeshProUGUI m_lootChanceText;

	[SerializeField]
	private string featureLocaIdentPrefix;

	[SerializeField]
	private string lootChanceLocaIdentPrefix;

	private FeatureType m_featureType;

	private Action m_beforeFeatureSwitchCallback;

	private Action m_onSwitchBackCallback;

	private string m_mainStateName;

	/// <summary>
	/// These properties look the services up from the registry on every access rather than caching
	/// them.
	/// </summary>
	private Root m_root
	{
		get
		{
			return Root.Instance;
		}
	}

	private LoadingUIScene m_loadingUiScene
	{
		get
		{
			return m_root.Registry.GetMonoBehaviour<LoadingUIScene>();
		}
	}

	private GachaUIScene m_gachaUIScene
	{
		get
		{
			return m_root.Registry.GetMonoBehaviour<GachaUIScene>();
		}
	}

	private HarvestUIScene m_harvestUiScene
	{
		get
		{
			return m_root.Registry.GetMonoBehaviour<HarvestUIScene>();
		}
	}

	private Chimera.UI.UIRoot m_uiRoot
	{
		get
		{
			return m_root.Registry.GetMonoBehaviour<Chimera.UI.UIRoot>();
		}
	}

	public void Initialize(FeatureType featureType, FeatureLootChance featureLootChance, Action beforeFeatureSwitchCallback, Action onSwitchBackCallback, string mainStateName = null)
	{
		m_featureType = featureType;
		m_beforeFeatureSwitchCallback = beforeFeatureSwitchCallback;
		m_onSwitchBackCallback = onSwitchBackCallback;
		m_mainStateName = mainStateName;
		// Loca idents are the prefix plus the lowercased enum name, so FeatureType.BlackMarket
		// becomes the prefix followed by "blackmarket".
		m_lootFeatureNameText.text = DIContainer.LocaService.Tr(featureLocaIdentPrefix + featureType.ToString().ToLower());
		m_lootChanceText.text = DIContainer.LocaService.Tr(lootChanceLocaIdentPrefix + featureLootChance.ToString().ToLower());
	}

	public void OnGoToButtonPressed()
	{
		ControllerContainer.UiStack.RemoveNextObjectFromStack();
		if (m_beforeFeatureSwitchCallback != null)
		{
			m_beforeFeatureSwitchCallback();
		}
		// Feature types other than these three do nothing beyond the stack pop and callback above.
		switch (m_featureType)
		{
		case FeatureType.BlackMarket:
			GoToGacha();
			break;
		case FeatureType.Harvest:
			GoToExpedition();
			break;
		case FeatureType.Dungeon:
			GoToDungeon();
			break;
		}
	}

	private void GoToExpedition()
	{
		m_root.WaitForUiRootTransition(delegate
		{
			// Initializes the harvest scene with a delegate that switches to Menu_Expedition and
			// then pushes a HarvestUIScene stack entry whose back action closes the harvest UI.
			m_harvestUiScene.Initialize(m_mainStateName, delegate
			{
				m_uiRoot.SwitchUiState("Menu_Expedition", delegate
				{
					ControllerContainer.UiStack.AddUiStateToStack("HarvestUIScene", delegate
					{
						m_harvestUiScene.CloseHarvestUI();
					});
				});
			}, m_onSwitchBackCallback);
		});
	}

	private void GoToGacha()
	{
		m_loadingUiScene.SetLoadingActions(null, delegate
		{
			m_root.SACUiLoader.SwitchUiMainState(UIMainState.Gacha, delegate
			{
				m_gachaUIScene.Initialize();
				m_root.SceneLoader.LoadScene("Gacha", delegate
				{
					m_uiRoot.SwitchUiState("Menu_Gacha", m_loadingUiScene.HideLoadingScreen);
				});
			});
		}, null, delegate
		{
			// Pushes Menu_Gacha onto the UI stack with a back action that deregisters the gacha
			// timer and reloads the camp at m_mainStateName, then clears the feature-loading flag.
			ControllerContainer.UiStack.AddUiStateToStack("Menu_Gacha", delegate
			{
				m_gachaUIScene.DeRegisterTimer();
				m_root.SACUiLoader.LoadCamp(m_mainStateName, m_onSwitchBackCallback);
			});
			m_root.SACUiLoader.SetFeatureLoading(false);
		}, true, LoadingScreenType.Camp);
	}

	private void GoToDungeon()
	{
		m_root.WaitForUiRootTransition(delegate
		{
			m_root.SACUiLoader.SwitchUiScene<DungeonUiScene>(new DungeonUiScene.DungeonUiSceneParameters
			{
				NextUiScene = "Menu_Dungeon",
				PreviousScene = m_mainStateName,
				IsLastStageFinished = false
			}, true);
		});
	}
}
