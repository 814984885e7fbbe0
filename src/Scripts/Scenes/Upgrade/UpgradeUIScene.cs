/*
 * Runs the upgrade screen's Enhance, Evolve and Forge tabs, each backed by a CategorySetup that
 * pairs an item selection panel with a category panel. Opening a tab shows its item selection, and
 * choosing an item hides that panel and shows the category panel for the item.
 * m_lastOpenedCategory and m_isInItemSelection record the visible panel so CloseCurrentState can
 * hide it before the next opens. m_areTogglesActive blocks tab clicks until the UI child has been
 * added, and OpenFromExternal enters a category panel directly with an item chosen.
 */
using System;
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;
using UnityEngine.Events;


public class UpgradeUIScene : BaseUIScene
{
    #region inner classes

    [Serializable]
    public class CategorySetup {
        public Category m_Category;
        public UpgradeUIItemSelection m_ItemSelectionScript;
        public Animator m_ItemSelectionAnimator;
        public UpgradeUICategory m_CategoryScript;
        public Animator m_CategoryAnimator;
        public FeatureType m_featureType;
        public TMPro.TextMeshProUGUI m_featureUnlockLevelText;
        public AnimatedToggle m_CategoryTabToggle;
        public GameObject m_CategoryTabNotification;
        public string m_AvailableAmountInSelectionLocaIdent;
        public string m_AvailableAmountInCategoryLocaIdent;
    }
    
    public enum Category {
        Enhance,
        Evolve,
        Forge,
        /// <summary>
        /// None means no panel has been opened, so OpenCategory has nothing to close.
        /// </summary>
        None
    }

    #endregion

    private bool m_isInItemSelection;
    private Category m_currentCategory = Category.None;
    private Category m_lastOpenedCategory = Category.None;
    /// <summary>
    /// Cleared only during OpenAndSelectItemInternal, to show an item without the item selection
    /// step.
    /// </summary>
    private bool m_displayItemSelection = true;
    private string m_previousUiState;

    [SerializeField]
    private List<CategorySetup> m_categorySetups;
    private Dictionary<Category, CategorySetup> m_categories;

    #region lifecycle methods

    protected override void Awake() {
        base.Awake();

        if(m_root != null){
            m_root.Registry.AddMonoBehaviour(this);
        }
        
        InitializeCategorySetups();


        // Removing the child clears lists and resets state, and each add reopens the current
        // category. Tabs accept clicks only after the add has finished.
        m_uiChild.RemoveFinished.AddListener(CleanUpCategories);
        m_uiChild.AddStarted.AddListener(() => OpenCategory(CurrentCategory));
        m_uiChild.AddFinished.AddListener(() => m_areTogglesActive = true);
    }

    private void InitializeCategorySetups() {
        m_categories = new Dictionary<Category, CategorySetup>();

        // Only the first setup per category is initialized and kept. A later duplicate is skipped
        // here, but CleanUpCategories still cleans it because it walks the serialized list.
        foreach (var setup in m_categorySetups) {
            if (m_categories.ContainsKey(setup.m_Category)) {
                continue;
            }

            setup.m_ItemSelectionScript.Initialize(setup, (InventoryData selectedInventoryData) => OnItemSelected(selectedInventoryData, true));
            setup.m_CategoryScript.Initialize(setup, UpdateNotificationMarker);
            m_categories.Add(setup.m_Category, setup);
            UpdateNotificationMarker(setup.m_Category);
        }
    }

    #endregion

    public void Initialize(Category categoryToInitialize) {
        m_currentCategory = categoryToInitialize;
        m_root.Gamestate.LastUpgradeCategory = categoryToInitialize;
        // Entering through this method always makes CloseUpgradeUi return to the camp menu.
        m_previousUiState = "Menu_Camp";

        // An unknown category still becomes the current one before the error, but no toggles are
        // updated.
        if (!m_categories.TryGetValue(categoryToInitialize, out var setup)) {
            DebugLog.Error(GetType(), $"No setup found for category '{categoryToInitialize}'! Can't open category!");
            return;
        }

        var setups = new List<CategorySetup>(m_categories.Values);
        foreach (var categorySetup in setups)
        {
            if (categorySetup == null || categorySetup.m_CategoryTabToggle == null) 
            {
                continue;
            }
            
            // since we are not setting the current category via OnClick
            // we need to set the matching toggle here
            // the current one is set on scene open
            categorySetup.m_CategoryTabToggle.isOn = categorySetup.m_Category == categoryToInitialize;
            // A locked tab cannot be clicked and shows the level that unlocks it instead.
            var unlocked = m_root.Unlocks.IsFeatureUnlocked(categorySetup.m_featureType);
            categorySetup.m_CategoryTabToggle.interactable = unlocked;
            if (!unlocked)
            {
                categorySetup.m_featureUnlockLevelText.text = string.Format(DIContainer.LocaService.Tr("generic_txt_levelnumber"), m_root.Unlocks.GetFeatureUnlockLevel(categorySetup.m_featureType));
            }
        }
    }

