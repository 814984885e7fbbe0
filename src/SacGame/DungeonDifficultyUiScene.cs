/*
 * Shows the difficulty selection for one dungeon passed in through
 * DungeonDifficultyUiSceneParameters: a localized dungeon name with remaining and total chances,
 * and one difficulty card per serialized slot. Init stores the parameters and defers filling the
 * screen through Root.CallDelayed. Slot i is matched to difficulty key i + 1, and slots without a
 * setting are hidden. Closing switches the UI back to the state named in PreviousScene.
 */
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared.BalancingData;
using TMPro;
using UnityEngine;

namespace SacGame
{

  public class DungeonDifficultyUiScene : BaseUIScene
  {
    private const string HeaderLocaIdentPrefix = "menu_dungeon_header_";

    private DungeonDifficultyUiSceneParameters m_sceneParameters;

    [SerializeField] private TextMeshProUGUI m_txtDungeonName;
    [SerializeField] private List<DungeonDifficultyUIDifficultyBlind> m_difficultyBinds;

    protected override void Awake()
    {
      base.Awake();
      m_root.Registry.AddMonoBehaviour(this);
    }

    public override void Init(IUiSceneParameters initParameters)
    {
      // Init expects this parameter type; the as cast gives null for any other type.
      m_sceneParameters = initParameters as DungeonDifficultyUiSceneParameters;

      m_root.CallDelayed(null, () =>
      {

        InitializeDungeonName();
        InitializeLootPreviews();
      });

    }

    private void InitializeDungeonName()
    {
      // chances
      string dungeonLocaIdent = HeaderLocaIdentPrefix + m_sceneParameters.DungeonBalancing.NameId.ToLower();
      int leftChances = ControllerContainer.DungeonController.GetLeftChancesForDungeon(m_sceneParameters.DungeonBalancing.NameId);
      // e.g. 2 chances left of 3 gives the suffix "2/3", which is appended after the localized
      // name.
      string chancesSuffix = string.Format("{0}/{1}", leftChances, m_sceneParameters.DungeonBalancing.Chances);

      m_txtDungeonName.text = string.Format("{0} {1}", DIContainer.LocaService.Tr(dungeonLocaIdent), chancesSuffix);
    }

    private void InitializeLootPreviews()
    {
      var allDungeonSettings = m_sceneParameters.DungeonBalancing.GetDungeonDifficultySettings();

      for (int i = 0; i < m_difficultyBinds.Count; i++)
      {
        DungeonDifficultySetting settingsForCurrentDifficulty;
        // Difficulty keys start at 1, so slot 0 shows difficulty 1; with settings for 1 and 2 and
        // three slots, the third slot is hidden.
        if (allDungeonSettings.TryGetValue(i + 1, out settingsForCurrentDifficulty))
        {
          m_difficultyBinds[i].gameObject.SetActive(true);
          m_difficultyBinds[i].Initialize(settingsForCurrentDifficulty);

        }
        else
        {
          m_difficultyBinds[i].gameObject.SetActive(false);
        }
      }
    }

    public override void CloseUi()
    {
      m_uiRoot.SwitchUiState(m_sceneParameters.PreviousScene);
    }

    public class DungeonDifficultyUiSceneParameters : IUiSceneParameters
    {
      public string NextUiScene { get; set; }
      public string PreviousScene { get; set; }

      public DungeonBalancingData DungeonBalancing { get; set; }
    }
  }
}
