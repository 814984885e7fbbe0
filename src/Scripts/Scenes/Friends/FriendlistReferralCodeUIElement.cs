/*
 * Shows the account's friend referral code in a text field and opens the search-friend popup as a
 * UI state.
 */
using TMPro;
using UnityEngine;
using Chimera.UI;

public class FriendlistReferralCodeUIElement : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI m_referralCodeText;

    private Root m_root
    {
        get
        {
            return Root.Instance;
        }
    } 

    private UIRoot m_uiRoot
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<UIRoot>();
        }
    }

    private SearchFriendPopupUIScene m_searchFriendPopupUiScene
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<SearchFriendPopupUIScene>();
        }
    }

    public void DisplayReferralCode()
    {
        m_referralCodeText.text = ControllerContainer.Account.GetFriendReferralCode();
    }


    public void OpenReferralCodeInputPopup()
    {
        // The popup is pushed onto the UI stack with the scene's close method as its back handler,
        // then initialized, but only after the UI state has been added.
        m_uiRoot.AddUiState("Popup_SearchFriend", () =>
        {
            ControllerContainer.UiStack.AddUiStateToStack("Popup_SearchFriend", m_searchFriendPopupUiScene.CloseSearchFriendPopup);
            m_searchFriendPopupUiScene.Initialize();
        });
    }
}
