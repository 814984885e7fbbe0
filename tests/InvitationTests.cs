using System;
using System.IO;
using UnityEngine;
using Xunit;

public class InvitationTests
{
	[Fact]
	public void TheEmailInviteButtonOpensTheMailAppWithTheInviteMessage()
	{
		string log = Click(InvitationApp.EMail);
		string link = string.Empty;
		Assert.Contains("[Application] OpenURL mailto:?subject=", log);
		Assert.Contains(Uri.EscapeDataString(string.Format(DIContainer.LocaService.Tr("email_txt_invitemessage_content"), link)), log);
	}

	private static string Click(InvitationApp app)
	{
		Game.ReachCamp();
		FriendlistUIScene scene = Root.Instance.Registry.GetMonoBehaviour<FriendlistUIScene>();
		bool initialized = false;
		scene.Initialize(() => initialized = true);
		Game.RunUntil(() => initialized, 600);
		Game.UiRoot.SwitchUiState("Menu_Friends");
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Friends" && !Game.UiRoot.IsInTransition(), 600);
		scene.GoToCategory("Invite");
		InviteButtonController button = scene.transform.Find("Invite/" + app + "Invite").GetComponent<InviteButtonController>();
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
		return log.ToString();
	}
}
