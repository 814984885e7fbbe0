/*
 * Fills a header and a body text from the toast parameters. The Content key sets and activates the
 * body text, the Header key does the same for the header, and a null or empty list changes
 * nothing.
 */
using System.Collections.Generic;
using TMPro;

namespace Chimera.UI
{
  public class GenericUIToast : BaseUIToast
  {
    [UnityEngine.SerializeField]
    private TextMeshProUGUI m_genericText;
    [UnityEngine.SerializeField]
    private TextMeshProUGUI m_genericHeader;

    protected override void SetToastContentForThisState(Dictionary<string, string> parameters)
    {
      if (parameters == null || parameters.Count == 0)
      {
        return;
      }

      // A missing key leaves that text, and whether it is active, as the previous toast left it.
      string value = string.Empty;

      if (parameters.TryGetValue("Content", out value))
      {
        m_genericText.text = value;
        m_genericText.gameObject.SetActive(true);
      }

      if (parameters.TryGetValue("Header", out value))
      {
        m_genericHeader.text = value;
        m_genericHeader.gameObject.SetActive(true);
      }
    }
  }
}
