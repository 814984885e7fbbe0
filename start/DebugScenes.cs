// The start's debug menu: what a development build's debug prefab holds (its root, content folder, label and the category, action button, pager, slider and number input prefabs).
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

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

	private static GameObject NewChild(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		return child;
	}

	private static object GetField(object target, string name)
	{
		return FindField(target.GetType(), name).GetValue(target);
	}

	private static void SetField(object target, string name, object value)
	{
		FindField(target.GetType(), name).SetValue(target, value);
	}

	private static FieldInfo FindField(Type targetType, string name)
	{
		for (Type type = targetType; type != null; type = type.BaseType)
		{
			FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			if (field != null)
			{
				return field;
			}
		}
		throw new MissingFieldException(targetType.Name, name);
	}
}
