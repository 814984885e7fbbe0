/*
 * Drives the screen shown before a stage or dungeon battle. A stage id arrives through Init (with
 * parameters) or SetStageId (without them), InitializeScreen loads its StageBalancingData, and one
 * frame later SetupUiElements fills the stage info, enemy and loot previews, ally selection and
 * blitz buttons. StartBattle checks tries, stamina and inventory space, then sends a battle start
 * request. On a successful response the flow runs OnBattleStartResponse, StartBattleScene,
 * PreloadBattleEffects, LoadBattleScene and finally OnLoadingBattlefieldFinished, which spawns
 * enemies and characters. m_sceneParameters is the shared switch between dungeon and normal stage
 * behaviour, and m_stageBalancing must be loaded before any setup or start method runs.
 */
using Chimera.UI;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using SAC.Shared.Services.UnitAttributeSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ObjectiveType = SAC.Shared.Enums.ObjectiveType;
using RuntimePlatform = UnityEngine.RuntimePlatform;
using TimeSpan = System.TimeSpan;

public class BattlePreparationUIScene : BaseUIScene {

	/// <summary>
	/// Only an instance of this type is accepted by Init; any other parameter object makes Init
	/// return without touching the screen. DungeonId, Difficulty and DungeonChances are read only
	/// when IsDungeonStage is true.
	/// </summary>
	public class BpsUiSceneParameters : IUiSceneParameters {
		public string NextUiScene { get; set; }
		public string PreviousScene { get; set; }

		public string StageId {
			get; set;
		}

		public int DungeonChances {
			get; set;
		}

		public int Difficulty {
			get; set;
		}

		public bool IsDungeonStage {
			get; set;
		}

		public string DungeonId {
			get; set;
		}
	}

	[SerializeField] CharacterSelection m_characterSelection;

	public CharacterSelection CharacterSelection { get { return m_characterSelection; } }

	/// <summary>
	/// Built by InitilizeBattleSetupData in the order ally one, hero, ally two, where ally entries
	/// may be null, and handed to Battlefield.InitializeCharacters after the battle scene loads.
	/// </summary>
	private List<CharacterSetupElement> m_characterSetup;

	[SerializeField] private Animator m_contentAnimator;

	[Header("Stage Infos")]
	[SerializeField] TextMeshProUGUI m_stageName;
	[SerializeField] TextMeshProUGUI m_objectiveText;
	[SerializeField] TextMeshProUGUI m_costText;
	[SerializeField] TextMeshProUGUI m_chancesText;
	[SerializeField] Image m_difficultyIcon;
	[SerializeField] List<Image> m_scoreStars;
	[SerializeField] TextMeshProUGUI m_threeStarTime;
	[SerializeField] private GameObject m_threeStarTimeIcon;

	[Header("Loot Infos")]
	[SerializeField] GameObject m_lootGroup;
	[SerializeField] List<GameObject> m_lootIconPrefabs;
	[SerializeField] GameObject m_lootIconPrefab;

	[Header("Enemy Infos")]
	[SerializeField] GameObject m_enemyGroup;
	[SerializeField] List<GameObject> m_enemyIconPrefabs;
	[SerializeField] TextMeshProUGUI m_txtEnemyCombatPower;

	[Header("Blitz Battle")]
	[SerializeField] GameObject m_blitzBattleRoot;
	[SerializeField] GameObject[] m_blitzBattleTextUiElements;
	[SerializeField] BlitzBattleButtonUiElement[] m_blitzBattleButtonUiElements;
	[SerializeField] TextMeshProUGUI m_blitzBattleTicketAmountText;
	[SerializeField] TextMeshProUGUI m_blitzBattleDisabledText;

	[Header("Events")]
	[SerializeField] GameObject m_speechBubbleRoot;
	[SerializeField] TextMeshProUGUI m_eventText;

	[Header("Tutorial")]
	[SerializeField] private List<GameObject> m_disableInTutorial;

	/// <summary>
	/// ObjectiveType values missing from this map produce a null suffix in GetStageObjectiveText,
	/// so the lookup key becomes just the bare prefix.
	/// </summary>
	private Dictionary<ObjectiveType, string> m_stageObjectiveLocaIdents =
		new Dictionary<ObjectiveType, string> {
			{ ObjectiveType.DefeatEnemies, "defeat_all_enemies" },
			{ ObjectiveType.None, "no_objective" }
		};
	private const string HeaderLocaIdentPrefix = "menu_dungeon_header_";

