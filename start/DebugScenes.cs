// The start's debug menu: what a development build's debug prefab holds (its root, content folder, label and the category, action button, pager, slider and number input prefabs).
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
		SetField(manager, "m_openCloseLabel", NewChild(menu, "OpenCloseLabel").AddComponent<Text>());
		GameObject category = Prefab("Category", typeof(DebugUICategoryButton));
		category.GetComponent<DebugUICategoryButton>().m_SubPanelTransform = NewChild(category, "SubPanel").transform;
		SetField(manager, "m_categoryPrefab", category);
		SetField(manager, "m_actionButtonPrefab", Prefab("ActionButton", typeof(DebugUIActionButtonSimple)));
		SetField(manager, "m_actionPagerPrefab", Prefab("ActionPager", typeof(DebugUIActionPager)));
		SetField(manager, "m_actionSlider", Prefab("ActionSlider", typeof(Slider), typeof(DebugUIActionSlider)));
		SetField(manager, "m_actionNumberInputPrefab", Prefab("ActionNumberInput", typeof(DebugUINumberInput)));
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
