// The start's prefabs: the asset providers and unit meshes that the game loads by name, and the objects of the Battleground scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Chimera.AssetManagement;
using Newtonsoft.Json;
using UnityEngine;
using static SceneData;

public static class Prefabs
{
	private const string BaseLayer = "Base Layer";
	private const string Movement = "Movement";
	private const float SkillStateLength = 1f;
	private const string AttackSound = "AudioAssets/Sfx_Battle_Attack";
	private const string AudioSource3D = "AudioSource_3D";
	private const int ResultStars = 3;
	private const int ResultAllies = 2;

	private static readonly Dictionary<string, string> s_defeatBanners = new Dictionary<string, string>
	{
		{ "m_levelUpImage", "ui_popup_level_up_level_header" }, { "m_upgradeImage", "ui_menu_camp_feature_upgrade" }, { "m_enhanceImage", "ui_menu_upgrade_tab_enhance" }
	};

	private static readonly Dictionary<string, string[]> s_unitMeshes = new Dictionary<string, string[]>
	{
		{ "Hero_Seraphim_Tutorial", new[] { "MeleeAttack:1", "RangeAttack:0", "HolySmite:2", "RighteousLeap:2", "RayOfLight:3", "Consecrate:1", "DivineBlow:1", "Judgement:1", "Punishment:2", "NovaStrike:1", "GloryLeap:2", "WrathLeap:2", "IntoTheFray:1", "WingShards:0", "ShadowStep:2" } },
		{ "Hero_Seraphim_01", new[] { "MeleeAttack:1", "RangeAttack:0", "HolySmite:2", "RighteousLeap:2", "RayOfLight:3", "Consecrate:1", "DivineBlow:1", "Judgement:1", "Punishment:2", "NovaStrike:1", "GloryLeap:2", "WrathLeap:2", "IntoTheFray:1", "WingShards:0", "ShadowStep:2" } },
		{ "Hero_Warrior_01", new[] { "MeleeAttack:1", "RangeAttack:0", "Whirlwind:3", "Smash:1", "DeadlyStrike:1", "CripplingStrike:1", "SilencingStrike:1", "BullCharge:3", "FuryCharge:3", "GuardianCharge:3", "Thunderclap:1", "MockingShout:1", "DeadlyThrow:0", "Shockwave:3", "ShadowStep:2" } },
		{ "Hero_Archer_01", new[] { "MeleeAttack:1", "RangeAttack:0", "Volley:0", "BlackArrow:0", "Execute:0", "ShadowStepPoison:2", "ShadowStepFlashbang:2", "ShadowImage:2", "CobraStrike:1", "RaptorStrike:1", "ViperArrow:0", "TracerShot:0", "SlowArrow:0", "HailOfArrows:0", "ShadowStep:2" } },
		{ "Gremlin", new[] { "MeleeAttack:1", "Skill:1" } },
		{ "Beastman", new[] { "MeleeAttack:2", "RangeAttack:1", "Slam:1", "DarkHeal:1" } },
		{ "Troll", new[] { "MeleeAttack:1", "RangeAttack:1", "Skill:1" } },
		{ "Spider", new[] { "MeleeAttack:1", "Skill:1" } },
		{ "Grimmoc", new[] { "MeleeAttack:1", "Skill:1" } },
		{ "GrimmocSoldier", new[] { "RangeAttack:0", "Skill:0" } },
		{ "Mercenary", new[] { "MeleeAttack:1", "Skill:2" } },
		{ "MercenaryArcher", new[] { "RangeAttack:0", "Skill:0" } },
		{ "Elemental", new[] { "MeleeAttack:1", "RangeAttack:0", "Skill:1" } },
		{ "ShatterJack", new[] { "MeleeAttack:1", "RangeAttack:0", "FlameArc:1", "FlameNova:1" } },
		{ "Talicus", new[] { "MeleeAttack:1", "Charge:2", "Jump:1" } },
		{ "Ashen", new[] { "MeleeAttack:1", "Skill:1" } },
		{ "Beholder", new[] { "RangeAttack:1", "Skill:1" } }
	};

	private static readonly string[] s_weapons = { "Weapon_MainHand_Seraphim_182" };

	private static readonly string[] s_unitTriggers = { "Hit", "Intro", "Cheer", "Loose" };

