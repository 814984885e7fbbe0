/*
 * Shows one currency's amount and animates changes to it one at a time. Refresh reads the amount
 * from the inventory and either writes it straight away or adds it to a queue. A single UpdateUI
 * coroutine drains that queue. Before showing the next entry it waits until the animator's
 * "Update" layer has left its "Update" state.
 */
using System.Collections;
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared.Enums;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CurrencyQueueElement
{
  public string Id { get; set; }
  public int CurrentAmount { get; set; }
  public bool WithChangeIndicator { get; set; }
}

[RequireComponent(typeof(Animator))]
public class UICurrency : MonoBehaviour
{
  [SerializeField]
  private TextMeshProUGUI m_valueText;
  [SerializeField]
  private TextMeshProUGUI m_changeText;
  [SerializeField]
  private string m_currencyType = string.Empty;

  /// <summary>
  /// Last amount written. It starts at 0, so the first animated refresh of 500 shows "+500".
  /// </summary>
  private int m_currentCurrency;
  private List<CurrencyQueueElement> m_updateQueue = new List<CurrencyQueueElement>();
  /// <summary>
  /// Guards against starting a second coroutine while one is draining the queue.
  /// </summary>
  private bool m_updateRunning;
  private Animator m_animator;

  private void Awake()
  {
    if (m_animator == null)
    {
      m_animator = GetComponent<Animator>();
    }

    if (string.IsNullOrEmpty(m_currencyType))
    {
      m_currencyType = gameObject.name;
    }
  }

  public bool IsState(string substate)
  {
    return m_currencyType.Equals(substate);
  }

  public GameObject GetValueGameObject()
  {
    return m_valueText.gameObject;
  }

  public void Refresh(string currencyType, bool withChangeIndicator = true)
  {
    if (m_valueText == null)
    {
      return;
    }

    if (currencyType != m_currencyType)
    {
      return;
    }

    var element = new CurrencyQueueElement();
    element.Id = currencyType;
    element.WithChangeIndicator = withChangeIndicator;
    // Enum.Parse is case-sensitive and throws if the currency type is not an InventorySubType
    // name.
    element.CurrentAmount = Root.Instance.Inventory.GetStackableInventoryValueBySubType((InventorySubType)System.Enum.Parse(typeof(InventorySubType), currencyType));

    if (!withChangeIndicator)
    {
      //prevents overlap when refreshing ui and getting a currency update from server simultaniously
      SetData(element.Id, element.CurrentAmount, element.WithChangeIndicator);
      return;
    }

    m_updateQueue.Add(element);

    if (!m_updateRunning)
    {
      StartCoroutine(UpdateUI());
    }
  }

  private IEnumerator UpdateUI()
  {
    m_updateRunning = true;

    if (m_updateQueue.Count == 0)
    {
      yield break;
    }

    var element = m_updateQueue[0];
    SetData(element.Id, element.CurrentAmount, element.WithChangeIndicator);

    while (true)
    {
      yield return null;
      // While the layer is mid-transition the state info is not yet reliable, so the check is
      // retried next frame.
      if (m_animator.IsInTransition(m_animator.GetLayerIndex("Update")))
      {
        continue;
      }

      // Leaving the "Update" state means the current entry's animation has ended, so it is
      // dequeued and the next one is shown.
      if (!m_animator.GetCurrentAnimatorStateInfo(m_animator.GetLayerIndex("Update")).IsName("Update"))
      {
        m_updateQueue.RemoveAt(0);
        if (m_updateQueue.Count > 0)
        {
          element = m_updateQueue[0];
          SetData(element.Id, element.CurrentAmount, element.WithChangeIndicator);
        }
        else
        {
          break;
        }
      }
    }

    m_updateRunning = false;

    yield return null;
  }

  private void SetData(string category, int value, bool changeIndicator)
  {
    SetCurrency(value, changeIndicator);
  }

  public void SetCurrency(int currency, bool withChangeIndicator)
  {
    // Example: showing 80 after 100 gives a delta of -20. The format renders this as "-20", a gain
    // of 50 as "+50", and zero as "0".
    int deltaValue = currency - m_currentCurrency;

    m_valueText.text = currency.ToString();
    m_changeText.text = deltaValue.ToString("+#;-#;0");
    // Only shown for animated updates that actually changed the amount.
    m_changeText.gameObject.SetActive(withChangeIndicator && deltaValue != 0);

    if (withChangeIndicator)
    {
      m_animator.SetTrigger("Update");
      // Forces the trigger to be evaluated now, so the coroutine's next check sees the animation
      // starting instead of treating the old state as finished.
      m_animator.Update(0f);
    }

    m_currentCurrency = currency;
  }

  private bool FallbackAdd(int currency)
  {
    return false;
  }
}
