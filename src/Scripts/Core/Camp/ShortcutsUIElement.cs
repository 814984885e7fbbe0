/*
 * Controls the camp shortcut bar and the menus it opens. When a UI root state change starts, it
 * closes the shortcut toggle, shows or hides the shortcuts element from a per-state table, and
 * records the last and parent states. When a change completes into a state that displays
 * shortcuts, it refreshes the attention markers. It opens inventory, skills and missions the same
 * way: initialise the target scene with the current state, switch to that state, then push a close
 * callback onto the UI stack. It also reports which features need an attention marker.
 */
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared.Enums;
using UnityEngine;
using UnityEngine.Events;

public class ShortcutsUIElement : BaseUIElement
{
  [SerializeField]
  private AnimatedToggle m_animatedToggle;
  [SerializeField]
  private CampShortcuts m_campShortcuts;

  /// <summary>
  /// Looked up from the registry on every access, so each use gets whichever scene is registered at
  /// that moment.
  /// </summary>
  private SkillsUIScene m_skillsUIScene
  {
    get { return m_root.Registry.GetMonoBehaviour<SkillsUIScene>(); }
  }

  private MissionUIScene m_missionUIScene
  {
    get { return m_root.Registry.GetMonoBehaviour<MissionUIScene>(); }
  }

  private TutorialController m_tutorialController
  {
    get { return m_root.Registry.GetMonoBehaviour<TutorialController>(); }
  }

  /// <summary>
  /// Per-state settings: whether the shortcuts element should be visible, and whether entering the
  /// state records the previous state as the parent.
  /// </summary>
  private struct ShortcutsState
  {
    public bool DisplayShortcutsUi;
    public bool SetParentState;

    public ShortcutsState(bool displayShortcutsUI, bool setParentState = false)
    {
      DisplayShortcutsUi = displayShortcutsUI;
      SetParentState = setParentState;
    }
  }

  /// <summary>
  /// States missing from this table leave the shortcuts visibility and the parent state unchanged.
  /// Only Menu_Camp and Menu_WorldMap show the shortcuts, and only Skills, Missions and Inventory
  /// record a parent state.
  /// </summary>
  private Dictionary<string, ShortcutsState> m_shortcutsUIStates = new Dictionary<string, ShortcutsState>
                                                                   {
                                                                       { "Menu_Camp", new ShortcutsState(true) },
                                                                       { "Menu_Skills", new ShortcutsState(false, true) },
                                                                       { "Menu_Missions", new ShortcutsState(false, true) },
                                                                       { "Menu_BattlePreparation", new ShortcutsState(false) },
                                                                       { "Menu_Inventory", new ShortcutsState(false, true) },
                                                                       { "Menu_Gacha", new ShortcutsState(false) },
                                                                       { "Menu_Shop", new ShortcutsState(false) },
                                                                       { "Menu_Upgrade", new ShortcutsState(false) },
                                                                       { "Menu_Expedition", new ShortcutsState(false) },
                                                                       { "Menu_Messages", new ShortcutsState(false) },
                                                                       { "Menu_Friends", new ShortcutsState(false) },
                                                                       { "Menu_Leaderboards", new ShortcutsState(false) },
                                                                       { "Menu_Vip", new ShortcutsState(false) },
                                                                       { "Menu_CharacterSelection", new ShortcutsState(false) },
                                                                       { "Menu_Account", new ShortcutsState(false) },
                                                                       { "Menu_Dungeon", new ShortcutsState(false) },
                                                                       { "Menu_DifficultySelection", new ShortcutsState(false) },
                                                                       { "Menu_WorldMap", new ShortcutsState(true) },
                                                                       { "Menu_Combat", new ShortcutsState(false) },
                                                                       { "Menu_BattleResult", new ShortcutsState(false) },
                                                                       { "Menu_Pause", new ShortcutsState(false) },
                                                                       { "Menu_Defeat", new ShortcutsState(false) },
                                                                       { "Menu_PvP", new ShortcutsState(false) },
                                                                       { "Element_Loading", new ShortcutsState(false) },
                                                                   };

  /// <summary>
  /// Last mapped state entered, excluding Element_Loading. It becomes the parent when a state
  /// flagged SetParentState starts.
  /// </summary>
  private string m_lastStateName;
  private string m_parentStateName;

  /// <summary>
  /// Cached on the first OpenInventory call, unlike the registry-backed properties above.
  /// </summary>
  private CharacterUIScene m_characterUiScene;

  protected override void Awake()
  {
    base.Awake();

    if (m_root != null)
    {
      // Registers this component so that other code can retrieve it through the registry.
      m_root.Registry.AddMonoBehaviour(this);
    }

    if (m_uiRoot != null)
    {
      // StateChanged carries the previous and next state and drives the markers after a change.
      // StateChangeStarted carries only the next state and drives visibility before the change.
      m_uiRoot.StateChanged.AddListener(UpdateAttentionMarkers);
      m_uiRoot.StateChangeStarted.AddListener(UpdateShortcutsDisplay);
    }
  }

  private void OnDestroy()
  {
    if (m_uiRoot != null)
    {
      // Removed so the UI root's events stop calling into this component once it is destroyed.
      m_uiRoot.StateChanged.RemoveListener(UpdateAttentionMarkers);
      m_uiRoot.StateChangeStarted.RemoveListener(UpdateShortcutsDisplay);
    }
  }