	private static readonly string[] s_skillSlots = { "Slot1", "Slot2", "Slot3", "WeaponSkill" };

	private static readonly string[] s_tutorialIntroSteps = { "Trigger:EnemiesOnScreen", "Trigger:AllEnemiesDead", "VictoryDisplay:Ignore" };

	private static readonly string[] s_projectileStates = { "RangeAttack", "Volley", "HailOfArrows", "WingShards", "DeadlyThrow", "BlackArrow", "Execute", "ViperArrow", "TracerShot", "SlowArrow" };

	private static readonly string[] s_codeEffects = { "FX_Generic_AttackMarker" };

	private static readonly Dictionary<AssetProviderCategory, List<string>> s_effectAssets = new Dictionary<AssetProviderCategory, List<string>>
	{
		{ AssetProviderCategory.Effects, new List<string>(s_codeEffects) }, { AssetProviderCategory.Projectiles, new List<string>() },
		{ AssetProviderCategory.Audio, new List<string> { AudioSource3D } }
	};

	public static void Register()
	{
		RegisterVisualEffects();
		foreach (KeyValuePair<string, string[]> mesh in s_unitMeshes)
		{
			Resources.Register(mesh.Key, BuildUnitMesh(mesh.Key, mesh.Value));
		}
		AddUnitChildren();
		foreach (string weapon in s_weapons)
		{
			Resources.Register(weapon, NewPrefab(weapon));
		}
		List<string> characters = new List<string>(s_unitMeshes.Keys);
		characters.AddRange(s_weapons);
		foreach (AssetProviderCategory category in Enum.GetValues(typeof(AssetProviderCategory)))
		{
			GameObject provider = NewPrefab("AssetProvider" + category);
			GenericAssetProvider component = provider.AddComponent<GenericAssetProvider>();
			foreach (string name in category == AssetProviderCategory.Characters ? characters : s_effectAssets.ContainsKey(category) ? s_effectAssets[category] : new List<string>())
			{
				component.m_AssetInfos.Add(new EditorAssetInfo { NameId = name, AssetLoadingType = LoadingType.FromBundle, Path = name });
			}
			Resources.Register("AssetProviders/" + provider.name, provider);
		}
		WorldMapScenes.RegisterMapTiles(((GameObject)Resources.Load("AssetProviders/AssetProviderWorldMap")).GetComponent<GenericAssetProvider>());
	}

	public static void SetUpRoot(Root root)
	{
		root.Registry.gameObject.AddComponent<VisualEffectPlayer>();
		foreach (Type type in typeof(BaseSkill).Assembly.GetTypes())
		{
			if (type.IsSubclassOf(typeof(BaseSkill)) && !type.IsAbstract)
			{
				root.SkillDurationAssignment.RawData.Add(new DictValue(type.ToString(), null, SkillStateLength));
			}
		}
		root.AudioManager.m_assetReference.GetDataList().Cast<AudioAssetData>().First(sound => sound.m_ObjectName == "Sfx_Battle_Attack").m_AudioSource.m_Name = AudioSource3D;
		CharacterSlotHandler slotHandler = root.GetComponentInChildren<CharacterSlotHandler>(true);
		AddSlots(slotHandler.m_battlePreparationSlots, (GameObject)GetField(slotHandler, "m_BattlePreparationSetup"), 3);
		AddSlots(slotHandler.m_battleResultSlots, (GameObject)GetField(slotHandler, "m_BattleResultSetup"), 3);
	}

	public static void AddSlots(List<Transform> slots, GameObject setup, int count)
	{
		for (int i = slots.Count; i < count; i++)
		{
			slots.Add(NewChild(setup, setup.name + "Slot" + i).transform);
		}
	}

