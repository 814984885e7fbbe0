using System;
using System.Collections;
using Chimera.Library.Components.DotNet;
using Chimera.UI;
using Prime31;
using UnityEngine;

public class UiStackController
{
    /// <summary>
    /// One stack entry. Its constructor makes it a popup, a sub-state with a plain action, or a
    /// boxed object with a parameter action.
    /// </summary>
    private class UiStackObject
    {
        public readonly object BoxedObject;

        public readonly PopupType PopupType;

        public readonly Action BackAction;

        public readonly Action<object> BackActionWithParameter;

        public readonly bool IsPopupStackObject;

        public readonly string UiSubStateNameId = string.Empty;

        public UiStackObject(object boxedObject, Action<object> backActionWithParameter)
        {
            BoxedObject = boxedObject;
            BackActionWithParameter = backActionWithParameter;
        }

        public UiStackObject(string uiSubStateNameId, Action backAction)
        {
            UiSubStateNameId = uiSubStateNameId;
            BackAction = backAction;
        }

        public UiStackObject(PopupType popupType)
        {
            PopupType = popupType;
            IsPopupStackObject = true;
        }
    }

    public bool BlockBackBehaviour;

    /// <summary>
    /// The Global m_OnBack Action is called every time Back is called.
    /// </summary>
    public Action m_OnBack;

    /// <summary>
    /// This is a non-generic Stack. Items are cast with "as", so an entry that is not a
    /// UiStackObject is popped and dropped without any action.
    /// </summary>
    private readonly Stack m_uiStack = new Stack();

    private float m_lastToastTime;

    /// <summary>
    /// The Root known by the UI-Stack-Controller.
    /// This is intentionally NOT the one from the Service Class due to order of initialization.
    /// </summary>
    private Root m_root { get { return Root.Instance; } }

    private UIRoot m_uiRoot
    {
        get { return m_root != null ? m_root.Registry.GetMonoBehaviour<UIRoot>() : null; }
    }