	/// <summary>
	/// Null after SetStageId or after Init received a foreign parameter type; a null value makes
	/// IsDungeonStageSelected false and makes CloseUi fall back to the world map.
	/// </summary>
	private BpsUiSceneParameters m_sceneParameters;

	private string m_stageId = string.Empty;
	private SpriteAssignment m_spriteAssignment { get { return m_root.SpriteAssignment; } }
	/// <summary>
	/// These lookups hit the registry on every access rather than caching, and they can return null
	/// when nothing is registered, which is why several callers check first.
	/// </summary>
	private CharacterSlotHandler m_characterSlotHandler { get { return m_root.Registry.GetMonoBehaviour<CharacterSlotHandler>(); } }
	private ResourcesUIElement m_resourcesUiElement { get { return m_root.Registry.GetMonoBehaviour<ResourcesUIElement>(); } }
	private LoadingUIScene m_loadingScreen { get { return m_root.Registry.GetMonoBehaviour<LoadingUIScene>(); } }
	private TutorialController m_tutorialController { get { return m_root.Registry.GetMonoBehaviour<TutorialController>(); } }

	private LootController m_lootController;

	private StageBalancingData m_stageBalancing;

	/// <summary>
	/// Stars earned on this stage at the current difficulty, or 0 without a character; it fills the
	/// star icons and enables blitz battles only when it equals 3.
	/// </summary>
	private int m_currentStageScore = 0;
	private int m_staminaCost;
	public int StaminaCost { get { return m_staminaCost; } }

	/// <summary>
	/// Registers the scene so other components can fetch it from the registry. It also hooks
	/// ShowCharacters so the character models are reparented each time the screen starts being
	/// added.
	/// </summary>
	protected override void Awake() {
		base.Awake();

		if (m_root != null) {
			m_root.Registry.AddMonoBehaviour(this);
		}
		m_uiChild.AddStarted.AddListener(ShowCharacters);
	}

	public override void Init(IUiSceneParameters initParameters) {
		m_sceneParameters = initParameters as BpsUiSceneParameters;
		if (m_sceneParameters == null)
			return;
		m_stageId = m_sceneParameters.StageId;
		InitializeScreen(true);
	}

	/// <summary>
	/// Returns to the scene recorded in the parameters, or to the world map when the screen was
	/// opened through SetStageId.
	/// </summary>
	public override void CloseUi() {
		if (m_sceneParameters == null) {
			GoBackToWorldMap();
			return;
		}
		m_uiRoot.SwitchUiState(m_sceneParameters.PreviousScene);
	}

	/// <summary>
	/// Clearing m_sceneParameters here forces normal stage behaviour, so a previous dungeon context
	/// cannot leak into this stage.
	/// </summary>
	public void SetStageId(string stageId, bool unloadWorldMapTileTextures = false) {
		m_sceneParameters = null;
		m_stageId = stageId;
		InitializeScreen(unloadWorldMapTileTextures);
	}

	private void ShowCharacters() {
		if (m_characterSlotHandler != null) {
			m_characterSlotHandler.SetSetupActive(ScreenType.BattlePreparation, true);
			m_characterSlotHandler.ReparentCharacter(CharacterType.Hero, ScreenType.BattlePreparation, false);
			m_characterSlotHandler.ReparentCharacter(CharacterType.FriendA, ScreenType.BattlePreparation, false);
			m_characterSlotHandler.ReparentCharacter(CharacterType.FriendB, ScreenType.BattlePreparation, false);
		}
	}

	/// <summary>
	/// Removes itself first, so one registration on AddFinished shows the popup only once.
	/// </summary>
	private void DisplayStaminaRefreshPopup() {
		m_uiChild.AddFinished.RemoveListener(DisplayStaminaRefreshPopup);

		DIContainer.PopupService.DisplayRefreshPopup(
			RefreshPopupUIScene.RefreshPopupType.Stamina,
			"Menu_BattlePreparation");
	}

	/// <summary>
	/// Passes InitializeObjectiveCostAndTries as the callback so the tries text is refreshed after
	/// a refill. Like the stamina variant, it unregisters itself before showing the popup.
	/// </summary>
	private void DisplayChanceRefreshPopup() {
		m_uiChild.AddFinished.RemoveListener(DisplayChanceRefreshPopup);

		DIContainer.PopupService.DisplayRefreshPopup(
			RefreshPopupUIScene.RefreshPopupType.LimitedStageTries,
			"Menu_BattlePreparation", InitializeObjectiveCostAndTries);
	}