	public static void SetUpBattleground(GameObject battleground)
	{
		CoreGameplay coreGameplay = battleground.GetComponent<CoreGameplay>();
		coreGameplay.Hero.gameObject.AddComponent<AIBase>();
		coreGameplay.FriendA = NewPlayerUnit(battleground, "FriendA");
		coreGameplay.FriendB = NewPlayerUnit(battleground, "FriendB");
		SetField(battleground.GetComponent<Battlefield>(), "m_playerUnits", new[] { coreGameplay.FriendA, coreGameplay.Hero, coreGameplay.FriendB });
		GameObject enemyPrefab = (GameObject)GetField(battleground.GetComponent<EnemyFactory>(), "m_EnemyPrefab");
		enemyPrefab.AddComponent<AIEnemy>();
		foreach (GEUnit unit in new[] { coreGameplay.Hero, coreGameplay.FriendA, coreGameplay.FriendB, enemyPrefab.AddComponent<GEUnit>() })
		{
			((Component)GetField(unit, "m_healthbarPrefab")).gameObject.AddComponent<RectTransform>();
		}
		SetUpBattleEffects(battleground);
	}

	public static void SetUpBattleEffects(GameObject battleground)
	{
		CoreGameplay coreGameplay = battleground.GetComponent<CoreGameplay>();
		GameObject enemyPrefab = (GameObject)GetField(battleground.GetComponent<EnemyFactory>(), "m_EnemyPrefab");
		foreach (GEUnit unit in new[] { coreGameplay.Hero, coreGameplay.FriendA, coreGameplay.FriendB, enemyPrefab.GetComponent<GEUnit>() })
		{
			((Component)GetField(unit, "m_healthbarPrefab")).gameObject.AddComponent<UIWorldToScreenPoint>();
		}
		CameraController cameraController = (CameraController)GetField(battleground.GetComponent<Battlefield>(), "m_cameraController");
		cameraController.BattlefieldCamera.gameObject.tag = "MainCamera";
	}

	public static void SetUpEffectParts(GameObject sceneRoot)
	{
		if (sceneRoot.name == "Overlay_Blur")
		{
			((GameObject)GetField(sceneRoot.GetComponent<ScreenBlur>(), "m_prefabBlurCamera")).AddComponent<Camera>();
		}
		else if (sceneRoot.name == "Menu_Pause")
		{
			sceneRoot.GetComponent<Chimera.UI.UIChild>().m_overlayType = "Overlay_Blur";
		}
	}

	public static void AddAmbientSound(GameObject scene)
	{
		GameObject ambient = NewChild(scene, "AmbientSound");
		AudioSource source = ambient.AddComponent<AudioSource>();
		source.clip = AudioClip.Create("Amb_Camp_01", 60 * 44100, 2, 44100, false);
		source.loop = true;
		source.Play();
		ambient.AddComponent(typeof(Root).Assembly.GetType("AmbientSoundHelper"));
	}

