using System.Collections;
using System.Collections.Generic;
using Chimera.UI;
using UnityEngine;

public class LoadingSpinnerController
{
    private bool m_isLoadingSpinnerBlocked;

    private readonly HashSet<string> m_currentLoadingSpinnerReasons = new HashSet<string>();

    public LoadingSpinnerController()
    {
    }

    private Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }

    private UIRoot m_uiRoot
    {
        get
        {
            return m_root != null ? m_root.Registry.GetMonoBehaviour<UIRoot>() : null;
        }
    }

    public bool ChangeLoadingSpinnerBlockState(bool setBlocked)
    {
        if (m_currentLoadingSpinnerReasons.Count < 1)
        {
            m_isLoadingSpinnerBlocked &= setBlocked;
            return false;
        }

        m_isLoadingSpinnerBlocked = setBlocked;
        UpdateLoadingSpinnerState();
        return true;
    }

    public void RemoveAllLoadingSpinnerReasons()
    {
        if (m_currentLoadingSpinnerReasons.Count > 0)
        {
            m_currentLoadingSpinnerReasons.Clear();
            UpdateLoadingSpinnerState();
        }
    }

    /// <summary>
    ///  Checks if the spinner should be enabled or disabled based on active reasons and the 'blocking'-state
    /// </summary>
    private void UpdateLoadingSpinnerState()
    {
        // re-get the reference of UIElement_LoadingSpinner
        BaseUIElement loadingSpinnerElement = m_uiRoot.GetUIElementForState("Element_LoadingSpinner");
        if (loadingSpinnerElement != null)
        {

            if (!loadingSpinnerElement.gameObject.activeInHierarchy && m_currentLoadingSpinnerReasons.Count > 0 && !m_isLoadingSpinnerBlocked)
            {
                m_uiRoot.ShowUIElement("Element_LoadingSpinner");
            }
            else if (loadingSpinnerElement.gameObject.activeInHierarchy && m_currentLoadingSpinnerReasons.Count < 1 || m_isLoadingSpinnerBlocked)
            {
                m_root.StartCoroutine(HideLoadingSpinnerDelayed());
            }
        }
    }

    /// <summary>
    /// reasonToAdd should describe where the call originates from.
    /// </summary>
    /// <param name="reasonToAdd">Reason to add.</param>
    public void AddLoadingSpinnerReason(string reasonToAdd)
    {
        if (!string.IsNullOrEmpty(reasonToAdd))
        {
            if (!m_currentLoadingSpinnerReasons.Contains(reasonToAdd))
            {
                m_currentLoadingSpinnerReasons.Add(reasonToAdd);
            }
        }

        UpdateLoadingSpinnerState();
    }

    /// <summary>
    /// reasonToRemove should describe where the call originates from.
    /// </summary>
    /// <param name="reasonToRemove">Reason to remove.</param>
    public void RemoveLoadingSpinnerReason(string reasonToRemove)
    {
        if (!string.IsNullOrEmpty(reasonToRemove))
        {
            if (m_currentLoadingSpinnerReasons.Contains(reasonToRemove))
            {
                m_currentLoadingSpinnerReasons.Remove(reasonToRemove);
            }
        }

        UpdateLoadingSpinnerState();
    }

    /// <summary>
    /// Hides the loading spinner after waiting one frame. This prevents a small flicker that may occur if the loading spinner 
    /// is removed, closed and add again in the same frame.
    /// </summary>
    /// <returns></returns>
    private IEnumerator HideLoadingSpinnerDelayed()
    {
        yield return null;

        if (m_currentLoadingSpinnerReasons.Count < 1 || m_isLoadingSpinnerBlocked)
        {
            m_uiRoot.HideUIElement("Element_LoadingSpinner");
        }
    }
}
