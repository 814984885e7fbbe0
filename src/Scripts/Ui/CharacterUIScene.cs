/*
 * Drives the character inventory screen. It shows the hero model when the screen is added, and
 * Initialize fills the level, inventory, equipment, name and combat power widgets. Picking an item
 * opens an info popup. Closing saves sold items and equipment to the server in parallel; the two
 * save callbacks set flags in a shared dictionary, which a coroutine polls before it hides the
 * spinner and runs the close action. Closing a popup brings hidden panels back and refreshes
 * inventory blinds if something changed, and losing focus or quitting sends simple inventory and
 * character updates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared.Enums;
using SAC.Shared.Services.UnitAttributeSystem;
using UnityEngine;


public class CharacterUIScene : BaseUIScene
{
    #region inspector



    [SerializeField]
    private LevelProgress m_levelProgressUI;
    [SerializeField]
    private CharacterUIInventory m_inventoryUI;
    [SerializeField]
    private Animator m_inventoryUIAnimator;

    [SerializeField]
    private CharacterUIEquipment m_equipmentUI;
    [SerializeField]
    private Animator m_equipmentUIAnimator;

    [SerializeField]
    private Animator m_characterDisplayAnimator;
    [SerializeField]
    private Animator m_characterDetailAnimator;

    [SerializeField]
    private List<Animator> m_itemInfoPopupAnimators;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_txtName;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_txtCombatPower;

    #endregion

    //#############################
    #region Unity Lifecycle

    private string m_previousStateName;
    /// <summary>
    /// Save flags keyed by "inventory" and "equipment", where true means no save is pending. Both
    /// start true, so the wait coroutine only blocks after CloseInventory clears them.
    /// </summary>
    private Dictionary<string, bool> m_savingElements = new Dictionary<string, bool>();

    // First initilisation
    protected override void Awake()
    {
        base.Awake();
        if (m_root != null)
        {
            m_root.Registry.AddMonoBehaviour(this);
        }

        m_savingElements.Add("inventory", true);
        m_savingElements.Add("equipment", true);

        // Each time adding the screen starts, the hero model is shown and the inventory widget is
        // initialized again, with OnItemSelected as its selection handler.
        m_uiChild.AddStarted.AddListener(this.ShowCharacter);
        if (m_inventoryUI != null)
        {
            m_uiChild.AddStarted.AddListener(() =>
            {
                m_inventoryUI.Initialize(this.OnItemSelected);
            });
        }

        // Counterpart of the add listener: the inventory widget is deinitialized when removal
        // starts.
        m_uiChild.RemoveStarted.AddListener(() =>
        {
            m_inventoryUI.DeInitialize();
        });

    }

    public void OnApplicationQuit()
    {
        m_root.Inventory.SendSimpleUpdateToServer();
        m_root.Character.SendSimpleUpdateToServer();
    }

    /// <summary>
    /// Sends the same updates as OnApplicationQuit, but only when focus is lost, not when it comes
    /// back.
    /// </summary>
    public void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            m_root.Inventory.SendSimpleUpdateToServer();
            m_root.Character.SendSimpleUpdateToServer();
        }

    }

    #endregion

    //#############################
    #region Public API


    public CharacterUIInventory InventoryUI
    {
        get { return m_inventoryUI; }
    }

    /// <summary>
    /// Looked up in the registry on each access rather than cached, so it reflects whichever
    /// instance is registered at that moment and can be null.
    /// </summary>
    private InventoryPopupUIScene m_inventoryPopupUiScene
    {
        get { return m_root.Registry.GetMonoBehaviour<InventoryPopupUIScene>(); }
    }

    private CharacterSlotHandler m_characterSlotHandler
    {
        get { return m_root.Registry.GetMonoBehaviour<CharacterSlotHandler>(); }
    }

    private UIElementAttributes m_uiElementAttributes
    {
        get { return m_root.Registry.GetMonoBehaviour<UIElementAttributes>(); }
    }
    // RUNTIME INITIALIZATION OF NEEDED VALUES
    // CANNOT BE CALLED IN AWAKE AS THIS IS ALSO USED IN APPLICATIONQUIT
    // BECAME A PUBLIC METHOD
    public void Initialize(string previousStateName = "")
    {
        if (m_root == null)
        {
            return;
        }

        // Every widget below reads from both data sources, so nothing is filled if either is
        // missing.
        if (m_root.Inventory == null || m_root.Character == null)
        {
            return;
        }

        // An empty argument keeps the stored state name, so later calls without one still return
        // to the same screen on close.
        if (!string.IsNullOrEmpty(previousStateName))
        {
            m_previousStateName = previousStateName;
        }

        // The first argument is true only at max level with a non-negative champion level.
        if (m_levelProgressUI != null)
        {
            // max level champ or hero
            m_levelProgressUI.Initialize(m_root.Character.IsMaxLevel() && !(m_root.Character.GetCurrentChampionLevel() < 0), false);
        }

        if (m_inventoryUI != null)
        {
            m_inventoryUI.Initialize(this.OnItemSelected);
        }

        if (m_equipmentUI != null)
        {
            m_equipmentUI.Initialize(this.OnItemSelected);
        }

        if (m_txtName != null)
        {
            // The localization key is built from the lowercased character name, so a name ABC
            // looks up class_name_abc.
            m_txtName.text = DIContainer.LocaService.Tr("class_name_" + m_root.Character.GetCharacterName().ToLower());
        }

        if (m_txtCombatPower != null)
        {
            m_txtCombatPower.text = GetCombatPower();
        }
    }

    public void CloseInventory()
    {
        if (m_root == null)
        {
            return;
        }

        // Hides the hero setup before the save round trip; the overload that takes a callback
        // leaves it visible.
        HideCharacter();
        if (m_uiRoot != null)
        {
            m_uiRoot.ShowUIElement("Element_LoadingSpinner");
        }

        // Clearing both flags before the requests go out makes WaitForSavingToFinish block until
        // both callbacks have run. If a request never calls back, the wait never ends.
        m_savingElements["inventory"] = false;
        m_savingElements["equipment"] = false;

        m_root.Inventory.SendSoldItemsToServer(OnInventorySaved);
        m_root.Character.SendCharacterEquipmentToServer(OnEquipmentSaved, false);

        // Once both saves and any UI transition are done, returns to the state stored by
        // Initialize and refreshes the resource bar.
        StartCoroutine(WaitForSavingToFinish(() =>
        {
            //The character inventory button presses are just enabled inside the character UI so no extra handling is needed
            m_uiRoot.SwitchUiState(m_previousStateName);
            m_root.Registry.GetMonoBehaviour<ResourcesUIElement>().RefreshResourceBar();
        }));
    }

    /// <summary>
    /// Runs the same save sequence as the parameterless overload, but without the root check or
    /// hiding the hero, and leaves the follow-up to the caller.
    /// </summary>
    public void CloseInventory(Action savingFinishedCallback)
    {
        if (m_uiRoot != null)
        {
            m_uiRoot.ShowUIElement("Element_LoadingSpinner");
        }
        m_savingElements["inventory"] = false;
        m_savingElements["equipment"] = false;

        m_root.Inventory.SendSoldItemsToServer(OnInventorySaved);
        m_root.Character.SendCharacterEquipmentToServer(OnEquipmentSaved, false);


        StartCoroutine(WaitForSavingToFinish(savingFinishedCallback));
    }

    #endregion
    //#############################
    #region Private Helper

    private string GetCombatPower()
    {
        // Builds a new attribute system on every call from the current name, level, equipped
        // items, skills and spirits plus the whole unsorted inventory, so the value follows the
        // current equipment.
        UnitAttributeSystem unitAttributeSystem = new UnitAttributeSystem(new CharacterSetupElement(m_root.Character.GetCharacterName(), m_root.Character.GetCurrentLevel(), m_root.Character.GetFullCharacterData().EquippedItems,
                                                                          m_root.Character.GetFullCharacterData().EquippedSkills, m_root.Character.GetFullCharacterData().EquippedSpirits,
                                                                          m_root.Inventory.GetAllDataUnsorted(), false), DIContainer.BalancingProvider, DIContainer.Logger);
        var power = unitAttributeSystem.GetCombatPower();
        // The power value is inserted into the localized template through its {0} placeholder.
        return string.Format(DIContainer.LocaService.Tr("txt_abbr_combatpower"), power.ToString());
    }

    // Callbacks of the saving requests
    private void OnEquipmentSaved()
    {
        m_savingElements["equipment"] = true;
    }

    private void OnInventorySaved()
    {
        m_savingElements["inventory"] = true;
    }

    private IEnumerator WaitForSavingToFinish(Action savingFinishedCallback)
    {
        // Yields before the first check, so even with no save pending the callback runs one frame
        // later at the earliest.
        while(true)
        {
            yield return null;
            var allElementsSaved = true;
            foreach (var loadingState in m_savingElements.Values)
            {
                if (!loadingState)
                {
                    allElementsSaved = false;
                    break;
                }
            }

            if (allElementsSaved)
            {
                break;
            }
        }

        // Then waits for any UI transition to end, so the callback, which may switch UI state,
        // does not start in the middle of one.
        while (m_uiRoot.IsInTransition())
        {
            yield return null;
        }

        m_root.HideLoadingSpinner();
        // Invoked directly, so a null callback throws here after the spinner is already hidden.
        savingFinishedCallback.Invoke();
    }

    private void ShowCharacter()
    {
        if (m_characterSlotHandler != null)
        {
            // Rebuilds the hero first, then activates the inventory setup and moves the hero into
            // it.
            m_characterSlotHandler.RecreateHero();
            m_characterSlotHandler.SetSetupActive(ScreenType.Inventory, true);
            m_characterSlotHandler.ReparentCharacter(CharacterType.Hero, ScreenType.Inventory);
        }
    }

    private void HideCharacter()
    {
        if (m_characterSlotHandler != null)
        {
            m_characterSlotHandler.SetSetupActive(ScreenType.Inventory, false);
        }
    }

    /// <summary>
    /// Last selection, stored before any early return, so it is kept even when no popup opens.
    /// </summary>
    public InventorySide m_LastInventorySide;
    public SAC.Shared.Models.InventoryData m_LastSelectedItem;
    public void OnItemSelected(InventorySide inventorySide, SAC.Shared.Models.InventoryData selectedItem, InventoryBlind.InventoryBlindSettings inventoryBlindSettings)
    {
        //Save State
        m_LastInventorySide = inventorySide;
        m_LastSelectedItem = selectedItem;

        //Handling
        SAC.Shared.Models.InventoryData rightItem = null;
        SAC.Shared.Models.InventoryData leftItem = null;
        // A left-side pick is shown alone in the left slot. A right-side pick is shown on the
        // right, with the equipped item of the same subtype on the left unless that item equals
        // the pick.
        if (inventorySide == InventorySide.Left)
        {
            leftItem = selectedItem;
        }
        else if (inventorySide == InventorySide.Right)
        {
            rightItem = selectedItem;
            leftItem = m_root.Character.GetEquippedInventory((InventorySubType)selectedItem.Subtype);
            if (leftItem != null && leftItem.Equals(rightItem))
            {
                leftItem = null;
            }
        }
        // Returns when there is nothing to show, for example a side other than Left or Right, or a
        // null Left pick.
        if (leftItem == null && rightItem == null)
        {
            return;
        }
        // Either slot may hold null; index 0 is the left item and index 1 the right, matching
        // popup animators 0 and 1.
        var itemsToShow = new List<SAC.Shared.Models.InventoryData> { leftItem, rightItem };
        // Hides only the popup animators whose slot will be filled; animators past index 1 are
        // never hidden here.
        for (int i = 0; i < m_itemInfoPopupAnimators.Count; i++)
        {
            if ((i == 0 && leftItem != null) || (i == 1 && rightItem != null))
            {
                m_itemInfoPopupAnimators[i].SetTrigger("Hide");
            }
        }

        // A left item takes the character area, so the panel in use there, detail or display, is
        // hidden.
        if (leftItem != null)
        {
            if (m_uiElementAttributes.IsAttributeWindowOpen)
            {
                m_characterDetailAnimator.SetTrigger("Hide");
            }
            else
            {
                m_characterDisplayAnimator.SetTrigger("Hide");
            }
        }

        // The popup opens inside the callback for the new "Popup_Inventory" state and is
        // registered on the UI stack under "InventoryPopupUIScene" with its CloseStartCallback.
        m_uiRoot.AddUiState("Popup_Inventory", () =>
        {
            if (m_inventoryPopupUiScene != null)
            {
                m_root.AudioManager.PlayFromAsset("Sfx_UI_TooltipOpen");
                m_inventoryPopupUiScene.OpenInfoPopup(InfoPopupPositioning.LeftRight, itemsToShow, inventoryBlindSettings, InfoPopupCloseCallback, CloseInventory, "Menu_Inventory");
                ControllerContainer.UiStack.AddUiStateToStack("InventoryPopupUIScene", m_inventoryPopupUiScene.CloseStartCallback);
            }
        } , null);
    }

    private void InfoPopupCloseCallback(InventorySubType inventorySubType, bool changedInventory)
    {
        // Removes the popup UI state; the UI stack entry is popped only for a real subtype, so
        // None leaves the stack as it is.
        m_uiRoot.RemoveUiState(false);
        if(inventorySubType != InventorySubType.None)
        {
            ControllerContainer.UiStack.RemoveNextObjectFromStack();
        }

        // Re-shows only animators resting in the "Hidden" state, so panels that OnItemSelected did
        // not hide get no extra Show trigger.
        for (int i = 0; i < m_itemInfoPopupAnimators.Count; i++)
        {
            if (m_itemInfoPopupAnimators[i].GetCurrentAnimatorStateInfo(0).IsName("Hidden"))
            {
                m_itemInfoPopupAnimators[i].SetTrigger("Show");
            }
        }

        // Same choice as in OnItemSelected, based on whether the attribute window is open at this
        // moment.
        if (m_uiElementAttributes.IsAttributeWindowOpen)
        {
            if (m_characterDetailAnimator.GetCurrentAnimatorStateInfo(0).IsName("Hidden"))
            {
                m_characterDetailAnimator.SetTrigger("Show");
            }
        }
        else
        {
            if (m_characterDisplayAnimator.GetCurrentAnimatorStateInfo(0).IsName("Hidden"))
            {
                m_characterDisplayAnimator.SetTrigger("Show");
            }
        }
                                                   
        RefreshInventoryBlinds(inventorySubType, changedInventory);

    }

    public void RefreshInventoryBlinds(InventorySubType subType, bool changedInventory)
    {
        // Nothing is refreshed unless the popup reported a change. The inventory refresh also runs
        // for None, while the equipment blind needs a concrete subtype.
        if (!changedInventory)
        { return; }

        m_inventoryUI.RefreshEquipment(subType);

        if (subType != InventorySubType.None)
        {
            m_equipmentUI.RefreshBlindState(subType);
        }

    }

    public void RefreshCharacterMesh()
    {
        var slotHandler = m_root.Registry.GetMonoBehaviour<CharacterSlotHandler>();
        if (slotHandler != null)
        {
            // The full character data gets the current unsorted inventory before the new hero
            // model is built from it. The model is then placed and moved into the inventory setup.
            m_root.Character.GetFullCharacterData().Inventory = m_root.Inventory.GetAllDataUnsorted();
            GameObject heroPreview = DIContainer.Character.CreateCharacter(m_root.Character.GetFullCharacterData(), null);
            if (heroPreview != null)
            {
                slotHandler.SetTransform(CharacterType.Hero, heroPreview.transform, m_root.Character.GetCharacterName());
                slotHandler.ReparentCharacter(CharacterType.Hero, ScreenType.Inventory, true);
            }
            else
            {
                // Only logs; the slot handler is left unchanged.
                DebugLog.Error(GetType(), "No new hero mesh created!", null);
            }
        }
    }

    #endregion
}
