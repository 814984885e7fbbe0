/*
 * Shows the character's inventory as a scrolling grid. The grid holds one pooled slot per
 * displayed item, followed by placeholder slots for the remaining free capacity, along with a
 * count label and an expansion purchase. InitializeSortedInventory chains coroutines through
 * Root.WaitForCoroutineFinished, so old slots are destroyed before the sorted list is laid out
 * again, with the work spread over several frames. The flags m_isInitializingSlots and
 * m_isDeInitializingSlots make DeInitialize and a rebuild wait for each other. Equip, unequip and
 * sell events change sibling order or single slots instead of rebuilding. Slot taps go to the
 * caller's callback as the right side.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Chimera.UI;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
///     Handles UI presentation aspects for the inventory section of the character UI
/// </summary>
public class CharacterUIInventory : MonoBehaviour
{
    /// <summary>
    /// Batch size for the coroutines below. Each one yields a frame when its index is at least 4
    /// and leaves remainder 1 after division by 4, that is at indices 5, 9, 13 and so on. After the
    /// first six slots, about four are handled per frame.
    /// </summary>
    private const int SlotsPerFrame = 4;

    [SerializeField]
    private TextMeshProUGUI m_txtInventoryCount;
    [SerializeField]
    private GameObject m_inventoryEmptySlotPrefab;
    [SerializeField]
    private GameObject m_inventorySlotPrefab;
    [SerializeField]
    private Transform m_inventorySlotFolder;
    [SerializeField]
    private ScrollRect m_inventoryScrollRect;
    [SerializeField]
    private TutorialStateHandler m_tutorialStateHandler;
    [Header("Expansion")]
    [SerializeField]
    private TextMeshProUGUI m_txtInventoryExpansionPrice;
    [SerializeField]
    private Animator m_expansionAnimator;
    [SerializeField]
    private AnimatedButton m_expansionButton;

    /// <summary>
    /// Blinds handed out by InitializeFilledInventorySlots; RefreshEquipment searches this list by
    /// subtype and equipment flag.
    /// </summary>
    private readonly List<InventoryBlind> m_equipmentSlotBlinds = new List<InventoryBlind>();

    /// <summary>
    /// Maps an item Id to its slot object and data, so an item already laid out is not placed twice
    /// and a sold item can find its slot.
    /// </summary>
    private readonly Dictionary<string, InventoryDataItem> m_filledSlotInstances = new Dictionary<string, InventoryDataItem>();

    /// <summary>
    /// Placeholder slots for free capacity, created lazily by InitializeEmptySlots and destroyed by
    /// UnloadEmptyInventorySlotPool.
    /// </summary>
    private List<GameObject> m_emptySlotInstances;

    private CharacterController m_characterController;

    private Action<InventorySide, SAC.Shared.Models.InventoryData, InventoryBlind.InventoryBlindSettings> OnItemSelected;

    /// <summary>
    /// Pooled filled-slot objects indexed by display position: the nth item takes member n and the
    /// rest are deactivated.
    /// </summary>
    private List<GameObject> m_inventorySlotPool;

    private ClientServerTimeServiceImpl m_timingService;

    /// <summary>
    /// Read from Root.Instance on each access rather than cached.
    /// </summary>
    private Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }

    /// <summary>
    /// Looked up in the registry on every access.
    /// </summary>
    private UIRoot m_uiRoot
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<UIRoot>();
        }
    }

    /// <summary>
    /// Currency subtype and amount of the next inventory expansion, used both for the price label
    /// and for the currency check before buying.
    /// </summary>
    private KeyValuePair<InventorySubType, float> m_slotExpansionPrice;

    /// <summary>
    /// Set when a full rebuild completes and cleared whenever either pool is unloaded with members
    /// in it; Initialize does nothing while it is set.
    /// </summary>
    private bool m_isInitialized;
    /// <summary>
    /// A second InitializeSortedInventory call made while this is set returns at once and is not
    /// queued; DeInitialize waits until it clears.
    /// </summary>
    private bool m_isInitializingSlots;
    /// <summary>
    /// Set for the whole of DeInitialize, so a rebuild started meanwhile waits before touching the
    /// pools.
    /// </summary>
    private bool m_isDeInitializingSlots;



    private void Awake()
    {
        if (m_root != null)
        {
            // Registers this instance so other components can fetch it from the Root registry by
            // type.
            m_root.Registry.AddMonoBehaviour<CharacterUIInventory>(this);
        }
    }


    /// <summary>
    ///     Initializes the character inventory.
    /// </summary>
    public void Initialize(Action<InventorySide, SAC.Shared.Models.InventoryData, InventoryBlind.InventoryBlindSettings> itemSelectedAction)
    {
        // Repeat calls after a completed rebuild return before the callback is re-subscribed.
        if (m_isInitialized)
        {
            return;
        }

        m_characterController = Root.Instance.Character;

        OnItemSelected  -= itemSelectedAction;
        OnItemSelected  += itemSelectedAction;

        // Everything below waits until the end of the frame, and slot building also waits until
        // this GameObject is enabled.
        m_root.CallDelayed(new WaitForEndOfFrame(), () =>
        {
            InitializeInventoryExpansionPrice();

            m_root.WaitForGameObjectEnabled(gameObject, () =>
            {
                InitializeSortedInventory();
            });

            if (m_timingService == null)
            {
                m_timingService = DIContainer.TimingService;
            }
            // Opening the inventory records the current time as the last witnessed change, which
            // InventoryHasUnwitnessedChanges compares against.
            ControllerContainer.AttentionData.SetWitnessedIdent(AttentionDataType.LastWitnessedInventoryChange, m_timingService.GetCurrentTimestamp().ToString());
            ResetScrollRectPositioning();
        });
    }

    private void ResetScrollRectPositioning()
    {
        // Each time the Menu_Inventory screen starts being added, the scroll view is reset to the
        // top one frame later.
        var screen = m_uiRoot.GetUiChildForState("Menu_Inventory");

        if(screen != null)
        {
            screen.AddStarted.AddListener(() => 
            {
                StartCoroutine(ResetScrollRectPositioningNumerator());
            });
        }
    }

    private IEnumerator ResetScrollRectPositioningNumerator()
    {
        yield return null;
        // For a vertical normalized position, 1 means scrolled to the top.
        m_inventoryScrollRect.verticalNormalizedPosition = 1;
    }


    /// <summary>
    /// Both timestamps come from the first stored ident of their attention type. A missing list or
    /// an unparsable string counts as 0, so a change stamped 500 with nothing witnessed returns
    /// true, and equal stamps return false.
    /// </summary>
    public bool InventoryHasUnwitnessedChanges()
    {
        long lastInventoryChange = 0;
        List<string> lastChangeIdents = ControllerContainer.AttentionData.GetWitnessedIdentsForScreenType(AttentionDataType.LastInventoryChange);
        if (lastChangeIdents != null && lastChangeIdents.Count > 0)
        {
            long.TryParse(lastChangeIdents[0], out lastInventoryChange);
        }

        long lastWitnessedInventoryChange = 0;
        List<string> lastWitnessedIdents = ControllerContainer.AttentionData.GetWitnessedIdentsForScreenType(AttentionDataType.LastWitnessedInventoryChange);
        if (lastWitnessedIdents != null && lastWitnessedIdents.Count > 0)
        {
            long.TryParse(lastWitnessedIdents[0], out lastWitnessedInventoryChange);
        }

        return lastWitnessedInventoryChange < lastInventoryChange;
    }


    private void InitializeInventoryExpansionPrice()
    {
        if (m_txtInventoryExpansionPrice == null)
        {
            return;
        }

        ShopOfferBalancingData shopOfferBalancingData;
        // Without this balancing entry, the label and m_slotExpansionPrice keep their previous
        // values.
        if (!DIContainer.BalancingProvider.TryGetBalancingData("ExpandInventorySlots", out shopOfferBalancingData))
        {
            DebugLog.Error(GetType(), "Couldn't find InventorySlots shop offer balancing.");
            return;
        }

        m_slotExpansionPrice = ControllerContainer.ShopData.UpdateLocalDataAndGetPurchaseAmountDependendPrice(shopOfferBalancingData);
        // Invariant culture keeps the number format the same across device locales.
        m_txtInventoryExpansionPrice.text = m_slotExpansionPrice.Value.ToString(CultureInfo.InvariantCulture);
    }


    public void BuyInventoryExpansion()
    {
        BuyInventoryExpansion(BuyInventoryExpansionCallback);
    }


    /// <summary>
    /// When the player lacks currency, a popup shows the missing amount and finishCallback is never
    /// called; otherwise finishCallback is handed to BuyShopOffer.
    /// </summary>
    public void BuyInventoryExpansion(Action<bool> finishCallback)
    {
        var missingCurrencyForPurchase = 0f;
        if (!ControllerContainer.ShopData.HasPlayerEnoughCurrency(m_slotExpansionPrice, out missingCurrencyForPurchase))
        {
            DIContainer.PopupService.DisplayMissingCurrencyPopup(m_slotExpansionPrice, missingCurrencyForPurchase, DIContainer.LocaService.Tr("ExpandInventorySlots_name"),
                                                                    "Menu_Inventory");
            return;
        }

        ControllerContainer.ShopData.BuyShopOffer("ExpandInventorySlots", finishCallback);
    }

 
    /// <summary>
    /// A successful purchase locks the button and plays the unlock animation;
    /// AddInventoryExpansionSlots re-enables the button afterwards.
    /// </summary>
    private void BuyInventoryExpansionCallback(bool succeeded)
    {
        if (succeeded)
        { 
            m_expansionButton.interactable = false;
            m_expansionAnimator.SetTrigger("Unlock"); 
        }
    }

    /// <summary>
    /// Appends placeholders up to the current free capacity, then refreshes the count label,
    /// queries the price again from the shop data, and unlocks the button.
    /// </summary>
    public void AddInventoryExpansionSlots()
    {
        m_root.WaitForCoroutineFinished(InitializeEmptySlots(false), () =>
        {
            InitializeInventoryAmountText();
            InitializeInventoryExpansionPrice();

            m_expansionButton.interactable = true;
        });
    }


    /// <summary>
    ///     Initializes the filled inventory slots.
    /// </summary>
    private IEnumerator InitializeFilledInventorySlots(List<InventoryData> inventoryDataToInitialize, bool clear = false)
    {
        // A clearing pass destroys the placeholder slots and forgets which items are already laid
        // out, so every item in the list gets a slot again.
        if (clear)
        {
            yield return StartCoroutine(UnloadEmptyInventorySlotPool());
            m_filledSlotInstances.Clear();
        }

        // First use sizes the pool to the displayed item count. After UnloadInventorySlotPool the
        // list is empty but not null, so members are appended one at a time below.
        if (m_inventorySlotPool == null)
        {
            LoadInventorySlotPool(m_root.Inventory.GetDisplayedInventoryCount());
        }


        var inventorySlotIndex = 0;
        // The index advances for every item, including ones already in m_filledSlotInstances, so
        // pool position always equals list position.
        foreach (var inventoryData in inventoryDataToInitialize)
        {
            if (!m_filledSlotInstances.ContainsKey(inventoryData.Id))
            {
                var filledSlotInstance = GetInventorySlotPoolMemberFromCount(inventorySlotIndex);
                var inventoryBlind = filledSlotInstance.GetComponent<InventoryBlind>();

                inventoryBlind.Initialize(inventoryData, OnBlindSelected, new InventoryBlind.InventoryBlindSettings(true, true, true, true, true));
                m_equipmentSlotBlinds.Add(inventoryBlind);

                m_filledSlotInstances.Add(inventoryData.Id, new InventoryDataItem(filledSlotInstance, inventoryData));

                // While the tutorial runs, each new slot is also registered with the tutorial
                // state handler.
                if (m_root.Registry.GetMonoBehaviour<TutorialController> ().IsTutorialActive)
                {
                    m_tutorialStateHandler.AddTutorialElement(filledSlotInstance);
                }
            }

            if (inventorySlotIndex >= SlotsPerFrame && inventorySlotIndex % SlotsPerFrame == 1)
            {
                 yield return null;
            }

            inventorySlotIndex++;
        }
        // Members beyond the last item stay in the pool but are deactivated; for example, 10
        // members for 7 items leave indices 7 to 9 hidden.
        DisablePoolMemberStartingFromIndex(inventorySlotIndex);
    }


    /// <summary>
    ///     Initializes the inventory slots in the expendable part of the inventory.
    /// </summary>
    private IEnumerator InitializeEmptySlots(bool clear = false, int slotAmount = -1)
    {
        // A negative slotAmount means the character's free capacity is used; RefreshSoldEquipment
        // passes an explicit count instead.
        var emptySlotsAmount = slotAmount < 0 ? m_characterController.GetFreeInventoryCapacity() : slotAmount;

        if (clear)
        {
            m_emptySlotInstances.Clear();
            UnloadEmptyInventorySlotPool();
        }

        if (m_emptySlotInstances == null)
        {
            m_emptySlotInstances = new List<GameObject>();
        }

        // Placeholders already present are kept, and the loop creates new ones from the current
        // count up to the target; for example, 3 existing and a target of 5 instantiate two more.
        var emptySlotIndex = m_emptySlotInstances.Count;

        for (; emptySlotIndex < emptySlotsAmount; emptySlotIndex++)
        {
            if (emptySlotIndex > m_emptySlotInstances.Count - 1)
            {
                var emptySlot = Instantiate(m_inventoryEmptySlotPrefab);
                if (emptySlot == null)
                {
                    continue;
                }

                // SetParent appends the placeholder as the last child of the folder, behind the
                // slots already there.
                emptySlot.transform.SetParent(m_inventorySlotFolder);
                emptySlot.transform.localScale = Vector3.one;
                m_emptySlotInstances.Add(emptySlot);
            }
            else
            {
                if (m_emptySlotInstances[emptySlotIndex] != null)
                {
                    m_emptySlotInstances[emptySlotIndex].SetActive(true);
                    m_emptySlotInstances[emptySlotIndex].transform.SetAsLastSibling();
                }
            }

            if (emptySlotIndex >= SlotsPerFrame && emptySlotIndex % SlotsPerFrame == 1)
            {
                yield return null;
            }
        }

        // For example, a target of 4 with 6 placeholders hides indices 4 and 5, which stay in the
        // list.
        if (emptySlotsAmount < m_emptySlotInstances.Count)
        {
            // Wenn man ein Item ausgerüstet hat, verringert sich der InventoryCapacity-Wert. Wir müssen dafür sorgen, dass die empty slots nicht mehr angezeigt werden.
            var emptySlotsToDeactivate = m_emptySlotInstances.GetRange(emptySlotsAmount, m_emptySlotInstances.Count - emptySlotsAmount);

            foreach (var emptySlot in emptySlotsToDeactivate)
            {
                emptySlot.SetActive(false);
            }
        }
    }


    private void InitializeInventoryAmountText()
    {
        if(m_txtInventoryCount == null)
            return;

        // Produces the bag label, a space, then the displayed item count over total capacity, such
        // as 12 / 30.
        m_txtInventoryCount.text = DIContainer.LocaService.Tr("txt_bag") + " " + m_root.Inventory.GetDisplayedInventoryCount() + " / " + m_characterController.GetInventoryCapacity();
    }


    /// <summary>
    /// The flag is set first so a rebuild started meanwhile waits. Then any running rebuild is
    /// awaited, and placeholders are destroyed before pooled slots.
    /// </summary>
    public void DeInitialize()
    {        
        m_isDeInitializingSlots = true;

        m_root.WaitForCoroutineFinished(WaitForSlotInitialization(), () =>
        {
            m_root.WaitForCoroutineFinished(UnloadEmptyInventorySlotPool(), () =>
            {
                m_root.WaitForCoroutineFinished(UnloadInventorySlotPool(), () =>
                {
                    m_isDeInitializingSlots = false;
                });
            });
        });
    }

    /// <summary>
    /// Finishes at once when no rebuild runs; otherwise it polls once per frame.
    /// </summary>
    private IEnumerator WaitForSlotInitialization()
    {
        if (m_isInitializingSlots)
        {
            while (m_isInitializingSlots)
            {
                yield return null;
            }
        }
    }

    private IEnumerator WaitForSlotDeInitialization()
    {
        if (m_isDeInitializingSlots)
        {
            while (m_isDeInitializingSlots)
            {
                yield return null; 
            }
        }
    }


    /// <summary>
    /// Steps run strictly in sequence, each starting when the previous coroutine ends: wait for
    /// DeInitialize, destroy placeholders, destroy pooled slots, lay out the sorted items, then add
    /// placeholders for free capacity. Both flags and the spinner are only reset at the very end.
    /// </summary>
    public void InitializeSortedInventory(bool showSpinner = false)
    {
        if (m_isInitializingSlots)
        {
            return;
        }

        m_isInitializingSlots = true;

        if (showSpinner)
        {
            m_uiRoot.ShowUIElement("Element_LoadingSpinner");
        }

        // The count label updates right away, before the slots are rebuilt.
        InitializeInventoryAmountText();

        m_root.WaitForCoroutineFinished(WaitForSlotDeInitialization(), () =>
        {
            m_root.WaitForCoroutineFinished(UnloadEmptyInventorySlotPool(), () =>
            {
                m_root.WaitForCoroutineFinished(UnloadInventorySlotPool(), () =>
                {
                    // Initialize the inventory in a coroutine in order to improve loading times.
                    m_root.WaitForCoroutineFinished(InitializeFilledInventorySlots(DIContainer.Inventory.GetSortedInventory(m_root.Inventory.GetInventoryUIRelevantData(), m_characterController), true), () =>
                    {
                        m_root.WaitForCoroutineFinished(InitializeEmptySlots(), () =>
                        {
                            m_isInitialized = true;
                            m_isInitializingSlots = false;

                            if (showSpinner)
                            {
                                m_root.HideLoadingSpinner();
                            }
                        });
                    });
                });
            });
        });
    }


    /// <summary>
    /// Only items that have a slot are handled. The slot leaves the pool before it is destroyed, so
    /// pool indices no longer refer to it, and one placeholder is added in its place, for example 3
    /// placeholders become 4.
    /// </summary>
    public void RefreshSoldEquipment(SAC.Shared.Models.InventoryData soldItem)
    {
        if (m_filledSlotInstances.ContainsKey(soldItem.Id))
        {
            m_inventorySlotPool.Remove(m_filledSlotInstances[soldItem.Id].inventoryBlind.gameObject);
            m_root.ReparentAndDestroy(m_filledSlotInstances[soldItem.Id].inventoryBlind.gameObject);
            m_filledSlotInstances.Remove(soldItem.Id);

            StartCoroutine(InitializeEmptySlots(false, m_emptySlotInstances.Count + 1));
            InitializeInventoryAmountText();
        }
    }


    public void RefreshEquipment(InventorySubType subType)
    {
        InventoryBlind oldBlind = null;
        // IsEquipment is read before the RefreshEquippedState calls at the end, so it still holds
        // the flags from before this refresh. Unity's null comparison also skips blinds whose
        // objects were destroyed.
        var equipmentBlind = m_equipmentSlotBlinds.Find(inventoryBlind => inventoryBlind != null && 
                                                            inventoryBlind.IsEquipment && inventoryBlind.GetSubType() == subType);

        // Three cases follow. If the equipped item has a slot and another flagged blind exists,
        // the two trade places. If it has a slot alone, it moves before the first flagged blind.
        // If nothing equipped is listed but a flagged blind exists, that blind moves behind the
        // run of flagged blinds after it.
        var equippedInventory = m_root.Character.GetEquippedInventory(subType);
        if(equippedInventory != null && m_filledSlotInstances.ContainsKey(equippedInventory.Id))
        {
            oldBlind = m_filledSlotInstances[equippedInventory.Id].inventoryBlind.GetComponent<InventoryBlind>();
            if(oldBlind == null)
            {
                DebugLog.Error(GetType(), "No Inventory Blind for selected Item");
                return;
            } 

            if(equipmentBlind != null && oldBlind != equipmentBlind)
            {                
                SwapBlinds(oldBlind, equipmentBlind);
            }
            else
            {
                MoveEquippedBlind(oldBlind);
            }            
        }
        else if(equipmentBlind != null)
        {
            MoveUnequippedBlind(equipmentBlind);
        }
     
        // Every listed blind of this subtype, not only the moved ones, updates its equipped
        // display.
        foreach(var blind in m_equipmentSlotBlinds.FindAll(inventoryBlind => inventoryBlind != null && inventoryBlind.GetSubType() == subType))
        {
            blind.RefreshEquippedState();
        }
    }


    private void SwapBlinds(InventoryBlind left, InventoryBlind right)
    {            
        int leftIndex = -1;
        int rightIndex = -1;

        // Both blinds must be direct children of the slot folder; otherwise neither moves.
        for(int i = 0; i < m_inventorySlotFolder.childCount; i++)
        {
            if(m_inventorySlotFolder.GetChild(i).Equals(left.transform))
            {
                leftIndex = i;
            }
            else if(m_inventorySlotFolder.GetChild(i).Equals(right.transform))            
            {
                rightIndex = i;
            }                        
        }

        if(rightIndex >= 0 && leftIndex >= 0)
        {
            // Moving left first and right second still gives a true swap in either direction. With
            // left at 2 and right at 5, left goes to 5 and pushes right to 4, then right goes to 2
            // and pushes left back to 5.
            left.transform.SetSiblingIndex(rightIndex);
            right.transform.SetSiblingIndex(leftIndex);
        }
    }


    /// <summary>
    /// blindIndex becomes one past the blind's position, then advances over the following children
    /// that hold an equipment blind, and the outer loop body runs once. A blind at 2 with flagged
    /// blinds at 3 and 4 gives blindIndex 5 and sibling index 4, just behind that run once the
    /// blind is removed from 2. A blind that is not found keeps -1, which clamps to index 0.
    /// </summary>
    private void MoveUnequippedBlind(InventoryBlind inventoryBlind)
    {
        if(inventoryBlind == null)
            return;

        int blindIndex = -1;
        for(int i = 0; i < m_inventorySlotFolder.childCount; i++)
        {
            if(m_inventorySlotFolder.GetChild(i).Equals(inventoryBlind.transform))
            {
                blindIndex = i + 1;
            }             
        }

        if(blindIndex > 0)
        {
            for(;;)
            {
                while(blindIndex < m_inventorySlotFolder.childCount)
                {
                    var potentialBlind = m_inventorySlotFolder.GetChild(blindIndex).GetComponentInChildren<InventoryBlind>();
                    if(potentialBlind != null && potentialBlind.IsEquipment)
                    {
                        blindIndex++;
                    }
                    else break;
                }

                break;
            };
        }

        inventoryBlind.transform.SetSiblingIndex(Mathf.Max(0, blindIndex - 1));
 
    }


    /// <summary>
    /// Sets the sibling index to one less than the first child holding an equipment blind; a first
    /// flagged child at 3 gives index 2. With none found, or the first at 0, the index is 0.
    /// </summary>
    private void MoveEquippedBlind(InventoryBlind inventoryBlind)
    {
        if(inventoryBlind == null)
            return;

        int newIndex = 0;
        for(int i = 0; i < m_inventorySlotFolder.childCount; i++)
        {     
            var potentialBlind = m_inventorySlotFolder.GetChild(i).GetComponentInChildren<InventoryBlind>();
            if(potentialBlind != null && potentialBlind.IsEquipment)
            {
                newIndex = i;
                break;
            }             
        }

        inventoryBlind.transform.SetSiblingIndex(Mathf.Max(0, newIndex - 1));
    }


    /// <summary>
    /// Creates requestedPoolSize active slot objects in one frame and replaces the list reference;
    /// previous members are not touched here.
    /// </summary>
    public void LoadInventorySlotPool(int requestedPoolSize)
    {
        m_inventorySlotPool = new List<GameObject>(requestedPoolSize);

        for (int i = 0; i < requestedPoolSize; i++)
        {
            m_inventorySlotPool.Add(CreateNewInventorySlotPoolMember());
        }
    }


    /// <summary>
    /// Destroys members from last to first through Root.ReparentAndDestroy, nulling each entry. It
    /// then clears the list, leaving it non-null, and unloads unused assets. An empty or null pool
    /// leaves m_isInitialized unchanged.
    /// </summary>
    public IEnumerator UnloadInventorySlotPool()
    {
        if (m_inventorySlotPool != null && m_inventorySlotPool.Count > 0)
        {
            var poolCount = m_inventorySlotPool.Count - 1;

            while (poolCount >= 0)
            {
                m_root.ReparentAndDestroy(m_inventorySlotPool[poolCount]);
                m_inventorySlotPool[poolCount] = null;

                if (poolCount >= SlotsPerFrame && poolCount % SlotsPerFrame == 1)
                {
                    yield return null;
                }

                poolCount--;
            }

            m_inventorySlotPool.Clear();
            m_isInitialized = false;
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// Same back-to-front teardown as UnloadInventorySlotPool, applied to the placeholders.
    /// </summary>
    public IEnumerator UnloadEmptyInventorySlotPool()
    {
        if (m_emptySlotInstances != null && m_emptySlotInstances.Count > 0)
        {
            var poolCount = m_emptySlotInstances.Count - 1;

            while (poolCount >= 0)
            {
                Root.Instance.ReparentAndDestroy(m_emptySlotInstances[poolCount]);
                m_emptySlotInstances[poolCount] = null;

                if (poolCount >= SlotsPerFrame && poolCount % SlotsPerFrame == 1)
                {
                    yield return null;
                }

                poolCount--;
            }

            m_emptySlotInstances.Clear();
            m_isInitialized = false;
            Resources.UnloadUnusedAssets();
        }
    }


    /// <summary>
    /// Indexes arrive in order from 0, so appending one member when countIndex is past the end is
    /// enough. A null entry is replaced in place, and the member is always activated before it is
    /// returned.
    /// </summary>
    private GameObject GetInventorySlotPoolMemberFromCount(int countIndex)
    {
        if (countIndex > m_inventorySlotPool.Count-1)
        {
            m_inventorySlotPool.Add(CreateNewInventorySlotPoolMember());
        }

        if(m_inventorySlotPool[countIndex] == null)
        {
            m_inventorySlotPool[countIndex] = CreateNewInventorySlotPoolMember();
        }

        m_inventorySlotPool[countIndex].SetActive(true);
        return m_inventorySlotPool[countIndex];
    }


    private GameObject CreateNewInventorySlotPoolMember()
    {
        var newSlot = Instantiate(m_inventorySlotPrefab);
        newSlot.transform.SetParent(m_inventorySlotFolder);
        newSlot.transform.localScale = Vector3.one;
        return newSlot;
    }


    /// <summary>
    /// A startIndex at or past the pool size leaves every member active.
    /// </summary>
    private void DisablePoolMemberStartingFromIndex(int startIndex)
    {
        if (startIndex > m_inventorySlotPool.Count-1)
        {
            return;
        }

        var membersToDeactivate = m_inventorySlotPool.GetRange(startIndex, m_inventorySlotPool.Count-startIndex);

        foreach (var poolMember in membersToDeactivate)
        {
            poolMember.SetActive(false);
        }
    }
    
    
    private void OnBlindSelected(SAC.Shared.Models.InventoryData inventoryData, InventoryBlind.InventoryBlindSettings inventoryBlindSettings)
    {
        if (OnItemSelected != null)
        {
            // Pool slots report on the right side; the equipment section reports on the left.
            OnItemSelected.Invoke(InventorySide.Right, inventoryData, inventoryBlindSettings);
        }
    }


    /// <summary>
    /// Pairs a slot with its data package; the inventoryBlind field holds the slot GameObject, and
    /// RefreshEquipment fetches the InventoryBlind component from it.
    /// </summary>
    private class InventoryDataItem
    {
        public GameObject inventoryBlind;
        public InventoryDataPackage inventoryDataPackage;


        public InventoryDataItem(GameObject inventoryBlind, SAC.Shared.Models.InventoryData inventoryData)
        {
            this.inventoryBlind = inventoryBlind;
            inventoryDataPackage = new InventoryDataPackage(inventoryData);
        }
    }

}
