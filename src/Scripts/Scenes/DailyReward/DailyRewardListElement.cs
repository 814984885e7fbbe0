/*
 * Shows one day's slot in the daily login reward grid. The popup first calls SetIcon and SetVIP to
 * fill in the reward, then calls HighLight, SetClaimed or Claim to set its state. The popup
 * usually feeds its own claim button from the same highlight flag. SetIcon shows at most one of
 * the three icon images, the currency, resource or spirit image, and hides the others. m_claimed
 * is the one piece of state kept across calls, so that OnEnable can restore the claimed look.
 */
using Chimera.Library.Components.Unity3D;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardListElement : MonoBehaviour
{
    [SerializeField]
    private GameObject m_highLight;

    [SerializeField]
    private GameObject m_vipMarker;

    [SerializeField]
    private TextMeshProUGUI m_vipLevel;

    [SerializeField]
    private Image m_spirit_icon;

    [SerializeField]
    private Image m_res_icon;

    [SerializeField]
    private Image m_currency_icon;

    [SerializeField]
    private Image m_background_icon;

    [SerializeField]
    private Animator m_animator;

    [SerializeField]
    private TextMeshProUGUI m_lootValue;

    [SerializeField]
    private Button m_claimButton;

    /// <summary>
    /// Set by both SetClaimed and Claim and never cleared, so a slot stays claimed once it has been
    /// claimed. OnEnable reads it.
    /// </summary>
    private bool m_claimed;

    /// <summary>
    /// Turns the highlight frame and this slot's claim button on or off together, so only a
    /// highlighted slot can be pressed.
    /// </summary>
    public void HighLight(bool setHighlighted)
    {
        if (m_highLight != null)
        {
            m_highLight.SetActive(setHighlighted);
        }

        m_claimButton.interactable = setHighlighted;
    }

    /// <summary>
    /// Sets the loot amount text first, then picks the branch by inventory type. Each branch shows
    /// one image sized to its sprite, hides the others and may replace that text. An icon of any
    /// other type hides all three images and keeps the amount text.
    /// </summary>
    public void SetIcon(Sprite icon, Sprite raritySprite, InventoryType inventoryType, bool spirit, int lootValue)
    {
        if (m_lootValue != null)
        {
            m_lootValue.text = DIContainer.FormattingHelper.FormatNumberToDK(lootValue);
        }

        switch (inventoryType)
        {
            case InventoryType.Currency:
                if (m_currency_icon != null)
                {
                    m_currency_icon.sprite = icon;
                    m_currency_icon.SetNativeSize();
                    m_currency_icon.gameObject.SetActive(true);
                    if (m_lootValue != null)
                    {
                        m_lootValue.text = DIContainer.FormattingHelper.FormatNumberToDK(lootValue);
                    }
                }

                if (m_res_icon != null)
                {
                    m_res_icon.gameObject.SetActive(false);
                }

                if (m_spirit_icon != null)
                {
                    m_spirit_icon.gameObject.SetActive(false);
                }

                break;
            case InventoryType.ClaimableResource:
            case InventoryType.ResourceFragment:
                // For a non-spirit resource the amount text is cleared, so only the picture and
                // the rarity frame show. A spirit resource keeps the formatted amount.
                if (!spirit)
                {
                    if (m_res_icon != null)
                    {
                        m_res_icon.sprite = icon;
                        m_res_icon.SetNativeSize();
                        m_res_icon.gameObject.SetActive(true);
                        if (m_lootValue != null)
                        {
                            m_lootValue.text = string.Empty;
                        }
                    }

                    if (m_background_icon != null)
                    {
                        // Alpha is forced to 1 so the rarity background is fully visible. When the
                        // popup found no rarity sprite, raritySprite is null and the background
                        // takes a null sprite.
                        Color color = m_background_icon.color;
                        color.a = 1f;
                        m_background_icon.sprite = raritySprite;
                        m_background_icon.color = color;
                    }

                    if (m_currency_icon != null)
                    {
                        m_currency_icon.gameObject.SetActive(false);
                    }

                    if (m_spirit_icon != null)
                    {
                        m_spirit_icon.gameObject.SetActive(false);
                    }
                }
                else
                {
                    if (m_spirit_icon != null)
                    {
                        m_spirit_icon.sprite = icon;
                        m_spirit_icon.SetNativeSize();
                        m_spirit_icon.gameObject.SetActive(true);
                        if (m_lootValue != null)
                        {
                            m_lootValue.text = DIContainer.FormattingHelper.FormatNumberToDK(lootValue);
                        }
                    }

                    if (m_currency_icon != null)
                    {
                        m_currency_icon.gameObject.SetActive(false);
                    }

                    if (m_res_icon != null)
                    {
                        m_res_icon.gameObject.SetActive(false);
                    }
                }

                break;
            default:
                if (m_currency_icon != null)
                {
                    m_currency_icon.gameObject.SetActive(false);
                }

                if (m_res_icon != null)
                {
                    m_res_icon.gameObject.SetActive(false);
                }

                if (m_spirit_icon != null)
                {
                    m_spirit_icon.gameObject.SetActive(false);
                }

                break;
        }
    }

    /// <summary>
    /// Sets the persistent Claimed animator flag again when the element is re-enabled, so a slot
    /// claimed earlier keeps its claimed look.
    /// </summary>
    public void OnEnable()
    {
        if (m_claimed)
        {
            SetClaimed();
        }
    }

    /// <summary>
    /// Shows the VIP marker with the required level in the localized text. Nothing here hides the
    /// marker again.
    /// </summary>
    public void SetVIP(int level)
    {
        if (m_vipMarker != null)
        {
            m_vipMarker.SetActive(true);
            if (m_vipLevel != null)
            {
                m_vipLevel.text = string.Format(DIContainer.LocaService.Tr("txt_resource_vip_level"), level);
            }
        }
    }

    /// <summary>
    /// For days already claimed before the popup opened. It sets the lasting Claimed bool so the
    /// animator sits in its claimed state with no one-shot animation.
    /// </summary>
    public void SetClaimed()
    {
        HighLight(false);
        if (m_animator != null)
        {
            m_animator.SetBool("Claimed", true);
        }

        m_claimed = true;
    }

    /// <summary>
    /// For the reward claimed just now. It fires the one-shot Claim trigger to play the claim
    /// animation, then marks the slot claimed so OnEnable restores it later.
    /// </summary>
    public void Claim()
    {
        HighLight(false);
        if (m_animator != null)
        {
            m_animator.SetTrigger("Claim");
        }

        m_claimed = true;
    }
}
