/*
 * Base for toast views, each bound to one state name set in the inspector. Callers broadcast a
 * message to every toast, and only the toast whose state name matches the message type fills in
 * its content.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Chimera.UI
{
  public abstract class BaseUIToast : MonoBehaviour
  {
    [SerializeField]
    private string m_StateName;

    public void SetToastContent(string type, Dictionary<string, string> parameters)
    {
      if (type != m_StateName)
      {
        return;
      }

      SetToastContentForThisState(parameters);
    }

    protected abstract void SetToastContentForThisState(Dictionary<string, string> parameters);
  }
}
