/*
 * Shows queued toast messages one at a time through a single UI element. AddMessageToQueue stores
 * messages. Each show start dequeues the next message, fires the animator trigger named by its
 * type and lets every child toast fill in content for that type. Once shown, a coroutine hides the
 * element after the message's Delay parameter or the default length. If messages are still queued
 * when it is hidden, it asks the UI root to show it again, so the queue drains one toast per show
 * cycle.
 */
using System.Collections;
using System.Collections.Generic;
using Chimera.UI;
using UnityEngine;

namespace Chimera.UI
{
  [RequireComponent(typeof(Animator))]
  [RequireComponent(typeof(Canvas))]
  public class UIToastsElement : BaseUIElement
  {
    private ToastMessageInfo m_toastMessage;
    private Queue<ToastMessageInfo> m_messageQueue = new Queue<ToastMessageInfo>();
    private List<BaseUIToast> m_toastsElements = new List<BaseUIToast>();

    [SerializeField]
    private List<GameObject> m_contextSensitiveGameObjects = new List<GameObject>();

    [SerializeField]
    private float m_defaultShowLength = 3.5f;

    protected override void Awake()
    {
      base.Awake();
      m_toastsElements.Clear();
      // Includes inactive children, so toasts disabled in the hierarchy still receive content
      // broadcasts.
      var toasts = GetComponentsInChildren<BaseUIToast>(true);
      foreach (BaseUIToast baseUiToast in toasts)
      {
        m_toastsElements.Add(baseUiToast);
      }

      m_Canvas.planeDistance = m_uiRoot.GetZValueBySortingLayer(m_Canvas.sortingLayerName);
    }

    public void AddMessageToQueue(string substate, Dictionary<string, string> parameters)
    {
      // The caller's dictionary is stored by reference, not copied.
      ToastMessageInfo messageToShow = new ToastMessageInfo()
                                       {
                                           m_MessageType = substate,
                                           m_ParameterList = parameters
                                       };

      // prevent duplicates
      if (m_messageQueue.Count > 0)
      {
        // Only the front of the queue is compared, so a message equal to a later entry is still
        // added: queue [A, B] plus B gives [A, B, B].
        if (m_messageQueue.Peek().Equals(messageToShow))
        {
          return;
        }
      }

      m_messageQueue.Enqueue(messageToShow);
    }

    public override void OnStartShow(string substate)
    {
      foreach (var obj in m_contextSensitiveGameObjects)
      {
        obj.SetActive(false);
      }

      ManualSetSubstate();
    }

    private void ManualSetSubstate()
    {
      // Cleared first so that OnShown sees null and hides at once when the queue was empty.
      m_toastMessage = null;

      if (m_messageQueue.Count <= 0)
      {
        return;
      }

      m_toastMessage = m_messageQueue.Dequeue();

      if (m_toastMessage == null)
      {
        return;
      }

      m_Animator.SetTrigger(m_toastMessage.m_MessageType);
      // Update(0) makes the animator evaluate now, so the trigger is consumed this frame and can
      // be reset without firing again on a later show.
      m_Animator.Update(0);
      m_Animator.ResetTrigger(m_toastMessage.m_MessageType);

      foreach (var baseUiToast in m_toastsElements)
      {
        baseUiToast.SetToastContent(m_toastMessage.m_MessageType, m_toastMessage.m_ParameterList);
      }
    }

    protected override void SetSubstate(string substate, bool set)
    {
    }

    public override void OnShown(string substate)
    {
      float toShow = m_defaultShowLength;
      if (m_toastMessage != null && m_toastMessage.m_ParameterList.ContainsKey("Delay"))
      {
        // A failed parse sets toShow to 0, so Delay "abc" makes the branch below hide immediately.
        // Delay "5" keeps the toast for five seconds.
        float.TryParse(m_toastMessage.m_ParameterList["Delay"], out toShow);
      }

      if (m_toastMessage != null && toShow > 0)
      {
        // Stops any earlier pending hide so that only one timer runs.
        StopAllCoroutines();
        StartCoroutine(DelayedHide(substate, toShow));
      }
      else
      {
        HideUIElementAgain(substate);
      }
    }

    private void HideUIElementAgain(string substate)
    {
      if (string.IsNullOrEmpty(substate))
      {
        m_uiRoot.HideUIElement(name);
      }
      else
      {
        // Hides the substate path: substate Info gives "<element name>.Info".
        m_uiRoot.HideUIElement(name + "." + substate);
      }
    }

    private IEnumerator DelayedHide(string substate, float delay)
    {
      yield return new WaitForSeconds(delay);
      HideUIElementAgain(substate);
    }

    public override void OnHidden(string substate)
    {
      if (m_messageQueue.Count > 0)
      {
        // Shows by element name only; OnStartShow then dequeues the next message.
        m_uiRoot.ShowUIElement(name);
      }
    }
  }
}
