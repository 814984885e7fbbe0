/*
 * Counts how many battle loot items fall into a fixed set of inventory subtypes and reveals them
 * wave by wave. Each revealed item fires a trigger on one preview animator and raises a chest
 * counter label. Initialize must run first to set the wave count and the total. Each later
 * ShowNextPreview call waits until the object is enabled, then starts a coroutine that takes that
 * wave's share off the remaining total.
 */
using System.Collections;
using System.Collections.Generic;
using SAC.Shared.Enums;
using TMPro;
using UnityEngine;

public class BattleUILootDisplay : MonoBehaviour {


    [SerializeField]
    float m_delayBetweenPreviews;

    [SerializeField]
    private List<Animator> m_previewAnimators;

    [SerializeField]
    private TextMeshProUGUI m_txtChestAmount;

    private int m_lootToShowAmount;
    private int m_waveAmount;


    private Root m_root;



    private HashSet<int> m_subtypesToShowAsLoot;

    private int m_currentLootAmount;

    void Awake()
    {
        m_root = Root.Instance;
        if (m_root != null)
        {
            m_root.Registry.AddMonoBehaviour(this);
        }

        // Only items with these subtypes count toward the shown loot; Initialize skips every other
        // item in the list.
        m_subtypesToShowAsLoot = new HashSet<int>
        {
            (int)InventorySubType.Weapon,
            (int)InventorySubType.Ring,
            (int)InventorySubType.Amulet,
            (int)InventorySubType.Shoes,
            (int)InventorySubType.Potion,
        };
    }

    public void Initialize(List<SAC.Shared.Models.InventoryData>lootToShow, int waveAmount)
    {
        // On a null or empty list the counters and wave count from any earlier call stay
        // unchanged.
        if(lootToShow == null || lootToShow.Count < 1)
        { return; }

        m_waveAmount = waveAmount;
        m_currentLootAmount = 0;
        m_lootToShowAmount = 0;


        foreach (var item in lootToShow)
        {
            if(!m_subtypesToShowAsLoot.Contains(item.Subtype))
            {
                continue;
            }
            m_lootToShowAmount++;
        }

        if(m_txtChestAmount != null)
        {
            m_txtChestAmount.text = m_currentLootAmount.ToString();
        }

    } 

    public void ShowNextPreview(int waveIndex)
    {
        m_root.WaitForGameObjectEnabled(gameObject, () =>
        {
            StartCoroutine(ShowLootCoroutine(waveIndex));
        });
    }

    IEnumerator ShowLootCoroutine(int waveIndex)
    {
        var leftWaveCount = m_waveAmount - waveIndex;
        var lootAmountThisWave = 0;
        // The last wave takes whatever remains; earlier waves take the floor of remaining divided
        // by waves left. For example, 7 items over 3 waves: wave 1 takes 7/2 = 3 leaving 4, wave 2
        // takes 4/1 = 4 leaving 0, wave 3 takes 0.
        if(waveIndex == m_waveAmount)
        {
            lootAmountThisWave = m_lootToShowAmount;
        }
        else
        {
            lootAmountThisWave = m_lootToShowAmount/ leftWaveCount;
            m_lootToShowAmount-= lootAmountThisWave;
        }

        // The count is capped at the number of animators, and lootIndex restarts at 0 each wave,
        // so every wave replays the same leading animators.
        lootAmountThisWave = Mathf.Min(lootAmountThisWave, m_previewAnimators.Count);
        var lootIndex = 0;
        while(lootIndex< lootAmountThisWave)
        {
            if (m_previewAnimators[lootIndex] != null)
            {
                m_previewAnimators[lootIndex].SetTrigger("CollectLoot");
            }
            // The label is updated only after each delay, so the counter trails each trigger by
            // m_delayBetweenPreviews seconds.
            yield return new WaitForSeconds(m_delayBetweenPreviews);
            lootIndex ++;
            m_currentLootAmount++;
            if (m_txtChestAmount != null)
            {
                m_txtChestAmount.text = m_currentLootAmount.ToString();
            }
        }
    }

}
