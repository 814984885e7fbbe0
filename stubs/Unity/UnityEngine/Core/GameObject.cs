// Stand-in for Unity's GameObject (UnityEngine): components, activation and lookup.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_awoken;
		internal bool m_dontDestroyOnLoad;
		internal bool m_isAsset;
		private Transform m_transform;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, new Type[0])
		{
		}

		public GameObject(string name, params Type[] components) : this(name, typeof(Transform), true)
		{
			EngineLoop.Register(this);
			m_awoken = true;
			foreach (Type type in components)
			{
				AddComponent(type);
			}
		}

		internal GameObject(string name, Type transformType, bool detached)
		{
			this.name = name;
			tag = "Untagged";
			m_transform = (Transform)Activator.CreateInstance(transformType, true);
			m_transform.AttachTo(this);
		}

		public Transform transform
		{
			get { return m_transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public string tag { get; set; }

		public int layer { get; set; }

		public bool activeSelf
		{
			get { return m_activeSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_transform; t != null; t = t.parent)
				{
					if (!t.gameObject.m_activeSelf)
					{
						return false;
					}
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			m_activeSelf = value;
			if (m_awoken && wasActive != activeInHierarchy)
			{
				EngineLoop.ActivationChanged(this, value);
			}
		}

		public bool CompareTag(string tag)
		{
			return this.tag == tag;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
				{
					if (required != null && GetComponent(required) == null && !required.IsAbstract)
					{
						AddComponent(required);
					}
				}
			}
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (!componentType.IsInstanceOfType(m_transform))
				{
					ReplaceTransform(componentType);
				}
				return m_transform;
			}
			Component component = (Component)Activator.CreateInstance(componentType, true);
			component.AttachTo(this);
			EngineLoop.InitSerializedFields(component, this);
			if (m_awoken)
			{
				EngineLoop.AwakeComponent(component);
			}
			return component;
		}

		private void ReplaceTransform(Type transformType)
		{
			Transform old = m_transform;
			m_transform = (Transform)Activator.CreateInstance(transformType, true);
			m_components.Remove(old);
			m_transform.AttachTo(this);
			m_components.Remove(m_transform);
			m_components.Insert(0, m_transform);
			old.MoveTo(m_transform);
		}

		public T GetComponent<T>()
		{
			Component component = GetComponent(typeof(T));
			return component == null ? default(T) : (T)(object)component;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component component in m_components)
			{
				if (!component.m_destroyed && type.IsInstanceOfType(component))
				{
					return component;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component component in m_components)
			{
				if (!component.m_destroyed && component is T item)
				{
					list.Add(item);
				}
			}
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			CollectInChildren(this, includeInactive, list);
			return list.ToArray();
		}

		private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !go.activeInHierarchy)
			{
				return;
			}
			list.AddRange(go.GetComponents<T>());
			for (int i = 0; i < go.transform.childCount; i++)
			{
				CollectInChildren(go.transform.GetChild(i).gameObject, includeInactive, list);
			}
		}

		public T GetComponentInParent<T>()
		{
			T[] all = GetComponentsInParent<T>(false);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			for (Transform t = m_transform; t != null; t = t.parent)
			{
				if (includeInactive || t.gameObject.activeInHierarchy)
				{
					list.AddRange(t.gameObject.GetComponents<T>());
				}
			}
			return list.ToArray();
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in EngineLoop.AllGameObjects())
			{
				if (go.activeInHierarchy && (go.name == name || (name.Contains("/") && go.transform.parent == null && go.transform.Find(name.TrimStart('/')) != null)))
				{
					return go.name == name ? go : go.transform.Find(name.TrimStart('/')).gameObject;
				}
			}
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in EngineLoop.AllGameObjects())
			{
				if (go.activeInHierarchy && go.tag == tag)
				{
					list.Add(go);
				}
			}
			return list.ToArray();
		}

		internal void AwakeHierarchy()
		{
			MarkAwoken();
			EngineLoop.AwakeTree(this);
		}

		private void MarkAwoken()
		{
			m_awoken = true;
			for (int i = 0; i < m_transform.childCount; i++)
			{
				m_transform.GetChild(i).gameObject.MarkAwoken();
			}
		}
	}
}
