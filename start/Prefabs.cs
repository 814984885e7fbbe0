// The start's prefabs: the asset providers and unit meshes that the game loads by name, and the objects of the Battleground scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Chimera.AssetManagement;
using UnityEngine;
using static SceneData;

public static class Prefabs
{
	private const string BaseLayer = "Base Layer";
	private const string Movement = "Movement";
	private const float SkillStateLength = 1f;

	private static readonly Dictionary<string, string[]> s_unitMeshes = new Dictionary<string, string[]>
	{
		{ "Hero_Seraphim_Tutorial", new[] { "MeleeAttack:1", "RangeAttack:1", "HolySmite:2", "RighteousLeap:2", "RayOfLight:3", "Consecrate:1", "DivineBlow:1", "Judgement:1", "Punishment:2", "NovaStrike:1", "GloryLeap:2", "WrathLeap:2", "IntoTheFray:1", "WingShards:0", "ShadowStep:2" } },
		{ "Hero_Seraphim_01", new[] { "MeleeAttack:1", "RangeAttack:1", "HolySmite:2", "RighteousLeap:2", "RayOfLight:3", "Consecrate:1", "DivineBlow:1", "Judgement:1", "Punishment:2", "NovaStrike:1", "GloryLeap:2", "WrathLeap:2", "IntoTheFray:1", "WingShards:0", "ShadowStep:2" } },
		{ "Hero_Warrior_01", new[] { "MeleeAttack:1", "RangeAttack:1", "Whirlwind:3", "Smash:1", "DeadlyStrike:1", "CripplingStrike:1", "SilencingStrike:1", "BullCharge:3", "FuryCharge:3", "GuardianCharge:3", "Thunderclap:1", "MockingShout:1", "DeadlyThrow:0", "Shockwave:3", "ShadowStep:2" } },
		{ "Hero_Archer_01", new[] { "MeleeAttack:1", "RangeAttack:1", "Volley:0", "BlackArrow:0", "Execute:0", "ShadowStepPoison:2", "ShadowStepFlashbang:2", "ShadowImage:2", "CobraStrike:1", "RaptorStrike:1", "ViperArrow:0", "TracerShot:0", "SlowArrow:0", "HailOfArrows:0", "ShadowStep:2" } },
		{ "Gremlin", new[] { "MeleeAttack:1", "Skill:1" } },
		{ "Beastman", new[] { "MeleeAttack:2", "RangeAttack:1", "Slam:1", "DarkHeal:1" } },
		{ "Troll", new[] { "MeleeAttack:1", "RangeAttack:1", "Skill:1" } },
		{ "Spider", new[] { "MeleeAttack:1", "Skill:1" } },
		{ "Grimmoc", new[] { "MeleeAttack:1", "Skill:1" } },
		{ "GrimmocSoldier", new[] { "RangeAttack:1", "Skill:0" } },
		{ "Mercenary", new[] { "MeleeAttack:1", "Skill:2" } },
		{ "MercenaryArcher", new[] { "RangeAttack:1", "Skill:0" } },
		{ "Elemental", new[] { "MeleeAttack:1", "RangeAttack:1", "Skill:1" } },
		{ "ShatterJack", new[] { "MeleeAttack:1", "RangeAttack:1", "FlameArc:1", "FlameNova:1" } },
		{ "Talicus", new[] { "MeleeAttack:1", "Charge:2", "Jump:1" } },
		{ "Ashen", new[] { "MeleeAttack:1", "Skill:1" } },
		{ "Beholder", new[] { "RangeAttack:1", "Skill:1" } }
	};

	private static readonly string[] s_weapons = { "Weapon_MainHand_Seraphim_182" };

	private static readonly string[] s_unitTriggers = { "Hit", "Intro", "Cheer", "Loose" };

	private static readonly string[] s_skillSlots = { "Slot1", "Slot2", "Slot3", "WeaponSkill" };

	private static readonly string[] s_tutorialIntroSteps = { "Trigger:EnemiesOnScreen", "Trigger:AllEnemiesDead", "VictoryDisplay:Ignore" };

	public static void Register()
	{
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
			foreach (string name in category == AssetProviderCategory.Characters ? characters : new List<string>())
			{
				component.m_AssetInfos.Add(new EditorAssetInfo { NameId = name, AssetLoadingType = LoadingType.FromBundle, Path = name });
			}
			Resources.Register("AssetProviders/" + provider.name, provider);
		}
	}

	public static void SetUpRoot(Root root)
	{
		foreach (Type type in typeof(BaseSkill).Assembly.GetTypes())
		{
			if (type.IsSubclassOf(typeof(BaseSkill)) && !type.IsAbstract)
			{
				root.SkillDurationAssignment.RawData.Add(new DictValue(type.ToString(), null, SkillStateLength));
			}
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
	}

	public static void SetUpUiState(GameObject sceneRoot)
	{
		if (sceneRoot.name == "Menu_BattleResult")
		{
			GameObject slotBlind = NewPrefab("InventorySlotBlind");
			slotBlind.AddComponent<InventoryBlind>();
			Resources.Register("Prefabs/InventorySlotBlind", slotBlind);
			SetField(sceneRoot.GetComponent<BattleResultUIScene>(), "m_inventorySlotBlind", slotBlind);
		}
		if (sceneRoot.name != "Menu_Combat")
		{
			return;
		}
		sceneRoot.GetComponent<Animator>().runtimeAnimatorController.AddTransition("Visibility", "Hidden", "Hidden", "Hide");
		BattleUIScene battleUi = sceneRoot.GetComponent<BattleUIScene>();
		IList skillSlotBlinds = (IList)GetField(battleUi, "m_skillSlotBlinds");
		foreach (string slot in s_skillSlots)
		{
			GameObject button = new GameObject("SkillButton_" + slot);
			button.transform.SetParent(sceneRoot.transform, false);
			skillSlotBlinds.Add(NewNested(battleUi, "SkillSlotBlind", "m_SkillSlot", slot, "m_SkillButtonBlind", button.AddComponent<SkillButtonBlind>()));
		}
		MenuConsumable menuConsumable = (MenuConsumable)GetField(battleUi, "m_menuConsumable");
		IList consumableButtons = (IList)GetField(battleUi, "m_consumableButtons");
		foreach (string field in new[] { "m_scrollButton", "m_potionButton" })
		{
			ConsumableButtonBlind button = (ConsumableButtonBlind)GetField(menuConsumable, field);
			button.gameObject.AddComponent<AnimatedButton>();
			consumableButtons.Add(button);
		}
		TutorialIntroSequenceController tutorialIntro = sceneRoot.GetComponent<TutorialIntroSequenceController>();
		IList steps = (IList)GetField(tutorialIntro, "m_tutorialIntroSteps");
		foreach (string step in s_tutorialIntroSteps)
		{
			string[] parts = step.Split(':');
			steps.Add(NewNested(tutorialIntro, "TutorialIntroStep", "TutorialIntroStepType", parts[0], "StepTrigger", parts[1]));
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
				controller.AddEvent(BaseLayer, parts[0], 0.4f + 0.2f * i, "Logic");
			}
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
