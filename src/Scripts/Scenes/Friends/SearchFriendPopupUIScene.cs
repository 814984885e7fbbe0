/*
 * Runs a popup that looks up another player by an 8-character referral code. While the input field
 * is active, Update re-checks the text whenever it changes and enables the search button or shows
 * the error to match. Initialize sets the placeholder text, resets the result views, caps input at
 * 8 characters and makes finishing the input run SearchPlayersWithReferralCode. A search
 * lowercases the code and answers the player's own code with the no-result view without a request.
 * Any other code goes to the web client behind a loading spinner, and the reply shows either a
 * filled result blind or the no-result view.
 */
using Chimera.UI;
using SAC.Shared.DTO.Friend;
using SAC.Shared.Models;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SearchFriendPopupUIScene : InputFieldBasePopupUIScene
{
    [SerializeField]
    private FriendSearchResultBlind m_friendSearchResultBlind;
    [SerializeField]
    private GameObject m_noResultDisplayGameObject;
    [SerializeField]
    private AnimatedButton m_searchButton;
    [SerializeField]
    private GameObject m_referralCodeNotValidError;

    #region Lifecylce
    protected override void Awake()
    {
        base.Awake();
        m_root.Registry.AddMonoBehaviour(this);
    }

    protected override void Update()
    {
        base.Update();

        // Re-validates only on frames where the field is active and its text changed.
        if(InputActive && InputChanged)
        {
            bool referralCodeIsValid = IsReferralCodeValid(Input);

            m_searchButton.interactable = referralCodeIsValid;
            m_referralCodeNotValidError.SetActive(!referralCodeIsValid);
        }
    }
    #endregion

    #region Public Methods

    public void Initialize()
    {
        Initialize(DIContainer.LocaService.Tr("ui_popup_searchfriend_input_field_default_text"));

        m_referralCodeNotValidError.SetActive(false);
        m_searchButton.interactable = true;
        HideAllSearchResultBlinds();
        // Finishing input on the keyboard triggers the search directly.
        DoneCallback = SearchPlayersWithReferralCode;
        MaxLength = 8;
    }
        
    public void SearchPlayersWithReferralCode()
    {
        CloseKeyboard();
        HideAllSearchResultBlinds();

        // The code is lowercased before validation, before the comparison with the player's own
        // code and before the request.
        string referralCode = Input.ToLower();

        if (!IsReferralCodeValid(referralCode))
        {
            DebugLog.Error("Referral code is not valid! Must be 8 characters.");
            return;
        }

        // Searching for one's own code shows the no-result view and sends no request.
        if (string.Equals(referralCode, ControllerContainer.Account.GetFriendReferralCode()))
        {
            m_noResultDisplayGameObject.SetActive(true);
        }
        else
        {
            m_uiRoot.ShowUIElement("Element_LoadingSpinner");
            DIContainer.SACWebClient.FindByReferralCode((response) =>
            {
                m_uiRoot.HideUIElement("Element_LoadingSpinner");
                // The spinner is hidden before the branch, so it disappears on both the found and
                // not-found replies.
                if (response.FoundReferralCode)
                {
                    m_friendSearchResultBlind.gameObject.SetActive(true);
                    // Passes the found player's level in each of the three classes alongside the
                    // bundle.
                    m_friendSearchResultBlind.Initialize(GetFriendBundleDataFromSearchResponse(response), new Dictionary<ClassSelection, int> {
                    { ClassSelection.Warrior, response.WarriorLevel },
                    { ClassSelection.Archer, response.ArcherLevel },
                    { ClassSelection.Seraphim, response.SeraphimLevel } });
                }
                else
                {
                    m_noResultDisplayGameObject.SetActive(true);
                }
            }, referralCode);
        }
    }
        
    public void CloseSearchFriendPopup()
    {
        CloseKeyboard();
        HideAllSearchResultBlinds();
        m_uiRoot.RemoveUiState(); 
    }

    public void OnCloseButtonPressed() 
    {
        ControllerContainer.UiStack.Back();
    }

    #endregion

    #region Private Methods

    private bool IsReferralCodeValid(string referralCode)
    {
        // For example, "abcd1234" is valid, while "abc" or a null input is not.
        return !string.IsNullOrEmpty(referralCode) && referralCode.Length == 8;
    }

    private FriendBundleData GetFriendBundleDataFromSearchResponse(FindByReferralCodeResponseDto findByReferralCodeResponseDto)
    {
        // Decodes the inventory blob into the response's character data in place before that data
        // is wrapped into the bundle.
        findByReferralCodeResponseDto.CharacterData.Inventory = DIContainer.InventoryBlobHelper.ToInventoryList(findByReferralCodeResponseDto.InventoryBlob);
        return new FriendBundleData
        {
            CharacterBundle = new CharacterBundleData
            {
                PlayerName = findByReferralCodeResponseDto.PlayerName,
                AccountId = findByReferralCodeResponseDto.AccountId,
                Character = findByReferralCodeResponseDto.CharacterData,
                InventoryBlob = findByReferralCodeResponseDto.InventoryBlob
            },
            FacebookId = findByReferralCodeResponseDto.FacebookId,
            GamecenterId = findByReferralCodeResponseDto.GamecenterId,
            GooglePlayId = findByReferralCodeResponseDto.GooglePlayId,
            LastOnlineTimestamp = findByReferralCodeResponseDto.LastOnlineTimestamp,
            Reputation = 1
        };
    }

    private void HideAllSearchResultBlinds() 
    {
        m_friendSearchResultBlind.gameObject.SetActive(false);
        m_noResultDisplayGameObject.SetActive(false);
    }
    #endregion
}