    private void UpdateNotificationMarker(Category category) {
        if (!m_categories.TryGetValue(category, out var setup)) {
            DebugLog.Error(GetType(), $"No setup found for category '{category}'! Can't open category!");
            return;
        }
        // The marker shows when the inventory has an item upgradable in this category; the
        // category panel is handed this method as a callback.
        setup.m_CategoryTabNotification.SetActive(IsNotificationAvailable(category));
    }

    private bool IsNotificationAvailable(Category category) {
        var show = false;

        switch (category) {
            case Category.Enhance:
                show = ControllerContainer.InventoryData.HasCharacterEnhancableItems();
                break;
            case Category.Evolve:
                show = ControllerContainer.InventoryData.HasCharacterEvolvableItems();
                break;
            case Category.Forge:
                show = ControllerContainer.InventoryData.HasCharacterForgeableItems();
                break;
        }

        return show;
    }

    public void OpenEnhanceCategory() 
    {
	    // Tab handlers ignore clicks while m_areTogglesActive is false, which holds before the add
	    // finishes and during an external open.
	    if (!m_areTogglesActive)
	    {
		    return;
	    }
	    
        OpenCategory(Category.Enhance);
    }

    public void OpenEvolveCategory() 
    {
		if (!m_areTogglesActive)
		{
			return;
		}
		
        OpenCategory(Category.Evolve);
    }

    public void OpenForgeCategory() 
    {
		if (!m_areTogglesActive)
		{
			return;
		}

        OpenCategory(Category.Forge);
    }

    private void OpenCategory(Category category) {
        // Clicking the tab that is already showing its item selection does nothing, which keeps
        // the panel from being shown twice.
        if (category == m_lastOpenedCategory && m_isInItemSelection) {
            return;
        }

        m_root.Gamestate.LastUpgradeCategory = category;
        if (!m_categories.TryGetValue(category, out var setup)) {
            DebugLog.Error(GetType(), $"No setup found for category '{category}'! Can't open category!");
            return;
        }

        // The old panel must be hidden before the flags change, because CloseCurrentState reads
        // them to choose which panel to hide.
        if (m_lastOpenedCategory != Category.None) {
            CloseCurrentState();
        }

        m_isInItemSelection = true;
        // For example, going from Enhance's category panel to Forge hides the Enhance category
        // panel and then shows the Forge item selection.
        m_lastOpenedCategory = m_currentCategory = category;

        if (setup.m_ItemSelectionScript != null && m_displayItemSelection) {
            setup.m_ItemSelectionScript.ShowItemSelection();
        }
    }

    public void OnItemSelected(InventoryData inventoryData, bool useAnimations = true) {
        if (!m_categories.TryGetValue(m_currentCategory, out var setup)) {
            DebugLog.Error(GetType(), $"No setup found for category '{m_currentCategory}'! Can't select item!");
            return;
        }

        //semaphore fix: workaround for double clicking => race conditions caused by animator states
        if (useAnimations && m_displayItemSelection) {
            CloseCurrentState();
        }
        // From here on, a tab switch hides the category panel rather than the item selection.
        m_isInItemSelection = false;
        m_root.AudioManager.PlayFromAsset("Sfx_UI_Equip");

        if (setup.m_CategoryScript != null) {
            setup.m_CategoryScript.ShowCategory(inventoryData, useAnimations);
        }
    }

    private void CloseCurrentState() {
        if (!m_categories.TryGetValue(m_lastOpenedCategory, out var setup)) {
            DebugLog.Error(GetType(), $"No setup found for category '{m_lastOpenedCategory}'! Can't close!");
            return;
        }

        // The panel hidden follows m_isInItemSelection; if the matching script is missing, only an
        // error is logged.
        if (m_isInItemSelection && setup.m_ItemSelectionScript != null) {
            setup.m_ItemSelectionScript.HideItemSelection();

        }
        else if(!m_isInItemSelection && setup.m_CategoryScript != null) {
            setup.m_CategoryScript.HideCategory();
        }
        else {
            DebugLog.Error(GetType(), $"Can't close category '{m_lastOpenedCategory}'!");
            return;
        }
    }

