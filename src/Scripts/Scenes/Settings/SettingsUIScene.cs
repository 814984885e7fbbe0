/*
 * Drives the settings screen: music and sound toggles with volume sliders, plus one toggle per
 * local-notification type, all stored through StorageService keys. Each time the screen starts
 * being added, VerifySoundUiSettings and VerifyNotificationSettings reload the controls from
 * storage, with 1 as the default for every value. m_uiInteractionEnabled becomes true only once
 * the add finishes and false when removal starts, and the music, sound and slider handlers return
 * early outside that window. Slider changes go through ChangeMusicVolumeSetting or
 * ChangeSoundVolumeSetting, which apply the volume, keep the toggle in step and save the value.
 * Sound changes also play an example sound, throttled by m_soundSetupDelay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared;
using UnityEngine;
using UnityEngine.UI;

public class SettingsUIScene : BaseUIScene
{
    #region Serialized Private Fields

    [SerializeField]
    private AnimatedToggle m_musicToggle;
    [SerializeField]
    private Animator m_musicToggleAnimator;
    [SerializeField]
    private Slider m_musicSlider;
    [SerializeField]
    private AnimatedToggle m_soundToggle;
    [SerializeField]
    private Animator m_soundToggleAnimator;   
    [SerializeField]
    private Slider m_soundSlider;
    /// <summary>
    /// Pairs each notification type with its toggle; filled in the inspector.
    /// </summary>
    [SerializeField]
    private List<NotificationSetting> m_notificationSettings; 
    [SerializeField]
    private string m_exampleSoundAssetName;
    /// <summary>
    /// Seconds that must pass after one example sound before another may play.
    /// </summary>
    [SerializeField]
    private float m_soundSetupDelay;
    #endregion

    #region Private Properties

    private AudioManager m_audioManager { get { return m_root.AudioManager; } }

    #endregion

    #region Private Fields

    /// <summary>
    /// True only between AddFinished and RemoveStarted; it stops control changes made while the
    /// screen animates in or out from being written back.
    /// </summary>
    private bool m_uiInteractionEnabled;
    /// <summary>
    /// Cleared while an example sound's cooldown runs.
    /// </summary>
    private bool m_isExampleSoundPlayingEnabled = true;

    #endregion

    #region Lifecycle

    protected override void Awake()
    {
        base.Awake();

        if (m_root != null)
        {
            m_root.Registry.AddMonoBehaviour(this);
        }
    }

    protected override void Start()
    {
        base.Start();

        m_uiChild.AddStarted.AddListener(VerifySoundUiSettings);
        m_uiChild.AddStarted.AddListener(VerifyNotificationSettings);

        m_uiChild.AddFinished.AddListener(() =>
        {
            m_uiInteractionEnabled = true;
        });

        m_uiChild.RemoveStarted.AddListener(() =>
        {
            m_uiInteractionEnabled = false;
        });
    }


    #endregion

    #region Public Methods

    public void GoBackToAccountUi()
    {
        m_uiRoot.SwitchUiState("Menu_Account");
    }

    public void ToggleMusic(bool toggleMusicOn)
    {
        if (!m_uiInteractionEnabled)
        {
            return;
        }

        DIContainer.StorageService.SetInt("SettingsMusicOn", toggleMusicOn ? 1 : 0);

        if (toggleMusicOn)
        {
            m_root.AudioManager.PlayFromAsset("Mus_Menu");
            // Switching music on with the slider at 0 raises it to full volume; any non-zero
            // slider value is kept.
            if (m_musicSlider.normalizedValue == 0)
            {
                ChangeMusicVolumeSetting(1);
                m_musicSlider.normalizedValue = 1;
            }
        }
        else
        {
            // Switching off pauses the music and moves the slider to 0, which is also what
            // ChangeMusicVolumeSetting treats as off.
            m_audioManager.PauseMusic();
            m_musicSlider.normalizedValue = 0;
        }
    }

    public void ToggleSound(bool toggleSoundOn)
    {
        if(!m_uiInteractionEnabled)
        {
            return;
        }

        if(toggleSoundOn)
        {
            m_audioManager.UnmuteAllSounds();
            m_soundSlider.normalizedValue = 1;
        }
        else
        {
            m_audioManager.MuteAllSounds();
            m_soundSlider.normalizedValue = 0;
        }
        DIContainer.StorageService.SetInt("SettingsSoundOn", toggleSoundOn ? 1 : 0);
    }

    public void OnMusicSliderChanged()
    {
        if (!m_uiInteractionEnabled)
        {
            return;
        }
        ChangeMusicVolumeSetting(m_musicSlider.normalizedValue);
    }

    private void ChangeMusicVolumeSetting(float normalizedMusicSettingValue)
    {
        m_audioManager.SetMusicVolume(normalizedMusicSettingValue);
        // A volume of exactly 0 turns the music toggle off; any positive value turns it on.
        m_musicToggle.isOn = normalizedMusicSettingValue > 0;
        DIContainer.StorageService.SetFloat("SettingsMusicValue", normalizedMusicSettingValue);
    }

    public void OnSoundSliderChanged()
    {
        if (!m_uiInteractionEnabled)
        {
            return;
        }

        ChangeSoundVolumeSetting(m_soundSlider.normalizedValue);
    }

    private void ChangeSoundVolumeSetting(float normalizedSoundSettingValue)
    {
        m_audioManager.SetSfxVolume(normalizedSoundSettingValue);
        // Assigns the toggle state and branches on it in one step; for example, 0.4 leaves the
        // toggle on and unmutes, while 0 turns it off and mutes every sound.
        if (m_soundToggle.isOn = normalizedSoundSettingValue > 0)
        {
            m_audioManager.UnmuteAllSounds();
        }

        else
        {
            m_audioManager.MuteAllSounds();
        }
        DIContainer.StorageService.SetFloat("SettingsSoundValue", normalizedSoundSettingValue);

        // The first change plays the example sound; further changes within m_soundSetupDelay
        // seconds stay silent until the coroutine re-enables it.
        if (m_isExampleSoundPlayingEnabled)
        {
            m_isExampleSoundPlayingEnabled = false;
            m_audioManager.PlayFromAsset(m_exampleSoundAssetName);
            StartCoroutine(ReactivateExampleSoundPlaying());
        }
    }

    private IEnumerator ReactivateExampleSoundPlaying()
    {
        yield return new WaitForSeconds(m_soundSetupDelay);
        m_isExampleSoundPlayingEnabled = true;
    }

    public void ToggleExpeditionNotifications(bool toggleOn)
    {
        ToggleNotifications(SacLocalNotificationType.Expedition, toggleOn);
    }

    public void ToggleDailyRewardNotifications(bool toggleOn)
    {
        ToggleNotifications(SacLocalNotificationType.DailyReward, toggleOn);
    }

    public void ToggleSpecialEventNotifications(bool toggleOn)
    {
        ToggleNotifications(SacLocalNotificationType.SpecialEvent, toggleOn);
    }

    public void TogglePurchaseEventNotifications(bool toggleOn)
    {
        ToggleNotifications(SacLocalNotificationType.PurchaseEvent, toggleOn);
    }

    private void ToggleNotifications(SacLocalNotificationType type, bool toggleOn)
    {
        DebugLog.Log("Set " + type.ToString() + " notifications to :" + toggleOn);
        // The storage key per type comes from balancing data, holding 1 for on and 0 for off;
        // switching a type off also cancels its pending notifications, and switching it on
        // schedules nothing here.
        DIContainer.StorageService.SetInt(m_root.Balancing.GetSettingsNameForNotificationType(type), toggleOn ? 1 : 0);
        if(!toggleOn)
        {
            DIContainer.GetLocalNotificationService().CancelAllNotificationsOfType(type);
        }
    }

    /// <summary>
    /// Routes both volumes to 1 through the change methods, so values are saved and toggles synced,
    /// then switches every notification toggle on; it does not check m_uiInteractionEnabled.
    /// </summary>
    public void ResetSettingsToDefault()
    {
        DebugLog.Log("Resetting all settings back to the default values.");
        ChangeMusicVolumeSetting(1);
        m_musicSlider.normalizedValue = 1;
        ChangeSoundVolumeSetting(1);
        m_soundSlider.normalizedValue = 1;
        for (int i = 0; i < m_notificationSettings.Count; i++)
        {
            m_notificationSettings[i].m_SettingsToggle.isOn = true;
        }
    }

    public void OnRestorePurchaseButtonPressed()
    {
        DebugLog.Log("Restore Purchase is currently not implemented.");
    }

    private void VerifySoundUiSettings()
    {
        // The default of 1 means that with no saved settings, music and sound show as on at full
        // volume.
        bool isMusicOn = DIContainer.StorageService.GetInt("SettingsMusicOn", 1) == 1;
        float musicVolume = DIContainer.StorageService.GetFloat("SettingsMusicValue", 1);
        bool isSoundOn = DIContainer.StorageService.GetInt("SettingsSoundOn", 1) == 1;
        float soundVolume = DIContainer.StorageService.GetFloat("SettingsSoundValue", 1);
        m_musicToggle.isOn = isMusicOn;
        // The animator's Active flag is set alongside isOn so the toggle graphic matches the
        // loaded state.
        m_musicToggleAnimator.SetBool("Active", isMusicOn);
        m_musicSlider.normalizedValue = musicVolume;
        m_soundToggle.isOn = isSoundOn;
        m_soundToggleAnimator.SetBool("Active", isSoundOn);
        m_soundSlider.normalizedValue = soundVolume;
    }

    private void VerifyNotificationSettings()
    {
        for(int i = 0; i < m_notificationSettings.Count; i ++)
        {
            // A type with no stored value counts as on.
            bool isNotificationTypeOn = DIContainer.StorageService.GetInt(m_root.Balancing.GetSettingsNameForNotificationType(m_notificationSettings[i].m_SacLocalNotificationType), 1) == 1;
            m_notificationSettings[i].m_SettingsToggle.isOn = isNotificationTypeOn;
        }
    }
    #endregion

    [Serializable]
    private class NotificationSetting
    {
        public SacLocalNotificationType m_SacLocalNotificationType;
        public AnimatedToggle m_SettingsToggle;
    }
}
