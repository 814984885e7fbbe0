/*
 * Shows one unit's health as a fill bar with a trailing damage bar, plus a portrait chosen by unit
 * type. SetCharacter moves the health-change subscription from the previous unit to the new one,
 * and OnDestroy removes it. Each frame the damage bar drops toward the health bar at
 * m_damageBarReductionSpeed, and it snaps up at once when health rises.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterDisplay : MonoBehaviour
{
    [SerializeField]
    private Image m_healthBar = null;

    [SerializeField]
    private Image m_healthDamageBar = null;

    [SerializeField]
    private float m_damageBarReductionSpeed = 1f;

    [SerializeField]
    private Image m_characterPortrait = null;

    [SerializeField]
    private Sprite m_portraitWarrior = null, m_portraitArcher = null, m_portraitSeraphim = null, m_tutorialAvatarSprite = null;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_playerNameText;

    private GEUnit m_character;

    void Update()
    {
        RefreshDamageBar();
    }

    // to refresh the display when enabled
    void OnEnable()
    {
        if (m_character != null)
        {
            // Current health is passed as both values so the bar catches up on changes missed
            // while disabled.
            RefreshHealthbar(m_character.Stats.CurrentHealth, m_character.Stats.CurrentHealth);
        }
    }

    public void SetCharacter(GEUnit character, string characterName = null)
    {
        if (m_character != null)
        {
            // Detaches from the old unit before any early return, so a hidden display no longer
            // reacts to that unit.
            m_character.Stats.OnCurrentHealthChange -= RefreshHealthbar;
        }

        if (character == null || string.IsNullOrEmpty(character.Stats.UnitType) || character.Stats.UnitType == "None")
        {
            gameObject.SetActive(false);
            return;
        }

        if (!string.IsNullOrEmpty(characterName) && m_playerNameText != null)
        {
            m_playerNameText.text = characterName;
        }

        gameObject.SetActive(true);
        m_character = character;
        // Removing before adding keeps a single subscription when the same unit is set twice.
        m_character.Stats.OnCurrentHealthChange -= RefreshHealthbar;
        m_character.Stats.OnCurrentHealthChange += RefreshHealthbar;

        m_healthDamageBar.fillAmount = 1;
        // Only healthAfter is used, so the 0 passed as the earlier health has no effect.
        RefreshHealthbar(0, m_character.Stats.CurrentHealth);
        // Matching the damage bar to health stops a newly set unit from showing a drop animation.
        m_healthDamageBar.fillAmount = m_healthBar.fillAmount;
        
        // Unknown unit types keep the previous portrait sprite.
        switch (character.Stats.UnitType)
        {
            case "Archer":
                m_characterPortrait.sprite = m_portraitArcher;
                break;
            case "Warrior":
                m_characterPortrait.sprite = m_portraitWarrior;
                break;
            case "Seraphim":
                m_characterPortrait.sprite = m_portraitSeraphim;
                break;
            case "Seraphim_Tutorial":
                m_characterPortrait.sprite = m_tutorialAvatarSprite;
                break;
        }
    }

    void OnDestroy()
    {
        if (m_character != null)
        {
            m_character.Stats.OnCurrentHealthChange -= RefreshHealthbar;
        }
    }

    private void RefreshHealthbar(float healthBefore, float healthAfter)
    {
        // Fill is the fraction of max health, e.g. 30 / 120 = 0.25.
        float fillAmount = healthAfter / m_character.Stats.MaxHealth;
        m_healthBar.fillAmount = fillAmount;
    }

    private void RefreshDamageBar()
    {
        if (m_healthDamageBar.fillAmount > m_healthBar.fillAmount)
        {
            // At speed 1 the bar drops 1.0 of fill per second, so falling from 1.0 to 0.25 takes
            // 0.75 s. An overshoot in one frame is corrected the next frame by the branch below.
            m_healthDamageBar.fillAmount -= Time.deltaTime * m_damageBarReductionSpeed;
        }
        else if (m_healthDamageBar.fillAmount != m_healthBar.fillAmount)
        {
            // Snaps to the health value when health rises or the bar overshoots.
            m_healthDamageBar.fillAmount = m_healthBar.fillAmount;
        }
    }
}
