/*
 * Drives one UI canvas through add, remove and refresh transitions on behalf of a UIRoot. When a
 * UIRoot is found at Awake, the canvas, its colliders and its raycaster start disabled, and the
 * canvas is only shown by AddUiTransition. Each transition fires its Started event, updates the
 * root's overlay and hands off to the BaseUIScene; OnAddFinished and OnRemoveFinished update the
 * root's state, fire the Finished events and dequeue the root's transition. The remaining public
 * methods forward state and element requests to the root and do nothing while it is unset.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Chimera.UI
{
	[RequireComponent(typeof(Animator))]
	[RequireComponent(typeof(CanvasGroup))]
	[RequireComponent(typeof(Canvas))]
	public class UIChild : MonoBehaviour
	{
		/// <summary>
		/// Serializable so Unity can store and edit it in the Inspector; it pairs a UnityEvent with
		/// a TransitionActionType.
		/// </summary>
		[Serializable]
		public class Entry
		{
			public UnityEvent callback;
			public TransitionActionType eventID;
		}

		public Transform m_overlaySlot;
		public RenderTextureManager m_RenderTextureManager;

		/// <summary>
		/// Started events fire before the scene transition begins; Add and Remove Finished fire
		/// from OnAddFinished and OnRemoveFinished, Refresh Finished from OnRefreshFinished.
		/// </summary>
		public UnityEvent RefreshFinished;
		public UnityEvent AddFinished;
		public UnityEvent RemoveFinished;
		public UnityEvent RefreshStarted;
		public UnityEvent AddStarted;
		public UnityEvent RemoveStarted;

		public UIChildFocusEvent FocusChanged;

		/// <summary>
		/// Passed with the canvas sorting layer to the root's AddOverlay and RemoveOverlay.
		/// </summary>
		[SerializeField]
		public string m_overlayType = string.Empty;

		/// <summary>
		/// Found in Awake or set by SetUIRoot; while null the forwarding methods below are no-ops.
		/// </summary>
		private UIRoot m_uiRoot;
		private Canvas m_canvas;
		
		private BaseUIScene m_uiScene;
		private UIElementInfo m_uiElementInfo;

		private MenuState m_currentMenuState = MenuState.Inactive;

		/// <summary>
		/// First dot-separated part of the state name given to AddUiTransition.
		/// </summary>
		private string m_thisState = string.Empty;
		/// <summary>
		/// Root's previous state captured at add time and written back to the root in
		/// OnRemoveFinished.
		/// </summary>
		private string m_previousState = string.Empty;
		private UnityEngine.UI.GraphicRaycaster m_graphicRaycaster;
		/// <summary>
		/// Set by AdjustElementInfoToSubstate, cleared on focus loss, reapplied by ResetSubstate.
		/// </summary>
		private string m_currentSubstate = string.Empty;

		public float CanvasScale { get { return m_canvas.scaleFactor; } }
		public bool IsRooted { get { return m_uiRoot != null; } }

		private void Awake()
		{
			m_canvas = GetComponent<Canvas>();

			m_uiRoot = FindObjectOfType<UIRoot>();

			m_uiScene = GetComponent<BaseUIScene>();

			// Under a root the canvas stays hidden until AddUiTransition enables it.
			if (m_uiRoot != null)
			{
				m_canvas.enabled = false;
			}

			if (m_uiRoot != null)
			{
				Collider[] colliders = GetComponentsInChildren<Collider>();
				foreach (Collider collider in colliders)
				{
					collider.enabled = false;
				}
			}

			if (m_uiRoot != null)
			{
				// Depth comes from the root per sorting layer; AddUiTransition recomputes it on
				// every add.
				m_canvas.planeDistance = m_uiRoot.GetZValueBySortingLayer(m_canvas.sortingLayerName);
			}

			m_uiElementInfo = GetComponent<UIElementInfo>();
			m_graphicRaycaster = GetComponent<GraphicRaycaster>();
			if (m_uiRoot != null && m_graphicRaycaster != null)
			{
				m_graphicRaycaster.enabled = false;
			}

			if (m_uiRoot != null && m_uiRoot.m_RenderTextureManagerRoot != null 
				&& m_RenderTextureManager != null)
			{
				// Moves the render texture manager out of this hierarchy, which is why OnEnable,
				// OnDisable and Unload handle its GameObject separately.
				m_RenderTextureManager.transform.parent = m_uiRoot.m_RenderTextureManagerRoot;
			}

			// A missing or disabled scene is replaced by a newly added BaseUIScene, so the
			// transition methods always have an enabled one to call.
			if (m_uiScene == null || !m_uiScene.enabled)
			{
				m_uiScene = gameObject.AddComponent<BaseUIScene>();
			}
		}
        public void SetSubstate(string substate)
        {
            m_uiScene.SetSubstate(substate);
        }

        /// <summary>
        /// Called by OnRemoveFinished on the child that becomes current, so it gets back its stored
        /// substate.
        /// </summary>
        public void ResetSubstate()
        {
            m_uiScene.SetSubstate(m_currentSubstate);
        }

		/// <summary>
		/// Returns this so the call can be chained.
		/// </summary>
		public UIChild SetUIRoot(UIRoot uiRoot)
		{
			m_uiRoot = uiRoot;
			return this;
		}

		/// <summary>
		/// Example: "Menu.Options" sets m_thisState to "Menu" and applies substate "Options" once
		/// the add transition has started; "Menu" sets no substate. Split always yields at least
		/// one element. m_uiRoot must be set, as it is used without a check.
		/// </summary>
		public void AddUiTransition(string nextState, Action finishCallback)
		{
			string[] split = nextState.Split(new char[] { '.' });

			m_canvas.planeDistance = m_uiRoot.GetZValueBySortingLayer(m_canvas.sortingLayerName);
			m_canvas.enabled = true;

			if (split.Length > 0)
			{
				m_thisState = split[0];
			}

			// Read before StartAddUiStateTransition, which may finish at once and move the root's
			// state forward.
			m_previousState = m_uiRoot.PreviousState;

			StartAddUiStateTransition(finishCallback);

			if (split.Length > 1)
			{
				m_uiScene.SetSubstate(split[1]);
			}
		}

		public void RemoveUiTransition(bool keepOverlay = false)
		{ 
			// Marked inactive before the transition starts so the child is not treated as active
			// while it runs out.
			m_currentMenuState = MenuState.Inactive;

			StartRemoveUiStateTransition(keepOverlay);
		}

		public void RefreshUiTransition()
		{
			if (RefreshStarted != null)
            {
				RefreshStarted.Invoke();
            }

			if (m_uiScene != null)
			{
				m_uiScene.StartRefreshUiTransition();
			}
			else
			{
				OnRefreshFinished();
			}
		}

		private void StartAddUiStateTransition(Action finishCallback)
		{
			if (AddStarted != null)
            {
                AddStarted.Invoke();
            }

 			// The overlay is added before the scene transition runs.
 			m_uiRoot.AddOverlay(m_overlayType, m_canvas.sortingLayerID, m_canvas.sortingLayerName);

			if (m_uiScene != null)
			{
				m_uiScene.StartAddUiStateTransition(finishCallback);
			}
			else
			{
				// Without a scene the add finishes at once: OnAddFinished runs first, so the
				// callback already sees the menu as Active.
				OnAddFinished();

				if (finishCallback != null)
				{
					finishCallback();
				}
			}
		}

		private void StartRemoveUiStateTransition(bool keepOverlay)
		{
			m_currentMenuState = MenuState.Inactive;

			// keepOverlay true leaves the overlay in place.
			if (!keepOverlay)
			{
				m_uiRoot.RemoveOverlay(m_overlayType, m_canvas.sortingLayerID, m_canvas.sortingLayerName);
			}

              if (RemoveStarted != null)
              {
                  RemoveStarted.Invoke();
              }

            if (m_uiScene != null)
			{
                m_uiScene.StartRemoveUiStateTransition();
			}
			else
			{
				OnRemoveFinished();
			}
		}

		public void OnRefreshFinished()
		{
			if (RefreshFinished != null)
				RefreshFinished.Invoke();
		}

		/// <summary>
		/// Registers input for this canvas's sorting layer, advances the root's state and dequeues
		/// the transition; AddFinished fires only after the root is updated.
		/// </summary>
		public void OnAddFinished()
		{
			m_currentMenuState = MenuState.Active;

			m_uiRoot.RegisterInput(m_canvas.sortingLayerName);
			m_uiRoot.SetUiStateToNext();

			m_uiRoot.DequeueTransition();

			if (AddFinished != null)
				AddFinished.Invoke();
		}
		
		/// <summary>
		/// Restores the previous state captured at add time, hides the raycaster and canvas,
		/// dequeues the transition, fires RemoveFinished, then disables the UI via BaseUIDisabler
		/// if one is present.
		/// </summary>
		public void OnRemoveFinished()
		{
			m_uiRoot.RegisterPreviousInput(m_previousState);
			m_uiRoot.PreviousState = m_previousState;
			
			m_uiRoot.SetUiStateToPrevious();

			if (m_graphicRaycaster != null)
			{
				m_graphicRaycaster.enabled = false;
			}

			m_canvas.enabled = false;

			m_uiRoot.DequeueTransition();

			if (RemoveFinished != null)
				RemoveFinished.Invoke();

			BaseUIDisabler disabler = GetComponent<BaseUIDisabler>();
			if (disabler != null)
			{
				disabler.EnableUI(false);
			}

			// Example: removing the last state leaves CurrentState empty, so BaseRootState is
			// added, unless a switch is running or no base state is set.
			if (string.IsNullOrEmpty(m_uiRoot.CurrentState) && !string.IsNullOrEmpty(m_uiRoot.BaseRootState) && !m_uiRoot.SwitchRunning)
			{
				m_uiRoot.AddUiState(m_uiRoot.BaseRootState);
			}

			if (!string.IsNullOrEmpty(m_uiRoot.CurrentState))
            {
                UIChild currentUiChild = m_uiRoot.GetUiChildForState(m_uiRoot.CurrentState);
                if (currentUiChild != null)
                {
                    currentUiChild.ResetSubstate();
                }
            }
        }

		/// <summary>
		/// The render texture manager lives outside this hierarchy once reparented, so its active
		/// state is mirrored by hand.
		/// </summary>
		private void OnEnable()
		{
			if (m_RenderTextureManager != null)
            {
				m_RenderTextureManager.gameObject.SetActive(true);
            }
		}

		private void OnDisable()
		{
			if (m_RenderTextureManager != null)
			{
				m_RenderTextureManager.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Element infos are applied with the substate still set; on focus loss it is cleared only
		/// afterwards, so the old substate is used one last time.
		/// </summary>
		public void OnFocusChanged(bool focus)
		{
			if (m_uiElementInfo != null)
			{
				m_uiElementInfo.ApplyElementInfos(focus, m_currentSubstate);
			}

			if (FocusChanged != null)
			{
				FocusChanged.Invoke(focus);
			}

			if (!focus)
			{
				m_currentSubstate = string.Empty;
			}
		}

        /// <summary>
        /// Stores the substate and applies element infos as if focused.
        /// </summary>
        public void AdjustElementInfoToSubstate(string substate)
        {
            m_currentSubstate = substate;

            if (m_uiElementInfo != null)
            {
                m_uiElementInfo.ApplyElementInfos(true, m_currentSubstate);
            }
        }

		public void AddUiState(string nextState)
		{
			if (m_uiRoot != null)
			{
				m_uiRoot.AddUiState(nextState);
			}
		}

		/// <summary>
		/// Same as the overload with keepOverlay false.
		/// </summary>
		public void RemoveCurrentUiState()
		{
			if(m_uiRoot != null)
			{
				m_uiRoot.RemoveUiState(false);
			}
		}

		public void RemoveCurrentUiState(bool keepOverlay)
		{
			if (m_uiRoot != null)
			{
				m_uiRoot.RemoveUiState(keepOverlay);
			}
		}

		public void SwitchUiState(string nextState)
		{
			if (m_uiRoot != null)
			{
				m_uiRoot.SwitchUiState(nextState);
			}
		}

		public void ToggleUiState(string nextState)
		{
			if (m_uiRoot != null)
			{
				m_uiRoot.ToggleUiState(nextState);
			}
		}

		public void RefreshUiState(string stateToRefresh)
		{
			if (m_uiRoot != null)
			{
				m_uiRoot.RefreshUiState(stateToRefresh);
			}
		}

		public void ShowUIElement(string additionNameAndSubstate)
		{
			if (m_uiRoot != null)
			{
				m_uiRoot.ShowUIElement(additionNameAndSubstate);
			}
		}

		public void HideUIElement(string additionNameAndSubstate)
		{
			if (m_uiRoot != null)
			{
				m_uiRoot.HideUIElement(additionNameAndSubstate);
			}
		}

		public void RefreshUIElement(string additionNameAndSubstate)
		{
			if (m_uiRoot != null)
			{
				m_uiRoot.RefreshUIElement(additionNameAndSubstate);
			}
		}

		/// <summary>
		/// true shows the element and false hides it, through the root.
		/// </summary>
		public void EnableUIElement(bool enable, string additionNameAndSubstate)
		{
			if (enable)
			{
				if (m_uiRoot != null)
				{
					m_uiRoot.ShowUIElement(additionNameAndSubstate);
				}
			}
			else
			{
				if (m_uiRoot != null)
				{
					m_uiRoot.HideUIElement(additionNameAndSubstate);
				}
			}
		}
		
		/// <summary>
		/// The render texture manager is destroyed on its own because it may have been reparented
		/// under the root; Destroy takes effect at the end of the frame.
		/// </summary>
		public void Unload()
		{
			if(m_RenderTextureManager!=null)
				Destroy(m_RenderTextureManager.gameObject);
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Concrete subclass of UnityEvent&lt;bool&gt; so Unity can serialize the FocusChanged field.
	/// </summary>
	[Serializable]
	public class UIChildFocusEvent : UnityEvent<bool>
	{
	}
}
