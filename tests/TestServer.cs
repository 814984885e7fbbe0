using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using GameServerStub;

static class TestServer
{
	private static GameServer s_server;

	private static string DataDir([CallerFilePath] string testsFile = "")
	{
		return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(testsFile), "..", "src", "Data");
	}

	public static GameServer Server
	{
		get
		{
			if (s_server == null)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SAC_DATA_DIR")))
				{
					Environment.SetEnvironmentVariable("SAC_DATA_DIR", DataDir());
				}
				s_server = GameServer.Start(port);
				Environment.SetEnvironmentVariable("SAC_SERVER_URL", s_server.BaseUrl);
			}
			return s_server;
		}
	}
}