	public static void SetUpUiState(GameObject sceneRoot)
	{
		if (sceneRoot.name == "Menu_BattleResult")
		{
			GameObject slotBlind = NewPrefab("InventorySlotBlind");
			slotBlind.AddComponent<InventoryBlind>();
			Resources.Register("Prefabs/InventorySlotBlind", slotBlind);
			SetField(sceneRoot.GetComponent<BattleResultUIScene>(), "m_inventorySlotBlind", slotBlind);
			SetUpBattleResult(sceneRoot);
		}
		if (sceneRoot.name == "Menu_Defeat")
		{
			BattleLostUIScene defeat = sceneRoot.GetComponent<BattleLostUIScene>();
			NewPart<TMPro.TextMeshProUGUI>(sceneRoot, "Header").text = DIContainer.LocaService.Tr("pvp_battle_report_result_defeat");
			foreach (KeyValuePair<string, string> banner in s_defeatBanners)
			{
				NewPart<TMPro.TextMeshProUGUI>(((Component)GetField(defeat, banner.Key)).gameObject, "Caption").text = DIContainer.LocaService.Tr(banner.Value);
			}
		}
		if (sceneRoot.name == "Popup_Revive")
		{
			RevivePopupUIScene revive = sceneRoot.GetComponent<RevivePopupUIScene>();
			SetField(revive, "m_countdownAnimator", NewChild(sceneRoot, "Countdown").AddComponent<Animator>());
			AnimatedButton reviveButton = NewPart<AnimatedButton>(sceneRoot, "ReviveButton");
			reviveButton.onClick.AddListener(revive.TryPurchaseRevive);
			GameObject currencyCost = NewChild(reviveButton.gameObject, "CurrencyCost");
			SetField(revive, "m_currencyCostParent", currencyCost);
			SetField(revive, "m_currencyCostImage", NewPart<UnityEngine.UI.Image>(currencyCost, "CurrencyCostImage"));
			SetField(revive, "m_currencyCostAmountText", NewPart<TMPro.TextMeshProUGUI>(currencyCost, "CurrencyCostAmount"));
			SetField(revive, "m_scrollCostParent", NewChild(reviveButton.gameObject, "ScrollCost"));
		}
		if (sceneRoot.name != "Menu_Combat")
		{
			return;
		}
		sceneRoot.GetComponent<Animator>().runtimeAnimatorController.AddTransition("Visibility", "Hidden", "Hidden", "Hide");
		BattleUIScene battleUi = sceneRoot.GetComponent<BattleUIScene>();
		AnimatedButton pauseButton = NewChild(sceneRoot, "PauseButton").AddComponent<AnimatedButton>();
		pauseButton.onClick.AddListener(battleUi.PauseButtonPressed);
		SetField(battleUi, "m_pauseButton", pauseButton);
		WaitForUserInput waves = sceneRoot.GetComponent<WaitForUserInput>();
		UnityEngine.UI.Button continueButton = NewChild(sceneRoot, "ContinueButton").AddComponent<UnityEngine.UI.Button>();
		continueButton.gameObject.SetActive(false);
		continueButton.onClick.AddListener(waves.Continue);
		SetField(waves, "m_continue", continueButton);
		((AnimatedButton)GetField(GetField(battleUi, "m_ultimateSkillButtonBlind"), "m_UltiSkillButton")).onClick.AddListener(battleUi.ExecuteHeroUltimatSkill);
		IList skillSlotBlinds = (IList)GetField(battleUi, "m_skillSlotBlinds");
		foreach (string slot in s_skillSlots)
		{
			GameObject button = new GameObject("SkillButton_" + slot);
			button.transform.SetParent(sceneRoot.transform, false);
			int slotIndex = (int)Enum.Parse(typeof(SAC.Shared.Enums.SkillSlot), slot);
			button.AddComponent<AnimatedButton>().onClick.AddListener(() => battleUi.ExecuteSkill(slotIndex));
			skillSlotBlinds.Add(NewNested(battleUi, "SkillSlotBlind", "m_SkillSlot", slot, "m_SkillButtonBlind", button.AddComponent<SkillButtonBlind>()));
		}
		MenuConsumable menuConsumable = (MenuConsumable)GetField(battleUi, "m_menuConsumable");
		IList consumableButtons = (IList)GetField(battleUi, "m_consumableButtons");
		foreach (string field in new[] { "m_scrollButton", "m_potionButton" })
		{
			ConsumableButtonBlind button = (ConsumableButtonBlind)GetField(menuConsumable, field);
			button.gameObject.AddComponent<AnimatedButton>().onClick.AddListener(button.OnButtonPressed);
			consumableButtons.Add(button);
		}
		GiveTextsOwnObjects(sceneRoot, true);
		TutorialIntroSequenceController tutorialIntro = sceneRoot.GetComponent<TutorialIntroSequenceController>();
		IList steps = (IList)GetField(tutorialIntro, "m_tutorialIntroSteps");
		foreach (string step in s_tutorialIntroSteps)
		{
			string[] parts = step.Split(':');
			steps.Add(NewNested(tutorialIntro, "TutorialIntroStep", "TutorialIntroStepType", parts[0], "StepTrigger", parts[1]));
		}
	}

