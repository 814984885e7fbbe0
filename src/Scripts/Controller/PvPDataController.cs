/*
 * Manages the PvP arena's data: it picks the current match from a list of enemy trios, loads the
 * enemies' character bundles, starts battles, loads the battleground, rerolls enemies and tracks
 * reward claims. The match list and the enemy character data are cached in memory and in
 * per-character storage. Each cache has a stored timestamp that is checked against a balancing
 * lifetime given in minutes before it is reused. The current match is the last list entry:
 * starting a battle or rerolling removes it, so the next GetCurrentPvPMatch call uses the entry
 * before it or requests new matches. Server calls are asynchronous and report back through
 * callbacks, and most of them show a loading spinner while they run.
 */
using System.Collections.Generic;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using SAC.Shared.Services.UnitAttributeSystem;
using UnityEngine;
using System;
using Chimera.UI;

/// <summary>
/// Provides all necessary data for the PvP arena.
/// </summary>
public class PvPDataController
{
    /// <summary>
    /// Set in StartPvPBattle before the start request is sent, so that LoadPvPBattleScene and
    /// OnLoadingPvPBattlefieldFinished can read the chosen enemy after the asynchronous scene
    /// switch.
    /// </summary>
    private CharacterBundleData m_lastEnemyCharacterData;
    /// <summary>
    /// Loaded lazily from storage in AreCurrentPvPMatchesValid or replaced by a server response.
    /// The last element is the current match.
    /// </summary>
    private List<PvpEnemyData> m_currentPvPMatches;

    /// <summary>
    /// NameIds of rewards already added to the local inventory but not yet sent to the server.
    /// PutRewardToTempList fills it, and SendTempPvPRewardsToServer clears it only after a
    /// successful claim.
    /// </summary>
    private readonly List<string> m_tempClaimedPvPRewards = new List<string>();

    /// <summary>
    /// Overwritten on every GetCurrentPvPMatch call, so asynchronous responses always report to the
    /// most recent caller.
    /// </summary>
    private Action<List<CharacterBundleData>> m_onPvPEnemyDataAvailableCallback;

    #region SpecificComponentAccessors

    /// <summary>
    /// Each accessor below looks up its component in the registry on every access instead of
    /// caching it. Only some of them check m_root for null first.
    /// </summary>
    private Root m_root { get { return Root.Instance; } }

    private UIRoot m_uiRoot { get { return m_root != null ? m_root.Registry.GetMonoBehaviour<UIRoot>() : null; } }

    private CharacterSlotHandler m_characterSlotHandler
    {
        get { return m_root != null ? m_root.Registry.GetMonoBehaviour<CharacterSlotHandler>() : null; }
    }

    private PvPUIScene m_pvpUiScene { get { return m_root.Registry.GetMonoBehaviour<PvPUIScene>(); } }

    private ResourcesUIElement m_resourcesUiElement
    {
        get { return m_root.Registry.GetMonoBehaviour<ResourcesUIElement>(); }
    }

    private PvPBattleReportPopupUIScene m_battleReportPopupUiScene
    {
        get { return m_root.Registry.GetMonoBehaviour<PvPBattleReportPopupUIScene>(); }
    }

    private PvPResultUi m_pvpResultUi {
        get { return m_root.Registry.GetMonoBehaviour<PvPResultUi>(); }
    }
    private PvPDefeatUi m_pvpDefeatUi
    {
        get { return m_root.Registry.GetMonoBehaviour<PvPDefeatUi>(); }
    }
    /// <summary>
    /// Returns the same field as GetCurrentEnemyBundleData.
    /// </summary>
    public CharacterBundleData LastCharacterBundleData { get { return m_lastEnemyCharacterData; } }
    
    private LoadingUIScene m_loadingScreen { get { return m_root != null ? m_root.Registry.GetMonoBehaviour<LoadingUIScene>() : null; } }

    #endregion
    #region Common
	/// <summary>
	/// Gets the current list of PvPMatches and returns the enemy data through a callback.
	/// </summary>
	/// <param name="onPvPEnemyDataAvailableCallback">On pv p enemy data available callback.</param>
    public void GetCurrentPvPMatch(Action<List<CharacterBundleData>> onPvPEnemyDataAvailableCallback)
    {
        // Stored before branching, because the server paths invoke it later from their response
        // handlers.
        m_onPvPEnemyDataAvailableCallback = onPvPEnemyDataAvailableCallback;

        if (!AreCurrentPvPMatchesValid())
        {
            // A fresh request passes its last returned match to GetCharacterDataFromPvpEnemyData,
            // matching the cached branch below.
            RequestNewPvPMatches(GetCharacterDataFromPvpEnemyData);
        }
        else
        {
            GetCharacterDataFromPvpEnemyData(m_currentPvPMatches[m_currentPvPMatches.Count - 1]);
        }
    }

