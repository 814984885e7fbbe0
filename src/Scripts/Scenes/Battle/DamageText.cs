/*
 * Sets a floating combat label to the given value and colors it by text type. NO_TYPE blanks the
 * label, and any type without a case keeps the label's current color.
 */
using SAC.Shared.Enums;
using TMPro;
using UnityEngine;

public class DamageText : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI m_dmgText;

    public void Initialize(string dmgValue, TextType textType)
    {
        // The text is assigned before the switch, so every case except NO_TYPE shows dmgValue.
        m_dmgText.text = dmgValue;

        switch (textType)
        {
            case TextType.NO_TYPE:
            {
                m_dmgText.text = string.Empty;
                break;
            }
            case TextType.ANGRY:
            {
                m_dmgText.color = Color.white;
                break;
            }
            case TextType.CURSE:
            {
                m_dmgText.color = Color.white;
                break;
            }
            // Only foe damage is red; friend damage, angry and curse all share white, and both
            // criticals share yellow.
            case TextType.FOE_DAMAGE:
            {
                m_dmgText.color = Color.red;
                break;
            }
            case TextType.FRIEND_DAMAGE:
            {
                m_dmgText.color = Color.white;
                break;
            }
            case TextType.FOE_CRITICAL:
            {
                m_dmgText.color = Color.yellow;
                break;
            }
            case TextType.FRIEND_CRITICAL:
            {
                m_dmgText.color = Color.yellow;
                break;
            }
            case TextType.HEAL:
            {
                m_dmgText.color = Color.green;
                break;
            }
            default:
                break;
        }
    }
}
