using System;
using System.IO;
using SAC.Shared.Enums;
using UnityEngine;
using Xunit;

public class InvitationTests
{
	[Fact]
	public void TheEmailInviteButtonOpensTheMailAppWithTheInviteMessage()
	{
		Game.PlayWarrior();
		Screens.Press(FeatureType.Friends, "Menu_Friends");
		FriendlistUIScene scene = Root.Instance.Registry.GetMonoBehaviour<FriendlistUIScene>();
		scene.GoToCategory("Invite");
		InviteButtonController button = scene.transform.Find("Invite/EMailInvite").GetComponent<InviteButtonController>();
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		try
		{
			button.OnInviteClick();
			EngineLoop.RunFrames(2);
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.Contains("[Application] OpenURL mailto:?subject=", log.ToString());
		Assert.Contains(Uri.EscapeDataString(string.Format(DIContainer.LocaService.Tr("email_txt_invitemessage_content"), string.Empty)), log.ToString());
		Screens.Back("Menu_Camp");
	}
}
