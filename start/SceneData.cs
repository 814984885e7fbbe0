// The start's helpers for scene data: parts and children of a scene, list entries with objects of their own, a text object of its own for each text field, the visibility and triggered-state animator controllers that many scenes share, and serialized fields set as a scene would set them.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

public static class SceneData
{
	public static T NewPart<T>(GameObject parent, string name) where T : Component
	{
		GameObject part = new GameObject(name);
		part.SetActive(false);
		T component = part.AddComponent<T>();
		part.transform.SetParent(parent.transform, false);
		part.SetActive(true);
		return component;
	}

	public static GameObject NewChild(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		return child;
	}

	public static void AddToPrefab<T>(object prefab) where T : Component
	{
		Transform transform = ((GameObject)prefab).transform;
		Transform parent = transform.parent;
		transform.SetParent(null, false);
		transform.gameObject.AddComponent<T>();
		transform.SetParent(parent, false);
	}

	public static object AddEntry(object target, string listField, params object[] fieldsAndValues)
	{
		IList list = (IList)GetField(target, listField);
		object entry = Activator.CreateInstance(list.GetType().GetGenericArguments()[0], true);
		for (int i = 0; i < fieldsAndValues.Length; i += 2)
		{
			SetField(entry, (string)fieldsAndValues[i], fieldsAndValues[i + 1]);
		}
		list.Add(entry);
		return entry;
	}

	public static void AddEntry(GameObject parent, object target, string listField, string name, params object[] fieldsAndValues)
	{
		object entry = AddEntry(target, listField, fieldsAndValues);
		GameObject holder = NewChild(parent, name);
		foreach (FieldInfo field in entry.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			if (field.GetValue(entry) != null)
			{
				continue;
			}
			if (field.FieldType == typeof(GameObject))
			{
				field.SetValue(entry, holder);
			}
			else if (typeof(Component).IsAssignableFrom(field.FieldType))
			{
				field.SetValue(entry, NewChild(holder, field.Name).AddComponent(field.FieldType));
			}
		}
	}

	public static void GiveTextsOwnObjects(GameObject root, bool withChildren)
	{
		foreach (MonoBehaviour behaviour in withChildren ? root.GetComponentsInChildren<MonoBehaviour>(true) : root.GetComponents<MonoBehaviour>())
		{
			for (Type type = behaviour.GetType(); type.Assembly == typeof(Root).Assembly; type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if ((typeof(TMPro.TMP_Text).IsAssignableFrom(field.FieldType) || field.FieldType == typeof(UnityEngine.UI.Text)) && field.IsDefined(typeof(SerializeField), false))
					{
						field.SetValue(behaviour, NewChild(behaviour.gameObject, field.Name.Substring(2)).AddComponent(field.FieldType));
					}
				}
			}
		}
	}

	public static RuntimeAnimatorController VisibilityController(string startState)
	{
		RuntimeAnimatorController controller = new RuntimeAnimatorController();
		controller.AddLayer("Visibility", startState);
		controller.AddTransition("Visibility", "Hidden", "Visible", "Show");
		controller.AddTransition("Visibility", "Visible", "Hidden", "Hide");
		return controller;
	}

	public static Animator NewPanelAnimator(GameObject parent, string name, string startState)
	{
		Animator animator = NewPart<Animator>(parent, name);
		animator.runtimeAnimatorController = VisibilityController(startState);
		return animator;
	}

	public static Animator VisibilityAnimator(GameObject target)
	{
		Animator animator = target.AddComponent<Animator>();
		animator.runtimeAnimatorController = VisibilityController("Hidden");
		return animator;
	}

	public static void AddTriggeredState(RuntimeAnimatorController controller, string layer, string state, string trigger)
	{
		controller.AddLayer(layer, "Idle");
		controller.AddState(layer, state, 1f);
		controller.AddTransition(layer, "Idle", state, trigger);
		controller.AddTransition(layer, state, "Idle", null);
	}

	public static object GetField(object target, string name)
	{
		return Field(target, name).GetValue(target);
	}

	public static void SetField(object target, string name, object value)
	{
		Field(target, name).SetValue(target, value);
	}

	private static FieldInfo Field(object target, string name)
	{
		for (Type type = target.GetType(); type != null; type = type.BaseType)
		{
			FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			if (field != null)
			{
				return field;
			}
		}
		throw new MissingFieldException(target.GetType().Name, name);
	}
}