	/// <summary>
	/// Checks run in order and stop at the first failure: daily tries (skipped for tutorial
	/// stages), then stamina, then inventory room for MaxNumberOfChest times battleCount slots,
	/// e.g. 2 chests and 3 battles need 6 slots. A failed check shows its popup at once and also
	/// queues it on AddFinished. A passing check drops any queued popup of its kind.
	/// </summary>
	public bool AreBattleStartRequirementsFulfilled(int battleCount = 1) {
		if (m_stageBalancing.Difficulty != ChapterDifficulty.TUTORIAL && ControllerContainer.StageData.GetStageTriesLeftForToday(m_stageBalancing) < battleCount) {
			DisplayChanceRefreshPopup();
			m_uiChild.AddFinished.AddListener(DisplayChanceRefreshPopup);
			return false;
		} else {
			m_uiChild.AddFinished.RemoveListener(DisplayChanceRefreshPopup);
		}

		if (!PlayerGotEnoughStamina(battleCount)) {
			DisplayStaminaRefreshPopup();
			m_uiChild.AddFinished.AddListener(DisplayStaminaRefreshPopup);
			return false;
		} else {
			m_uiChild.AddFinished.RemoveListener(DisplayStaminaRefreshPopup);
		}

		var hasEnoughInventoryCapacity = ControllerContainer.InventoryData.HasCharacterEnoughInventoryCapacity(m_stageBalancing.MaxNumberOfChest * battleCount, "Menu_BattlePreparation");
		return hasEnoughInventoryCapacity;
	}

	/// <summary>
	/// Returns 0 when there is no variable chest. Otherwise it gathers the variable chest keys plus
	/// the fixed chest names and asks the loot service for the possible loot. It counts stackable
	/// items not yet owned, but a single non-stackable item switches the result to
	/// MaxNumberOfChest. Example: stackable A unowned and stackable B owned gives 1; adding a
	/// non-stackable C gives MaxNumberOfChest.
	/// </summary>
	private int GetRequiredInventorySpace(StageBalancingData stageBalancing) {
		if (stageBalancing.VariableChest == null) {
			return 0;
		}

		int requiredInventorySpace = 0;
		bool maxLootCanBeStackable = false;

		// finds how many inventory spaces the loot needs retrieving all already looted and potential loot combinations
		var inventoryData =
			m_root.Character.GetFullCharacterData();
		var lootedInventory =
			m_root.Character.GetFullCharacterData().Inventory;
		var stageLootingList = stageBalancing.VariableChest == null
			? new List<string>()
			: new List<string>(stageBalancing.VariableChest.Keys);
		stageLootingList.AddRange(stageBalancing.FixedChest ?? new List<string>());
		var lootFromStage =
			DIContainer.LootService.GetLootFromChests(stageLootingList, inventoryData,
				lootedInventory);
		var inventoryDataFromLootBalancingData =
			DIContainer.LootService.GetInventoryDataFromLootBalancingData(lootFromStage, 1);
		foreach (var loot in inventoryDataFromLootBalancingData) {
			if (loot.IsStackable()) {
				// if the loot does not exist in the inventory add it to the required space
				if (lootedInventory.Find(item => item.Name == loot.Name) == null)
					requiredInventorySpace++;
				continue;
			}

			// if the loot cannot stack one extra space is needed per battle
			maxLootCanBeStackable = true;
			break;
		}
		return maxLootCanBeStackable ? stageBalancing.MaxNumberOfChest : requiredInventorySpace;
	}

	/// <summary>
	/// Clears the auto battle flag before the checks, so a failed check also leaves it off. The
	/// dungeon id is sent only for dungeon stages; normal stages send an empty string.
	/// </summary>
	public void StartBattle() {
		m_root.Gamestate.IsAutoBattleActive = false;
		if (!AreBattleStartRequirementsFulfilled()) return;
		if (m_uiRoot != null) m_uiRoot.ShowUIElement("Element_LoadingSpinner");

		DIContainer.SACWebClient.BattleStart(OnBattleStartResponse, 
			m_root.Character.GetCharacterName(),
			m_stageId,
			m_stageBalancing.Difficulty,
			m_root.Gamestate.SelectedFriendIds, 0, IsDungeonStageSelected()
				? m_sceneParameters.DungeonId
				: string.Empty);
	}

