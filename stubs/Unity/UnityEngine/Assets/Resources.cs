// Stand-in for Unity's Resources (UnityEngine), written from what the game calls: assets registered by path, text files under the folder from the settings, blank sprites and textures for missing ones.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly Dictionary<string, List<Object>> s_assets = new Dictionary<string, List<Object>>(StringComparer.OrdinalIgnoreCase);

		public static string folder { get; set; } = StandInSettings.Get("resourcesFolder", Path.Combine(Application.dataPath, "Resources"));

		public static void Register(string path, Object asset)
		{
			path = Normalize(path);
			List<Object> list;
			if (!s_assets.TryGetValue(path, out list))
			{
				s_assets[path] = list = new List<Object>();
			}
			if (string.IsNullOrEmpty(asset.name))
			{
				asset.name = Path.GetFileName(path);
			}
			GameObject prefab = asset as GameObject;
			if (prefab != null && prefab.transform.parent == null)
			{
				prefab.SetActive(false);
				prefab.m_isAsset = true;
				EngineLoop.RemoveRoot(prefab);
			}
			list.Add(asset);
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			List<Object> list;
			if (s_assets.TryGetValue(Normalize(path), out list))
			{
				Object found = list.Find(o => systemTypeInstance.IsInstanceOfType(o));
				if (found != null)
				{
					return found;
				}
			}
			if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				string file = FindFile(path);
				if (file != null)
				{
					return ReadTextAsset(file);
				}
			}
			return Placeholder(Path.GetFileName(Normalize(path)), systemTypeInstance);
		}

		public static ResourceRequest LoadAsync(string path)
		{
			return new ResourceRequest(Load(path));
		}

		public static Object[] LoadAll(string path)
		{
			return LoadAll(path, typeof(Object)).ToArray();
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			return LoadAll(path, typeof(T)).ConvertAll(o => (T)o).ToArray();
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation operation = new AsyncOperation();
			operation.SetDone();
			return operation;
		}

		private static List<Object> LoadAll(string path, Type type)
		{
			path = Normalize(path);
			List<Object> result = new List<Object>();
			foreach (KeyValuePair<string, List<Object>> entry in s_assets)
			{
				if (string.Equals(entry.Key, path, StringComparison.OrdinalIgnoreCase) || path.Length == 0 || entry.Key.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase))
				{
					result.AddRange(entry.Value.FindAll(o => type.IsInstanceOfType(o)));
				}
			}
			string directory = Path.Combine(folder, path);
			if (type.IsAssignableFrom(typeof(TextAsset)) && Directory.Exists(directory))
			{
				foreach (string file in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
				{
					result.Add(ReadTextAsset(file));
				}
			}
			else if (type.IsAssignableFrom(typeof(TextAsset)) && FindFile(path) != null)
			{
				result.Add(ReadTextAsset(FindFile(path)));
			}
			return result;
		}

		private static string Normalize(string path)
		{
			return (path ?? string.Empty).Replace('\\', '/').Trim('/');
		}

		private static string FindFile(string path)
		{
			string directory = Path.GetDirectoryName(Path.Combine(folder, Normalize(path)));
			string fileName = Path.GetFileName(Normalize(path));
			if (!Directory.Exists(directory))
			{
				return null;
			}
			foreach (string file in Directory.GetFiles(directory, fileName + ".*"))
			{
				if (string.Equals(Path.GetFileNameWithoutExtension(file), fileName, StringComparison.OrdinalIgnoreCase))
				{
					return file;
				}
			}
			return null;
		}

		private static TextAsset ReadTextAsset(string file)
		{
			return new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
		}

		private static Object Placeholder(string name, Type type)
		{
			if (type == typeof(Sprite))
			{
				Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
				sprite.name = name;
				return sprite;
			}
			if (type == typeof(Texture2D) || type == typeof(Texture))
			{
				return new Texture2D(1, 1) { name = name };
			}
			return null;
		}
	}
}
