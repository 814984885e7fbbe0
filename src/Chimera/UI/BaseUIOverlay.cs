/*
 * Base behaviour for canvas overlays whose visibility is driven by an Animator layer named
 * "Visibility", with "Hidden" and "Visible" states and "Show" and "Hide" triggers. ShowUIOverlay
 * and HideUIOverlay each start a coroutine, but only while the GameObject is active. Each
 * coroutine waits for the layer to settle in the opposite resting state, fires its trigger, waits
 * for the target state and calls the overridable hooks on the way. Hiding finishes by deactivating
 * the GameObject. Awake caches the Animator and Canvas that the coroutines and SetDepth rely on.
 */
using System.Collections;

using UnityEngine;

namespace Chimera.UI
{
    [RequireComponent(typeof(Animator))]
    [RequireComponent(typeof(Canvas))]
    public class BaseUIOverlay : MonoBehaviour
    {
        /// <summary>
        /// Added to the overlay Z in SetDepth: with the default 10 and an overlayZ of 5,
        /// planeDistance becomes 15.
        /// </summary>
        [SerializeField]
        protected float m_LayerPlaneOffsetToOverlay = 10f;

        protected Animator m_Animator;
        protected Canvas m_Canvas;

        /// <summary>
        /// Overrides must call base.Awake, because the coroutines and SetDepth dereference these
        /// cached components.
        /// </summary>
        protected virtual void Awake()
        {
            m_Animator = GetComponent<Animator>();
            m_Canvas = GetComponent<Canvas>();
        }

        public virtual void OnStartShow()
        {
        }

        public virtual void OnShown()
        {
        }

        public virtual void OnStartHide()
        {
        }

        public virtual void OnHidden()
        {
        }

        public void ShowUIOverlay()
        {
            // Unity cannot start a coroutine on an inactive object, so a request made while the
            // object is inactive is ignored. Showing does not activate the object; the caller has
            // to do that first.
            if (gameObject.activeSelf)
                StartCoroutine(ShowUIOverlayCoroutine());
        }

        public void HideUIOverlay()
        {
            if (gameObject.activeSelf)
                StartCoroutine(HideUIOverlayCoroutine());
        }

        private IEnumerator ShowUIOverlayCoroutine()
        {
            // The overlay is already showing, so nothing is triggered and no hooks run.
            if (m_Animator.GetCurrentAnimatorStateInfo(0).IsName("Visible"))
                yield break;

            // This waits until no transition is running and the layer rests in "Hidden". A show
            // requested during a running hide therefore waits for that hide to finish before it
            // fires its trigger.
            while (m_Animator.IsInTransition(m_Animator.GetLayerIndex("Visibility")) ||
                   !m_Animator.GetCurrentAnimatorStateInfo(m_Animator.GetLayerIndex("Visibility")).IsName("Hidden"))
            {
                yield return new WaitForEndOfFrame();
            }

            // OnStartShow runs before the trigger is set. In the hide path the order is reversed:
            // the trigger is set first, then OnStartHide runs.
            OnStartShow();
            m_Animator.SetTrigger("Show");

            while (!m_Animator.GetCurrentAnimatorStateInfo(m_Animator.GetLayerIndex("Visibility")).IsName("Visible"))
            {
                yield return new WaitForEndOfFrame();
            }

            OnShown();
        }

        private IEnumerator HideUIOverlayCoroutine()
        {
            if (m_Animator.GetCurrentAnimatorStateInfo(m_Animator.GetLayerIndex("Visibility")).IsName("Hidden"))
                yield break;

            while (m_Animator.IsInTransition(m_Animator.GetLayerIndex("Visibility")) ||
                   !m_Animator.GetCurrentAnimatorStateInfo(m_Animator.GetLayerIndex("Visibility")).IsName("Visible"))
            {
                yield return new WaitForEndOfFrame();
            }

            m_Animator.SetTrigger("Hide");
            OnStartHide();

            while (!m_Animator.GetCurrentAnimatorStateInfo(m_Animator.GetLayerIndex("Visibility")).IsName("Hidden"))
            {
                yield return new WaitForEndOfFrame();
            }

            OnHidden();
            // OnHidden still runs while the object is active. Deactivating it here means the next
            // ShowUIOverlay only works after the object has been reactivated.
            gameObject.SetActive(false);
        }

        public virtual void SetDepth(float overlayZ, string sortingLayerName)
        {
            m_Canvas.planeDistance = m_LayerPlaneOffsetToOverlay + overlayZ;
            m_Canvas.sortingLayerName = sortingLayerName;
        }
    }
}