    /// <summary>
    /// Resolves the three enemy bundles for one match in three steps. It uses the bundles carried
    /// by the match itself, then the stored enemy data cache if that is younger than the balancing
    /// lifetime, and otherwise requests the data from the server.
    /// </summary>
    private void GetCharacterDataFromPvpEnemyData(PvpEnemyData pvpEnemyData)
    {
        // Only when all three bundles are present does the method skip the cache and the server.
        // Their inventory blobs are expanded before the callback runs.
        if (pvpEnemyData.LowerCharacterBundle != null && pvpEnemyData.HigherCharacterBundle != null && pvpEnemyData.HighestCharacterBundle != null)
        {
            m_onPvPEnemyDataAvailableCallback(DeserializeInventoryblob(new List<CharacterBundleData>
            {
                pvpEnemyData.LowerCharacterBundle,
                pvpEnemyData.HigherCharacterBundle,
                pvpEnemyData.HighestCharacterBundle
            }));
            return;
        }

        long localTimestamp = DIContainer.TimingService.GetCurrentTimestamp();
        long lastCharacterDataTimestamp = 0;
        // A missing key defaults to "0", and a failed parse leaves the value at 0. Either way the
        // delta becomes the whole current timestamp, which forces a refresh.
        long.TryParse(DIContainer.StorageService.GetString(GetLastPvPMatchCharacterDataIdent(), "0"), out lastCharacterDataTimestamp);
        long deltaTimestamp = localTimestamp - lastCharacterDataTimestamp;

        GlobalBalancingData enemyCharacterDataValidTime = DIContainer.BalancingProvider.GetBalancingData<GlobalBalancingData>("PvPEnemyCharacterDataValidTime");

        // Example: a lifetime of 30 minutes gives 1800. A delta of 2000 triggers a request, while
        // 1000 reads the cache. Without the balancing entry the cache is used whatever its age.
        if (enemyCharacterDataValidTime != null && deltaTimestamp > enemyCharacterDataValidTime.NumberValue * 60
        ) // NumberValue in balancing is given in minutes, so it is multiplied by 60.
        {
            RequestPvPMatchCharacterDatas(pvpEnemyData);
        }
        else
        {
            string enemyCharacterDataJson =
                DIContainer.StorageService.GetString(GetCachedEnemyCharacterDataIdent(), string.Empty);
            List<CharacterBundleData> enemyCharacterData =
                Newtonsoft.Json.JsonConvert.DeserializeObject<List<CharacterBundleData>>(
                    enemyCharacterDataJson);

            // An empty or unreadable cache, such as the one RemoveCurrentPvPMatches leaves after
            // consuming a match, falls back to a server request even within the lifetime.
            if (enemyCharacterData == null || enemyCharacterData.Count < 1)
            {
                RequestPvPMatchCharacterDatas(pvpEnemyData);
            }
            else
            {
                if (m_onPvPEnemyDataAvailableCallback != null)
                {
                    m_onPvPEnemyDataAvailableCallback(enemyCharacterData);
                }
            }
        }
    }

    /// <summary>
    /// Returns true only if a non-empty match list exists and the last match request is younger
    /// than the balancing lifetime. As a side effect it loads the list from storage the first time.
    /// </summary>
    private bool AreCurrentPvPMatchesValid()
    {
        long localTimestamp = DIContainer.TimingService.GetCurrentTimestamp();
        long lastPvPMatchRequestTimestamp = 0;
        long.TryParse(DIContainer.StorageService.GetString(GetLastPvPMatchRequestIdent(), "0"), out lastPvPMatchRequestTimestamp);
        long deltaTimestamp = localTimestamp - lastPvPMatchRequestTimestamp;

        if (m_currentPvPMatches == null) // Gets the last cached matches from storage.
        {
            string currentPvPMatchesJson = DIContainer.StorageService.GetString(GetCachedPvPMatchesIdent(), string.Empty);
            m_currentPvPMatches = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PvpEnemyData>>(currentPvPMatchesJson);
        }

        GlobalBalancingData pvpEnemyValidTime = DIContainer.BalancingProvider.GetBalancingData<GlobalBalancingData>("PvPEnemyValidTime");

        // Without the balancing entry validTime is 0, so no non-negative delta passes and new
        // matches are requested.
        float validTime = pvpEnemyValidTime != null ? pvpEnemyValidTime.NumberValue * 60 : 0; // Given in minutes in balancing, so it is multiplied by 60.

		return m_currentPvPMatches != null && m_currentPvPMatches.Count > 0 && deltaTimestamp < validTime;
    }

