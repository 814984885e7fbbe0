using Chimera.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using SacGame;

/// <summary>
/// Controls switching between multiple scenes in a Ui context
/// </summary>
public partial class SACUILoading
{

    private UIMainState m_currentMainState;

    /// <summary>
    /// A hashset of names of game objects which should not be unloaded even if not referenced in an main state dependency
    /// </summary>
    private readonly HashSet<string> m_unloadingUnaffectedGameobjects = new HashSet<string>()
    {
        "TutorialController",
        "UIEventSystem",
        "UICamera",
        "Element_Loading",
        "Element_LoadingSpinner"
    };

    /// <summary>
    /// Dependencies between a main state and all scenes which are needed
    /// </summary>
    private readonly Dictionary<UIMainState, HashSet<string>> m_uiDependencies = new Dictionary<UIMainState, HashSet<string>>
    {
        {
            UIMainState.StartUp, new HashSet<string>
            {
                "Element_Loading",
                "Element_LoadingSpinner",
                "Element_Shortcuts",
                "Element_Tutorial",
                "Menu_CharacterSelection",
                "Menu_TutorialIntro"
            }
        },
        {
            UIMainState.Camp, new HashSet<string>
            {
                "Menu_Camp",
                "Menu_Shop",
                "Menu_Inventory",
                "Element_Loading",
                "Menu_Skills",
                "Menu_Missions",
                "Menu_PvP",
                "Menu_Messages",
                "Menu_Upgrade",
                "Menu_Expedition",
                "Menu_Leaderboards",
                "Menu_Friends",
                "Menu_Account",
                "Menu_About",
                "Menu_Settings",
                "Menu_Credits",
                "Menu_LanguageSelection",
                "Popup_StoryDialog",
                "Popup_Enhance",
                "Popup_Evolve",
                "Popup_Forge",
                "Popup_Spirit",
                "Popup_NewSpirit",
                "Popup_PvPRules",
                "Popup_BattleReport",
                "Popup_SpecialOffer",
                "Overlay_Transparent",
                "Overlay_Blur",
                "Element_Resources",
                "Element_LoadingSpinner",
                "Element_Shortcuts",
                "Element_Tutorial",
                "Element_ItemPreview",
                "Element_CurrencyPreview",
                "Element_EnemyPreview"
            }
        },
        {
            UIMainState.WorldMap, new HashSet<string>
            {
                "Menu_WorldMap",
                "Menu_BattlePreparation",
                "Element_Loading",
                "Menu_Inventory",
                "Menu_Skills",
                "Menu_Missions",
                "Menu_Upgrade",
                "Menu_Shop",
                "Menu_Expedition",
                "Popup_StoryDialog",
                "Popup_Enhance",
                "Popup_Evolve",
                "Popup_Forge",
                "Popup_Inventory",
                "Popup_NewSpirit",
                "Popup_Spirit",
                "Overlay_Transparent",
                "Overlay_Blur",
                "Element_Resources",
                "Element_Shortcuts",
                "Element_EnemyPreview",
                "Element_Tutorial",
                "Element_LoadingSpinner",
                "Element_ItemPreview",
                "Element_CurrencyPreview"
            }
        },
        {
            UIMainState.Battle, new HashSet<string>
            {
                "Menu_Combat",
                "Menu_Pause",
                "Menu_EnemyIntro",
                "Menu_BattleResult",
                "Element_Loading",
                "Menu_Defeat",
                "Menu_Shop",
                "Menu_PvPDefeat",
                "Menu_PvPResult",
                "Popup_StoryDialog",
                "Overlay_Transparent",
                "Overlay_Blur",
                "Element_LoadingSpinner",
                "Element_Shortcuts",
                "Element_Tutorial",
                "Element_ItemPreview",
                "Element_Resources",
                "Element_Victory",
                "Element_CurrencyPreview",
                "Element_EnemyPreview"
            }
        },
        {
            UIMainState.Gacha, new HashSet<string>
            {
                "Menu_Gacha",
                "Menu_Shop",
                "Element_Loading",
                "Menu_Inventory",
                "Menu_Upgrade",
                "Menu_Skills",
                "Popup_StoryDialog",
                "Popup_Inventory",
                "Popup_Enhance",
                "Popup_Evolve",
                "Popup_Forge",
                "Popup_NewSpirit",
                "Overlay_Transparent",
                "Overlay_Blur",
                "Element_Resources",
                "Element_LoadingSpinner",
                "Element_Shortcuts",
                "Element_Tutorial",
                "Element_CurrencyPreview"
            }
        }
    };

