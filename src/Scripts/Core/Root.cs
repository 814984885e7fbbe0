using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FyberPlugin;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO.Account;
using SAC.Shared.DTO.Character;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using Newtonsoft.Json;

#if UNITY_ANDROID && !UNITY_EDITOR
using Chimera.Library.Components.Unity3D.Android.Notification;
#endif

public class Root : MonoBehaviour
{
    public static Root Instance { get; private set; }


    [SerializeField]
    private AudioManager m_audioManager = null;

    public AudioManager AudioManager { get { return m_audioManager; } }

    [SerializeField]
    private FileMapReader m_fileMapper = null;

    public FileMapReader FileMapper { get { return m_fileMapper; } }

    [SerializeField]
    private LoadingPipeline m_sceneLoader = null;

    public LoadingPipeline SceneLoader { get { return m_sceneLoader; } }

    [SerializeField]
    private SimpleBalancing m_balancing = null;

    public SimpleBalancing Balancing { get { return m_balancing; } }

    [SerializeField]
    private ObjectAssignment m_skillDurationAssignment = null;

    public ObjectAssignment SkillDurationAssignment { get { return m_skillDurationAssignment; } }

    [SerializeField]
    private SpriteAssignment m_spriteAssignment = null;

    public SpriteAssignment SpriteAssignment { get { return m_spriteAssignment; } }

    [SerializeField]
    private ObjectAssignment m_terrainEffect = null;

    public ObjectAssignment TerrainEffectAssignment { get { return m_terrainEffect; } }

    [SerializeField]
    private MonoBehaviourRegistry m_monoBehaviourRegistry = null;

    public MonoBehaviourRegistry Registry { get { return m_monoBehaviourRegistry; } }

    [SerializeField]
    private ContentLoader m_contentLoader = null;

    public ContentLoader ContentLoader { get { return m_contentLoader; } }

    public Transform GarbageCollector;

    [SerializeField]
    private GameObject m_blackCamera = null;

    public GameObject BlackCamera { get { return m_blackCamera; } }

    private CharacterController m_characterController = null;

    public CharacterController Character { get { return m_characterController; } }

    private InventoryController m_inventoryController = null;

    public InventoryController Inventory { get { return m_inventoryController; } }

    private ScoreController m_scoreController = new ScoreController();

    public ScoreController Score { get { return m_scoreController; } }

    private CurrencyTimer m_staminaTimer = new CurrencyTimer();

    public CurrencyTimer Stamina { get { return m_staminaTimer; } }

    private CurrencyTimer m_skillPointsTimer = new CurrencyTimer();

    public CurrencyTimer SkillPoints { get { return m_skillPointsTimer; } }

    private Coroutine m_currencyRegenerationCoroutine = null;

    private UnlockController m_unlockController = new UnlockController();

    public UnlockController Unlocks { get { return m_unlockController; } }

    // The dictionary maps two parameter of the timers, such as the subtype of the gacha (the key) and the type of the timer. It is not necessary anymore to add a new entry for every new gacha shop to the code.
    private readonly Dictionary<InventorySubType, TimerTypeData> m_gachaTimerDictionary = new Dictionary<InventorySubType, TimerTypeData>()
    {
        //Item
        { InventorySubType.GachaTryItem,      new TimerTypeData(TimerType.GachaTimerItem) },
        //Gem
        { InventorySubType.GachaTryGem,       new TimerTypeData(TimerType.GachaTimerGem) },
        //Advent Stone
        { InventorySubType.GachaTryPromotion, new TimerTypeData(TimerType.GachaTimerPromotion) },
        //Item Ad
        { InventorySubType.GachaTryAdItem,      new TimerTypeData(TimerType.AdGachaTimerItem) },
        //Gem Ad
        { InventorySubType.GachaTryAdGem,       new TimerTypeData(TimerType.AdGachaTimerGem) },
        //Advent Stone Ad
        { InventorySubType.GachaTryAdPromotion, new TimerTypeData(TimerType.AdGachaTimerPromotion) }
    };

