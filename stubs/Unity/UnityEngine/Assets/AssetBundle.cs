// Stand-in for Unity's AssetBundle (UnityEngine), written from what the game calls: the entries of a zip file as text assets, else the assets registered with Resources under the asked name.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		private readonly Dictionary<string, Object> m_assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			AssetBundle bundle = new AssetBundle();
			try
			{
				using (ZipArchive archive = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
				{
					foreach (ZipArchiveEntry entry in archive.Entries)
					{
						using (Stream stream = entry.Open())
						using (MemoryStream content = new MemoryStream())
						{
							stream.CopyTo(content);
							TextAsset asset = new TextAsset(Path.GetFileNameWithoutExtension(entry.Name), content.ToArray());
							bundle.m_assets[entry.FullName] = asset;
							bundle.m_assets[Path.GetFileNameWithoutExtension(entry.Name)] = asset;
						}
					}
				}
			}
			catch (InvalidDataException)
			{
			}
			return bundle;
		}

		public Object LoadAsset(string name)
		{
			Object asset;
			return m_assets.TryGetValue(name, out asset) ? asset : Resources.Load(name);
		}

		public Object[] LoadAssetWithSubAssets(string name)
		{
			Object asset;
			return m_assets.TryGetValue(name, out asset) ? new Object[] { asset } : Resources.LoadAll(name);
		}

		public AssetBundleRequest LoadAssetAsync(string name)
		{
			Object asset = LoadAsset(name);
			return new AssetBundleRequest(asset != null ? new Object[] { asset } : new Object[0]);
		}

		public AssetBundleRequest LoadAssetWithSubAssetsAsync(string name)
		{
			return new AssetBundleRequest(LoadAssetWithSubAssets(name));
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
			{
				m_assets.Clear();
			}
		}
	}
}