    public void Update()
    {
        // INFO: Check for Back-Button on Android
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape is ignored while the tutorial is active.
            if (m_root.Registry.GetMonoBehaviour<TutorialController>().IsTutorialActive == false)
            {
                Back();
            }
        }
    }

    public void Back()
    {
        // This check comes before m_OnBack, so a blocked Back invokes nothing at all.
        if (m_root.Registry.GetMonoBehaviour<UIRoot>().IsInTransition() || BlockBackBehaviour)
        {
            DebugLog.Log(GetType(), "UI already in transition or blocked.");
            return;
        }

        // INFO: Call global OnBack action.
        if (m_OnBack != null)
        {
            DebugLog.Log(GetType(), "Calling global OnBack action.");

            // This runs even when the stack is empty or when the loading spinner later stops the
            // pop.
            m_OnBack();
        }

        if (m_uiStack.Count < 1)
        {
            // INFO: Back button behaviour on Android.
            if (m_uiRoot.CurrentState == "Menu_Camp" ||
                m_uiRoot.CurrentState == "Menu_CharacterSelection")
            {
                // On these two states, the first press shows a toast and a second press within 4
                // seconds quits. For example, a toast at 10.0 s followed by a press at 13.5 s
                // quits, while a press at 14.5 s shows the toast again.
                if (m_lastToastTime <= Time.realtimeSinceStartup - 4f)
                {
                    EtceteraAndroid.showToast(DIContainer.LocaService.Tr("txt_android_close"), false);
                    m_lastToastTime = Time.realtimeSinceStartup;
                }
                else
                {
                    Application.Quit();
                }
                return;
            }

            DebugLog.Log(GetType(), "UI Stack empty. Cannot go Back.");
            return;
        }

        // The spinner check comes before Pop, so the entry stays on the stack.
        var loadingSpinner = m_uiRoot.GetUIElementForState("Element_LoadingSpinner");
        if (m_uiRoot != null && loadingSpinner != null && loadingSpinner.isActiveAndEnabled)
        {
            DebugLog.Log(GetType(), "Loading Spinner active. Cannot go Back.");
            return;
        }

        var uiStackObject = m_uiStack.Pop() as UiStackObject;
        if (uiStackObject == null) return;
        // The order of precedence is popup decline, then the parameter action, then the plain
        // action. The entry is removed even if it has no action.
        if (uiStackObject.IsPopupStackObject)
        {
            // INFO: Call whatever the service is activated for this pop-up.
            DebugLog.Log(GetType(), "Closing Pop-Up Element.");
            DIContainer.PopupService.OnDecline(uiStackObject.PopupType);
        }
        else if (uiStackObject.BackActionWithParameter != null)
        {
            uiStackObject.BackActionWithParameter(uiStackObject.BoxedObject);
        }
        else if (uiStackObject.BackAction != null)
        {
            uiStackObject.BackAction();
        }
    }

    /// <summary>
    /// Adds a UI sub-state to the stack.
    /// Action cannot have parameters since this is out of date moments after initialization.
    /// Use states with object data if you want to add parameters.
    /// </summary>
    public void AddUiStateToStack(string uiSubStateNameId, Action backAction)
    {
        var uiStackObj = new UiStackObject(uiSubStateNameId, backAction);
        // The entry is not pushed when the top of the stack is an identical entry.
        if (!IsNextStackObjectIdenticalTo(uiStackObj)) m_uiStack.Push(uiStackObj);
    }

    /// <summary>
    /// Alternative for "AddUiStateToStack(...)".
    /// With this it's possible to store a class with relevant information!
    /// The OnBackAction is the class giving itself to the action:
    /// new UIStack(this).AddUiStateToStack(CloseUI);
    /// </summary>
    public void AddUiStateToStack(object boxedObject, Action<object> backActionWithParameter)
    {
        var uiStackObj = new UiStackObject(boxedObject, backActionWithParameter);
        if (!IsNextStackObjectIdenticalTo(uiStackObj)) m_uiStack.Push(uiStackObj);
    }

    public void AddPopupToStack(PopupType popupType)
    {
        var uiStackObj = new UiStackObject(popupType);
        if (!IsNextStackObjectIdenticalTo(uiStackObj)) m_uiStack.Push(uiStackObj);
    }

    /// <summary>
    /// Useful for certain cases but should NOT be used in Battle-Mode since the Battle-UI-State is the 1st in Stack!
    /// </summary>
    public void RemoveNextObjectFromStack()
    {
        // Does nothing when the stack is empty.
        if (m_uiStack.Count > 0) m_uiStack.Pop();
    }

    public void ClearStack()
    {
        m_uiStack.Clear();
    }

    /// <summary>
    /// Check is used to prevent double adding of the same UI-State To-Stack, because ExitGames send the same action message twice per default.
    /// </summary>
    private bool IsNextStackObjectIdenticalTo(UiStackObject uiStackObject)
    {
        if (m_uiStack.Count < 1) return false;

        var prevStackObject = m_uiStack.Peek() as UiStackObject;
        // Entries of different kinds never match. Sub-states match by non-empty id, boxed entries
        // match by Equals, and popups match by type.
        if (prevStackObject != null)
        {
            // INFO: Compare UI-State IDs for AddUiStateToStack(string uiId, Action backAction)
            if (
                !prevStackObject.IsPopupStackObject
                && uiStackObject.BoxedObject == null
                && !string.IsNullOrEmpty(prevStackObject.UiSubStateNameId)
                && string.Equals(uiStackObject.UiSubStateNameId, prevStackObject.UiSubStateNameId))
            {
                return true;
            }

            // INFO: Compare boxed objects for AddUiStateToStack(object boxedObject, Action backAction)
            if (
                !prevStackObject.IsPopupStackObject
                && prevStackObject.BoxedObject != null
                && uiStackObject.BoxedObject != null
                && uiStackObject.BoxedObject.Equals(prevStackObject.BoxedObject))
            {
                // Equals is used here, so types with value equality are deduplicated by value
                // rather than by reference.
                return true;
            }

            // INFO: Compare pop-up types.
            if (
                prevStackObject.IsPopupStackObject
                && uiStackObject.PopupType == prevStackObject.PopupType)
            {
                return true;
            }
        }

        return false;
    }
}
