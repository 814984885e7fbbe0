using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using Xunit;

public class BattlePreparationTests
{
	private const string StageId = "Stage_c1_1_m_normal";

	[Fact]
	public void ChosenStageShowsItsStaminaCost()
	{
		BattlePreparationUIScene preparation = OpenPreparation();
		Assert.Equal("Menu_BattlePreparation", Game.UiRoot.CurrentState);
		Assert.Equal("-" + DIContainer.BalancingProvider.GetBalancingData<StageBalancingData>(StageId).StaminaCost, CampTests.Text(preparation, "m_costText"));
		Assert.Equal(StageId, Root.Instance.Gamestate.CurrentStageId);
	}

	[Fact]
	public void StartingWithTooLittleStaminaOpensTheRefreshPopupAndSendsNothing()
	{
		BattlePreparationUIScene preparation = OpenPreparation();
		CurrencyTimer stamina = Root.Instance.Stamina;
		int current = stamina.GetCurrentCurrencyValue();
		int server = ServerStamina();
		stamina.ChangeTempCurrenyValue(preparation.StaminaCost - 1 - current);
		try
		{
			preparation.StartBattle();
			Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_Refresh" && !Game.UiRoot.IsInTransition(), 600);
			Assert.Equal("Popup_Refresh", Game.UiRoot.CurrentState);
			Assert.Equal(server, ServerStamina());
		}
		finally
		{
			stamina.FetchUpdateFromCharacter();
		}
	}

	private static int ServerStamina()
	{
		return TestServer.Server.State.Character(Root.Instance.Character.GetCharacterName()).Inventory.Find(i => i.Subtype == (int)InventorySubType.Stamina).Value;
	}

	private static BattlePreparationUIScene OpenPreparation()
	{
		Game.ReachCamp();
		System.Array.Find(UnityEngine.Object.FindObjectsOfType<CampFeature>(), f => f.name == "CampFeature_Worldmap").OnFeatureButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_WorldMap" && !Game.UiRoot.IsInTransition(), 1500);
		BattlePreparationUIScene preparation = Root.Instance.Registry.GetMonoBehaviour<BattlePreparationUIScene>();
		preparation.SetStageId(StageId);
		Game.UiRoot.SwitchUiState("Menu_BattlePreparation");
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_BattlePreparation" && !Game.UiRoot.IsInTransition(), 1000);
		return preparation;
	}
}
