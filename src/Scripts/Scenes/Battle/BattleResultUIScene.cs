/*
 * Shows the outcome of a finished battle, covering star rating, experience gain, stage loot, the
 * hero and up to two friends, and exit routes to replay, the map or the camp.
 * SavePreviousLevelAndExperience stores the score and the champion flag, which the display reads
 * later. When the UI child starts being added, StartRewardDisplay runs at the end of that frame.
 * It sets up friends, the replay button, the experience bar and the filtered loot list, and loot
 * slots spawn after the level progress callback fires. Every exit chains the level-up popup, then
 * the new-allies display, then navigation.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Chimera.UI;
using SAC.Shared.BalancingData;
using SAC.Shared.Models;
using SAC.Shared.Enums;
using SAC.Shared.DTO;
using UnityEngine.SocialPlatforms;
using SacGame;

/// <summary>
/// UI scene that shows the result of a finished battle.
/// </summary>
public class BattleResultUIScene : BaseUIScene
{
    [SerializeField] private LevelProgress m_levelProgress;
    [SerializeField] private GameObject m_rewardLootGroup;
    [SerializeField] private ScrollRect m_lootScrollRect = default;
    [SerializeField] private GameObject m_inventorySlotBlind;
    /// <summary>
    /// Indexed by friend index, where 0 is FriendA and 1 is FriendB; an index past the list count
    /// is skipped entirely.
    /// </summary>
    [SerializeField] [Header("Friends")] private List<FriendSetup> m_friendSetups;
    /// <summary>
    /// Looked up first by character slot, then by unit type string; only the first match in each
    /// list is activated.
    /// </summary>
    [Header("Shadows")] [SerializeField] private List<ShadowReferences> m_characterShadowReferences;
    [SerializeField] [Header("---")] private GameObject m_bottomHorizontalUiLine = default;
    [SerializeField] private GameObject m_contentParent = default;
    /// <summary>
    /// ShowStarRating triggers the first m_score animators in list order.
    /// </summary>
    [SerializeField] private List<Animator> m_scoreAnimator = default;
    [SerializeField] private AnimatedButton m_replayStageButton;
    [SerializeField] private NewAlliesDisplay m_newAlliesDisplay = default;

    private List<InventoryData> m_lootFromStage;
    private bool m_isChampionsLevel;

    private int m_score;

    /// <summary>
    /// Rebuilt by DisplayLootFromStage and iterated by InitializeLootPrefabs, so it must be filled
    /// before that coroutine starts.
    /// </summary>
    private readonly List<InventoryData> m_lootForRewardScreenList = new List<InventoryData>();
    
    /// <summary>
    /// Holds one entry per processed friend index, with null where the friend is not
    /// FACEBOOK_CONFIRMED, so positions match friend indexes; NewAlliesDisplay receives it.
    /// </summary>
    private List<FriendBundleData> m_requestableFriends;
    
    /// <summary>
    /// Each of these properties queries the registry on every access rather than caching.
    /// </summary>
    private BattlePreparationUIScene m_battlePrepUIScene { get { return m_root.Registry.GetMonoBehaviour<BattlePreparationUIScene>(); } }
    private LoadingUIScene m_loadingUiScene { get { return m_root.Registry.GetMonoBehaviour<LoadingUIScene>(); } }
    private WorldMapUIScene m_worldMapUiScene { get { return m_root.Registry.GetMonoBehaviour<WorldMapUIScene>(); } }
    private CoreGameplay m_coreGameplay { get { return m_root.Registry.GetMonoBehaviour<CoreGameplay>(); } }
    private CharacterSlotHandler m_characterSlotHandler { get { return m_root.Registry.GetMonoBehaviour<CharacterSlotHandler>(); } }

    /// <summary>
    /// Pre-battle reputation per friend index, used as the starting value of each friend's
    /// reputation display.
    /// </summary>
    [HideInInspector] public int[] m_PreBattleEndFriendReputations;
    /// <summary>
    /// Set once the new-allies display is opened; after that, GoBackToHotSpotMap closes the display
    /// instead of running the popup chain again.
    /// </summary>
    private bool m_closeNewAlliesDisplay;
    /// <summary>
    /// True when at least one selected friend has FACEBOOK_CONFIRMED status; DisplayNewAllies
    /// requires it.
    /// </summary>
    private bool m_hasNewAllies;

    protected override void Awake()
    {
        base.Awake();

        if (m_root != null)
        {
            m_root.Registry.AddMonoBehaviour(this);
        }

        // The reward display starts at the end of the frame in which the UI child begins being
        // added.
        m_uiChild.AddStarted.AddListener(() => {
            m_root.CallDelayed(new WaitForEndOfFrame(), StartRewardDisplay);
        });
    }

    private void StartRewardDisplay()
    {
        if (m_bottomHorizontalUiLine != null)
        {
            // Example: 1920x1080 gives 1.777, which differs from 1.77 by about 0.008, so the line
            // shows; 4:3 gives 1.333 and 2:1 gives 2.0, so both hide it. Only ratios strictly
            // between 1.67 and 1.87 show it.
            float aspectRatio = (float)Screen.width / (float)Screen.height;
            bool showUiLine = System.Math.Abs(aspectRatio - 1.77f) < .1f;

            m_bottomHorizontalUiLine.SetActive(showUiLine);
        }

        m_contentParent.SetActive(true);

        // Friends are set up before loot, because InitFriendStuff fills m_requestableFriends,
        // which the exit paths read. DisplayLootFromStage fills the list that the loot coroutine
        // iterates once the level progress callback runs.
        InitializeFriends();
        IntializeReplayButton();
        InitializeLoot();
        DisplayLootFromStage();
    }
    
    private void InitializeFriends()
    {
        m_requestableFriends = new List<FriendBundleData>();
        
        // Friend index 0 pairs FriendA with the first friend setup and the first selected friend;
        // index 1 pairs FriendB with the second.
        InitFriendStuff(0, CharacterType.FriendA, m_coreGameplay.FriendA);
        InitFriendStuff(1, CharacterType.FriendB, m_coreGameplay.FriendB);

        ControllerContainer.SocialData.UpdateAchievementServiceAvatars();
        
        ReparentCharacters();
    }

    /// <summary>
    /// Shows pending level-up and new-ally popups first, then returns to the battle preparation
    /// of the current stage.
    /// </summary>
    public void GoToReplayBattle()
    {
        DisplayLevelUpPopup((hadLevelUp) => 
        {
            DisplayNewAllies(hadLevelUp, () =>
            {
                m_loadingUiScene.SetLoadingActions(null, () => 
                {
                    // The remaining steps run inside the loading screen's action once the world
                    // map main state is active.
                    m_root.SACUiLoader.SwitchUiMainState(UIMainState.WorldMap, () =>
                    {
                        m_battlePrepUIScene.SetStageId(m_root.Gamestate.CurrentStageId, false);
                        // The back stack is rebuilt in the order world map, chapter map, battle
                        // preparation, so back navigation from preparation returns through the
                        // maps.
                        ControllerContainer.UiStack.ClearStack();
                        ControllerContainer.UiStack.AddUiStateToStack("Menu_WorldMap", m_worldMapUiScene.GoBack);
                        ControllerContainer.UiStack.AddUiStateToStack("Menu_ChapterMap", m_worldMapUiScene.GoBack);
                        ControllerContainer.UiStack.AddUiStateToStack("Menu_BattlePreperation", m_battlePrepUIScene.GoBackToWorldMap);
                        m_uiRoot.SwitchUiState("Menu_BattlePreparation", m_loadingUiScene.HideLoadingScreen);
                    }, false);
                }, null, null, true, LoadingScreenType.Worldmap);
            });
        });
    }
    
    public void GoBackToHotSpotMap()
    {
        // Once the new-allies display is open, this button only closes it; the display then
        // continues through the callback it was given.
        if (!m_closeNewAlliesDisplay)
        {
            DisplayLevelUpPopup((hadLevelUp) =>
            {
                DisplayNewAllies(hadLevelUp, ContinueAfterBattleResult);
            });
        }
        else
        {
            m_newAlliesDisplay.Close();
        }        
    }

    private void ContinueAfterBattleResult()
    {
        // Dungeon battles return to the dungeon scene with the last stage marked finished; every
        // other battle type goes to the world map.
        if (m_root.Gamestate.CurrentBattleType == BattleType.Dungeon)
        {
            m_root.SACUiLoader.SwitchUiScene<DungeonUiScene>(
                new DungeonUiScene.DungeonUiSceneParameters()
                {
                    NextUiScene = "Menu_Dungeon",
                    PreviousScene = "Menu_Camp",
                    IsLastStageFinished = true
                }, true);
        }
        else
        {
            m_root.SACUiLoader.PrepareSwitchToWorldMap(true);
        }
    }

    public void GoBackToCamp()
    {
        DisplayLevelUpPopup((hadLevelUp) =>
        {
            DisplayNewAllies(hadLevelUp, () =>
            {
                m_root.GoToCamp(null, true);
            });
        });        
    }
    
    public void ReparentCharacters()
    {
        if (m_coreGameplay == null)
        {
            return;
        }
        
        // The battlefield is cleaned before the hero is moved into the result screen slot.
        m_root.CleanupBattlefield();
        
        m_characterSlotHandler.SetSetupActive(ScreenType.BattleResult, true);

        if (m_coreGameplay.Hero.IsInitialized)
        {
            EnableSpecificCharacterShadow(CharacterType.Hero, m_coreGameplay.Hero.Stats.UnitType);
            m_characterSlotHandler.ReparentCharacter(CharacterType.Hero, ScreenType.BattleResult, false);
            // Clearing IsInitialized stops a second call from reparenting the hero again; the slot
            // stays hidden until SpawnHero activates it.
            m_coreGameplay.Hero.IsInitialized = false;
            m_characterSlotHandler.SetSlotActive(CharacterType.Hero, false);
        }
    }

    private void InitFriendStuff(int friendIndex, CharacterType characterType, GEUnit friendUnit)
    {
        // An out-of-range index returns before anything is added to m_requestableFriends.
        if (friendIndex < 0 || friendIndex >= m_friendSetups.Count)
        {
            return;
        }
        
        FriendSetup friendSetup = m_friendSetups[friendIndex];
        friendSetup.m_FriendRoot.SetActive(friendUnit.IsInitialized);
        
        FriendBundleData friend = m_root.Gamestate.GetSelectedFriend(friendIndex);
        // Only FACEBOOK_CONFIRMED counts as a new ally; otherwise a null entry keeps the list
        // aligned with friend indexes.
        var wasMade2WayFriend = friend != null && friend.FriendStatus == FriendStatus.FACEBOOK_CONFIRMED;
        if (wasMade2WayFriend)
        {
            m_requestableFriends.Add(friend);
            m_hasNewAllies = true;
        }
        else
        {
            m_requestableFriends.Add(null);
        }
        
        if(friendUnit.IsInitialized)
        {
            EnableSpecificCharacterShadow(characterType, friendUnit.Stats.UnitType);
            
            m_characterSlotHandler.ReparentCharacter(characterType, ScreenType.BattleResult, false);
            // Cleared after reparenting, so the unit is not moved a second time.
            friendUnit.IsInitialized = false;

            if (friend != null)
            {
                if (friendSetup.m_TxtPlayerName != null)
                {
                    friendSetup.m_TxtPlayerName.text = friend.CharacterBundle.PlayerName;
                }

                ControllerContainer.SocialData.SetSocialAvatar(this, friendSetup.m_FriendIconRawImage, null, friend);

                // The reputation display is shown only for CONFIRMED friends that have a stored
                // pre-battle value. Example: with an array of length 1, index 1 fails because 0 >=
                // 1 is false, so that display is hidden.
                if (friend.FriendStatus == FriendStatus.CONFIRMED &&
                    m_PreBattleEndFriendReputations.Length - 1 >= friendIndex)
                {
                    friendSetup.m_FriendReputationDisplay.Initialize(friend, m_PreBattleEndFriendReputations[friendIndex]);   
                }
                else
                {
                    friendSetup.m_FriendReputationDisplay.ToggleReputationDisplay(false);
                }
            }
        }

        // The slot is hidden whether or not the friend was set up; SpawnFriends shows both friend
        // slots again.
        m_characterSlotHandler.SetSlotActive(characterType, false);
    }

    private void EnableSpecificCharacterShadow(CharacterType characterSlot, string unitType)
    {
        // If nothing matches the slot or the unit type, no shadow is enabled.
        ShadowReferences matchedList = m_characterShadowReferences.Find(characterShadowList => characterShadowList.m_characterSlot == characterSlot);
        if (matchedList != null)
        {
            CharacterShadowReference matchedShadow = matchedList.m_unitShadow.Find(shadow => shadow.m_unitType == unitType);
            if (matchedShadow != null)
            {
                matchedShadow.m_unitShadow.SetActive(true);
            }
        }
    }
    
    public void SpawnHero()
    {
        m_characterSlotHandler.SetSlotActive(CharacterType.Hero, true);
        // The cheer is triggered one second after the hero slot becomes active.
        m_root.CallDelayed(1.0f, CheerHeros);
    }

    private void CheerHeros()
    {
        // The hero's transform is used directly, while each friend's transform is null-checked
        // before its animator is triggered.
        m_characterSlotHandler.GetCharacterTransform(CharacterType.Hero).GetComponent<Animator>().SetTrigger("Cheer");
        
        if (m_characterSlotHandler.GetCharacterTransform(CharacterType.FriendA) != null)
        {
            m_characterSlotHandler.GetCharacterTransform(CharacterType.FriendA).GetComponent<Animator>().SetTrigger("Cheer");
        }
        if (m_characterSlotHandler.GetCharacterTransform(CharacterType.FriendB) != null)
        {
            m_characterSlotHandler.GetCharacterTransform(CharacterType.FriendB).GetComponent<Animator>().SetTrigger("Cheer");
        }
    }

    public void SpawnFriends()
    {
        m_characterSlotHandler.SetSlotActive(CharacterType.FriendA, true);
        m_characterSlotHandler.SetSlotActive(CharacterType.FriendB, true);
    }

    private void InitializeLoot()
    {
        // Children are collected first because ReparentAndDestroy moves them out of the group,
        // which would change the child list during enumeration.
        List<GameObject> objectsToDelete = new List<GameObject>();
        foreach (Transform childTransform in m_rewardLootGroup.transform)
        {
            objectsToDelete.Add(childTransform.gameObject);
        }
        for (int i = 0; i < objectsToDelete.Count; i++)
        {
            m_root.ReparentAndDestroy(objectsToDelete[i], 0);
        }

        m_lootFromStage = m_root.Gamestate.CurrentStageLoot;

        // Experience display is set up here; its completion callback is what starts spawning the
        // loot slots.
        DisplayExperienceGain();
    }

    public void SavePreviousLevelAndExperience(int score)
    {
        // Stored for ShowStarRating, and the champion flag is captured before the battle's
        // experience changes the level.
        m_score = score;

        m_levelProgress.SaveCurrentExperience();

        m_isChampionsLevel = m_root.Character.IsMaxLevel();
    }

    private void DisplayLootFromStage()
    {
        List<InventoryType> inventoryTypes = new List<InventoryType>();
        // Whitelist of loot types shown on the result screen; any other type, and every tutorial
        // key, is dropped.
        inventoryTypes.InsertRange(inventoryTypes.Count,
            new InventoryType[]
            {
                InventoryType.EQUIPMENT,
                InventoryType.ITEM,
                InventoryType.Consumable,
                InventoryType.CURRENCY,
                InventoryType.Resources,
                InventoryType.UNLOCKS,
                InventoryType.OTHER_ITEM
            });
                
        m_lootForRewardScreenList.Clear();
        foreach (var loot in m_lootFromStage)
        {
            if(inventoryTypes.Contains((InventoryType) loot.Type) && loot.Subtype != (int) InventorySubType.TUTORIALKEY)
            {
                // Currency entries, and other items except friend reputation, are merged by
                // matching an existing entry on Subtype alone. Example: two currency entries of
                // the same subtype with values 100 and 50 become one entry of 150. Equipment,
                // items and friend reputation entries are each added separately.
                if (loot.Type == (int)InventoryType.CURRENCY || // Currency
                    (loot.Type == (int)InventoryType.OTHER_ITEM && 
                     loot.Subtype != (int)InventorySubType.FRIENDREPUTATION)) // Friend reputation changes get their own display
                {
                    // Merge loot of the same subtype
                    if (m_lootForRewardScreenList.Exists(lootData => lootData.Subtype == loot.Subtype))
                    {
                        InventoryData existingLoot = m_lootForRewardScreenList.Find(lootData => lootData.Subtype == loot.Subtype);
                        existingLoot.Value += loot.Value;
                        continue;
                    }
                }
                m_lootForRewardScreenList.Add(loot);
            }
        }

        // Horizontal scrolling turns on at 8 or more entries; 7 entries stay fixed.
        m_lootScrollRect.horizontal = m_lootForRewardScreenList.Count >= 8;
    }

    public IEnumerator InitializeLootPrefabs()
    {
        foreach (var loot in m_lootForRewardScreenList)
        {
            // One slot is spawned per list entry, half a second apart.
            var instantiatedPrefab = Instantiate(m_inventorySlotBlind);
            var inventoryBlind = instantiatedPrefab.GetComponent<InventoryBlind>();
            inventoryBlind.Initialize(loot);
            inventoryBlind.PlayRewardAnimFx();
            // SetParent keeps the world position by default, so the scale is reset to one
            // afterwards.
            instantiatedPrefab.transform.SetParent(m_rewardLootGroup.transform);
            instantiatedPrefab.transform.localScale = Vector3.one;

            if (loot.Subtype == (int) InventorySubType.FRIENDREPUTATION)
            {
                // Each friend reputation entry passes its value and Id to both friend reputation
                // displays.
                foreach (FriendSetup friendSetup in m_friendSetups)
                {
                    friendSetup.m_FriendReputationDisplay.DisplayReputationIncrease(loot.Value, loot.Id);
                }
            }
            
            yield return new WaitForSeconds(0.5f);
        }
    }
    
    private void DisplayLevelUpPopup(System.Action<bool> levelUpPopupAcceptCallback)
    {
        // Stops the loot spawning and experience bar coroutines, so leaving mid-animation does not
        // keep them running.
        StopAllCoroutines();
        m_levelProgress.StopAllCoroutines();

        if (m_levelProgress.HadPlayerLevelUp())
        {
            m_animator.SetTrigger("FadeOut");
            int level = 0;
            // If the player was at max level before the battle, the champion level is shown
            // instead of the normal level.
            level = m_isChampionsLevel ? m_root.Character.GetCurrentChampionLevel() : m_root.Character.GetCurrentLevel();
            // The callback receives true only when the popup is accepted; without a level-up it
            // gets false immediately.
            DIContainer.PopupService.DisplayLevelUpPopup(level, m_isChampionsLevel, false, () => { levelUpPopupAcceptCallback.Invoke(true); });
        }
        else
        {
            levelUpPopupAcceptCallback.Invoke(false);
        }
    }
    
    private void DisplayNewAllies(bool hadLevelUp, System.Action newAlliesContinueCallback)
    {
        if (m_requestableFriends != null && m_requestableFriends.Count > 0 && m_hasNewAllies)
        {
            // A level-up popup has already triggered FadeOut, so FadeIn brings the screen back;
            // otherwise Invite is triggered directly.
            if (hadLevelUp)
            {
                m_animator.SetTrigger("FadeIn");
            }
            else
            {
                m_animator.SetTrigger("Invite");
            }
                        
            // The continue callback is handed to the display, which controls when navigation
            // proceeds.
            m_newAlliesDisplay.Initialize(m_requestableFriends, newAlliesContinueCallback);
            m_closeNewAlliesDisplay = true;
        }
        else
        {
            newAlliesContinueCallback.Invoke();
        }
    }

    private void IntializeReplayButton()
    {
        StageBalancingData stageBalancingData;
        // If no balancing data is found for the stage, the button keeps its current state.
        if (DIContainer.BalancingProvider.TryGetBalancingData(m_root.Gamestate.CurrentStageId, out stageBalancingData))
        {
            // Cannot replay hidden stages and dungeon stages!
            bool isInteractable = 
                m_root.Gamestate.CurrentBattleType != BattleType.Dungeon 
                && stageBalancingData.StageSize == StageSize.DEFAULT;

            m_replayStageButton.interactable = isInteractable;
        }
    }
    
    /// <summary>
    /// Disables the battle result content after a short delay.
    /// </summary>
    public void DisableBattleResultContent()
    {
        StartCoroutine(DisableContentAfter(0.25f));
    }

    private IEnumerator DisableContentAfter(float timeInSeconds)
    {
        yield return new WaitForSeconds(timeInSeconds);
        m_contentParent.SetActive(false);
    }
    
    private void DisplayExperienceGain()
    {
        m_levelProgress.Initialize(m_isChampionsLevel, true, () =>
        {
            StartCoroutine(InitializeLootPrefabs());
        });

        // The listener removes itself on first use, so the bar animates once per add.
        m_uiChild.AddFinished.AddListener(StartXpBarAnimation);
    }

    private void StartXpBarAnimation()
    {
        m_uiChild.AddFinished.RemoveListener(StartXpBarAnimation);
        StartCoroutine(m_levelProgress.AnimateGainedExperience());
    }

    public void ShowStarRating()
    {
        int scoreFxCounter = 0;
        foreach (Animator animator in m_scoreAnimator)
        {
            // Example: with m_score 2 and three animators, the first two show and the third does
            // not.
            if (scoreFxCounter < m_score)
            {
                animator.SetTrigger("Show");
            }
            scoreFxCounter++;
        }
    }
    
    
    [System.Serializable]
    private class FriendSetup
    {
        public GameObject m_FriendRoot;
        public Text m_TxtPlayerName;
        public RawImage m_FriendIconRawImage;
        public FriendReputationDisplay m_FriendReputationDisplay;
    }

    [System.Serializable]
    private class ShadowReferences
    {
        public CharacterType m_characterSlot;
        public List<CharacterShadowReference> m_unitShadow;
    }
    
    [System.Serializable]
    private class CharacterShadowReference
    {
        public string m_unitType;
        public GameObject m_unitShadow;
    }
}
