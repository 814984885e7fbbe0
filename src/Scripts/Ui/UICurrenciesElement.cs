/*
 * Holds the currency displays of one UI element, each addressed by a substate equal to its
 * currency type. Showing refreshes the matching display without a change indicator, while a
 * refresh passes the indicator so that display animates the difference. Substates toggle matching
 * displays on or off. GetValueObjectForSubstate returns the first matching value text object, or
 * null.
 */
using System.Collections.Generic;
using Chimera.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(Canvas))]
public class UICurrenciesElement : BaseUIElement
{
  [SerializeField]
  private List<UICurrency> m_uiCurrencies = new List<UICurrency>();

  public override void OnStartShow(string substate)
  {
    DebugLog.Log(GetType().ToString(), "Addition start show");
    RefreshCurrenciesWithoutChangeIndikator(substate);
  }

  protected override void SetSubstate(string substate, bool set)
  {
    foreach (UICurrency uiCurrency in m_uiCurrencies)
    {
      if (uiCurrency.IsState(substate))
      {
        uiCurrency.gameObject.SetActive(set);
      }
    }
  }

  private void RefreshCurrencies(string substate)
  {
    foreach (UICurrency uiCurrency in m_uiCurrencies)
    {
      // Every display gets the call, but only the one whose type equals substate reacts.
      uiCurrency.Refresh(substate);
    }
  }

  private void RefreshCurrenciesWithoutChangeIndikator(string substate)
  {
    foreach (UICurrency uiCurrency in m_uiCurrencies)
    {
      uiCurrency.Refresh(substate, false);
    }
  }

  public override void OnStartRefresh(string substate)
  {
    DebugLog.Log(GetType().ToString(), "Addition starts refresh");
    RefreshCurrencies(substate);
  }

  public GameObject GetValueObjectForSubstate(string substate)
  {
    foreach (UICurrency uiCurrency in m_uiCurrencies)
    {
      if (uiCurrency.IsState(substate))
      {
        return uiCurrency.GetValueGameObject();
      }
    }

    return null;
  }
}
