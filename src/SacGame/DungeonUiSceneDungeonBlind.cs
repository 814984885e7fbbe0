/*
 * Fills one dungeon card from a DungeonBalancingData and opens its difficulty selection when the
 * player explores. Initialize does nothing unless the background, the chances text and at least
 * one loot image are assigned. It refreshes the remaining-chances text on every call, but fills
 * the header, description, background and loot icons only on the first call, guarded by
 * m_isInitialized. Exploring stores the dungeon id in the game state. It then either opens the
 * difficulty screen through the DungeonUiScene found in the registry or, with no chances left,
 * shows a refresh popup whose callback updates the chances text and opens the screen.
 */
using SAC.Shared.BalancingData;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace SacGame
{
  public class DungeonUiSceneDungeonBlind : MonoBehaviour
  {
    private const string LocaIdentPrefix = "menu_dungeon";
    private const string DungeonImagePrefix = "Dungeon_";

    [SerializeField] private TextMeshProUGUI m_txtHeader;
    [SerializeField] private TextMeshProUGUI m_txtDescription;
    [SerializeField] private Image m_imgDungeonBackground;
    [SerializeField] private TextMeshProUGUI m_txtChances;
    [SerializeField] public List<Image> m_lootPreviewImages;

    private DungeonBalancingData m_dungeonBalancing;

    private bool m_isInitialized;

    private Root m_root { get { return Root.Instance; } }

    private SACAssetProvider m_assetProvider { get { return m_root.Registry.GetMonoBehaviour<SACAssetProvider>(); } }

    private DungeonUiScene m_dungeonUiScene { get { return m_root.Registry.GetMonoBehaviour<DungeonUiScene>(); } }

    public void Initialize(DungeonBalancingData dungeonBalancing)
    {
      if (m_imgDungeonBackground == null || m_txtChances == null || m_lootPreviewImages.Count == 0)
      {
        DebugLog.Error(GetType(), "Not all references have been set in the dungeon blind!");
        return;
      }
      m_dungeonBalancing = dungeonBalancing;

      // Chances are redrawn before the one-time guard; the static content below keeps its first
      // values even if a different balancing is passed later.
      InitChances();

      if (m_isInitialized)
      {
        return;
      }
      InitTexts();
      InitDungeonBackground();
      InitLootPreviews();

      m_isInitialized = true;
    }

    private void InitTexts()
    {
      // e.g. NameId "Crypt" yields "menu_dungeon_header_crypt" here and "menu_dungeon_dsc_crypt"
      // below.
      string headerIdent = string.Format("{0}_{1}_{2}", LocaIdentPrefix, "header", m_dungeonBalancing.NameId.ToLower());
      m_txtHeader.text = DIContainer.LocaService.Tr(headerIdent);

      string descriptionIdent = string.Format("{0}_{1}_{2}", LocaIdentPrefix, "dsc", m_dungeonBalancing.NameId.ToLower());
      m_txtDescription.text = DIContainer.LocaService.Tr(descriptionIdent);
    }

    private void InitDungeonBackground()
    {
      if (m_assetProvider == null || m_imgDungeonBackground == null)
      {
        return;
      }

      Sprite dungeonSprite;
      // The sprite name is the prefix plus NameId without lowercasing, e.g. "Dungeon_Crypt"; if
      // the lookup fails, the image keeps its sprite.
      if (!m_assetProvider.TryGetInterfaceSprite(DungeonImagePrefix + m_dungeonBalancing.NameId, out dungeonSprite))
      {
        return;
      }

      m_imgDungeonBackground.sprite = dungeonSprite;
    }

    private void InitLootPreviews()
    {
      var lootPreviews = m_dungeonBalancing.DungeonLootPreviews;
      if (lootPreviews == null)
      {
        DebugLog.Error(GetType(), "Dungeon loot previews have not been set up in the dungeon balancing!");
        return;
      }

      for (int i = 0; i < m_lootPreviewImages.Count; i++)
      {
        // Images past the number of preview entries are disabled; e.g. 3 images and 2 entries
        // disables image 2.
        if (i >= lootPreviews.Count)
        {
          m_lootPreviewImages[i].enabled = false;
          continue;
        }

        m_lootPreviewImages[i].enabled = true;
        
        Sprite lootPreviewSprite;
        if (m_assetProvider.TryGetInterfaceSprite(lootPreviews[i], out lootPreviewSprite))
        {
          m_lootPreviewImages[i].sprite = lootPreviewSprite;
          m_lootPreviewImages[i].SetNativeSize();
        }
      }
    }

    private void InitChances()
    {
      int leftChances = ControllerContainer.DungeonController.GetLeftChancesForDungeon(m_dungeonBalancing.NameId);
      m_txtChances.text = string.Format("{0}/{1}", leftChances, m_dungeonBalancing.Chances);
    }

    public void OnExploreButtonPressed()
    {
      // The dungeon id is written before the chance check, so it is set on both paths.
      m_root.Gamestate.CurrentDungeonId = m_dungeonBalancing.NameId;

      int leftChances = ControllerContainer.DungeonController.GetLeftChancesForDungeon(m_dungeonBalancing.NameId);
      if (leftChances <= 0)
      {
        DIContainer.PopupService.DisplayRefreshPopup(
            RefreshPopupUIScene.RefreshPopupType.LimitedDungeonTries,
            "Menu_Dungeon",
            new System.Action(() =>
            {
              InitChances();
              m_dungeonUiScene.ShowDungeonDifficultyScreen(m_dungeonBalancing);
            }),
            null,
            false,
            false);
      }
      else
      {
        m_dungeonUiScene.ShowDungeonDifficultyScreen(m_dungeonBalancing);
      }

    }
  }
}
