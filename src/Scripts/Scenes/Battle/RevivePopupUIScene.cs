/*
 * Runs the in-battle revive popup: a ten-second countdown drawn by an animator and particles, and
 * a revive paid either with a revive consumable already in the inventory or by buying one with
 * currency. Initialize stores the revive and battle-end callbacks and picks which cost to show,
 * then StartReviveCountdown runs a coroutine that calls Back once the count drops below zero.
 * Leaving the UI stack pauses the countdown. Coming back freezes the animation at the last whole
 * second, and ContinueReviveCountdown restarts the coroutine from that second. TryPurchaseRevive
 * and ClosePopup share m_isClosing, so once either starts, the other skips its work until a failed
 * purchase clears the flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Chimera.UI;


using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class RevivePopupUIScene : BaseUIScene
{
    /// <summary>
    /// Length of the countdown in seconds, and also the divisor that maps a whole-second count to
    /// the animator's normalized time: 6 seconds left gives (10-6)/10 = 0.4.
    /// </summary>
    private float m_reviveCountdownTime = 10f;
    [SerializeField] private Animator m_countdownAnimator = null;
    [SerializeField] private ParticleSystem[] m_countdownParticles = null;

    [Header("Currency Cost")]
    [SerializeField] private GameObject m_currencyCostParent = null;
    [SerializeField] private Image m_currencyCostImage = null;
    [SerializeField] private TextMeshProUGUI m_currencyCostAmountText = null;

    [Header("Scroll Cost")]
    [SerializeField] private GameObject m_scrollCostParent = null;

    private Action<InventoryDataPackage> m_reviveCallback = null;
    private Coroutine m_reviveCountdown = null;
    /// <summary>
    /// Revive consumable held in the inventory, or null when none is held, in which case the revive
    /// must be bought; it is read again after a purchase.
    /// </summary>
    private InventoryDataPackage m_reviveScrollData = null;
    private ShopOfferBalancingData m_reviveScrollShopOffer = null;
    /// <summary>
    /// Currency subtype and amount for buying a revive; it stays the default (amount 0) until the
    /// shop offer is found.
    /// </summary>
    private KeyValuePair<InventorySubType, float> m_revivePrice = new KeyValuePair<InventorySubType, float>();
    /// <summary>
    /// Whole seconds left, shared by the coroutine, the pause and resume path and ClosePopup. A
    /// resumed coroutine starts again from this value, so the fraction of the current second is
    /// dropped.
    /// </summary>
    private int m_lastCountdownNumber = 0;
    /// <summary>
    /// Set while a purchase or close is in progress so repeated presses do nothing; it is cleared
    /// again when currency is missing or a purchase fails.
    /// </summary>
    private bool m_isClosing = false;
    private readonly string m_purchaseReviveScrollOfferNameId = "ReviveScrollInBattle";
    private Action m_battleEndCallback = null;

    /// <summary>
    /// Both properties look the component up in the registry on every access.
    /// </summary>
    private MenuConsumable m_menuConsumable => m_root.Registry.GetMonoBehaviour<MenuConsumable>();
    private ResourcesUIElement m_resourcesElement => m_root.Registry.GetMonoBehaviour<ResourcesUIElement>();

    protected override void Awake()
    {
        base.Awake();

        if(m_root != null)
        {
            // Registering lets other components find this popup through the registry.
            m_root.Registry.AddMonoBehaviour(this);
        }

        m_uiChild.AddStarted.AddListener(delegate
        {
            ShowResourceBar();
        });
        
        // As soon as the popup starts leaving the UI stack, the animation, particles and coroutine
        // are paused.
        m_uiChild.RemoveStarted.AddListener(delegate
        {
            PauseReviveCountdown();
        });
    }
   
    protected override void Start()
    {
        base.Start();
    }

    public void Initialize(Action<InventoryDataPackage> reviveCallback, Action battleEndCallback)
    {
        // Reset so that a previous revive or close does not block this run.
        m_isClosing = false;

        m_reviveCallback = reviveCallback;
        m_battleEndCallback = battleEndCallback;

        if (m_reviveScrollShopOffer == null)
        {
            // Looked up only once and kept for later calls.
            m_reviveScrollShopOffer = DIContainer.BalancingProvider.GetBalancingData<ShopOfferBalancingData>(m_purchaseReviveScrollOfferNameId);
        }

        IntializeCostDisplay();
        // Ambient sound fades out while the popup is open; UseReviveScroll and ClosePopup fade it
        // back to 1.
        m_root.AudioManager.FadeAmbientVolumeOverTime(0f);
    }

    private void IntializeCostDisplay()
    {
        m_reviveScrollData = GetReviveConsumableFromInventory();
        // With no scroll in the inventory the popup shows a currency price; if the shop offer is
        // missing, whatever m_revivePrice already held is shown.
        if (m_reviveScrollData == null)
        {
            ShopOfferBalancingData shopOffer;
            if(DIContainer.BalancingProvider.TryGetBalancingData<ShopOfferBalancingData>(m_purchaseReviveScrollOfferNameId, out shopOffer))
            {
                m_revivePrice = ControllerContainer.ShopData.UpdateLocalDataAndGetPurchaseAmountDependendPrice(shopOffer);
            }

            // N0 prints a whole number with group separators, so 1500 becomes 1,500 in an English
            // culture.
            m_currencyCostAmountText.text = m_revivePrice.Value.ToString("N0");

            Sprite sprite;
            // The icon name is built from the currency subtype's enum name.
            if (m_root.SpriteAssignment.TryGetSprite("Icon_" + m_revivePrice.Key, out sprite))
            {
                m_currencyCostImage.sprite = sprite;
                m_currencyCostImage.SetNativeSize();
            }
        }

        // Exactly one of the two cost displays is active.
        m_scrollCostParent.SetActive(m_reviveScrollData != null);
        m_currencyCostParent.SetActive(m_reviveScrollData == null);
    }

    /// <summary>
    /// Returns the first consumable whose balancing data is consumables data with a
    /// ConsumablesRevive impact and a count above zero, or null if there is none.
    /// </summary>
    private InventoryDataPackage GetReviveConsumableFromInventory()
    {
        InventoryDataPackage reviveScroll = null;
        List<InventoryData> consumables = m_root.Inventory.GetInventoryByType(InventoryType.Consumable);
        foreach (InventoryData consumable in consumables)
        {
            InventoryDataPackage consumableScroll = new InventoryDataPackage(consumable);
            if (consumableScroll.m_ItemBalancingData != null)
            {
                ConsumablesBalancingData consumablesBalancingData = consumableScroll.m_ItemBalancingData as ConsumablesBalancingData;
                if (consumablesBalancingData != null && consumablesBalancingData.Impacts.Contains("ConsumablesRevive"))
                {
                    // Entries with a count of zero are skipped so that a used-up scroll is not
                    // offered.
                    if (consumableScroll.m_InventoryData.Value > 0)
                    {
                        reviveScroll = consumableScroll;
                        break;
                    }
                }
            }
        }

        return reviveScroll;
    }

    public void ShowResourceBar()
    {
        m_resourcesElement.UpdateResourceBarDisplay(new ResourcesUIElement.ResourceUIState(true, true));
        m_resourcesElement.ForceToggleResourceBarDisplay(true);
    }

    /// <summary>
    /// Any running countdown is stopped first, so only one coroutine counts down at a time.
    /// </summary>
    public void StartReviveCountdown()
    {
        if(m_reviveCountdown != null)
        {
            StopCoroutine(m_reviveCountdown);
        }

        // When the popup is shown again, the animation is frozen at the last second rather than
        // restarted; TryPurchaseRevive removes this listener.
        m_uiChild.AddStarted.AddListener(ResumeReviveCountdownPaused);
        m_countdownAnimator.SetTrigger("Show");
        m_countdownAnimator.speed = 1f;
        m_reviveCountdown = StartCoroutine(ReviveCountdownCoroutine(true));
    }

    /// <summary>
    /// This does not restart the coroutine. It jumps the Show animation and particles to the last
    /// whole second and freezes them, and ContinueReviveCountdown resumes later. With 0 or 1 second
    /// left, the count is clamped to 2, giving (10-2)/10 + 0.08 = 0.88.
    /// </summary>
    private void ResumeReviveCountdownPaused()
    {
        m_lastCountdownNumber = Mathf.Clamp(m_lastCountdownNumber, 2, (int)m_reviveCountdownTime); //2 because display is jumpy when under 2.0 in animation
        float normalizedTimeOfAnimation = (m_reviveCountdownTime - m_lastCountdownNumber) / m_reviveCountdownTime;
        normalizedTimeOfAnimation += 0.08f; //blendin is a litte bit longer than counter therefore add normalized for counter

        m_countdownAnimator.Play("Show", 0, normalizedTimeOfAnimation);
        m_countdownAnimator.speed = 0f;
        if (m_countdownParticles != null)
        {
            foreach (ParticleSystem particle in m_countdownParticles)
            {
                particle.Simulate(normalizedTimeOfAnimation);
                particle.Pause();
            }
        }
    }

    private void ContinueReviveCountdown()
    {
        m_countdownAnimator.speed = 1f;
        if (m_countdownParticles != null)
        {
            foreach (ParticleSystem particle in m_countdownParticles)
            {
                particle.Play();
            }
        }

        // Passing reset false keeps m_lastCountdownNumber, so counting resumes from the second
        // shown.
        m_reviveCountdown = StartCoroutine(ReviveCountdownCoroutine(false));
    }

    /// <summary>
    /// Freezes the visuals and stops the coroutine but keeps m_lastCountdownNumber, so a later
    /// resume knows where to continue.
    /// </summary>
    private void PauseReviveCountdown()
    {
        m_countdownAnimator.speed = 0f;
        if (m_countdownParticles != null)
        {
            foreach (ParticleSystem particle in m_countdownParticles)
            {
                particle.Pause();
            }
        }

        if (m_reviveCountdown != null)
        {
            StopCoroutine(m_reviveCountdown);
        }
    }

    /// <summary>
    /// Counts frame time down from m_lastCountdownNumber and floors the whole-second value whenever
    /// the float falls below it. From a reset, 10 becomes 9.98, which floors to 9. The loop ends
    /// when the time goes below 0 and floors to -1, about ten seconds later, and then leaves
    /// through Back.
    /// </summary>
    public IEnumerator ReviveCountdownCoroutine(bool reset)
    {
        if (reset)
        {
            m_lastCountdownNumber = (int)m_reviveCountdownTime;
        }

        float currentCountdownTime = m_lastCountdownNumber;
        do
        {
            currentCountdownTime -= Time.deltaTime;

            if (currentCountdownTime <= m_lastCountdownNumber)
            {
                m_lastCountdownNumber = Mathf.FloorToInt(currentCountdownTime);
            }

            yield return new WaitForEndOfFrame();
        } while (m_lastCountdownNumber >= 0);

        m_reviveCountdown = null;
        Back();
    }

    /// <summary>
    /// Uses a held scroll if there is one. Otherwise it buys a scroll when the price is zero or
    /// affordable, and opens the missing-currency popup when it is not.
    /// </summary>
    public void TryPurchaseRevive()
    {
        if (m_isClosing)
        {
            return;
        }
        m_isClosing = true;

        if (m_reviveCountdown != null)
        {
            StopCoroutine(m_reviveCountdown);
        }

        m_uiChild.AddStarted.RemoveListener(ResumeReviveCountdownPaused);

        // The countdown stays frozen during the purchase, and failures restart it through
        // ContinueReviveCountdown.
        PauseReviveCountdown();

        if (m_reviveScrollData == null)
        {
            float availableCurrencyAmount = 0f;
            if (m_revivePrice.Value > 0 && !ControllerContainer.ShopData.HasPlayerEnoughCurrency(m_revivePrice, out availableCurrencyAmount))
            {
                // Cleared so the player can try again after the missing-currency popup. Opening
                // the shop re-adds the freeze listener so that coming back shows the frozen
                // countdown, and ContinueReviveCountdown is passed as the last callback.
                m_isClosing = false;
                DIContainer.PopupService.DisplayMissingCurrencyPopup(m_revivePrice, availableCurrencyAmount, DIContainer.LocaService.Tr("infight_revive_purchase"), "Popup_Revive", false, delegate (Action openShop)
                { 
                    m_uiChild.AddStarted.AddListener(ResumeReviveCountdownPaused);
                    openShop();
                }, null, ContinueReviveCountdown);
            }
            else
            {
                // When the purchase completes, the temp inventory of used consumables is updated
                // and the bought scroll is looked up and used.
                ControllerContainer.ShopData.BuyShopOffer(m_purchaseReviveScrollOfferNameId, delegate (bool successfulPurchase)
                {
                    UpdateInventoryAndUseReviveScroll(successfulPurchase);
                });
            }
        }
        else
        {
            UseReviveScroll();
        }
    }

    private void UpdateInventoryAndUseReviveScroll(bool successfulPurchase)
    {
        m_menuConsumable.UpdateTempInventoryWithUsedConsumables();
        UseReviveScroll(successfulPurchase);
        m_resourcesElement.RefreshResourceBarByType(m_revivePrice.Key);
    }

    /// <summary>
    /// successfulPurchase defaults to true for the path where a scroll is already held.
    /// </summary>
    private void UseReviveScroll(bool successfulPurchase = true)
    {
        // The inventory is read again because a purchase adds the scroll. A failed purchase or a
        // missing scroll shows a server error whose callbacks resume the countdown, and the popup
        // becomes usable again.
        m_reviveScrollData = GetReviveConsumableFromInventory();
        if (!successfulPurchase || m_reviveScrollData == null)
        {
            DIContainer.PopupService.DisplayNotificationPopup("txt_server_error", ContinueReviveCountdown, ContinueReviveCountdown, false, null);
            m_isClosing = false;
            m_uiChild.AddStarted.AddListener(ResumeReviveCountdownPaused);
            return;
        }

        if (m_reviveCallback != null && m_reviveScrollData != null)
        {
            // The caller receives the scroll package to revive with. The popup is then taken off
            // the stack, ambient volume is restored and the resource bar is hidden.
            m_reviveCallback(m_reviveScrollData);
        }

        ControllerContainer.UiStack.RemoveNextObjectFromStack();
        DIContainer.PopupService.OnAccept(PopupType.Revive);
        m_root.AudioManager.FadeAmbientVolumeOverTime(1f);
        m_resourcesElement.ForceToggleResourceBarDisplay(false);
    }

    /// <summary>
    /// Called when the countdown runs out.
    /// </summary>
    public void Back()
    {
        ControllerContainer.UiStack.Back();
    }

    public void ClosePopup()
    {
        // Ambient volume is restored even when a close is already underway.
        m_root.AudioManager.FadeAmbientVolumeOverTime(1f);

        if (!m_isClosing)
        {
            m_isClosing = true;
            if(m_reviveCountdown != null)
            {
                m_lastCountdownNumber = 9; // forcing to lower number (9) for animation timing
                // 9 / 10 gives 0.9, the normalized point from which the Show animation and
                // particles play on.
                float normalizedTimeOfAnimation = m_lastCountdownNumber / m_reviveCountdownTime;

                m_countdownAnimator.Play("Show", 0, normalizedTimeOfAnimation);
                m_countdownAnimator.speed = 1f;
                if (m_countdownParticles != null)
                {
                    foreach (ParticleSystem particle in m_countdownParticles)
                    {
                        particle.Simulate(normalizedTimeOfAnimation);
                        particle.Play();
                    }
                }
            }

            m_resourcesElement.ForceToggleResourceBarDisplay(false);

            if (m_battleEndCallback != null)
            {
                // The battle end waits one second so the animation can run before the callback.
                m_root.CallDelayed(1f, m_battleEndCallback);
            }
        }
    }
}