  private void UpdateShortcutsDisplay(string nextState)
  {
    // && binds tighter than ||, so the menu closes on every state change except when a tutorial is
    // active and the next state is Popup_Notification or Popup_Confirmation. This runs before the
    // table lookup, so unmapped states also close the menu.
    if (!m_tutorialController.IsTutorialActive || !nextState.Equals("Popup_Notification") && !nextState.Equals("Popup_Confirmation"))
    {
      CloseShortcutMenu();
    }

    ShortcutsState uiState;
    if (string.IsNullOrEmpty(nextState) || !m_shortcutsUIStates.TryGetValue(nextState, out uiState))
    {
      return;
    }

    // Visibility changes only when it differs from the table, which avoids repeated show or hide
    // calls.
    if (uiState.DisplayShortcutsUi && !m_uiRoot.GetUIElementForState("Element_Shortcuts").IsShown)
    {
      m_uiRoot.ShowUIElement("Element_Shortcuts");
    }
    else if (!uiState.DisplayShortcutsUi && m_uiRoot.GetUIElementForState("Element_Shortcuts").IsShown)
    {
      m_uiRoot.HideUIElement("Element_Shortcuts");
    }

    // Must run before m_lastStateName is overwritten. Example: Menu_Camp, then Element_Loading,
    // then Menu_Skills. Loading is not recorded, so the parent becomes Menu_Camp.
    if (uiState.SetParentState)
    {
      m_parentStateName = m_lastStateName;
    }

    if (!nextState.Equals("Element_Loading"))
    {
      m_lastStateName = nextState;
    }
  }

  private void UpdateAttentionMarkers(string previousState, string nextState)
  {
    ShortcutsState uiState;
    if (string.IsNullOrEmpty(nextState) || !m_shortcutsUIStates.TryGetValue(nextState, out uiState))
    {
      return;
    }

    // Markers refresh only when the new state shows the shortcuts, such as on a return to
    // Menu_Camp or Menu_WorldMap.
    if (uiState.DisplayShortcutsUi)
    {
      m_campShortcuts.UpdateAttentionMarkerStatus();
    }
  }

  public void CloseShortcutMenu()
  {
    m_animatedToggle.isOn = false;
  }

  public string GetParentState()
  {
    // Null until a state flagged SetParentState starts after another mapped state has been
    // recorded.
    return m_parentStateName;
  }

  public void OpenInventory()
  {
    if (m_characterUiScene == null)
    {
      m_characterUiScene = m_root.Registry.GetMonoBehaviour<CharacterUIScene>();
    }

    // CurrentState is read before SwitchUiState, so the scene receives the state being left.
    m_characterUiScene.Initialize(m_uiRoot.CurrentState);
    m_uiRoot.SwitchUiState("Menu_Inventory");
    // The stack entry pairs the state with the scene's CloseInventory as its close action.
    ControllerContainer.UiStack.AddUiStateToStack("Menu_Inventory", m_characterUiScene.CloseInventory);
  }

  public void OpenSkills()
  {
    // The property queries the registry each time, so this checks that a scene is registered right
    // now.
    if (m_skillsUIScene == null)
    {
      DebugLog.Error(GetType(), "Couldn't find skills ui scene!");
      return;
    }

    m_skillsUIScene.Initialize(m_uiRoot.CurrentState);
    m_uiRoot.SwitchUiState("Menu_Skills");
    // On close, the scene first prepares, and only its completion callback switches back to the
    // previous UI.
    ControllerContainer.UiStack.AddUiStateToStack(
                                                  "Menu_Skills",
                                                  () =>
                                                  {
                                                    m_skillsUIScene.PrepareSkillUiClose(
                                                                                        () =>
                                                                                        {
                                                                                          m_skillsUIScene.SwitchToPreviousUi();
                                                                                        });
                                                  });
  }

  public void OpenMissionUi(bool displayQuests)
  {
    // The spinner reason is removed only in the innermost callback, after both the upload and the
    // fetch have answered.
    ControllerContainer.LoadingSpinnerController.AddLoadingSpinnerReason("OpenMissionUi");
    ControllerContainer.MissionDataController.MissionDataCache.SendLocalChangesToServer(() =>
    {
      ControllerContainer.MissionDataController.GetCurrentMissionData(missionBundleDataList =>
      {
        ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("OpenMissionUi");
        // displayQuests picks the Quests tab, otherwise Dailies. CurrentState is read when the
        // data arrives, not when the method was called.
        m_missionUIScene.InitializeUi(missionBundleDataList, displayQuests ? "Quests" : "Dailies",
            m_uiRoot.CurrentState);
        m_uiRoot.SwitchUiState("Menu_Missions");
        ControllerContainer.UiStack.AddUiStateToStack("Menu_Missions", m_missionUIScene.CloseThisUi);
      });
    });
  }

  public bool IsAttentionMarkerActive(FeatureType featureType)
  {
    // Maps each marked feature to its own check; any other feature type gets no marker.
    switch (featureType)
    {
      case FeatureType.Inventory:
        return m_root.Inventory.IsBetterEquipmentAvailable();
      case FeatureType.Skills:
        return ControllerContainer.SkillData.AreUpgradesInSkillUiPossible();
      case FeatureType.Daily:
        return ControllerContainer.MissionDataController.IsClaimableMissionAvailable(MissionUiType.Daily);
      case FeatureType.Mission:
        return ControllerContainer.MissionDataController.IsClaimableMissionAvailable(MissionUiType.Quest);
      default:
        return false;
    }
  }
}
