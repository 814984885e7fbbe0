using System.Linq;
using SacGame;
using UnityEngine;
using Xunit;

public class DebugTests
{
	private static DebugUIManager Menu
	{
		get { return Object.FindObjectOfType<DebugUIManager>(); }
	}

	internal static void OpenMenuInTheCamp()
	{
		Game.ReachCamp();
		if (!((GameObject)SceneData.GetField(Menu, "m_debugUIRoot")).activeSelf)
		{
			Menu.OpenCloseDebugUI();
		}
		Assert.True(((GameObject)SceneData.GetField(Menu, "m_debugUIRoot")).activeSelf);
	}

	internal static void Press(string category, string action)
	{
		DebugUICategoryButton categoryButton = ((Transform)SceneData.GetField(Menu, "m_contentFolder")).Cast<Transform>()
			.First(c => c.name.EndsWith("_Category_" + category)).GetComponent<DebugUICategoryButton>();
		Assert.True(categoryButton.gameObject.activeInHierarchy);
		if (categoryButton.m_IsOpen)
		{
			categoryButton.OpenClose();
		}
		categoryButton.OpenClose();
		DebugUIActionButtonSimple button = categoryButton.m_SubPanelTransform.GetComponentsInChildren<DebugUIActionButtonSimple>(true).First(b => b.name.EndsWith("_" + action));
		for (int page = 0; page < 20 && !button.gameObject.activeSelf; page++)
		{
			categoryButton.m_SubPanelTransform.GetComponentInChildren<DebugUIActionPager>().ChangePage(1);
		}
		Assert.True(button.gameObject.activeInHierarchy);
		button.CallAction();
	}

	internal static int Owned(string nameId)
	{
		int databaseId = DIContainer.BalancingProvider.NameIdToDatabaseId(nameId);
		return TestServer.Server.State.Character(Root.Instance.Character.GetCharacterName()).Inventory.Where(i => i.Name == databaseId).Sum(i => i.Value);
	}

	[Fact]
	public void MenuOpensInTheCampAndAddConsumablesAndSpiritsoulsGrantsThemOnTheServer()
	{
		OpenMenuInTheCamp();
		int before = Owned("Equipment_Potion_Health");
		Press("Character", "Add Consumables");
		Game.RunUntil(() => Owned("Equipment_Potion_Health") != before, 300);
		Assert.Equal(before + 5, Owned("Equipment_Potion_Health"));
		int thorns = Owned("SpiritSoulThorns");
		Press("Character", "Add 10 Spiritsouls");
		Game.RunUntil(() => Owned("SpiritSoulThorns") != thorns, 300);
		Assert.Equal(thorns + 10, Owned("SpiritSoulThorns"));
	}

	[Fact]
	public void LevelUp1RaisesTheHerosLevelByOneOnTheServer()
	{
		Game.PlayWarrior();
		OpenMenuInTheCamp();
		int level = Root.Instance.Character.GetCurrentLevel();
		Press("Character", "Level up 1");
		Game.RunUntil(() => Root.Instance.Character.GetCurrentLevel() != level, 300);
		Assert.Equal(level + 1, TestServer.Server.State.Character("Warrior").Level);
		Assert.Equal(level + 1, Root.Instance.Character.GetCurrentLevel());
	}

	[Fact]
	public void ToggleFpsShowsTheMeasuredFrameRateAndHidesItAgain()
	{
		OpenMenuInTheCamp();
		DebugUIFPS fps = Menu.GetComponentInChildren<DebugUIFPS>();
		GameObject display = (GameObject)SceneData.GetField(fps, "m_fpsDisplay");
		Press("General", "Toggle FPS");
		Game.RunUntil(() => ((UnityEngine.UI.Text)SceneData.GetField(fps, "m_averageText")).text.StartsWith("avg: "), 300);
		Assert.True(display.activeSelf);
		Assert.StartsWith("avg: ", ((UnityEngine.UI.Text)SceneData.GetField(fps, "m_averageText")).text);
		Press("General", "Toggle FPS");
		Assert.False(display.activeSelf);
	}
}

public class DebugServerTestTests
{
	[Fact]
	public void WithServerTestOnARequestGetsTheChosenErrorAndServerErrorHandlerHandlesIt()
	{
		DebugTests.OpenMenuInTheCamp();
		int potions = DebugTests.Owned("Equipment_Potion_Health");
		int downloads = TestServer.Server.AssetDownloads;
		DebugTests.Press("ServerTest", "Set Result: BalancingVersionExpired");
		DebugTests.Press("ServerTest", "Toggle Server Test");
		DebugTests.Press("Character", "Add Consumables");
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_Notification", 1500);
		Assert.Equal("Popup_Notification", Game.UiRoot.CurrentState);
		Assert.Equal(potions, DebugTests.Owned("Equipment_Potion_Health"));
		Assert.True(TestServer.Server.AssetDownloads > downloads);
	}
}

public class DebugBattleTests
{
	[Fact]
	public void ToggleDmgConsoleInABattleShowsTheDamageCalculations()
	{
		Game.PlayWarrior();
		DebugTests.OpenMenuInTheCamp();
		Game.PressCampFeature(SAC.Shared.Enums.FeatureType.Dungeon);
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Dungeon" && !Game.UiRoot.IsInTransition(), 1500);
		((DungeonUiSceneDungeonBlind)((System.Collections.IList)SceneData.GetField(Root.Instance.Registry.GetMonoBehaviour<DungeonUiScene>(), "m_dungeonBlinds"))[1]).OnExploreButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_DifficultySelection" && !Game.UiRoot.IsInTransition(), 1500);
		((DungeonDifficultyUIDifficultyBlind)((System.Collections.IList)SceneData.GetField(Root.Instance.Registry.GetMonoBehaviour<DungeonDifficultyUiScene>(), "m_difficultyBinds"))[0]).OnSelectButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_BattlePreparation" && !Game.UiRoot.IsInTransition(), 1500);
		Root.Instance.Registry.GetMonoBehaviour<BattlePreparationUIScene>().StartBattle();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Combat" && !Game.UiRoot.IsInTransition(), 2000);
		DebugDamageConsole console = Root.Instance.Registry.GetMonoBehaviour<DebugDamageConsole>();
		Assert.False(console.m_content.activeSelf);
		DebugTests.Press("Battle", "Toggle DmgConsole");
		Assert.True(console.m_content.activeSelf);
		TMPro.TextMeshProUGUI log = (TMPro.TextMeshProUGUI)SceneData.GetField(console, "m_txtDamageLog");
		Game.RunUntil(() => log.text.Contains("1. damage calculation"), 900);
		Assert.Contains("1. damage calculation", log.text);
	}
}
