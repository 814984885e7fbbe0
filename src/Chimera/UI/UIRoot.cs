/*
 * Keeps one string state for the menu UI and moves between states through UIChild scenes supplied
 * by the UILoader, with the literal state "Transition" marking a change in progress. AddUiState,
 * RemoveUiState, SwitchUiState and ToggleUiState either act at once or, while in "Transition",
 * append a QueuedTransition that runs only when DequeueTransition is called. A state change turns
 * off GraphicRaycasters through DeRegisterInput, and the state leaves "Transition" only through
 * SetUiStateToNext or SetUiStateToPrevious. Overlays are tracked on a stack so the one beneath can
 * be restored, and BaseUIElements are shown, hidden and refreshed by names of the form "Name" or
 * "Name.Substate". UIRootInvoker forwards calls to a UIRoot it finds in the scene.
 */
using Chimera;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Chimera.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Xml.Linq;
using System.Security.Policy;


namespace Chimera.UI
{
    [Serializable]
    public class SortingLayerToZPosition
    {
        // unity cannot serialize several nested generics like List<List<string>>
        // so we are using this wrapper class
        public string m_SortingLayer;
        public float m_ZPosition;
    }


    /// <summary>
    /// Kinds of deferred requests; DequeueTransition maps each one back to the public method of the
    /// same role.
    /// </summary>
    public enum MenuTransition
    {
        Show,
        Hide,
        Switch,
        Toggle
    }

    /// <summary>
    /// Arguments of one deferred request; Hide entries carry an empty state name and use only
    /// m_ForceKeepOverlay.
    /// </summary>
    public class QueuedTransition
    {
        public MenuTransition m_MenuTransition = MenuTransition.Hide;
        public string m_StateToTransferTo;
        public Action m_SceneInitAction = null;
        public Action m_TransitionFinishedCallback = null;
        public bool m_ForceKeepOverlay = false;
    }

    [RequireComponent(typeof(UILoader))]
    public class UIRoot : MonoBehaviour
    {
        // we want a list of always active sorting layers, so we keep canvas for HUDs
        // always active when esc menu is opened
        public List<string> m_AlwaysActiveSortingLayerID = new List<string>();

        /// <summary>
        /// Searched in order by GetZValueBySortingLayer, where the first entry with a matching name
        /// wins.
        /// </summary>
        [SerializeField]
        private List<SortingLayerToZPosition> m_sortingLayerToZPositions = new List<SortingLayerToZPosition>();

        public Camera m_InterfaceCamera = null;
        public EventSystem m_EventSystem = null;

        /// <summary>
        /// Only one level deep: each AddUiState overwrites it with the state being left.
        /// </summary>
        private string m_previousState;
        /// <summary>
        /// Target of the AddUiState in progress; cleared by SetUiStateToNext.
        /// </summary>
        private string m_nextState;

        /// <summary>
        /// Keys are the state names of Overlay-type scenes, filled once in Awake; AddOverlay and
        /// RemoveOverlay ignore any other overlay name.
        /// </summary>
        private Dictionary<string, List<int>> m_OverlayTypePerSortingLayer = new Dictionary<string, List<int>>();

        /// <summary>
        /// Filled while IsInTransition is true and drained only by DequeueTransition, one entry per
        /// call.
        /// </summary>
        [HideInInspector]
        public Queue<QueuedTransition> m_TransitionQueue = new Queue<QueuedTransition>();


        /// <summary>
        /// Holds full "Name.Substate" strings, so "Hud" and "Hud.Ammo" are separate entries.
        /// </summary>
        private readonly HashSet<string> m_activeUiElements = new HashSet<string>();


	    public Transform m_RenderTextureManagerRoot = null;

        /// <summary>
        /// The message is queued only when the "Toast" element is a UIToastsElement, but the Toast
        /// element is asked to show either way.
        /// </summary>
        public static void ShowToast(string toastType, Dictionary<string, string> toastParameters)
        {
            var uiElement = Root.Instance.Registry.GetMonoBehaviour<UIRoot>().GetUIElementForState("Toast") as Chimera.UI.UIToastsElement;
            if(uiElement != null)
                uiElement.AddMessageToQueue(toastType, toastParameters);
            Root.Instance.Registry.GetMonoBehaviour<UIRoot>().ShowUIElement("Toast");
        }

