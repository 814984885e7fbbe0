// The start's tutorial data: the camp's feature buttons that a tutorial step can point at (its TutorialStateHandler), and the boot scene's tutorial sequences, one for each camp feature.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SAC.Shared.Enums;
using UnityEngine;

public static class TutorialScenes
{
	private static readonly KeyValuePair<FeatureType, string>[] s_campFeatureStates =
	{
		new KeyValuePair<FeatureType, string>(FeatureType.Worldmap, "Menu_WorldMap"),
		new KeyValuePair<FeatureType, string>(FeatureType.Inventory, "Menu_Inventory"),
		new KeyValuePair<FeatureType, string>(FeatureType.Shop, "Menu_Shop"),
		new KeyValuePair<FeatureType, string>(FeatureType.Upgrade, "Menu_Upgrade"),
		new KeyValuePair<FeatureType, string>(FeatureType.Friends, "Menu_Friends"),
		new KeyValuePair<FeatureType, string>(FeatureType.Messages, "Menu_Messages"),
		new KeyValuePair<FeatureType, string>(FeatureType.Leaderboard, "Menu_Leaderboards"),
		new KeyValuePair<FeatureType, string>(FeatureType.Expedition, "Menu_Expedition")
	};

	public static void SetUpSequences(TutorialController controller)
	{
		List<TutorialController.TutorialSequence> sequences = new List<TutorialController.TutorialSequence>();
		foreach (KeyValuePair<FeatureType, string> feature in s_campFeatureStates)
		{
			sequences.Add(new TutorialController.TutorialSequence
			{
				m_SequenceName = "Camp" + feature.Key,
				m_OrderId = sequences.Count + 1,
				m_FeatureType = feature.Key,
				m_RequiredItemsList = new List<TutorialController.RequiredItems>(),
				m_TutorialSteps = new List<TutorialController.TutorialStep>
				{
					Step("Menu_Camp", "CampFeature_" + feature.Key, null),
					Step(feature.Value, null, "tutorial_" + feature.Key.ToString().ToLowerInvariant() + "_01")
				}
			});
		}
		SceneData.SetField(controller, "m_tutorialSequences", sequences);
	}

	public static void SetUp(GameObject sceneRoot)
	{
		if (sceneRoot.name == "Element_Tutorial")
		{
			((GameObject)SceneData.GetField(sceneRoot.GetComponent<TutorialUiElement>(), "m_dialogRoot")).SetActive(false);
		}
		if (sceneRoot.name != "Menu_Camp")
		{
			return;
		}
		TutorialStateHandler handler = sceneRoot.AddComponent<TutorialStateHandler>();
		handler.m_TutorialRelevantElements = new List<TutorialStateHandler.TutorialRelevantElement>();
		GameObject features = new GameObject("Features");
		features.transform.SetParent(sceneRoot.transform, false);
		foreach (CampFeature feature in sceneRoot.GetComponentsInChildren<CampFeature>(true))
		{
			feature.transform.SetParent(features.transform, false);
			feature.GetComponent<AnimatedButton>().onClick.AddListener(feature.OnFeatureButtonPressed);
			TutorialStateHandler.TutorialRelevantElement element = (TutorialStateHandler.TutorialRelevantElement)RuntimeHelpers.GetUninitializedObject(typeof(TutorialStateHandler.TutorialRelevantElement));
			element.m_ButtonIdent = feature.gameObject.name;
			element.m_GameObject = feature.gameObject;
			element.m_IsCampFeature = true;
			handler.m_TutorialRelevantElements.Add(element);
		}
	}

	private static TutorialController.TutorialStep Step(string state, string button, string instruction)
	{
		TutorialController.TutorialStep step = (TutorialController.TutorialStep)RuntimeHelpers.GetUninitializedObject(typeof(TutorialController.TutorialStep));
		step.m_StateName = state;
		step.m_ButtonIdent = button;
		step.m_IsInstructionStep = instruction != null;
		step.m_InstructionIdent = instruction;
		return step;
	}
}
