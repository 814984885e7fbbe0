/*
 * Drives a unit's health and ultimate-charge bars from the unit's stat change events. Initialize
 * subscribes and draws the starting values, the two handlers rescale the fill images, and
 * OnDestroy unsubscribes. The bar root starts hidden. For units that are not the player's enemies,
 * a coroutine on the unit reveals it after two seconds. For every non-Hero party, each health
 * change shows or hides it by whether health is above zero.
 */
using System.Collections;
using SAC.Shared.Enums;
using UnityEngine;
using UnityEngine.UI;

public class EnemyHealthbar : MonoBehaviour
{
    [SerializeField]
    private Image m_fillImage;

    /// <summary>
    /// Cached once in Initialize; the health fill divides by this value, so later MaxHealth changes
    /// are not picked up.
    /// </summary>
    private float m_unitMaxHealth;

    [SerializeField]
    private GameObject m_healthbarRoot;

    [SerializeField]
    private Image m_ultiFillImage;

    private GEUnit m_unit;

    #region Init

    void OnDestroy()
    {
        if (m_unit == null)
            return;

        // Removing the handlers stops the unit's stats from calling into this destroyed component.
        m_unit.Stats.OnCurrentHealthChange -= OnHealthChange;
        m_unit.Stats.OnCurrentUltiloadAmountChange -= OnUltiAmountChange;
    }

    public void Initialize(GEUnit unit)
    {
        if (unit == null || m_fillImage == null)
            return;

        m_unit = unit;

        // INFO: Healthbars of units that are not the player's enemies are displayed after 2 seconds.
        if (!unit.Stats.IsPlayersEnemy)
        {
            // The coroutine runs on the unit rather than on this component, so ShowHealthbar
            // checks the root for null when it resumes.
            m_unit.StartCoroutine(ShowHealthbar());
        }

        m_unitMaxHealth = unit.Stats.MaxHealth;

        // Removing before adding keeps a single subscription if Initialize is called again for the
        // same unit.
        unit.Stats.OnCurrentHealthChange -= OnHealthChange;
        unit.Stats.OnCurrentHealthChange += OnHealthChange;

        unit.Stats.OnCurrentUltiloadAmountChange -= OnUltiAmountChange;
        unit.Stats.OnCurrentUltiloadAmountChange += OnUltiAmountChange;

        OnHealthChange(0, unit.Stats.CurrentHealth);
        OnUltiAmountChange(0, 0, false);

        // This runs after the initial OnHealthChange, so the bar starts hidden even when that call
        // activated it.
        m_healthbarRoot.SetActive(false);
    }

    IEnumerator ShowHealthbar()
    {
        yield return new WaitForSeconds(2f);

        if (m_healthbarRoot != null)
        {
            m_healthbarRoot.SetActive(true);
        }
    }
    #endregion

    public void OnHealthChange(float healtBefore, float healthAfter)
    {
        if (m_fillImage != null)
        {
            // E.g. 250 health out of a cached maximum of 1000 gives a 0.25 fill.
            m_fillImage.fillAmount = healthAfter / m_unitMaxHealth;
        }

        if (m_unit != null && m_unit.Stats.Party != UnitParty.Hero)
        {
            UpdateActivation(healthAfter);
        }
    }

    private void UpdateActivation(float currentHealth)
    {
        if (m_healthbarRoot != null)
        {
            m_healthbarRoot.SetActive(currentHealth > 0);
        }
    }

    private void OnUltiAmountChange(float ultiAmountBefore, float ultiAmountAfter, bool blocked)
    {
        if (m_ultiFillImage != null)
        {
            // Ultimate charge is scaled against 1000, so a value of 1000 is a full bar.
            m_ultiFillImage.fillAmount = ultiAmountAfter / 1000f;
        }

        // Fires only on the crossing to 1000 or more, e.g. 950 to 1020 but not 1020 to 1040, so
        // the anticipation effect plays once per charge-up.
        if (m_unit != null && m_unit.Stats.Party == UnitParty.Friend
            && ultiAmountBefore < 1000f
            && ultiAmountAfter >= 1000f)
        {
            var vfxPlayer = Root.Instance.Registry.GetComponent<VisualEffectPlayer>();
            if (vfxPlayer != null)
            {
                vfxPlayer.TryPlayEffectSetting(m_unit.gameObject, "Vfx_Anticipation_Ultimate", VFXTrigger.Start, 0);
            }
        }
    }
}
