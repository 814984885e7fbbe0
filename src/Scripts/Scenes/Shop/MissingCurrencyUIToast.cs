/*
 * Toast for a missing-currency state, wired in the inspector to a currency image, a header and a
 * text. It ignores null or empty parameter lists and otherwise looks up the NameId entry.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

public class MissingCurrencyUIToast : Chimera.UI.BaseUIToast
{
  [UnityEngine.SerializeField]
  private Image m_currencyImage;
  [UnityEngine.SerializeField]
  private TextMeshProUGUI m_headerText;
  [UnityEngine.SerializeField]
  private TextMeshProUGUI m_text;

  protected override void SetToastContentForThisState(Dictionary<string, string> parameters)
  {
    if (parameters == null || parameters.Count == 0)
    {
      return;
    }

    string value = string.Empty;
    if (!parameters.TryGetValue("NameId", out value))
    {
    }
  }
}