        public string PreviousState
        {
            get { return m_previousState; }
            set { m_previousState = value; }
        }

        public UILoader UiLoader
        {
            get { return m_uiLoader; }
        }

        public string CurrentState
        {
            get { return m_currentState; }
        }

        public HashSet<string> ActiveUiElements
        {
            // Returns a copy, so callers cannot change the tracked set.
            get { return new HashSet<string>(m_activeUiElements); }
        }

        /// <summary>
        /// True while SwitchUiStateCoroutine runs with an already loaded target.
        /// </summary>
        public bool SwitchRunning
        {
            get;
            private set;
        }

        public string BaseRootState
        {
            get;
            set;
        }

        void Awake()
        {
            // The root survives scene loads, so its state, queue and overlay stack persist with
            // it.
            DontDestroyOnLoad(gameObject);

            BaseRootState = string.Empty;

            if (Root.Instance.Registry)
            {
                Root.Instance.Registry.AddMonoBehaviour(this);
            }

            m_uiLoader = GetComponent<UILoader>();

            foreach (UILoadingInfo loadingInfo in m_uiLoader.m_sceneLoadingInfos)
            {
                if (loadingInfo.m_UiSceneType == UISceneType.Overlay)
                {
                    // Dictionary.Add throws ArgumentException if two overlay loading infos share a
                    // state name.
                    m_OverlayTypePerSortingLayer.Add(loadingInfo.m_StateName, new List<int>());
                }
            }
        }

        public void OnDestroy()
        {
            if (Root.Instance.Registry)
            {
                Root.Instance.Registry.RemoveMonoBehaviour<UIRoot>();
            }
        }


        /// <summary>
        /// Linear scan; an unlisted layer returns 0.
        /// </summary>
        public float GetZValueBySortingLayer(string sortingLayerName)
        {
            foreach (SortingLayerToZPosition sortingLayerToZPos in m_sortingLayerToZPositions)
            {
                if (sortingLayerToZPos.m_SortingLayer == sortingLayerName)
                {
                    return sortingLayerToZPos.m_ZPosition;
                }
            }
            return 0.0f;
        }

        public void DeRegisterInput()
        {
            // The true argument includes inactive children, so raycasters on hidden UI are
            // disabled as well.
            GraphicRaycaster[] anchors = gameObject.GetComponentsInChildren<GraphicRaycaster>(true);

            foreach (GraphicRaycaster anchor in anchors)
            {
                anchor.enabled = false;
            }
        }

        public void RegisterInput(string sortingLayer)
        {
            GraphicRaycaster[] anchors = gameObject.GetComponentsInChildren<GraphicRaycaster>(true);

            foreach (GraphicRaycaster anchor in anchors)
            {
                // GetComponentsInParent includes the raycaster's own object and inactive
                // ancestors, and one matching Canvas anywhere up the chain enables it. Raycasters
                // with no match keep their current enabled flag.
                Canvas[] canvases = anchor.GetComponentsInParent<Canvas>(true);
                foreach (Canvas c in canvases)
                {
                    if (c != null)
                    {
                        if (c.sortingLayerName == sortingLayer || m_AlwaysActiveSortingLayerID.Contains(c.sortingLayerName))
                        {
                            anchor.enabled = true;
                        }
                    }
                }
            }
        }

        public void RegisterPreviousInput(string currentState)
        {
            // The loaded root object must carry a Canvas, because its sorting layer is read
            // without a null check.
            UILoadingInfo loadingInfo = m_uiLoader.GetLoadingInfo(currentState);
            if (loadingInfo != null && loadingInfo.m_LevelRootObject != null)
            {
                Canvas c = loadingInfo.m_LevelRootObject.GetComponent<Canvas>();
                RegisterInput(c.sortingLayerName);
            }
        }



        public bool IsPointerOverGameObject()
        {
            return m_EventSystem.IsPointerOverGameObject(0);
        }

        public UIChild GetUiChildForState(string state)
        {
            UILoadingInfo loadingInfo = m_uiLoader.GetLoadingInfo(state);
            if (loadingInfo == null || loadingInfo.m_LevelRootObject == null)
            {
                return null;
            }
            return loadingInfo.m_LevelRootObject.GetComponent<UIChild>();
        }

