using System;
using System.Net;
using System.Net.Sockets;
using GameServerStub;

static class TestServer
{
	private static GameServer s_server;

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
				s_server = GameServer.Start(port);
				Environment.SetEnvironmentVariable("SAC_SERVER_URL", s_server.BaseUrl);
			}
			return s_server;
		}
	}
}
