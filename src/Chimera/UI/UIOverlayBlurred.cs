/*
 * Blurs the screen while the overlay is visible: blur is switched on as it starts showing and off
 * as it starts hiding, through the ScreenBlur component on the same GameObject. A null image is
 * passed, so ScreenBlur keeps its own configured RawImage.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Chimera.UI
{
    [RequireComponent(typeof(Animator))]
    public class UIOverlayBlurred : BaseUIOverlay
    {
        [SerializeField]
        private RenderTexture renderTexture;
        [SerializeField]
        private RawImage rawImage;
        [SerializeField]
        private string currentCameraTag;
        [SerializeField]
        private string toDisableTag;
        
        private Camera m_currentCamera;
        private RenderTexture tempTexture;
        private ScreenBlur m_blurEffect;
        private GameObject m_disabledGameObject;

        protected override void Awake()
        {
            base.Awake();

            // A ScreenBlur must sit on this GameObject, because the show and hide calls use it
            // without a null check.
            m_blurEffect = GetComponent<ScreenBlur>();
        }
        
        public override void OnStartShow()
        {
            base.OnStartShow();

            m_blurEffect.SetBlur(true, null);
        }

        public override void OnStartHide()
        {
            base.OnStartHide();

            m_blurEffect.SetBlur(false, null);
        }
    }
}