    public void CloseUpgradeUi() {
        m_uiRoot.SwitchUiState(m_previousUiState);
        if (m_previousUiState == "Menu_Inventory") 
        {
	        m_root.Registry.GetMonoBehaviour<CharacterUIScene>().Initialize();
        }
    }

    public void OpenFromExternal(Category category, InventoryData itemToSelect, string previousUiState) {
        // Tabs are disabled and the add listener is removed so that adding the screen does not
        // open item selection over the item passed in. Both are restored at the end of the
        // coroutine.
        m_areTogglesActive = false;
        m_uiChild.AddStarted.RemoveAllListeners();
        m_previousUiState = previousUiState;
        m_root.StartCoroutine(OpenFromExternalCoroutine(category, itemToSelect));
    }

    private System.Collections.IEnumerator OpenFromExternalCoroutine(Category category, InventoryData itemToSelect) {
        var setups = new List<CategorySetup>(m_categories.Values);
        foreach (var setup in setups) {
            setup.m_CategoryTabToggle.isOn = setup.m_Category == category;
        }
        // The do-while yields at least one frame, then keeps waiting while a UI transition runs
        // before switching state.
        do {
            yield return null;
        } while (m_uiRoot.IsInTransition());

        m_uiRoot.SwitchUiState("Menu_Upgrade");

        if (!m_categories.TryGetValue(category, out var categorySetup)) {
            DebugLog.Error(GetType(), $"No setup found for category '{category}'! Can't select item!");
            yield break;
        }
        // State is set as if an item had been chosen, so the next tab click hides this category
        // panel.
        m_isInItemSelection = false;
        m_lastOpenedCategory = m_currentCategory = category;

        if (categorySetup.m_CategoryScript != null) {
            categorySetup.m_CategoryScript.ShowCategory(itemToSelect);
        }

        // Registers the screen on the UI stack with CloseUpgradeUi as its close action, which
        // returns to previousUiState.
        ControllerContainer.UiStack.AddUiStateToStack("Menu_Upgrade", CloseUpgradeUi);

        do {
            yield return null;
        } while (m_uiRoot.IsInTransition());
        // All listeners were removed at the start, so this re-adds a single reopen listener.
        m_uiChild.AddStarted.AddListener(() => OpenCategory(CurrentCategory));
        m_areTogglesActive = true;
    }

    public void OpenAndSelectItemInternal(Category category, InventoryData itemToSelect) {
        var currentCategory = m_currentCategory;
        // With item selection display off, OnItemSelected skips closing the current panel.
        // Animations are requested only when the category changes: Enhance to Forge passes true,
        // and Forge to Forge passes false.
        m_displayItemSelection = false;
        if (category != currentCategory) {
            var setups = new List<CategorySetup>(m_categories.Values);
            foreach (var setup in setups) {
                setup.m_CategoryTabToggle.isOn = setup.m_Category == category;
            }
        }
        OnItemSelected(itemToSelect, category != currentCategory);
        m_displayItemSelection = true;
    }

    private void CleanUpCategories()
    {
	    // Resetting to None means the next open after re-adding does not try to close a panel from
	    // the previous visit.
	    m_lastOpenedCategory = Category.None;
	    m_areTogglesActive = false;
	    foreach(CategorySetup setup in m_categorySetups)
	    {
		    setup.m_CategoryScript.m_itemList.CleanupContainer();
		    setup.m_ItemSelectionScript.m_itemList.CleanupContainer();
	    }

	    // A full collection followed by Resources.UnloadUnusedAssets lets assets held only by the
	    // cleared lists be freed.
	    GC.Collect();
	    Resources.UnloadUnusedAssets();
    }

    public Category CurrentCategory
    {
	    get
	    {
		    return m_currentCategory;
	    }
    }
    
    [SerializeField]
    private TutorialStateHandler m_tutorialStateHandler;
    public TutorialStateHandler TutorialStateHandler
    {
	    get
	    {
		    return m_tutorialStateHandler;
	    }
    }

    /// <summary>
    /// False until the first AddFinished, so tab handlers ignore clicks at start-up.
    /// </summary>
    private bool m_areTogglesActive;
}
