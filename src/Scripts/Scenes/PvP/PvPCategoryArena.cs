/*
 * Drives the PvP arena tab. It shows the name, combat power and rank of the player and of the
 * selected enemy, passes the player's rank to the bottom bar, and loads the current match's
 * opponents into the enemy selection. Initialize must run first, because it caches the character
 * slot handler that the enemy display and character reparenting use. Its callback fires only after
 * the asynchronous match request returns and the selection is set up. The other public methods
 * serve the buttons: rules popup, battle start, reroll and refreshing the chance counter.
 */
using Chimera.UI;
using SAC.Shared.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PvPCategoryArena : MonoBehaviour
{
    [SerializeField]
    private PvPEnemySelection m_pvpEnemySelection;
    [SerializeField]
    private PvPArenaBottomBar m_pvpArenaBottomBar;

    [Header("Character Display")]
    [SerializeField]
    private CharacterDisplay m_playerCharacterDisplay;
    [SerializeField]
    private CharacterDisplay m_enemyCharacterDisplay;

    private PvPRulesPopupUIScene m_pvpRulesPopupUiScene;
    private CharacterSlotHandler m_characterSlotHandler;
    /// <summary>
    /// Stored so the asynchronous match response can report completion; a later Initialize
    /// overwrites it.
    /// </summary>
    private System.Action m_onInitializeFinishedCallback;

    private Root m_root
    {
        get { return Root.Instance; }
    }

    private UIRoot m_uiRoot
    {
        get { return m_root.Registry.GetMonoBehaviour<UIRoot>(); }
    }

    public void Initialize(System.Action onInitializeFinishedCallback)
    {
        m_onInitializeFinishedCallback = onInitializeFinishedCallback;

        // The handler is looked up once and reused by later calls.
        if (m_characterSlotHandler == null)
        {
            m_characterSlotHandler = m_root.Registry.GetMonoBehaviour<CharacterSlotHandler>();
        }

        IntializePlayerDisplay();
        m_pvpArenaBottomBar.Initialize(m_root.Character.GetFullCharacterData().PvpRank);

        ControllerContainer.PvPData.GetCurrentPvPMatch(enemyCharacterBundleDatas =>
        {
            m_pvpEnemySelection.Initialize(this, enemyCharacterBundleDatas);
            if (m_onInitializeFinishedCallback != null)
            {
                m_onInitializeFinishedCallback();
            }
        });
    }

    public void EnableCharacterDisplay()
    {
        // Does nothing when the handler was not found or Initialize has not run.
        if (m_characterSlotHandler != null)
        {
            m_characterSlotHandler.SetSetupActive(ScreenType.PvPArena, true);
            m_characterSlotHandler.ReparentCharacter(CharacterType.Hero, ScreenType.PvPArena, false);
        }
    }

    private void IntializePlayerDisplay()
    {
        IntializeCharacterDisplay(m_playerCharacterDisplay, ControllerContainer.Account.PlayerName, m_root.Character.GetCombatPower(), m_root.Character.GetFullCharacterData().PvpRank);
    }

    public void IntializeEnemyDisplay(CharacterBundleData enemyCharacterData, int combatPower)
    {
        // The enemy's name falls back to its character id, and the rank shown is that character's
        // own PvP rank.
        IntializeCharacterDisplay(m_enemyCharacterDisplay, enemyCharacterData.PlayerName ?? enemyCharacterData.Character.CharacterId, combatPower, enemyCharacterData.Character.PvpRank);

        // Every call creates a new character object and places it in the PvP enemy slot of the
        // arena screen.
        GameObject newCharacter = DIContainer.Character.CreateCharacter(enemyCharacterData.Character);
        m_characterSlotHandler.SetTransform(CharacterType.PvPEnemy, newCharacter.transform, enemyCharacterData.Character.CharacterId);
        m_characterSlotHandler.ReparentCharacter(CharacterType.PvPEnemy, ScreenType.PvPArena);
    }

    private void IntializeCharacterDisplay(CharacterDisplay characterDisplay, string playerName, int combatPower, long characterRank)
    {
        characterDisplay.NameText.text = playerName;
        characterDisplay.CombatPowerText.text = string.Format(DIContainer.LocaService.Tr("txt_abbr_combatpower"), combatPower);
        characterDisplay.RankText.text = string.Format(DIContainer.LocaService.Tr("$Character.Rank"), characterRank);
    }

    public void DisplayPvPRules()
    {
        if (m_pvpRulesPopupUiScene == null)
        {
            m_pvpRulesPopupUiScene = m_root.Registry.GetMonoBehaviour<PvPRulesPopupUIScene>();
        }

        // When the popup is found, it is initialized and pushed onto the UI stack with its close
        // method as the back action; the UI state is added in either case.
        if (m_pvpRulesPopupUiScene != null)
        {
            m_pvpRulesPopupUiScene.Intialize();
            ControllerContainer.UiStack.AddUiStateToStack("Popup_PvPRules",m_pvpRulesPopupUiScene.ClosePvPRules);
        }

        m_uiRoot.AddUiState("Popup_PvPRules");
    }

    public void OnStartBattleButtonPressed()
    {
        // Auto battle is switched off before the battle starts against the enemy currently
        // selected.
        m_root.Gamestate.IsAutoBattleActive = false;
        ControllerContainer.PvPData.StartPvPBattle(m_pvpEnemySelection.GetCurrentlySelectedEnemy());
    }

    public void RerollEnemies()
    {
        // This reason string must match the one removed in the callback, or the spinner stays up.
        ControllerContainer.LoadingSpinnerController.AddLoadingSpinnerReason("RerollEnemies");
        ControllerContainer.PvPData.RerollEnemies(enemyCharacterBundleDatas =>
        {
            ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("RerollEnemies");
            m_pvpEnemySelection.Initialize(this, enemyCharacterBundleDatas);
        });
    }

    public void UpdatePvPChancesDisplay()
    {
        m_pvpArenaBottomBar.UpdateBattleStartChances();
    }

    [System.Serializable]
    private class CharacterDisplay
    {
        public Text NameText;
        public TextMeshProUGUI CombatPowerText;
        public TextMeshProUGUI RankText;
    }
}