    public Dictionary<InventorySubType, TimerTypeData> GachaTimerDictionary { get { return m_gachaTimerDictionary; } }

    private readonly Dictionary<string, TimerTypeData> m_categoryRestockTimerDictionary = new Dictionary<string, TimerTypeData>()
    {
        { "ConsumableMerchant", new TimerTypeData(TimerType.ConsumableMerchantRestock) },
        { "EquipmentMerchant", new TimerTypeData(TimerType.EquipmentMerchantRestock)},
        { "ArenaShop", new TimerTypeData(TimerType.ArenaShopRestock) },
        { "AdventureShop", new TimerTypeData(TimerType.AdventureShopRestock)}
    };

    private Gamestate m_gameState = new Gamestate();

    public Gamestate Gamestate { get { return m_gameState; } }

    private SACUILoading m_sacUiLoader = new SACUILoading();

    public SACUILoading SACUiLoader { get { return m_sacUiLoader; } }

    private bool m_appIsInFocus = true;

    public bool AppIsInFocus { get { return m_appIsInFocus; } }

    [SerializeField]
    private bool m_disableTrashCan = false;
    [Header("Server Error Test")]
    public bool m_TestServerError = false;
    public SAC.Shared.Enums.RESTResultEnum m_ErrorToTest = SAC.Shared.Enums.RESTResultEnum.NotFound;
    [Header("Account Test")]
    public bool m_TestFacebook = false;
    public bool m_TestGamecenter = false;
    public bool m_TestGooglePlay = false;
    public bool m_TestFakeSocialLogin = false;
    public bool m_DisableTutorial = false;
    public bool m_DisableStartSequence = false;
    public bool m_DisableSpecialOffers = false;

    private void Awake()
    {
        DebugLog.EnableNativeiOSLog();

        Instance = this;
        DIContainer.LocaService.AddLocaChangeListener(TextStyleReferencesAccessor.OnLanguageChange);
        DontDestroyOnLoad(gameObject);

        InitializeAppSettings();
    }

    private IEnumerator Start()
    {
        AppDomain.CurrentDomain.UnhandledException += AppExceptionHandler;

        yield return StartCoroutine(m_contentLoader.StartLoading());
    }

    private void Update()
    {
        DIContainer.Input.Update();

        ControllerContainer.UiStack.Update();
    }

    private void AppExceptionHandler(object sender, UnhandledExceptionEventArgs args)
    {
        Exception e = (Exception)args.ExceptionObject;
        DIContainer.Logger.Error(sender != null ? sender.GetType() : GetType(), "Caught: " + e.Message);
        DIContainer.Logger.Error(sender != null ? sender.GetType() : GetType(), "Runtime terminating: {0}", args.IsTerminating);
    }

    private void InitializeAppSettings()
    {
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 30;
        Input.multiTouchEnabled = false;
    }

    public void SetSelectedCharacter(CharacterData characterData, Action<bool, List<InventoryData>> characterInitializationFinishedCallback)
    {
        m_characterController = new CharacterController(ControllerContainer.Account.GetAccountId(), characterInitializationFinishedCallback);
        m_characterController.Init(characterData);
        ControllerContainer.UpsightController.Initialize(characterData.CharacterId);
    }

    public void SetInventory(List<InventoryData> inventoryList)
    {
        m_inventoryController = new InventoryController(m_characterController.GetCharacterName(), inventoryList, DIContainer.Logger);
    }

    private void CharacterInitializationCallback(bool success, List<InventoryData> inventory)
    {
        // Reset action data cache and initialize it according the balancing and the character
        ControllerContainer.AttentionData.InitializeAttentionDataCache(Character, ControllerContainer.Account);

        SetInventory(inventory);

        m_staminaTimer.AddCurrencyValueChangeAction(m_inventoryController.UpdateStaminaPoints);
        m_skillPointsTimer.AddCurrencyValueChangeAction(m_inventoryController.UpdateSkillPoints);
        m_characterController.SetInventoryController(m_inventoryController);

        Registry.GetMonoBehaviour<CharacterSlotHandler>().Initialize(null, null);
        ControllerContainer.Harvest.Initialize(m_characterController);
    }

