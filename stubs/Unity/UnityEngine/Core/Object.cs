// Stand-in for Unity's Object (UnityEngine): identity, null-on-destroy, Instantiate as a copy, Destroy at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		private static int s_nextId = 1;
		private readonly int m_instanceId = s_nextId++;
		internal bool m_destroyed;

		private string m_name;

		public string name
		{
			get { return NameHolder().m_name; }
			set { NameHolder().m_name = value; }
		}

		internal virtual Object NameHolder()
		{
			return this;
		}
		public HideFlags hideFlags { get; set; }

		public int GetInstanceID()
		{
			return m_instanceId;
		}

		public override string ToString()
		{
			return (name ?? "") + " (" + GetType().Name + ")";
		}

		public override bool Equals(object other)
		{
			return this == other as Object;
		}

		public override int GetHashCode()
		{
			return m_instanceId;
		}

		public static implicit operator bool(Object obj)
		{
			return !ReferenceEquals(obj, null) && !obj.m_destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.m_destroyed;
			bool bNull = ReferenceEquals(b, null) || b.m_destroyed;
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (obj)
			{
				EngineLoop.ScheduleDestroy(obj, t);
			}
		}

		public static void DestroyImmediate(Object obj)
		{
			if (obj)
			{
				EngineLoop.DestroyNow(obj);
			}
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
			{
				go.transform.root.gameObject.m_dontDestroyOnLoad = true;
			}
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (Object obj in EngineLoop.FindAll(typeof(T)))
			{
				return (T)obj;
			}
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object obj in EngineLoop.FindAll(typeof(T)))
			{
				list.Add((T)obj);
			}
			return list.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Clone(original, null, null, null, false);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Clone(original, null, position, rotation, true);
		}

		public static Object Instantiate(Object original)
		{
			return Clone(original, null, null, null, false);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Clone(original, null, position, rotation, true);
		}

		private static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldSpace)
		{
			if (!original)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
			if (sourceGo == null)
			{
				Object copy = (Object)original.MemberwiseClone();
				copy.ResetIdentity(original.name + "(Clone)");
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CloneHierarchy(sourceGo, map);
			clone.m_activeSelf |= sourceGo.m_isAsset;
			clone.name = sourceGo.name + "(Clone)";
			foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
			{
				if (pair.Value is Component component && !(component is Transform))
				{
					RemapFields(component, map);
				}
			}
			if (sourceGo.m_isAsset)
			{
				foreach (KeyValuePair<object, object> pair in map)
				{
					(pair.Key as UI.Button)?.onClick.CopyListenersTo(((UI.Button)pair.Value).onClick, map);
				}
			}
			Transform t = clone.transform;
			if (position.HasValue)
			{
				t.localPosition = position.Value;
				t.localRotation = rotation.Value;
			}
			if (parent == null)
			{
				EngineLoop.Register(clone);
				clone.AwakeHierarchy();
			}
			else
			{
				t.SetParent(parent, worldSpace);
			}
			return original is GameObject ? clone : (Object)map[original];
		}

		private void ResetIdentity(string newName)
		{
			typeof(Object).GetField("m_instanceId", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this, s_nextId++);
			name = newName;
			m_destroyed = false;
		}

		private static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
		{
			GameObject clone = new GameObject(source.name, source.transform.GetType(), true);
			map[source] = clone;
			clone.m_activeSelf = source.m_activeSelf;
			clone.tag = source.tag;
			clone.layer = source.layer;
			Transform st = source.transform;
			Transform ct = clone.transform;
			st.CopyLocalTo(ct);
			map[st] = ct;
			foreach (Component component in source.m_components)
			{
				if (component is Transform || component.m_destroyed)
				{
					continue;
				}
				Component copy = (Component)component.MemberwiseClone();
				copy.ResetIdentity(clone.name);
				copy.m_awakeCalled = false;
				if (copy is MonoBehaviour behaviour)
				{
					behaviour.m_started = false;
				}
				copy.AttachTo(clone);
				(copy as Animator)?.CopyFrom((Animator)component);
				map[component] = copy;
			}
			for (int i = 0; i < st.childCount; i++)
			{
				GameObject child = CloneHierarchy(st.GetChild(i).gameObject, map);
				child.transform.SetParent(ct, false);
			}
			return clone;
		}

		private static void RemapFields(object target, Dictionary<object, object> map)
		{
			for (Type type = target.GetType(); type != null && type != typeof(Component); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.IsInitOnly || field.FieldType.IsPrimitive || field.FieldType == typeof(string) || field.FieldType.IsEnum)
					{
						continue;
					}
					object value = field.GetValue(target);
					if (value == null)
					{
						continue;
					}
					object mapped;
					if (map.TryGetValue(value, out mapped))
					{
						field.SetValue(target, mapped);
					}
					else if (value is Array array && !field.FieldType.IsValueType)
					{
						Array copy = (Array)array.Clone();
						for (int i = 0; i < copy.Length; i++)
						{
							object element = copy.GetValue(i);
							if (element != null && map.TryGetValue(element, out mapped))
							{
								copy.SetValue(mapped, i);
							}
						}
						field.SetValue(target, copy);
					}
					else if (value is IList list && field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
					{
						IList copy = (IList)Activator.CreateInstance(field.FieldType);
						foreach (object element in list)
						{
							copy.Add(element != null && map.TryGetValue(element, out mapped) ? mapped : element != null && IsSerializedObject(field, element) ? CopySerializedObject(element, map) : element);
						}
						field.SetValue(target, copy);
					}
					else if (target is MonoBehaviour && value is IEnumerable && !(value is IList) && value.GetType().IsGenericType && value.GetType().GetConstructor(Type.EmptyTypes) != null)
					{
						field.SetValue(target, Activator.CreateInstance(value.GetType()));
					}
					else if (IsSerializedObject(field, value))
					{
						field.SetValue(target, CopySerializedObject(value, map));
					}
				}
			}
		}

		private static object CopySerializedObject(object value, Dictionary<object, object> map)
		{
			object copy = Activator.CreateInstance(value.GetType());
			for (Type t = value.GetType(); t != null; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!f.IsInitOnly && (f.IsPublic ? !f.IsNotSerialized : f.IsDefined(typeof(SerializeField), true)))
					{
						f.SetValue(copy, f.GetValue(value));
					}
				}
			}
			RemapFields(copy, map);
			return copy;
		}

		private static bool IsSerializedObject(FieldInfo field, object value)
		{
			Type type = value.GetType();
			return (field.IsPublic ? !field.IsNotSerialized : field.IsDefined(typeof(SerializeField), true)) && type.IsClass && type.IsSerializable
				&& !(value is Object) && !(value is Delegate) && !(value is IEnumerable) && type.GetConstructor(Type.EmptyTypes) != null;
		}
	}
}
