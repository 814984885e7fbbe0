// The start's audio assets and the sounds that prefabs name, text styles, settings, language selection and toast: what the boot scene's AudioManager, the Resources and the menus' prefabs hold.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Chimera.AssetManagement;
using Chimera.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;
using static SceneData;

public static class MenuScenes
{
	private static readonly string[] s_music = { "Mus_Menu", "Mus_Character", "Mus_Battle", "Mus_PvP", "Mus_Boss" };

	private static readonly string[] s_sounds = { "Sfx_UI_Notification", "Sfx_UI_TooltipOpen", "Sfx_UI_SwitchPillar", "Sfx_UI_SelectAlly", "Sfx_UI_Item_Add", "Sfx_UI_Equip", "Sfx_Battle_Attack", "Sfx_UI_ToggleOn", "Sfx_UI_ToggleOff", "Sfx_UI_ButtonClick", "Sfx_UI_XpProgress" };

	private static readonly string[][] s_prefabSounds =
	{
		new[] { "ForceTouchButton", "m_submitSound", "Sfx_UI_ButtonClick" }, new[] { "LevelProgress", "m_progressSound", "Sfx_UI_XpProgress" },
		new[] { "MessageUIList", "m_claimSfx", "Sfx_UI_Item_Add" }, new[] { "MessageUIListElement", "m_claimSfx", "Sfx_UI_Item_Add" }
	};

	private static readonly KeyValuePair<string, int>[] s_textStyleRegions =
	{
		new KeyValuePair<string, int>("English", 30), new KeyValuePair<string, int>("German", 26), new KeyValuePair<string, int>("French", 28)
	};

	public static void Register()
	{
		GenericAssetProvider audioProvider = Provider("AssetProviderAudio");
		foreach (string asset in s_music)
		{
			RegisterAsset(audioProvider, AudioClip.Create(asset + "_01", 120 * 44100, 2, 44100, false));
		}
		foreach (string asset in s_sounds)
		{
			RegisterAsset(audioProvider, AudioClip.Create(asset + "_01", 44100, 2, 44100, false));
		}
		GenericAssetProvider interfaceProvider = Provider("AssetProviderInterface");
		TextStyleReferences textStyles = ScriptableObject.CreateInstance<TextStyleReferences>();
		textStyles.m_TextStyleRegions.Clear();
		for (int i = 0; i < s_textStyleRegions.Length; i++)
		{
			TextStyleRegion region = new TextStyleRegion(i, s_textStyleRegions[i].Key);
			TMP_FontAsset font = ScriptableObject.CreateInstance<TMP_FontAsset>();
			font.name = "Font_Body_" + region.m_ObjectName;
			RegisterAsset(interfaceProvider, font);
			RegisterAsset(interfaceProvider, new Material((Shader)null) { name = "Material_Body_" + region.m_ObjectName });
			region.m_TextStyleDatas.Add(new TextStyleData(0, "Body") { m_FontSize = s_textStyleRegions[i].Value, m_MinSize = 12, m_FontID = font.name, m_MaterialID = "Material_Body_" + region.m_ObjectName });
			textStyles.m_TextStyleRegions.Add(region);
		}
		Resources.Register(TextStyleReferencesAccessor.m_ReferenceListPath, textStyles);
	}

	public static void SetUpAudio(AudioManager audioManager)
	{
		AudioMixer mixer = new AudioMixer();
		Dictionary<string, AudioMixerGroup> groups = new Dictionary<string, AudioMixerGroup>();
		foreach (string field in new[] { "m_musicMaster", "m_musicTrack1", "m_musicTrack2", "m_soundMaster", "m_ambientSounds" })
		{
			AudioMixerGroup group = new AudioMixerGroup { name = field.Substring(2), audioMixer = mixer };
			mixer.SetFloat(group.name + "Volume", 0f);
			SetField(audioManager, field, group);
			groups[field] = group;
		}
		SetField(audioManager, "m_crossfadeDurationInSec", 2f);
		SetField(audioManager, "m_ambientFadeDuration", 1f);
		List<AudioAssetData> assets = new List<AudioAssetData>();
		foreach (string asset in s_music)
		{
			assets.Add(NewAudioAsset(asset, SoundDistribution.Music, 0.8f, groups["m_musicTrack1"]));
		}
		foreach (string asset in s_sounds)
		{
			assets.Add(NewAudioAsset(asset, SoundDistribution.Oneshot, 0.7f, groups["m_soundMaster"]));
		}
		audioManager.m_assetReference.UpdateList(assets);
	}