    public void GoToCamp(CharacterData characterData, bool openLoadingScreen)
    {
        AudioManager.PlayFromAsset("Mus_Menu");

        if (characterData != null)
        {
            SetSelectedCharacter(characterData, CharacterInitializationCallback);
        }

        Registry.GetMonoBehaviour<TutorialController>().ScanForTutorials = true;
        Registry.GetMonoBehaviour<TutorialController>().Initialize();

        // initial buffer ads
        if (DIContainer.GetAdRewardsService() != null)
        {
            for(int i = 0; i < DIContainer.GetAdRewardsService().AdBufferMinLength; i++)
            {
                DIContainer.GetAdRewardsService().RequestAd();
            }
        }

        if (openLoadingScreen)
        {
            LoadingUIScene loadingScreenUiScene = Registry.GetMonoBehaviour<LoadingUIScene>();
            loadingScreenUiScene.SetLoadingActions (null,
                                                () => { m_sacUiLoader.SwitchUiMainState(UIMainState.Camp, OnCampUiScenesLoaded); },
                                                null, null, true, LoadingScreenType.Camp);
        }
        else
        {
            m_sacUiLoader.SwitchUiMainState(UIMainState.Camp, OnCampUiScenesLoaded);
        }
    }

    private void OnCampUiScenesLoaded()
    {
        m_sceneLoader.LoadScene("Camp", OnCampLoadedCallback, false);
    }

    void OnCampLoadedCallback()
    {
       Registry.GetMonoBehaviour<CharacterSlotHandler>().RecreateHero(null);
       Registry.GetMonoBehaviour<CharacterSlotHandler>().SetSetupActive(ScreenType.Camp, true);
       Registry.GetMonoBehaviour<CharacterSlotHandler>().ReparentCharacter(CharacterType.Hero, ScreenType.Camp, false);
       InitializeTimers();
       if (m_currencyRegenerationCoroutine != null)
       {
           StopCoroutine(m_currencyRegenerationCoroutine);
       }
       m_currencyRegenerationCoroutine = StartCoroutine(UpdateCurrencyRegenerationCoroutine());
       StartCoroutine(LoadAdditionalData());

        ControllerContainer.Event.ScheduleSpecialEventNotifications();
    }

    private void InitializeTimers()
    {
        m_staminaTimer.Initialize("StaminaCap", GetRefillTimeFromBalancing("StaminaRefillTime"), TimerType.StaminaRegeneration, InventorySubType.StaminaGain);
        m_skillPointsTimer.Initialize("SkillPointCap", GetRefillTimeFromBalancing("SkillPointRefillTime"), TimerType.SkillPointRegeneration, InventorySubType.SkillGain);

        foreach(KeyValuePair<InventorySubType, TimerTypeData> gachaTimer in m_gachaTimerDictionary)
        {
            gachaTimer.Value.CurrencyTimer.Initialize(string.Empty, GetRefillTimeFromBalancing(gachaTimer.Key.ToString() + "RefillTime") * 60, gachaTimer.Value.TimerType);
        }

        foreach (KeyValuePair<string, TimerTypeData> restockTimer in m_categoryRestockTimerDictionary)
        {
            ShopCategoryBalancingData shopCategoryBalancing = DIContainer.BalancingProvider.GetBalancingData<ShopCategoryBalancingData>(restockTimer.Key);
            if (shopCategoryBalancing != null)
            {
                restockTimer.Value.CurrencyTimer.Initialize(string.Empty, shopCategoryBalancing.RestockTime * 60, restockTimer.Value.TimerType);
            }
        }
    }

    private IEnumerator LoadAdditionalData()
    {
        yield return StartCoroutine(ContentLoader.LoadMissions());
        yield return StartCoroutine(ControllerContainer.DailyReward.LoadAndSaveDailyRewardData());
        ControllerContainer.DailyReward.ScheduleNextDailyRewardNotification();

        Chimera.UI.UIRoot uiRoot = Registry.GetMonoBehaviour<Chimera.UI.UIRoot>();
        uiRoot.SwitchUiState("Menu_Camp", Registry.GetMonoBehaviour<LoadingUIScene>().HideLoadingScreen);
    }

