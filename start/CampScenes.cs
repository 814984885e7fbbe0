// The start's camp, world map and battle preparation scenes: the parts that their prefabs hold (the camp's feature buttons, a text object of its own for each text field).
using System;
using System.Reflection;
using SAC.Shared.Enums;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class CampScenes
{
	private static readonly string[] s_ownTexts = { "Element_Resources", "Menu_BattlePreparation" };

	private static readonly FeatureType[] s_campFeatures = { FeatureType.Worldmap };

	private static readonly int s_difficulties = 3;

	public static void SetUp(GameObject sceneRoot)
	{
		if (sceneRoot.name == "Menu_Camp")
		{
			foreach (FeatureType feature in s_campFeatures)
			{
				GameObject button = new GameObject("CampFeature_" + feature);
				button.SetActive(false);
				button.transform.SetParent(sceneRoot.transform, false);
				button.AddComponent<AnimatedButton>();
				Field(typeof(CampFeature), "m_featureType").SetValue(button.AddComponent<CampFeature>(), feature);
				button.SetActive(true);
			}
		}
		if (sceneRoot.name == "Menu_WorldMap")
		{
			DifficultyToggles toggles = (DifficultyToggles)Field(typeof(WorldMapUIScene), "m_difficultyToggles").GetValue(sceneRoot.GetComponent<WorldMapUIScene>());
			Toggle[] difficulties = new Toggle[s_difficulties];
			TextMeshProUGUI[] lockedTexts = new TextMeshProUGUI[s_difficulties];
			for (int i = 0; i < s_difficulties; i++)
			{
				GameObject toggle = new GameObject("Difficulty" + i);
				toggle.transform.SetParent(toggles.transform, false);
				difficulties[i] = toggle.AddComponent<Toggle>();
				lockedTexts[i] = toggle.AddComponent<TextMeshProUGUI>();
			}
			Field(typeof(DifficultyToggles), "m_difficultyToggles").SetValue(toggles, difficulties);
			Field(typeof(DifficultyToggles), "m_lockedTexts").SetValue(toggles, lockedTexts);
		}
		if (sceneRoot.name == "Element_Resources")
		{
			Animator[] displays = new Animator[(int)ResourcesUIElement.ResourceState.None];
			for (int i = 0; i < displays.Length; i++)
			{
				GameObject display = new GameObject(((ResourcesUIElement.ResourceState)i) + "Display");
				display.transform.SetParent(sceneRoot.transform, false);
				displays[i] = display.AddComponent<Animator>();
				displays[i].runtimeAnimatorController = VisibilityController();
			}
			Field(typeof(ResourcesUIElement), "m_resourceDisplayAnimator").SetValue(sceneRoot.GetComponent<ResourcesUIElement>(), displays);
		}
		if (Array.IndexOf(s_ownTexts, sceneRoot.name) >= 0)
		{
			GiveTextsOwnObjects(sceneRoot);
		}
	}

	private static void GiveTextsOwnObjects(GameObject sceneRoot)
	{
		foreach (MonoBehaviour behaviour in sceneRoot.GetComponents<MonoBehaviour>())
		{
			for (Type type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (typeof(TMPro.TMP_Text).IsAssignableFrom(field.FieldType) && field.IsDefined(typeof(SerializeField), false))
					{
						GameObject text = new GameObject(field.Name.Substring(2));
						text.transform.SetParent(sceneRoot.transform, false);
						field.SetValue(behaviour, text.AddComponent(field.FieldType));
					}
				}
			}
		}
	}

	private static FieldInfo Field(Type type, string name)
	{
		return type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
	}

	private static RuntimeAnimatorController VisibilityController()
	{
		RuntimeAnimatorController controller = new RuntimeAnimatorController();
		controller.AddLayer("Visibility", "Hidden");
		controller.AddTransition("Visibility", "Hidden", "Visible", "Show");
		controller.AddTransition("Visibility", "Visible", "Hidden", "Hide");
		return controller;
	}
}