        public bool IsChildLoading(string state)
        {
            // An unknown state counts as not loading; a known one counts as loading in any state
            // other than Loaded.
            UILoadingInfo loadingInfo = m_uiLoader.GetLoadingInfo(state);
            if (loadingInfo == null)
            {
                return false;
            }
            else
            {
                return loadingInfo.m_LoadingState != UILoadingState.Loaded;
            }
        }

        public void RefreshUiState(string stateToRefresh)
        {
            UIChild uiChild = GetUiChildForState(stateToRefresh);
            if (uiChild != null)
            {
                uiChild.RefreshUiTransition();
            }
        }

        public void AddUiState(string nextState, Action finishCallback)
        {
            AddUiState(nextState, null, finishCallback);
        }

        public void AddUiState(string nextState)
        {
            AddUiState(nextState, null, null);
        }

        public void AddUiState(string nextState, Action initAction, Action finishCallback)
        {
            // A repeat of the state already being added is ignored until SetUiStateToNext clears
            // m_nextState.
            if (nextState == m_nextState)
            {
                return;
            }

            // Raised before the transition check, so a queued request raises it once now and again
            // when DequeueTransition replays it.
            StateChangeStarted.Invoke(nextState);

            if (IsInTransition())
            {
                EnqueueTransition(MenuTransition.Show, nextState, initAction, finishCallback, false);
                return;
            }

            // Input is turned off before the load branch too, so it is already off while the scene
            // loads.
            DeRegisterInput();

            UIChild uiChild = GetUiChildForState(nextState);

            if (uiChild == null)
            {
                // The scene is loaded first and the whole call is repeated from the callback. That
                // way initAction runs only once the UIChild exists, and StateChangeStarted fires
                // again on the retry.
                LoadUiScene(nextState,
                    loadingInfo =>
                    {
                        AddUiState(nextState, initAction, finishCallback);
                    }
                );
                return;
            }
            else
            {
                // initAction runs before the state changes to Transition.
                if (initAction != null)
                {
                    initAction();
                }

                m_currentStateUiChild = uiChild;
                // The previous state is always a settled state, since any call made during
                // Transition was queued above.
                m_previousState = CurrentState;
                m_nextState = nextState;

                SetUiStateToTransition();

                BaseUIDisabler uiDisabler = uiChild.GetComponent<BaseUIDisabler>();
                if (uiDisabler != null)
                {
                    uiDisabler.EnableUI(true);
                }

                if (m_previousStateUiChild != null)
                {
                    m_previousStateUiChild.OnFocusChanged(false);
                    m_previousStateUiChild = null;
                }

                if (m_currentStateUiChild != null)
                {
                    m_currentStateUiChild.OnFocusChanged(true);
                    m_currentStateUiChild = null;
                }

                uiChild.AddUiTransition(nextState, finishCallback);
            }
        }

        public void RemoveUiState(bool keepOverlay = false)
        {
            if (IsInTransition())
            {
                EnqueueTransition(MenuTransition.Hide, string.Empty, null, null, keepOverlay);
                return;
            }

            // When the current state has no UIChild (not loaded, null or unknown), this reverts
            // straight to the previous state with no transition and no input change.
            UIChild uiChild = GetUiChildForState(CurrentState);

            if (uiChild != null)
            {
                m_currentStateUiChild = uiChild;

                DeRegisterInput();

                SetUiStateToTransition();

                uiChild.RemoveUiTransition(keepOverlay);

                // During a switch the incoming state takes focus, so the previous state is not
                // refocused.
                if (!SwitchRunning)
                {
                    m_previousStateUiChild = GetUiChildForState(m_previousState);
                    if (m_previousStateUiChild != null)
                    {
                        m_previousStateUiChild.OnFocusChanged(true);
                        m_previousStateUiChild = null;
                    }

                    m_currentStateUiChild = null;
                }
            }
            else
            {
                SetUiStateToPrevious();
            }
        }

        /// <summary>
        /// Clearing m_nextState lets a later AddUiState for the same name pass its duplicate check.
        /// </summary>
        public void SetUiStateToNext()
        {
            SetCurrentState(m_nextState);
            m_nextState = string.Empty;
        }

