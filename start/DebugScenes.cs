// The start's debug menu: what a development build's boot scene holds in its debug prefab (its root, content folder, open/close button and label, the category, action button, pager, slider and number input prefabs, the FPS display, damage console and on-screen log).
using System;
using UnityEngine;
using UnityEngine.UI;
using static SceneData;

public static class DebugScenes
{
	public static DebugUIManager NewDebugMenu()
	{
		GameObject menu = new GameObject("DebugUI");
		menu.SetActive(false);
		DebugUIManager manager = menu.AddComponent<DebugUIManager>();
		SetField(manager, "m_debugUIRoot", NewChild(menu, "DebugUIRoot"));
		SetField(manager, "m_contentFolder", NewChild((GameObject)GetField(manager, "m_debugUIRoot"), "Content").transform);
		Button openClose = NewChild(menu, "OpenCloseButton").AddComponent<Button>();
		openClose.onClick.AddListener(manager.OpenCloseDebugUI);
		SetField(manager, "m_openCloseLabel", NewChild(openClose.gameObject, "Label").AddComponent<Text>());
		GameObject category = Prefab("Category", typeof(DebugUICategoryButton));
		category.GetComponent<DebugUICategoryButton>().m_SubPanelTransform = NewChild(category, "SubPanel").transform;
		SetField(manager, "m_categoryPrefab", category);
		SetField(manager, "m_actionButtonPrefab", Prefab("ActionButton", typeof(DebugUIActionButtonSimple)));
		SetField(manager, "m_actionPagerPrefab", Prefab("ActionPager", typeof(DebugUIActionPager)));
		SetField(manager, "m_actionSlider", Prefab("ActionSlider", typeof(Slider), typeof(DebugUIActionSlider)));
		SetField(manager, "m_actionNumberInputPrefab", Prefab("ActionNumberInput", typeof(DebugUINumberInput)));
		DebugUIFPS fps = NewChild(menu, "FPS").AddComponent<DebugUIFPS>();
		SetField(fps, "m_averageText", NewChild((GameObject)GetField(fps, "m_fpsDisplay"), "Average").AddComponent<Text>());
		SetField(fps, "m_currentText", NewChild((GameObject)GetField(fps, "m_fpsDisplay"), "Current").AddComponent<Text>());
		NewChild(menu, "DamageConsole").AddComponent<DebugDamageConsole>();
		NewChild(menu, "OnScreenDebugLog").AddComponent<OnScreenDebugLog>();
		menu.SetActive(true);
		return manager;
	}

	private static GameObject Prefab(string name, params Type[] components)
	{
		GameObject prefab = new GameObject(name);
		prefab.SetActive(false);
		prefab.AddComponent<RectTransform>();
		foreach (Type component in components)
		{
			prefab.AddComponent(component);
		}
		foreach (DebugUIActionButtonBase button in prefab.GetComponents<DebugUIActionButtonBase>())
		{
			SetField(button, "m_titleLabel", NewChild(prefab, "Title").AddComponent<Text>());
		}
		if (prefab.GetComponent<DebugUICategoryButton>() != null)
		{
			SetField(prefab.GetComponent<DebugUICategoryButton>(), "m_nameLabel", NewChild(prefab, "Name").AddComponent<Text>());
		}
		prefab.SetActive(true);
		return prefab;
	}
}
