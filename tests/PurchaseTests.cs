using System;
using Chimera.UI;
using Prime31;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class PurchaseTests
{
	private readonly ITestOutputHelper m_out;

	public PurchaseTests(ITestOutputHelper output)
	{
		m_out = output;
	}

	[Fact]
	public void Explore()
	{
		Assert.NotNull(TestServer.Server);
		Boot.RegisterScenes();
		Boot.BuildBootScene();
		for (int i = 0; i < 3000; i++)
		{
			EngineLoop.RunFrames(1);
			System.Threading.Thread.Sleep(1);
			UIRoot ui = Root.Instance.Registry.GetMonoBehaviour<UIRoot>();
			if (i % 100 == 0)
			{
				m_out.WriteLine(i + " " + (ui != null ? ui.CurrentState : "none") + " char=" + (Root.Instance.Character != null && Root.Instance.Character.GetCharacterName() != null));
			}
		}
	}
}
