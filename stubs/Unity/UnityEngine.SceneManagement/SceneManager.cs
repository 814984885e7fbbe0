// Stand-in for Unity's SceneManager (UnityEngine.SceneManagement): scenes are registered by name (root object and its components) and built on load.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		private class SceneEntry
		{
			public string RootName;
			public Type[] Components;
			public Action<GameObject> Configure;
		}

		private static readonly Dictionary<string, SceneEntry> s_scenes = new Dictionary<string, SceneEntry>();

		public static void RegisterScene(string sceneName, string rootObjectName, params Type[] components)
		{
			RegisterScene(sceneName, rootObjectName, null, components);
		}

		public static void RegisterScene(string sceneName, string rootObjectName, Action<GameObject> configure, params Type[] components)
		{
			s_scenes[sceneName] = new SceneEntry { RootName = rootObjectName, Components = components, Configure = configure };
		}

		internal static bool IsRegistered(string sceneName)
		{
			return s_scenes.ContainsKey(sceneName);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			SceneEntry entry;
			if (!s_scenes.TryGetValue(sceneName, out entry))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
				return;
			}
			if (mode == LoadSceneMode.Single)
			{
				EngineLoop.UnloadAll(true);
			}
			GameObject root = new GameObject(entry.RootName);
			root.SetActive(false);
			foreach (Type type in entry.Components)
			{
				root.AddComponent(type);
			}
			if (entry.Configure != null)
			{
				entry.Configure(root);
			}
			root.SetActive(true);
		}

		public static void LoadScene(string sceneName)
		{
			LoadScene(sceneName, LoadSceneMode.Single);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation operation = new AsyncOperation(() => LoadScene(sceneName, mode));
			EngineLoop.AddOperation(operation);
			return operation;
		}
	}

	public enum LoadSceneMode
	{
		Single,
		Additive
	}
}
