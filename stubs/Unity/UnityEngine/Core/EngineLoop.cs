// Stand-in for Unity's player loop (UnityEngine): the one public way to run frames, plus the object registry it drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		private static readonly List<GameObject> s_roots = new List<GameObject>();
		private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		private static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
		private static readonly List<KeyValuePair<Object, float>> s_destroys = new List<KeyValuePair<Object, float>>();
		private static readonly List<Animator> s_animators = new List<Animator>();
		private static readonly List<AsyncOperation> s_operations = new List<AsyncOperation>();
		private static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();

		private class InvokeEntry
		{
			public MonoBehaviour Target;
			public string Method;
			public float Time;
			public float Repeat;
		}

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count; i++)
			{
				RunFrame();
			}
		}

		private static void RunFrame()
		{
			Time.Advance();
			foreach (AsyncOperation operation in s_operations.ToArray())
			{
				if (operation.TryFinish())
				{
					s_operations.Remove(operation);
				}
			}
			foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
			{
				if (!behaviour.m_started && !behaviour.m_destroyed && behaviour.isActiveAndEnabled)
				{
					behaviour.m_started = true;
					if (SendMessage(behaviour, "Start") is IEnumerator routine)
					{
						StartCoroutine(behaviour, routine);
					}
				}
			}
			RunMessage("Update");
			RunInvokes();
			RunCoroutines(false);
			RunAnimators();
			RunMessage("LateUpdate");
			RunCoroutines(true);
			RunDestroys();
		}

		internal static void AddAnimator(Animator animator)
		{
			if (!s_animators.Contains(animator))
			{
				s_animators.Add(animator);
			}
		}

		private static void RunAnimators()
		{
			s_animators.RemoveAll(animator => animator.m_destroyed);
			foreach (Animator animator in s_animators.ToArray())
			{
				if (animator.isActiveAndEnabled)
				{
					animator.Tick();
				}
			}
		}

		private static void RunMessage(string message)
		{
			foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
			{
				if (behaviour.m_started && !behaviour.m_destroyed && behaviour.isActiveAndEnabled)
				{
					SendMessage(behaviour, message);
				}
			}
		}

		internal static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			MethodInfo method;
			if (!s_methods.TryGetValue(key, out method))
			{
				for (Type t = type; t != null && method == null; t = t.BaseType)
				{
					foreach (MethodInfo candidate in t.GetMethods(AnyInstance | BindingFlags.DeclaredOnly))
					{
						if (candidate.Name == name && candidate.GetParameters().Length <= 1 && !candidate.IsGenericMethodDefinition)
						{
							method = candidate;
							break;
						}
					}
				}
				s_methods[key] = method;
			}
			return method;
		}

		internal static object SendMessage(object target, string name)
		{
			return SendMessage(target, name, null);
		}

		internal static object SendMessage(object target, string name, object value)
		{
			MethodInfo method = FindMethod(target.GetType(), name);
			if (method == null)
			{
				return null;
			}
			try
			{
				return method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { value });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		internal static void Register(GameObject go)
		{
			if (go.transform.parent == null)
			{
				AddRoot(go);
			}
		}

		internal static void AddRoot(GameObject go)
		{
			if (!s_roots.Contains(go))
			{
				s_roots.Add(go);
			}
		}

		internal static void RemoveRoot(GameObject go)
		{
			s_roots.Remove(go);
		}

		internal static IEnumerable<GameObject> AllGameObjects()
		{
			foreach (GameObject root in s_roots.ToArray())
			{
				foreach (GameObject go in Subtree(root))
				{
					yield return go;
				}
			}
		}

		private static IEnumerable<GameObject> Subtree(GameObject go)
		{
			yield return go;
			foreach (Transform child in go.transform.Children.ToArray())
			{
				foreach (GameObject descendant in Subtree(child.gameObject))
				{
					yield return descendant;
				}
			}
		}

		internal static IEnumerable<Object> FindAll(Type type)
		{
			foreach (GameObject go in AllGameObjects())
			{
				if (go.m_destroyed || !go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					yield return go;
				}
				foreach (Component component in go.m_components.ToArray())
				{
					if (!component.m_destroyed && type.IsInstanceOfType(component))
					{
						yield return component;
					}
				}
			}
		}

		internal static void AwakeTree(GameObject go)
		{
			if (!go.activeInHierarchy)
			{
				return;
			}
			foreach (Component component in go.m_components.ToArray())
			{
				AwakeComponent(component);
			}
			foreach (Transform child in go.transform.Children.ToArray())
			{
				AwakeTree(child.gameObject);
			}
		}

		internal static void AwakeComponent(Component component)
		{
			if (component.m_awakeCalled || component.m_destroyed || !component.gameObject.activeInHierarchy)
			{
				return;
			}
			component.m_awakeCalled = true;
			if (component is MonoBehaviour behaviour)
			{
				s_behaviours.Add(behaviour);
			}
			SendMessage(component, "Awake");
			if (component is Behaviour enabled && enabled.m_enabled && !component.m_destroyed)
			{
				SendMessage(component, "OnEnable");
			}
		}

		internal static void ActivationChanged(GameObject go, bool active)
		{
			if (active)
			{
				foreach (Behaviour behaviour in go.GetComponentsInChildren<Behaviour>())
				{
					if (behaviour.m_awakeCalled && behaviour.m_enabled && !behaviour.m_destroyed)
					{
						SendMessage(behaviour, "OnEnable");
					}
				}
				AwakeTree(go);
				return;
			}
			foreach (Behaviour behaviour in go.GetComponentsInChildren<Behaviour>(true))
			{
				if (behaviour.m_awakeCalled && behaviour.m_enabled && !behaviour.m_destroyed)
				{
					SendMessage(behaviour, "OnDisable");
				}
				if (behaviour is MonoBehaviour mono)
				{
					StopAllCoroutines(mono);
				}
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			Coroutine coroutine = new Coroutine(owner, routine);
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				coroutine.m_done = true;
				return coroutine;
			}
			s_coroutines.Add(coroutine);
			Step(coroutine);
			return coroutine;
		}

		private static void Step(Coroutine coroutine)
		{
			while (!coroutine.m_done)
			{
				IEnumerator top = coroutine.m_stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(coroutine);
					return;
				}
				if (coroutine.m_done)
				{
					return;
				}
				if (!moved)
				{
					coroutine.m_stack.Pop();
					if (coroutine.m_stack.Count == 0)
					{
						Finish(coroutine);
						return;
					}
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					coroutine.m_stack.Push(nested);
					continue;
				}
				coroutine.m_waitFor = current;
				coroutine.m_resumeTime = current is WaitForSeconds seconds ? Time.time + seconds.m_Seconds : 0f;
				coroutine.m_resumeFrame = Time.frameCount + 1;
				return;
			}
		}

		private static void Finish(Coroutine coroutine)
		{
			coroutine.m_done = true;
			s_coroutines.Remove(coroutine);
		}

		private static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine coroutine in s_coroutines.ToArray())
			{
				if (coroutine.m_done || (coroutine.m_waitFor is WaitForEndOfFrame) != endOfFrame)
				{
					continue;
				}
				if (coroutine.m_owner.m_destroyed)
				{
					Finish(coroutine);
					continue;
				}
				object wait = coroutine.m_waitFor;
				bool ready = endOfFrame
					|| (wait is WaitForSeconds ? Time.time >= coroutine.m_resumeTime
						: wait is Coroutine other ? other.m_done
						: wait is AsyncOperation operation ? operation.isDone
						: Time.frameCount >= coroutine.m_resumeFrame);
				if (ready)
				{
					Step(coroutine);
				}
			}
		}

		internal static void StopCoroutine(MonoBehaviour owner, Coroutine coroutine, IEnumerator routine)
		{
			foreach (Coroutine running in s_coroutines.ToArray())
			{
				if (running.m_owner == owner && (running == coroutine || (routine != null && running.m_routine == routine)))
				{
					Finish(running);
				}
			}
		}

		internal static void StopAllCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine running in s_coroutines.ToArray())
			{
				if (running.m_owner == owner)
				{
					Finish(running);
				}
			}
		}

		internal static void Invoke(MonoBehaviour target, string method, float time, float repeat)
		{
			s_invokes.Add(new InvokeEntry { Target = target, Method = method, Time = Time.time + time, Repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour target, string method)
		{
			s_invokes.RemoveAll(entry => entry.Target == (object)target && (method == null || entry.Method == method));
		}

		internal static bool IsInvoking(MonoBehaviour target, string method)
		{
			return s_invokes.Exists(entry => entry.Target == (object)target && (method == null || entry.Method == method));
		}

		private static void RunInvokes()
		{
			foreach (InvokeEntry entry in s_invokes.ToArray())
			{
				if (entry.Target.m_destroyed)
				{
					s_invokes.Remove(entry);
					continue;
				}
				if (Time.time < entry.Time)
				{
					continue;
				}
				if (entry.Repeat > 0f)
				{
					entry.Time += entry.Repeat;
				}
				else
				{
					s_invokes.Remove(entry);
				}
				if (entry.Target.isActiveAndEnabled || entry.Repeat <= 0f)
				{
					SendMessage(entry.Target, entry.Method);
				}
			}
		}

		internal static void AddOperation(AsyncOperation operation)
		{
			s_operations.Add(operation);
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			s_destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		private static void RunDestroys()
		{
			foreach (KeyValuePair<Object, float> pair in s_destroys.ToArray())
			{
				if (pair.Value <= Time.time)
				{
					s_destroys.Remove(pair);
					if (pair.Key)
					{
						DestroyNow(pair.Key);
					}
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go == null)
			{
				Component component = obj as Component;
				if (component is Transform)
				{
					go = component.gameObject;
				}
				else if (component != null)
				{
					DestroyComponent(component, component.gameObject.activeInHierarchy);
					component.gameObject.m_components.Remove(component);
					return;
				}
				else
				{
					SendMessage(obj, "OnDestroy");
					obj.m_destroyed = true;
					return;
				}
			}
			bool active = go.activeInHierarchy;
			DestroyTree(go, active);
			if (go.transform.parent != null)
			{
				go.transform.parent.Children.Remove(go.transform);
			}
			RemoveRoot(go);
		}

		private static void DestroyTree(GameObject go, bool active)
		{
			foreach (Transform child in go.transform.Children.ToArray())
			{
				DestroyTree(child.gameObject, active && child.gameObject.m_activeSelf);
			}
			foreach (Component component in go.m_components.ToArray())
			{
				DestroyComponent(component, active);
			}
			go.m_destroyed = true;
		}

		private static void DestroyComponent(Component component, bool active)
		{
			if (component.m_destroyed)
			{
				return;
			}
			if (active && component is Behaviour behaviour && behaviour.m_enabled && behaviour.m_awakeCalled)
			{
				SendMessage(component, "OnDisable");
			}
			if (component.m_awakeCalled)
			{
				SendMessage(component, "OnDestroy");
			}
			component.m_destroyed = true;
			if (component is MonoBehaviour mono)
			{
				StopAllCoroutines(mono);
				CancelInvoke(mono, null);
				s_behaviours.Remove(mono);
			}
		}

		internal static void UnloadAll(bool keepDontDestroyOnLoad)
		{
			foreach (GameObject root in s_roots.ToArray())
			{
				if (!keepDontDestroyOnLoad || !root.m_dontDestroyOnLoad)
				{
					DestroyNow(root);
				}
			}
		}

		private static HashSet<Component> s_claimed = new HashSet<Component>();

		internal static void InitSerializedFields(object target, GameObject go)
		{
			HashSet<Component> outer = s_claimed;
			s_claimed = new HashSet<Component>();
			try
			{
				InitSerializedFields(target, go, 0);
			}
			finally
			{
				s_claimed = outer;
			}
		}

		private static void InitSerializedFields(object target, GameObject go, int depth)
		{
			if (depth > 6)
			{
				return;
			}
			for (Type type = target.GetType(); type != null && type.Assembly != typeof(Object).Assembly; type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
				{
					if (field.IsInitOnly || field.IsNotSerialized || (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)))
					{
						continue;
					}
					if (field.GetValue(target) == null)
					{
						object value = CreateSerializedValue(field, go, depth);
						if (value != null)
						{
							field.SetValue(target, value);
						}
					}
				}
			}
		}

		private static object CreateSerializedValue(FieldInfo field, GameObject go, int depth)
		{
			Type type = field.FieldType;
			if (type == typeof(string))
			{
				return "";
			}
			if (type.IsArray)
			{
				return Array.CreateInstance(type.GetElementType(), 0);
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return Activator.CreateInstance(type);
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				return go == null ? null : CreateReference(type, field.Name, go, depth);
			}
			if (type.IsClass && !type.IsAbstract && type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
			{
				object value = Activator.CreateInstance(type);
				InitSerializedFields(value, go, depth + 1);
				return value;
			}
			return null;
		}

		private static object CreateReference(Type type, string fieldName, GameObject go, int depth)
		{
			if (type == typeof(GameObject))
			{
				return fieldName.EndsWith("Sound") || fieldName.EndsWith("Sfx", StringComparison.OrdinalIgnoreCase) ? null : NewChild(go, fieldName).gameObject;
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				if (!typeof(Transform).IsAssignableFrom(type))
				{
					Component found = FindInTree(go, type) ?? FindInTree(PrefabOrSceneRoot(go), type);
					if (found != null || type.IsAbstract || type.IsInterface)
					{
						return found;
					}
				}
				GameObject child = NewChild(go, fieldName).gameObject;
				Component created = child.AddComponent(type);
				s_claimed.Add(created);
				return created;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				return type.IsAbstract ? null : ScriptableObject.CreateInstance(type);
			}
			if (!type.IsAbstract && type.GetConstructor(AnyInstance, null, Type.EmptyTypes, null) != null)
			{
				Object asset = (Object)Activator.CreateInstance(type, true);
				asset.name = fieldName;
				return asset;
			}
			return null;
		}

		private static GameObject PrefabOrSceneRoot(GameObject go)
		{
			Transform t = go.transform;
			while (t.parent != null && !t.gameObject.m_isAsset)
			{
				t = t.parent;
			}
			return t.gameObject;
		}

		private static Component FindInTree(GameObject go, Type type)
		{
			foreach (GameObject child in Subtree(go))
			{
				foreach (Component found in child.m_components)
				{
					if (!found.m_destroyed && type.IsInstanceOfType(found) && s_claimed.Add(found))
					{
						return found;
					}
				}
			}
			return null;
		}

		private static Transform NewChild(GameObject parent, string fieldName)
		{
			string name = fieldName.StartsWith("m_") ? fieldName.Substring(2) : fieldName;
			GameObject child = new GameObject(name, typeof(Transform), true);
			string lower = name.ToLowerInvariant();
			if (lower.Contains("prefab") || lower.Contains("template"))
			{
				child.m_activeSelf = false;
				child.m_isAsset = lower.Contains("prefab");
			}
			child.transform.SetParent(parent.transform, false);
			return child.transform;
		}
	}
}
