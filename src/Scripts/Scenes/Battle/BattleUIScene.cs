/*
 * Drives the in-battle HUD for PvE and PvP fights. On the gamestate's battle-start action it
 * resets per-battle flags and starts the stage timer and the wave and loot displays. Update then
 * sets up the character and skill displays once the hero is initialized, and checks each frame
 * whether the battle has ended. A PvE hero death goes through a revive popup first; every other
 * ending goes to EndBattle, which plays timed cheer or lose animations and reports the result to
 * the web client. The response handlers refresh inventory, character data and events, then switch
 * to the result or defeat UI state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using SAC.Shared.DTO;
using SAC.Shared.BalancingData;
using UnityEngine.UI;

/// <summary>
/// Most collaborators are looked up from m_root's registry on every access rather than cached, so
/// they reflect whatever is registered at that moment.
/// </summary>
public class BattleUIScene : BaseUIScene
{
	[SerializeField]
	private UltimateSkillButtonBlind m_ultimateSkillButtonBlind;

	/// <summary>
	/// Searched by GetSkillButtonBlindForSkillSlot. Slot1, Slot2 and Slot3 each need an entry,
	/// because the lookup result is used in InitializeSkillBlinds without a null check.
	/// </summary>
	[SerializeField]
	private List<SkillSlotBlind> m_skillSlotBlinds;

	[SerializeField]
	private AnimatedButton m_pauseButton;

	[SerializeField]
	private CanvasScaler m_canvasScaler;

	/// <summary>
	/// The PvE displays; m_heroDisplay is used whenever the battle type is not PvP.
	/// </summary>
	[SerializeField]
	[Header("PvE")]
	private CharacterDisplay m_heroDisplay;

	[SerializeField]
	private Transform m_healthbarContainer;

	[SerializeField]
	private MenuConsumable m_menuConsumable;

	[SerializeField]
	private List<ConsumableButtonBlind> m_consumableButtons;

	/// <summary>
	/// The PvE timer. EndBattle reads it to compute the score, and in PvE also the stage duration.
	/// </summary>
	[SerializeField]
	private UIElementCombatTimer m_combatTimer;

	[SerializeField]
	private UIElementWaveIndicator m_waveIndicator;

	[SerializeField]
	private GameObject m_pauseButtonTimerRoot;

	/// <summary>
	/// PvP-only displays, filled in InitializeCharacterDisplays when the battle type is PvP.
	/// </summary>
	[SerializeField]
	[Header("PvP")]
	private CharacterDisplay m_pvpHeroDisplay;

	[SerializeField]
	private CharacterDisplay m_pvpEnemyDisplay;

	[SerializeField]
	private UIElementCombatTimer m_pvpCombatTimer;

	/// <summary>
	/// EnableGameObjectsForGameMode switches these entries so that only the ones matching the
	/// current mode stay active.
	/// </summary>
	[SerializeField]
	private List<GameModeDependingGameobject> m_gameModeDependingGameobjects;

	/// <summary>
	/// m_Paused tracks the pause toggle. m_CanBePaused is cleared while a battle ending plays out.
	/// m_oldTimeScale keeps the scale in use before pausing, so resuming restores it; for example,
	/// a game running at 2 returns to 2 rather than 1.
	/// </summary>
	private bool m_Paused;
	private bool m_CanBePaused = true;
	private float m_oldTimeScale = 1;

	/// <summary>
	/// Becomes true only after the enemy factory reports that spawning is done. Until then an empty
	/// battlefield does not count as a win.
	/// </summary>
	private bool m_spawningFinished;

	public bool m_IsSkillInputDisabled;

	/// <summary>
	/// Set by the timer's OnTimeUp callback. It ends the battle, and EndBattle counts it as a loss.
	/// </summary>
	private bool m_timeUp;

    /// <summary>
    /// Set only when stage balancing data was found in OnBattleStart. Until it is set, Update never
    /// checks the end conditions.
    /// </summary>
    private bool m_battleStartTriggered;

	/// <summary>
	/// Cleared on each battle start, so Update runs the display and skill setup once more after the
	/// new hero reports itself initialized.
	/// </summary>
	private bool m_isInitialized;
	public CanvasScaler CombatCanvasScaler
	{
		get
		{
			return m_canvasScaler;
		}
	}
	public Transform HealthbarContainer
	{
		get
		{
			return m_healthbarContainer;
		}
	}
	/// <summary>
	/// Each registry-backed property below performs a fresh lookup on every read. Callers that may
	/// run without the component present, such as Update and the tutorial checks, test the result
	/// for null.
	/// </summary>
	private SACAssetProvider m_assetProvider
	{
		get
		{
			return m_root.Registry.GetMonoBehaviour<SACAssetProvider>();
		}
	}

	private EnemyFactory m_enemyFactory
	{
		get
		{
			return m_root.Registry.GetMonoBehaviour<EnemyFactory>();
		}
	}

	private Battlefield m_battlefield
	{
		get
		{
			return m_root.Registry.GetMonoBehaviour<Battlefield>();
		}
	}

	private CoreGameplay m_coreGameplay
	{
		get
		{
			return m_root.Registry.GetMonoBehaviour<CoreGameplay>();
		}
	}

	private BattleResultUIScene m_battleResultUIScene
	{
		get
		{
			return m_root.Registry.GetMonoBehaviour<BattleResultUIScene>();
		}
	}

	private PvPResultUi m_pvpResultUi
	{
		get
		{
			return m_root.Registry.GetMonoBehaviour<PvPResultUi>();
		}
	}

	private PvPDefeatUi m_pvpDefeatUi
	{
		get
		{
			return m_root.Registry.GetMonoBehaviour<PvPDefeatUi>();
		}
	}

	private TutorialIntroSequenceController m_tutorialIntroController
	{
		get
		{
			return m_root.Registry.GetMonoBehaviour<TutorialIntroSequenceController>();
		}
	}

    public bool SpawningFinished
    {
        get
        {
            return m_spawningFinished;
        }
    }

	protected override void Awake()
	{
		base.Awake();

		if(m_root != null)
		{
			// Registering lets other components fetch this scene from the registry; OnDestroy
			// removes the battle-start action added on the next line.
			m_root.Registry.AddMonoBehaviour<BattleUIScene>(this);
			m_root.Gamestate.AddBattleStartAction(OnBattleStart);

            // Runs whenever the UI child is added. During the start sequence it resumes the
            // tutorial intro at its current step if the intro is active, and otherwise starts it
            // from the beginning.
            m_uiChild.AddStarted.AddListener(() =>
                {
                    if (m_root.Gamestate.IsStartSequenceActive)
                    {
                        if (m_tutorialIntroController != null)
                        {
                            if (m_tutorialIntroController.m_IsTutorialIntroSequenceActive)
                            {
                                m_tutorialIntroController.ResumeCurrentStep();
                            }
                            else
                            {
                                m_tutorialIntroController.StartTutorialIntroSequence();
                            }
                        }
                    }
                });
		}
	}

    /// <summary>
    /// Quitting mid-battle still reports an end to the server, then clears the analytics data. PvP
    /// is sent as not won, and PvE as a surrender with score 0 and the elapsed timer as duration.
    /// It is skipped once the battle end has been detected.
    /// </summary>
    private void OnApplicationQuit()
    {
        if(m_isBattleFinished)
        {
            return;
        }

		DebugLog.Log(this.GetType(), "Quitting Application from Battle");
		var analytics = ControllerContainer.BattleData.AnalyticsData;
        analytics.StageDuration = (int)m_combatTimer.GetTimer();
        BattleType battleType = m_root.Gamestate.CurrentBattleType;

        if(battleType == BattleType.PvP)
        {
            var enemyCharacterBundleData = ControllerContainer.PvPData.GetCurrentEnemyBundleData();

            // Without enemy data there is nothing to send, so the method returns before the
            // analytics data is reset.
            if(enemyCharacterBundleData == null)
            {
                return;
            }

			DIContainer.SACWebClient.PvpEnd(null, m_root.Character.GetCharacterName(), enemyCharacterBundleData.AccountId, enemyCharacterBundleData.Character.CharacterId, false, analytics.StageDuration, new List<string>(m_root.Character.GetFullCharacterData().EquippedSkills.Values), new List<string>(m_root.Character.GetFullCharacterData().EquippedSpirits.Values), analytics.HasUsedAutoBattle);
        }
        else
        {
            DIContainer.SACWebClient.BattleEnd(null, m_root.Gamestate.CurrentStageId, BattleEndReason.Surrender, m_menuConsumable.ConsumablesUsedThisBattle, 0, analytics.StageDuration, analytics.FriendsRefreshed, new List<string>(m_root.Character.GetFullCharacterData().EquippedSkills.Values), new List<string>(m_root.Character.GetFullCharacterData().EquippedSpirits.Values), m_root.Stamina.GetCurrentCurrencyValue(), analytics.UsedReviveAmount, analytics.HasUsedAutoBattle, battleType == BattleType.Dungeon ? m_root.Gamestate.CurrentDungeonId : string.Empty);
        }

		ControllerContainer.BattleData.ResetBattleAnalyticsData();
    }

    private void OnDestroy()
    {
        m_root.Gamestate.RemoveBattleStartAction(OnBattleStart);
    }

    /// <summary>
    /// Losing focus opens the pause menu if the game isn't already paused. Regaining focus does
    /// nothing, so the player has to resume manually.
    /// </summary>
    void OnApplicationFocus(bool focusStatus)
	{
		if(!focusStatus && !m_Paused)
		{
			PauseButtonPressed();
		}
	}

	/// <summary>
	/// Setup waits for the hero to be initialized and runs once per battle. The ultimate button
	/// refresh and the end checks run only after that setup.
	/// </summary>
	private void Update()
	{
		if(m_coreGameplay == null)
		{
			return;
		}

		if(!m_isInitialized && m_coreGameplay.Hero.IsInitialized)
		{
			InitializeCharacterDisplays();
            InitializeSkillBlinds();

			m_isInitialized = true;
		}
		else if(!m_isInitialized)
		{
			return;
		}

		m_ultimateSkillButtonBlind.RefreshUltiButton();

        if(m_battleStartTriggered)
        {
		    CheckBattleEndConditions();
        }
	}

    /// <summary>
    /// Stored by OnWaveChange and reused by SetCurrentWaveDone to mark the last reported wave as
    /// finished.
    /// </summary>
    bool m_isBattleFinished;
    int m_currentWaveIndex;
    int m_maxWaves;

	/// <summary>
	/// Called through the gamestate's battle-start actions. It resets every per-battle flag, so the
	/// same scene instance can host consecutive battles.
	/// </summary>
	public void OnBattleStart()
	{
		m_isInitialized = false;
		m_spawningFinished = false;
		m_timeUp = false;
        m_isBattleFinished = false;
        m_revivePopupActive = false;

        // The pause button stays disabled during the start sequence, and PauseButtonPressed also
        // refuses to pause then.
        m_pauseButton.interactable = !m_root.Gamestate.IsStartSequenceActive;

        m_root.Gamestate.StoppedMusicThisBattle = false;

        m_enemyFactory.SetWaveChangeEvent(OnWaveChange);

        // Removing before adding keeps exactly one subscription, even if a previous battle's
        // handler is still attached.
        m_enemyFactory.OnSpawningFinished -= OnSpawningFinished;
        m_enemyFactory.OnSpawningFinished += OnSpawningFinished;

        m_pauseButtonTimerRoot.SetActive(true);
        EnableGameObjectsForGameMode(m_root.Gamestate.CurrentBattleType == BattleType.PvP ? GameModeType.PvP : GameModeType.PvE);

		string stageId = m_root.Gamestate.CurrentStageId;
		StageBalancingData stage = DIContainer.BalancingProvider.GetBalancingData<StageBalancingData>(stageId);

		// Without stage data no timer starts, scoring does not begin and the end-condition checks
		// stay off.
		if(stage != null)
		{
			m_battleStartTriggered = true;

            if(m_root.Gamestate.CurrentBattleType == BattleType.PvP)
            {
			    // The stage's TimeLimit feeds the timer, which calls OnTimeUp when it runs out.
			    m_pvpCombatTimer.Initialize(stage.TimeLimit, OnTimeUp);
            }
            else
            {
                // Scoring starts only together with the PvE timer, because EndBattle derives the
                // score from this timer's value.
                if (m_combatTimer != null)
                {
                    m_combatTimer.Initialize(stage.TimeLimit, OnTimeUp);
                    m_root.Score.StartScoring(stageId);
                }

                var lootDisplay = m_root.Registry.GetMonoBehaviour<BattleUILootDisplay>();

                // The loot display is optional, and it is initialized only when the stage defines
                // waves, since it receives the wave count.
                if(lootDisplay != null && stage.Waves != null)
                {
                    lootDisplay.Initialize(m_root.Gamestate.CurrentStageLoot, stage.Waves.Count);
                }
            }
        }

        // Registers PauseButtonPressed with the UI stack under Menu_Pause, except during the start
        // sequence, when pausing is refused anyway.
        if (!m_root.Gamestate.IsStartSequenceActive)
        {
            ControllerContainer.UiStack.AddUiStateToStack("Menu_Pause", PauseButtonPressed);
        }
	}

    /// <summary>
    /// Activates each entry whose mode matches and deactivates the rest; for example, in PvP every
    /// PvE-tagged object is hidden.
    /// </summary>
    private void EnableGameObjectsForGameMode(GameModeType gameModeType)
    {
        for(int i = 0; i < m_gameModeDependingGameobjects.Count; i++)
        {
            m_gameModeDependingGameobjects[i].m_GameObject.SetActive(m_gameModeDependingGameobjects[i].m_GameModeType == gameModeType);
        }
    }

	/// <summary>
	/// Runs once, on the frame the hero becomes initialized. The PvP enemy display is filled only
	/// if the enemy factory already has its PvP unit at that moment.
	/// </summary>
	private void InitializeCharacterDisplays()
	{
        if(m_root.Gamestate.CurrentBattleType == BattleType.PvP)
        {
            m_pvpHeroDisplay.SetCharacter(m_coreGameplay.Hero, ControllerContainer.Account.PlayerName);

            if(m_enemyFactory.PvpUnit != null)
            {
                m_pvpEnemyDisplay.SetCharacter(m_enemyFactory.PvpUnit, ControllerContainer.PvPData.LastCharacterBundleData.PlayerName);
            }
        }
        else
        {
            m_heroDisplay.SetCharacter(m_coreGameplay.Hero, null);
        }
	}

	/// <summary>
	/// List.Find returns the first entry configured for the slot, or null when none matches.
	/// </summary>
	private SkillSlotBlind GetSkillButtonBlindForSkillSlot(SkillSlot skillSlot)
	{
		return m_skillSlotBlinds.Find((skillSlotBlind) =>
                {
                    return skillSlotBlind.m_SkillSlot == skillSlot;
                });
	}

	/// <summary>
	/// A slot with no equipped skill is initialized with -1 in place of a name id. The weapon skill
	/// button is initialized only if balancing data exists for the equipped weapon skill. The
	/// ultimate button is always initialized last.
	/// </summary>
	private void InitializeSkillBlinds()
	{
		InventoryData skillData = m_root.Character.GetEquippedSkill(SkillSlot.Slot1);
		GetSkillButtonBlindForSkillSlot(SkillSlot.Slot1).m_SkillButtonBlind.Initialize(SkillSlot.Slot1, skillData != null ? skillData.Name : -1);

		skillData = m_root.Character.GetEquippedSkill(SkillSlot.Slot2);
		GetSkillButtonBlindForSkillSlot(SkillSlot.Slot2).m_SkillButtonBlind.Initialize(SkillSlot.Slot2, skillData != null ? skillData.Name : -1);

		skillData = m_root.Character.GetEquippedSkill(SkillSlot.Slot3);
		GetSkillButtonBlindForSkillSlot(SkillSlot.Slot3).m_SkillButtonBlind.Initialize(SkillSlot.Slot3, skillData != null ? skillData.Name : -1);

        NamesBalancingData weaponSkillData;

        if (DIContainer.BalancingProvider.TryGetBalancingData<NamesBalancingData>(m_root.Character.GetEquippedWeaponSkill(), out weaponSkillData))
        {
            GetSkillButtonBlindForSkillSlot(SkillSlot.WeaponSkill).m_SkillButtonBlind.Initialize(SkillSlot.WeaponSkill, weaponSkillData != null ? weaponSkillData.DatabaseId : -1);
        }

		m_ultimateSkillButtonBlind.Initialize();
	}

	/// <summary>
	/// Unsubscribes itself, so the flag is set at most once per subscription; OnBattleStart
	/// subscribes again for the next battle.
	/// </summary>
	public void OnSpawningFinished()
	{
		m_enemyFactory.OnSpawningFinished -= OnSpawningFinished;
		m_spawningFinished = true;
	}

	private void OnTimeUp()
	{
		m_timeUp = true;
	}

    private bool m_revivePopupActive;

	/// <summary>
	/// The battle ends when hero health is zero or below, when spawning is done and no enemies
	/// remain, or when time is up. During the start sequence the check returns without marking the
	/// battle finished, so it fires again on a later frame after the sequence ends.
	/// </summary>
	private void CheckBattleEndConditions()
	{
        if(m_isBattleFinished)
            return;

        if(m_coreGameplay.Hero.Stats.CurrentHealth <= 0 || ((m_spawningFinished && m_battlefield.EnemyCount == 0) || m_timeUp))
        {
			if(m_root.Gamestate.IsStartSequenceActive)
			{
				return;
			}

            // The finished flag makes later frames return early. The gamestate's wait flag and the
            // cleared pause flag keep progression and pausing stopped while the ending plays out.
            m_isBattleFinished = true;
            m_root.Gamestate.IsWaitingForNextWave = true;
            m_CanBePaused = false;

            // A PvE hero death offers a revive, with UseReviveScroll and EndBattle passed as the
            // popup's callbacks. PvP deaths and all other endings go straight to EndBattle.
            if (m_coreGameplay.Hero.Stats.CurrentHealth <= 0 && !m_battlefield.IsPvP)
            {
                m_animator.SetTrigger("Hide");
                DIContainer.PopupService.DisplayRevivePopup(UseReviveScroll, EndBattle, null, null, false);

                m_revivePopupActive = true;
            }
            else
            {
                EndBattle();
            }
        }
	}

    /// <summary>
    /// Spends one revive item on the local state. It counts the revive for analytics, records the
    /// item as used, decrements its stack, pushes a temporary inventory change and applies each of
    /// the consumable's impacts to the hero. A null package, or one without balancing data, ends
    /// the battle instead.
    /// </summary>
    private void UseReviveScroll(InventoryDataPackage reviveConsumableData)
    {
        if (reviveConsumableData != null && reviveConsumableData.m_ItemBalancingData != null)
        {
            ConsumablesBalancingData consumableData = reviveConsumableData.m_ItemBalancingData as ConsumablesBalancingData;

            if(consumableData == null)
            {
                return;
            }

            ControllerContainer.BattleData.AnalyticsData.UsedReviveAmount++;
            m_menuConsumable.AddToUsedConsumables(reviveConsumableData.m_InventoryData.Id);
            reviveConsumableData.m_InventoryData.Value--;
            m_root.Inventory.GetInventoryContainerByType(InventoryType.Consumable).ApplyTempUpdate(ContentUpdateType.Change, reviveConsumableData.m_InventoryData.Id, reviveConsumableData.m_InventoryData);

            foreach(string skillImpact in consumableData.Impacts)
            {
                m_menuConsumable.TryActivateSkillImpact(new SkillLogicImpact(skillImpact, m_coreGameplay.Hero, m_battlefield, 1), consumableData);
            }

            // Redraws every consumable button so they reflect the decremented stack.
            foreach(ConsumableButtonBlind consumableButton in m_consumableButtons)
            {
                consumableButton.RefreshVisuals();
            }

            // After 1.5 s the HUD is shown again and the end-of-battle flags are reverted, so
            // CheckBattleEndConditions resumes. If the hero's health is still zero or below, the
            // ending is detected again on the next frame.
            m_root.CallDelayed(1.5f, () => 
                {
                    m_animator.SetTrigger("Show");
                    m_root.Gamestate.IsWaitingForNextWave = false;
                    m_CanBePaused = true;
                    m_isBattleFinished = false;
                    m_revivePopupActive = false;
                });
        }
        else
        {
            EndBattle();
        }
    }

	/// <summary>
	/// Back navigation stays blocked until a response handler releases it. Music fades only once
	/// per battle, ambient sound fades to zero, the current wave is marked done and effects are
	/// cleaned up on the hero and on any initialized friend.
	/// </summary>
	private void EndBattle()
	{
        ControllerContainer.UiStack.BlockBackBehaviour = true;

		if(!m_root.Gamestate.StoppedMusicThisBattle)
		{
			m_root.Gamestate.StoppedMusicThisBattle = true;
			m_root.AudioManager.FadeOutAndStopMusic(2.0f);
		}

		m_root.AudioManager.FadeAmbientVolumeOverTime(0.0f);

		SetCurrentWaveDone();

		TrackWaveDoneAnalytics();

		m_coreGameplay.Hero.CleanupEffects();

		if(m_coreGameplay.FriendA.IsInitialized)
		{
			m_coreGameplay.FriendA.CleanupEffects();
		}

		if(m_coreGameplay.FriendB.IsInitialized)
		{
			m_coreGameplay.FriendB.CleanupEffects();
		}

        // The PvE score comes from the scoring service at the PvE timer's value, and PvP always
        // scores 0. The duration uses the timer of the current mode, and the int cast drops the
        // fraction, so 83.7 becomes 83.
        int score = m_root.Gamestate.CurrentBattleType == BattleType.PvP ? 0 : m_root.Score.GetScoring(m_combatTimer.GetTimer());

		ControllerContainer.BattleData.AnalyticsData.StageDuration = (int)(m_root.Gamestate.CurrentBattleType == BattleType.PvP ? m_pvpCombatTimer.GetTimer() : m_combatTimer.GetTimer());

		// Any enemy still on the battlefield, or an expired timer, makes this a loss. Time running
		// out just after the last enemy dies still counts as lost.
		var isBattleLost = m_battlefield.EnemyCount > 0 || m_timeUp;

        // Waits until this GameObject is enabled before starting the coroutine, because Unity
        // cannot start a coroutine on an inactive object.
        m_root.WaitForGameObjectEnabled(gameObject, () =>
                {
                    StartCoroutine(ShowBattleResultDelayed(isBattleLost, score));
                });
	}

	/// <summary>
	/// A victory waits 1 s, then plays cheer animations, the victory camera and the victory
	/// element, and waits 3 s more. A defeat waits 1 s, plays lose animations and waits 1 s more.
	/// Both paths then pop the next UI stack entry and show the result.
	/// </summary>
	private IEnumerator ShowBattleResultDelayed(bool isBattleLost, int score)
	{
		yield return new WaitForSeconds(1.0f);

		m_animator.SetTrigger("Hide");

        if(!isBattleLost)
		{
			m_coreGameplay.Hero.SetAnimatorTrigger("Cheer");

			if(m_coreGameplay.FriendA.IsInitialized)
			{
				m_coreGameplay.FriendA.SetAnimatorTrigger("Cheer");
			}

			if(m_coreGameplay.FriendB.IsInitialized)
			{
				m_coreGameplay.FriendB.SetAnimatorTrigger("Cheer");
			}

			m_root.Registry.GetMonoBehaviour<CameraController>().TriggerCameraAnimation(CamAnimType.Victory);
			m_uiRoot.ShowUIElement("Element_Victory");
			yield return new WaitForSeconds(3.0f);
		}
		else
		{
			m_coreGameplay.Hero.SetAnimatorTrigger("Loose");

			if(m_coreGameplay.FriendA.IsInitialized)
			{
				m_coreGameplay.FriendA.SetAnimatorTrigger("Loose");
			}

			if(m_coreGameplay.FriendB.IsInitialized)
			{
				m_coreGameplay.FriendB.SetAnimatorTrigger("Loose");
			}

			yield return new WaitForSeconds(1.0f);
		}

        ControllerContainer.UiStack.RemoveNextObjectFromStack();
		ShowBattleResultUI(isBattleLost, score);
	}

	/// <summary>
	/// On a win, the previous experience is saved before HandleBattleEnd's response updates the
	/// character data; in PvE the previous level is saved too, together with the score. The camera
	/// controller is disabled afterwards.
	/// </summary>
	public void ShowBattleResultUI(bool isBattleLost, int score)
	{
		BattleEndReason battleEndReason = isBattleLost ? BattleEndReason.Lost : BattleEndReason.Won;

        if(!isBattleLost)
        {
            if(m_root.Gamestate.CurrentBattleType == BattleType.PvP)
            {
                m_pvpResultUi.SaveCurrentExperience();
            }
            else if(m_battleResultUIScene != null)
            {
                m_battleResultUIScene.SavePreviousLevelAndExperience(score);
            }
        }

		HandleBattleEnd(battleEndReason, score, true, null);

		m_root.Registry.GetMonoBehaviour<CameraController>().enabled = false;
	}

    /// <summary>
    /// Clears the healthbars and resets the pause state and time scale to 1, so the result UI runs
    /// at normal speed. It then shows the spinner and sends the PvP or PvE end request; the
    /// matching response handler continues with gotoResult and finishCallback. In PvP without enemy
    /// data it returns with the spinner still showing and the callback never invoked.
    /// </summary>
    public void HandleBattleEnd(BattleEndReason battleEndReason, int score, bool gotoResult, System.Action finishCallback)
    {
        CleanupHealthbars();

        m_Paused = false;
        Time.timeScale = 1.0f;

        m_uiRoot.ShowUIElement("Element_LoadingSpinner");

        BattleAnalyticsData analyticsData = ControllerContainer.BattleData.AnalyticsData;

        if(m_root.Gamestate.CurrentBattleType == BattleType.PvP)
        {
            var enemyCharacterBundleData = ControllerContainer.PvPData.GetCurrentEnemyBundleData();

            if(enemyCharacterBundleData == null)
            {
                return;
            }

            // The won flag is true only for BattleEndReason.Won.
            DIContainer.SACWebClient.PvpEnd((PvpEndResponseDto response) => 
                {
                    OnPvPBattleEndResponse(response, battleEndReason, gotoResult, finishCallback);
                }, m_root.Character.GetCharacterName(), enemyCharacterBundleData.AccountId, enemyCharacterBundleData.Character.CharacterId, (battleEndReason == BattleEndReason.Won), analyticsData.StageDuration, new List<string>(m_root.Character.GetFullCharacterData().EquippedSkills.Values), new List<string>(m_root.Character.GetFullCharacterData().EquippedSpirits.Values), analyticsData.HasUsedAutoBattle);
        }
        else
        {
            // Dungeon battles send the dungeon id as the last argument; other PvE battles send an
            // empty string.
            DIContainer.SACWebClient.BattleEnd((BattleEndResponseDTO response) => 
                {
                    OnBattleEndResponse(response, battleEndReason, gotoResult, finishCallback);
                }, m_root.Gamestate.CurrentStageId, battleEndReason, m_menuConsumable.ConsumablesUsedThisBattle, score, analyticsData.StageDuration, analyticsData.FriendsRefreshed, new List<string>(m_root.Character.GetFullCharacterData().EquippedSkills.Values), new List<string>(m_root.Character.GetFullCharacterData().EquippedSpirits.Values), m_root.Stamina.GetCurrentCurrencyValue(), analyticsData.UsedReviveAmount, analyticsData.HasUsedAutoBattle, m_root.Gamestate.CurrentBattleType == BattleType.Dungeon ? m_root.Gamestate.CurrentDungeonId : string.Empty);
        }
    }

    /// <summary>
    /// Most steps run even when the response is null: the analytics reset, menu music, the stamina
    /// and skill point refetch, hiding the spinner, navigation, releasing back navigation and the
    /// callback. Inventory, milestones, character data and the completion events need a response.
    /// </summary>
    void OnBattleEndResponse(BattleEndResponseDTO response, BattleEndReason battleEndReason, bool gotoResult, System.Action onFinishedCallback)
    {
        ControllerContainer.BattleData.ResetBattleAnalyticsData();
        m_root.AudioManager.PlayFromAsset("Mus_Menu");

        if (response != null)
        {
            List<InventoryData> inventory = response.InventoryBlob != null ? DIContainer.InventoryBlobHelper.ToInventoryList(response.InventoryBlob) : null;

            if (inventory != null)
            {
                DebugLog.Log(this.GetType(), "Inventory with loot count: " + inventory.Count);
                m_root.Inventory.ReceiveInitialUpdate(inventory, true);
            }

            if (battleEndReason == BattleEndReason.Won)
            {
                // The chapter check runs before UpdateCharacterData below, so MapProgress still
                // shows the progress from before this win.
                CheckForCompletedChapter();
            }
            else if (battleEndReason == BattleEndReason.Lost)
            {
                StageBalancingData stage;

                if (DIContainer.BalancingProvider.TryGetBalancingData<StageBalancingData>(m_root.Gamestate.CurrentStageId, out stage))
                {
                    ControllerContainer.UpsightController.SetMilestone(UpsightScope.character_lose_battle, stage.Chapter);

                    // The first-loss milestone starts at easy and is raised for stages of Normal
                    // or Hard difficulty.
                    UpsightScope loseScope = UpsightScope.player_pve_first_loss_easy;

                    if (stage.Difficulty == ChapterDifficulty.Normal)
                    {
                        loseScope = UpsightScope.player_pve_first_loss_medium;
                    }
                    else if (stage.Difficulty == ChapterDifficulty.Hard)
                    {
                        loseScope = UpsightScope.player_pve_first_loss_hard;
                    }

                    ControllerContainer.UpsightController.SetMilestone(loseScope, 0);
                }

                if (battleEndReason == BattleEndReason.Lost)
                {
                    // Dungeon losses are registered under the dungeon id, and all other losses
                    // under the stage id.
                    string lostStageId = m_root.Gamestate.CurrentBattleType == BattleType.Dungeon ? m_root.Gamestate.CurrentDungeonId : m_root.Gamestate.CurrentStageId;
                    ControllerContainer.UpsightController.RegisterStageLoss(lostStageId);
                }
            }

            if (response.Character != null)
            {
                m_root.Character.UpdateCharacterData(response.Character, false);
            }

            if (battleEndReason == BattleEndReason.Won)
            {
                // Uses the gamestate's current difficulty: Easy fires the normal-stage event,
                // Normal the veteran event and Hard the elite event.
                switch (m_root.Gamestate.CurrentDifficulty)
                {
                    case ChapterDifficulty.Easy:
                        {
                            if (ControllerContainer.EventRegistry.OnNormalStageCompleted != null)
                            {
                                ControllerContainer.EventRegistry.OnNormalStageCompleted();
                            }

                            break;
                        }
                    case ChapterDifficulty.Normal:
                        {
                            if (ControllerContainer.EventRegistry.OnVeteranStageCompleted != null)
                            {
                                ControllerContainer.EventRegistry.OnVeteranStageCompleted();
                            }
                            
                            break;
                        }
                    case ChapterDifficulty.Hard:
                        {
                            if (ControllerContainer.EventRegistry.OnEliteStageCompleted != null)
                            {
                                ControllerContainer.EventRegistry.OnEliteStageCompleted();
                            }

                            break;
                        }
                }

                // Fires after the character update above, so the last completed chapter includes
                // this battle's progress.
                if (ControllerContainer.EventRegistry.OnChapterCompleted != null)
                {
                    ControllerContainer.EventRegistry.OnChapterCompleted(m_root.Character.GetLastCompletedChapter());
                }

                FriendController friendController = ControllerContainer.FriendData;

				// Update friends.
				friendController.AddLocalReputationToSelectedAllies();
            }
        }

        m_root.Stamina.FetchUpdateFromCharacter();
        m_root.SkillPoints.FetchUpdateFromCharacter();

        m_root.HideLoadingSpinner();

        if (gotoResult)
        {
            // Clearing the stack first drops the battle's pause entry before the result or defeat
            // state is shown.
            ControllerContainer.UiStack.ClearStack();

            if (battleEndReason == BattleEndReason.Won)
            {
                m_uiRoot.HideUIElement("Element_Victory");
                m_uiRoot.SwitchUiState("Menu_BattleResult");
            }
            else if (battleEndReason == BattleEndReason.Lost)
            {
                m_uiRoot.SwitchUiState("Menu_Defeat");
            }
        }

        // Releases the back navigation blocked in EndBattle, whether or not a response arrived.
        ControllerContainer.UiStack.BlockBackBehaviour = false;

        if (onFinishedCallback != null)
        {
            onFinishedCallback();
        }
    }

    /// <summary>
    /// Inventory and character updates here require a Success result, and analytics are not reset.
    /// The result states are pushed onto the UI stack with their own back handlers instead of
    /// clearing it. Win and loss events fire whatever the response.
    /// </summary>
    void OnPvPBattleEndResponse(PvpEndResponseDto response, BattleEndReason battleEndReason, bool gotoResult, System.Action onFinishedCallback)
    {
        m_root.AudioManager.PlayFromAsset("Mus_Menu");

        if(response != null && response.Result == RESTResultEnum.Success)
        {
            List<InventoryData> inventory = response.InventoryBlob != null ? DIContainer.InventoryBlobHelper.ToInventoryList(response.InventoryBlob) : null;

            if(inventory != null)
            {
                DebugLog.Log(this.GetType(), "Inventory with loot count: " + inventory.Count);
                m_root.Inventory.ReceiveInitialUpdate(inventory, false);
            }

            if(response.Character != null)
            {
                m_root.Character.UpdateCharacterData(response.Character, true);
            }
        }

        m_root.HideLoadingSpinner();

        if(battleEndReason == BattleEndReason.Won)
        {
            if(ControllerContainer.EventRegistry.OnPvPOpponentDefeated != null)
            {
                ControllerContainer.EventRegistry.OnPvPOpponentDefeated();
            }
        }
        else if(battleEndReason == BattleEndReason.Lost)
        {
            ControllerContainer.UpsightController.IncrementPvpLossCounter();
        }

        if(gotoResult)
        {
            if(battleEndReason == BattleEndReason.Won)
            {
                ControllerContainer.UiStack.AddUiStateToStack("Menu_PvPResult", m_pvpResultUi.GoBackToPvPUi);

                m_uiRoot.SwitchUiState("Menu_PvPResult");

                Animator animator = m_uiRoot.GetUIElementForState("Element_Victory").GetComponent<Animator>();

                if(animator != null)
                {
                    // The float cast avoids integer division. A 16:9 screen (about 1.78) gets
                    // PvP2, while 4:3 (1.33) gets PvP1.
                    float ratio = (float)Screen.width / Screen.height;

                    if(ratio < 1.7f)
                    {
                        animator.SetTrigger("PvP1");
                    }
                    else
                    {
                        animator.SetTrigger("PvP2");
                    }
                }
            }
            else if(battleEndReason == BattleEndReason.Lost)
            {
                ControllerContainer.UiStack.AddUiStateToStack("Menu_PvPDefeat", m_pvpDefeatUi.GoBackToPvPUi);
                m_uiRoot.SwitchUiState("Menu_PvPDefeat");
            }
        }

        ControllerContainer.UiStack.BlockBackBehaviour = false;

        if(onFinishedCallback != null)
        {
            onFinishedCallback();
        }
    }

    /// <summary>
    /// Sets the reach-chapter milestone to the next chapter only when the last stage of a chapter
    /// is won for the first time. Stages already in MapProgress, or without balancing data, are
    /// ignored. For example, a first win of chapter 3's last stage reports 4.
    /// </summary>
    void CheckForCompletedChapter()
	{
		string stageId = m_root.Gamestate.CurrentStageId;

        if(m_root.Character.GetFullCharacterData().CharacterStatsData.MapProgress != null && m_root.Character.GetFullCharacterData().CharacterStatsData.MapProgress.ContainsKey(stageId))
        {
            return;
        }

		StageBalancingData stage;

		if(!DIContainer.BalancingProvider.TryGetBalancingData<StageBalancingData>(stageId, out stage))
		{
			return;
		}

		if(!stage.IsLastStageOfChapter)
		{
			return;
		}

		ControllerContainer.UpsightController.SetMilestone(UpsightScope.character_reach_chapter, stage.Chapter + 1);
	}

    /// <summary>
    /// Walks from the last child down, so removing a child does not shift the indices still to be
    /// visited.
    /// </summary>
    public void CleanupHealthbars()
    {
        for(int i = m_healthbarContainer.childCount - 1; i >= 0; i--)
        {
            m_root.ReparentAndDestroy(m_healthbarContainer.GetChild(i).gameObject, 0f);
        }
    }
		
	/// <summary>
	/// Integer values that are not defined SkillSlot members are ignored. The button is marked as
	/// queued only when the slot's cooldown is zero or below and the hero accepts the skill. The
	/// &amp;&amp; short-circuit means a skill on cooldown is never passed to ExecuteHeroSkill.
	/// </summary>
	public void ExecuteSkill(int skillSlotAsInt)
	{
		if(m_IsSkillInputDisabled)
		{
			return;
		}

        if(!System.Enum.IsDefined(typeof(SkillSlot), skillSlotAsInt))
        {
            return;
        }

		SkillSlot skillSlot = (SkillSlot)skillSlotAsInt;

		if((m_coreGameplay.Hero.GetHeroSkillCooldownState(skillSlot) <= 0 && m_coreGameplay.Hero.ExecuteHeroSkill(skillSlot, null)))
		{
            GetSkillButtonBlindForSkillSlot(skillSlot).m_SkillButtonBlind.SetQueued();
		}
	}

	/// <summary>
	/// The activation effect plays on every press that passes the input check, even while the
	/// ultimate is on cooldown. Queueing uses the same cooldown-and-accept test as ExecuteSkill.
	/// </summary>
	public void ExecuteHeroUltimatSkill()
	{
		if(m_IsSkillInputDisabled)
		{
			return;
		}

		m_ultimateSkillButtonBlind.PlayActivationPfxEffect();

		if(m_coreGameplay.Hero.GetHeroSkillCooldownState(SkillSlot.Ultimate) <= 0 && m_coreGameplay.Hero.ExecuteHeroSkill(SkillSlot.Ultimate, null))
		{
			m_ultimateSkillButtonBlind.QueueUlti();
		}
	}

    /// <summary>
    /// Without an indicator nothing is stored. Otherwise the wave numbers are remembered in every
    /// mode, but the indicator is refreshed only outside PvP.
    /// </summary>
    void OnWaveChange(int waveIndex, int maxWaves)
    {
        if(m_waveIndicator == null)
        {
            return;
        }

        m_currentWaveIndex = waveIndex;
        m_maxWaves = maxWaves;

        if(m_root.Gamestate.CurrentBattleType != BattleType.PvP)
        {
            m_waveIndicator.RefreshState(waveIndex, maxWaves, false);
        }
    }

    /// <summary>
    /// Refreshes the indicator with the last reported wave marked as done; EndBattle calls it
    /// before the wave analytics are sent.
    /// </summary>
    public void SetCurrentWaveDone()
    {
        if(m_waveIndicator == null)
        {
            return;
        }

        if(m_root.Gamestate.CurrentBattleType != BattleType.PvP)
        {
            m_waveIndicator.RefreshState(m_currentWaveIndex, m_maxWaves, true);
        }
    }

    /// <summary>
    /// Enabling auto battle also releases any pending WaitForUserInput. The analytics flag stays
    /// true for the rest of the battle once it is set.
    /// </summary>
    public void ToggleAutoBattle(bool isActive)
    {
        m_root.Gamestate.IsAutoBattleActive = isActive;

        WaitForUserInput userInput =  m_root.Registry.GetMonoBehaviour<WaitForUserInput>();

        if(isActive && userInput != null)
        {
            userInput.Continue();
        }

        if(!ControllerContainer.BattleData.AnalyticsData.HasUsedAutoBattle && isActive)
        {
            ControllerContainer.BattleData.AnalyticsData.HasUsedAutoBattle = true;
        }
    }

	/// <summary>
	/// Toggles pause. Pausing fades ambient sound out, stores the time scale, sets it to zero and
	/// shows the pause menu. Resuming restores the stored scale and returns to the combat menu.
	/// Each branch registers this method with the UI stack under Menu_Pause.
	/// </summary>
	public void PauseButtonPressed()
	{
		if(!m_CanBePaused || m_root.Gamestate.IsStartSequenceActive)
		{
			return;
		}

        if(!m_Paused)
        {
            m_root.AudioManager.FadeAmbientVolumeOverTime(0.0f);

            m_oldTimeScale = Time.timeScale;
            Time.timeScale = 0f;
            m_Paused = true;

            if(m_uiRoot != null)
            {
                m_uiRoot.SwitchUiState("Menu_Pause");
            }

            ControllerContainer.UiStack.AddUiStateToStack("Menu_Pause", PauseButtonPressed);
        }
        else
        {
            m_root.AudioManager.FadeAmbientVolumeOverTime(1.0f);

            Time.timeScale = m_oldTimeScale;
            m_Paused = false;

            if(m_uiRoot != null)
            {
                m_uiRoot.SwitchUiState("Menu_Combat");
            }

            // Removing before adding keeps a single listener per consumable across repeated pause
            // cycles. The listeners restart the cooldowns once the UI child has finished being
            // added.
            m_uiChild.AddFinished.RemoveListener(RestartFirstConsumableCooldown);
            m_uiChild.AddFinished.AddListener(RestartFirstConsumableCooldown);

            m_uiChild.AddFinished.RemoveListener(RestartSecondConsumableCooldown);
            m_uiChild.AddFinished.AddListener(RestartSecondConsumableCooldown);

            ControllerContainer.UiStack.AddUiStateToStack("Menu_Pause", PauseButtonPressed);
        }
	}

    /// <summary>
    /// If the button at index is still on cooldown, its cooldown coroutine restarts and its
    /// listener detaches. An out-of-range index or an idle button leaves the listener attached, so
    /// it runs again on the next AddFinished.
    /// </summary>
    private void RestartConsumableCooldown(int index)
    {
        if(index >= m_consumableButtons.Count || !m_consumableButtons[index].IsOnCooldown())
        {
            return;
        }

        StartCoroutine(m_consumableButtons[index].RunCooldownCoroutine());

        if(index == 0)
        {
            m_uiChild.AddFinished.RemoveListener(RestartFirstConsumableCooldown);
        }
        else if(index == 1)
        {
            m_uiChild.AddFinished.RemoveListener(RestartSecondConsumableCooldown);
        }
    }

    private void RestartFirstConsumableCooldown()
    {
        RestartConsumableCooldown(0);
    }

    private void RestartSecondConsumableCooldown()
    {
        RestartConsumableCooldown(1);
    }

    /// <summary>
    /// Restarts the cooldown coroutine for every button still on cooldown, without touching the
    /// AddFinished listeners.
    /// </summary>
    public void RestartAllConsumableCooldowns()
    {
        foreach(ConsumableButtonBlind consumable in m_consumableButtons)
        {
            if(consumable.IsOnCooldown())
            {
                StartCoroutine(consumable.RunCooldownCoroutine());
            }
        }
    }

	/// <summary>
	/// Event names count waves from 1, so wave index 0 logs Wave1Done. The FirstBattle tutorial
	/// takes precedence over the intro sequence, and other battles log nothing.
	/// </summary>
	public void TrackWaveDoneAnalytics()
	{
		TutorialController tutorial = m_root.Registry.GetMonoBehaviour<TutorialController>();

		if(tutorial != null && tutorial.IsTutorialActive && tutorial.CurrentTutorialSequence.m_SequenceName.Equals("FirstBattle"))
		{
			DIContainer.GetAnalyticsSystem().LogEventWithParameters(string.Format("Tutorial_FirstBattle_Wave{0}Done", m_currentWaveIndex+1), DIContainer.AnalyticsHelper.GetStandardPayload(), false);
		}
		else if(m_tutorialIntroController != null && m_tutorialIntroController.m_IsTutorialIntroSequenceActive)
		{
			DIContainer.GetAnalyticsSystem().LogEventWithParameters(string.Format("Tutorial_IntroSequence_Wave{0}Done", m_currentWaveIndex+1), DIContainer.AnalyticsHelper.GetStandardPayload(), false);
		}
	}

    /// <summary>
    /// Pairs a skill slot with its button in the inspector; GetSkillButtonBlindForSkillSlot
    /// searches these pairs.
    /// </summary>
    [System.Serializable]
    private class SkillSlotBlind
    {
        public SAC.Shared.Enums.SkillSlot m_SkillSlot;
        public SkillButtonBlind m_SkillButtonBlind;
    }

	/// <summary>
	/// Pairs a GameObject with the game mode it belongs to, read by EnableGameObjectsForGameMode.
	/// </summary>
	[System.Serializable]
	private class GameModeDependingGameobject
	{
        public GameModeType m_GameModeType;
        public GameObject m_GameObject;
	}
}
