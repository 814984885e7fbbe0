/*
 * Fills one difficulty card of a dungeon menu from a DungeonDifficultySetting: a localized
 * difficulty header, a background sprite chosen by dungeon id, a locked or selectable state based
 * on the character's current level, and loot previews up to the number of serialized slots.
 * Initialize must run first to store the setting. After that, OnEnable refreshes only the lock
 * state, so a level gained while the card was hidden unlocks it when it is shown again. Pressing
 * select stores the setting on the dungeon controller and switches to the battle preparation scene
 * with the next stage id.
 */
using System.Collections.Generic;
using SAC.Shared.BalancingData;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SacGame
{
  public class DungeonDifficultyUIDifficultyBlind : MonoBehaviour
  {
    [SerializeField] private Animator m_lockStateAnimator;
    [SerializeField] private AnimatedButton m_btnSelect;
    [SerializeField] private TextMeshProUGUI m_txtLockLevel;
    [SerializeField] private TextMeshProUGUI m_txtDifficulty;

    [SerializeField] public Image m_imgBackground;

    [SerializeField] private List<LootPreviewElement> m_lootPreviewElements;

    private DungeonDifficultySetting m_difficultySetting;

    [System.Serializable]
    private class LootPreviewElement
    {
      public GameObject m_LootObjectRoot;
      public Image m_ImgIcon;
      public TextMeshProUGUI m_TxtAmount;
    }

    private Root m_root { get { return Root.Instance; } }

    private SACAssetProvider m_assetProvider { get { return m_root.Registry.GetMonoBehaviour<SACAssetProvider>(); } }

    private void OnEnable()
    {
      // The setting is null until Initialize has run, so an enable before that skips the lock
      // check instead of reading the setting.
      if (m_difficultySetting != null)
      {
        InitializeLockState();
      }
    }

    public void Initialize(DungeonDifficultySetting difficultySetting)
    {
      m_difficultySetting = difficultySetting;

      InitializeHeader();
      InitializeBackgroundImage();
      InitializeLockState();
      InitializeLootPreviews();

    }

    private void InitializeHeader()
    {
      m_txtDifficulty.text = string.Format(
          DIContainer.LocaService.Tr("ui_menu_dungeon_header_difficulty"),
          m_difficultySetting.Difficulty);
    }

    private void InitializeBackgroundImage()
    {
      string imageName = string.Format("Dungeon_{0}_Difficulty", m_difficultySetting.DungeonNameId);
      Sprite bgSprite;

      if (DIContainer.AssetService.TryGetInterfaceSprite(imageName, out bgSprite))
      {
        m_imgBackground.sprite = bgSprite;
      }
    }

    private void InitializeLockState()
    {
      // Locked when the current level is strictly below the unlock level; e.g. level 9 against
      // UnlockLevel 10 locks, level 10 unlocks.
      bool isLocked = m_root.Character.GetCurrentLevel() < m_difficultySetting.UnlockLevel;

      m_btnSelect.interactable = !isLocked;
      m_lockStateAnimator.SetBool("Locked", isLocked);

      // The lock level text is written only while locked; an unlocked card leaves that text as it
      // was.
      if (isLocked)
      {
        m_txtLockLevel.text = string.Format(DIContainer.LocaService.Tr("generic_txt_levelnumber"), m_difficultySetting.UnlockLevel);
      }
    }

    private void InitializeLootPreviews()
    {
      var lootPreviews = m_difficultySetting.LootPreviews;
      // countIndex pairs each preview entry with the slot at the same position; Key is used as a
      // sprite id and Value as part of a localization key.
      int countIndex = 0;
      foreach (var preview in lootPreviews)
      {

        var element = m_lootPreviewElements[countIndex];
        element.m_LootObjectRoot.SetActive(true);

        if (element.m_ImgIcon != null)
        {
          Sprite lootSprite;
          // The sprite assignment lookup is tried first, and the asset provider is asked only when
          // it fails; if both fail, the icon keeps its previous sprite.
          if (m_root.SpriteAssignment.TryGetSprite(preview.Key, out lootSprite, true) ||
              m_assetProvider.TryGetInterfaceSprite(preview.Key, out lootSprite))
          {
            element.m_ImgIcon.sprite = lootSprite;
            element.m_ImgIcon.SetNativeSize();
          }
        }

        if (element.m_TxtAmount != null)
        {
          // Value is lowercased and prefixed, e.g. a value "Rare" becomes the key "txt_rare".
          element.m_TxtAmount.text = DIContainer.LocaService.Tr("txt_" + preview.Value.ToLower());
        }

        countIndex++;
        // Stops once every slot is used, so previews beyond the slot count are dropped instead of
        // indexing past the list.
        if (countIndex >= m_lootPreviewElements.Count)
        {
          break;
        }
      }

      // Hides slots left over from a setting with more previews; e.g. 2 previews and 4 slots hides
      // slots 2 and 3.
      for (int i = countIndex; i < m_lootPreviewElements.Count; i++)
      {
        m_lootPreviewElements[i].m_LootObjectRoot.SetActive(false);
      }
    }

    public void OnSelectButtonPressed()
    {
      string nextStageId = ControllerContainer.DungeonController.GetNextStageId(m_difficultySetting);

      ControllerContainer.DungeonController.LastDungeonDifficultySetting = m_difficultySetting;
      // PreviousScene carries this menu's state name into the battle preparation parameters.
      BattlePreparationUIScene.BpsUiSceneParameters parameters = new BattlePreparationUIScene.BpsUiSceneParameters()
      {
        NextUiScene = "Menu_BattlePreparation",
        PreviousScene = "Menu_DifficultySelection",
        StageId = nextStageId,
        IsDungeonStage = true,

        Difficulty = m_difficultySetting.Difficulty,
        DungeonId = m_difficultySetting.DungeonNameId,
        DungeonChances = m_difficultySetting.DungeonChances
      };
      m_root.SACUiLoader.SwitchUiScene<BattlePreparationUIScene>(parameters, true);
    }
  }
}