    public void ReparentAndDestroy(GameObject gameObjectToDestroy, float destroyAfter = 0)
    {
        Destroy(gameObjectToDestroy, destroyAfter);
    }

    public GameObject Clone(GameObject original, Vector3 position = default(Vector3))
    {
        return Instantiate(original, position, original.transform.rotation);
    }

    /// <summary>
    /// This method destroys a Gameobject by reference no matter where it is found in the scene graph.  Use with caution!
    /// </summary>
    /// <param name="gameObjectToDestory">game object to destory</param>
    public void DestroyGameobject(GameObject gameObjectToDestory)
    {
        Destroy(gameObjectToDestory);
    }

    public void CleanupBattlefield()
    {
        Registry.GetMonoBehaviour<CharacterSlotHandler>().RecreateHero(null);

        CoreGameplay coreGameplay = Registry.GetMonoBehaviour<CoreGameplay>();

        if (coreGameplay != null)
        {
            Destroy(coreGameplay.gameObject);
        }
        ClearTrashCan();
    }


    private void ClearTrashCan()
    {
        if (GarbageCollector == null)
        {
            return;
        }

        foreach (Transform child in GarbageCollector)
        {
            Destroy(child.gameObject);
        }
    }

    public void WaitForGameObjectEnabled(GameObject theGameObjectToWaitFor, System.Action actionCalledWhenActive)
    {
        StartCoroutine(WaitForGameObjectEnabledCoroutine(theGameObjectToWaitFor, actionCalledWhenActive));
    }

    private IEnumerator WaitForGameObjectEnabledCoroutine(GameObject theGameObjectToWaitFor, System.Action actionCalledWhenActive)
    {
        while (theGameObjectToWaitFor != null && !theGameObjectToWaitFor.activeInHierarchy)
        {
            yield return null;
        }

        if (actionCalledWhenActive != null && actionCalledWhenActive.Target != null && theGameObjectToWaitFor != null)
        {
            actionCalledWhenActive();
        }
    }

    public void WaitForUiRootTransition(System.Action actionToInvokeAfterWaiting)
    {
        StartCoroutine(WaitForUiRootTransitionCoroutine(actionToInvokeAfterWaiting));
    }

    private IEnumerator WaitForUiRootTransitionCoroutine(System.Action actionToInvokeAfterWaiting)
    {
        while (Registry.GetMonoBehaviour<Chimera.UI.UIRoot>().IsInTransition())
        {
            yield return null;
        }

        actionToInvokeAfterWaiting();
    }

    public void WaitForCoroutineFinished(IEnumerator coroutineToWaitFor, System.Action actionToInvokeAfterWaiting)
    {
        StartCoroutine(WaitForCoroutineFinishedCoroutine(coroutineToWaitFor, actionToInvokeAfterWaiting));
    }

    private IEnumerator WaitForCoroutineFinishedCoroutine(IEnumerator coroutineToWaitFor, System.Action actionToInvokeAfterWaiting)
    {
        yield return StartCoroutine(coroutineToWaitFor);

        actionToInvokeAfterWaiting();
    }

    public void WaitForUiRootInUiState(string uiStateNameToWaitFor, TutorialController.TutorialStep tutorialStepCopy, Action<TutorialController.TutorialStep> actionToInvokeAfterWaiting)
    {
        StartCoroutine(WaitForUiRootInUiStateCoroutine(uiStateNameToWaitFor, tutorialStepCopy, actionToInvokeAfterWaiting));
    }

    private IEnumerator WaitForUiRootInUiStateCoroutine(string uiStateNameToWaitFor, TutorialController.TutorialStep tutorialStepCopy, Action<TutorialController.TutorialStep> actionToInvokeAfterWaiting)
    {
        string uiStateName = uiStateNameToWaitFor + string.Empty;
        Chimera.UI.UIRoot m_uiRoot = Registry.GetMonoBehaviour<Chimera.UI.UIRoot>();
        while (m_uiRoot.CurrentState != uiStateName)
        {
            yield return null;
        }

        actionToInvokeAfterWaiting(tutorialStepCopy);

        Registry.GetMonoBehaviour<TutorialController>().WaitingForCorrectUiState = false;
    }