    /// <summary>
    /// Event system of the current UI
    /// </summary>
    private EventSystem m_uiEventSystem;
    /// <summary>
    /// Is this object currently loading some scenes?
    /// </summary>
    private bool m_featureIsLoading;
    /// <summary>
    /// Only start switch if another switch is not done
    /// </summary>
    private bool m_isBusy;
    /// <summary>
    /// This dictionary contains loading states of scenes in the current main state
    /// </summary>
    private Dictionary<string, bool> m_sceneLoadingStates;

    // Access
    public UIMainState CurrentMainState => m_currentMainState;
    private Root m_root => Root.Instance;
    private Chimera.UI.UIRoot m_uiRoot => Root.Instance.Registry.GetMonoBehaviour<Chimera.UI.UIRoot>();
    private Camp m_camp => Root.Instance.Registry.GetMonoBehaviour<Camp>();
    private CharacterSlotHandler m_characterSlotHandler => Root.Instance.Registry.GetMonoBehaviour<CharacterSlotHandler>();
    private LoadingUIScene m_loadingUiScene => m_root.Registry.GetMonoBehaviour<LoadingUIScene>();
    private WorldMapUIScene m_worldMapUiScene => m_root != null ? Root.Instance.Registry.GetMonoBehaviour<WorldMapUIScene>() : null;
    private PvPUIScene m_pvpUiScene => m_root.Registry.GetMonoBehaviour<PvPUIScene>();

    /// <summary>
    /// Is this object or one of its managed classes loading atm?
    /// </summary>
    public bool IsFeatureLoading => m_featureIsLoading;

    #region Core