    /// <summary>
    /// Expands each bundle's inventory blob into its character's Inventory and then sets the blob
    /// to null, so a later pass skips bundles already expanded. The list is changed in place and
    /// returned as is.
    /// </summary>
    private List<CharacterBundleData> DeserializeInventoryblob(List<CharacterBundleData> characterBundleDatas)
    {
        for (int i = 0; i < characterBundleDatas.Count; i++)
        {
            if (characterBundleDatas[i] != null && characterBundleDatas[i].InventoryBlob != null && characterBundleDatas[i].InventoryBlob.Length > 0)
            {
                characterBundleDatas[i].Character.Inventory = DIContainer.InventoryBlobHelper.ToInventoryList(characterBundleDatas[i].InventoryBlob);
                characterBundleDatas[i].InventoryBlob = null;
            }
        }

        return characterBundleDatas;
    }

	/// <summary>
	/// Returns the bundle data of the last chosen enemy.
	/// </summary>
	/// <returns>The enemy bundle data.</returns>
	public CharacterBundleData GetCurrentEnemyBundleData() {
        return m_lastEnemyCharacterData;
    }

	/// <summary>
	/// Gets the PVP chance refill offer.
	/// </summary>
	private ShopOfferBalancingData GetPvPChanceRefillOffer() {
        // Logs an error when the offer is missing but still returns null. RefillPvPChances reads
        // Price from the result.
        ShopOfferBalancingData shopOfferBalancingData = DIContainer.BalancingProvider.GetBalancingData<ShopOfferBalancingData>("ResetLimitedPvPTries");

        if (shopOfferBalancingData == null)
        {
            DebugLog.Error("GetPvPChanceRefill ShopOffer couldn't be loaded.");
        }

        return shopOfferBalancingData;
    }

    /// <summary>
    /// Gets the backend id and the price of the enemy reroll offer from balancing
    /// </summary>
    /// <returns>backend id and price</returns>
    public KeyValuePair<string, KeyValuePair<InventorySubType, float>> GetPvPRerollEnemiesPrice()
    {
        // Stays the default pair if balancing lookup fails. That case returns a pair whose key is
        // null, which RerollEnemies treats as "no offer".
        KeyValuePair<InventorySubType, float> purchasePrice = new KeyValuePair<InventorySubType, float>();

        ShopOfferBalancingData shopOfferBalancingData;

        if(DIContainer.BalancingProvider.TryGetBalancingData("RerollPvPEnemies", out shopOfferBalancingData))
        {
            // The price comes from the shop controller and may depend on how often the offer has
            // been bought.
            purchasePrice = ControllerContainer.ShopData.UpdateLocalDataAndGetPurchaseAmountDependendPrice(shopOfferBalancingData);
        }
        else
        {
            DebugLog.Error("PvPRerollEnemies ShopOffer couldn't be loaded.");
            return new KeyValuePair<string, KeyValuePair<InventorySubType, float>>();
        }

        return new KeyValuePair<string, KeyValuePair<InventorySubType, float>>(shopOfferBalancingData.NameId, purchasePrice);
    }

    /// <summary>
    /// Consumes the current match by removing the last list entry, then writes the shortened list
    /// back to storage. Clearing the cached enemy data makes the next match's enemies load fresh
    /// instead of reusing the consumed match's bundles.
    /// </summary>
    private void RemoveCurrentPvPMatches()
    {
        if (m_currentPvPMatches != null && m_currentPvPMatches.Count > 0)
        {
            m_currentPvPMatches.RemoveAt(m_currentPvPMatches.Count - 1);
        }
        else
        {
            DebugLog.Error("Couldn't remove current pvp matches, because the current list is null or empty!");
        }

        string currentPvPMatchesJson = Newtonsoft.Json.JsonConvert.SerializeObject(m_currentPvPMatches);

        if (!string.IsNullOrEmpty(currentPvPMatchesJson))
        {
            DIContainer.StorageService.SetString(GetCachedPvPMatchesIdent(), currentPvPMatchesJson);
        }
        DIContainer.StorageService.SetString(GetCachedEnemyCharacterDataIdent(), string.Empty);
    }

