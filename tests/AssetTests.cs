using System.Linq;
using Chimera.AssetManagement;
using UnityEngine;
using Xunit;

public class AssetTests
{
	private static SACAssetProvider Provider
	{
		get { return Root.Instance.Registry.GetMonoBehaviour<SACAssetProvider>(); }
	}

	[Fact]
	public void AssetListIsLoadedAndABundleDownloadedOnceIsThenReadFromTheCache()
	{
		Game.ReachCamp();
		SACAssetLoader loader = DIContainer.AssetLoader;
		string bundle = SACServerConfiguration.AssetBundleMetaDataList.First(b => b.AssetProviderCategory == AssetProviderCategory.Characters).DefaultFilename;
		Assert.True(loader.VersionizedAssetsMap.ContainsKey(bundle));
		Assert.EndsWith("/" + loader.VersionizedAssetsMap[bundle].VersionizedFileName, loader.GetVersionizedAssetUrl(bundle));
		Assert.True(Caching.IsVersionCached(loader.GetVersionizedAssetUrl(bundle), loader.GetAssetVersion(bundle)));
		int downloads = TestServer.Server.AssetDownloads;
		AssetBundle loaded = null;
		loader.PrepareAndStartAssetBundleDownload(Provider, bundle, b => loaded = b, null);
		Game.RunUntil(() => loaded != null, 300);
		Assert.NotNull(loaded);
		Assert.Equal(downloads, TestServer.Server.AssetDownloads);
	}

	[Fact]
	public void AssetMissingOnTheServerReportsAnErrorInsteadOfData()
	{
		Game.ReachCamp();
		string error = null;
		byte[] data = null;
		Provider.StartCoroutine(DIContainer.AssetLoader.LoadAsset("NoSuchAsset.bytes", d => data = d, e => error = e));
		Game.RunUntil(() => error != null || data != null, 300);
		Assert.Null(data);
		Assert.Contains("NoSuchAsset.bytes", error);
	}

	[Fact]
	public void ProviderReturnsAPrefabRegisteredInItsBundleByNameAndFalseForAMissingOne()
	{
		Game.ReachCamp();
		GenericAssetProvider characters = Provider.GetComponentsInChildren<GenericAssetProvider>(true).First(p => p.name == "AssetProviderCharacters");
		string name = characters.m_UsedAssets.Keys.First();
		GameObject prefab;
		Assert.True(Provider.TryCharacterPrefab(name, out prefab));
		Assert.Equal(name, prefab.name.ToLower());
		Assert.False(Provider.TryCharacterPrefab("NoSuchCharacter", out prefab));
		Assert.Null(prefab);
		Sprite sprite;
		Assert.False(Provider.TryGetInterfaceSprite("NoSuchSprite", out sprite));
	}
}
