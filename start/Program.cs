// The start: runs the game server stand-in on loopback, points the game at it, builds the boot scene and runs frames.
using System;
using GameServerStub;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : 3000;
		GameServer server = GameServer.Start(GameServer.PortFromSetting());
		Environment.SetEnvironmentVariable("SAC_SERVER_URL", server.BaseUrl);
		Environment.SetEnvironmentVariable("SAC_DATA_DIR", GameServer.FindDataDir());
		Boot.RegisterScenes();
		Boot.BuildBootScene();
		for (int i = 0; i < frames; i++)
		{
			EngineLoop.RunFrames(1);
			System.Threading.Thread.Sleep(1);
		}
		Chimera.UI.UIRoot uiRoot = Root.Instance.Registry.GetMonoBehaviour<Chimera.UI.UIRoot>();
		Console.WriteLine("UI state: " + (uiRoot != null ? uiRoot.CurrentState : "none"));
		Console.WriteLine("Asset downloads: " + server.AssetDownloads);
		server.Stop();
		return 0;
	}
}
