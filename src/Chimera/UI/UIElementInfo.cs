/*
 * Holds serialized lists of named UI elements, each with an enabled flag, a substate tag and
 * optional per-substate entries. UIElementInfo applies these lists to the UIChild on the same
 * object by calling its ShowUIElement and HideUIElement. ApplyElementInfos processes only the
 * entries whose substate matches the one passed in. With focus it shows enabled elements and hides
 * disabled ones. Without focus it hides only the enabled ones and leaves the sub-entries alone. A
 * sub-entry is addressed as "element.substate".
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Chimera.UI
{
    [Serializable]
    public class UIElementInfoContainer
    {
        public string m_UiElement;
        public bool m_Enabled;
        /// <summary>
        /// This is compared exactly against the substate argument. Entries left empty are the ones
        /// the one-argument overload applies.
        /// </summary>
        public string m_Substate;
        public List<UIElementSubstateInfo> m_SubstateInfos = new List<UIElementSubstateInfo>();
    }
    
    [Serializable]
    public class UIElementSubstateInfo
    {
        public string m_UiElementSubstate;
        public bool m_Enabled;
    }
    
    [RequireComponent(typeof(UIChild))]
    public class UIElementInfo : MonoBehaviour
    {
        [SerializeField]
        private List<UIElementInfoContainer> m_elementInfos = new List<UIElementInfoContainer>();

        private UIChild m_uiChild;

        private void Awake()
        {
            m_uiChild = GetComponent<UIChild>();
        }

        /// <summary>
        /// Hides every listed element whatever its substate or flag. Sub-entries are not touched.
        /// </summary>
        public void HideAllElements()
        {
            foreach (UIElementInfoContainer elementInfo in m_elementInfos)
            {
                m_uiChild.HideUIElement(elementInfo.m_UiElement);
            }
        }

        public void ApplyElementInfos(bool focus, string substate)
        {
            foreach (UIElementInfoContainer UiElementInfo in m_elementInfos)
            {
                // String != is an ordinal, case-sensitive comparison, so "Shop" does not match
                // "shop".
                if (substate != UiElementInfo.m_Substate)
                {
                    continue;
                }

                if (focus)
                {
                    if (UiElementInfo.m_Enabled)
                    {
                        m_uiChild.ShowUIElement(UiElementInfo.m_UiElement);
                    }
                    else
                    {
                        m_uiChild.HideUIElement(UiElementInfo.m_UiElement);
                    }
                }
                else if (UiElementInfo.m_Enabled)
                {
                    m_uiChild.HideUIElement(UiElementInfo.m_UiElement);
                }

                // Sub-entries change only when focus is true. On unfocus they keep their state.
                foreach (UIElementSubstateInfo UiElementSubstate in UiElementInfo.m_SubstateInfos)
                {
                    if (focus)
                    {
                        if (UiElementSubstate.m_Enabled)
                        {
                            // For example, element "Panel" with sub-entry "Locked" targets the
                            // name "Panel.Locked".
                            m_uiChild.ShowUIElement(UiElementInfo.m_UiElement + "." + UiElementSubstate.m_UiElementSubstate);
                        }
                        else
                        {
                            m_uiChild.HideUIElement(UiElementInfo.m_UiElement + "." + UiElementSubstate.m_UiElementSubstate);
                        }
                    }
                }
            }
        }

        public void ApplyElementInfos(bool focus)
        {
            ApplyElementInfos(focus, string.Empty);
        }
    }
}