	/// <summary>
	/// Music, the stamina refresh and hiding the spinner happen whatever the result; a failed
	/// result only opens the refresh popup state.
	/// </summary>
	private void OnBattleStartResponse(BattleStartResponseDTO response) {
		m_root.AudioManager.PlayFromAsset("Mus_Battle");
		m_root.Stamina.FetchUpdateFromCharacter();
		m_root.HideLoadingSpinner();

		if (response.Result != RESTResultEnum.Success) {
			if (m_uiRoot != null) m_uiRoot.AddUiState("Popup_Refresh");
			return;
		}

		// Back navigation stays blocked until the final loading action in StartBattleScene lifts
		// it again.
		ControllerContainer.UiStack.BlockBackBehaviour = true;

		var stageLootInventory = response.StageLootInventoryBlob != null ? DIContainer.InventoryBlobHelper.ToInventoryList(response.StageLootInventoryBlob) : new List<InventoryData>();
		// Each selected ally who is a friend adds one reputation entry to the stage loot. A null
		// or non-friend ally adds nothing, and non-friends are dropped from the suggestions.
		foreach (var friend in m_root.Gamestate.SelectedAllies) {
			if (friend == null) continue;
			if (friend.FriendStatus == FriendStatus.Friend) {
				var balancingData = DIContainer.BalancingProvider.GetFriendsBalancingData(friend.Reputation);
				friend.LastUsedCharacterTimestamp = DIContainer.TimingService.GetCurrentTimestamp();
				// Without friend balancing data the gain is 1; otherwise a GamecenterId that is
				// not empty selects the Game Center increase over the regular one.
				var increase = balancingData == null ? 1 : !string.IsNullOrEmpty(friend.GamecenterId) ? balancingData.GamecenterReputationBattleIncrease : balancingData.ReputationBattleIncrease;
				var friendReputationData = new InventoryData {
					Name = DIContainer.BalancingProvider.NameIdToDatabaseId("FriendshipReputation"),
					Id = friend.CharacterBundle.AccountId,
					Subtype = (int)InventorySubType.CharacterReputation,
					Type = (int)DIContainer.InventoryHelper.GetInventoryTypeFromInventorySubType(InventorySubType.CharacterReputation),
					Value = balancingData != null ? increase : 1
				};
				stageLootInventory.Add(friendReputationData);
			} else {
				ControllerContainer.FriendData.RemoveSuggestedFriend(friend);
			}
		}

		m_root.Gamestate.CurrentStageLoot = stageLootInventory;
		StartBattleScene();
	}

	/// <summary>
	/// The battle type is set before loading because PreloadBattleEffects later reads it. The last
	/// callback fades ambient audio back in and releases the back-button block set in
	/// OnBattleStartResponse.
	/// </summary>
	private void StartBattleScene() {
		m_root.Gamestate.CurrentBattleType = IsDungeonStageSelected() ? BattleType.Dungeon : BattleType.Stage;
		m_root.Gamestate.IsBossFightRunning = false;
		m_loadingScreen.SetLoadingActions(m_root.AudioManager.MuteAmbient, () => {
			StartCoroutine(PreloadBattleEffects());
		},
		null,
		() => {
			m_root.AudioManager.FadeAmbientVolumeOverTime(1f);
			ControllerContainer.UiStack.BlockBackBehaviour = false;
		}, true, IsDungeonStageSelected() ? LoadingScreenType.Dungeon : LoadingScreenType.Battle);
	}

	/// <summary>
	/// Effects are preloaded only on iPhone and Android builds, and the UI switch waits for that to
	/// finish. Inside the switch callback the setup is built before HideCharacters and
	/// RemoveUiState, because it still reads the current ally selection.
	/// </summary>
	private IEnumerator PreloadBattleEffects() {
		var characters = new List<string>() { m_root.Character.GetCharacterName() };
		characters.AddRange(m_root.Gamestate.SelectedFriendIds.Values);
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
			yield return StartCoroutine(DIContainer.FxPreloader.PreloadEffects(characters, m_root.Gamestate.CurrentStageId));
		m_root.SACUiLoader.SwitchUiMainState(UIMainState.Battle, () => {
			InitilizeBattleSetupData();
			HideCharacters();
			m_uiRoot.RemoveUiState();
			m_resourcesUiElement.HideUIElement();
			LoadBattleScene();
		}, m_root.Gamestate.CurrentBattleType == BattleType.Dungeon);
	}

