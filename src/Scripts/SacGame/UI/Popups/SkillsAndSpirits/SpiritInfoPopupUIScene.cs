/*
 * Fills a popup about one spirit: its large image and name, how many soulstones the player holds
 * against the upgrade cost, and the stages that drop that soulstone. Intialize derives the
 * soulstone inventory name from the spirit name, parses it into an InventorySubType and then fills
 * the stage list through InitializeSpiritSoulStoneLootInfo. The stage list draws from a pool of
 * list elements kept in m_instantiatedSpiritInfoStageListElements: entries are reused by index,
 * created only when the list grows, and left-over ones are hidden. CleanUpPrefabs destroys every
 * row under the list root and drops the pool, so the next fill instantiates fresh rows.
 */
using System.Collections;
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using TMPro;
using UnityEngine; 
using UnityEngine.UI;

public class SpiritInfoPopupUIScene : BaseUIScene
{
    #region Serialized Private Fields

    [SerializeField]
    private TextMeshProUGUI m_spiritNameText;
    [SerializeField]
    private RawImage m_spiritImageLarge;
    [SerializeField, Header("UpgradeCost")]
    private TextMeshProUGUI m_spiritUpgradeCostHeaderText; 
    [SerializeField]
    private TextMeshProUGUI m_spiritSoulCountText;
    [SerializeField]
    private TextMeshProUGUI m_spiritSoulCountForegroundText;
    [SerializeField]
    private Image m_spiritSoulCountSlider;
    [SerializeField]
    private GameObject m_spiritStageListElementPrefab;
    [SerializeField]
    private Transform m_spiritStageListElementRoot;
    [SerializeField]
    private GameObject m_emptySpiritSoulLootListGameObject;
    [SerializeField]
    private ScrollRect m_scrollRect;
    #endregion

    #region Private Fields
    /// <summary>
    /// Pool of stage rows, indexed in display order; null until the first fill and again after
    /// CleanUpPrefabs.
    /// </summary>
    private List<SpiritInfoStageListElement> m_instantiatedSpiritInfoStageListElements;
    #endregion

    #region Lifecycle


    protected override void Awake()
    {
        base.Awake();
        // Registers this popup in the shared registry so other scripts can fetch it with
        // GetMonoBehaviour.
        m_root.Registry.AddMonoBehaviour(this);
    }

    #endregion

    #region Public Methods

    public void Intialize(string spiritName, PassiveSkillBalancingData passiveSkillBalancingData, Dictionary<InventorySubType, int> spiritUpgradeCosts)
    {
        m_spiritUpgradeCostHeaderText.text = string.Format(DIContainer.LocaService.Tr("ui_popup_spirit_upgrade_cost_header"), 
            DIContainer.LocaService.Tr(spiritName + "_name"));

        // For example, "FireSpirit" becomes "FireSpiritSoul", the name used both for the inventory
        // lookup and for the enum parse below.
        string spiritSoulName = spiritName.Replace("Spirit", "SpiritSoul");
        Texture passiveSkilLargeTexture = null;
        if (DIContainer.AssetService.TryGetInterfaceTexture(passiveSkillBalancingData.IconName + "_Large", out passiveSkilLargeTexture))
        {
            m_spiritImageLarge.texture = passiveSkilLargeTexture;
            m_spiritImageLarge.SetNativeSize();
        }
        m_spiritNameText.text = DIContainer.LocaService.Tr(spiritName + "_name");

        int requiredSprititSoulAmountForUpgrade = 0;
        // System.Enum.Parse throws when the derived name is not an InventorySubType member, so the
        // spirit name must map to an existing soul subtype.
        var inventorySubType = (InventorySubType)System.Enum.Parse(typeof(InventorySubType), spiritSoulName);
        int spiritSoulAmountInInventory = ControllerContainer.SkillData.GetSpiritSoulstoneAmountFromInventory(spiritSoulName);
        // The count texts change only when the cost table holds this soul type and both text
        // fields are assigned; otherwise they keep whatever they showed before.
        if(spiritUpgradeCosts.TryGetValue(inventorySubType, out requiredSprititSoulAmountForUpgrade) && m_spiritSoulCountText != null && m_spiritSoulCountForegroundText != null)
        {
            m_spiritSoulCountText.text = spiritSoulAmountInInventory + " / " + requiredSprititSoulAmountForUpgrade;
            m_spiritSoulCountForegroundText.text = spiritSoulAmountInInventory + " / " + requiredSprititSoulAmountForUpgrade;
        }
        // Fill ratio of held to required souls; for example, 3 held and 10 required gives 0.3.
        m_spiritSoulCountSlider.fillAmount = spiritSoulAmountInInventory / (float)requiredSprititSoulAmountForUpgrade;

        InitializeSpiritSoulStoneLootInfo(inventorySubType);
    }  

