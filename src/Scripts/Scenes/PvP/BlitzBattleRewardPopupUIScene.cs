/*
 * Shows the result of a blitz battle: the stamina and ticket costs, a header with the blitz count,
 * one row per configured currency, and an item tile for every other reward entry.
 * InitializeBlitzBattle fills the texts and currency rows at once, but clears and rebuilds the
 * item tiles one frame later. Claim only fires an animator trigger. DisplayLevelPopup does nothing
 * unless the init call reported a level up; otherwise it hides the battle preparation UI and
 * resource bar until the level-up popup calls back.
 */
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class BlitzBattleRewardPopupUIScene : BaseUIScene {
    [SerializeField] private TextMeshProUGUI m_blitzAmountHeader;
    [SerializeField] private Animator m_claimAnimator;

    /// <summary>
    /// Inspector row that links a currency subtype to its label and root object. A reward entry
    /// whose Subtype equals that subtype's int value is shown in this row and not as an item tile.
    /// </summary>
    [System.Serializable]
    class CurrencyReward {
        public InventorySubType InventorySubType;
        public TextMeshProUGUI CurrencyRewardText;
        public GameObject CurrencyRewardRoot;
    }
    [SerializeField] private TextMeshProUGUI m_staminaCostText;
    [SerializeField] private TextMeshProUGUI m_blitzTicketCostText;

    [Header("Currency Reward")]
    [SerializeField] private List<CurrencyReward> m_currencyRewardDisplay;

    [Header("Item Reward")]
    [SerializeField] private GameObject m_inventoryBlindRoot;
    [SerializeField] private GameObject m_inventoryBlindPrefab;

    /// <summary>
    /// Set by InitializeBlitzBattle and read by DisplayLevelPopup.
    /// </summary>
    private bool m_playerHadLevelUp;

    private ResourcesUIElement m_resourcesUiElement {
        get { return m_root.Registry.GetMonoBehaviour<ResourcesUIElement>(); }
    }

    private BattlePreparationUIScene m_battlePreparationUiScene {
        get { return m_root.Registry.GetMonoBehaviour<BattlePreparationUIScene>(); }
    }

    protected override void Awake() {
        base.Awake();

        m_root.Registry.AddMonoBehaviour(this);
    }

    public void InitializeBlitzBattle(List<InventoryData> blitzReward, int staminaCost, int blitzAmount, bool playerHadLevelUp) {
        if (m_staminaCostText != null) {
            // Costs are shown negated, so a staminaCost of 12 gives -12.
            m_staminaCostText.text = "-" + staminaCost;
        }

        if (m_blitzTicketCostText != null) {
            m_blitzTicketCostText.text = "-" + blitzAmount;
        }

        m_playerHadLevelUp = playerHadLevelUp;

        m_blitzAmountHeader.text = string.Format(DIContainer.LocaService.Tr("ui_blitzbattlerewardpopup_amount_header"), blitzAmount);

        InitializeCurrencyReward(blitzReward);
        // Item tiles are rebuilt after the end of the frame. Old tiles are removed first, so
        // repeated calls do not stack tiles.
        m_root.CallDelayed(new WaitForEndOfFrame(), () => {
            CleanLootReward();
            InitializeLootReward(blitzReward);
        });
    }

    public void OnClaimButtonPressed() {
        m_claimAnimator.SetTrigger("Claim");
    }

    public void ClosePopup() {
        ControllerContainer.UiStack.Back();
    }

    public void DisplayLevelPopup() {
        if (!m_playerHadLevelUp) {
            return;
        }
        m_battlePreparationUiScene.ToggleUiDisplay(false);
        m_resourcesUiElement.ForceToggleResourceBarDisplay(false);
        // At max level the champion level is passed instead of the level;
        // DisplayBattlePreparationUi undoes the hiding when the popup calls back.
        DIContainer.PopupService.DisplayLevelUpPopup(m_root.Character.IsMaxLevel() ? m_root.Character.GetCurrentChampionLevel() : m_root.Character.GetCurrentLevel(), m_root.Character.IsMaxLevel(), true, DisplayBattlePreparationUi);
    }

    private void DisplayBattlePreparationUi() {
        m_resourcesUiElement.ForceToggleResourceBarDisplay(true);
        m_battlePreparationUiScene.ToggleUiDisplay(true);
    }

    private void InitializeCurrencyReward(List<InventoryData> blitzReward) {
        for (int i = 0; i < m_currencyRewardDisplay.Count; i++) {
            CurrencyReward currencyReward = m_currencyRewardDisplay[i];
            // Find returns only the first matching entry, so a second entry with the same subtype
            // is shown neither here nor as a tile.
            InventoryData settlementReward = blitzReward.Find(inventoryData => inventoryData.Subtype == (int)currencyReward.InventorySubType);

            if (settlementReward != null) {
                currencyReward.CurrencyRewardRoot.SetActive(true);
                currencyReward.CurrencyRewardText.text = DIContainer.FormattingHelper.FormatNumberToDK(settlementReward.Value);
            } else {
                currencyReward.CurrencyRewardRoot.SetActive(false);
            }
        }
    }

    private void InitializeLootReward(List<InventoryData> blitzLootReward) {
        for (int i = 0; i < blitzLootReward.Count; i++) {
            InventoryData blitzRewardItem = blitzLootReward[i];

            // skip currencies, because they are updated above and have their own display (see m_currencyRewardDisplay)
            if (m_currencyRewardDisplay.Exists(currencyReward => blitzRewardItem.Subtype == (int)currencyReward.InventorySubType)) {
                continue;
            }

            // Each tile is parented and then reset to local position zero and scale one, so it
            // sits at the root's origin at unit scale whatever the prefab had.
            GameObject inventoryBlindGo = Instantiate(m_inventoryBlindPrefab);
            inventoryBlindGo.transform.SetParent(m_inventoryBlindRoot.transform);

            inventoryBlindGo.transform.localPosition = Vector3.zero;
            inventoryBlindGo.transform.localScale = Vector3.one;

            InventoryBlind inventoryBlind = inventoryBlindGo.GetComponent<InventoryBlind>();
            if (inventoryBlind != null) {
                inventoryBlind.Initialize(blitzRewardItem);
            }
        }
    }

    private void CleanLootReward() {
        // Children are collected first and destroyed afterwards, so the transform is not changed
        // while it is enumerated.
        List<GameObject> gosToRemove = new List<GameObject>();
        foreach (Transform child in m_inventoryBlindRoot.transform) {
            gosToRemove.Add(child.gameObject);
        }

        for (int i = 0; i < gosToRemove.Count; i++) {
            m_root.ReparentAndDestroy(gosToRemove[i], 0);
        }
    }

}