	public static void SetUp(GameObject sceneRoot)
	{
		foreach (MonoBehaviour behaviour in sceneRoot.GetComponentsInChildren<MonoBehaviour>(true))
		{
			foreach (string[] sound in s_prefabSounds)
			{
				if (behaviour.GetType().Name == sound[0])
				{
					SetField(behaviour, sound[1], NewSound(behaviour.gameObject, sound[2]));
				}
			}
		}
		if (sceneRoot.name == "Menu_LanguageSelection")
		{
			MonoBehaviour scene = Array.Find(sceneRoot.GetComponents<MonoBehaviour>(), behaviour => behaviour.GetType().Name == "LanguageSelectionUIScene");
			MethodInfo switchLanguage = scene.GetType().GetMethod("OnLanguageSwitch");
			IList setups = (IList)GetField(scene, "m_languageSetups");
			Type setupType = scene.GetType().GetNestedType("LanguageSetup", BindingFlags.NonPublic);
			ToggleGroup group = sceneRoot.AddComponent<ToggleGroup>();
			foreach (Language language in Enum.GetValues(typeof(Language)))
			{
				object setup = Activator.CreateInstance(setupType);
				AnimatedToggle toggle = NewChild(sceneRoot, "Toggle_" + language).AddComponent<AnimatedToggle>();
				toggle.group = group;
				SetSounds(toggle);
				object[] languageId = { setups.Count };
				toggle.OnActive.AddListener(() => switchLanguage.Invoke(scene, languageId));
				setupType.GetField("m_Language").SetValue(setup, language);
				setupType.GetField("m_FlagImage").SetValue(setup, NewChild(sceneRoot, "Flag_" + language).AddComponent<Image>());
				setupType.GetField("m_Toggle").SetValue(setup, toggle);
				setups.Add(setup);
			}
		}
		else if (sceneRoot.name == "Menu_Account")
		{
			TextMeshProUGUI levelText = (TextMeshProUGUI)GetField(sceneRoot.GetComponent<AccountUIScene>(), "m_levelText");
			levelText.gameObject.AddComponent<TextStyleBinding>().m_SelectedIndex = 0;
		}
		else if (sceneRoot.name == "Menu_Settings")
		{
			SettingsUIScene settings = sceneRoot.GetComponent<SettingsUIScene>();
			SetField(settings, "m_exampleSoundAssetName", "Sfx_UI_Notification");
			((AnimatedToggle)GetField(settings, "m_musicToggle")).onValueChanged.AddListener(settings.ToggleMusic);
			((AnimatedToggle)GetField(settings, "m_soundToggle")).onValueChanged.AddListener(settings.ToggleSound);
			((Slider)GetField(settings, "m_musicSlider")).onValueChanged.AddListener(value => settings.OnMusicSliderChanged());
			((Slider)GetField(settings, "m_soundSlider")).onValueChanged.AddListener(value => settings.OnSoundSliderChanged());
			foreach (SacLocalNotificationType type in Enum.GetValues(typeof(SacLocalNotificationType)))
			{
				AnimatedToggle toggle = NewChild(sceneRoot, "Toggle_" + type + "Notifications").AddComponent<AnimatedToggle>();
				toggle.onValueChanged.AddListener((UnityAction<bool>)Delegate.CreateDelegate(typeof(UnityAction<bool>), settings, "Toggle" + type + "Notifications"));
				AddEntry(settings, "m_notificationSettings", "m_SacLocalNotificationType", type, "m_SettingsToggle", toggle);
			}
			foreach (AnimatedToggle toggle in sceneRoot.GetComponentsInChildren<AnimatedToggle>(true))
			{
				SetSounds(toggle);
			}
		}
		else if (sceneRoot.name == "Menu_CharacterSelection")
		{
			SetUpRotatingElements(sceneRoot.GetComponent<CharacterSelectionUIScene>());
		}
		else if (sceneRoot.name == "Element_Loading")
		{
			LoadingUIScene loading = sceneRoot.GetComponent<LoadingUIScene>();
			GiveTextsOwnObjects(sceneRoot, false);
			((IList)GetField(loading, "m_txtLoadingMessage")).Add(NewChild(sceneRoot, "LoadingMessage").AddComponent<TextMeshProUGUI>());
			for (int i = 0; i < 2; i++)
			{
				((IList)GetField(loading, "m_backgroundImages")).Add(NewChild(sceneRoot, "Background" + i).AddComponent<Image>());
			}
		}
		else if (sceneRoot.name == "Toast")
		{
			GameObject toast = NewChild(sceneRoot, "GenericToast");
			GenericUIToast generic = toast.AddComponent<GenericUIToast>();
			SetField(generic, "m_StateName", "Generic");
			SetField(generic, "m_genericHeader", NewChild(toast, "Header").AddComponent<TextMeshProUGUI>());
			SetField(generic, "m_genericText", NewChild(toast, "Text").AddComponent<TextMeshProUGUI>());
		}
	}

