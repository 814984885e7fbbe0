/*
 * Enables the single and ten-times blitz buttons based on how many replay tickets the inventory
 * holds.
 */
using SAC.Shared;
using SAC.Shared.DTO;
using SAC.Shared.Enums;
using UnityEngine;
using UnityEngine.UI;

public class BlitzBattleUiElement : MonoBehaviour
{
    [SerializeField] private Button m_blitzOnceButton = default;
    [SerializeField] private Button m_blitzTenButton = default;

    private Root m_root = default;

    /// <summary>
    /// Enables the blitz buttons depending on the replay tickets in the inventory.
    /// </summary>
    public void Initialize()
    {
        if(m_root == null)
        {
            m_root = Root.Instance;
        }

        var item = m_root.Inventory.GetStackableInventoryDataBySubType(InventorySubType.REPLAYTICKET);

        // Missing ticket data disables both buttons; for example, 4 tickets enable only the single
        // button.
        m_blitzOnceButton.interactable = item != null && item.Value >= 1;
        m_blitzTenButton.interactable = item != null && item.Value >= 10;
    }
}
