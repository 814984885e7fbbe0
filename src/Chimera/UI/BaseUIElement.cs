using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
  

namespace Chimera.UI
{
    [RequireComponent(typeof(UnityEngine.Canvas))]
    [RequireComponent(typeof(UnityEngine.Animator))]
    public class BaseUIElement : MonoBehaviour
    {
        public UnityEvent OnAddFinished;
        public UnityEvent OnRemoveFinished;
        public UnityEvent OnAddStarted;
        public UnityEvent OnRemoveStarted;

        /// <summary>
        /// Each read goes through Root.Instance, and m_uiRoot looks UIRoot up in the registry on
        /// every read, returning null when there is no Root.
        /// </summary>
        protected Root m_root
        {
            get { return Root.Instance; }
        }

        protected UIRoot m_uiRoot
        {
            get { return m_root != null ? m_root.Registry.GetMonoBehaviour<UIRoot>() : null; }
        }

        /// <summary>
        /// Reports the last full show or hide request from ShowUIElement or HideUIElement. It does
        /// not reflect substate calls or the Animator's actual state; IsElementVisibleByAnimation
        /// reads the Animator.
        /// </summary>
        public bool IsShown
        {
            get { return m_show; }
        }

	    protected Animator m_Animator;
	    protected Canvas m_Canvas;

	    private bool m_show = false;
	    /// <summary>
	    /// Set by ShowUIElement and HideUIElement and consumed by Update, so several requests in
	    /// one frame collapse into a single coroutine that uses the last m_show value.
	    /// </summary>
	    private bool m_refresh = false;
        private bool m_refreshTriggered = false;

        /// <summary>
        /// Substates waiting for CheckAndResolveRefresh; each name appears at most once.
        /// </summary>
        private List<string> m_substatesToRefresh = new List<string>();
        /// <summary>
        /// Handles of started refresh coroutines, stopped and cleared in OnHidden.
        /// </summary>
        private List<Coroutine> m_refreshCoroutines = new List<Coroutine>();
	    
		protected virtual void Awake()
	    {
            m_Animator = GetComponent<UnityEngine.Animator>();
            m_Canvas = GetComponent<UnityEngine.Canvas>();
	    }

        protected virtual void Update()
        {
            if (m_refresh)
            {
                m_refresh = false;
                if (m_show)
                {
                    // A null substate makes SetSubstate a no-op, so only the Visibility layer is
                    // animated.
                    StartCoroutine(ShowUIElementCoroutine(null));
                }
                else
                {
                    StartCoroutine(HideUIElementCoroutine(null));
                }
            }
        }

        public void CheckAndResolveRefresh()
        {
            // Walks backwards so RemoveAt(i) never shifts an entry not yet visited; with [A, B]
            // the refresh for B starts before the one for A.
            for(int i = m_substatesToRefresh.Count - 1; i >= 0; --i)
            {
                var substate = m_substatesToRefresh[i];
                m_refreshCoroutines.Add(StartCoroutine(RefreshUIElementCoroutine(substate)));
                m_substatesToRefresh.RemoveAt(i);
            }
        }

        public virtual void OnStartShow(string substate)
        {
            if (OnAddStarted != null)
                OnAddStarted.Invoke();
        }

        public virtual void OnShown(string substate)
        {
            // A pending batch is cancelled and rescheduled 0.125 s after the show completes, so
            // queued refreshes run against the fully visible element.
            CancelInvoke("CheckAndResolveRefresh");
            
            Invoke("CheckAndResolveRefresh", 0.125f);

            if (OnAddFinished != null)
                OnAddFinished.Invoke();
        }

        public virtual void OnStartHide(string substate)
        {
            // Cancels a pending batch, but the queued substates stay in the list for the next
            // scheduled CheckAndResolveRefresh.
            CancelInvoke("CheckAndResolveRefresh");
            
            if (OnRemoveStarted != null)
                OnRemoveStarted.Invoke();
        }

        public virtual void OnHidden(string substate)
        {
            if (OnRemoveFinished != null)
                OnRemoveFinished.Invoke();

            // Stops refresh coroutines still waiting on Update animations, so none of them calls
            // OnRefreshed after the element is hidden.
            foreach (Coroutine refreshCoroutine in m_refreshCoroutines)
            {
                if (refreshCoroutine != null)
                {
                    StopCoroutine(refreshCoroutine);
                }
            }
            
            m_refreshCoroutines.Clear();
        }

        public virtual void OnStartRefresh(string substate)
        {}
        public virtual void OnRefreshed(string substate)
        { }

		public void ShowUIElement()
		{
			// The plane distance comes from the parent UIRoot's per-sorting-layer table, and an
			// unlisted layer gives 0. A UIRoot must exist above this object.
			m_Canvas.planeDistance = GetComponentInParent<UIRoot>().GetZValueBySortingLayer(m_Canvas.sortingLayerName);

            BaseUIDisabler uiDisabler = GetComponent<BaseUIDisabler>();
            if (uiDisabler != null)
            {
                uiDisabler.EnableUI(true);
            }
            
            // The actual show is deferred to Update on the next frame.
            m_refresh = true;
            m_show = true;
            
		}

		public void ShowUIElementSubstate(string substate)
		{
			m_Canvas.planeDistance = GetComponentInParent<UIRoot>().GetZValueBySortingLayer(m_Canvas.sortingLayerName);
			
            BaseUIDisabler uiDisabler = GetComponent<BaseUIDisabler>();
            if (uiDisabler != null)
            {
                uiDisabler.EnableUI(true);
            }

			// Unlike ShowUIElement, this starts at once and leaves m_show, and so IsShown,
			// unchanged.
			StartCoroutine(ShowUIElementCoroutine(substate));

        }

