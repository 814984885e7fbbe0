/*
 * Battle panel that lists the player character's attributes. It registers itself in Root's
 * registry in Awake. ToggleAttributeWindow swaps between the attribute panel and a short info
 * panel by sending them opposite Show and Hide triggers, and it only acts when the attribute
 * animator rests in the state that matches the open flag. Each time the panel opens, a new
 * UnitAttributeSystem is built from the character's name, level, equipped items, skills and
 * spirits and the inventory. Every text field is then filled from it: flat values are rounded,
 * ratio values are scaled to whole percent, and rating values are converted at the character's
 * current level.
 */
using UnityEngine;
using TMPro;
using SAC.Shared.Services.UnitAttributeSystem;

public class UIElementAttributes : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI m_txtCharacterDisplayCombatPowerValue;
    [SerializeField]
    private TextMeshProUGUI m_txtCombatPowerValue;

    [SerializeField]
    private TextMeshProUGUI m_txtAttackPowerValue;
    [SerializeField]
    private TextMeshProUGUI m_txtPhysicalDamageBonusValue;
    [SerializeField]
    private TextMeshProUGUI m_txtMagicalDamageBonusValue;
    [SerializeField]
    private TextMeshProUGUI m_txtPenetrationValue;
    [SerializeField]
    private TextMeshProUGUI m_txtCriticalChanceValue;
    [SerializeField]
    private TextMeshProUGUI m_txtCriticalDamageValue;
    [SerializeField]
    private TextMeshProUGUI m_txtArmorValue;
    [SerializeField]
    private TextMeshProUGUI m_txtPhysicalDamageReductionValue;
    [SerializeField]
    private TextMeshProUGUI m_txtMagicResistanceValue;
    [SerializeField]
    private TextMeshProUGUI m_txtMagicalDamageReductionValue;
    [SerializeField]
    private TextMeshProUGUI m_txtResilianceValue;
    [SerializeField]
    private TextMeshProUGUI m_txtDebuffDuration;
    [SerializeField]
    private TextMeshProUGUI m_txtEvasionValue;
    [SerializeField]
    private TextMeshProUGUI m_txtThornsValue;
    [SerializeField]
    private TextMeshProUGUI m_txtThornsChanceValue;
    [SerializeField]
    private TextMeshProUGUI m_txtHealthValue;
    [SerializeField]
    private TextMeshProUGUI m_txtHealthRegenerationValue;
    [SerializeField]
    private TextMeshProUGUI m_txtHealthOnHitValue;
    [SerializeField]
    private TextMeshProUGUI m_txtHealthOnHitChanceValue;

    [SerializeField]
    private Animator m_attributeUIAnimator;
    [SerializeField]
    private Animator m_shortInfoAnimator;
    private UnitAttributeSystem m_unitAttributeSystem;
    private CharacterSlotHandler m_characterSlotHandler;

    /// <summary>
    /// Whether the attribute panel is open. OnEnable resets it to false without touching either
    /// animator.
    /// </summary>
    private bool m_isAttributeWindowOpen;

    public bool IsAttributeWindowOpen
    {
        get { return m_isAttributeWindowOpen; }
    }

    private Root m_root;

    /// <summary>
    /// If Root is not available yet, this instance is not registered. Registration happens only
    /// here, even though Update and ToggleAttributeWindow fetch Root later.
    /// </summary>
    private void Awake()
    {
        m_root = Root.Instance;
        if (m_root != null)
        {
            m_root.Registry.AddMonoBehaviour(this);
        }
    }

    private void OnEnable()
    {
        m_isAttributeWindowOpen = false;
    }

    /// <summary>
    /// Retries each frame until both Root and the slot handler have been found. After that the
    /// method does nothing.
    /// </summary>
    private void Update()
    {
        if (m_root == null)
        {
            m_root = Root.Instance;
            if (m_root == null)
                return;
        }

        if (m_characterSlotHandler == null)
        {
            m_characterSlotHandler = m_root.Registry.GetMonoBehaviour<CharacterSlotHandler>();
            if (m_characterSlotHandler == null)
                return;
        }
    }

    public void ToggleAttributeWindow()
    {
        if (m_root == null)
        {
            m_root = Root.Instance;
            if (m_root == null)
                return;
        }

        // Ignores the toggle while the attribute animator's layer 0 is mid-animation: a closed
        // panel must rest in "Hidden" and an open one in "Visible". A quick double press therefore
        // sees neither state on the second press and returns.
        if (
            (!m_isAttributeWindowOpen && !m_attributeUIAnimator.GetCurrentAnimatorStateInfo(0).IsName("Hidden")) ||
            (m_isAttributeWindowOpen && !m_attributeUIAnimator.GetCurrentAnimatorStateInfo(0).IsName("Visible"))
        )
        {
            return;
        }

        // If the object was inactive, SetActive(true) runs OnEnable, which resets the flag to
        // false before it is flipped. The panel then always opens, even though the guard above
        // checked the old flag.
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);

        m_isAttributeWindowOpen = !m_isAttributeWindowOpen;
        // The two animators always get opposite triggers: when the attribute panel shows, the
        // short info hides, and the other way round.
        m_attributeUIAnimator.SetTrigger(m_isAttributeWindowOpen ? "Show" : "Hide");
        m_shortInfoAnimator.SetTrigger(!m_isAttributeWindowOpen ? "Show" : "Hide");
        // Values are computed only when the panel opens, so they reflect the character at that
        // moment and are not refreshed while it stays open.
        if (m_isAttributeWindowOpen)
            Initialize();
    }

    /// <summary>
    /// Dereferences m_root without checking it. ToggleAttributeWindow only gets here with Root set,
    /// so any other caller has to make sure Root exists.
    /// </summary>
    public void Initialize()
    {
        m_unitAttributeSystem = new UnitAttributeSystem(
            new CharacterSetupElement(
                m_root.Character.GetCharacterName(),
                m_root.Character.GetCurrentLevel(),
                m_root.Character.GetFullCharacterData().EquippedItems,
                m_root.Character.GetFullCharacterData().EquippedSkills,
                m_root.Character.GetFullCharacterData().EquippedSpirits,
                m_root.Inventory.GetAllDataUnsorted(),
                false
            ),
            DIContainer.BalancingProvider,
            DIContainer.Logger
        );

        // *** General ***
        // Combat Power
        int combatPower = m_unitAttributeSystem.GetCombatPower();
        // The localized template receives the combat power as its first format argument. The
        // detailed field below shows the bare number.
        m_txtCharacterDisplayCombatPowerValue.text = string.Format(DIContainer.LocaService.Tr("txt_abbr_combatpower"), combatPower);
        m_txtCombatPowerValue.text = combatPower.ToString();

        //Attack Power
        m_txtAttackPowerValue.text = Mathf.Round(m_unitAttributeSystem.AttackPower.GetAttributeValue()).ToString();
        //Physical DMG Bonus
        m_txtPhysicalDamageBonusValue.text = Mathf.Round(m_unitAttributeSystem.PhysicalDamage.GetAttributeValue()).ToString();
        //Magical DMG Bonus
        m_txtMagicalDamageBonusValue.text = Mathf.Round(m_unitAttributeSystem.MagicalDamage.GetAttributeValue()).ToString();
        //Penetration
        SetPercentText(m_txtPenetrationValue, m_unitAttributeSystem.Penetration, true);
        //Critical Chance
        SetPercentText(m_txtCriticalChanceValue, m_unitAttributeSystem.CriticalChance, true);
        //Critical Damage
        SetPercentText(m_txtCriticalDamageValue, m_unitAttributeSystem.CritDamage, true);

        // *** Resistances ***
        // Armor
        m_txtArmorValue.text = Mathf.Round(m_unitAttributeSystem.Armor.GetAttributeValueWithoutCap()).ToString();
        // Armor is shown raw and uncapped, and the reduction next to it comes from the rating
        // conversion at the character's level. Magic resist and resilience follow the same
        // pattern.
        SetPercentTextWithRating(m_txtPhysicalDamageReductionValue, m_unitAttributeSystem.Armor);

        // Magic Resistance
        m_txtMagicResistanceValue.text = Mathf.Round(m_unitAttributeSystem.MagicResist.GetAttributeValueWithoutCap()).ToString();
        SetPercentTextWithRating(m_txtMagicalDamageReductionValue, m_unitAttributeSystem.MagicResist);

        // Resilience
        m_txtResilianceValue.text = Mathf.Round(m_unitAttributeSystem.ResilienceRating.GetAttributeValueWithoutCap()).ToString();
        SetPercentTextWithRating(m_txtDebuffDuration, m_unitAttributeSystem.ResilienceRating);

        // Evasion
        SetPercentText(m_txtEvasionValue, m_unitAttributeSystem.EvasionChance, true);

        // Thorns
        SetPercentText(m_txtThornsValue, m_unitAttributeSystem.Thorns, true);
        // Thorns Chance
        SetPercentText(m_txtThornsChanceValue, m_unitAttributeSystem.ThornsChance, true);

        // *** Health ***
        // Health
        m_txtHealthValue.text = Mathf.Round(m_unitAttributeSystem.Health.GetAttributeValue()).ToString();
        // Health Regeneration
        m_txtHealthRegenerationValue.text = Mathf.Round(m_unitAttributeSystem.HealthRegeneration.GetAttributeValue()).ToString();
        // Health On Hit
        m_txtHealthOnHitValue.text = Mathf.Round(m_unitAttributeSystem.LifeOnHit.GetAttributeValue()).ToString();
        // Health On Hit Chance
        SetPercentText(m_txtHealthOnHitChanceValue, m_unitAttributeSystem.LifeOnHitChance, true);
    }

    // *** Utility ***
    void SetPercentText(TextMeshProUGUI text, UnitStatsAttribute attribute, bool factorPercentage = false)
    {
        // With the factor, a ratio of 0.257 becomes 25.7 and the cast truncates it to "25%".
        // Without the factor the value is taken as already in percent. Every call in this class
        // passes true.
        float value = factorPercentage ? attribute.GetAttributeValue() * 100f : attribute.GetAttributeValue();
        text.text = ((int)value).ToString() + "%";
    }

    void SetPercentTextWithRating(TextMeshProUGUI text, UnitStatsAttribute attribute)
    {
        // Passes 0 and the character's current level to the attribute. A result of 0.4389 is shown
        // as "43%", since the cast truncates rather than rounds.
        float value = attribute.GetAttributeValue(0, m_root.Character.GetCurrentLevel()) * 100f;
        text.text = ((int)value).ToString() + "%";
    }
}