    public void CallDelayed (float secondsToWaitUntilActivation, System.Action onWaitTimeOverCallback)
    {
        CallDelayed(new WaitForSeconds(secondsToWaitUntilActivation), onWaitTimeOverCallback);
    }

    public void CallDelayed(YieldInstruction delayInstruction, System.Action onWaitTimeOverCallback)
    {
        StartCoroutine(CallDelayedNumerator(delayInstruction, onWaitTimeOverCallback));
    }

    public void CallDelayedCustom(IEnumerator delayInstruction, System.Action onWaitTimeOverCallback)
    {
        StartCoroutine(CallDelayedCustomNumerator(delayInstruction, onWaitTimeOverCallback));
    }

    IEnumerator CallDelayedNumerator(YieldInstruction delayInstruction, System.Action onWaitTimeOverCallback)
    {
        yield return delayInstruction;

        if (onWaitTimeOverCallback != null)
        {
            onWaitTimeOverCallback();
        }
    }

    IEnumerator CallDelayedCustomNumerator(IEnumerator delayInstruction, System.Action onWaitTimeOverCallback)
    {
        yield return delayInstruction;

        if (onWaitTimeOverCallback != null)
        {
            onWaitTimeOverCallback();
        }
    }

    public void CallWhenAppIsInFocus(System.Action appIsInFocusCallback)
    {
        StartCoroutine(CallWhenAppIsInFocusNumerator(appIsInFocusCallback));
    }

    IEnumerator CallWhenAppIsInFocusNumerator(System.Action appIsInFocusCallback)
    {
        while (!AppIsInFocus)
        {
            yield return null;
        }

        if (appIsInFocusCallback != null)
        {
            appIsInFocusCallback();
        }
    }

    public void WaitForElementVisibleByAnimation(string elementName, System.Action onElementVisibleByAnimation)
    {
        StartCoroutine(WaitForElementVisibleByAnimationCoroutine(elementName, onElementVisibleByAnimation));
    }

    IEnumerator WaitForElementVisibleByAnimationCoroutine(string elementName, System.Action onElementVisibleByAnimation)
    {
        Chimera.UI.UIRoot uiRoot = Registry.GetMonoBehaviour<Chimera.UI.UIRoot>();
        if (uiRoot == null)
        {
            yield break;
        }
        Chimera.UI.BaseUIElement element = uiRoot.GetUIElementForState(elementName);
        if (element == null || Registry.GetMonoBehaviour<LoadingUIScene>().m_IsLoadingScreenActive)
        {
            if (onElementVisibleByAnimation != null)
            {
                onElementVisibleByAnimation();
            }
            yield break;  
        }

        while (! element.IsElementVisibleByAnimation())
        {
            yield return null;
        }

        if (onElementVisibleByAnimation != null)
        {
            onElementVisibleByAnimation();
        }
    }

    public void WaitForElementInactive(string elementName, System.Action onElementInactiveCallback)
    {
        Chimera.UI.BaseUIElement element = Registry.GetMonoBehaviour<Chimera.UI.UIRoot>().GetUIElementForState(elementName);
        if (element == null)
        {
            if (onElementInactiveCallback != null)
            {
                onElementInactiveCallback();
            }
            return;
        }

        StartCoroutine(WaitForElementInactiveCoroutine(element, onElementInactiveCallback));
    }

    IEnumerator WaitForElementInactiveCoroutine(Chimera.UI.BaseUIElement element, System.Action onElementInactiveCallback)
    {
        while (element.isActiveAndEnabled)
        {
            yield return null;
        }

        if (onElementInactiveCallback != null)
        {
            onElementInactiveCallback();
        }
    }

    public void HideLoadingSpinner()
    {
        StartCoroutine(HideLoadingSpinnerDelayed());
    }

