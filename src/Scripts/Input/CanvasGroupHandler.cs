using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class CanvasGroupHandler : UIBehaviour
{
    private CanvasGroup m_canvasGroup;

    // Is true when the yet contains an alpha of 0 and has disabled its graphics. Used to decide wether or not to enable the graphics when alpha > 0
    private bool m_disabledByAlpha = false;

    public bool m_apply = false;

    /// <summary>
    /// Disables child graphics while the group's alpha is 0 and re-enables them once it rises above
    /// 0, acting only on the crossing.
    /// </summary>
    protected override void OnCanvasGroupChanged()
    {
        if (m_canvasGroup == null)
        {
            // Cached on first use; RequireComponent ensures the component exists.
            m_canvasGroup = GetComponent<CanvasGroup>();
        }

        // called when alpha changed to something greater than 0.
        if (m_disabledByAlpha && m_canvasGroup.alpha > 0)
        {
            m_disabledByAlpha = false;
            // Without includeInactive, children inactive at this moment are skipped and keep their
            // current enabled state.
            MaskableGraphic[] graphics = GetComponentsInChildren<MaskableGraphic>();

            foreach (MaskableGraphic graphic in graphics)
            {              
                //HACK: object needs to have its alpha modified and then graphic has to be enabled so the graphics do not re-enable with an alpha value above 0
                float alpha = graphic.canvasRenderer.GetAlpha();
                graphic.enabled = true;
                graphic.canvasRenderer.SetAlpha(alpha);
            }
        }

        // called when the aplha changed to 0
        if (!m_disabledByAlpha && m_canvasGroup.alpha <= 0)
        {
            m_disabledByAlpha = true;
            MaskableGraphic[] graphics = GetComponentsInChildren<MaskableGraphic>();

            foreach (MaskableGraphic graphic in graphics)
            {
                //HACK: The alpha is being set to 0 before the graphic is beeing disabled - because it reverts to the old alpha even though the OnAnimatorChanged function caused by the change in alpha has alreadybeen called
                float alpha = graphic.canvasRenderer.GetAlpha();
                graphic.enabled = false;
                graphic.canvasRenderer.SetAlpha(alpha);
            }
        }
    }
}