	/// <summary>
	/// Always adds three entries, so Battlefield receives fixed slot positions even when an ally
	/// slot is empty and its entry is null.
	/// </summary>
	private void InitilizeBattleSetupData() {
		m_characterSetup = new List<CharacterSetupElement>();
		//Ally 1
		var selectedCharacterAlly1 = m_characterSelection.GetCurrentlySelectedAlly(0);
		var selectedCharacterAlly2 = m_characterSelection.GetCurrentlySelectedAlly(1);

		m_characterSetup.Add(selectedCharacterAlly1);

		//Hero
		m_characterSetup.Add(new CharacterSetupElement(
			m_root.Character.GetCharacterName(),
			m_root.Character.GetCurrentLevel(),
			m_root.Character.GetFullCharacterData().EquippedItems,
			m_root.Character.GetFullCharacterData().EquippedSkills,
			m_root.Character.GetFullCharacterData().EquippedSpirits,
			m_root.Inventory.GetAllDataUnsorted()));

		//Ally2
		m_characterSetup.Add(selectedCharacterAlly2);

		// OnTakeAllyToBattle fires only when at least one ally slot is filled, and only if
		// something is subscribed.
		if (selectedCharacterAlly1 != null || selectedCharacterAlly2 != null) {
			if (ControllerContainer.EventRegistry.OnTakeAllyToBattle != null) {
				ControllerContainer.EventRegistry.OnTakeAllyToBattle();
			}
		}
	}

	private void HideCharacters() {
		if (m_characterSlotHandler != null) {
			m_characterSlotHandler.SetSetupActive(ScreenType.BattlePreparation, false);
		}
	}

	public void LoadBattleScene() {
		m_root.SceneLoader.LoadScene("Battleground", OnLoadingBattlefieldFinished, false);
	}

	/// <summary>
	/// Exits if the root is gone by the time loading finishes. Enemies are generated from the stage
	/// id before the characters are placed.
	/// </summary>
	private void OnLoadingBattlefieldFinished() {
		if (m_root == null) return;

		var enemyFactory = m_root.Registry.GetMonoBehaviour<EnemyFactory>();
		enemyFactory.GenerateEnemySetup(m_stageId);

		var battlefield = m_root.Registry.GetMonoBehaviour<Battlefield>();
		battlefield.InitializeCharacters(m_characterSetup);

		if (m_loadingScreen != null) {
			m_loadingScreen.HideLoadingScreen();
		}

		// wait 1 seconds for screen to fade in before combat ui display
		m_root.CallDelayed(1f, () => {
			m_uiRoot.AddUiState("Menu_Combat");
		});
	}

	/// <summary>
	/// Drops both queued refresh popups so they cannot appear after leaving this screen.
	/// </summary>
	public void GoBackToWorldMap() {
		m_root.SACUiLoader.SwitchToWorldMap(false, true);

		m_uiChild.AddFinished.RemoveListener(DisplayStaminaRefreshPopup);
		m_uiChild.AddFinished.RemoveListener(DisplayChanceRefreshPopup);
	}

	/// <summary>
	/// Friend selection is cleared even when the balancing lookup fails. On failure the method logs
	/// and returns, which leaves m_stageBalancing unset and skips all UI setup.
	/// </summary>
	private void InitializeScreen(bool unloadWorldMapTileTextures) {
		m_root.Gamestate.ClearSelectedFriends();
		if (!DIContainer.BalancingProvider.TryGetBalancingData<StageBalancingData>(m_stageId, out m_stageBalancing)) {
			DebugLog.Error(GetType(), "Couldn't find StageBalancingData for stage id: " + m_stageId);
			return;
		}
		m_root.Gamestate.CurrentStageId = m_stageId;
		m_currentStageScore = m_root.Character != null ? m_root.Character.GetStageScore(m_stageId, m_root.Gamestate.CurrentDifficulty) : 0;

		// wait a frame to initialize screen since the dungeon selection scene might not be closed yet
		m_root.CallDelayed(new WaitForEndOfFrame(), () => {
			SetupUiElements(unloadWorldMapTileTextures);
		});
	}

	public void SetupUiElements(bool unloadWorldMapTileTextures) {
		m_objectiveText.text = GetStageObjectiveText(m_stageBalancing.Objective);

		var worldMap = m_root.Registry.GetMonoBehaviour<WorldMapUIScene>();
		if (unloadWorldMapTileTextures && worldMap != null) {
			m_uiChild.AddFinished.AddListener(() => {
				m_uiChild.AddFinished.RemoveListener(worldMap.UnloadMapTileTextures);
			});
		}

		InitializeStageStars();
		InitializeEventElements();
		InitializeStageName();
		InitializeObjectiveCostAndTries();
		m_root.CallDelayed(new WaitForEndOfFrame(), DisplayEnemyPreviews);
		UpdateDifficultyIcon();
		DisplayLootPreview();

		m_characterSelection.ClearSelectedAllies();
		m_characterSelection.Initialize(m_stageBalancing);

		InitializeBlitzBattleButtons();

		// These objects stay hidden while a tutorial is running.
		for (int i = 0; i < m_disableInTutorial.Count; i++) {
			m_disableInTutorial[i].SetActive(!m_tutorialController.IsTutorialActive);
		}
	}

