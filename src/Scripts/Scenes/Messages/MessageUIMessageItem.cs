/*
 * Fills one attachment slot with an item icon, a rarity frame and an amount label for a single
 * inventory entry. Initialize wraps the entry in an InventoryDataPackage and then sets the sprites
 * and the label from that package. When balancing data is present, the icon and rarity sprites
 * come from it. Otherwise the icon is looked up by inventory subtype and the rarity frame is left
 * as it is. A null entry leaves the slot untouched, including any earlier package.
 */
using SAC.Shared.BalancingData;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SAC.Shared.Enums;
using SAC.Shared.Models;

public class MessageUIMessageItem : MonoBehaviour
{
    [SerializeField]
    private Image m_imgIcon;
    [SerializeField]
    private Image m_imgRarity;
    [SerializeField]
    private TextMeshProUGUI m_txtAmount;

    /// <summary>
    /// Package built from the last non-null entry passed to Initialize; both helper methods read it
    /// and assume it is set.
    /// </summary>
    private InventoryDataPackage m_attachmentData;

	private Root m_root
	{
		get { return Root.Instance; }
	}

    public void Initialize(InventoryData attachmentData)
    {
        if (attachmentData != null)
        {
            m_attachmentData = new InventoryDataPackage(attachmentData);
        }

        if (attachmentData == null)
        {
            return;
        }

        InitializeIcons();
        InitializeAmountText();
    }

	private void InitializeIcons()
	{
        if (m_imgIcon != null)
        {
            Sprite icon = null;

            //null is standard behaviour for getting the icon sprite
            if (m_attachmentData.m_ItemBalancingData == null)
            {
                // The enum cast yields the subtype's member name, or its number if no member
                // matches.
                string inventoryIconName = "Icon_" + (InventorySubType) m_attachmentData.m_InventoryData.Subtype;

                if (!string.IsNullOrEmpty(inventoryIconName))
                {
                    m_root.SpriteAssignment.TryGetSprite(inventoryIconName, out icon);
                }
            }
            else
            {
                DIContainer.AssetService.TryGetInterfaceSprite(m_attachmentData.m_ItemBalancingData.IconName, out icon);
            }

            // If a lookup fails, the sprite already on the Image is kept.
            if (icon != null)
            {
                m_imgIcon.sprite = icon;
            }
        }

        if (m_imgRarity != null && m_attachmentData.m_ItemBalancingData != null)
        {
            // The rarity frame sprite is named from the rarity enum member; without balancing data
            // the rarity image is not changed.
            string iconName = "InventorySlot_" + (ItemRarity) m_attachmentData.m_ItemBalancingData.Rarity;

            Sprite rarityIcon;
            if (DIContainer.AssetService.TryGetInterfaceSprite(iconName, out rarityIcon))
            {
                m_imgRarity.sprite = rarityIcon;
            }
        }
	}

	private void InitializeAmountText()
	{
        if (m_txtAmount == null)
		{
            return;
		}

        int amount = 0;

        // Only currency always shows its value. Upgrade items show theirs only above 1, and every
        // other type shows nothing.
        if (m_attachmentData.m_InventoryData.Type == (int) InventoryType.Currency)
        {
            amount = m_attachmentData.m_InventoryData.Value;
        }
        else if (m_attachmentData.m_InventoryData.Type == (int) InventoryType.UpgradeItem && m_attachmentData.m_InventoryData.Value > 1)
        {
            amount = m_attachmentData.m_InventoryData.Value;
        }

        // Example: an upgrade item with value 1 leaves amount at 0, so the label is disabled
        // rather than showing 1.
        if (amount < 1)
        {
            m_txtAmount.enabled = false;
        }
        else
        {
            m_txtAmount.text = DIContainer.FormattingHelper.FormatNumberToDK(amount);
        }
	}
}
