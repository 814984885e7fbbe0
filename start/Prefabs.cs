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
		{ "Hero_Seraphim_Tutorial", new[] { "MeleeAttack:1", "RangeAttack:1", "HolySmite:2", "RighteousLeap:2", "RayOfLight:3", "Consecrate:1", "DivineBlow:1" } },
		{ "Hero_Seraphim_01", new[] { "MeleeAttack:1", "RangeAttack:1", "HolySmite:2", "RighteousLeap:2", "RayOfLight:3", "Consecrate:1", "DivineBlow:1" } },
		{ "Hero_Warrior_01", new[] { "MeleeAttack:1", "RangeAttack:1", "Whirlwind:3" } },
		{ "Hero_Archer_01", new[] { "MeleeAttack:1", "RangeAttack:1", "Volley:1" } },
		{ "Gremlin", new[] { "MeleeAttack:1" } },
		{ "Beastman", new[] { "MeleeAttack:1" } },
		{ "Troll", new[] { "MeleeAttack:1" } }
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
		CharacterSlotHandler slotHandler = root.GetComponentInChildren<CharacterSlotHandler>(true);
		AddSlots(slotHandler.m_battlePreparationSlots, (GameObject)GetField(slotHandler, "m_BattlePreparationSetup"));
		AddSlots(slotHandler.m_battleResultSlots, (GameObject)GetField(slotHandler, "m_BattleResultSetup"));
	}

	private static void AddSlots(List<Transform> slots, GameObject setup)
	{
		for (int i = slots.Count; i < 3; i++)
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
		if (sceneRoot.name == "Popup_Revive")
		{
			SetField(sceneRoot.GetComponent<RevivePopupUIScene>(), "m_countdownAnimator", NewChild(sceneRoot, "Countdown").AddComponent<Animator>());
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