	/// <summary>
	/// Entry 3 of ScoreForTime holds the three-star time in seconds, shown as minutes:seconds; 95
	/// gives "1:35". Only the minutes and seconds parts are shown, so 3725 seconds reads "2:05".
	/// With no entry for 3, both the time text and its icon are hidden.
	/// </summary>
	private void InitializeStageStars() {
		if (m_threeStarTime == null) {
			return;
		}
		
		float threeStarScore;
		if (m_stageBalancing.ScoreForTime.TryGetValue(3, out threeStarScore)) {
			m_threeStarTime.gameObject.SetActive(true);
			m_threeStarTimeIcon.gameObject.SetActive(true);

			TimeSpan t = new TimeSpan(0, 0, (int)threeStarScore);
			m_threeStarTime.text = string.Format("{0}:{1:00}", t.Minutes, t.Seconds);
		} else {
			m_threeStarTime.gameObject.SetActive(false);
			m_threeStarTimeIcon.gameObject.SetActive(false);
		}

		// Star i is filled when i is below the score; a score of 2 with three stars shows filled,
		// filled, empty. A sprite that is not found leaves the star unchanged.
		for (var i = 0; i < m_scoreStars.Count; i++) {
			var scoreStar = m_scoreStars[i];
			Sprite starSprite;
			if (m_spriteAssignment.TryGetSprite(i < m_currentStageScore ? "Icon_Star" : "Icon_Star_Empty", out starSprite)) {
				scoreStar.sprite = starSprite;
			}
		}
	}

	/// <summary>
	/// Dungeons hide the speech bubble. Normal stages show the headline of the first active blitz
	/// event of the day, or a default text when no event is active.
	/// </summary>
	private void InitializeEventElements() {
		m_speechBubbleRoot.SetActive(!IsDungeonStageSelected());

		if (IsDungeonStageSelected()) {
			return;
		}

		var activeEvents = DIContainer.EventHelper.GetActiveEventBalancingDataForADay(m_root.Character.GetFullCharacterData(), m_root.Inventory.GetAllDataUnsorted(), EventType.Blitz, 0);
		if (m_eventText != null)
			m_eventText.text = DIContainer.LocaService.Tr(activeEvents.Count > 0 ? activeEvents[0].Headline : "ui_menu_battlepreparation_txt_eventdefault");
	}

	/// <summary>
	/// The ticket count is 0 when the player owns no blitz tickets. Buttons appear, and are
	/// initialised, only for stages completed with three stars; otherwise the disabled text is
	/// shown instead.
	/// </summary>
	public void InitializeBlitzBattleButtons() {
		m_blitzBattleRoot.SetActive(!IsDungeonStageSelected());

		if (IsDungeonStageSelected()) {
			return;
		}

		var blitzbattleTicketAmount = 0;
		var ticketData = m_root.Inventory.GetStackableInventoryDataBySubType(InventorySubType.BlitzbattleTicket);
		if (ticketData != null)
			blitzbattleTicketAmount = ticketData.Value;

		m_blitzBattleTicketAmountText.text = DIContainer.FormattingHelper.FormatNumberToDK(blitzbattleTicketAmount);

		var enableBlitzBattleButtons = m_currentStageScore == 3;

		foreach (var blitzBattleElement in m_blitzBattleTextUiElements) {
			blitzBattleElement.SetActive(enableBlitzBattleButtons);
		}

		foreach (var blitzBattleRoot in m_blitzBattleButtonUiElements) {
			blitzBattleRoot.gameObject.SetActive(enableBlitzBattleButtons);
		}
		m_blitzBattleDisabledText.gameObject.SetActive(!enableBlitzBattleButtons);

		if (enableBlitzBattleButtons) {
			foreach (var blitzBattleButton in m_blitzBattleButtonUiElements) {
				blitzBattleButton.Initialize(m_stageBalancing);
			}
		}
	}

	public void ToggleUiDisplay(bool display) {
		if (m_contentAnimator != null) {
			m_contentAnimator.SetTrigger(display ? "Show" : "Hide");
		}
	}

