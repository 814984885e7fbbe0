/*
 * Drives one slot's header in the skills or spirits menu and the SkillDetailUI entries unfolded
 * beneath it. Initialize caches root services, loads balancing data for the given name, and fills
 * the header text, icon, spirit stars and an attention marker that lights when any item for the
 * slot can be upgraded. LoadSkillDetails pairs the slot's inventory items with detail prefabs by
 * index. After an equip, detail entries call back into UpdateSkillDetailsInSelection and
 * UpdateSkillInSelection to redraw the list and header.
 */
using SAC.Shared.Enums;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SAC.Shared.Models;

public class SkillSelectionUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI m_skillText;
    [SerializeField] private Image m_skillImage;
    [SerializeField] private SkillDetailUI[] m_skillDetails;
    [SerializeField] private AnimatedToggle m_detailToggle;
    [SerializeField] private Image[] m_spiritStars;
    [SerializeField] private GameObject m_attentionMarker;

    /// <summary>
    /// Set in the inspector and cast to SkillSlot or SpiritSlot according to the state, so each
    /// selection serves one fixed slot.
    /// </summary>
    [SerializeField] int m_slotIndex;

    private SkillUIState m_skillUIState;

    private InventoryController m_inventoryController;
    private CharacterController m_characterController;
    private SAC.Shared.BalancingData.SkillBalancingData m_skillBalancingData;
    private SAC.Shared.BalancingData.PassiveSkillBalancingData m_passiveSkillBalancingData;
    private Root m_root;

    private string m_skillName;
    private bool m_isSpiritSelection;
    /// <summary>
    /// A locked header shows the raw name and a placeholder icon; UpdateSkillInSelection clears the
    /// flag once a named item is shown.
    /// </summary>
    private bool m_locked;
    private SACAssetProvider m_assetProvider;
    private SkillsUIScene m_skillsUIScene;
    /// <summary>
    /// Item shown in the header; UpdateSelection redraws from it.
    /// </summary>
    private InventoryData m_currentInventoryData;

    /// <summary>
    /// Root services are fetched on the first call and reused afterwards. Balancing data is loaded
    /// by name before the header and icon, which read it.
    /// </summary>
    public void Initialize(string skillName, bool locked, SkillUIState skillUIState, int rank = 0, InventoryData inventoryData = null)
    {
        if (m_root == null)
        {
            m_root = Root.Instance;
        }
        if (m_inventoryController == null)
        {
            m_inventoryController = m_root.Inventory;
        }
        if(m_characterController == null)
        {
            m_characterController = m_root.Character;
        }
        if (m_assetProvider == null)
        {
            m_assetProvider = m_root.Registry.GetMonoBehaviour<SACAssetProvider>();
        }
        if(m_skillsUIScene == null)
        {
            m_skillsUIScene = m_root.Registry.GetMonoBehaviour<SkillsUIScene>();
        }

        m_skillUIState = skillUIState;
        m_skillName = skillName;
        m_isSpiritSelection = skillUIState == SkillUIState.Spirits;
        m_locked = locked;
        m_currentInventoryData = inventoryData;

        if (m_isSpiritSelection)
        {
            m_passiveSkillBalancingData = DIContainer.BalancingProvider.GetBalancingData<SAC.Shared.BalancingData.PassiveSkillBalancingData>(skillName);
        }
        else
        {
            m_skillBalancingData = DIContainer.BalancingProvider.GetBalancingData<SAC.Shared.BalancingData.SkillBalancingData>(skillName);
        }

        InitializeHeaderText(rank);
        InitializeIcon();

        if (skillUIState == SkillUIState.Spirits)
        {
            InitializeSpiritStars(rank);
        }

        InitializeAttentionMarker();
    }

    /// <summary>
    /// Locked headers show m_skillName without localization. Unlocked active skills get a rank
    /// prefix, e.g. rank 2 gives the rank word, 2, a dash, then the localized name. An empty name
    /// leaves the text unchanged.
    /// </summary>
    private void InitializeHeaderText(int rank)
    {
        if (!string.IsNullOrEmpty(m_skillName))
        {
            string skillNameString = DIContainer.LocaService.Tr(m_skillName + "_name");
            m_skillText.text = m_locked == false ? skillNameString : m_skillName;

            if (m_skillUIState == SkillUIState.Active && !m_locked)
            {
                m_skillText.text = DIContainer.LocaService.Tr("txt_rank") + " " + rank + " - " + m_skillText.text;
            }
        }
    }

    /// <summary>
    /// Locked spirits use the empty-spirit sprite from the asset provider, and locked skills use
    /// the lock sprite from the sprite assignment; unlocked entries use the balancing icon. The
    /// sprite is assigned whatever the lookup returned, and the image is enabled in every case.
    /// </summary>
    private void InitializeIcon()
    {
        Sprite icon = null;

        if (m_locked)
        {
            if(m_skillUIState == SkillUIState.Spirits)
            {
                m_assetProvider.TryGetInterfaceSprite("Spirit_Empty", out icon);
            }
            else
            {
                m_root.SpriteAssignment.TryGetSprite("Skill_Locked", out icon, false);
            }
        }
        else
        {
            string name = "";
            if (m_skillBalancingData != null)
            {
                name = m_skillBalancingData.IconName;
            }
            else if (m_passiveSkillBalancingData != null)
            {
                name = m_passiveSkillBalancingData.IconName;
            }

            m_assetProvider.TryGetInterfaceSprite(name, out icon);
        }

        m_skillImage.sprite = icon;
        m_skillImage.enabled = true;
    }

    /// <summary>
    /// Stars show only for rank above 0; the first rank stars are full and the rest empty, e.g.
    /// rank 2 with five stars gives two full and three empty. If either sprite is missing, the
    /// stars are left as they were.
    /// </summary>
    private void InitializeSpiritStars(int spiritRank)
    {
        Sprite starFull, starEmpty;

        if (!m_root.SpriteAssignment.TryGetSprite("Icon_Star_Small", out starFull, false)
            || !m_root.SpriteAssignment.TryGetSprite("Icon_Star_Empty_Small", out starEmpty, false))
        {
            return;
        }

        for (int i = 0; i < m_spiritStars.Length; i++)
        {
            if (m_spiritStars[i] != null)
            {
                m_spiritStars[i].gameObject.SetActive(spiritRank > 0);
                if (i <= (spiritRank - 1))
                {
                    m_spiritStars[i].sprite = starFull;
                }
                else
                {
                    m_spiritStars[i].sprite = starEmpty;
                }
            }
        }
    }

    /// <summary>
    /// Shown as soon as one item for the slot can be upgraded; hidden when the list is empty or
    /// none can be.
    /// </summary>
    private void InitializeAttentionMarker()
    {
        if (m_attentionMarker == null) return;

        InventoryData[] skillsForSlot;
        if (m_isSpiritSelection)
        {
            skillsForSlot = m_inventoryController.GetSpiritsWithIndex((SpiritSlot)m_slotIndex).ToArray();
        }
        else
        {
            skillsForSlot = m_inventoryController.GetSkillsWithSlotIndex((SkillSlot)m_slotIndex).ToArray();
        }

        if (skillsForSlot != null && skillsForSlot.Length > 0)
        {
            for (int i = 0; i < skillsForSlot.Length; i++)
            {
                if (ControllerContainer.SkillData.IsUpgradingPossible(skillsForSlot[i], true))
                {
                    m_attentionMarker.SetActive(true);
                    return;
                }
            }
        }

        m_attentionMarker.SetActive(false);
    }

    public void ToggleUnfold()
    {
        m_detailToggle.isOn = !m_detailToggle.isOn;
    }

    /// <summary>
    /// Prefabs and items are paired by index. An empty list or more items than prefabs logs an
    /// error, but the loop still runs: extra items get no prefab, and prefabs without an item are
    /// locked. Active items with Value below 1 are initialized and then locked, while items in the
    /// Passive state are neither initialized nor locked.
    /// </summary>
    public void LoadSkillDetails()
    {
        if (m_inventoryController == null) return;

        List<InventoryData> allSkillsForSlot;
        if (m_isSpiritSelection)
        {
            allSkillsForSlot = m_inventoryController.GetSpiritsWithIndex((SpiritSlot)m_slotIndex);
        }
        else
        {
            //we add the locked skills, since the player does not have these skills yet
            allSkillsForSlot = m_inventoryController.GetSkillsWithSlotIndex((SkillSlot)m_slotIndex);
            ControllerContainer.SkillData.AddLockedSkillsForSlot((SkillSlot)m_slotIndex, ref allSkillsForSlot);
        }

        if (allSkillsForSlot.Count < 1)
        {
            DebugLog.Error(GetType(), "There are no skills in inventory for slot: " + m_slotIndex);
        }
        else if (allSkillsForSlot.Count > m_skillDetails.Length)
        {
            DebugLog.Error(GetType(), "There are more skills in the inventory than prefabs for slot: " + m_slotIndex);
        }

        for (int i = 0; i < m_skillDetails.Length; i++)
        {
            if (i < allSkillsForSlot.Count && allSkillsForSlot[i] != null)
            {
                if (m_skillUIState == SkillUIState.Spirits)
                {
                    m_skillDetails[i].Initialize(this, allSkillsForSlot[i], (SpiritSlot)m_slotIndex, m_skillUIState);
                }
                else if (m_skillUIState == SkillUIState.Active)
                {
                    m_skillDetails[i].Initialize(this, allSkillsForSlot[i], (SkillSlot)m_slotIndex, m_skillUIState);

                    if (allSkillsForSlot[i].Value < 1)
                    {
                        m_skillDetails[i].LockSkill(true);
                    }
                }
            }
            else
            {
                m_skillDetails[i].LockSkill(true);
            }
        }
    }

    /// <summary>
    /// Called from a detail's EquipThisSkill so every entry re-reads its item and equip state.
    /// </summary>
    public void UpdateSkillDetailsInSelection()
    {
        for (int i = 0; i < m_skillDetails.Length; i++)
        {
            m_skillDetails[i].UpdateState();
        }
    }

    public void UpdateSelection()
    {
        InitializeAttentionMarker();
        UpdateSkillInSelection(m_currentInventoryData);
    }

    /// <summary>
    /// Replaces the shown item when none is set or the given one is not equal to it. It then
    /// reloads balancing data and redraws the header, icon and stars as unlocked. It stops early
    /// when the item is null or its name resolves to empty.
    /// </summary>
    public void UpdateSkillInSelection(InventoryData equippedSkill)
    {
        if (m_currentInventoryData == null || !equippedSkill.Equals(m_currentInventoryData))
        {
            m_currentInventoryData = equippedSkill;
        }

        if (m_currentInventoryData == null) return;

        string skillName = m_inventoryController.GetInventoryDataName(m_currentInventoryData.Name);
        if (string.IsNullOrEmpty(skillName)) return;

        m_locked = false;
        m_skillName = skillName;

        if (m_isSpiritSelection)
        {
            m_passiveSkillBalancingData = DIContainer.BalancingProvider.GetBalancingData<SAC.Shared.BalancingData.PassiveSkillBalancingData>(m_skillName);
        }
        else
        {
            m_skillBalancingData = DIContainer.BalancingProvider.GetBalancingData<SAC.Shared.BalancingData.SkillBalancingData>(m_skillName);
        }

        InitializeHeaderText(m_currentInventoryData.Value);
        InitializeIcon();

        if (m_skillUIState == SkillUIState.Spirits)
        {
            InitializeSpiritStars(m_currentInventoryData.Value);
        }
    }

    public void UpdateSkillSelectionToggle(bool changeTo)
    {
        if (m_detailToggle != null)
        {
            m_detailToggle.isOn = changeTo;
        }
    }
}
