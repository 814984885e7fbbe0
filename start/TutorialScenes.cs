// The start's tutorial data: the camp's feature buttons that a tutorial step can point at (its TutorialStateHandler).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class TutorialScenes
{
	public static void SetUp(GameObject sceneRoot)
	{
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
			TutorialStateHandler.TutorialRelevantElement element = (TutorialStateHandler.TutorialRelevantElement)RuntimeHelpers.GetUninitializedObject(typeof(TutorialStateHandler.TutorialRelevantElement));
			element.m_ButtonIdent = feature.gameObject.name;
			element.m_GameObject = feature.gameObject;
			element.m_IsCampFeature = true;
			handler.m_TutorialRelevantElements.Add(element);
		}
	}
}