    IEnumerator HideLoadingSpinnerDelayed()
    {
        yield return null;
        Registry.GetMonoBehaviour<Chimera.UI.UIRoot>().HideUIElement("Element_LoadingSpinner");
    }
    
    private int GetRefillTimeFromBalancing(string nameId)
    {
        int result = 0;
        GlobalBalancingData refillTime = DIContainer.BalancingProvider.GetBalancingData<GlobalBalancingData>(nameId);
        if(refillTime != null)
        {
            result = (int)refillTime.NumberValue;
        }

        return result;
    }

    public IEnumerator UpdateCurrencyRegenerationCoroutine()
    {
        while (true)
        {
            if (DIContainer.TimingService.IsCurrentTimeSynchronizedWithServer)
            {
                m_staminaTimer.UpdateClientCurrencyValue();
                m_skillPointsTimer.UpdateClientCurrencyValue();

                foreach (KeyValuePair<InventorySubType, TimerTypeData> gachaTimer in m_gachaTimerDictionary)
                {
                    gachaTimer.Value.CurrencyTimer.UpdateClientCurrencyValue();
                }

                foreach (KeyValuePair<string, TimerTypeData> categoryRestockTimer in m_categoryRestockTimerDictionary)
                {
                    categoryRestockTimer.Value.CurrencyTimer.UpdateClientCurrencyValue();
                }

                yield return new WaitForSeconds(1.0f);
            }
            else
            {
                yield return null;
            }
        }
    }

    public CurrencyTimer GetGachaTimer(InventorySubType freeTrySubType)
    {
        TimerTypeData timerData = null;
        if (!m_gachaTimerDictionary.TryGetValue(freeTrySubType, out timerData))
        {
            DebugLog.Error(GetType(), "Gacha timer with subtype: " + freeTrySubType + " hasn't been found!");
        }
        
        return timerData != null ? timerData.CurrencyTimer : null;
    }

    public CurrencyTimer GetShopCategoryRestockTimer(string shopCategoryNameId)
    {
        TimerTypeData timerData = null;
        CurrencyTimer restockTimer = null;
        if (!m_categoryRestockTimerDictionary.TryGetValue(shopCategoryNameId, out timerData))
        {
            DebugLog.Error(GetType(), "Shop category restock timer with NameId: " + shopCategoryNameId + " hasn't been found!");
        }

        if (timerData != null && timerData.CurrencyTimer != null)
        {
            restockTimer = timerData.CurrencyTimer;
        }
        return restockTimer;
    }

    public void UpdateCategoryRestockTimer()
    {
        foreach (KeyValuePair<string, TimerTypeData> categoryRestockTimer in m_categoryRestockTimerDictionary)
        {
            categoryRestockTimer.Value.CurrencyTimer.FetchUpdateFromCharacter();
        }
    }

    public void OnApplicationFocus(bool inFocus)
    {
        if (inFocus)
        {
            m_audioManager.VerifyAudioSettings();
        }

        m_appIsInFocus = inFocus;

        #region timing service sychronize with api as soon as app resumes
        DIContainer.TimingService.SetSynchronizedTimeInvalid();

        if (DIContainer.GetLocalNotificationService().IsInitialized)
        {
            DIContainer.GetLocalNotificationService().OnApplicationFocusChange(inFocus);
        }

        LoadingUIScene loadingScreenUiScene = Registry.GetMonoBehaviour<LoadingUIScene>();
        if(loadingScreenUiScene != null && loadingScreenUiScene.m_IsLoadingScreenActive)
        {
            return;
        }

        if (inFocus && ControllerContainer.Account.IsAccountDataAvailable)
        {
            DIContainer.SACWebClient.AppMaximize((response) =>
            {

            }, ControllerContainer.Account.GetAccountId(), string.Empty, string.Empty);
        }

        #endregion
    }

    public class TimerTypeData
    {
        public TimerType TimerType;
        public CurrencyTimer CurrencyTimer = new CurrencyTimer();

        public TimerTypeData(TimerType timerType)
        {
            TimerType = timerType;
        }
    }
}
