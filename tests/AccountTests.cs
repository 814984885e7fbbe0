using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AccountTests
{
	[Fact]
	public void RenamingThroughThePopupReachesTheServerAndTheAccountShowsTheNewName()
	{
		AccountUIScene account = OpenAccount();
		account.OnChangeNameButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_Rename" && !Game.UiRoot.IsInTransition(), 600);
		PlayerRenamePopupUIScene popup = Root.Instance.Registry.GetMonoBehaviour<PlayerRenamePopupUIScene>();
		string name = "Renamed" + (TestServer.Server.State.Data.PlayerName == "Renamed1" ? "2" : "1");
		popup.OnInputValueChanged(name);
		EngineLoop.RunFrames(1);
		popup.OnAcceptButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Account" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal(name, TestServer.Server.State.Data.PlayerName);
		Assert.Equal(name, ControllerContainer.Account.PlayerName);
		Assert.Equal(name, account.GetComponentInChildren<Text>(true).text);
	}

	[Fact]
	public void SwipingThroughTheClassesShowsEachOneAndTheCampShowsTheNextHerosLevelAndGold()
	{
		OpenAccount().OnSwitchHeroButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_CharacterSelection" && !Game.UiRoot.IsInTransition() && Root.Instance.Registry.GetMonoBehaviour<CharacterSelectionUIScene>() != null, 3000);
		Game.RunUntil(() => false, 200);
		CharacterSelectionUIScene selection = Root.Instance.Registry.GetMonoBehaviour<CharacterSelectionUIScene>();
		CharacterTooltipBlind tooltip = selection.GetComponentInChildren<CharacterTooltipBlind>(true);
		TextMeshProUGUI level = ((TextMeshProUGUI[])SceneData.GetField(selection, "m_rotatingCharacterLevels"))[1];
		ClassSelection shown = (ClassSelection)Enum.Parse(typeof(ClassSelection), Root.Instance.Character.GetCharacterName());
		string[] types = { "hybrid", "meele", "ranged" };
		for (int i = 0; i < 4; i++)
		{
			Swipe();
			shown = (ClassSelection)(((int)shown + 1) % 3);
			string name = shown.ToString().ToLower();
			TextMeshProUGUI className = (TextMeshProUGUI)SceneData.GetField(tooltip, "m_classNameText");
			Game.RunUntil(() => className.text == DIContainer.LocaService.Tr("class_name_" + name), 300);
			Assert.Equal(DIContainer.LocaService.Tr("class_name_" + name), className.text);
			Assert.Equal(DIContainer.LocaService.Tr("class_desc_" + name), ((TextMeshProUGUI)SceneData.GetField(tooltip, "m_classDescrptionText")).text);
			Assert.Equal(DIContainer.LocaService.Tr("class_type_" + types[(int)shown]), ((TextMeshProUGUI)SceneData.GetField(tooltip, "m_classTypeText")).text);
			Assert.Equal(DIContainer.LocaService.Tr("txt_level") + " " + TestServer.Server.State.Character(shown.ToString()).Level, level.text);
		}
		selection.StartWithCurrentCharacter();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Camp" && !Game.UiRoot.IsInTransition() && Root.Instance.Character.GetCharacterName() == shown.ToString(), 3000);
		Game.FollowCampTutorials();
		Game.CloseEntryPopups();
		ResourcesUIElement resources = Root.Instance.Registry.GetMonoBehaviour<ResourcesUIElement>();
		SAC.Shared.Models.CharacterData hero = TestServer.Server.State.Character(shown.ToString());
		Assert.Equal(hero.Level.ToString(), ((TextMeshProUGUI)SceneData.GetField(resources, "m_playerLevelText")).text);
		int gold = hero.Inventory.Find(item => item.Subtype == (int)SAC.Shared.Enums.InventorySubType.Gold).Value;
		Assert.Equal(DIContainer.FormattingHelper.FormatNumberToDK(gold), ((TextMeshProUGUI)SceneData.GetField(resources, "m_goldText")).text);
	}

	private static void Swipe()
	{
		Input.mousePosition = new Vector3(300f, 300f, 0f);
		Input.SetMouseButton(0, true);
		Game.RunUntil(() => false, 2);
		Input.mousePosition = new Vector3(600f, 300f, 0f);
		Input.SetMouseButton(0, false);
		Game.RunUntil(() => false, 2);
	}

	private static AccountUIScene OpenAccount()
	{
		Game.ReachCamp();
		Root.Instance.Registry.GetMonoBehaviour<ResourcesUIElement>().GoToAccountSettings();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Account" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal("Menu_Account", Game.UiRoot.CurrentState);
		return Root.Instance.Registry.GetMonoBehaviour<AccountUIScene>();
	}
}
