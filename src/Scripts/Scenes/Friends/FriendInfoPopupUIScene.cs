/*
 * Fills a popup with a friend's hero name, level, combat power, main attributes, online state and
 * reputation, and lets the player remove that friend as an ally. Initialize moves the hero into
 * the PvP arena character slot to show the friend's character, and Close moves it back to the
 * screen type stored at Initialize. Removing an ally sends a decline request, updates local friend
 * data, calls the callback given to Initialize and then closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using Chimera.UI;
using SAC.Shared.Models;
using System;
using SAC.Shared.DTO.Friend;
using System.Collections.Generic;
using SAC.Shared.Enums;

public class FriendInfoPopupUIScene : BaseUIScene
{
    [SerializeField]
    private Text m_txtPlayerName;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_txtHeroInfo;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_txtHeroLevel;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_txtCombatPower;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_txtAttackPower;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_txtHealth;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_txtArmor;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_txtMagicResistance;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_txtOnlineState;
    [SerializeField]
    private CharacterInspectionDisplay m_friendInspectionDisplay;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_allyStatusText;
    [SerializeField]
    private RawImage m_rawPlayerPortrait;
    [SerializeField]
    private FriendReputationDisplay m_friendReputationDisplay;
    [SerializeField]
    private GameObject m_removeAllyButton;
    [SerializeField]
    private Image m_socialMediaLogo;
    
    /// <summary>
    /// Screen type the hero slot was on before the popup opened; Close restores it.
    /// </summary>
    private ScreenType m_activeScreenTypeForCharacterSlot;
    private FriendBundleData m_friendData;

    /// <summary>
    /// Called with the removed friend after the decline request returns.
    /// </summary>
    private Action<FriendBundleData> m_removeAllyCallback;

    private CharacterSlotHandler m_characterSlotHandler
    {
        get { return m_root.Registry.GetMonoBehaviour<CharacterSlotHandler>(); }
    }
    protected override void Awake()
    {
        base.Awake();
        if (m_root != null)
        {
            m_root.Registry.AddMonoBehaviour(this);
        }
    }

    /// <summary>
    /// Unregisters the scene from the registry that Awake added it to.
    /// </summary>
    private void OnDestroy()
    {
        if (m_root != null)
        {
            m_root.Registry.RemoveMonoBehaviour<FriendInfoPopupUIScene>();
        }
    }

    public void Initialize(FriendBundleData friendData, ScreenType activeScreenTypeForCharacterSlot, Action<FriendBundleData> removeAllyCallback)
    {
	    // Passing the same friend data again does nothing, so reopening the popup for that friend
	    // keeps the earlier texts and callback.
	    if (friendData == m_friendData)
	    {
		    return;
	    }

	    m_removeAllyCallback = removeAllyCallback;
	    m_activeScreenTypeForCharacterSlot = activeScreenTypeForCharacterSlot;
        m_friendData = friendData;

        InitializeAllTexts();

        if (m_friendInspectionDisplay != null)
        {
            if (m_characterSlotHandler != null)
            {
                // The character slot is switched to the PvP arena setup before the friend's
                // character is displayed in it.
                m_characterSlotHandler.SetSetupActive(ScreenType.PvPArena, true);
                m_characterSlotHandler.ReparentCharacter(CharacterType.Hero, ScreenType.PvPArena, false);
            }
            m_friendInspectionDisplay.DisplayCharacter(friendData.CharacterBundle.Character, friendData.CharacterBundle.PlayerName);
        }
        m_friendReputationDisplay.Initialize(friendData, friendData.Reputation);
        bool isFriend = friendData.FriendStatus == FriendStatus.Friends;
        // The remove button and the status text follow whether the status is Friends.
        m_removeAllyButton.gameObject.SetActive(isFriend);
        m_allyStatusText.text = DIContainer.LocaService.Tr(isFriend? "ui_popup_friend_ally_status_friend" : "ui_popup_friend_ally_status_not_friend");
        
        // The avatar is set only once the popup's game object is enabled.
        m_root.WaitForGameObjectEnabled(gameObject, delegate
        {
            ControllerContainer.SocialData.SetSocialAvatar(this, m_rawPlayerPortrait, m_txtPlayerName, friendData);
            ControllerContainer.SocialData.UpdateAchievementServiceAvatars();
        });

        Sprite logo;
        // The logo is hidden when no social platform icon is found for the friend.
        if (ControllerContainer.SocialData.TryGetSocialPlatformIcon( friendData, out logo))
        {
            m_socialMediaLogo.gameObject.SetActive(true);
            m_socialMediaLogo.sprite = logo;
        }
        else
        {
            m_socialMediaLogo.gameObject.SetActive(false);
        }
    }

    private void InitializeAllTexts()
    {
        var combatPower = m_root.Character.GetCombatPower(m_friendData.CharacterBundle.Character);
        // Attribute values are floats; Mathf.RoundToInt rounds them to whole numbers, with halves
        // going to the even number, so 12.5 shows as 12.
        m_root.Character.GetCharacterMainAttributes(m_friendData.CharacterBundle.Character, out var damage, out var health, out var armor, out var magicResistance);

        // Each text field is optional and is skipped if not assigned.
        if (m_txtPlayerName != null)
        {
            m_txtPlayerName.text = m_friendData.CharacterBundle.PlayerName;
        }

        if (m_txtHeroInfo != null)
        {
            m_txtHeroInfo.text = DIContainer.Character.GetLocalizedCharacterame(m_friendData.CharacterBundle.Character.CharacterId);
        }

        if (m_txtHeroLevel != null)
        {
            m_txtHeroLevel.text = string.Format("{0} {1}", DIContainer.LocaService.Tr("txt_level"), m_friendData.CharacterBundle.Character.Level);
        }
        if (m_txtCombatPower != null)
        {
            m_txtCombatPower.text = combatPower.ToString();
        }
        if (m_txtAttackPower != null)
        {
            m_txtAttackPower.text = Mathf.RoundToInt(damage).ToString();
        }
        if (m_txtHealth != null)
        {
            m_txtHealth.text = Mathf.RoundToInt(health).ToString();
        }
        if (m_txtArmor != null)
        {
            m_txtArmor.text = Mathf.RoundToInt(armor).ToString();
        }
        if (m_txtMagicResistance != null)
        {
            m_txtMagicResistance.text = Mathf.RoundToInt(magicResistance).ToString();
        }
        if (m_txtOnlineState != null)
        {
            m_txtOnlineState.text = ControllerContainer.FriendData.GetLastOnlineStateString(m_friendData);
        }
    }

    /// <summary>
    /// Restores the character slot setup that was active before Initialize and puts the hero back
    /// there.
    /// </summary>
    public void Close()
    {
        if (m_characterSlotHandler != null)
        {
            m_characterSlotHandler.SetSetupActive(m_activeScreenTypeForCharacterSlot, true);
            m_characterSlotHandler.ReparentCharacter(CharacterType.Hero, m_activeScreenTypeForCharacterSlot);
        }
    }

    public void OnRemoveAllyButtonPressed()
    {
        if (m_uiRoot != null)
        {
            m_uiRoot.ShowUIElement("Element_LoadingSpinner");
        }

        // The account id of the friend shown is sent as a one-element list.
        DIContainer.SACWebClient.DeclineFriend(
            response =>
            {
                // The callback does not check the response before removing the friend locally.
                ControllerContainer.FriendData.RemoveFriendData(m_friendData, false);
                m_root.HideLoadingSpinner();

                m_removeAllyCallback?.Invoke(m_friendData);

                // CharacterSetup needs LoadingSpinner to be invalidated first, otherwise it fails to open nextTime
                var loadingSpinnerElement = m_uiRoot.GetUIElementForState("Element_LoadingSpinner");
                if (loadingSpinnerElement != null && loadingSpinnerElement.isActiveAndEnabled)
                {
                    m_root.CallDelayedCustom(new WaitWhile(() => loadingSpinnerElement.isActiveAndEnabled),  OnBackButtonPressed);
                }
                else
                {
                    OnBackButtonPressed();
                }
            },
            new List<string> { m_friendData.CharacterBundle.AccountId });
    }
}
