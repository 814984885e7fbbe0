/*
 * Shows the PvP victory screen. Initialize records the current PvP rank as a baseline. When the
 * screen starts showing, it sets up the rank change against that baseline, the gained experience
 * and the celebrating characters. Once the screen has finished appearing, the experience bar
 * animates. Going back first shows a level-up popup if LevelProgress reports one, and switches to
 * the PvP UI only after that popup is accepted.
 */
using Chimera.UI;
using SAC.Shared.Models;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PvPResultUi : BaseUIScene
{
    [SerializeField] private Text m_playerNameText = null;
    [SerializeField] private Text m_enemyNameText = null;
    [SerializeField] private TextMeshProUGUI m_neutralRankChangeText = null;
    [SerializeField] private TextMeshProUGUI m_positiveRankChangeText = null;
    [SerializeField] private LevelProgress m_levelProgress = null;
    /// <summary>
    /// Stays 0 until Initialize runs. With 0 the difference below is never positive, so the neutral
    /// text is shown.
    /// </summary>
    private long m_lastRankSave = 0;

	private PvPUIScene m_pvpUiScene
	{
		get
		{
			return m_root.Registry.GetMonoBehaviour<PvPUIScene>();
		}
	}

    private CharacterSlotHandler m_characterSlotHandler
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<CharacterSlotHandler>();
        }
    }

    protected override void Awake()
    {
        base.Awake();
        m_root.Registry.AddMonoBehaviour(this);
    }

    protected override void Start()
    {
        base.Start();
        // The three AddStarted listeners run when the screen starts appearing. The bar animation
        // waits for AddFinished.
        m_uiChild.AddStarted.AddListener(UpdateRankChangeText);
        m_uiChild.AddStarted.AddListener(DisplayGainedExperience);
        m_uiChild.AddStarted.AddListener(ActivateCharacterDisplay);
        m_uiChild.AddFinished.AddListener(StartExpBarAnimation);
    }

    public void Initialize(string enemyName)
    {
        m_lastRankSave = m_root.Character.GetFullCharacterData().PvpRank;
        m_playerNameText.text = ControllerContainer.Account.PlayerName;
        m_enemyNameText.text = enemyName;
    }

    public void SaveCurrentExperience()
    {
        m_levelProgress.SaveCurrentExperience();
    }

    private void UpdateRankChangeText()
    {
        long newRank = m_root.Character.GetFullCharacterData().PvpRank;
        // A drop in rank number counts as a gain: going from 120 to 95 gives 25 and shows "+25".
        long rankDifference = m_lastRankSave - newRank;


        string rankChangeFormat = DIContainer.LocaService.Tr("ui_pvp_result_rank_change");

        // Any loss or no change shows as "0", never as a negative number.
        string rankDifferenceString = rankDifference > 0 ? "+" + rankDifference : "0";

       
        m_positiveRankChangeText.gameObject.SetActive(rankDifference > 0);
        m_neutralRankChangeText.gameObject.SetActive(rankDifference <= 0);

        if (rankDifference > 0)
        {
            // The format receives the new rank as {0} and the change string as {1}.
            m_positiveRankChangeText.text = string.Format(rankChangeFormat, newRank, rankDifferenceString);
        }
        else
        {
            m_neutralRankChangeText.text = string.Format(rankChangeFormat, newRank, rankDifferenceString);
        }
    }

    private void ActivateCharacterDisplay()
    {
		m_characterSlotHandler.RecreateHero();
		m_characterSlotHandler.SetSetupActive(ScreenType.PvPArena, true);
		m_characterSlotHandler.ReparentCharacter(CharacterType.Hero, ScreenType.PvPArena);
		// Uses the same by-name Invoke as the defeat screen, with the animations reversed in
		// CheerHeros.
		Invoke("CheerHeros", 1.0f);
    }

	private void CheerHeros()
	{
        m_characterSlotHandler.GetCharacterTransform(CharacterType.Hero).GetComponent<Animator>().SetTrigger("Cheer");
        m_characterSlotHandler.GetCharacterTransform(CharacterType.PvPEnemy).GetComponent<Animator>().SetTrigger("Loose");
    }

    private void DisplayGainedExperience()
    {
        if(m_levelProgress != null)
        {
            // Runs only when a LevelProgress is assigned.
            m_levelProgress.Initialize(m_root.Character.IsMaxLevel(), true, null);
        }
    }

    private void DisplayLevelUpPopup(Action levelUpPopupAcceptCallback)
    {
        // On a level-up, the popup shows the champion level at max level and the regular level
        // otherwise, and the callback runs when the popup is accepted. Without a level-up, the
        // callback runs at once.
        if (m_levelProgress.HadPlayerLevelUp())
        {
            int level = 0;
            if (m_root.Character.IsMaxLevel())
            {
                level = m_root.Character.GetCurrentChampionLevel();
            }
            else
            {
                level = m_root.Character.GetCurrentLevel();
            }

            DIContainer.PopupService.DisplayLevelUpPopup(level, m_root.Character.IsMaxLevel(), true, levelUpPopupAcceptCallback, false);
        }
        else
        {
            levelUpPopupAcceptCallback();
        }
    }

    private void StartExpBarAnimation()
    {
        // The coroutine runs on this component, so deactivating this object stops the animation.
        StartCoroutine(m_levelProgress.AnimateGainedExperience());
    }

    public void OnConfirmButtonPressed()
    {
        // Hides the victory element before the base back action.
        m_uiRoot.HideUIElement("Element_Victory");
        OnBackButtonPressed();
    }

    public void GoBackToPvPUi()
    {
        DisplayLevelUpPopup(() =>
        {
            m_root.SACUiLoader.SwitchToPvpUi();
        });
    }
}
