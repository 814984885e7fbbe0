/*
 * Tracks a refilling currency on the client. Initialize reads the cap from global balancing data
 * and the last-refill timestamp from the character's timers. After that, UpdateClientCurrencyValue
 * is called repeatedly and turns the time elapsed since that timestamp into whole refill units, up
 * to the cap. With an inventory subtype the starting amount comes from the matching Timer
 * inventory entry; without one it starts at 0 or 1. The amount and the timestamp are client-side
 * state shared by every method, so Initialize must succeed before the getters and updates do
 * anything, and changes reach subscribers through three delegate lists.
 */
using SAC.Shared.Enums;
using SAC.Shared.BalancingData;
using UnityEngine;
using System;
using Chimera.Library.Components.Interfaces;

public class CurrencyTimer
{
    /// <summary>
    /// Subscriber lists; the int passed to OnTimerUpdate is the remaining time from
    /// GetCurrentlyElapsedTime, not the elapsed time.
    /// </summary>
    private Action<int> OnCurrencyValueChange;
    private Action<int> OnTimerUpdate;
    private Action OnTimerFinished;

    private ILogger m_logger = null;
    private TimeSynchronizationServiceImpl m_timingService = null;


    private TimerType m_timerType;
    private InventorySubType m_inventorySubtype;

    private int m_valueMaxCap;
    private int m_valueRefillTime;

    /// <summary>
    /// Timestamp of the last counted refill, read from the character's timers and then moved
    /// forward in whole refill-time steps.
    /// </summary>
    private long m_currencyTimer;
    private bool m_isInitialized = false;

    /// <summary>
    /// Amount shown on the client, which can run ahead of server data through
    /// ChangeTempCurrenyValue.
    /// </summary>
    private int m_tempClientCurrencyValue;
    private float m_currentlyElapsedTime = 0;

    private Root m_root = null;

    public int ValueMaxCap
    {
        get { return m_valueMaxCap; }
    }

    public CurrencyTimer()
    {
    }

    public void Initialize(string maxCapBalancingId, int valueRefillTime, TimerType timerType, InventorySubType inventorySubtype = InventorySubType.Undefined)
    {
        m_root = Root.Instance;

        m_logger = DIContainer.Logger;
        m_timingService = DIContainer.TimingService;

        m_timerType = timerType;
        m_inventorySubtype = inventorySubtype;

        // A missing balancing id means a cap of 1.
        if (String.IsNullOrEmpty(maxCapBalancingId))
        {
            m_valueMaxCap = 1;
        }
        else
        {
            GlobalBalancingData balancingData = DIContainer.BalancingProvider.GetBalancingData<GlobalBalancingData>(maxCapBalancingId);

            if(balancingData == null)
            {
                m_logger.Error(GetType(), "Couldn't find global balancing data for '" + maxCapBalancingId + "'!");
                // Returning here leaves m_isInitialized false, so GetCurrentCurrencyValue returns
                // -1 and updates are skipped.
                return;
            }

            m_valueMaxCap = (int)balancingData.NumberValue;
        }

        m_valueRefillTime = valueRefillTime;

        if (!FetchUpdateFromCharacter())
            return;

        m_isInitialized = true;
    }

    // used to change the current amount of energy on the screen by a change value
    // e.g. on a fast battle, when you fight
    public void ChangeTempCurrenyValue(int changeValue)
    {        
        // No refill time accrues at or above the cap, so a spend from a full value restarts the
        // countdown from now rather than from an old timestamp.
        if(m_tempClientCurrencyValue >= m_valueMaxCap)
        {
            m_currentlyElapsedTime = 0;
            m_currencyTimer = m_timingService.GetCurrentTimestamp();
        }

        m_tempClientCurrencyValue += changeValue;
    }