	/// <summary>
	/// The loot controller is created on first use and reused afterwards. The best loot is picked
	/// now, and its icons are built at the end of the frame.
	/// </summary>
	void DisplayLootPreview() {
		if (m_lootController == null) {
			m_lootController = new LootController();
		}

		var fourBestLootData = m_lootController.GetFourBestLoot(m_stageId, m_root.Inventory.GetAllDataUnsorted());
		m_root.CallDelayed(new WaitForEndOfFrame(), () => {
			InitializeLootPrefabs(fourBestLootData, m_lootGroup, 4);
		});
	}

	/// <summary>
	/// Clears the old icons, then fills exactly iconsToShow slots: one loot icon per available
	/// entry, and a placeholder from the first m_lootIconPrefabs entry for the rest. With 2 loot
	/// entries and 4 slots you get 2 icons and 2 placeholders. Entries beyond iconsToShow are
	/// ignored, and placeholders are skipped when that list is empty.
	/// </summary>
	void InitializeLootPrefabs(List<InventoryData> lootData, GameObject lootParent, int iconsToShow) {
		var children = new List<GameObject>();
		foreach (Transform child in lootParent.transform) children.Add(child.gameObject);
		for (int i = 0; i < children.Count; i++) {
			m_root.ReparentAndDestroy(children[i]);
		}

		for (int i = 0; i < iconsToShow; ++i) {
			GameObject prefabToSet = null;
			if (i > lootData.Count - 1) {
				if (m_lootIconPrefabs.Count > 0) {
					prefabToSet = Instantiate(m_lootIconPrefabs[0]);
				}
			} else {
				prefabToSet = Instantiate(m_lootIconPrefab);

				var inventoryBlind = prefabToSet.GetComponent<InventoryBlind>();
				inventoryBlind.Initialize(lootData[i]);
			}

			if (prefabToSet != null) {
				prefabToSet.transform.SetParent(lootParent.transform);
				prefabToSet.transform.localScale = Vector3.one;
			}
		}
	}

	/// <summary>
	/// Dungeons build the name from the header prefix plus the lower-cased dungeon id, followed by
	/// the roman numeral text for the difficulty. Stages use their LocaId when set, otherwise the
	/// stage data's localized name.
	/// </summary>
	void InitializeStageName() {
		string stageName;
		if (IsDungeonStageSelected()) {
			stageName = DIContainer.LocaService.Tr(HeaderLocaIdentPrefix + m_sceneParameters.DungeonId.ToLower()) + " " + DIContainer.LocaService.Tr("generic_romannumber_" + m_sceneParameters.Difficulty);
		} else {
			stageName = !string.IsNullOrEmpty(m_stageBalancing.LocaId) ?
			DIContainer.LocaService.Tr(m_stageBalancing.LocaId) : 
			ControllerContainer.StageData.GetLocalizedStageName(m_stageBalancing);
		}
		m_stageName.text = stageName;
	}

	/// <summary>
	/// Shows the average combat power using integer division, skipping null entries; 100, 250 and
	/// 81 give 431/3 = 143, and no enemies give 0. Then it rebuilds four slots, using prefab index
	/// 1 for an enemy and index 0 for an empty slot.
	/// </summary>
	private void DisplayEnemyPreviews() {
		var previewEnemyList = new List<EnemyData>(GetPreviewEnemyList(m_stageId));

		int sum = 0;
		int cntEnemies = 0;
		foreach (var enemyData in previewEnemyList) {
			if (enemyData == null) {
				continue;
			}
			sum += enemyData.GetCombatPower();
			cntEnemies++;
		}
		if (cntEnemies > 0) {
			// calculate da average
			sum = (int)(sum / cntEnemies);
		}

        if (m_txtEnemyCombatPower != null) {
			m_txtEnemyCombatPower.text = string.Format(DIContainer.LocaService.Tr("menu_battlepreparation_txt_enemycp"), sum);
        }

		var children = new List<GameObject>();
		foreach (Transform child in m_enemyGroup.transform) children.Add(child.gameObject);
		for (int i = 0; i < children.Count; i++) {
			m_root.ReparentAndDestroy(children[i]);
		}

		for (var i = 0; i < 4; ++i) {
			GameObject enemyGameObject = null;
			if (i > previewEnemyList.Count - 1) {
				if (m_enemyIconPrefabs.Count > 0) {
					enemyGameObject = Instantiate<GameObject>(m_enemyIconPrefabs[0]);
				}
			} else {
				if (m_enemyIconPrefabs.Count > 1) {
					enemyGameObject = Instantiate<GameObject>(m_enemyIconPrefabs[1]);
				}
				if (enemyGameObject != null && previewEnemyList.Count > i) {
					enemyGameObject.GetComponent<EnemyBlind>().Initialize(previewEnemyList[i]);
				}
			}

			if (enemyGameObject == null)
				continue;
			enemyGameObject.transform.SetParent(m_enemyGroup.transform);
			enemyGameObject.transform.localScale = Vector3.one;
		}
	}

