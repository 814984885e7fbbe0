/*
 * Drives the ally area of the battle preparation screen: up to two friend slots with their labels,
 * circles and character models, plus the hero and team combat power text. Initialize must be
 * called with the stage balancing before the other methods, since slot visibility and the ally
 * limit come from its Players count, one of which is the hero. Allies come either from
 * AutoSelectFriends, which fetches friends through a coroutine, or from the ally selection popup.
 * Both paths replace m_currentlySelectedAllies, give it to the game state, spawn models into the
 * FriendA and FriendB slots and refresh the UI. The component registers itself in the root
 * registry on Start and removes itself on OnDestroy.
 */
using SAC.Shared.BalancingData;
using SAC.Shared.Services.UnitAttributeSystem;
using SAC.Shared.Models;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CharacterSelection : MonoBehaviour {

    /// <summary>
    /// The per-slot arrays are indexed by ally slot 0 and 1; the enabled assignments in
    /// ToggleAllySelection index them without a length check, so each needs both entries.
    /// </summary>
    [SerializeField]
    TextMeshProUGUI[] m_addAllyText;
    [SerializeField]
    Text[] m_allyNameText;
    [SerializeField]
    TextMeshProUGUI[] m_allyCPText;
    [SerializeField]
    GameObject[] m_addAllyArrow;
    [SerializeField]
    Image[] m_allyCircle;
    /// <summary>
    /// Index 0 is shown for an empty slot and index 1 for a filled one.
    /// </summary>
    [SerializeField]
    Sprite[] m_allyCircleSprites;
    [SerializeField]
    TextMeshProUGUI m_friendCountText;

    [SerializeField]
    TextMeshProUGUI m_txtHeroName;

    [SerializeField]
    TextMeshProUGUI m_txtHeroCombatPower;
    [SerializeField]
    TextMeshProUGUI m_txtTeamCombatPower;

    [SerializeField] AnimatedButton m_btnAutoFriends;

    StageBalancingData m_stageBalancing;

    /// <summary>
    /// Filled in Start: index 0 colours an empty slot's name and index 1 a filled one's.
    /// </summary>
    Color32[] m_allyUIColors = new Color32[2];
    /// <summary>
    /// Current allies in slot order: entry 0 goes to FriendA and entry 1 to FriendB.
    /// </summary>
    List<FriendBundleData> m_currentlySelectedAllies = new List<FriendBundleData>();

    Root m_root
    {
        get { return Root.Instance; }
    }

    /// <summary>
    /// Looked up in the registry on each access, so it can be null when no handler is registered.
    /// </summary>
    CharacterSlotHandler m_characterSlotHandler
    {
        get { return m_root.Registry.GetMonoBehaviour<CharacterSlotHandler>(); }
    }

    public void ClearSelectedAllies()
    {
        m_currentlySelectedAllies.Clear();
    }

    void Start()
    {
        m_root.Registry.AddMonoBehaviour<CharacterSelection>(this);
        if (m_allyUIColors.Length > 0)
            m_allyUIColors[0] = new Color32(0x6F, 0x6F, 0x66, 0xFF);
        if (m_allyUIColors.Length > 1)
            m_allyUIColors[1] = new Color32(0xFF, 0xD2, 0x66, 0xFF);
    }

    public void OnDestroy()
    {
        m_root.Registry.RemoveMonoBehaviour<CharacterSelection>();
    }

    public void Initialize(StageBalancingData stageBalancing)
    {
        m_stageBalancing = stageBalancing;
        // Auto selection is only possible when the stage allows more players than the hero.
        m_btnAutoFriends.interactable = m_stageBalancing.Players > 1 ? true : false;

        if (m_characterSlotHandler != null)
        {
            // Clears both friend slots so models from an earlier setup don't remain.
            m_characterSlotHandler.SetTransform(CharacterType.FriendA, null, string.Empty);
            m_characterSlotHandler.SetTransform(CharacterType.FriendB, null, string.Empty);
        }

        UpdateAllySelectionArea();
        UpdateCombatPowerText();
    }

    public CharacterSetupElement GetCurrentlySelectedAlly(int allyId)
    {
        // Returns null for a slot without an ally.
        if (allyId >= m_currentlySelectedAllies.Count)
        {
            return null;
        }

        CharacterData character = m_currentlySelectedAllies[allyId].CharacterBundle.Character;
        CharacterSetupElement element = new CharacterSetupElement(character.CharacterId, character.Level, character.EquippedItems, character.EquippedSkills, 
            character.EquippedSpirits, character.Inventory, false);

        return element;
    }

    void UpdateAllySelectionArea()
    {
        UpdateFriendCount();
        // Always two slots; on solo stages ToggleAllySelection hides both.
        for (int i = 0; i < 2; i++)
        {
            ToggleAllySelection(m_stageBalancing.Players > 1 ? true : false, i);
        }
    }

    void UpdateFriendCount()
    {
        // Shows the count over Players - 1; for example, 1 / 2 with one ally on a three-player
        // stage.
        m_friendCountText.text = DIContainer.LocaService.Tr("txt_allies") + " " + m_currentlySelectedAllies.Count + " / " + (m_stageBalancing.Players - 1);
        UpdateCombatPowerText();
    }

    void UpdateCombatPowerText()
    {
        // Without the team label, the hero name and hero power labels are not updated either.
        if ( m_txtTeamCombatPower == null )
            return;

        int cp = Root.Instance.Character.GetCombatPower();
        foreach ( FriendBundleData friend in m_currentlySelectedAllies )
        {
            CharacterData charData = friend.CharacterBundle.Character;
            int friendCP = charData.CombatPower;
            // A friend with no stored power has it computed from the character data.
            if ( friendCP <= 0 )
            {
                friendCP = Root.Instance.Character.GetCombatPower( charData );
            }
            cp = cp + friendCP;
        }
        // Integer average over the hero and the allies; for example, hero 100 and allies 80 and 61
        // give 241 / 3 = 80.
        cp = cp / (m_currentlySelectedAllies.Count + 1); //+1 because hero is always in the team

        m_txtHeroName.text = DIContainer.LocaService.Tr("class_name_" + Root.Instance.Character.GetCharacterName().ToLower());
        m_txtHeroCombatPower.text = String.Format(DIContainer.LocaService.Tr("txt_abbr_combatpower"), Root.Instance.Character.GetCombatPower());
        m_txtTeamCombatPower.text = String.Format(DIContainer.LocaService.Tr("menu_battlepreparation_txt_teamcp"), cp);
    }

    void ToggleAllySelection( bool activateAllySelection, int allyId )
    {
        FriendBundleData currentAlly = allyId < m_currentlySelectedAllies.Count ? m_currentlySelectedAllies[ allyId ] : null;
        // True when the slot must stay hidden: every slot on a solo stage, and slot 1 on a
        // two-player stage once an ally is picked; with Players 2 and no ally, slot 1 still shows.
        bool isAdditionalAllyAndDoesntHaveFriends = m_stageBalancing.Players <= 1 ||
                                                    allyId == 1 && m_stageBalancing.Players == 2 && m_currentlySelectedAllies.Count > 0;

        // The add prompt and its arrow appear only on a visible slot that has no ally.
        m_addAllyText[ allyId ].enabled =    !isAdditionalAllyAndDoesntHaveFriends && activateAllySelection && currentAlly == null;
        m_addAllyArrow[ allyId ].SetActive( !isAdditionalAllyAndDoesntHaveFriends && activateAllySelection && currentAlly == null );

        m_allyCircle[ allyId ].enabled =     !isAdditionalAllyAndDoesntHaveFriends && activateAllySelection;
        m_allyNameText[ allyId ].enabled =   !isAdditionalAllyAndDoesntHaveFriends && activateAllySelection;

        // Empty slots show the localized txt_empty text and no power value.
        if ( m_allyNameText.Length > allyId && m_allyNameText[ allyId ] != null )
            m_allyNameText[ allyId ].text =         currentAlly == null ? DIContainer.LocaService.Tr( "txt_empty" ) : currentAlly.CharacterBundle.PlayerName;

        if ( m_allyCPText.Length > allyId && m_allyCPText[ allyId ] != null )
            m_allyCPText[ allyId ].text = currentAlly == null ? string.Empty : string.Format( DIContainer.LocaService.Tr( "txt_abbr_combatpower" ), currentAlly.CharacterBundle.Character.CombatPower );

        if ( m_allyCircle.Length > allyId && m_allyCircle[ allyId ] != null && m_allyCircleSprites.Length > 1 )
            m_allyCircle[allyId].sprite = currentAlly == null ? m_allyCircleSprites[0] : m_allyCircleSprites[1];

        if (m_allyNameText.Length > allyId && m_allyNameText[allyId] != null && m_allyUIColors.Length > 1)
             m_allyNameText[allyId].color = currentAlly == null ? m_allyUIColors[0] : m_allyUIColors[1];
    }

    public void AutoSelectFriends()
    {
        if ( m_stageBalancing.Players <= 1 ) return;

        FetchAutoSelectionFriends(DisplayAutoSelectFriends);
    }

    void FetchAutoSelectionFriends(Action<List<FriendBundleData>> friendsFetchedCallback)
    {
        StartCoroutine(ControllerContainer.FriendData.GetAllySelectionFriendlist(4, (allySelectionFriends) =>
            {
                // Keeps at most Players - 1 of the fetched friends; for example, Players 3 with 4
                // friends keeps 2, and an empty list stays empty.
                allySelectionFriends = allySelectionFriends.GetRange(0, Mathf.Max(0, Mathf.Min(m_stageBalancing.Players - 1, allySelectionFriends.Count)));
                if (friendsFetchedCallback != null)
                {
                    friendsFetchedCallback(allySelectionFriends);
                }
            }
        ));
    }

    void DisplayAutoSelectFriends(List<FriendBundleData> friendDataList)
    {
        // An empty result shows a notification and keeps the current selection.
        if ( friendDataList == null || friendDataList.Count < 1 )
        {
            DIContainer.PopupService.DisplayNotificationPopup( "ui_menu_battlepreparation_no_auto_select_friends", null );
        }
        else
        {
            Root.Instance.AudioManager.PlayFromAsset("Sfx_UI_SelectAlly");
            m_currentlySelectedAllies = new List<FriendBundleData>(); ;
            for (int i = 0; i < friendDataList.Count; i++)
            {
                CharacterData character = friendDataList[i].CharacterBundle.Character;
                GameObject friendCharacter = DIContainer.Character.CreateCharacter(character, null);
                // Entry 0 goes to FriendA and every later entry to FriendB.
                CharacterType friendTypeToChange = i == 0 ? CharacterType.FriendA : CharacterType.FriendB;
                m_characterSlotHandler.SetTransform(friendTypeToChange, friendCharacter.transform, friendDataList[i].CharacterBundle.Character.CharacterId);
                m_characterSlotHandler.ReparentCharacter(friendTypeToChange, ScreenType.BattlePreparation, true);

                if (friendDataList.Count > i && friendDataList[i] != null)
                    m_currentlySelectedAllies.Add(friendDataList[i]);
            }

            UpdateAllySelectionArea();
            // The new selection reaches the game state only after the UI refresh.
            Root.Instance.Gamestate.SetSelectedFriendDatas(m_currentlySelectedAllies);
        }
    }

    public void ShowAllySelection()
    {
        if (m_stageBalancing.Players > 1)
            DIContainer.PopupService.DisplayAllySelectionPopup(m_stageBalancing.Players - 1, m_currentlySelectedAllies, OnAllySelectionCallback, false);
    }

    void OnAllySelectionCallback(List<FriendBundleData> selectedAllies)
    {
        m_root.Gamestate.SetSelectedFriendDatas(selectedAllies);
        // Copies the list, so later changes here don't alter the caller's list.
        m_currentlySelectedAllies = new List<FriendBundleData>(selectedAllies);

        // Empties the slots past the selection; one ally clears only FriendB, none clears both.
        for (int i = m_currentlySelectedAllies.Count; i < 2; i++)
        {
            CharacterType friendTypeToChange = i == 0 ? CharacterType.FriendA : CharacterType.FriendB;
            m_characterSlotHandler.SetTransform(friendTypeToChange, null, string.Empty);
            m_characterSlotHandler.ReparentCharacter(friendTypeToChange, ScreenType.BattlePreparation, true);

        }

        UpdateAllySelectionArea();

        int index = 0;
        foreach (FriendBundleData f in m_currentlySelectedAllies)
        {
            CharacterData character = f.CharacterBundle.Character;

            // Entries without character data are skipped and don't use up a slot, so the next
            // entry takes its place.
            if (character == null) continue;

            CharacterType friendTypeToChange = index == 0 ? CharacterType.FriendA : CharacterType.FriendB;
            GameObject friendCharacter = DIContainer.Character.CreateCharacter(character, null);
            m_characterSlotHandler.SetTransform(friendTypeToChange, friendCharacter.transform, character.CharacterId);
            m_characterSlotHandler.ReparentCharacter(friendTypeToChange, ScreenType.BattlePreparation, true);
            index++;
        }
        UpdateAllySelectionArea();
    }

}