        public void HideUIElement()
        {
            m_refresh = true;
            m_show = false;
        }

        public void HideUIElementSubstate(string substate) 
        {
            // Unity cannot start a coroutine on an inactive GameObject, so the hide is skipped in
            // that case.
            if(this.gameObject.activeInHierarchy)
                StartCoroutine(HideUIElementCoroutine(substate));
        }

        public void RefreshUIElement(string substate)
        {
            // Requests within one 0.125 s window are batched: RefreshUIElement("A"), ("B"), ("A")
            // leads to one CheckAndResolveRefresh with [A, B].
            if (!m_substatesToRefresh.Contains(substate))
            {
                m_substatesToRefresh.Add(substate);
            }
            
            if(!IsInvoking("CheckAndResolveRefresh"))
                Invoke("CheckAndResolveRefresh", 0.125f);
        }

        private IEnumerator RefreshUIElementCoroutine(string substate)
        {
            OnStartRefresh(substate);

            // While the element is hidden or hiding, no Update trigger is set and the two hooks
            // run back to back.
            if (m_Animator.GetCurrentAnimatorStateInfo(m_Animator.GetLayerIndex("Visibility")).IsName("Hidden") ||
                m_Animator.GetCurrentAnimatorStateInfo(m_Animator.GetLayerIndex("Visibility")).IsName("Hide"))
            {
                OnRefreshed(substate);
                yield break;
            }
            
            // The trigger name is "Update" plus the substate, so "Stats" gives "UpdateStats" and
            // an empty substate gives "Update". Each layer is then awaited in turn until it leaves
            // any transition and the Update state.
            this.m_Animator.SetTrigger("Update" + substate);
            for(var i = 0; i < m_Animator.layerCount; ++i)
                while (m_Animator.IsInTransition(i) || m_Animator.GetCurrentAnimatorStateInfo(i).IsName("Update"))
                {
                    yield return new WaitForEndOfFrame();
                }

            OnRefreshed(substate);
        }
		
		private IEnumerator ShowUIElementCoroutine(string substate)
        {
            // When the element is already visible, only the substate bool is set, with no Show
            // trigger and no show hooks.
            if (m_Animator.GetCurrentAnimatorStateInfo(m_Animator.GetLayerIndex("Visibility")).IsName("Visible"))
			{
                this.SetSubstate(substate, true);
				yield break;
			}

            this.SetSubstate(substate, true);

            // Waits until the Visibility layer settles in Hidden, so a show requested during a
            // hide starts after the hide finishes.
            while (this.m_Animator.IsInTransition(m_Animator.GetLayerIndex("Visibility")) ||
				!m_Animator.GetCurrentAnimatorStateInfo(m_Animator.GetLayerIndex("Visibility")).IsName("Hidden"))
			{
				yield return new WaitForEndOfFrame();
			}

            OnStartShow(substate);

            this.m_Animator.SetTrigger("Show");
            
            // Transition is not checked here, so OnShown fires as soon as the current state reads
            // Visible.
            while (!m_Animator.GetCurrentAnimatorStateInfo(m_Animator.GetLayerIndex("Visibility")).IsName("Visible"))
            {
                yield return new WaitForEndOfFrame();
            }

            OnShown(substate);
        }

        /// <summary>
        /// Null or empty substates are ignored, which is how a full-element show or hide leaves
        /// every bool untouched.
        /// </summary>
        protected virtual void SetSubstate(string substate, bool set)
        {
            if (!string.IsNullOrEmpty(substate))
            {
                this.m_Animator.SetBool(substate, set);
            }
        }

        public bool IsElementVisibleByAnimation()
        {
            return m_Animator.GetCurrentAnimatorStateInfo(m_Animator.GetLayerIndex("Visibility")).IsName("Visible");
        }

        private IEnumerator HideUIElementCoroutine(string substate)
        {
            // A substate hide only clears its bool, with no Hide trigger, no hooks and no disabler
            // call.
            if (!string.IsNullOrEmpty(substate))
            {
                
                this.SetSubstate(substate, false);
                yield break;
            }
    
            // When the element is already hidden, this returns without calling OnHidden or
            // disabling the UI.
            if(m_Animator.GetCurrentAnimatorStateInfo(m_Animator.GetLayerIndex("Visibility")).IsName("Hidden"))
			{
				yield break;
			}

            // Waits for a stable Visible state, so a hide issued during a show lets the show
            // finish first.
            while (m_Animator.IsInTransition(m_Animator.GetLayerIndex("Visibility")) ||
				!m_Animator.GetCurrentAnimatorStateInfo(m_Animator.GetLayerIndex("Visibility")).IsName("Visible"))
			{
				yield return new WaitForEndOfFrame();
			}

            this.m_Animator.SetTrigger("Hide");
            OnStartHide(substate);

            while (!m_Animator.GetCurrentAnimatorStateInfo(m_Animator.GetLayerIndex("Visibility")).IsName("Hidden"))
			{
				yield return new WaitForEndOfFrame();
			}

            OnHidden(substate);

            // Disabling comes last, after OnHidden has stopped the refresh coroutines.
            BaseUIDisabler uiDisabler = GetComponent<BaseUIDisabler>();


            if (uiDisabler != null)
            {
				uiDisabler.EnableUI(false);			
            }     
        }
    }
}
