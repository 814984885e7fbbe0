using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void BootLogsInAsGuestAndReachesTheCampWithTheStandInsPlayer()
	{
		Game.ReachCamp();
		Assert.Equal("Menu_Camp", Game.UiRoot.CurrentState);
		Assert.Equal(TestServer.Server.State.Data.Account.AccountId, ControllerContainer.Account.GetAccountId());
	}
}
