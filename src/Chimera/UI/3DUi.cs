/*
 * RectTransformSettings copies a RectTransform's position, scale, pivot, size and anchors and can
 * write them back later. UI3DDisabler shows or hides a 3D UI made of child renderers and
 * rigidbodies. In Awake it collects these parts, advances its Animator and stops all motion. The
 * first hide only turns renderers off; Update then waits about a second, stores the transforms
 * once, and deactivates the object. Later hides restore the stored transforms straight away.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Chimera.UI
{
    #region RectTransformSettings

    /// <summary>
    /// This class is defined by UnityEngine.RectTransform.
    /// The purpose of this class is to store the state of values of the above transform after the ui has been faded,
    /// for correct ui states.
    /// </summary>
    [System.Serializable]
    public class RectTransformSettings
    {
        public Quaternion m_LocalRotation;
        public Vector3 m_LocalPosition;
        public Vector3 m_LocalScale;
        public Vector2 m_AnchorMin;
        public Vector2 m_AnchorMax;
        public Vector2 m_AnchoredPosition;
        public Vector2 m_SizeDelta;
        public Vector2 m_Pivot;

        /// <summary>
        /// Constructor of a single transform settings instance
        /// </summary>
        /// <param name="rectTransform"></param>
        public RectTransformSettings(RectTransform rectTransform)
        {
            // Stores the world position, not localPosition, because ApplyOnRectTransform writes it
            // back through position.
            m_LocalPosition = rectTransform.position;
            // Rotation is not read from the transform; it is always identity, so applying the
            // settings resets rotation.
            m_LocalRotation = Quaternion.identity;
            m_LocalScale = rectTransform.localScale;
            m_Pivot = rectTransform.pivot;
            m_SizeDelta = rectTransform.sizeDelta;
            m_AnchorMin = rectTransform.anchorMin;
            m_AnchorMax = rectTransform.anchorMax;
        }

        /// <summary>
        /// Applies corresponding values on an rect transform instance
        /// </summary>
        /// <param name="rectTransform"></param>
        public void ApplyOnRectTransform(RectTransform rectTransform)
        {
            rectTransform.position = m_LocalPosition;
            rectTransform.rotation = m_LocalRotation;
            rectTransform.localScale = m_LocalScale;
            rectTransform.pivot = m_Pivot;
            rectTransform.sizeDelta = m_SizeDelta;
            rectTransform.anchorMin = m_AnchorMin;
            rectTransform.anchorMax = m_AnchorMax;
        }
    }

    #endregion RectTransformSettings

    #region UI3DDisabler

    /// <summary>
    /// Class UI3DDisabler
    /// </summary>
    public class UI3DDisabler : BaseUIDisabler
    {
        private Rigidbody[] m_rigidbodies;
        private Renderer[] m_renderers;
        /// <summary>
        /// Starts true, so Update does nothing until EnableUI(false) is called.
        /// </summary>
        private bool m_enabled = true;
        /// <summary>
        /// Filled once in Update, in the same order as m_transforms, so index i of both lists
        /// refers to the same object.
        /// </summary>
        private List<RectTransformSettings> m_initialRectTransformSettings = new List<RectTransformSettings>();
        private List<RectTransform> m_transforms = new List<RectTransform>();
        bool firstHide = true;
        /// <summary>
        /// Seconds Update counts down after the first hide before it stores transforms and
        /// deactivates.
        /// </summary>
        private float m_timeTillHide = 1f;

        private void Awake()
        {
            m_rigidbodies = GetComponentsInChildren<Rigidbody>(true);
            m_renderers = GetComponentsInChildren<Renderer>(true);

            foreach (Rigidbody rigidbody in m_rigidbodies)
            {
                // Adds one entry per rigidbody, so m_transforms has the same length and order as
                // m_rigidbodies.
                m_transforms.Add(rigidbody.GetComponent<RectTransform>());
            }

            // Resolve 3dUI movement
            Animator anim = GetComponent<Animator>();
            // Advances the animator by one full second in a single step, so the animated pose is
            // reached before motion is cleared below.
            anim.Update(1f);

            // Reset physics
            for (int i = 0; i < m_rigidbodies.Length; i++)
            {
                m_rigidbodies[i].velocity = Vector3.zero;
                m_rigidbodies[i].angularVelocity = Vector3.zero;
                m_rigidbodies[i].rotation = Quaternion.identity;
            }
        }

        /// <summary>
        /// Is this instance enabled?
        /// </summary>
        /// <returns></returns>
        public bool IsEnabled()
        {
            return m_enabled;
        }

        /// <summary>
        /// Fades this ui
        /// </summary>
        public override void EnableUI(bool enable)
        {
            if (enable)
            {
                foreach (Renderer renderer in m_renderers)
                {
                    renderer.enabled = true;
                }

                for (int i = 0; i < m_rigidbodies.Length; i++)
                {
                    m_rigidbodies[i].velocity = Vector3.zero;
                    m_rigidbodies[i].angularVelocity = Vector3.zero;
                }

                gameObject.SetActive(true);
                m_enabled = true;
            }
            else
            {
                // Cleared first so Update can see the hidden state even when the first-hide branch
                // returns early.
                m_enabled = false;

                foreach (Renderer renderer in m_renderers)
                {
                    renderer.enabled = false;
                }

                // Before the delayed first hide, m_initialRectTransformSettings may still be
                // empty, so restoring would fail. The object also stays active so that Update
                // keeps running.
                if (firstHide)
                {
                    return;
                }

                for (int i = 0; i < m_rigidbodies.Length; i++)
                {
                    m_rigidbodies[i].velocity = Vector3.zero;
                    m_rigidbodies[i].angularVelocity = Vector3.zero;
                }

                // Restore initial rect transform settings
                for (int i = 0; i < m_transforms.Count; i++)
                {
                    m_initialRectTransformSettings[i].ApplyOnRectTransform(
                        m_transforms[i]);
                }

                gameObject.SetActive(false);
            }
        }

        private void Update()
        {
            // Continues only while hidden and while the first hide is still pending; otherwise the
            // work below has already run.
            if (m_enabled || !firstHide)
            {
                return;
            }

            // Acts as an if: it takes off one frame's delta and returns. With 1 second at 60 fps,
            // the countdown spans about 60 frames.
            while (m_timeTillHide > 0)
            {
                m_timeTillHide -= Time.deltaTime;
                return;
            }
            firstHide = false;
            // Clamps the overshoot, for example -0.01 becomes 0.
            m_timeTillHide = 0;
            // Reset physics
            for (int i = 0; i < m_rigidbodies.Length; i++)
            {
                m_rigidbodies[i].velocity = Vector3.zero;
                m_rigidbodies[i].angularVelocity = Vector3.zero;
            }

            // Store initial rect transform settings
            if (m_initialRectTransformSettings.Count == 0)
            {
                for (int i = 0; i < m_transforms.Count; i++)
                {
                    m_initialRectTransformSettings.Add(new RectTransformSettings(m_transforms[i]));
                }
            }

            Animator anim = GetComponent<Animator>();
            // Advances the animator again so the transforms restored below end in the stored
            // layout and are not left mid-animation.
            anim.Update(1f);

            // Reset physics
            for (int i = 0; i < m_rigidbodies.Length; i++)
            {
                m_rigidbodies[i].velocity = Vector3.zero;
                m_rigidbodies[i].angularVelocity = Vector3.zero;
            }

            // Restore initial rect transform settings
            for (int i = 0; i < m_transforms.Count; i++)
            {
                m_initialRectTransformSettings[i].ApplyOnRectTransform(
                    m_transforms[i]);
            }

            // Once the object is deactivated, Update stops. Because firstHide is now false, later
            // EnableUI(false) calls do the full reset themselves.
            gameObject.SetActive(false);
        }
    }

    #endregion UI3DDisabler
}
