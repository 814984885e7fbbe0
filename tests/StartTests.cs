using System;
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void BootLogsInAsGuestAndReachesTheCampWithTheStandInsPlayerWithoutAnException()
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			Game.ReachCamp();
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.Equal("Menu_Camp", Game.UiRoot.CurrentState);
		Assert.Equal(TestServer.Server.State.Data.Account.AccountId, ControllerContainer.Account.GetAccountId());
		Assert.DoesNotContain("[Exception]", log.ToString());
	}
}