        public void SetUiStateToPrevious()
        {
            SetCurrentState(m_previousState);
        }

        private void SetUiStateToTransition()
        {
            SetCurrentState("Transition");
        }

        /// <summary>
        /// Listeners receive (old, new) before the field changes, so CurrentState still reads the
        /// old value inside them.
        /// </summary>
        private void SetCurrentState(string state)
        {
            if (StateChanged != null)
            {
                StateChanged.Invoke(m_currentState, state);
            }

            m_currentState = state;
        }


        public void SwitchUiState(string nextState)
        {
            SwitchUiState(nextState, null, null, false);
        }

        public void SwitchUiState(string nextState, Action finishCallback)
        {
            SwitchUiState(nextState, null, finishCallback, false);
        }

        public void SwitchUiState(string nextState, Action initAction, Action finishCallback, bool forceKeepOverlay = false)
        {
            if (IsInTransition())
            {
                EnqueueTransition(MenuTransition.Switch, nextState, initAction, finishCallback, forceKeepOverlay);
                return;
            }

            // Both children are resolved now; a null next child means the target is not loaded yet
            // and AddUiState will load it.
            UIChild currentUiChild = GetUiChildForState(CurrentState);
            UIChild nextUiChild = GetUiChildForState(nextState);

            StartCoroutine(SwitchUiStateCoroutine(nextState, currentUiChild, nextUiChild, initAction, finishCallback, forceKeepOverlay));
        }

        private IEnumerator SwitchUiStateCoroutine(string state, UIChild currentUiChild, UIChild nextUiChild, Action initAction, Action finishCallback, bool forceKeepOverlay)
        {
            // preload ui scene
            if (nextUiChild != null)
            {
                // SwitchRunning is set only when the target is already loaded, and it makes
                // RemoveUiState below skip refocusing the previous state.
                SwitchRunning = true;

                BaseUIDisabler uiDisabler = nextUiChild.GetComponent<BaseUIDisabler>();
                if (uiDisabler != null)
                {
                    uiDisabler.EnableUI(true);
                }
            }

            // remove old UI-state if it exists
            if (currentUiChild != null)
            {
                // keepOverlay is true when forced or when both children have equal m_overlayType
                // values. With a null next child it is true only if forced.
                RemoveUiState(forceKeepOverlay || (nextUiChild != null && nextUiChild.m_overlayType == currentUiChild.m_overlayType));
            }

            BeforeStateChanged.Invoke(state);

            // Polls each frame until the removal leaves Transition. It does not drain the queue,
            // so requests queued meanwhile still wait for DequeueTransition.
            while (IsInTransition())
            {
                yield return new WaitForEndOfFrame();
            }

            // set the UI-State to new active scene
            AddUiState(state, initAction, finishCallback);

            // An AddUiState that first has to load its scene does not enter Transition yet, so
            // this wait can end before the new state is shown.
            while (IsInTransition())
            {
                yield return new WaitForEndOfFrame();
            }

            SwitchRunning = false;
        }

        public void ToggleUiState(string nextState)
        {
            if (IsInTransition())
            {
                // The comparison with CurrentState happens only when the entry is replayed, so a
                // queued toggle decides against the state current at that time.
                EnqueueTransition(MenuTransition.Toggle, nextState, null, null, false);
            }
            else
            {
                if (CurrentState == nextState)
                {
                    RemoveUiState();
                }
                else
                {
                    AddUiState(nextState, null);
                }
            }
        }

        private void EnqueueTransition(MenuTransition menuTransition, string nextState, Action initAction, Action finishCallback, bool forceKeepOverlay)
        {
            m_TransitionQueue.Enqueue(new QueuedTransition
                {
                    m_MenuTransition = menuTransition,
                    m_StateToTransferTo = nextState,
                    m_SceneInitAction = initAction,
                    m_TransitionFinishedCallback = finishCallback,
                    m_ForceKeepOverlay = forceKeepOverlay
                }
            );
        }

