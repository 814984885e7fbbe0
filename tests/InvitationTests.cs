using System;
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
		string log = Game.CaptureLog(() =>
		{
			button.OnInviteClick();
			EngineLoop.RunFrames(2);
		});
		Assert.Contains("[Application] OpenURL mailto:?subject=", log);
		Assert.Contains(Uri.EscapeDataString(string.Format(DIContainer.LocaService.Tr("email_txt_invitemessage_content"), string.Empty)), log);
		Screens.Back("Menu_Camp");
	}
}
