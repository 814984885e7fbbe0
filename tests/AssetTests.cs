using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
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
	public void ASecondBootOnTheSameDeviceLoadsItsBundlesFromTheCacheWithoutDownloadingThem()
	{
		string device = Path.Combine(Path.GetTempPath(), "sac-tests-device-" + System.Guid.NewGuid());
		Directory.CreateDirectory(device);
		File.WriteAllText(Path.Combine(device, "settings"), "persistentDataPath=" + device);
		File.WriteAllText(Path.Combine(device, "PlayerPrefs.json"), "{\"TutorialIntroSequenceCompleted\":\"i1\"}");
		int first = BootDownloads(Path.Combine(device, "settings"));
		int second = BootDownloads(Path.Combine(device, "settings"));
		Assert.Equal(SACServerConfiguration.AssetBundleMetaDataList.Count, first - second);
	}

	private static int BootDownloads(string settings, [CallerFilePath] string testsFile = "")
	{
		ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(Path.GetDirectoryName(typeof(Boot).Assembly.Location), "Start.dll") + " 1500") { RedirectStandardOutput = true };
		start.Environment["UNITY_STANDIN_SETTINGS"] = settings;
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		start.Environment["SAC_SERVER_PORT"] = ((IPEndPoint)probe.LocalEndpoint).Port.ToString();
		probe.Stop();
		start.Environment["SAC_DATA_DIR"] = Path.Combine(Path.GetDirectoryName(testsFile), "..", "src", "Data");
		using (Process boot = Process.Start(start))
		{
			string log = boot.StandardOutput.ReadToEnd();
			boot.WaitForExit();
			return int.Parse(log.Split("Asset downloads: ")[1].Trim());
		}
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
