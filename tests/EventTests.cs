using System.Collections.Generic;
using System.Linq;
using SAC.Shared.BalancingData;
using TMPro;
using Xunit;

public class EventTests
{
	[Fact]
	public void ThePopupListsTheRunningEventAndItsGoToOpensTheWorldMapFromWhichBackReturnsToTheCamp()
	{
		EventPopupUIScene popup = OpenPopup();
		EventBalancingData running = DIContainer.BalancingProvider.GetBalancingDataProvider<EventBalancingData>().GetBalancingDataList().First(e => DIContainer.EventHelper.IsEventActive(e));
		Assert.Contains(Field<List<EventListElement>>(popup, "m_listElements"), e => Field<TextMeshProUGUI>(e, "m_headlineText").text == DIContainer.LocaService.Tr(running.ListName));
		Assert.Equal(DIContainer.LocaService.Tr(running.Headline), Field<TextMeshProUGUI>(popup, "m_eventHeadline").text);
		Assert.False(ControllerContainer.Event.IsNewEventAvailable());
		popup.OnGoToButtonPressed();
		PvPTests.RunUntilShown("Menu_WorldMap", 3000);
		Assert.Equal("Menu_WorldMap", Game.UiRoot.CurrentState);
		Screens.Back("Menu_Camp");
	}

	[Fact]
	public void BackClosesThePopup()
	{
		OpenPopup();
		Screens.Back("Menu_Camp");
	}

	private static EventPopupUIScene OpenPopup()
	{
		Game.ReachCamp();
		Root.Instance.Registry.GetMonoBehaviour<ResourcesUIElement>().ShowEventUi();
		PvPTests.RunUntilShown("Popup_Events", 600);
		Assert.Equal("Popup_Events", Game.UiRoot.CurrentState);
		return Root.Instance.Registry.GetMonoBehaviour<EventPopupUIScene>();
	}

	private static T Field<T>(object target, string name)
	{
		return (T)SceneData.GetField(target, name);
	}
}
