/*
 * Runs the in-battle pause menu. It shows the music mute state on a label and an icon, lets the
 * player toggle music or retreat from the battle, and shows an optional banner that opens a store
 * link. Awake hooks Initialize to the UI child's AddStarted event, and Start caches the audio
 * manager that Initialize reads. A retreat hands the end of the battle to BattleUIScene, and then
 * OnBattleEndFinished picks the next screen by battle type.
 */
using Chimera.UI;
using SAC.Shared.Enums;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SacGame;

public class PauseUIScene : BaseUIScene
{
    [SerializeField]
    private TextMeshProUGUI m_musicStatusText;
    [SerializeField]
    private Image m_musicIcon;
    [SerializeField]
    private Sprite m_musicIconOn;
    [SerializeField]
    private Sprite m_musicIconOff;
    [SerializeField]
    private AnimatedButton m_retreatButton;
    [SerializeField]
    private RawImage m_adBannerSprite;

    private BattleUIScene m_battleUIScene;
    private AudioManager m_audioManager;

    /// <summary>
    /// Cached mute state set by Initialize; ToggleMusic branches on this value rather than querying
    /// the audio manager.
    /// </summary>
    private bool m_musicMuted;

    private string AdBannerLink
    {
        get
        {
            // Returns one store link on Android and another on every other platform.
            return Application.platform == RuntimePlatform.Android ? "https://play.google.com/store/apps/details?id=com.example.game&hl=en" : "https://appsto.re/de/RUkIN.i";
        }
    }

    private TutorialController m_tutorialController
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<TutorialController>();
        }
    }

    protected override void Awake()
    {
        base.Awake();

        m_battleUIScene = m_root.Registry.GetMonoBehaviour<BattleUIScene>();
        // Initialize runs each time the pause UI is added, so the retreat button and music display
        // reflect the current tutorial and audio state.
        m_uiChild.AddStarted.AddListener(Initialize);
    }

    protected override void Start()
    {
        base.Start();
        m_audioManager = m_root.AudioManager;

        SetupAdBanner();
    }

    public void GoToCamp()
    {
        m_root.CleanupBattlefield();

        // OnBattleEndFinished is passed as the completion callback, so routing to the next screen
        // waits until the battle end has been handled.
        m_battleUIScene.HandleBattleEnd(BattleEndReason.Escaped, 0, false, OnBattleEndFinished);

        ControllerContainer.UiStack.ClearStack();

        m_root.AudioManager.PlayFromAsset("Mus_Menu");
    }

    private void OnBattleEndFinished()
    {
        // Dungeon battles go back to the dungeon UI with the camp as the previous scene, PvP
        // returns to the camp, and every other type goes to the world map.
        if (m_root.Gamestate.CurrentBattleType == BattleType.Dungeon)
        {
            m_root.SACUiLoader.SwitchUiScene<DungeonUiScene>(new DungeonUiScene.DungeonUiSceneParameters() { NextUiScene = "Menu_Dungeon", PreviousScene = "Menu_Camp" });
        }
        else if (m_root.Gamestate.CurrentBattleType == BattleType.PvP)
        {
            m_root.GoToCamp(null, true);
        }
        else
        {
            m_root.SACUiLoader.PrepareSwitchToWorldMap();
        }
    }

    public void ResumePause()
    {
        OnBackButtonPressed();
    }

    private void Initialize()
    {
        // Retreating is blocked while a tutorial is active.
        m_retreatButton.interactable = !m_tutorialController.IsTutorialActive;

        if (m_audioManager.IsMusicMuted())
        {
            m_musicStatusText.text = DIContainer.LocaService.Tr("txt_music_off");
            m_musicIcon.sprite = m_musicIconOff;
            // Resizes the icon to match the sprite just assigned.
            m_musicIcon.SetNativeSize();
            m_musicMuted = true;
        }
        else
        {
            m_musicStatusText.text = DIContainer.LocaService.Tr("txt_music_on");
            m_musicIcon.sprite = m_musicIconOn;
            m_musicIcon.SetNativeSize();
            m_musicMuted = false;
        }
    }

    public void ToggleMusic()
    {
        if (m_musicMuted == true)
        {
            // Unmuting resumes music at full volume and stores the on flag as 1 with volume 1;
            // muting stores 0 for both.
            DIContainer.StorageService.SetInt("SettingsMusicOn", 1);

            m_audioManager.ResumeMusic();
            m_audioManager.SetMusicVolume(1f);
            DIContainer.StorageService.SetFloat("SettingsMusicValue", 1f);
        }
        else
        {
            m_audioManager.PauseMusic();
            DIContainer.StorageService.SetInt("SettingsMusicOn", 0);

            m_audioManager.SetMusicVolume(0f);
            DIContainer.StorageService.SetFloat("SettingsMusicValue", 0f);
        }

        // Re-reads the mute state from the audio manager, which refreshes the label and icon and
        // flips m_musicMuted for the next toggle.
        Initialize();
    }

    private void SetupAdBanner()
    {
        Texture texture;
        if (DIContainer.AssetService.TryGetInterfaceTexture("Banner_Pause", out texture))
        {
            m_adBannerSprite.texture = texture;
            m_adBannerSprite.gameObject.SetActive(true);
        }
    }

    public void VisitBannerAd()
    {
        Application.OpenURL(AdBannerLink);
    }
}
