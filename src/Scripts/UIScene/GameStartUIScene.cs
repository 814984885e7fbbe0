/*
 * Drives the login screen: each button handler either logs in directly (guest) or first signs in
 * to a social or achievement service and continues in a callback. On success the handler shows the
 * loading spinner, records a platform name on the account and calls ContentLoader.Login with the
 * obtained id in one of three argument positions. Login then calls GoToStartScreen, which hides
 * the spinner and opens character selection.
 */
using Chimera.UI;

public class GameStartUIScene : BaseUIScene
{
    [UnityEngine.SerializeField]
    private AnimatedButton m_btnFacebookLogin;

    [UnityEngine.SerializeField]
    private AnimatedButton m_btnGamecenterLogin;

    //---Unity---------------------------------------------------------------------
    protected override void Start()
    {
        base.Start();

        // Registers this scene in the root registry so other code can look it up by type.
        this.m_root.Registry.AddMonoBehaviour<GameStartUIScene>(this);

        // Buttons for services that are not active stay visible but are made non-interactable. A
        // button not assigned in the Inspector is skipped.
        if (this.m_btnFacebookLogin != null && !ControllerContainer.SocialData.IsFacebookActive())
        {
            this.m_btnFacebookLogin.interactable = false;
        }

        if (this.m_btnGamecenterLogin != null && !ControllerContainer.SocialData.IsAchievementServiceActive())
        {
            this.m_btnGamecenterLogin.interactable = false;
        }
    }


    //---public--------------------------------------------------------------------
    public void GuestLogin()
    {
        this.m_uiRoot.ShowUIElement("Element_LoadingSpinner");

        // An empty id records the platform as Unlinked. Otherwise the guest login is recorded
        // under the same platform name as GoogleplayLogin and passes the id in the same third
        // position.
        string achievementServiceId = ControllerContainer.SocialData.GetAchievementServiceIdFromPlugin();
        ControllerContainer.Account.SetLastLoginPlatform(string.IsNullOrEmpty(achievementServiceId) ? "Unlinked" : "Googleplay");

        this.m_root.ContentLoader.Login(string.Empty, string.Empty, achievementServiceId, this.GoToStartScreen, true);
    }


    public void FacebookLogin()
    {
        ControllerContainer.SocialData.LoginFacebook(this.FacebookLoginCallback);
    }


    public void GameCenterLogin()
    {
        ControllerContainer.SocialData.LoginAchievementService(this.GamecenterLoginCallback);
    }


    public void GoogleplayLogin()
    {
        ControllerContainer.SocialData.LoginAchievementService(this.GoogleplayLoginCallback);
    }


    //---private-------------------------------------------------------------------
    private void GamecenterLoginCallback(bool success)
    {
        // A failed sign-in returns without showing the spinner, leaving the user on this screen.
        if (!success)
            return;

        this.m_uiRoot.ShowUIElement("Element_LoadingSpinner");

        ControllerContainer.Account.SetLastLoginPlatform("Gamecenter");

        // The achievement-service id goes in the second Login argument here, whereas
        // GoogleplayLoginCallback passes the same call's result third and the Facebook callback
        // fills the first.
        this.m_root.ContentLoader.Login(string.Empty, ControllerContainer.SocialData.GetAchievementServiceIdFromPlugin(), string.Empty, this.GoToStartScreen, true);
    }


    private void GoogleplayLoginCallback(bool success)
    {
        if (!success)
            return;

        this.m_uiRoot.ShowUIElement("Element_LoadingSpinner");

        ControllerContainer.Account.SetLastLoginPlatform("Googleplay");

        this.m_root.ContentLoader.Login(string.Empty, string.Empty, ControllerContainer.SocialData.GetAchievementServiceIdFromPlugin(), this.GoToStartScreen, true);
    }


    private void FacebookLoginCallback(bool success)
    {
        if (!success)
            return;

        this.m_uiRoot.ShowUIElement("Element_LoadingSpinner");

        ControllerContainer.Account.SetLastLoginPlatform("Facebook");

        this.m_root.ContentLoader.Login(ControllerContainer.SocialData.GetFacebookIdFromPlugin(), string.Empty, string.Empty, this.GoToStartScreen, true);
    }


    private void GoToStartScreen()
    {
        // Runs as the Login completion callback, so the spinner shown by the login handlers is
        // hidden before switching to character selection.
        this.m_root.HideLoadingSpinner();
        this.m_root.ContentLoader.GoToCharacterSelection(true, false, null);
    }
}
