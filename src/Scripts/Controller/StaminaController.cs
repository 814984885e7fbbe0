/*
 * Tracks stamina on the client between server updates. Initialize reads the cap and refill time
 * from balancing data, then pulls the refill timestamp and stamina amount from character and
 * inventory data. UpdateClientStaminaValue, called repeatedly, adds one point for each elapsed
 * refill period up to the cap and reports the remaining time to listeners registered through the
 * Add methods. If any lookup fails the controller stays uninitialized, so GetCurrentStamina
 * returns -1 and updates do nothing.
 */
using System;
using Chimera;
using SAC.Shared.BalancingData;
using SAC.Shared.Models;
using UnityEngine;
using Chimera.Library.Components.Interfaces;

public class StaminaController
{
    Action<int> OnStaminaChange = null;
    Action<int> OnTimerUpdate = null;

    Chimera.Library.Components.Interfaces.ILogger m_logger;
    ClientServerTimeServiceImpl m_timingService;

    int m_staminaCap;
    int m_staminaRefillTime;
    long m_staminaTimer;
    bool m_isInitialized;

    int m_tempClientStamina;
    float m_currentlyElapsedTime;


    Root m_root;



    public void Initialize()
    {
        m_root = Root.Instance;
        m_logger = DIContainer.Logger;
        m_timingService = DIContainer.TimingService;

        GlobalBalancingData staminaCapBalancing = DIContainer.BalancingProvider.GetBalancingData<GlobalBalancingData>("StaminaCap");
        if(staminaCapBalancing == null)
        {
            m_logger.Error(GetType(), "Couldn't find global balancing data for 'StaminaCap'!");
            return;
        }
        m_staminaCap = (int)staminaCapBalancing.NumberValue;

        GlobalBalancingData staminaRefillBalancing = DIContainer.BalancingProvider.GetBalancingData<GlobalBalancingData>("StaminaRefillTime");
        if (staminaRefillBalancing == null)
        {
            m_logger.Error(GetType(), "Couldn't find global balancing data for 'StaminaRefillTime'!");
            return;
        }
        m_staminaRefillTime = (int)staminaRefillBalancing.NumberValue;



        if (FetchUpdateFromCharacter() == false)
        {
            return;
        }



        m_isInitialized = true;
    }

    public bool FetchUpdateFromCharacter()
    {
        if(m_root.Character.GetFullCharacterData().Timers.TryGetValue(SAC.Shared.Enums.TimerType.StaminaRefillTimestamp, out m_staminaTimer) == false)
        {
            m_logger.Error(GetType(), "Couldn't find stamina timer in character data timers!");
            return false;
        }

        // Syncing client and server stamina
        InventoryData staminaInventoryData = m_root.Inventory.GetInventoryByType(SAC.Shared.Enums.InventoryType.Item).Find((InventoryData inventoryData) =>
        {
            return inventoryData.Subtype == 26;
        });
        if(staminaInventoryData == null)
        {
            m_logger.Error(GetType(), "Couldn't find stamina in inventory!");
            return false;
        }
        // The client value is overwritten with the inventory value, discarding any locally counted
        // refills.
        m_tempClientStamina = staminaInventoryData.Value;
        if(OnStaminaChange != null)
        {
            OnStaminaChange(m_tempClientStamina);
        }
        if(OnTimerUpdate != null)
        {
            OnTimerUpdate((int)m_currentlyElapsedTime);
        }

        return true;
    }

    public int GetCurrentStamina()
    {
        if(m_isInitialized == false)
        {
            return -1;
        }

        return m_tempClientStamina;
    }

    public void UpdateClientStaminaValue()
    {
        if(m_isInitialized == false)
        {
            return;
        }

        m_currentlyElapsedTime = m_timingService.GetCurrentTimestamp() - m_staminaTimer;
        int refilltimeModifier = (int)(m_currentlyElapsedTime / m_staminaRefillTime);

        if (refilltimeModifier > 0)
        {
            // Never lowers stamina and caps gains at m_staminaCap. For example, stamina 3, cap 5,
            // refill time 100 and elapsed 250 give a modifier of 2 and stamina 5, and the timer
            // advances by 200, so the remaining 50 carries over.
            m_tempClientStamina = Mathf.Max(m_tempClientStamina, Mathf.Min(m_tempClientStamina + refilltimeModifier, m_staminaCap));
            m_staminaTimer += refilltimeModifier * m_staminaRefillTime;

            if (OnStaminaChange != null)
            {
                OnStaminaChange(m_tempClientStamina);
            }
        }

        if(OnTimerUpdate != null)
        {
            // Time until the next point, clamped to between 0 and the refill time. It uses the
            // elapsed time measured before the timer advanced, so right after a refill it reads 0.
            OnTimerUpdate(Mathf.Clamp((int)(m_staminaRefillTime - m_currentlyElapsedTime), 0, m_staminaRefillTime));
        }
    }

    public void AddStaminaChangeAction(Action<int> staminaChangeAction)
    {
        // Removing first keeps a delegate from being registered twice.
        RemoveStaminaChangeAction(staminaChangeAction);
        OnStaminaChange += staminaChangeAction;
    }

    public void RemoveStaminaChangeAction(Action<int> staminaChangeAction)
    {
        OnStaminaChange -= staminaChangeAction;
    }

    public void AddTimerChangeAction(Action<int> timerChangeAction)
    {
        RemoveTimerChangeAction(timerChangeAction);
        OnTimerUpdate += timerChangeAction;
    }

    public void RemoveTimerChangeAction(Action<int> timerChangeAction)
    {
        OnTimerUpdate -= timerChangeAction;
    }
}
