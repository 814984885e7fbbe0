/*
 * Lists the dungeons as cards. Init reads DungeonUiSceneParameters and logs and stops when they
 * are missing or of another type. When the last stage was finished, it clears the dungeon
 * controller's last stage id, then gives each DungeonBalancingData from the controller to the card
 * at the same index. Cards call back through ShowDungeonDifficultyScreen to open the difficulty
 * selection for one dungeon. Closing returns to camp through the loader when the previous scene
 * was the camp menu, and otherwise switches the UI state back.
 */
using Chimera.UI;
using SAC.Shared.BalancingData;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SacGame
{

  public class DungeonUiScene : BaseUIScene
  {

    private DungeonUiSceneParameters m_sceneParameters;

    [SerializeField] private List<DungeonUiSceneDungeonBlind> m_dungeonBlinds;

    private Root m_root { get { return Root.Instance; } }

    protected override void Awake()
    {
      base.Awake();
      // Registering here is what lets dungeon cards find this scene through
      // GetMonoBehaviour<DungeonUiScene>().
      m_root.Registry.AddMonoBehaviour(this);
    }

    public override void Init(IUiSceneParameters initParameters)
    {
      m_sceneParameters = initParameters as DungeonUiSceneParameters;

      if (m_sceneParameters == null)
      {
        DebugLog.Error(GetType(), "UI scene parameters are null!");
        return;
      }
      else if (m_sceneParameters.IsLastStageFinished)
      {
        ControllerContainer.DungeonController.ResetLastStageId();
      }

      InitializeDungeonBlinds();
    }

    private void InitializeDungeonBlinds()
    {
      List<DungeonBalancingData> dungeonBalancings = ControllerContainer.DungeonController.GetDungeonBalancings();

      for (int i = 0; i < dungeonBalancings.Count; i++)
      {
        // With more balancings than cards, the extra dungeons get no card, and the loop ends after
        // logging an error.
        if (i >= m_dungeonBlinds.Count)
        {
          DebugLog.Error(GetType(), "There are not enough dungeon blinds referenced in the scene!");
          return;
        }

        m_dungeonBlinds[i].Initialize(dungeonBalancings[i]);
      }
    }

    public void ShowDungeonDifficultyScreen(DungeonBalancingData dungeonBalancing)
    {
      // PreviousScene names this menu, so the difficulty scene's CloseUi switches back here.
      DungeonDifficultyUiScene.DungeonDifficultyUiSceneParameters parameters = new DungeonDifficultyUiScene.DungeonDifficultyUiSceneParameters()
      {
        NextUiScene = "Menu_DifficultySelection",
        PreviousScene = "Menu_Dungeon",
        DungeonBalancing = dungeonBalancing
      };

      m_root.SACUiLoader.SwitchUiScene<DungeonDifficultyUiScene>(parameters, true);
    }

    public override void CloseUi()
    {
      if (m_sceneParameters.PreviousScene == "Menu_Camp")
      {
        m_root.SACUiLoader.GoBackToCamp();
      }
      else
      {
        m_uiRoot.SwitchUiState(m_sceneParameters.PreviousScene);
      }
    }

    public class DungeonUiSceneParameters : IUiSceneParameters
    {
      public string NextUiScene { get; set; }
      public string PreviousScene { get; set; }

      public bool IsLastStageFinished { get; set; }
    }
  }
}
