using System.Linq;
using SAC.Shared.Models;
using UnityEngine;
using Xunit;

public class DebugTests
{
	private static DebugUIManager s_menu;

	private static Transform Content
	{
		get { return (Transform)typeof(DebugUIManager).GetField("m_contentFolder", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(s_menu); }
	}

	private static void ReachCampWithMenu()
	{
		Game.ReachCamp();
		if (s_menu == null)
		{
			s_menu = DebugScenes.NewDebugMenu();
			EngineLoop.RunFrames(2);
		}
	}

	private static void Press(string category, string action)
	{
		Transform categoryObject = Content.Cast<Transform>().First(c => c.name.EndsWith("_Category_" + category));
		DebugUIActionButtonSimple button = categoryObject.GetComponent<DebugUICategoryButton>().m_SubPanelTransform.Cast<Transform>()
			.Select(b => b.GetComponent<DebugUIActionButtonSimple>()).First(b => b != null && b.name.EndsWith("_" + action));
		button.CallAction();
	}

	private static int Owned(int databaseId)
	{
		return TestServer.Server.State.Character(Root.Instance.Character.GetCharacterName()).Inventory.Where(i => i.Name == databaseId).Sum(i => i.Value);
	}

	[Fact]
	public void MenuBuildsItsCategoriesPagesTheirButtonsAndAnActionAddsCurrency()
	{
		ReachCampWithMenu();
		Assert.Equal(new[] { "General", "Battle", "Character", "TestCharacter", "IAPs", "Cameras FX", "ServerTest", "Plugins", "Global Servers" },
			Content.Cast<Transform>().Select(c => c.name.Substring(c.name.IndexOf("_Category_") + 10)).ToArray());
		DebugUICategoryButton character = Content.Cast<Transform>().First(c => c.name.EndsWith("_Category_Character")).GetComponent<DebugUICategoryButton>();
		character.OpenClose();
		Assert.Equal(3, character.m_SubPanelTransform.Cast<Transform>().Count(b => b.gameObject.activeSelf && b.GetComponent<DebugUIActionButtonSimple>() != null));
		Assert.Equal(1, character.ChangePage(1));
		int before = Owned(DIContainer.BalancingProvider.NameIdToDatabaseId("BlitzTicket"));
		Press("Character", "Add 100 BlitzTickets");
		Game.RunUntil(() => Owned(DIContainer.BalancingProvider.NameIdToDatabaseId("BlitzTicket")) != before, 300);
		Assert.Equal(before + 100, Owned(DIContainer.BalancingProvider.NameIdToDatabaseId("BlitzTicket")));
	}

	[Fact]
	public void AddDiamondsActionDoesNotGrantPaidCurrency()
	{
		ReachCampWithMenu();
		int diamond = DIContainer.BalancingProvider.NameIdToDatabaseId("Diamond");
		int before = Owned(diamond);
		Press("Character", "Add 1000 Diamonds");
		Game.RunUntil(() => false, 60);
		Assert.Equal(before, Owned(diamond));
	}
}