	private static void SetUpRotatingElements(CharacterSelectionUIScene selection)
	{
		GameObject rotating = NewChild(selection.gameObject, "RotatingElements");
		RuntimeAnimatorController controller = new RuntimeAnimatorController();
		AddTriggeredState(controller, "Base Layer", "SwitchChests", "SwitchChests");
		rotating.AddComponent<Animator>().runtimeAnimatorController = controller;
		SetField(selection, "m_rotatingElementsAnimator", rotating.GetComponent<Animator>());
		SetField(selection, "m_rotatingElementsCanvasGroup", rotating.AddComponent<CanvasGroup>());
		rotating.GetComponent<CanvasGroup>().alpha = 0f;
		TextMeshProUGUI[] names = new TextMeshProUGUI[3];
		TextMeshProUGUI[] levels = new TextMeshProUGUI[3];
		for (int i = 0; i < names.Length; i++)
		{
			names[i] = NewChild(rotating, "CharacterName" + i).AddComponent<TextMeshProUGUI>();
			levels[i] = NewChild(rotating, "CharacterLevel" + i).AddComponent<TextMeshProUGUI>();
		}
		SetField(selection, "m_rotatingCharacterNames", names);
		SetField(selection, "m_rotatingCharacterLevels", levels);
	}

	private static void SetSounds(AnimatedToggle toggle)
	{
		toggle.m_OnSound = NewSound(toggle.gameObject, "Sfx_UI_ToggleOn");
		toggle.m_OffSound = NewSound(toggle.gameObject, "Sfx_UI_ToggleOff");
	}

	private static GameObject NewSound(GameObject owner, string sound)
	{
		GameObject soundObject = NewChild(owner, sound);
		soundObject.SetActive(false);
		return soundObject;
	}

	private static GenericAssetProvider Provider(string name)
	{
		return Resources.Load<GameObject>("AssetProviders/" + name).GetComponent<GenericAssetProvider>();
	}

	private static void RegisterAsset(GenericAssetProvider provider, UnityEngine.Object asset)
	{
		Resources.Register(asset.name, asset);
		provider.m_AssetInfos.Add(new EditorAssetInfo { NameId = asset.name, AssetLoadingType = LoadingType.FromBundle, Path = asset.name });
	}

	private static AudioAssetData NewAudioAsset(string name, SoundDistribution distribution, float volume, AudioMixerGroup group)
	{
		AudioAssetData data = new AudioAssetData(0, name, Guid.NewGuid().ToString());
		data.m_SoundDistribution = distribution;
		data.m_SelectionType = AudioSelectionType.Random;
		data.m_volume = volume;
		data.m_mixerGroup = group;
		data.m_AudioAssets.Add(new AudioAssetChunk { m_clipName = name + "_01", m_weight = 1 });
		return data;
	}
}