    public void SwitchUiMainState(UIMainState mainState, Action finishCallback, bool forceReload = false)
    {
        if (m_isBusy)
        {
            return;
        }

        if (mainState == m_currentMainState && !forceReload)
        {
            if (finishCallback != null)
                finishCallback();

            return;
        }

        if (m_uiRoot == null)
        {
            DebugLog.Error(GetType(), "Main state switch called before ui root has been loaded!");
            return;
        }

        m_isBusy = true;

        // Unload all scenes from the last main state
        if (m_currentMainState != UIMainState.ApplicationStart)
        {
            // Add all necessary ui scene dependencies
            HashSet<string> ignoreScenes = new HashSet<string>();

            if (!forceReload)
            {
                m_uiDependencies.TryGetValue(mainState, out ignoreScenes);
            }

            UnloadScenes(ignoreScenes);
        }

        // Update the current main state
        m_currentMainState = mainState;

        // Set new scenes to be loaded
        if (m_currentMainState != UIMainState.ApplicationStart)
        {
            // Update newly instantiated scenes with considered ignore scenes
            UpdateScenes(true, null, finishCallback);
        }
        else
        {
            m_isBusy = false;

            if (finishCallback != null)
                finishCallback();
        }

        // Reset any previous overlay
        if (m_uiRoot != null)
            m_uiRoot.DisableAllOverlays();

        // Clear memory
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    /// <summary>
    /// Unloads all scenes of the scene root, taking into account some exceptions.
    /// Furthermore, a list of ignore scenes is defined, which
    /// prevents this scene from being unloaded, when the ignore flag is used.
    /// </summary>
    /// <param name="ignoreScenes">A hashset containing a list of ignore scenes</param>
    private void UnloadScenes(HashSet<string> ignoreScenes)
    {
        // Create a list of scene names to unload
        List<string> removalList = new List<string>();

        // Collect all scenes which should be removed
        for (int i = 0; i < m_uiRoot.UiLoader.m_SceneRoot.childCount; i++)
        {
            GameObject scene = m_uiRoot.UiLoader.m_SceneRoot.GetChild(i).gameObject;

            if (scene == null || m_unloadingUnaffectedGameobjects.Contains(scene.name) || ignoreScenes == null ||
                ignoreScenes.Contains(scene.name))
            {
                continue;
            }

            removalList.Add(scene.name);
        }

        // Remove all not to be ignored scenes from current scene root
        for (int i = 0; i < removalList.Count; i++)
        {
            m_uiRoot.UiLoader.UnloadUIScene(removalList[i]);
        }
    }

    /// <summary>
    /// Updates the scenes of the ui scene root, taking into account the current mainState
    /// </summary>
    /// <param name="loadScenes">If set to true the scenes are instantiated rather than deleted
    /// else only the loading is invoked, disabling all not needed scenes</param>
    /// <param name="finishCallback">An action which is called after all scenes have finished loading</param>
    /// <param name="ignoreScenes">A list of scenes, which should not be loaded</param>
    private void UpdateScenes(bool loadScenes, HashSet<string> ignoreScenes = null, Action finishCallback = null)
    {
        // Prepare the list of loading states
        if (loadScenes)
            m_sceneLoadingStates = new Dictionary<string, bool>();

        // Add all necessary ui scene dependencies
        HashSet<string> neededUiScenes;

        if (m_uiDependencies.TryGetValue(m_currentMainState, out neededUiScenes))
        {
            // Add a coroutine handle for every ui scene, which waits until this ui scene
            // has been loaded completely
            if (loadScenes)
            {
                foreach (string sceneName in neededUiScenes)
                {
                    m_sceneLoadingStates.Add(sceneName, false);
                }
            }

            m_root.StartCoroutine(SceneLoadingCoroutine(neededUiScenes, ignoreScenes, loadScenes, finishCallback));
        }
        else
        {
            DebugLog.Error(GetType(), "Couldn't find ui setup for main state: " + m_currentMainState);
        }
    }

    /// <summary>
    /// This is a coroutine method used for loading scene dependencies of all clean ui scenes
    /// for the current main state tasks. NOTE: it is asynchron, to prevent big stuttering while
    /// loading. Coroutines however, do not wait until all tasks have been finished. This is why
    /// this method waits until all tasks have been completed after all ui scenes have been loaded
    /// by the ui root. As soon as all tasks are completed, the finish callback is called.
    /// </summary>
    /// <param name="scenesToUpdate">A list of scenes to load</param>
    /// <param name="scenesToIgnore">A list of scense which should not be loaded</param>
    /// <param name="loadScenes">Determines if the scenes should be loaded or unloaded</param>
    /// <param name="finishCallback">A callback method to be called when completely finished</param>
    private IEnumerator SceneLoadingCoroutine(HashSet<string> scenesToUpdate, HashSet<string> scenesToIgnore, bool loadScenes, Action finishCallback = null)
    {
        int sceneCount = scenesToUpdate.Count;
        int loadedSceneCount = 0;
        bool sceneDone;

        foreach (string sceneName in scenesToUpdate)
        {
            sceneDone = false;

            // Load the scene
            if (loadScenes)
            {
                m_uiRoot.LoadUiScene(sceneName, loadingInfo =>
                {
                    sceneDone = true;
                    SceneLoadingCallback(loadingInfo);
                });

                while (!sceneDone)
                    yield return null;

                loadedSceneCount++;

                if (m_loadingUiScene != null)
                {
                    m_loadingUiScene.UpdateLoadingProgress(Mathf.Clamp01((float)loadedSceneCount / (float)sceneCount));
                }
            }
            // Unload the scene without giving away loading information
            else
            {
                if (scenesToIgnore == null || !scenesToIgnore.Contains(sceneName))
                {
                    m_uiRoot.UnloadUiScene(sceneName);
                }
            }
        }

        // Reset loading screen ui
        if (loadScenes && m_loadingUiScene != null)
        {
            m_loadingUiScene.FakeProgress = 0;
        }

        // Clear memory
        Resources.UnloadUnusedAssets();
        GC.Collect();

        if (loadScenes)
            m_isBusy = false;

        // Invoke finish callback
        if (finishCallback != null)
            finishCallback();
    }

    /// <summary>
    /// A callback method which is called whenever an ui scene has finished loading.
    /// </summary>
    /// <param name="loadingInfo">The created loading info of an ui scene</param>
    private void SceneLoadingCallback(UILoadingInfo loadingInfo)
    {
        if (loadingInfo == null)
        {
            DebugLog.Error(GetType(), "Called ui loading for an invalid ui scene name!");
            return;
        }

        if (m_sceneLoadingStates.ContainsKey(loadingInfo.m_LevelName))
        {
            m_sceneLoadingStates[loadingInfo.m_LevelName] = true;
        }

        foreach (KeyValuePair<string, bool> state in m_sceneLoadingStates)
        {
            if (!state.Value)
            {
                return;
            }
        }

        m_isBusy = false;
    }
    #endregion

    #region Sub Switches

    public void AddUiScene<TSceneType>(IUiSceneParameters parameters, bool deactivateCamp)
        where TSceneType : BaseUIScene
    {
        if (!string.IsNullOrEmpty(parameters.NextUiScene))
        {
            m_uiRoot.AddUiState(parameters.NextUiScene, () =>
            {
                InitializeUiScene<TSceneType>(parameters);
            }, () => { CleanupAfterUiSwitch(deactivateCamp); });
        }
    }

    public void SwitchUiScene<TSceneType>(IUiSceneParameters parameters, bool forceKeepOverlay = false)
        where TSceneType : BaseUIScene
    {
        if (typeof(TSceneType) == typeof(DungeonUiScene) && m_root.SACUiLoader.CurrentMainState == UIMainState.Battle)
        {
            var loadingScene = m_root.Registry.GetMonoBehaviour<LoadingUIScene>();
            loadingScene.SetLoadingActions(null, () =>
            {
                m_root.SACUiLoader.SwitchUiMainState(UIMainState.Camp, () =>
                {
                    if (!string.IsNullOrEmpty(parameters.NextUiScene))
                    {
                        m_uiRoot.SwitchUiState(parameters.NextUiScene, () =>
                        {
                            InitializeUiScene<TSceneType>(parameters, true);
                        }, () =>
                        {
                            CleanupAfterUiSwitch(true);
                            loadingScene.HideLoadingScreen();
                        }, forceKeepOverlay);
                    }
                });
            }, null, null, true, LoadingScreenType.Camp);
        }
        else if (!string.IsNullOrEmpty(parameters.NextUiScene))
        {
            m_uiRoot.SwitchUiState(parameters.NextUiScene, () =>
            {
                InitializeUiScene<TSceneType>(parameters, true);
            }, () => { CleanupAfterUiSwitch(true); }, forceKeepOverlay);
        }
    }

    private void CleanupAfterUiSwitch(bool deactivateCamp)
    {
        SetFeatureLoading(false);
        if (m_camp != null && deactivateCamp)
        {
            m_camp.DeactivateCamp();
        }
    }

    public void PrepareSwitchToWorldMap(bool recreateCharacter = false)
    {
        m_loadingUiScene.SetLoadingActions(null, () =>
        {
            SwitchUiMainState(UIMainState.WorldMap, () =>
            {
                SwitchToWorldMap(recreateCharacter, false);
            });
        }, null, null, true, LoadingScreenType.Worldmap);
    }

    public void SwitchToWorldMap(bool recreateCharacter = false, bool isUiSwitchNeccessary = true)
    {
        if (m_characterSlotHandler != null)
        {
            if (recreateCharacter)
            {
                m_characterSlotHandler.RecreateHero(null);
            }
            m_characterSlotHandler.SetSlotActive(CharacterType.FriendA, false);
            m_characterSlotHandler.SetSlotActive(CharacterType.FriendB, false);
            m_characterSlotHandler.SetSetupActive(ScreenType.BattlePreparation, false);
            m_characterSlotHandler.ReparentCharacter(CharacterType.Hero, ScreenType.Placeholder, false);
        }

        if (isUiSwitchNeccessary)
        {
            m_uiRoot.SwitchUiState("Menu_WorldMap", () =>
            {
                ControllerContainer.UiStack.ClearStack();
                ControllerContainer.UiStack.AddUiStateToStack(
                   "Menu_WorldMap", m_worldMapUiScene.GoBack);
                ControllerContainer.UiStack.AddUiStateToStack(
                    "Menu_ChapterMap", m_worldMapUiScene.GoBack);
            }, m_loadingUiScene.HideLoadingScreen);
        }
        else
        {
            m_uiRoot.AddUiState("Menu_WorldMap", () =>
            {
                ControllerContainer.UiStack.ClearStack();
                ControllerContainer.UiStack.AddUiStateToStack(
                   "Menu_WorldMap", m_worldMapUiScene.GoBack);
                ControllerContainer.UiStack.AddUiStateToStack(
                    "Menu_ChapterMap", m_worldMapUiScene.GoBack);
            }, m_loadingUiScene.HideLoadingScreen);
        }
    }

    /// <summary>
    /// This method can be used to go back to the camp.
    /// </summary>
    /// <param name="previousStateName">This is the previous camp state, which shall be opened after loading camp</param>
    /// <param name="onLoadingCampFinished">Is called when loading camp is finished</param>
    public void LoadCamp(string previousStateName = null, Action onLoadingCampFinished = null, bool clearBackStack = true)
    {
        if (clearBackStack)
        {
            // Reset backstack
            ControllerContainer.UiStack.ClearStack();
        }

        m_loadingUiScene.SetLoadingActions(null, () =>
        {
            // Load 3D part of the camp
            SwitchUiMainState(UIMainState.Camp, () =>
            {

                m_root.SceneLoader.LoadScene("Camp", () =>
                {
                    // Change to the correct screen parameters
                    m_characterSlotHandler.RecreateHero(null);
                    m_characterSlotHandler.SetSetupActive(ScreenType.Camp, true);
                    m_characterSlotHandler.ReparentCharacter(CharacterType.Hero, ScreenType.Camp);
                    var reflectionManager = m_root.Registry.GetMonoBehaviour<ReflectionManager>();
                    if (reflectionManager != null)
                    {
                        reflectionManager.m_isActive = true;
                    }
                    m_uiRoot.SwitchUiState(string.IsNullOrEmpty(previousStateName) ? "Menu_Camp" : previousStateName, () =>
                    {
                        m_loadingUiScene.HideLoadingScreen();

                        if (onLoadingCampFinished != null)
                        {
                            onLoadingCampFinished();
                        }
                    });
                }, false);
            });
        }, null, null, true, LoadingScreenType.Camp);
    }

    /// <summary>
    /// Tries to go back to camp, or loads the camp if it does not exist
    /// </summary>
    public void GoBackToCamp()
    {
        if (m_camp == null)
        {
            m_root.SACUiLoader.LoadCamp();
        }
        else
        {
            m_characterSlotHandler.SetSetupActive(ScreenType.Camp, true);
            m_characterSlotHandler.ReparentCharacter(CharacterType.Hero, ScreenType.Camp);
            m_characterSlotHandler.SetSetupActive(ScreenType.PvPArena, false);
            m_characterSlotHandler.SetSlotActive(CharacterType.PvPEnemy, false);
            m_uiRoot.SwitchUiState("Menu_Camp");
        }
    }

    public void SetFeatureLoading(bool isLoading)
    {
        if (isLoading == m_featureIsLoading)
        {
            return;
        }
        m_featureIsLoading = isLoading;
        if (isLoading)
        {
            m_uiRoot.DeRegisterInput();
        }
    }

    public void SwitchToPvpUi()
    {
        m_loadingUiScene.SetLoadingActions(null, () =>
        {
            SwitchUiMainState(UIMainState.Camp, () =>
            {
                // Initialize the base state of this back stack
                m_pvpUiScene.Initialize(PvPUiState.Arena, () =>
                {
                    m_uiRoot.AddUiState("Menu_PvP", m_loadingUiScene.HideLoadingScreen);
                }, null);
            });
        }, null, () => { m_root.SceneLoader.UnloadScene("Battleground"); }, true, LoadingScreenType.Camp);
    }
    #endregion

}
