/*
 * Pairs shortcut slots with active offers by index. Slots beyond the offer count are hidden, so
 * three slots and two offers hide the third. A null slot or a null offer leaves that slot
 * untouched.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpecialOfferShortcuts : MonoBehaviour
{
  [SerializeField]
  private List<SpecialOfferShortcut> m_specialOfferShortcuts;

  public void UpdateSpecialOfferShortcuts(List<SpecialOfferBundleData> activeSpecialOfferBundleDatas)
  {
    for (int i = 0; i < m_specialOfferShortcuts.Count; i++)
    {
      if (i >= activeSpecialOfferBundleDatas.Count)
      {
        m_specialOfferShortcuts[i].gameObject.SetActive(false);
        continue;
      }

      if (m_specialOfferShortcuts[i] != null && activeSpecialOfferBundleDatas[i] != null)
      {
        m_specialOfferShortcuts[i].gameObject.SetActive(true);
        m_specialOfferShortcuts[i].UpdateImageAndTimer(activeSpecialOfferBundleDatas[i]);
      }
    }
  }
}