	private static void SetUpBattleResult(GameObject sceneRoot)
	{
		BattleResultUIScene result = sceneRoot.GetComponent<BattleResultUIScene>();
		IList stars = (IList)GetField(result, "m_scoreAnimator");
		for (int i = 0; i < ResultStars; i++)
		{
			RuntimeAnimatorController star = new RuntimeAnimatorController();
			star.AddLayer(BaseLayer, "Hidden");
			star.AddTransition(BaseLayer, "Hidden", "Shown", "Show");
			Animator animator = NewChild(sceneRoot, "Star" + i).AddComponent<Animator>();
			animator.runtimeAnimatorController = star;
			stars.Add(animator);
		}
		LevelProgress progress = (LevelProgress)GetField(result, "m_levelProgress");
		SetField(progress, "m_fullBarTimeInSec", 1f);
		SetField(progress, "m_progressSoundInterval", 0.25f);
		SetField(progress, "m_txtLevel", new[] { NewPart<TMPro.TextMeshProUGUI>(progress.gameObject, "Level"), NewPart<TMPro.TextMeshProUGUI>(progress.gameObject, "NextLevel") });
		SetField(progress, "m_txtLevelUp", new[] { NewPart<TMPro.TextMeshProUGUI>(progress.gameObject, "LevelUp"), NewPart<TMPro.TextMeshProUGUI>(progress.gameObject, "NextLevelUp") });
		((IList)GetField(progress, "m_txtXP")).Add(NewPart<TMPro.TextMeshProUGUI>(progress.gameObject, "XP"));
		IList friendSetups = (IList)GetField(result, "m_friendSetups");
		for (int i = 0; i < ResultAllies; i++)
		{
			GameObject friend = NewChild(sceneRoot, "Friend" + i);
			friendSetups.Add(NewNested(result, "FriendSetup", "m_FriendRoot", friend, "m_TxtPlayerName", NewPart<UnityEngine.UI.Text>(friend, "PlayerName"), "m_FriendIconRawImage", NewPart<UnityEngine.UI.RawImage>(friend, "Avatar"), "m_FriendReputationDisplay", NewPart<FriendReputationDisplay>(friend, "Reputation")));
		}
	}

	private static void AddUnitChildren()
	{
		Transform beastman = Resources.Load<GameObject>("Beastman").transform;
		GameObject line = new GameObject("DarkHealLine");
		line.transform.SetParent(beastman, false);
		line.AddComponent<LineRenderer>();
		GameObject helper = new GameObject("DarkHealTargetHelper");
		helper.transform.SetParent(beastman, false);
		helper.AddComponent<DarkHealTargetHelper>().m_target = line.AddComponent<LineConnector>();
		Transform talicus = Resources.Load<GameObject>("Talicus").transform;
		SkillHeroWarriorChargeSkillAnimCurves curves = talicus.gameObject.AddComponent<SkillHeroWarriorChargeSkillAnimCurves>();
		curves.m_ChargeCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
		curves.m_EaseOutCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
		foreach (string ray in new[] { "BeholderRayLeft", "BeholderRayRight" })
		{
			GameObject beam = new GameObject(ray);
			beam.transform.SetParent(Resources.Load<GameObject>("Beholder").transform, false);
			beam.AddComponent<LineRenderer>();
			beam.AddComponent<LineConnector>();
		}
		foreach (string archer in new[] { "GrimmocSoldier", "MercenaryArcher" })
		{
			Resources.Load<GameObject>(archer).GetComponent<Animator>().runtimeAnimatorController.AddEvent(BaseLayer, "Skill", 0.4f, "Projectile", 0);
		}
	}

	private static GEUnit NewPlayerUnit(GameObject battleground, string name)
	{
		GameObject unit = new GameObject(name);
		unit.transform.SetParent(battleground.transform, false);
		GEUnit component = unit.AddComponent<GEUnit>();
		unit.AddComponent<AIFriend>();
		return component;
	}

	private static GameObject NewPrefab(string name)
	{
		GameObject prefab = new GameObject(name);
		prefab.SetActive(false);
		return prefab;
	}