	/// <summary>
	/// Keeps the first enemy for each unit name, sorts the rest by combat power from highest to
	/// lowest, and keeps at most four. Five distinct units with powers 10, 50, 30, 40 and 20 yield
	/// 50, 40, 30 and 20.
	/// </summary>
	public List<EnemyData> GetPreviewEnemyList(string stageId) {
		var previewEnemyList = new List<EnemyData>();
		var enemyList = DIContainer.Combat.GetEnemiesFromStage(stageId);
		if (enemyList.Count > 0) {
			foreach (var enemyData in enemyList) {
				if (!previewEnemyList.Exists(enemy => enemy.MonsterSetupData.UnitName == enemyData.MonsterSetupData.UnitName)) {
					previewEnemyList.Add(enemyData);
				}
			}
		}

		if (enemyList.Count > 1) {
			previewEnemyList.Sort((enemyData1, enemyData2) => enemyData2.AttributeSystem.GetCombatPower().CompareTo(enemyData1.AttributeSystem.GetCombatPower()));
		}

		if (previewEnemyList.Count > 4) {
			previewEnemyList.RemoveRange(4, previewEnemyList.Count - 4);
		}
		return previewEnemyList;
	}

	/// <summary>
	/// A positive cost is shown with a minus sign: 5 gives "-5", while 0 gives "0". Dungeons show
	/// chances from the dungeon controller against DungeonChances. Normal stages show them only
	/// when Chances is above 0; otherwise the text stays hidden and unchanged. The chance refill
	/// popup calls this method again.
	/// </summary>
	public void InitializeObjectiveCostAndTries() {
		m_staminaCost = m_stageBalancing.StaminaCost;
		m_costText.text = (m_staminaCost > 0 ? "-" : string.Empty) + m_staminaCost;

		// only display chances if there are any
		m_chancesText.gameObject.SetActive(IsDungeonStageSelected() || m_stageBalancing.Chances > 0);
		string chancesLoca = DIContainer.LocaService.Tr("menu_battlepreparation_txt_chances");
		if (IsDungeonStageSelected()) {
			m_chancesText.text = string.Format(chancesLoca,
				ControllerContainer.DungeonController.GetLeftChancesForDungeon(m_sceneParameters.DungeonId),
				m_sceneParameters.DungeonChances);
		} else {
			if (m_stageBalancing.Chances > 0) {
				m_chancesText.text = string.Format(DIContainer.LocaService.Tr("menu_battlepreparation_txt_chances"),
				ControllerContainer.StageData.GetStageTriesLeftForToday(m_stageBalancing),
				m_stageBalancing.Chances);
			}
		}
	}

	void UpdateDifficultyIcon() {
		Sprite sprite;
		// The sprite key is "Stage_" followed by the current difficulty's string form; when no
		// sprite matches, the icon is left unchanged.
		if (m_spriteAssignment.TryGetSprite("Stage_" + m_root.Gamestate.CurrentDifficulty, out sprite)) {
			m_difficultyIcon.sprite = sprite;
		}
	}

	string GetStageObjectiveText(ObjectiveType objectType) {
		string objectiveLocaId;
		m_stageObjectiveLocaIdents.TryGetValue(objectType, out objectiveLocaId);
		return DIContainer.LocaService.Tr("txt_objectivetype_" + objectiveLocaId);
	}

	/// <summary>
	/// The required stamina is the cost times battleCount, so a cost of 6 for 3 battles needs 18.
	/// The resource bar is refreshed only when enough stamina is available.
	/// </summary>
	bool PlayerGotEnoughStamina(int battleCount) {
		int currentStamina = m_root.Stamina.GetCurrentCurrencyValue();
		int requiredStamina = m_stageBalancing.StaminaCost * battleCount;

		if (currentStamina >= requiredStamina) {

			if (m_resourcesUiElement != null) {
				m_resourcesUiElement.RefreshResourceBar();
			}

			return true;
		}
		return false;
	}

	private bool IsDungeonStageSelected() {
		return m_sceneParameters != null && m_sceneParameters.IsDungeonStage;
	}
}
