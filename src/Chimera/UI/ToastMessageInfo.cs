/*
 * Holds one queued toast: its message type and its key-value parameters. Equality is by value:
 * same type, same parameter count, and each key present in the other with an equal string. Two
 * separately built dictionaries with the same entries therefore compare equal.
 */
using System.Collections.Generic;

namespace Chimera.UI
{
  public class ToastMessageInfo
  {
    public string m_MessageType;
    public Dictionary<string, string> m_ParameterList = new Dictionary<string, string>();

    public override bool Equals(object obj)
    {
      ToastMessageInfo other = obj as ToastMessageInfo;
      if (other == null)
      {
        return false;
      }

      if (m_ParameterList.Count != other.m_ParameterList.Count)
      {
        return false;
      }

      foreach (KeyValuePair<string, string> parameter in m_ParameterList)
      {
        if (!other.m_ParameterList.ContainsKey(parameter.Key))
        {
          return false;
        }

        if (other.m_ParameterList[parameter.Key] != parameter.Value)
        {
          return false;
        }
      }

      return other.m_MessageType == m_MessageType;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }
  }
}