    public void InitializeSpiritSoulStoneLootInfo(InventorySubType spiritSoulSubtype)
    {
        List<StageBalancingData> spiritSoulstoneBalancingDataList = ControllerContainer.SkillData.GetSpiritSoulstoneLootStageBalancingDatas(spiritSoulSubtype);

        // A null or empty stage list shows the empty-state object instead of the list and skips
        // all pooling.
        if (spiritSoulstoneBalancingDataList == null || spiritSoulstoneBalancingDataList.Count < 1)
        {
            m_emptySpiritSoulLootListGameObject.SetActive(true);
            m_spiritStageListElementRoot.gameObject.SetActive(false);
            return;
        }

        m_emptySpiritSoulLootListGameObject.SetActive(false);
        m_spiritStageListElementRoot.gameObject.SetActive(true);


        var sortedSpiritLootDataList = GetSortedSpiritLootDataList(spiritSoulstoneBalancingDataList);

        if (m_instantiatedSpiritInfoStageListElements == null)
        {
            m_instantiatedSpiritInfoStageListElements = new List<SpiritInfoStageListElement>(sortedSpiritLootDataList.Count);
        }

        int instantiatedSpiritElements = 0;
        // Index i past the pool's size creates a new row parented under the list root; otherwise
        // the pooled row at i is reused and re-initialised.
        for (int i = 0; i < sortedSpiritLootDataList.Count; i++)
        {
            SpiritInfoStageListElement spiritInfoElement = null;

            if (i >= m_instantiatedSpiritInfoStageListElements.Count)
            {
                GameObject spiritInfoPrefab = GameObject.Instantiate(m_spiritStageListElementPrefab);
                if (spiritInfoPrefab != null)
                {
                    spiritInfoPrefab.transform.SetParent(m_spiritStageListElementRoot);
                    // Resets the scale after reparenting so the row isn't distorted by the
                    // parent's transform.
                    spiritInfoPrefab.transform.localScale = Vector3.one;
                    spiritInfoElement = spiritInfoPrefab.GetComponent<SpiritInfoStageListElement>();

                    if (spiritInfoElement != null)
                    {
                        m_instantiatedSpiritInfoStageListElements.Add(spiritInfoElement);
                    }
                }
            }
            else
            {
                spiritInfoElement = m_instantiatedSpiritInfoStageListElements[i];
            }

            if (spiritInfoElement != null)
            {
                spiritInfoElement.gameObject.SetActive(true);
                spiritInfoElement.Intialize(sortedSpiritLootDataList[i]);
                // Counts only rows that actually got data, which marks where hiding of unused rows
                // starts.
                instantiatedSpiritElements += 1;
            }
        }

        if (m_instantiatedSpiritInfoStageListElements.Count >= instantiatedSpiritElements)
        {
            // For example, with 5 pooled rows and 3 stages, rows 3 and 4 are deactivated.
            for (int i = instantiatedSpiritElements; i < m_instantiatedSpiritInfoStageListElements.Count; i++)
            {
                m_instantiatedSpiritInfoStageListElements[i].gameObject.SetActive(false);
            }
        }

        // StartCoroutine needs an active GameObject, so the scroll reset is deferred until this
        // popup is enabled.
        m_root.WaitForGameObjectEnabled(gameObject, () => {
            StartCoroutine(ResetScrollRect());
        });                                                                                          
    }

    /// <summary>
    /// Builds one SpiritLootData per stage in input order, pairing each stage with today's
    /// remaining tries and its unlock state from the stage controller.
    /// </summary>
    private List<SpiritLootData> GetSortedSpiritLootDataList(List<StageBalancingData> stageBalancingDataList)
    {
        var spiritSkilLLootDataList = new List<SpiritLootData>(stageBalancingDataList.Count);

        for (int i = 0; i < stageBalancingDataList.Count; i++)
        {
            spiritSkilLLootDataList.Add(new SpiritLootData {
                m_StageBalancingData = stageBalancingDataList[i],
                m_ChancesLeft = ControllerContainer.StageData.GetStageTriesLeftForToday(stageBalancingDataList[i]),
                m_IsUnlocked = ControllerContainer.StageData.IsStageUnlocked(stageBalancingDataList[i])
            });
        }

        return spiritSkilLLootDataList;
    }

    public void CleanUpPrefabs()
    {
        List<GameObject> spiritStageElements = new List<GameObject>();
        // Children are copied into a list first, so destroying them doesn't change the root's
        // child collection while it is being enumerated.
        foreach (Transform childTransform in m_spiritStageListElementRoot)
        {
            spiritStageElements.Add(childTransform.gameObject);
        }

        for (int i = 0; i < spiritStageElements.Count; i++)
        {
            m_root.ReparentAndDestroy(spiritStageElements[i], 0);      
        }
        // Dropping the pool makes the next InitializeSpiritSoulStoneLootInfo allocate a new list
        // and instantiate every row again.
        m_instantiatedSpiritInfoStageListElements = null;
    }

    private IEnumerator ResetScrollRect()
    {
         
        // Waits one frame so the newly filled content is laid out before scrolling; 1 is the top
        // of a vertical ScrollRect.
        yield return null;
        m_scrollRect.verticalNormalizedPosition = 1f; 
    }

    public void OnCloseButtonPressed()
    {
        ControllerContainer.UiStack.Back();
    } 
    #endregion

    /// <summary>
    /// Per-stage data handed to each row's Intialize.
    /// </summary>
    public class SpiritLootData
    {
        public StageBalancingData m_StageBalancingData;
        public int m_ChancesLeft;
        public bool m_IsUnlocked;
    }
}
