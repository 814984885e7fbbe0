/*
 * Backs the about screen. It builds a version label from the client version, the balancing version
 * and the store and server API versions, and opens policy and social media links taken from client
 * config or balancing data, skipping any link that is missing or empty.
 */
using SAC.Shared.BalancingData;
using TMPro;
using UnityEngine;

public class AboutUIScene : Chimera.UI.BaseUIScene
{
    [SerializeField]
    private TextMeshProUGUI m_gameVersionNumberText;

    protected override void Awake()
    {
        base.Awake();
        // Registered so the scene can be looked up by type through the registry.
        m_root.Registry.AddMonoBehaviour(this);
    }

	public void Initialize()
    {
        var clientBalancingVersion = DIContainer.BalancingProvider.GetBalancingData<GlobalBalancingData>("BalancingVersion");
        m_gameVersionNumberText.text = string.Format(DIContainer.LocaService.Tr("ui_menu_about_game_version_txt"),
                                                     DIContainerConfiguration.ClientVersionNumber(),
                                                     clientBalancingVersion != null ? clientBalancingVersion.StringValue : string.Empty,
                                                     SACServerConfiguration.ThreeFigureStoreVersion,
                                                     SACServerConfiguration.ThreeFigureServerApiVersion);
    }

    public void GoBackToAccountUi()
    {
        m_uiRoot.SwitchUiState("Menu_Account");
    }

    public void OnPolicyButtonPressed()
    {
        var clientConfig = DIContainer.GetClientConfig();
        if (clientConfig != null && !string.IsNullOrEmpty(clientConfig.PrivacyPolicyURL))
        {
            DebugLog.Log(string.Format("Opening URL: {0}", clientConfig.PrivacyPolicyURL));
            Application.OpenURL(clientConfig.PrivacyPolicyURL);
        }
    }

    public void OnFaqButtonPressed()
    {
    }

    public void OnTermsOfServiceButtonPressed()
    {
        OnPolicyButtonPressed();
    }

    public void OnFollowOnFacebookButtonPressed()
    {
        OpenSocialMediaURL("FollowOnFacebookURL");
    }

    public void OnFollowOnInstagramButtonPressed()
    {
        OpenSocialMediaURL("FollowOnInstagramURL");
    }

    public void OnFollowOnTwitterButtonPressed()
    {
        OpenSocialMediaURL("FollowOnTwitterURL");
    }

    private void OpenSocialMediaURL(string globalBalancingNameId)
    {
        // The argument names a global balancing entry whose string value holds the link; nothing
        // opens when the entry or its value is missing.
        var socialUrl = DIContainer.BalancingProvider.GetBalancingData<GlobalBalancingData>(globalBalancingNameId);
        if (socialUrl != null && !string.IsNullOrEmpty(socialUrl.StringValue))
        {
            DebugLog.Log(string.Format("Opening URL: {0}", socialUrl.StringValue));
            Application.OpenURL(socialUrl.StringValue);
        }
    }
}