    /// <summary>
    /// Scans every cached match for an enemy whose account id and character id both equal the
    /// bundle's. The loop does not stop at a hit, so a match later in the list overrides an earlier
    /// one. If nothing matches, or the list or bundle is null, it returns None.
    /// </summary>
    public EnemyDifficulty GetEnemyDifficulty(CharacterBundleData characterBundleData)
    {
        EnemyDifficulty enemyDifficulty = EnemyDifficulty.None;

        if (m_currentPvPMatches != null && m_currentPvPMatches.Count > 0 && characterBundleData != null)
        {
            for (int i = 0; i < m_currentPvPMatches.Count; i++)
            {
                PvpEnemyData currentEnemyData = m_currentPvPMatches[i];

                if (currentEnemyData.LowerEnemy.Key.Equals(characterBundleData.AccountId) &&
                    currentEnemyData.LowerEnemy.Value.Equals(characterBundleData.Character.CharacterId))
                {
                    enemyDifficulty = EnemyDifficulty.LowerEnemy;
                }
                else if (currentEnemyData.HigherEnemy.Key.Equals(characterBundleData.AccountId) &&
                         currentEnemyData.HigherEnemy.Value.Equals(characterBundleData.Character.CharacterId))
                {
                    enemyDifficulty = EnemyDifficulty.HigherEnemy;
                }
                else if (currentEnemyData.HighestEnemy.Key.Equals(characterBundleData.AccountId) &&
                         currentEnemyData.HighestEnemy.Value.Equals(characterBundleData.Character.CharacterId))
                {
                    enemyDifficulty = EnemyDifficulty.HighestEnemy;
                }
            }
        }

        return enemyDifficulty;
    }

    #endregion
    #region ServerCall

    /// <summary>
    /// On an Ok response with at least one enemy, it replaces the in-memory list, stores it
    /// together with the request timestamp, and hands the last match to the callback. On any other
    /// response the spinner is removed and no callback runs.
    /// </summary>
    private void RequestNewPvPMatches(Action<PvpEnemyData> onRequestNewPvPMatchesCallback)
    {
        ControllerContainer.LoadingSpinnerController.AddLoadingSpinnerReason("RequestNewPvPMatches");

        DIContainer.SACWebClient.GetPvpMatches(response =>
            {
                ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("RequestNewPvPMatches");
                if (response != null && response.Result == RESTResultEnum.Ok && response.Enemies != null && response.Enemies.Count > 0)
                {
                    m_currentPvPMatches = response.Enemies;

                    string currentPvPMatchesJson = Newtonsoft.Json.JsonConvert.SerializeObject(response.Enemies);

                    if (!string.IsNullOrEmpty(currentPvPMatchesJson))
                    {
                        DIContainer.StorageService.SetString(GetCachedPvPMatchesIdent(), currentPvPMatchesJson);
                    }
                    // This timestamp is what AreCurrentPvPMatchesValid compares against the
                    // PvPEnemyValidTime lifetime.
                    DIContainer.StorageService.SetString(GetLastPvPMatchRequestIdent(), DIContainer.TimingService.GetCurrentTimestamp().ToString());

                    if (onRequestNewPvPMatchesCallback != null)
                    {
                        onRequestNewPvPMatchesCallback.Invoke(response.Enemies[response.Enemies.Count - 1]);
                    }
                }
            }, m_root.Character.GetCharacterName());
    }

