/*
 * Overlay variant that, in SetDepth, attaches itself to the overlay slot of the UIChild belonging
 * to the UIRoot's previous state, so that it draws on top of that screen. If there is no such
 * slot, it sits directly under the UIRoot and places its canvas as the base SetDepth does. When
 * hidden, it moves itself back under the UIRoot. The UIRoot reference is cached only in SetDepth,
 * so SetDepth must run before OnHidden.
 */
using System.Collections;
using UnityEngine;

namespace Chimera.UI
{
    [RequireComponent(typeof(Canvas))]
    [RequireComponent(typeof(Animator))]
    public class UIOverlayPreviousStateHookedTransparent : BaseUIOverlay
    {
        private UIRoot m_uiRoot;

        private IEnumerator ShowUIOverlayCoroutine()
        {
            if (m_Animator.GetCurrentAnimatorStateInfo(0).IsName("Visible"))
                yield break;

            while (m_Animator.IsInTransition(m_Animator.GetLayerIndex("Visibility")) || !m_Animator.GetCurrentAnimatorStateInfo(m_Animator.GetLayerIndex("Visibility")).IsName("Hidden"))
            {
                yield return new WaitForEndOfFrame();
            }

            OnStartShow();
            m_Animator.SetTrigger("Show");

            while (!m_Animator.GetCurrentAnimatorStateInfo(m_Animator.GetLayerIndex("Visibility")).IsName("Visible"))
            {
                yield return new WaitForEndOfFrame();
            }

            OnShown();
        }

        public override void OnHidden()
        {
            base.OnHidden();

            // Passing false keeps the local position, rotation and scale values rather than the
            // world pose. m_uiRoot here is the value SetDepth cached.
            transform.SetParent(m_uiRoot.transform, false);
        }
        private IEnumerator HideUIOverlayCoroutine()
        {
            if (m_Animator.GetCurrentAnimatorStateInfo(m_Animator.GetLayerIndex("Visibility")).IsName("Hidden"))
                yield break;

            while (m_Animator.IsInTransition(m_Animator.GetLayerIndex("Visibility")) || !m_Animator.GetCurrentAnimatorStateInfo(m_Animator.GetLayerIndex("Visibility")).IsName("Visible"))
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
            gameObject.SetActive(false);
        }
        public override void SetDepth(float overlayZ, string sortingLayerName)
        {
            // The UIRoot is looked up among the parents on every call. The canvas is fetched again
            // here, so the reference is set even if Awake has not run yet.
            m_uiRoot = GetComponentInParent<UIRoot>();
            m_Canvas = GetComponent<Canvas>();
            UIChild previousStateUIChild = m_uiRoot.GetUiChildForState(m_uiRoot.PreviousState);

            // Hooked branch: overrideSorting lets this canvas use sortingOrder 1 within the
            // previous screen's sorting layer, independently of the parent canvas.
            if (previousStateUIChild != null && previousStateUIChild.m_overlaySlot != null)
            {
                m_Canvas.overrideSorting = true;

                // Assigning transform.parent keeps the world pose. The local position, scale and
                // rotation are therefore reset below so the overlay sits exactly on the slot's
                // origin.
                transform.parent = previousStateUIChild.m_overlaySlot;

                m_Canvas.sortingOrder = 1;
                m_Canvas.sortingLayerName = previousStateUIChild.GetComponent<Canvas>().sortingLayerName;
                transform.localPosition = new Vector3(0,0,0);

                transform.localScale = Vector3.one;
                transform.localRotation = Quaternion.identity;
            }
            else
            {
                // Fallback: same plane distance rule as the base SetDepth, but with sortingOrder
                // -1 and overrideSorting turned off, which undoes a previous hooked placement.
                transform.SetParent(m_uiRoot.transform, false);

                m_Canvas.overrideSorting = false;
                m_Canvas.sortingLayerName = sortingLayerName;
                m_Canvas.planeDistance = m_LayerPlaneOffsetToOverlay + overlayZ;
                m_Canvas.sortingOrder = -1;
            }
        }
    }
}