    public bool FetchUpdateFromCharacter()
    {
        if (!m_root.Character.GetFullCharacterData().Timers.TryGetValue(m_timerType, out m_currencyTimer))
        {
            m_logger.Error(GetType(), "Couldn't find " + m_timerType + " timer in character data timers!");
            return false;
        }

        if (m_inventorySubtype == InventorySubType.Undefined)
        {
            var lastRefillTimeStamp = m_timingService.GetCurrentTimestamp();
            m_currentlyElapsedTime =  lastRefillTimeStamp - m_currencyTimer;
            // Without a subtype the amount is only 0 or 1: with a refill time of 60, 75 elapsed
            // gives 1 and 40 elapsed gives 0.
            m_tempClientCurrencyValue = m_currentlyElapsedTime >= m_valueRefillTime ? 1 : 0;
        }
        else
        {
            var inventoryData = m_root.Inventory.GetInventoryByType(InventoryType.Timer).Find((data) => data.Subtype == (int)m_inventorySubtype);
            if (inventoryData == null)
            {
                m_logger.Error(GetType(), "Couldn't find " + m_inventorySubtype + " in inventory!");
                return false;
            }

            m_tempClientCurrencyValue = inventoryData.Value;
        }

        // Listeners are notified even on the first fetch from Initialize, before m_isInitialized
        // is set.
        if (OnCurrencyValueChange != null)
            OnCurrencyValueChange(m_tempClientCurrencyValue);

        if (OnTimerUpdate != null)
            OnTimerUpdate(GetCurrentlyElapsedTime());

        return true;
    }

    public int GetCurrentCurrencyValue()
    {
        if (!m_isInitialized)
            return -1;

        return m_tempClientCurrencyValue;
    }

    public void UpdateClientCurrencyValue()
    {
        if (!m_isInitialized)
            return;

        // At the cap nothing accrues and no timer update is sent.
        if (m_tempClientCurrencyValue >= m_valueMaxCap)
            return;

        m_currentlyElapsedTime = m_timingService.GetCurrentTimestamp() - m_currencyTimer;
        
        // Example: refill time 60, 150 elapsed, amount 2, cap 5 gives 2 units; the timestamp moves
        // by 120, keeping the leftover 30 for the next unit.
        int refillAmount = (int)( m_currentlyElapsedTime /m_valueRefillTime);

        // Limits the gain to the cap: amount 4, cap 5 and 3 units earned gives 1, and the
        // timestamp then moves by only one refill time.
        if (m_tempClientCurrencyValue + refillAmount >= m_valueMaxCap && m_tempClientCurrencyValue < m_valueMaxCap)
            refillAmount = m_valueMaxCap - m_tempClientCurrencyValue;

        if (refillAmount > 0)
        {
            m_tempClientCurrencyValue += refillAmount;
            m_currencyTimer += refillAmount*m_valueRefillTime;

            if (OnCurrencyValueChange != null)
                OnCurrencyValueChange(m_tempClientCurrencyValue);

            if (OnTimerFinished != null)
                OnTimerFinished();
        }


        if (OnTimerUpdate != null)
            OnTimerUpdate(GetCurrentlyElapsedTime());
    }

    public int GetCurrentlyElapsedTime()
    {
        // Remaining time until the next unit: refill 60 with 45 elapsed gives 15, anything past 60
        // gives 0, and a negative elapsed value is held at 60.
        return Mathf.Clamp((int)(m_valueRefillTime - m_currentlyElapsedTime), 0, m_valueRefillTime);
    }

    //----------- ACTIONS ---------------
    public void AddCurrencyValueChangeAction(Action<int> currencyChangeAction)
    {
        // Removing first keeps a delegate from being subscribed twice.
        RemoveCurrencyChangeAction(currencyChangeAction);

        OnCurrencyValueChange += currencyChangeAction;
    }

    public void RemoveCurrencyChangeAction(Action<int> currencyChangeAction)
    {
        OnCurrencyValueChange -= currencyChangeAction;
    }

    public void AddTimerChangeAction(Action<int> timerChangeAction)
    {
        RemoveTimerChangeAction(timerChangeAction);

        OnTimerUpdate += timerChangeAction;
        // Pushes the current remaining time to the new listener right away when the timer is
        // initialized and below the cap.
        UpdateClientCurrencyValue();
    }

    public void RemoveTimerChangeAction(Action<int> timerChangeAction)
    {
        OnTimerUpdate -= timerChangeAction;
    }

    public void AddTimerFinishedAction(Action timerFinishedAction)
    {
        // There is no removal first here, so adding the same delegate twice makes it run twice per
        // refill.
        OnTimerFinished += timerFinishedAction;
    }
    
    public void RemoveTimerFinishedAction(Action timerFinishedAction)
    {
        OnTimerFinished -= timerFinishedAction;
    }

    private void Debug(string message)
    {
        // Logs only for the ShopLootPremiumProbTimer type.
        if(m_timerType == TimerType.ShopLootPremiumProbTimer)
            DebugLog.Log(GetType() + " >>> " + message, null);
    }



}
