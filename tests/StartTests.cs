using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void BootLogsInAsGuestAndReachesTheCampWithTheStandInsPlayerWithoutAnException()
	{
		string log = Game.CaptureLog(() => Game.ReachCamp());
		Assert.Equal("Menu_Camp", Game.UiRoot.CurrentState);
		Assert.Equal(TestServer.Server.State.Data.Account.AccountId, ControllerContainer.Account.GetAccountId());
		Assert.DoesNotContain("[Exception]", log);
	}
}
