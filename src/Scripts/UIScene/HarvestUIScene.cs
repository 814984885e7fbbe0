/*
 * Lists every expedition as a blind inside a container. Initialize, reached from Init with scene
 * parameters, fetches the current expedition from the server when an update is available, or
 * otherwise waits to the end of the frame. It then builds the blinds; on later calls the existing
 * blinds only refresh their locked state. OnLevelUp is handed to each blind, which passes it to
 * the harvest controller's claim call. CloseHarvestUI returns to the stored previous menu.
 */
using Chimera.UI;
using SAC.Shared.Enums;
using System;
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared.Models;
using SAC.Shared.BalancingData;
using UnityEngine;

public class HarvestUIScene : BaseUIScene
{
    private HarvestUiSceneParameters m_sceneParameters;

    [UnityEngine.SerializeField]
    private GameObject m_expeditionBlindPrefab;

    [UnityEngine.SerializeField]
    private Transform m_expeditionBlindContainer;

    private List<HarvestUIExpeditionBlind> m_expeditionBlindInstances;
    private string m_previousMenu;
    private System.Action m_onGoToPreviousUiCallback;

    private ResourcesUIElement m_resourcesUiElement
    {
        get
        {
            return this.m_root.Registry.GetMonoBehaviour<ResourcesUIElement>();
        }
    }

    protected override void Awake()
    {
        base.Awake();

        if (this.m_root != null)
        {
            // Registers this scene so other code can fetch it from the registry by type.
            this.m_root.Registry.AddMonoBehaviour<HarvestUIScene>(this);
        }
    }


    public override void Init(IUiSceneParameters initParameters)
    {
        // Parameters of any other type leave the scene uninitialised and only log an error.
        this.m_sceneParameters = initParameters as HarvestUiSceneParameters;
        if (this.m_sceneParameters == null)
        {
            DebugLog.Error(GetType(), "UI scene parameters are null!");
            return;
        }
        this.Initialize(m_sceneParameters.PreviousUiScene, null, m_sceneParameters.OnGoToPreviousUiCallback);
    }


    public override void CloseUi()
    {
        this.CloseHarvestUI();
    }


    public void Initialize(string previousMenu, System.Action onInitFInishedCallback, System.Action onGoToPreviousUiCallback = null)
    {
        this.m_previousMenu = previousMenu;
        this.m_onGoToPreviousUiCallback = onGoToPreviousUiCallback;
        // The spinner reason added here is removed in OnUpdateFetched before the blinds are built,
        // so the blinds see the fetched expedition.
        if (ControllerContainer.Harvest.IsExpeditionUpdateAvailable())
        {
            ControllerContainer.LoadingSpinnerController.AddLoadingSpinnerReason("FetchExpeditionUpdate");
            ControllerContainer.Harvest.FetchCurrentExpeditionFromServer(() => { OnUpdateFetched(onInitFInishedCallback); });
        }
        else
        {
            // Without a fetch, building is deferred to the end of the frame through the root's
            // delayed call.
            m_root.CallDelayed(new WaitForEndOfFrame(), () => this.InitializeExpeditionBlinds(onInitFInishedCallback));
        }
    }


    private void OnUpdateFetched(System.Action onInitFinishedCallback)
    {
        ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("FetchExpeditionUpdate");
        this.InitializeExpeditionBlinds(onInitFinishedCallback);
    }


    private void InitializeExpeditionBlinds(System.Action onInitFinishedCallback)
    {
        // When blinds already exist, only their locked state is refreshed, and the callback still
        // runs so callers always receive it.
        if (this.m_expeditionBlindInstances != null)
        {
            foreach (HarvestUIExpeditionBlind blind in this.m_expeditionBlindInstances)
            {
                if (blind != null)
                {
                    blind.UpdateLockedState();
                }
            }
            if (onInitFinishedCallback != null)
            {
                onInitFinishedCallback.Invoke();
            }
            return;
        }

        this.m_expeditionBlindInstances = new List<HarvestUIExpeditionBlind>();

        if (this.m_expeditionBlindPrefab == null || this.m_expeditionBlindContainer == null)
        {
            DebugLog.Error(GetType(), "Expedition blind and/or container have/has not been assigned!");
            return;
        }

        List<GameObject> gosToClear = new List<GameObject>();
        // Children are collected first and destroyed afterwards, so the container is not modified
        // while being enumerated.
        foreach (Transform t in this.m_expeditionBlindContainer)
        {
            gosToClear.Add(t.gameObject);
        }

        for (int i = 0; i < gosToClear.Count; i++)
        {
            m_root.ReparentAndDestroy(gosToClear[i], 0f);
        }

        IDictionary<string, ExpeditionBalancingData> balancingDatas = ControllerContainer.Harvest.ExpeditionBalancingDatas;

        // Creates one blind per balancing entry, in the dictionary's enumeration order, each named
        // after its NameId.
        foreach (ExpeditionBalancingData balancingData in balancingDatas.Values)
        {
            GameObject go = Instantiate(this.m_expeditionBlindPrefab);

            if (go == null)
            {
                continue;
            }

            go.transform.SetParent(this.m_expeditionBlindContainer);
            // Reset after SetParent, which by default keeps world scale and can leave a non-unit
            // local scale.
            go.transform.localScale = Vector3.one;
            go.name = balancingData.NameId;

            HarvestUIExpeditionBlind blind = go.GetComponent<HarvestUIExpeditionBlind>();

            // A prefab without the blind component ends the build after the first instance, still
            // invoking the callback.
            if (blind == null)
            {
                if (onInitFinishedCallback != null)
                {
                    onInitFinishedCallback.Invoke();
                }
                return;
            }

            // OnLevelUp becomes each blind's level-up callback. UpdateLockedState then sets the
            // Locked animator flag once the object is enabled.
            blind.Initialize(balancingData, OnLevelUp);
            blind.UpdateLockedState();
            this.m_expeditionBlindInstances.Add(blind);
        }

        if (onInitFinishedCallback != null)
        {
            onInitFinishedCallback.Invoke();
        }
    }

    public void OnLevelUp()
    {
        this.m_animator.SetTrigger("Hide");
        this.m_resourcesUiElement.ForceToggleResourceBarDisplay(false);
        // Hides the scene and resource bar while the popup shows. At max level the champion level
        // is passed instead of the normal level, and the close callback shows both again.
        DIContainer.PopupService.DisplayLevelUpPopup(this.m_root.Character.IsMaxLevel() ? this.m_root.Character.GetCurrentChampionLevel() : this.m_root.Character.GetCurrentLevel(),
            this.m_root.Character.IsMaxLevel(), true, () =>
            {
                this.m_animator.SetTrigger("Show");
                this.m_resourcesUiElement.ForceToggleResourceBarDisplay(true);
            }, false);
    }


    public void CloseHarvestUI()
    {
        // Switches back to the menu recorded in Initialize before invoking the optional return
        // callback.
        this.m_uiRoot.SwitchUiState(this.m_previousMenu);
        if (this.m_onGoToPreviousUiCallback != null)
        {
            m_onGoToPreviousUiCallback.Invoke();
        }
    }


    /// <summary>
    /// Passed to Init; only PreviousUiScene and OnGoToPreviousUiCallback are read here.
    /// </summary>
    public class HarvestUiSceneParameters : IUiSceneParameters
    {
        public String NextUiScene { get; set; }
        public String PreviousUiScene { get; set; }
        public Action OnGoToPreviousUiCallback { get; set; }
    }
}
