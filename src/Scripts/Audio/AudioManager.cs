/*
 * Plays music, looping and one-shot sound effects and ambient level changes for a Unity scene,
 * with volumes set through exposed AudioMixer parameters on a -40 to 0 dB scale. Music alternates
 * between two looping AudioSources on this object: each new track goes to the requested group, the
 * previous one is moved to the second track group, and a coroutine crossfades the two mixer
 * parameters. Effects get their own GameObjects, kept in a loop list and a one-shot list; Update
 * drives loop fades, keeps this object on the main camera and once per second destroys sources
 * that have stopped. Start builds the lists, the asset manager and the parameter names that the
 * other methods rely on, and clips come from the delegate set with SetAssetLoadingFunction.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;
using System.Collections;
using System;

public class AudioManager : MonoBehaviour
{
    [SerializeField]
    [Header("Music")]
    private AudioMixerGroup m_musicMaster;

    [SerializeField]
    private AudioMixerGroup m_musicTrack1;

    [SerializeField]
    private AudioMixerGroup m_musicTrack2;

    [SerializeField]
    private float m_crossfadeDurationInSec;

    [SerializeField]
    private GameObject m_trashCan;

    /// <summary>
    /// The two music sources swap roles on each PlayMusic call; they live on this object and are
    /// never put in the cleanup lists, so they are never destroyed.
    /// </summary>
    private readonly AudioSource[] m_musicAudioSources = new AudioSource[2];

    /// <summary>
    /// Flipped on every AssignNewMainAudioSource call. When true, index 0 is the current track and
    /// index 1 the outgoing one; it starts false, so the first track plays on index 0.
    /// </summary>
    private bool m_musicTrack1IsUsed;

    /// <summary>
    /// Set while a crossfade coroutine runs. A fade-out-only request made during this time is
    /// dropped.
    /// </summary>
    private bool m_crossfadeInProgress;

    /// <summary>
    /// Generation counter for fade coroutines: each new one takes the next value, and any older
    /// coroutine whose value no longer matches exits on its next frame, so the newest fade wins.
    /// </summary>
    private int m_crossfadeId;

    [SerializeField]
    [Header("Sounds")]
    private AudioMixerGroup m_soundMaster;

    /// <summary>
    /// Multiplied into each effect's source volume. The shown code never changes it from 1, so the
    /// settings volume reaches effects only through the sound master mixer parameter.
    /// </summary>
    private float m_sfxVolume = 1.0f;
    /// <summary>
    /// Interval between CleanupAudioSources runs, counted in unscaled time.
    /// </summary>
    private float m_sourceCleanupTick = 1.0f; //In seconds

    private float m_sourceCleanupTickCurrent;
    private List<AudioSource> m_loopAudioSources;
    private List<AudioSource> m_oneshotSources;
    private List<AudioFadeEffect> m_fadeEffects = new List<AudioFadeEffect>();

    [Header("Ambient")]
    [SerializeField]
    private AudioMixerGroup m_ambientSounds;

    [SerializeField]
    private float m_ambientFadeDuration;

    /// <summary>
    /// Ambient parameter value read from the mixer at Start; it is the 1.0 point of the ambient
    /// volume scale.
    /// </summary>
    private float m_ambientMaxVolume;
    /// <summary>
    /// Floor of the normalized scale. Normalized 0 maps here and 1 maps to 0 dB.
    /// </summary>
    private const float m_minVolume = -40;

    public Func<string, UnityEngine.Object> m_AssetLoadingFunction;

    private AudioAssetManager m_audioAssetManager;
    public AudioAssetReferences m_assetReference;

    private Camera m_mainCamera;
    private bool m_soundsMuted = false;

    public AudioMixerGroup AmbientSounds { get { return m_ambientSounds; } }
    /// <summary>
    /// The volume parameter names are "&lt;group name&gt;Volume", so each mixer must expose a
    /// parameter named that way. They stay null if Start returns early.
    /// </summary>
    private string m_musicMasterVolume;
    private string m_soundMasterVolume;
    private string m_musicTrack1Volume;
    private string m_musicTrack2Volume;
    private string m_ambientVolume;

    private void Start()
    {
        // Creates the sources before the asset check, so the music sources and lists exist even
        // when the asset reference is missing.
        m_sourceCleanupTickCurrent = m_sourceCleanupTick;
        CreateAudioSources();

        if (m_assetReference)
        {
            m_audioAssetManager = gameObject.AddComponent<AudioAssetManager>();
            m_audioAssetManager.Initialize(m_assetReference);
        }
        else
        {
            DebugLog.Error(GetType(), "Could not find the audio asset reference! Please ensure it is linked to from the AudioManager script!");
            // With no asset reference, the parameter names, ambient level and stored settings
            // below are never set up.
            return;
        }

        m_soundsMuted = false;
        m_musicMasterVolume = m_musicMaster.name + "Volume";
        m_soundMasterVolume = m_soundMaster.name + "Volume";
        m_musicTrack1Volume = m_musicTrack1.name + "Volume";
        m_musicTrack2Volume = m_musicTrack2.name + "Volume";
        m_ambientVolume = m_ambientSounds.name + "Volume";

        // The mixer's ambient level at startup becomes the ceiling used by
        // GetUnnormalizedAmbientVolumeDb.
        m_ambientSounds.audioMixer.GetFloat(m_ambientVolume, out m_ambientMaxVolume);

        // Track 1 starts at -40 dB. The first PlayMusic copies this silent level to track 2 and
        // then fades track 1 up to 0 dB, so the first track fades in.
        m_musicTrack1.audioMixer.SetFloat(m_musicTrack1Volume, GetUnnormalizedVolumeDb(0.0f));
        VerifyAudioSettings();
    }

    /// <summary>
    /// Reapplies the stored settings: on/off flags, where 1 means on and the default is on, and
    /// normalized 0..1 volumes. It can be called again after the settings change.
    /// </summary>
    public void VerifyAudioSettings()
    {
        var musicEnabled = DIContainer.StorageService.GetInt("SettingsMusicOn", 1) == 1;
        if (musicEnabled)
        {
            ResumeMusic();
        }
        else
        {
            StopMusic();
        }
        var musicVolume = DIContainer.StorageService.GetFloat("SettingsMusicValue", 1.0f);
        SetMusicVolume(musicVolume);

        var soundEnabled = DIContainer.StorageService.GetInt("SettingsSoundOn", 1) == 1;
        if (soundEnabled)
        {
            UnmuteAllSounds();
        }
        else
        {
            MuteAllSounds();
        }
        var soundVolume = DIContainer.StorageService.GetFloat("SettingsSoundValue", 1.0f);
        SetSfxVolume(soundVolume);
    }

    public void SetAssetLoadingFunction(Func<string, UnityEngine.Object> assetLoadingFunction)
    {
        m_AssetLoadingFunction = assetLoadingFunction;
    }

    public void SetSfxVolume(float volume)
    {
        if (m_soundMaster != null)
        {
            m_soundMaster.audioMixer.SetFloat(m_soundMasterVolume, GetUnnormalizedVolumeDb(volume));
        }
    }

    public void SetMusicVolume(float volume)
    {
        if (m_musicMaster != null)
        {
            m_musicMaster.audioMixer.SetFloat(m_musicMasterVolume, GetUnnormalizedVolumeDb(volume));
        }
    }
    /// <summary>
    /// Maps a normalized volume linearly onto -40..0 dB: 0 gives -40, 0.5 gives -40 + 20 = -20, and
    /// 1 gives 0.
    /// </summary>
    float GetUnnormalizedVolumeDb(float volume)
    {
        return m_minVolume + volume * Mathf.Abs(m_minVolume);
    }

    public void Update()
    {
        UpdateLoopedSources();
        UpdatePosition();

        // Adding the interval back, instead of resetting to it, keeps the one-second cadence even
        // when a frame overshoots.
        m_sourceCleanupTickCurrent -= Time.unscaledDeltaTime;
        if (m_sourceCleanupTickCurrent <= 0f)
        {
            CleanupAudioSources();
            m_sourceCleanupTickCurrent += m_sourceCleanupTick;
        }
    }

    /// <summary>
    /// Drives each loop fade by hand and retires it once the source volume drops below 0.1. At that
    /// point the source's GameObject is destroyed and it leaves the loop list, so a fade ends
    /// before reaching true silence.
    /// </summary>
    public void UpdateLoopedSources()
    {
        for (int i = 0; i < m_fadeEffects.Count; i++)
        {
            m_fadeEffects[i].Update();
            if (Math.Abs(m_fadeEffects[i].m_source.volume) < 0.1f)
            {
                m_loopAudioSources.Remove(m_fadeEffects[i].m_source);
                Destroy(m_fadeEffects[i].m_source.gameObject);
                Destroy(m_fadeEffects[i]);
                m_fadeEffects.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Keeps this object, and so every global source parented to it at local zero, at the main
    /// camera's position and rotation. Global sounds therefore play at the listener.
    /// </summary>
    private void UpdatePosition()
    {
        //If we don't have a reference to the camera, try to find it. We assume that the camera exists from start.
        if (m_mainCamera == null && UnityEngine.Camera.main)
        {
            m_mainCamera = UnityEngine.Camera.main;
        }

        if (m_mainCamera != null)
        {
            gameObject.transform.position = m_mainCamera.transform.position;
            gameObject.transform.rotation = m_mainCamera.transform.rotation;
        }
    }

    void CreateAudioSources()
    {
        m_loopAudioSources = new List<AudioSource>();
        m_oneshotSources = new List<AudioSource>();
        m_musicAudioSources[0] = gameObject.AddComponent<AudioSource>();
        m_musicAudioSources[1] = gameObject.AddComponent<AudioSource>();
        for (int i = 0; i < m_musicAudioSources.Length; i++)
        {
            var source = m_musicAudioSources[i];
            source.loop = true;
        }
    }

    /// <summary>
    /// Walks both lists backwards so removals don't shift entries still to be visited. Entries
    /// whose object is already destroyed compare equal to null and are dropped. Anything not
    /// playing, including loops stopped by StopAllSounds, has its GameObject destroyed.
    /// </summary>
    private void CleanupAudioSources()
    {
        int i = m_loopAudioSources.Count;
        while (i-- > 0)
        {
            if (m_loopAudioSources[i] == null)
            {
                m_loopAudioSources.Remove(m_loopAudioSources[i]);
            }
            else if (!m_loopAudioSources[i].isPlaying)
            {
                Destroy(m_loopAudioSources[i].gameObject);
                m_loopAudioSources.Remove(m_loopAudioSources[i]);
            }
        }

        int j = m_oneshotSources.Count;
        while (j-- > 0)
        {
            if (m_oneshotSources[j] == null)
            {
                m_oneshotSources.Remove(m_oneshotSources[j]);
            }
            else if (!m_oneshotSources[j].isPlaying)
            {
                Destroy(m_oneshotSources[j].gameObject);
                m_oneshotSources.Remove(m_oneshotSources[j]);
            }
        }
    }

    /// <summary>
    /// Only stops sources. They stay in the lists until the next cleanup pass destroys them for no
    /// longer playing.
    /// </summary>
    public void StopAllSounds()
    {
        int i = m_loopAudioSources.Count;
        while (i-- > 0)
        {
            if (m_loopAudioSources[i] != null && m_loopAudioSources[i].isPlaying)
            {
                m_loopAudioSources[i].Stop();
            }
        }

        int j = m_oneshotSources.Count;
        while (j-- > 0)
        {
            if (m_oneshotSources[j] != null && m_oneshotSources[j].isPlaying)
            {
                m_oneshotSources[j].Stop();
            }
        }
    }

    /// <summary>
    /// Returns null when no loader delegate is set or when the loader returns null. An object that
    /// is not an AudioClip makes the explicit cast throw.
    /// </summary>
    UnityEngine.AudioClip GetAudioClip(string audioName)
    {
        if (m_AssetLoadingFunction == null)
        {
            Debug.LogError(GetType() + ": No asset loading function set!");
            return null;
        }

        return (AudioClip)m_AssetLoadingFunction(audioName);
    }

    /// <summary>
    /// Assigns the clip to the idle music source before the mute check. When music is muted, the
    /// new track is already in place and ResumeMusic can start it later.
    /// </summary>
    public void PlayMusic(string musicName, float volume, AudioMixerGroup playInAudioMixerGroup)
    {
        AudioClip eventClip = GetAudioClip(musicName);
        if (!eventClip)
        {
            Debug.LogError("AudioManager: " + "Failed to load audio clip: " + musicName);
            return;
        }

        AudioSource newSource = AssignNewMainAudioSource(eventClip, volume, playInAudioMixerGroup);

        if (IsMusicMuted())
        {
            return;
        }

        newSource.Play();

        //The track swap has now occurred, so the value in the bool will be switched, which means if it's true, we know it's swapped to the new values.
        bool fadeOutFirstMusicTrack = m_musicTrack1IsUsed;

        // Fades the outgoing track out on track 2 and the new group's track-1 parameter up to 0
        // dB. The coroutine waits one realtime second before it starts.
        StartCoroutine(StartFadingToAudioMixerGroup(m_musicTrack2, m_musicTrack2Volume, fadeOutFirstMusicTrack ? m_musicAudioSources[1] : m_musicAudioSources[0], playInAudioMixerGroup, m_musicTrack1Volume, GetUnnormalizedVolumeDb(1.0f), m_crossfadeDurationInSec));
    }

    /// <summary>
    /// Fades the track-1 parameter of the current source down to -40 dB with no fade-in, then stops
    /// that source. It skips the initial delay, and it is ignored while a crossfade is running.
    /// </summary>
    public void FadeOutAndStopMusic(float fadeOutDuration)
    {
        StartCoroutine(StartFadingToAudioMixerGroup(m_musicTrack1, m_musicTrack1Volume, m_musicTrack1IsUsed ? m_musicAudioSources[0] : m_musicAudioSources[1], null, string.Empty, 0.0f, fadeOutDuration, true));
    }

    /// <summary>
    /// Picks the idle source for the new clip and the current one as the outgoing source.
    /// </summary>
    private AudioSource AssignNewMainAudioSource(AudioClip clip, float volume, AudioMixerGroup audioMixerGroupToUse)
    {
        AudioSource musicSource = m_musicTrack1IsUsed ? m_musicAudioSources[1] : m_musicAudioSources[0];
        AudioSource oldSource = m_musicTrack1IsUsed ? m_musicAudioSources[0] : m_musicAudioSources[1];

        //Swap fading path
        float volumeToTransferOver = 0.0f;
        // The order matters. The current track-1 level is copied to track 2 before the old source
        // is rerouted there, so the outgoing music keeps its loudness. Track 1 is then set to -40
        // so the new source starts silent.
        audioMixerGroupToUse.audioMixer.GetFloat(m_musicTrack1Volume, out volumeToTransferOver);
        m_musicTrack2.audioMixer.SetFloat(m_musicTrack2Volume, volumeToTransferOver);
        audioMixerGroupToUse.audioMixer.SetFloat(m_musicTrack1Volume, GetUnnormalizedVolumeDb(0.0f));

        oldSource.outputAudioMixerGroup = m_musicTrack2;
        musicSource.volume = volume;
        musicSource.outputAudioMixerGroup = audioMixerGroupToUse;
        musicSource.clip = clip;
        m_musicTrack1IsUsed = !m_musicTrack1IsUsed;
        return musicSource;
    }

    /// <summary>
    /// Fades fadeOut's parameter down to -40 dB and fadeIn's parameter up to targetVolumeInDb,
    /// moving both by the same step each frame. Both shown callers pass a target of 0 dB.
    /// </summary>
    private IEnumerator StartFadingToAudioMixerGroup(AudioMixerGroup fadeOut, string fadeOutVolumeName, AudioSource fadeOutAudioSource, AudioMixerGroup fadeIn, string fadeInVolumeName, float targetVolumeInDb, float crossFadeDuration, bool ignoreInitialDelay = false)
    {
        // A fade-out-only request, such as FadeOutAndStopMusic, never interrupts a running
        // crossfade.
        if (m_crossfadeInProgress && fadeIn == null)
        {
            yield break;
        }
        m_crossfadeInProgress = true;
        int crossfadeId = ++m_crossfadeId;

        if (!ignoreInitialDelay)
        {
            yield return new WaitForSecondsRealtime(1f);
        }

        bool fadeOutComplete = false;
        while (true)
        {
            // A newer fade coroutine has started. This one exits, and the newer one clears
            // m_crossfadeInProgress when it finishes.
            if (crossfadeId != m_crossfadeId)
            {
                yield break;
            }
            // With a 0 dB target the step is 40 dB times dt divided by the duration. For example,
            // with a 2 s duration and a 0.016 s frame, each frame moves 0.32 dB, covering the full
            // 40 dB in 2 s.
            float dbTimeFactor = Mathf.Abs(targetVolumeInDb) + Mathf.Abs(GetUnnormalizedVolumeDb(0.0f)) * (1.0f / crossFadeDuration) * Time.unscaledDeltaTime;

            //Fade in
            float currentFadeInVolumeInDb = 0.0f;
            if (fadeIn != null)
            {
                fadeIn.audioMixer.GetFloat(fadeInVolumeName, out currentFadeInVolumeInDb);
            }
            // With no fade-in group the reading stays 0, which meets the 0 target, so
            // fade-out-only calls count the fade-in as done.
            bool fadeInComplete = currentFadeInVolumeInDb >= targetVolumeInDb; //We assume all target volumes are 0

            // Fade out
            float currentFadeOutVolumeInDb = 0.0f;
            if (fadeOut != null)
            {
                fadeOut.audioMixer.GetFloat(fadeOutVolumeName, out currentFadeOutVolumeInDb);
            }
            // Latched once reached. From then on the outgoing source is stopped each frame until
            // the fade-in also finishes.
            if (!fadeOutComplete)
            {
                fadeOutComplete = currentFadeOutVolumeInDb <= GetUnnormalizedVolumeDb(0.0f); //We assume all target volumes are 0
            }
            if (fadeOutComplete && fadeOutAudioSource != null)
            {
                fadeOutAudioSource.Stop();
            }

            if (fadeInComplete && fadeOutComplete)
            {
                m_crossfadeInProgress = false;
                yield break;
            }

            // Move the volume toward the target in time with the cross fade duration
            if (!fadeInComplete && fadeIn != null)
            {
                // Clamped to -40..target dB, so the last step lands exactly on the target and the
                // completion check passes on the next frame.
                fadeIn.audioMixer.SetFloat(fadeInVolumeName, Mathf.Clamp(currentFadeInVolumeInDb + dbTimeFactor, GetUnnormalizedVolumeDb(0.0f), targetVolumeInDb));
            }
            if (!fadeOutComplete && fadeOut != null)
            {
                fadeOut.audioMixer.SetFloat(fadeOutVolumeName, Mathf.Clamp(currentFadeOutVolumeInDb - dbTimeFactor, GetUnnormalizedVolumeDb(0.0f), targetVolumeInDb));
            }
            yield return null;
        }
    }

    public void PauseMusic()
    {
        for (int i = 0; i < m_musicAudioSources.Length; i++)
        {
            if (m_musicAudioSources[i] != null && m_musicAudioSources[i].isPlaying)
            {
                m_musicAudioSources[i].Pause();
            }
        }
    }

    public void StopMusic()
    {
        for (int i = 0; i < m_musicAudioSources.Length; i++)
        {
            if (m_musicAudioSources[i] != null && m_musicAudioSources[i].isPlaying)
            {
                m_musicAudioSources[i].Stop();
            }
        }
    }

    /// <summary>
    /// Does nothing while stored settings say music is off. Otherwise it plays both music sources,
    /// including the outgoing one on track 2, which keeps whatever track-2 level the last fade
    /// left.
    /// </summary>
    public void ResumeMusic()
    {
        if (IsMusicMuted())
        {
            return;
        }
        for (int i = 0; i < m_musicAudioSources.Length; i++)
        {
            if (m_musicAudioSources[i] != null && !m_musicAudioSources[i].isPlaying)
            {
                m_musicAudioSources[i].Play();
            }
        }
    }

    public bool IsMusicMuted()
    {
        // Read from storage on every call rather than cached, so it always matches the current
        // setting.
        return DIContainer.StorageService.GetInt("SettingsMusicOn", 1) == 0;
    }

    public void MuteAllSounds()
    {
        SetAudioMute(true);
    }

    public void UnmuteAllSounds()
    {
        SetAudioMute(false);
    }

    public bool IsSoundMuted()
    {
        return m_soundsMuted;
    }

    /// <summary>
    /// Before Start creates the lists, this returns without recording the state. It affects effect
    /// sources only, not the music sources.
    /// </summary>
    private void SetAudioMute(bool state)
    {
        if (m_loopAudioSources == null)
        {
            return;
        }
        m_soundsMuted = state;
        for (int i = 0; i < m_loopAudioSources.Count; i++)
        {
            var soundSource = m_loopAudioSources[i];
            soundSource.mute = state;
        }
        for (int i = 0; i < m_oneshotSources.Count; i++)
        {
            var soundSource = m_oneshotSources[i];
            soundSource.mute = state;
        }
    }

    public void PlayOneshotGlobal(string clipName, float volume, AudioMixerGroup mixGroup)
    {
        // While muted, one-shots are skipped entirely, unlike loops, which are created muted so
        // unmuting makes them audible.
        if (IsSoundMuted())
        {
            return; 
        }
        AudioClip clip = GetAudioClip(clipName);
        if (!clip)
        {
            Debug.LogError("AudioManager: " + "Failed to load audio clip: " + clipName);
            return;
        }

        AudioSource source = CreateDummyAudioSource();
        source.clip = clip;
        source.volume = m_sfxVolume * volume;
        // New sources copy the current mute state, because SetAudioMute only touches sources that
        // already exist.
        source.mute = m_soundsMuted;
        if (mixGroup)
        {
            source.outputAudioMixerGroup = mixGroup;
        }
        source.Play();
        m_oneshotSources.Add(source);
    }

    public void PlayOneshotLocal(string clipName, GameObject parent, float volume, AudioMixerGroup mixGroup, string audioSourceName, bool setParent)
    {
        if (IsSoundMuted())
        {
            return;
        }
        AudioClip clip = GetAudioClip(clipName);
        if (!clip)
        {
            Debug.LogError("AudioManager: " + "Failed to load audio clip: " + clipName);
            return;
        }

        AudioSource source = CreateAudioSource(parent, audioSourceName, setParent);
        if (source == null)
        {
            return;
        }
        source.clip = clip;
        source.spatialBlend = 1.0f; // Make it 3D
        source.volume = m_sfxVolume * volume;
        source.mute = m_soundsMuted;
        if (mixGroup)
        {
            source.outputAudioMixerGroup = mixGroup;
        }
        source.Play();
        m_oneshotSources.Add(source);
    }

    /// <summary>
    /// Returns the AudioSource's instance ID as the handle for StopLoopById, or 0 when the clip
    /// fails to load.
    /// </summary>
    public int PlayLoopGlobal(string clipName, float volume, AudioMixerGroup mixGroup)
    {
        AudioClip clip = GetAudioClip(clipName);
        if (!clip)
        {
            Debug.LogError("AudioManager: " + "Failed to load audio clip: " + clipName);
            return 0;
        }

        AudioSource source = CreateDummyAudioSource();
        source.loop = true;
        source.clip = clip;
        // This renames the clip object itself to the requested name, which StopAllLoopsByName
        // later compares against.
        source.clip.name = clipName;
        source.volume = m_sfxVolume * volume;
        source.mute = m_soundsMuted;
        if (mixGroup)
        {
            source.outputAudioMixerGroup = mixGroup;
        }
        source.Play();
        m_loopAudioSources.Add(source);
        return source.GetInstanceID();
    }

    /// <summary>
    /// Returns the instance ID, 0 when the clip fails to load, or -1 when no AudioSource could be
    /// made.
    /// </summary>
    public int PlayLoopLocal(string clipName, GameObject parent, float volume, AudioMixerGroup mixGroup, string audioSourceName, bool setParent)
    {
        AudioClip clip = GetAudioClip(clipName);
        if (!clip)
        {
            Debug.LogError("AudioManager: " + "Failed to load audio clip: " + clipName);
            return 0;
        }

        AudioSource source = CreateAudioSource(parent, audioSourceName, setParent);
        if (source == null)
        {
            return -1;
        }
        source.loop = true;
        source.clip = clip;
        source.clip.name = clipName;
        source.spatialBlend = 1.0f; // Make it 3D
        source.volume = m_sfxVolume * volume;
        source.mute = m_soundsMuted;
        if (mixGroup)
        {
            source.outputAudioMixerGroup = mixGroup;
        }
        source.Play();
        m_loopAudioSources.Add(source);
        return source.GetInstanceID();
    }

    /// <summary>
    /// Builds an effect source for a 3D sound. A named prefab is instantiated through the loader.
    /// If it fails to load or is not a GameObject, a plain object with an AudioSource is created
    /// instead. With no name, the global child of this object is returned and the parent is
    /// ignored. The result is null when the prefab has no AudioSource, which both callers check.
    /// </summary>
    private AudioSource CreateAudioSource(GameObject parent, string audioSourceName, bool setParent)
    {
        GameObject audioSource = null;

        //If an audio source Is defined we use that rather then the std audiosource
        if (!String.IsNullOrEmpty(audioSourceName))
        {
            UnityEngine.Object asset = m_AssetLoadingFunction(audioSourceName);
            if (asset != null)
            {
                audioSource = Instantiate(asset) as GameObject;
            }
        }
        //uh-oh someone is trying to play a 3d sound without defining a valid source
        else
        {
            DebugLog.Warn(GetType(), "Trying to play a 3D sound without giving a valid audio source!");
            //Then we just use a default one. Note: No 3D effect is assigned at this point.
            return CreateDummyAudioSource();
        }

        //If there is no audio source we just create one
        if (audioSource == null)
        {
            audioSource = new GameObject("AudioSource", typeof(AudioSource));
        }

        if (parent != null)
        {
            //If we just set the parent we can just set it
            if (setParent == true)
            {
                audioSource.transform.SetParent(parent.transform);
                audioSource.transform.localPosition = Vector3.zero;
            }

            //Else we don't set the parent, which means we need to move it to the trash can as it's assumed
            //to automatically remove itself.
            else
            {
                // Without setParent, the source is dropped at the parent's current world position
                // and does not follow it. It goes under the trash can when one is set, otherwise
                // it stays at the scene root.
                if (m_trashCan != null)
                {
                    audioSource.transform.SetParent(m_trashCan.transform);
                }
                audioSource.transform.position = (parent != null) ? parent.transform.position : transform.position;
            }
        }

        // Reset in every case so a prefab's own rotation or scale does not carry over.
        audioSource.transform.localRotation = Quaternion.identity;
        audioSource.transform.localScale = Vector3.one;
        AudioSource source = audioSource.GetComponent<AudioSource>();
        return source;
    }

    private AudioSource CreateDummyAudioSource()
    {
        // Global sources sit at local zero under this object, which UpdatePosition keeps on the
        // camera.
        GameObject child = new GameObject("AudioSourceGlobal");
        child.transform.SetParent(transform);
        child.transform.localPosition = Vector3.zero;
        return child.AddComponent<AudioSource>();
    }

    /// <summary>
    /// Searches backwards and acts only on the first source whose instance ID matches. A nonzero
    /// fadetime starts a fade; zero destroys the source at once.
    /// </summary>
    public void StopLoopById(int id, float fadetime)
    {
        int i = m_loopAudioSources.Count;
        while (i-- > 0)
        {
            if (m_loopAudioSources[i].GetInstanceID() == id)
            {
                if (Math.Abs(fadetime) > 0f)
                {
                    CreateLoopFade(i, fadetime);
                }
                else
                {
                    Destroy(m_loopAudioSources[i].gameObject);
                    m_loopAudioSources.RemoveAt(i);
                }
                return;
            }
        }
    }

    /// <summary>
    /// Stops every loop whose clip name matches, which PlayLoopGlobal and PlayLoopLocal set to the
    /// requested name. Searching backwards keeps RemoveAt from skipping entries.
    /// </summary>
    public void StopAllLoopsByName(string loopName, float fadetime)
    {
        int i = m_loopAudioSources.Count;
        while (i-- > 0)
        {
            if (m_loopAudioSources[i].clip.name == loopName)
            {
                if (Math.Abs(fadetime) > 0f)
                {
                    CreateLoopFade(i, fadetime);
                }
                else
                {
                    Destroy(m_loopAudioSources[i].gameObject);
                    m_loopAudioSources.RemoveAt(i);
                }
            }
        }
    }

    private void CreateLoopFade(int index, float fadetime)
    {
        // A source that is already fading keeps its existing fade, so repeated stop calls do not
        // stack fades.
        if (m_fadeEffects.Exists(f => f.m_source == m_loopAudioSources[index]))
        {
            return;
        }
        AudioFadeEffect re = new AudioFadeEffect();
        re.m_source = m_loopAudioSources[index];
        re.m_fadeTime = fadetime;
        // Volume lost per second. For example, volume 0.8 over 2 s gives 0.4 per second, and the
        // source is removed below 0.1, after about 1.75 s.
        re.m_delta = re.m_source.volume / fadetime;
        m_fadeEffects.Add(re);
    }

    /// <summary>
    /// Maps 0..1 onto -40 dB up to the startup ambient level. With a startup level of -10 dB, 0.5
    /// gives -40 + 0.5 × 30 = -25.
    /// </summary>
    float GetUnnormalizedAmbientVolumeDb(float volume)
    {
        return m_minVolume + volume * -(m_minVolume - m_ambientMaxVolume);
    }

    public void MuteAmbient()
    {
        // -80 dB lies below the -40 floor. FadeAmbientVolume raises a start below -40 to -40, so a
        // fade after muting starts from -40.
        m_ambientSounds.audioMixer.SetFloat(m_ambientVolume, -80.0f);
        DebugLog.Log(GetType(), "Ambient sounds muted");
    }

    public void FadeAmbientVolumeOverTime(float volume)
    {
        StopCoroutine("FadeAmbientVolume");

        StartCoroutine(FadeAmbientVolume(volume, m_ambientFadeDuration));
    }

    /// <summary>
    /// Linear fade in unscaled time from the current ambient level to the mapped target. For
    /// example, going from -40 to -10 over 2 s gives -25 at 1 s. A zero duration skips the loop and
    /// sets the target directly.
    /// </summary>
    private IEnumerator FadeAmbientVolume(float volume, float duration)
    {
        float time = 0;
        float lastVolume = 0;

        volume = GetUnnormalizedAmbientVolumeDb(volume);

        m_ambientSounds.audioMixer.GetFloat(m_ambientVolume, out lastVolume);
        lastVolume = lastVolume < m_minVolume ? m_minVolume : lastVolume;
        float volumeChange = volume - lastVolume;

        DebugLog.Log(GetType(), "Start fading ambient volume from: " + lastVolume + " to: " + volume);

        while (time < duration)
        {
            time += Time.unscaledDeltaTime;
            m_ambientSounds.audioMixer.SetFloat(m_ambientVolume, lastVolume + volumeChange * Mathf.Clamp01(time / duration));
            yield return null;
        }
        // A target at or below the -40 floor is replaced by -80 dB so the ambient group ends fully
        // silent.
        volume = volume <= m_minVolume ? -80.0f : volume;
        m_ambientSounds.audioMixer.SetFloat(m_ambientVolume, volume);

        DebugLog.Log(GetType(), "Done fading ambient volume to: " + volume);
    }

    public void PlayFromAsset(string assetName)
    {
        if (!m_audioAssetManager)
        {
            DebugLog.Error(GetType(), "m_audioAssetManager not set!");
            return;
        }
        
        AudioAsset audioAsset = m_audioAssetManager.GetAudioAsset(assetName);
        if (!audioAsset)
        {
            Debug.LogError("AudioManager: " + "Failed to load audio asset: " + assetName);
            return;
        }

        // Music, Loop and Oneshot each take the global route. Any other distribution plays
        // nothing.
        switch (audioAsset.m_distribution)
        {
            case SoundDistribution.Music:
                PlayMusic(audioAsset.GetAudioClipName(), audioAsset.m_volume, audioAsset.m_mixerGroup);
                break;
            case SoundDistribution.Loop:
                PlayLoopGlobal(audioAsset.GetAudioClipName(), audioAsset.m_volume, audioAsset.m_mixerGroup);
                break;
            case SoundDistribution.Oneshot:
                PlayOneshotGlobal(audioAsset.GetAudioClipName(), audioAsset.m_volume, audioAsset.m_mixerGroup);
                break;
        }
    }

    public void PlayFromAsset(string assetName, GameObject source)
    {
        if (!m_audioAssetManager)
        {
            DebugLog.Error(GetType(), "m_audioAssetManager not set!");
            return;
        }

        AudioAsset audioAsset = m_audioAssetManager.GetAudioAsset(assetName);
        if (!audioAsset)
        {
            Debug.LogError("AudioManager: " + "Failed to load audio asset: " + assetName);
            return;
        }

        // Loops are parented to the given object so they follow it, while one-shots are left at
        // its position. No Music case exists here, so music assets play nothing through this
        // overload.
        switch (audioAsset.m_distribution)
        {
            case SoundDistribution.Loop:
                PlayLoopLocal(audioAsset.GetAudioClipName(), source, audioAsset.m_volume, audioAsset.m_mixerGroup, audioAsset.AudioSourceName, true);
                break;
            case SoundDistribution.Oneshot:
                PlayOneshotLocal(audioAsset.GetAudioClipName(), source, audioAsset.m_volume, audioAsset.m_mixerGroup, audioAsset.AudioSourceName, false);
                break;
        }
    }

    void SetNewSnapshot(AudioMixerSnapshot snapshot, float transitionDelay)
    {
        // Blends the mixer to the snapshot's settings over transitionDelay seconds.
        snapshot.TransitionTo(transitionDelay);
    }
}

/// <summary>
/// Linear volume fade for one loop source. AudioManager.UpdateLoopedSources calls its Update,
/// checks the volume and disposes of it.
/// </summary>
public class AudioFadeEffect : MonoBehaviour
{
    public AudioSource m_source;
    public float m_fadeTime;
    public float m_delta;
    public void Update()
    {
        // Has no lower bound of its own. The manager ends the fade once the volume is below 0.1.
        m_source.volume -= Time.unscaledDeltaTime * m_delta;
    }
}