    /// <summary>
    /// Requests the bundles of the match's three enemies by (account id, character id) pairs. It
    /// stores the expanded result and its timestamp as the enemy data cache.
    /// </summary>
    private void RequestPvPMatchCharacterDatas(PvpEnemyData pvpEnemyData)
    {
        ControllerContainer.LoadingSpinnerController.AddLoadingSpinnerReason("RequestPvPMatchCharacterDatas");
        DIContainer.SACWebClient.GetCharacters(response =>
            {
                ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("RequestPvPMatchCharacterDatas");
                List<CharacterBundleData> enemyCharacterData = null;
                if (response != null && response.Result == RESTResultEnum.Ok)
                {
                    enemyCharacterData = DeserializeInventoryblob(response.Characters);

                    string enemyCharacterDataJson = Newtonsoft.Json.JsonConvert.SerializeObject(enemyCharacterData);

                    if (!string.IsNullOrEmpty(enemyCharacterDataJson))
                    {
                        DIContainer.StorageService.SetString(GetCachedEnemyCharacterDataIdent(), enemyCharacterDataJson);
                    }
                    DIContainer.StorageService.SetString(GetLastPvPMatchCharacterDataIdent(), DIContainer.TimingService.GetCurrentTimestamp().ToString());
                }
                // Runs even when the request fails, in which case it receives null. Callers must
                // handle a null list.
                if (m_onPvPEnemyDataAvailableCallback != null)
                {
                    m_onPvPEnemyDataAvailableCallback(enemyCharacterData);
                }
            },
            new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(pvpEnemyData.LowerEnemy.Key, pvpEnemyData.LowerEnemy.Value),
                new KeyValuePair<string, string>(pvpEnemyData.HigherEnemy.Key, pvpEnemyData.HigherEnemy.Value),
                new KeyValuePair<string, string>(pvpEnemyData.HighestEnemy.Key, pvpEnemyData.HighestEnemy.Value)
            }
        );
    }

    #endregion
    #region Fight
    /// <summary>
    /// Checks if the player has enough chances left and a pvp match is available. 
    /// </summary>
    /// <returns>Returns true if the pvp battle can be started.</returns>
    private bool ArePvPStartRequirementsFulfilled()
    {
        // Chances are checked before match availability, so the refresh popup appears only when
        // the tries are used up.
        CharacterData characterData = m_root.Character.GetFullCharacterData();

        if (!DIContainer.PvpHelper.HasEnoughPvpChancesToday(characterData, DIContainer.PvpHelper.GetPvpStageBalancingData()))
        {
            DisplayChanceRefreshPopup();
            return false;
        }

        if (!DIContainer.PvpHelper.IsPvpMatchAvailable(ref characterData))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Removes itself as an AddFinished listener first, so a popup queued by
    /// ReOpenChanceRefreshPopup opens once and is not repeated on later AddFinished events.
    /// </summary>
    private void DisplayChanceRefreshPopup()
    {
        if (m_pvpUiScene != null)
        {
            m_pvpUiScene.GetPvPUiChild().AddFinished.RemoveListener(DisplayChanceRefreshPopup);
        }

        DIContainer.PopupService.DisplayRefreshPopup(RefreshPopupUIScene.RefreshPopupType.LimitedPvpTries, "Menu_PvP", () =>
            {
                m_pvpUiScene.m_categoryArena.UpdatePvPChancesDisplay();
            });
    }

    /// <summary>
    /// Buys the chance refill offer if the player can afford it. Otherwise it shows the
    /// missing-currency popup, whose callback reopens the refresh popup through
    /// ReOpenChanceRefreshPopup.
    /// </summary>
    private void RefillPvPChances()
    {
        ShopOfferBalancingData shopOfferBalancingData = GetPvPChanceRefillOffer();
        float currentAmount = 0;

        if (!ControllerContainer.ShopData.HasPlayerEnoughCurrency(shopOfferBalancingData.Price, out currentAmount))
        {
            DIContainer.PopupService.DisplayMissingCurrencyPopup(shopOfferBalancingData.Price, currentAmount, DIContainer.LocaService.Tr("shopoffer_refill_pvp_chances_name"), "Menu_PvP", false, null, ReOpenChanceRefreshPopup);
            return;
        }

        ControllerContainer.ShopData.BuyShopOffer(shopOfferBalancingData.NameId, 
            OnPvPChancesRefillCallback, null, true
            );
    }

    /// <summary>
    /// On success only the chance counter on the arena display is refreshed. Failure shows a
    /// generic server error notification.
    /// </summary>
    private void OnPvPChancesRefillCallback(bool successful)
    {
        if (successful)
        {
            m_pvpUiScene.m_categoryArena.UpdatePvPChancesDisplay();
        }
        else
        {
            DIContainer.PopupService.DisplayNotificationPopup("txt_server_error");
        }
    }

    /// <summary>
    /// Defers DisplayChanceRefreshPopup until the PvP UI child fires AddFinished, instead of
    /// opening it at once.
    /// </summary>
    private void ReOpenChanceRefreshPopup()
    {
        if (m_pvpUiScene != null)
        {
            m_pvpUiScene.GetPvPUiChild().AddFinished.AddListener(DisplayChanceRefreshPopup);
        }
    }

	/// <summary>
	/// Starts the PvP battle against the given enemy.
	/// </summary>
	public void StartPvPBattle(CharacterBundleData enemyCharacterBundleData) {
        // When this check fails, nothing below runs: no music, no stored enemy and no server call.
        if (!ArePvPStartRequirementsFulfilled())
        {
            return;
        }

        m_root.AudioManager.PlayFromAsset("Mus_PvP");
        m_lastEnemyCharacterData = enemyCharacterBundleData;
        // Shown directly through the UI root rather than the spinner reason counter, and hidden by
        // HideLoadingSpinner in the response.
        m_uiRoot.ShowUIElement("Element_LoadingSpinner");

        DIContainer.SACWebClient.PvpStart(response =>
            {
                // The milestone is counted for every response, including failed ones.
                ControllerContainer.UpsightController.IncrementConditionalMilestoneValue(UpsightScope.player_pvp_less_than_two_times);

                m_root.HideLoadingSpinner();
                if (response != null && response.Result == RESTResultEnum.Ok)
                {
                    OnPvPBattleStartResponse();
                }
                else
                {
                    DIContainer.PopupService.DisplayNotificationPopup("txt_server_error");
                }
            }, m_root.Character.GetCharacterName(), enemyCharacterBundleData.AccountId, enemyCharacterBundleData.Character.CharacterId);
    }

    /// <summary>
    /// Called if the start of the pvp battle responds. 
    /// </summary>
    private void OnPvPBattleStartResponse()
    {
        // The fought match is consumed right away, so returning to the arena shows the next match
        // and not this one.
        RemoveCurrentPvPMatches();

        // The battle type is set before the loading screen runs, so later battle setup sees PvP.
        m_root.Gamestate.CurrentBattleType = BattleType.PvP;
        // The loading actions mute the ambient sound, switch the UI to the Battle state with
        // LoadPvPBattleScene as its completion, and finally fade the ambient volume back to 1.
        m_root.Registry.GetMonoBehaviour<LoadingUIScene>().SetLoadingActions(m_root.AudioManager.MuteAmbient, () => m_root.SACUiLoader.SwitchUiMainState(UIMainState.Battle, LoadPvPBattleScene), null, () => m_root.AudioManager.FadeAmbientVolumeOverTime(1), true, LoadingScreenType.Battle);
    }

    /// <summary>
    /// Called if the battle ui has switched context. Initializes the result screens and loads the pvp battleground.
    /// </summary>
    private void LoadPvPBattleScene()
    {
        // Both result screens show the enemy's player name, or the character id when that name is
        // null.
        m_pvpResultUi.Initialize(m_lastEnemyCharacterData.PlayerName ?? m_lastEnemyCharacterData.Character.CharacterId);
        m_pvpDefeatUi.Initialize(m_lastEnemyCharacterData.PlayerName ?? m_lastEnemyCharacterData.Character.CharacterId);

        if (m_characterSlotHandler != null)
        {
            m_characterSlotHandler.SetSetupActive(ScreenType.PvPArena, false);
        }

        GlobalBalancingData pvpArenaBalancing;
        // If the PvPArena balancing entry is missing, no battleground is loaded and the flow stops
        // here.
        if (DIContainer.BalancingProvider.TryGetBalancingData<GlobalBalancingData>("PvPArena", out pvpArenaBalancing)) // Assigns the battleground referenced in this balancing key as next scene.
        {
            m_root.Gamestate.CurrentStageId = pvpArenaBalancing.StringValue;
            m_root.SceneLoader.LoadScene("Battleground", OnLoadingPvPBattlefieldFinished);
        }
    }

    private void OnLoadingPvPBattlefieldFinished()
    {
        EnemyFactory enemyFactory = m_root.Registry.GetMonoBehaviour<EnemyFactory>();
        if (enemyFactory != null)
        {
            // The enemy side is built from the stored enemy's character data by the factory in the
            // loaded scene.
            enemyFactory.GeneratePvPSetup(m_lastEnemyCharacterData.Character);
        }

        // Three character slots with the local player in the middle (index 1) and empty outer
        // slots. The player's equipment, skills, spirits and full inventory are passed in.
        List<CharacterSetupElement> characterSetups = new List<CharacterSetupElement>()
        {
            null,
            new CharacterSetupElement(m_root.Character.GetCharacterName(), m_root.Character.GetCurrentLevel(), m_root.Character.GetFullCharacterData().EquippedItems,
                m_root.Character.GetFullCharacterData().EquippedSkills, m_root.Character.GetFullCharacterData().EquippedSpirits, m_root.Inventory.GetAllDataUnsorted(), false),
            null
        };

        Battlefield battlefield = m_root.Registry.GetMonoBehaviour<Battlefield>();
        if (battlefield != null)
        {
            battlefield.InitializeCharacters(characterSetups);
        }

        // Entering the combat menu state hides the loading screen that OnPvPBattleStartResponse
        // opened.
        m_uiRoot.AddUiState("Menu_Combat", m_loadingScreen.HideLoadingScreen);
    }
    #endregion

    /// <summary>
    /// Rerolls the matches if the player has clicked on the reroll button.
    /// Gets new enemies and therefor new enemy datas.
    /// </summary>
    /// <param name="onPvPEnemyDataAvailableCallback">On pv p enemy data available callback.</param>
    public void RerollEnemies(Action<List<CharacterBundleData>> onPvPEnemyDataAvailableCallback) {
        // Returns without action when the reroll offer cannot be loaded, which is signalled by an
        // empty or null key.
        KeyValuePair<string, KeyValuePair<InventorySubType, float>> backendIdPricePair = GetPvPRerollEnemiesPrice();

        if (String.IsNullOrEmpty(backendIdPricePair.Key))
        {
            return;
        }

        float currentAmount = 0;
        if (ControllerContainer.ShopData.HasPlayerEnoughCurrency(backendIdPricePair.Value, out currentAmount))
        {
            ControllerContainer.LoadingSpinnerController.AddLoadingSpinnerReason("BuyShopOffer");

            // After a successful purchase the current match is removed and GetCurrentPvPMatch runs
            // again. It then uses the next cached match if the list is still valid, or requests
            // new matches.
            ControllerContainer.ShopData.BuyShopOffer(backendIdPricePair.Key, purchaseSuccessful =>
            {
                ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("BuyShopOffer");

                if (purchaseSuccessful)
                {
                    RemoveCurrentPvPMatches();
                    GetCurrentPvPMatch(onPvPEnemyDataAvailableCallback);
                }
                else
                {
                    DIContainer.PopupService.DisplayNotificationPopup("txt_server_error");
                }
            });
        }
        else
        {
            ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("RerollEnemies");
            DIContainer.PopupService.DisplayMissingCurrencyPopup(backendIdPricePair.Value, currentAmount, DIContainer.LocaService.Tr("shopoffer_reroll_pvp_enemies_name"), "Menu_PvP", false);
        }
    }

    /// <summary>
    /// Each reward's NameId is parsed as the point threshold it needs. A NameId that fails to parse
    /// counts as 0, so it passes for any pvpPoints of 0 or more. Example: with 150 points and
    /// rewards "100" and "200", only "100" qualifies. It returns true if any qualifying reward is
    /// neither in the character's claimed list nor in the temporary list. A null character data
    /// yields false.
    /// </summary>
    public bool IsUnclaimedRewardAvailable(int pvpPoints)
    {
        List<PvpRewardBalancingData> possiblePvpRewardBalancingData = DIContainer.BalancingProvider.GetBalancingDataProvider<PvpRewardBalancingData>().GetBalancingDataList();
        List<PvpRewardBalancingData> filteredPossiblePvpRewardBalancingData = possiblePvpRewardBalancingData.FindAll(balancing =>
        {
            int key;
            int.TryParse(balancing.NameId, out key);
            return key <= pvpPoints;
        });

        CharacterData characterData = m_root.Character.GetFullCharacterData();
        if (characterData != null)
        {
            if (characterData.CharacterStatsData.PvpRewardsClaimed != null && characterData.CharacterStatsData.PvpRewardsClaimed.Count > 0)
            {
                foreach (PvpRewardBalancingData pvpRewardBalancingData in filteredPossiblePvpRewardBalancingData)
                {
                    if (!characterData.CharacterStatsData.PvpRewardsClaimed.Contains(pvpRewardBalancingData.NameId) && !WasRewardTemporaryClaimedBefore(pvpRewardBalancingData))
                        return true;
                }
            }
            else if (filteredPossiblePvpRewardBalancingData.Count > 0)
            {
                foreach (PvpRewardBalancingData pvpRewardBalancingData in filteredPossiblePvpRewardBalancingData)
                {
                    if (!WasRewardTemporaryClaimedBefore(pvpRewardBalancingData))
                        return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Only checks the local pending list, not the character's server-side claimed list.
    /// </summary>
    public bool WasRewardTemporaryClaimedBefore(PvpRewardBalancingData pvpRewardBalancingData)
    {
        return m_tempClaimedPvPRewards.Contains(pvpRewardBalancingData.NameId);
    }

    /// <summary>
    /// Marks the reward as pending and adds its gold, honor tokens and additional item to the
    /// stackable inventory as temporary updates, so the resource bar shows them before the server
    /// claim. A reward already pending is ignored, so it cannot be added twice.
    /// </summary>
    public void PutRewardToTempList(PvpRewardBalancingData pvpRewardBalancingData)
    {
        if (WasRewardTemporaryClaimedBefore(pvpRewardBalancingData))
            return;

        m_tempClaimedPvPRewards.Add(pvpRewardBalancingData.NameId);

        // The collection initializer calls Add, so an AdditionalReward key equal to Gold or
        // HonorTokens throws on the duplicate key.
        Dictionary<InventorySubType, int> allReward = new Dictionary<InventorySubType, int>
        {
            {pvpRewardBalancingData.AdditionalReward.Key, pvpRewardBalancingData.AdditionalReward.Value},
            {InventorySubType.Gold, pvpRewardBalancingData.GoldReward},
            {InventorySubType.HonorTokens, pvpRewardBalancingData.HonorTokenReward},
        };

        foreach (KeyValuePair<InventorySubType, int> pair in allReward)
        {
            InventoryContainer inventoryContainer = m_root.Inventory.GetInventoryContainerByType(InventoryType.Stackable);
            InventoryData inventoryData = m_root.Inventory.GetStackableInventoryDataBySubType(pair.Key);

            // An existing stack has its value raised and is reported as a change. A missing one is
            // created with its subtype name as Id and reported as an add.
            if (inventoryData != null)
            {
                inventoryData.Value += pair.Value;
                inventoryContainer.ApplyTempUpdate(ContentUpdateType.Change, inventoryData.Id, inventoryData);
            }
            else
            {
                InventoryData newInventoryData = new InventoryData
                {
                    Id = pair.Key.ToString(),
                    Name = DIContainer.BalancingProvider.NameIdToDatabaseId(pair.Key.ToString()),
                    Subtype = (int)pair.Key,
                    Type = (int)InventoryType.Stackable,
                    Value = pair.Value
                };

                inventoryContainer.ApplyTempUpdate(ContentUpdateType.Add, newInventoryData.Id, newInventoryData);
            }
        }

        m_resourcesUiElement.RefreshResourceBar();
    }

    /// <summary>
    /// Sends all pending reward NameIds in one claim. With nothing pending the callback runs at
    /// once. On an Ok response, the character and inventory are replaced by the server's versions
    /// before the pending list is cleared. Other responses only hide the spinner, and the callback
    /// does not run.
    /// </summary>
    public void SendTempPvPRewardsToServer(Action onTempRewardsSavedCallback)
    {
        if (m_tempClaimedPvPRewards == null || m_tempClaimedPvPRewards.Count < 1)
        {
            onTempRewardsSavedCallback();
            return;
        }

        m_uiRoot.ShowUIElement("Element_LoadingSpinner");

        DIContainer.SACWebClient.ClaimPvpRewards(response =>
        {
            m_root.HideLoadingSpinner();

            if (response != null && response.Result == RESTResultEnum.Ok)
            {
                if (response.Character != null)
                {
                    m_root.Character.UpdateCharacterData(response.Character, false);
                }

                if (response.InventoryBlob != null && response.InventoryBlob.Length > 0)
                {
                    m_root.Inventory.ReceiveInitialUpdate(DIContainer.InventoryBlobHelper.ToInventoryList(response.InventoryBlob), true);
                }

                m_tempClaimedPvPRewards.Clear();

                // The callback waits until the spinner element has actually gone inactive.
                m_root.WaitForElementInactive("Element_LoadingSpinner", onTempRewardsSavedCallback);
            }

        }, m_root.Character.GetCharacterName(), m_tempClaimedPvPRewards);
    }

    /// <summary>
    /// Fetches past PvP results and, if any are returned, opens the battle report popup. The popup
    /// is registered on the UI stack with its close handler so back navigation can close it.
    /// </summary>
    public void ShowBattleReportPopup()
    {
        m_uiRoot.ShowUIElement("Element_LoadingSpinner");

        DIContainer.SACWebClient.PvpResults(response =>
        {
            m_root.HideLoadingSpinner();

            if (response != null && response.PvpResults != null)
            {
                m_battleReportPopupUiScene.Initialize(response.PvpResults);
                m_uiRoot.AddUiState("Popup_BattleReport");
                ControllerContainer.UiStack.AddUiStateToStack("Popup_BattleReport", m_battleReportPopupUiScene.CloseBattleReportPopup);
            }

        }, m_root.Character.GetCharacterName());
    }

    /// <summary>
    /// Requests the rank for the single (account id, character name) pair of the current player.
    /// The first returned rank is written into the character data and broadcast as an int through
    /// the event registry. The callback runs only when at least one rank is returned.
    /// </summary>
    public void UpdatePlayerPvPRank(Action onPlayerPvPRankUpdatedCallback)
    {
        KeyValuePair<string, string> currentCharacter = new KeyValuePair<string, string>(ControllerContainer.Account.GetAccountId(), m_root.Character.GetCharacterName());
        ControllerContainer.LoadingSpinnerController.AddLoadingSpinnerReason("UpdatePlayerPvPRank");

        DIContainer.SACWebClient.GetPvpRanks(response =>
        {
            ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("UpdatePlayerPvPRank");

            if (response != null && response.Ranks != null && response.Ranks.Count > 0)
            {
                m_root.Character.GetFullCharacterData().PvpRank = response.Ranks[0].Rank;

                if (ControllerContainer.EventRegistry.OnUpdatePvPRank != null)
                {
                    ControllerContainer.EventRegistry.OnUpdatePvPRank((int)response.Ranks[0].Rank);
                }

                onPlayerPvPRankUpdatedCallback();
            }

        }, new List<KeyValuePair<string, string>>() { currentCharacter });
    }

    #region Storage

    /// <summary>
    /// The four storage keys below are per character, built by GetGenericCharacterIdent. Two hold
    /// the request timestamps and two hold the cached JSON.
    /// </summary>
    private string GetLastPvPMatchRequestIdent()
    {
        return DIContainer.FormattingHelper.GetGenericCharacterIdent("LastPvPMatchRequestTimestamp");
    }

    private string GetLastPvPMatchCharacterDataIdent()
    {
        return DIContainer.FormattingHelper.GetGenericCharacterIdent("LastPvPMatchCharacterDataTimestamp");
    }

    private string GetCachedPvPMatchesIdent()
    {
        return DIContainer.FormattingHelper.GetGenericCharacterIdent("CachedPvPMatches");

    }

    private string GetCachedEnemyCharacterDataIdent()
    {
        return DIContainer.FormattingHelper.GetGenericCharacterIdent("CachedEnemyCharacterData");
    }
    #endregion
}
