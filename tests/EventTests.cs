using System.Collections.Generic;
using System.Linq;
using SAC.Shared.BalancingData;
using TMPro;
using UnityEngine;
using Xunit;

public class EventTests
{
	[Fact]
	public void EventsPopupListsTheRunningEventAndShowsItsHeadline()
	{
		Game.ReachCamp();
		EventBalancingData running = DIContainer.BalancingProvider.GetBalancingDataProvider<EventBalancingData>().GetBalancingDataList().First(e => DIContainer.EventHelper.IsEventActive(e));
		Root.Instance.Registry.GetMonoBehaviour<ResourcesUIElement>().ShowEventUi();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_Events" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal("Popup_Events", Game.UiRoot.CurrentState);
		EventPopupUIScene popup = Root.Instance.Registry.GetMonoBehaviour<EventPopupUIScene>();
		List<EventListElement> elements = Field<List<EventListElement>>(popup, "m_listElements");
		Assert.Contains(elements, e => Field<TextMeshProUGUI>(e, "m_headlineText").text == DIContainer.LocaService.Tr(running.ListName));
		EventBalancingData selected = Field<KeyValuePair<EventData, EventController.EventStatusType>>(popup, "m_currentEventDataWithStatus").Key.EventBalancingData;
		Assert.Equal(DIContainer.LocaService.Tr(selected.Headline), Field<TextMeshProUGUI>(popup, "m_eventHeadline").text);
		Assert.True(Field<AnimatedButton>(popup, "m_goToButton").gameObject.activeSelf);
		Assert.False(ControllerContainer.Event.IsNewEventAvailable());
	}

	private static T Field<T>(object target, string name)
	{
		return (T)SceneData.GetField(target, name);
	}
}
