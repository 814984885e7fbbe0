/*
 * Builds one friend row and runs it in one of three modes: the plain friend list, ally selection
 * before a battle, or the incoming request list. Each public Initialize method stores its
 * callbacks and mode, then funnels into InitializeInFriendlist and Initialize, which fill the
 * texts, icons, gift button and reputation. The avatar and platform icon are filled in only once
 * the object is enabled. In ally selection the row also handles cooldowns, paid refreshes and the
 * select/unselect toggle, and it shares m_friendBundleData with the scene by mutating its
 * timestamps and counters. Button handlers call back to the owning scene or popup, and some then
 * re-run Initialize to rebuild the row.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using SAC.Shared.Models;
using SAC.Shared.Enums;
using System;
using SAC.Shared.BalancingData;
using TMPro;
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared.DTO.Friend;

public class FriendlistBlind : MonoBehaviour
{
    public AnimatedButton SelectButton
    {
        get
        {
            return m_selectButton;
        }
    }

#region   PROTECTED
    [SerializeField]
    private GameObject m_friendStatusNewText;
    [SerializeField]
    private FriendReputationDisplay m_friendReputationDisplay;
    [SerializeField]
    private Text m_txtPlayerName;
    [SerializeField]
    private TextMeshProUGUI m_txtHeroInfo;
    [SerializeField]
    private TextMeshProUGUI m_txtCombatPower;
    [SerializeField]
    private TextMeshProUGUI m_txtOnlineState;
    [SerializeField]
    private TextMeshProUGUI m_recommendedFriendText;
    [SerializeField]
    private RawImage m_rawimgPlayerPortrait;
    [SerializeField]
    private Image m_imgSocialPlatform;
    [SerializeField]
    private Image m_imgHeroPortrait;

    [Header("Requests")]
    [SerializeField]
    private TextMeshProUGUI m_txtRequestSent;
    
    //--------------------------------------
    // Friendlist UIElement for gifting
    //--------------------------------------
    [SerializeField]
    [Header("Sending Gifts")]
    private Image m_imgGiftIcon;
    [SerializeField]
    private GameObject m_btnSendGift;
    [SerializeField]
    private TextMeshProUGUI m_txtGiftAmount;
    [SerializeField]
    private GameObject m_giftsSentIndicator;

    

    //--------------------------------------
    // Friendlist UIElement for BattleInit
    //--------------------------------------
    [SerializeField]
    [Header("Ally Selection")]
    private TextMeshProUGUI m_txtButtonSelect;
    [SerializeField]
    private GameObject m_selectedMarker;
    [SerializeField]
    private AnimatedButton m_selectButton;

    [SerializeField]
    [Header("Ally on Cooldown")]
    private TextMeshProUGUI m_allyAvailableInTimeText;
    [SerializeField]
    private GameObject m_refreshTextGameObject;
    [SerializeField]
    private GameObject m_refreshButtonGameObject;
    [SerializeField]
    private Image m_refreshButtonCurrencyImage;
    [SerializeField]
    private TextMeshProUGUI m_refreshButtonCurrencyAmount;

    [SerializeField]
    [Header("Selection Reward")]
    private TextMeshProUGUI m_selectedFriendRewardAmountText;
    [SerializeField]
    private GameObject m_battleRewardGameObject;

    //--------------------------------------
    // Non-UI stuff we want to store
    //--------------------------------------
    private FriendBundleData m_friendBundleData;
    /// <summary>
    /// Ally selection only: set by InitializeInAllySelection and invoked on every select/unselect
    /// toggle.
    /// </summary>
    private Action<FriendBundleData> m_allySelectionCallback;
    /// <summary>
    /// Request list only: receives the friend and whether the request was accepted.
    /// </summary>
    private Action<FriendBundleData, bool> m_friendAcceptanceCallback;
    private Action<FriendBundleData> m_allyRemoveCallback;


    /// <summary>
    /// Chooses which optional parts of Initialize run. A fresh instance starts as FriendList, the
    /// enum's zero value, because InitializeInFriendlist itself never sets the mode.
    /// </summary>
    private enum UsedInFriendList
    {
        FriendList,
        AllySelection,
        RequestList
    }
    private UsedInFriendList m_usedInFriendList;

    private Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }

    /// <summary>
    /// The lookups below query the registry on every access rather than caching, so they always
    /// return whatever instance is registered at that moment.
    /// </summary>
    private UIRoot m_uiRoot
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<UIRoot>();
        }
    }

    private AllySelectionUIScene m_allySelectionUiScene
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<AllySelectionUIScene>();
        }
    }

    private CharacterSelection m_characterSelection
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<CharacterSelection>();
        }
    }

    /// <summary>
    /// Computed in Initialize and read afterwards by InitializeFriendSelectionReward, so the
    /// cooldown check must run first.
    /// </summary>
    private bool m_isFriendOnCooldown;
    /// <summary>
    /// True means the button offers "select" (the ally is not chosen). False means it offers
    /// "unselect" and the selected marker shows.
    /// </summary>
    private bool m_isButtonInSelectState = true;
#endregion

#region   PUBLIC
    // This scene is used for ally deletion
    public void InitializeInFriendlist(FriendBundleData friendData, Action<FriendBundleData> allyRemoveCallback)
    {
        // Store non-visual variables for later use
        m_friendBundleData = friendData;
        m_allyRemoveCallback = allyRemoveCallback;

        Initialize();
    } // End of InitializeInFriendlist()

    // This scene is used for ally selection
    public void InitializeInAllySelection(FriendBundleData friendData, Action<FriendBundleData> allySelectionCallback, Action<FriendBundleData> allyRemoveCallback)
    {
        // Store non-visual variables for later use
        m_allySelectionCallback = allySelectionCallback;

        // This scene is used for ally selection
        m_usedInFriendList = UsedInFriendList.AllySelection;

        // The mode is set before this call because Initialize branches on it.
        InitializeInFriendlist(friendData, allyRemoveCallback);
    } // End of InitializeInAllySelection()

    // This scene is used for friend request acceptance
    public void InitializeInRequestList(FriendBundleData friendData, Action<FriendBundleData, bool> friendAcceptanceCallback)
    {
        m_friendAcceptanceCallback = friendAcceptanceCallback;
        m_usedInFriendList = UsedInFriendList.RequestList;

        InitializeInFriendlist(friendData, null);
    } // End of InitializeInRequestList()

    private void Initialize()
    {
        InitializeGiftingStuff();
        InitializeTexts();
        InitializeIcons();

        // Avatar and platform icon work is deferred until the GameObject is active, presumably so
        // the avatar loading can run on this enabled component.
        m_root.WaitForGameObjectEnabled(this.gameObject, () =>
        {
            ControllerContainer.SocialData.SetSocialAvatar(this, m_rawimgPlayerPortrait, m_txtPlayerName, m_friendBundleData);

            if (m_imgSocialPlatform != null)
            {
                Sprite platformIcon;

                if (ControllerContainer.SocialData.TryGetSocialPlatformIcon(m_friendBundleData, out platformIcon))
                {
                    m_imgSocialPlatform.gameObject.SetActive(true);
                    m_imgSocialPlatform.sprite = platformIcon;
                }
                else
                {
                    m_imgSocialPlatform.gameObject.SetActive(false);
                }
            }
        });

        if (m_usedInFriendList == UsedInFriendList.AllySelection)
        {
            m_isFriendOnCooldown = ControllerContainer.FriendData.IsFriendOnCooldown(m_friendBundleData.LastUsedCharacterTimestamp);
            InitializeAllyRefresh(m_friendBundleData.LastUsedCharacterTimestamp);
            InitializeFriendSelectionReward();

            // Once the cooldown has fully elapsed, the paid-refresh counter is cleared. For
            // example, with last use 1000, reactivation time 3600 and now 4600 or later, the
            // counter returns to 0. A zero timestamp means the ally was never used, so nothing is
            // reset.
            if (m_friendBundleData.RefreshFriendCharacterAmount > 0 && m_friendBundleData.LastUsedCharacterTimestamp > 0 &&
                m_friendBundleData.LastUsedCharacterTimestamp + ControllerContainer.FriendData.GetFriendReactivationTime() <= DIContainer.TimingService.GetCurrentTimestamp())
            {
                m_friendBundleData.RefreshFriendCharacterAmount = 0;
            }
        }
    }

    private void InitializeFriendSelectionReward()
    {
        if (m_selectedFriendRewardAmountText == null)
        {
            return;
        }

        bool isAcceptedFriend = m_friendBundleData.FriendStatus == FriendStatus.Accepted;

        // Accepted friends show the reward of the next reputation level (Reputation + 1).
        // Recommended or other friends fall back to the balancing entry keyed "0".
        FriendsBalancingData friendsBalancingData = isAcceptedFriend ? DIContainer.BalancingProvider.GetFriendsBalancingData(m_friendBundleData.Reputation + 1) : DIContainer.BalancingProvider.GetBalancingData<FriendsBalancingData>("0");

        if (friendsBalancingData != null)
        {
                        // The reward badge is hidden while the ally is on cooldown or grants no
                        // keys, but the amount text is written either way.
                        bool hasRewardsForUsingFriend = !m_isFriendOnCooldown && friendsBalancingData.PlayerBattleKeys > 0;

                        m_battleRewardGameObject.SetActive(hasRewardsForUsingFriend);
            m_selectedFriendRewardAmountText.text = string.Format("+{0}", DIContainer.FormattingHelper.FormatNumberToDK(friendsBalancingData.PlayerBattleKeys));
        }

    }

    private void InitializeAllyRefresh(long lastUsedCharacterTimestamp)
    {
        // The cooldown text, refresh button and refresh label are shown exactly when the select
        // button is hidden, and the reverse.
        m_allyAvailableInTimeText.gameObject.SetActive(m_isFriendOnCooldown);
        m_refreshButtonGameObject.SetActive(m_isFriendOnCooldown);
        m_refreshTextGameObject.SetActive(m_isFriendOnCooldown);
        m_selectButton.gameObject.SetActive(!m_isFriendOnCooldown);

        if (m_isFriendOnCooldown)
        {
            ShopOfferBalancingData shopOfferBalancingData = DIContainer.BalancingProvider.GetBalancingData<ShopOfferBalancingData>("RefreshFriendCharacter");
            bool hadSale = false;
            // The price depends on RefreshFriendCharacterAmount, the number of paid refreshes
            // already made for this friend. hadSale is not used afterwards.
            KeyValuePair<InventorySubType, float> finalPrice = DIContainer.ShopHelper.GetPrice(m_root.Character.GetFullCharacterData(), m_root.Inventory.GetAllDataUnsorted(), shopOfferBalancingData, default(KeyValuePair<InventorySubType, float>),
                m_friendBundleData.RefreshFriendCharacterAmount, out hadSale);

            // The float price is truncated to int for display.
            m_refreshButtonCurrencyAmount.text = DIContainer.FormattingHelper.FormatNumberToDK((int)finalPrice.Value);

            ControllerContainer.ShopData.SetCurrencySprite(m_refreshButtonCurrencyImage, shopOfferBalancingData.Price.Key);

            m_root.WaitForGameObjectEnabled(this.gameObject, () => StartCoroutine(CountdownAllyReactivationTime(lastUsedCharacterTimestamp)));
        }
    }

    /// <summary>
    /// Runs once per frame until the reactivation time passes. For example, with last use 1000,
    /// reactivation 3600 and now 2000, 2600 seconds remain, shown as 43 min 20 s. At zero or below
    /// it clears the usage data, rebuilds the row through Initialize and stops itself.
    /// </summary>
    private System.Collections.IEnumerator CountdownAllyReactivationTime(long lastUsedCharacterTimestamp)
    {
        while (true)
        {
            long timeStampOfCharacterReactivation = lastUsedCharacterTimestamp + ControllerContainer.FriendData.GetFriendReactivationTime();
            long secondsItTakesUntilReactivation = timeStampOfCharacterReactivation - DIContainer.TimingService.GetCurrentTimestamp();

            TimeSpan reactivationTimeSpan = new TimeSpan(0, 0, 0, (int) secondsItTakesUntilReactivation);
            string timeUntilCharacterReactivation = DIContainer.FormattingHelper.FormatTimeSpanToString(reactivationTimeSpan);

            if (secondsItTakesUntilReactivation > 0)
            {
                m_allyAvailableInTimeText.text = string.Format(DIContainer.LocaService.Tr("ui_popup_allyselection_ally_available"), timeUntilCharacterReactivation);
            }
            else
            {
                m_friendBundleData.LastUsedCharacterTimestamp = 0;
                m_friendBundleData.RefreshFriendCharacterAmount = 0;

                this.Initialize();
                yield break;
            }
            yield return null;
        }
    }

    private void InitializeTexts()
    {
        int championLevel = m_friendBundleData.CharacterBundle.Character.ChampionLevel;
        // The champion level replaces the normal level only when the hero is at max level and has
        // at least one champion level. For example, at max level with champion level 3 the text
        // reads "<champion label> 3".
        bool isUsingChamponLevelString = (m_friendBundleData.CharacterBundle.Character.Level == m_root.Character.MaxLevel) && championLevel > 0;
     
        string levelString = isUsingChamponLevelString ? DIContainer.LocaService.Tr("generic_txt_championlevel") + " " + championLevel : DIContainer.LocaService.Tr("txt_level") + " " + m_friendBundleData.CharacterBundle.Character.Level;

        if (m_txtPlayerName != null)
        {
            m_txtPlayerName.text = m_friendBundleData.CharacterBundle.PlayerName;
        }

        if (m_txtHeroInfo != null)
        {
            m_txtHeroInfo.text = DIContainer.Character.GetLocalizedCharacterame(m_friendBundleData.CharacterBundle.Character.CharacterId) + " " + levelString;
        }

        if (m_txtOnlineState != null)
        {
            m_txtOnlineState.text = ControllerContainer.FriendData.GetLastOnlineStateString(m_friendBundleData);
        }

        if (m_txtCombatPower != null)
        {
            int cp = m_friendBundleData.CharacterBundle.Character.CombatPower;

            // A non-positive stored combat power is treated as missing and recomputed locally from
            // the character.
            if (cp <= 0)
            {
                cp = m_root.Character.GetCombatPower(m_friendBundleData.CharacterBundle.Character);
            }

            m_txtCombatPower.text = string.Format(DIContainer.LocaService.Tr("txt_abbr_combatpower"), DIContainer.FormattingHelper.FormatNumberToDK(cp));
        }

        InitializeRequestSentText();
        InitializeGiftingAmount();
        InitializeReputationDisplay();
    }

    private void InitializeRequestSentText()
    {
        if(m_txtRequestSent == null)
        {
            return;
        }

        // Always hidden when the row is (re)built.
        m_txtRequestSent.enabled = false;
    }

    private void InitializeGiftingAmount()
    {
        if (m_txtGiftAmount == null)
        {
            return;
        }

        // "?" is shown if no balancing data exists for the current reputation.
        string amountText = "?";

        int currentReputationLevel = m_friendBundleData.Reputation;
        // The gift amount uses the current reputation level, whereas the selection reward uses
        // Reputation + 1.
        FriendsBalancingData friendsBalancingData = DIContainer.BalancingProvider.GetFriendsBalancingData(currentReputationLevel);

        if(friendsBalancingData != null)
        {
            amountText = friendsBalancingData.SendKeysAmount.ToString();
        }else
        {
            DebugLog.Error(GetType(), "Couldn't find FriendsBalancingData for reputation (NameId): " + currentReputationLevel);
        }

        
        m_txtGiftAmount.text = string.Format("{0} {1}", DIContainer.LocaService.Tr("menu_friends_btn_sendkey"), amountText); 
    }

    private void InitializeReputationDisplay()
    {
        if (m_usedInFriendList == UsedInFriendList.AllySelection)
        {
            // In ally selection, recommended (not yet befriended) players show the "new" markers
            // instead of a reputation display. In the other modes the reputation is always
            // initialized when the display exists.
            bool isNewFriend = m_friendBundleData.FriendStatus == FriendStatus.Recommended;

            if (m_friendStatusNewText != null)
            {
                m_friendStatusNewText.gameObject.SetActive(isNewFriend);
            }

            if (m_recommendedFriendText != null)
            {
                m_recommendedFriendText.gameObject.SetActive(isNewFriend);
            }

            if (m_friendReputationDisplay != null)
            {
                if (!isNewFriend)
                {
                    m_friendReputationDisplay.Initialize(m_friendBundleData, m_friendBundleData.Reputation);
                }
                else
                {
                    m_friendReputationDisplay.ToggleReputationDisplay(false);
                }
            }
        }else if (m_friendReputationDisplay != null)
        {
            m_friendReputationDisplay.Initialize(m_friendBundleData, m_friendBundleData.Reputation);
        }
    }

    private void InitializeIcons()
    {
        Sprite icon;
        // If no "Avatar_<CharacterId>" sprite exists, the portrait keeps whatever sprite it
        // already had.
        bool isAvatarSpriteAvailable = m_root.SpriteAssignment.TryGetSprite("Avatar_" + m_friendBundleData.CharacterBundle.Character.CharacterId, out icon);

        if (isAvatarSpriteAvailable)
        {
            m_imgHeroPortrait.sprite = icon;
        }
    }

    /// <summary>
    /// Also called after a successful gift send. It needs both the button and the indicator, and
    /// changes nothing if the "SendResourcesTimeout" entry is missing.
    /// </summary>
    public void InitializeGiftingStuff()
    {
        if (m_btnSendGift != null && m_giftsSentIndicator != null)
        {
            GlobalBalancingData giftingTimeout = null;
            bool foundBalancingData = DIContainer.BalancingProvider.TryGetBalancingData<GlobalBalancingData>("SendResourcesTimeout", out giftingTimeout);

            if (foundBalancingData)
            {
                long now = DIContainer.TimingService.GetCurrentTimestamp();
                // Sending is allowed only strictly after the timeout. For example, with a last
                // send at 1000, a timeout of 86400 and now 87400, the sum equals now, so the
                // button stays hidden until the next second.
                bool canBeUsed = m_friendBundleData.LastKeySendTimestamp + giftingTimeout.NumberValue < now;

                m_btnSendGift.gameObject.SetActive(canBeUsed);
                m_giftsSentIndicator.SetActive(!canBeUsed);
            }
        }
    }

    public void OnInspectButtonPressed()
    {
        DIContainer.PopupService.DisplayFriendInfoPopup(m_friendBundleData, OnAllyRemovedCallback);
    }

    private void OnAllyRemovedCallback(FriendBundleData friendData)
    {
        // The parameter is ignored; the callback receives this row's own data. The row is
        // destroyed whether or not a callback was supplied.
        if (m_allyRemoveCallback != null)
        {
            m_allyRemoveCallback.Invoke(m_friendBundleData);
        }

        m_root.ReparentAndDestroy(this.gameObject);
    }

    public void OnSelectButtonPressed()
    {
        // Only ally-selection rows have this callback, so the button does nothing in the other
        // modes.
        if (m_allySelectionCallback != null)
        {
            m_isButtonInSelectState = !m_isButtonInSelectState;
            RefreshButtonState();
            m_allySelectionCallback.Invoke(m_friendBundleData);
        }
    }

    public void OnRefreshButtonPressed()
    {
        // Whatever flag is passed, the callback clears the cooldown and counts one more refresh,
        // which feeds the next GetPrice call. It then rebuilds the row and bumps the battle
        // analytics counter.
        m_allySelectionUiScene.OnRefreshAlly(m_friendBundleData, (bool successfulRefresh) =>
        {
            m_friendBundleData.LastUsedCharacterTimestamp = 0;
            m_friendBundleData.RefreshFriendCharacterAmount++;

            this.Initialize();

            ControllerContainer.BattleData.AnalyticsData.FriendsRefreshed++;
        });
    }

    public void Unselect()
    {
        // The select text doubles as the marker that this row has selection UI. The visual update
        // is left to the scene's RefreshAllyBlindStates.
        if (m_txtButtonSelect != null)
        {
            m_isButtonInSelectState = true;

            m_allySelectionUiScene.RefreshAllyBlindStates();
        }
    }

    public void SetSelectButtonInteractable(bool interactable)
    {
        // A row in the unselect state keeps its current interactable value, so an already chosen
        // ally can still be deselected while others are disabled.
        if (m_isButtonInSelectState)
        {
            m_selectButton.interactable = interactable;
        }
    }

    public void OnAcceptanceSelected(bool isAccepted)
    {
        if(m_friendAcceptanceCallback == null)
        {
            return;
        }

        m_friendAcceptanceCallback(m_friendBundleData, isAccepted);
    }

    public void OnSendGiftButtonPressed()
    {
        m_uiRoot.ShowUIElement("Element_LoadingSpinner");
        DIContainer.SACWebClient.SendResources((response) =>
        {
            // On failure the spinner is hidden and the timestamp is left unchanged, so the gift
            // button stays available.
            if (response == null || response.Result != RESTResultEnum.Success )
            {
                DebugLog.Error(GetType(), "Send gift result: " + (response != null ? response.Result.ToString() : "null"));
                m_root.HideLoadingSpinner();
                return;
            }
            else if (ControllerContainer.EventRegistry.OnGiftSent != null)
            {
                ControllerContainer.EventRegistry.OnGiftSent();
            }

            m_root.HideLoadingSpinner();
            // The send time is stamped locally rather than reloaded, and then the gift button is
            // re-evaluated against the timeout.
            m_friendBundleData.LastKeySendTimestamp = DIContainer.TimingService.GetCurrentTimestamp();
            this.InitializeGiftingStuff();
            m_root.Registry.GetMonoBehaviour<FriendlistUICategoryAllies>().RefreshSendAllGiftsButton();
        }, new List<string>() { m_friendBundleData.CharacterBundle.AccountId });
    }
    

    /// <summary>
    /// Matches by AccountId only. It updates the state but not the visuals, so RefreshButtonState
    /// must be called afterwards.
    /// </summary>
    public void UpdateSelectButtonState(List<FriendBundleData> currentlySelectedFriends)
    {
        m_isButtonInSelectState = !currentlySelectedFriends.Exists((FriendBundleData friendDataCollection) => friendDataCollection.CharacterBundle.AccountId == m_friendBundleData.CharacterBundle.AccountId);
    }

    public void RefreshButtonState()
    {
        // Both references must be set; otherwise the state changes without any visible effect.
        if (m_txtButtonSelect != null && m_selectedMarker != null)
        {
            if (m_isButtonInSelectState)
            {
                m_txtButtonSelect.text = DIContainer.LocaService.Tr("txt_friend_list_select");
                m_selectedMarker.SetActive(false);
            }
            else
            {
                m_txtButtonSelect.text = DIContainer.LocaService.Tr("txt_friend_list_unselect");
                m_selectedMarker.SetActive(true);
            }
        }
    }
#endregion

} // End of FriendlistBlind