        /// <summary>
        /// Runs at most one entry per call, and an empty queue does nothing. A replay that meets
        /// Transition again is appended to the back of the queue.
        /// </summary>
        public void DequeueTransition()
        {
            if (m_TransitionQueue.Count > 0)
            {
                QueuedTransition queuedTransition = m_TransitionQueue.Dequeue();

                switch (queuedTransition.m_MenuTransition)
                {
                    case MenuTransition.Show:
                        AddUiState(queuedTransition.m_StateToTransferTo, queuedTransition.m_SceneInitAction,
                            queuedTransition.m_TransitionFinishedCallback);
                        break;

                    case MenuTransition.Hide:
                        RemoveUiState(queuedTransition.m_ForceKeepOverlay);
                        break;

                    case MenuTransition.Switch:
                        SwitchUiState(queuedTransition.m_StateToTransferTo, queuedTransition.m_SceneInitAction,
                            queuedTransition.m_TransitionFinishedCallback, queuedTransition.m_ForceKeepOverlay);
                        break;

                    case MenuTransition.Toggle:
                        ToggleUiState(queuedTransition.m_StateToTransferTo);
                        break;

                    default:
                        // Reachable only with a value outside the four enum members.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public bool IsInTransition()
        {
            // Compares against a literal name, so a UI state actually named "Transition" would
            // also count as being in transition.
            return CurrentState == "Transition";
        }


        public BaseUIOverlay GetUiOverlayByType(string state)
        {
            UILoadingInfo loadingInfo = m_uiLoader.GetLoadingInfo(state);
            if (loadingInfo == null || loadingInfo.m_LevelRootObject == null)
            {
                return null;
            }
            return loadingInfo.m_LevelRootObject.GetComponent<BaseUIOverlay>();
        }

        /// <summary>
        /// Snapshot of where an overlay was shown, used to restore it when the overlay above it is
        /// removed.
        /// </summary>
        private class OverlaySetting
        {
            public string OverlayName
            {
                get; 
                set;
            }
            
            public BaseUIOverlay Overlay
            {
                get;
                set;
            }
            
            public float OverlayZ
            {
                get; 
                set;
            }
            
            public string SortingLayerName
            {
                get; 
                set;
            }
        }

	    /// <summary>
	    /// The top is the most recently added overlay other than "Overlay_Blur"; the same overlay
	    /// can appear several times with different depths.
	    /// </summary>
	    private readonly Stack<OverlaySetting> m_showOverlayStack = new Stack<OverlaySetting>();
        
        public void AddOverlay(string overlayType, int sortingLayer, string sortingLayerName)
        {
            List<int> listOfUsedSortingLayers;

            if (!m_OverlayTypePerSortingLayer.TryGetValue(overlayType, out listOfUsedSortingLayers))
            {
                return;
            }

            // z comes from the sorting-layer table (0 if unlisted) and is applied before the
            // overlay is activated and shown.
            float z = GetZValueBySortingLayer(sortingLayerName);

            BaseUIOverlay foundUIOverlay = GetUiOverlayByType(overlayType);
            if (foundUIOverlay == null)
            {
                return;
            }

            foundUIOverlay.SetDepth(z, sortingLayerName);
            foundUIOverlay.gameObject.SetActive(true);
            foundUIOverlay.ShowUIOverlay();

            if (!listOfUsedSortingLayers.Contains(sortingLayer))
            {
                listOfUsedSortingLayers.Add(sortingLayer);
            }

            // Overlay_Blur is shown but never pushed, so removing it leaves the stack untouched.
            if (overlayType != "Overlay_Blur")
            {
                var setting = new OverlaySetting
                {
                    OverlayName = overlayType,
                    Overlay = foundUIOverlay,
                    OverlayZ = z,
                    SortingLayerName = sortingLayerName
                };
                
                m_showOverlayStack.Push(setting);
            }
        }

        public void DisableAllOverlays()
        {
            if (m_uiLoader == null)
            {
                return;
            }

            // Deactivates every overlay root object directly, without HideUIOverlay, then empties
            // the stack; the per-layer lists are kept.
            List<UILoadingInfo> overlays = m_uiLoader.m_sceneLoadingInfos.FindAll(loadingInfo=> 
                {
                    return loadingInfo.m_UiSceneType == UISceneType.Overlay;
                }     
            );

            foreach (var overlay in overlays)
            {
                if (overlay == null || overlay.m_LevelRootObject == null)
                {
                    continue;
                }
                overlay.m_LevelRootObject.SetActive(false);
            }

            m_showOverlayStack.Clear();
        }

        public void RemoveOverlay(string overlayType, int sortingLayer, string sortingLayerName)
        {
            BaseUIOverlay foundUIOverlay = GetUiOverlayByType(overlayType);

            if (foundUIOverlay == null)
            {
                return;
            }

            List<int> listOfUsedSortingLayers;

            if (!m_OverlayTypePerSortingLayer.TryGetValue(overlayType, out listOfUsedSortingLayers))
            {
                return;
            }
            
            // Pops the top whatever overlayType is, so adds and removes pair up in last-in,
            // first-out order.
            if (overlayType != "Overlay_Blur" && m_showOverlayStack.Count > 0)
            {
                m_showOverlayStack.Pop();
            }
            
            OverlaySetting nextOverlay = null;

            // The overlay now on top gets its saved depth back and is reshown if it is a different
            // object. For example, AddOverlay A at z 10 then A at z 20, followed by RemoveOverlay
            // A, pops the z 20 entry and restores A to z 10 while it stays shown.
            if (m_showOverlayStack.Count > 0)
            {
                nextOverlay = m_showOverlayStack.Peek();
                var nextGameObjectOverlay = nextOverlay.Overlay;
                
                nextGameObjectOverlay.SetDepth(nextOverlay.OverlayZ, nextOverlay.SortingLayerName);
                if (nextGameObjectOverlay != foundUIOverlay)
                {
                    nextGameObjectOverlay.gameObject.SetActive(true);
                    nextGameObjectOverlay.ShowUIOverlay();
                }
            }
            
            // The removed overlay is hidden unless the same object is still on top of the stack.
            if (nextOverlay == null || nextOverlay.Overlay != foundUIOverlay)
            {
                foundUIOverlay.HideUIOverlay();
            }

            if (!listOfUsedSortingLayers.Contains(sortingLayer))
            {
                listOfUsedSortingLayers.Add(sortingLayer);
            }
        }

        //--------------------------------------------------------------------- UIElements
        public BaseUIElement GetUIElementForState(string state)
        {
            UILoadingInfo loadingInfo = m_uiLoader.GetLoadingInfo(state);
            if (loadingInfo == null || loadingInfo.m_LevelRootObject == null)
            {
                return null;
            }
            return loadingInfo.m_LevelRootObject.GetComponent<BaseUIElement>();
        }

        public void ShowUIElement(String additionNameAndSubstate)
        {
            // Only the first two '.'-separated parts are used: "Toast" does a full show, while
            // "Inventory.Details" shows substate "Details" of the Inventory element.
            string[] splitState = additionNameAndSubstate.Split('.');

            if (splitState.Length <= 0)
            {
                return;
            }
            
            BaseUIElement foundUIElement = GetUIElementForState(splitState[0]);

            if (foundUIElement == null)
            {
                return;
            }

            if (!m_activeUiElements.Contains(additionNameAndSubstate))
            {
                m_activeUiElements.Add(additionNameAndSubstate);
            }

            // The disabler is looked up on this UIRoot's own GameObject, and only when it has none
            // is the element's GameObject activated.
            BaseUIDisabler uiDisabler = GetComponent<BaseUIDisabler>();
            if (uiDisabler)
            {
                uiDisabler.EnableUI(true);
            }
            else
            {
                foundUIElement.gameObject.SetActive(true);
            }

            if (splitState.Length > 1)
            {
                foundUIElement.ShowUIElementSubstate(splitState[1]);
            }
            else
            {
                foundUIElement.ShowUIElement();
            }
        }

        public void ToggleUiElement(String additionNameAndSubstate)
        {
            string[] splitState = additionNameAndSubstate.Split('.');
            
            if (splitState.Length <= 0)
            {
                return;
            }

            BaseUIElement foundUIElement = GetUIElementForState(splitState[0]);

            if (foundUIElement == null)
            {
                return;
            }

            // IsShown tracks only full show and hide, so for "Name.Sub" the toggle follows the
            // whole element's flag rather than the substate bool.
            if (foundUIElement.IsShown)
            {
                HideUIElement(additionNameAndSubstate);
            }
            else
            {
                ShowUIElement(additionNameAndSubstate);
            }
        }


        public void HideUIElement(String additionNameAndSubstate)
        {
            string[] splitState = additionNameAndSubstate.Split('.');

            if (splitState.Length <= 0)
            {
                return;
            }

            // The active-set entry is dropped before the element lookup, so it is removed even
            // when the element is not loaded.
            if (m_activeUiElements.Contains(additionNameAndSubstate))
            {
                m_activeUiElements.Remove(additionNameAndSubstate);
            }

            BaseUIElement foundUIElement = GetUIElementForState(splitState[0]);

            if (foundUIElement == null)
            {
                return;
            }

            if (splitState.Length > 1)
            {
                foundUIElement.HideUIElementSubstate(splitState[1]);
            }
            else
            {
                foundUIElement.HideUIElement();
            }
        }


        public void RefreshUIElement(String additionNameAndSubstate)
        {
            string[] splitState = additionNameAndSubstate.Split('.');

            if (splitState.Length <= 0)
            {
                return;
            }

            BaseUIElement foundUIElement = GetUIElementForState(splitState[0]);

            if (foundUIElement == null)
            {
                return;
            }

            // With no substate an empty string is passed, which gives the Animator trigger
            // "Update".
            foundUIElement.RefreshUIElement(splitState.Length > 1 ? splitState[1] : string.Empty);
        }


        public void LoadUiScene(string sceneName, Action<UILoadingInfo> loadingFinishedCallback)
        {
            m_uiLoader.LoadUiScene(sceneName, loadingFinishedCallback);
        }

        public void UnloadUiScene(string sceneName)
        {
            m_uiLoader.UnloadUIScene(sceneName);
        }

        private UIChild m_previousStateUiChild = null;
        private UIChild m_currentStateUiChild = null;

        private UILoader m_uiLoader = null;
        /// <summary>
        /// Null until the first SetCurrentState, so CurrentState is null before any state change.
        /// </summary>
        private string m_currentState = null;
        [HideInInspector]
        public BeforeStateChangedEvent BeforeStateChanged;
        [HideInInspector]
        public StateChangedEvent StateChanged;
        [HideInInspector]
        public StateChangeStartedEvent StateChangeStarted;
    }

    /// <summary>
    /// These are concrete non-generic subclasses so Unity can serialize the events;
    /// StateChangedEvent passes the old state, then the new one.
    /// </summary>
    [Serializable]
    public class BeforeStateChangedEvent : UnityEvent<string> { }

    [Serializable]
    public class StateChangedEvent : UnityEvent<string, string> { }

    [Serializable]
    public class StateChangeStartedEvent : UnityEvent<string> { }

    /// <summary>
    /// Uses the UIRoot that FindObjectOfType returns and searches again whenever none is held; with
    /// no UIRoot present, the forwarding calls do nothing.
    /// </summary>
    public class UIRootInvoker : MonoBehaviour
    {
        private UIRoot m_uiRoot;

        void Awake()
        {
            SetUIRoot();
        }

        private void SetUIRoot()
        {
            m_uiRoot = FindObjectOfType<UIRoot>();
        }

        public void AddUiState(string nextState)
        {
            if (m_uiRoot == null)
            {
                SetUIRoot();
            }

            if (m_uiRoot != null)
            {
                m_uiRoot.AddUiState(nextState);
            }
        }

        public void RemoveCurrentUiState()
        {
            // Unlike the other methods, this one does not go through m_uiRoot.
            ControllerContainer.UiStack.Back();
        }

        public void SwitchUiState(string nextState)
        {
            if (m_uiRoot == null)
            {
                SetUIRoot();
            }

            if (m_uiRoot != null)
            {
                m_uiRoot.SwitchUiState(nextState);
            }
        }

        public void ToggleUiState(string nextState)
        {
            if (m_uiRoot == null)
            {
                SetUIRoot();
            }

            if (m_uiRoot != null)
            {
                m_uiRoot.ToggleUiState(nextState);
            }
        }

        public void ToggleUiElement(String stateAndSubstate)
        {
            if (m_uiRoot == null)
            {
                SetUIRoot();
            }

            if (m_uiRoot != null)
            {
                m_uiRoot.ToggleUiElement(stateAndSubstate);
            }
        }
    }
}