	private static GameObject BuildUnitMesh(string name, string[] attacks)
	{
		GameObject mesh = NewPrefab(name);
		MaterialChanger materialChanger = mesh.AddComponent<MaterialChanger>();
		SetField(materialChanger, "m_spawnCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
		SetField(materialChanger, "m_disolveCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
		mesh.AddComponent<GEUnitModelLinker>();
		mesh.AddComponent<AnimationEventHandler>();
		AddEffectControls(mesh, UnitName(name));
		SkillAnimCurves curves = mesh.AddComponent<SkillAnimCurves>();
		curves.m_ChargeAnimCurve = AnimationCurve.EaseInOut(0f, 0f, 0.5f, 1f);
		curves.m_BackStepAnimCurve = AnimationCurve.EaseInOut(0f, 0f, 0.5f, 1f);
		curves.m_SeraphimRayOfLightAnimCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
		RuntimeAnimatorController controller = new RuntimeAnimatorController();
		controller.AddLayer(BaseLayer, Movement);
		controller.AddParameter("Speed", AnimatorControllerParameterType.Float);
		controller.AddParameter("RandomSeed", AnimatorControllerParameterType.Int);
		controller.AddParameter("Stun", AnimatorControllerParameterType.Bool);
		controller.AddRootMotion(BaseLayer, Movement, "Speed");
		foreach (string attack in attacks)
		{
			string[] parts = attack.Split(':');
			int logicSteps = int.Parse(parts[1]);
			AddTriggeredState(controller, parts[0], SkillStateLength);
			for (int i = 0; i < logicSteps; i++)
			{
				controller.AddEvent(BaseLayer, parts[0], 0.4f + 0.2f * i, "Logic", i);
			}
			AddEffectEvents(controller, UnitName(name), parts[0], logicSteps);
		}
		foreach (string trigger in s_unitTriggers)
		{
			AddTriggeredState(controller, trigger, 0.5f);
		}
		controller.AddParameter("Die", AnimatorControllerParameterType.Trigger);
		controller.AddParameter("Revive", AnimatorControllerParameterType.Trigger);
		controller.AddTransition(BaseLayer, null, "Die", "Die");
		controller.AddTransition(BaseLayer, "Die", "Revive", "Revive");
		controller.AddState(BaseLayer, "Revive", 0.5f);
		controller.AddTransition(BaseLayer, "Revive", Movement, null);
		mesh.AddComponent<Animator>().runtimeAnimatorController = controller;
		return mesh;
	}

	private static void RegisterVisualEffects()
	{
		string file = Path.Combine(GameServerStub.GameServer.FindDataDir(), "VisualEffects", "VisualEffectReferences.json");
		List<VisualEffectReferenceData> settings = new List<VisualEffectReferenceData>();
		foreach (KeyValuePair<string, List<VisualEffectDataSpawn>> setting in JsonConvert.DeserializeObject<Dictionary<string, List<VisualEffectDataSpawn>>>(File.ReadAllText(file)))
		{
			VisualEffectReferenceData data = new VisualEffectReferenceData(settings.Count, setting.Key, string.Empty);
			data.UpdateList(setting.Value.ConvertAll(spawn => (VisualEffectDataBase)spawn));
			settings.Add(data);
			Resources.Register("VisualEffects/" + setting.Key, NewPrefab(setting.Key));
			foreach (VisualEffectDataSpawn spawn in setting.Value)
			{
				List<string> assets = s_effectAssets[spawn.m_VfxTrigger == VFXTrigger.Projectile ? AssetProviderCategory.Projectiles : AssetProviderCategory.Effects];
				if (!assets.Contains(spawn.m_EffectAsset.m_Name))
				{
					assets.Add(spawn.m_EffectAsset.m_Name);
				}
			}
		}
		VisualEffectReferences references = ScriptableObject.CreateInstance<VisualEffectReferences>();
		references.UpdateList(settings);
		Resources.Register(VisualEffectSettingAccessor.m_ReferenceListPath, references);
		Resources.Register(AttackSound, NewPrefab("Sfx_Battle_Attack"));
		GameObject audioSource = NewPrefab(AudioSource3D);
		audioSource.AddComponent<AudioSource>().spatialBlend = 1f;
		Resources.Register(AudioSource3D, audioSource);
		foreach (string effect in s_effectAssets[AssetProviderCategory.Effects])
		{
			GameObject prefab = NewPrefab(effect);
			prefab.AddComponent<EffectBase>().m_Lifetime = effect.StartsWith("FX_Debuff_") ? 0f : 1f;
			Resources.Register(effect, prefab);
		}
		foreach (string projectile in s_effectAssets[AssetProviderCategory.Projectiles])
		{
			GameObject prefab = NewPrefab(projectile);
			SetField(prefab.AddComponent<Projectile>(), "m_speed", 20f);
			prefab.AddComponent<EffectBase>().m_Lifetime = 0.5f;
			Resources.Register(projectile, prefab);
		}
	}

	private static string UnitName(string meshName)
	{
		return meshName.StartsWith("Hero_") ? meshName.Split('_')[1] : meshName;
	}

	private static void AddEffectControls(GameObject mesh, string unit)
	{
		mesh.AddComponent<ShadowMapCollector>();
		GameObject glow = NewChild(mesh, "Glow");
		glow.SetActive(false);
		mesh.AddComponent<AnimationEventControlGameObjects>().m_GameObjects.Add(glow);
		mesh.AddComponent<AnimationEventControlParticleSystems>().m_ParticleSystems.Add(NewChild(mesh, "Pfx_Hit").AddComponent<ParticleSystem>());
		mesh.AddComponent<AnimationEventControlTrails>().m_Trails.Add(NewChild(mesh, "Trail_Weapon").AddComponent<PigeonCoopToolkit.Effects.Trails.TrailRenderer_Base>());
		mesh.AddComponent<AnimationEventControlSounds>().m_AudioAssets.Add(Resources.Load<GameObject>(AttackSound));
		if (unit == "Archer")
		{
			RuntimeAnimatorController controller = new RuntimeAnimatorController();
			controller.AddLayer(BaseLayer, Movement);
			AddTriggeredState(controller, "RangeAttack", SkillStateLength);
			controller.AddTransition(BaseLayer, "RangeAttack", Movement, "Release");
			controller.AddParameter("Release", AnimatorControllerParameterType.Trigger);
			Animator bow = NewChild(mesh, "Bow").AddComponent<Animator>();
			bow.runtimeAnimatorController = controller;
			mesh.AddComponent<WeaponAnimator>().m_WeaponAnimator = bow;
			mesh.AddComponent<AnimationEventControlAnimators>().m_Animators.Add(bow);
		}
	}

	private static void AddEffectEvents(RuntimeAnimatorController controller, string unit, string state, int logicSteps)
	{
		VisualEffectReferenceData setting;
		if (VisualEffectSettingAccessor.TryGetData("Vfx_" + unit + "_" + state, out setting))
		{
			controller.AddEvent(BaseLayer, state, 0.05f, "PlayVfx", Resources.Load<GameObject>("VisualEffects/" + setting.m_ObjectName));
			controller.AddEvent(BaseLayer, state, 0.1f, "Movement", 0);
		}
		controller.AddEvent(BaseLayer, state, 0.1f, "Activate", "0");
		controller.AddEvent(BaseLayer, state, 0.1f, "StartTrail", "0");
		for (int i = 0; i < logicSteps; i++)
		{
			controller.AddEvent(BaseLayer, state, 0.4f + 0.2f * i, "Impact", i);
			controller.AddEvent(BaseLayer, state, 0.4f + 0.2f * i, "PlayPfx", "0");
			controller.AddEvent(BaseLayer, state, 0.4f + 0.2f * i, "PlayMappedSfx", "0");
		}
		if (Array.IndexOf(s_projectileStates, state) >= 0)
		{
			controller.AddEvent(BaseLayer, state, 0.4f + 0.2f * logicSteps, "Projectile", 0);
			controller.AddEvent(BaseLayer, state, 0.4f + 0.2f * logicSteps, "PlayMappedSfx", "0");
			controller.AddEvent(BaseLayer, state, 0.4f + 0.2f * logicSteps, "SetTrigger", "0.Release");
		}
		controller.AddEvent(BaseLayer, state, 0.9f, "StopTrail", "0");
		controller.AddEvent(BaseLayer, state, 0.9f, "Deactivate", "0");
	}

	private static void AddTriggeredState(RuntimeAnimatorController controller, string state, float length)
	{
		controller.AddParameter(state, AnimatorControllerParameterType.Trigger);
		controller.AddState(BaseLayer, state, length);
		controller.AddTransition(BaseLayer, null, state, state);
		controller.AddTransition(BaseLayer, state, state, state);
		controller.AddTransition(BaseLayer, state, Movement, null);
	}

	private static object NewNested(object owner, string typeName, params object[] fieldValues)
	{
		Type type = owner.GetType().GetNestedType(typeName, BindingFlags.NonPublic | BindingFlags.Public);
		object value = Activator.CreateInstance(type, true);
		for (int i = 0; i < fieldValues.Length; i += 2)
		{
			FieldInfo field = type.GetField((string)fieldValues[i]);
			field.SetValue(value, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, (string)fieldValues[i + 1]) : fieldValues[i + 1]);
		}
		return value;
	}
}
