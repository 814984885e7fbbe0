using System.Collections.Generic;
using Chimera.UI;
using TMPro;
using UnityEngine;
using Xunit;

public class PopupTests
{
	[Fact]
	public void ConfirmationPopupRunsOnlyTheDeclineCallbackOnNoAndOnlyTheAcceptCallbackOnYes()
	{
		ReachSettledCamp();
		List<string> calls = new List<string>();
		ConfirmationPopupUIScene popup = ShowConfirmation("Sure?", calls);
		Assert.Equal("Sure?", popup.transform.Find("contentText").GetComponent<TextMeshProUGUI>().text);
		popup.OnDecline();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Camp" && !Game.UiRoot.IsInTransition(), 300);
		Assert.Equal(new[] { "no" }, calls);
		Assert.Equal("Menu_Camp", Game.UiRoot.CurrentState);
		calls.Clear();
		ShowConfirmation("Really?", calls).OnAccept();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Camp" && !Game.UiRoot.IsInTransition(), 300);
		Assert.Equal(new[] { "yes" }, calls);
		Assert.Equal("Menu_Camp", Game.UiRoot.CurrentState);
	}

	[Fact]
	public void GenericToastShowsItsHeaderAndTextThenHidesAfterItsDelay()
	{
		ReachSettledCamp();
		Game.UiRoot.LoadUiScene("Toast", null);
		Game.RunUntil(() => Game.UiRoot.GetUIElementForState("Toast") != null, 100);
		BaseUIElement toast = Game.UiRoot.GetUIElementForState("Toast");
		UIRoot.ShowToast("Generic", new Dictionary<string, string> { { "Header", "Saved" }, { "Content", "Your squad is ready" }, { "Delay", "1" } });
		Game.RunUntil(() => toast.IsElementVisibleByAnimation(), 100);
		Assert.True(toast.IsElementVisibleByAnimation());
		Assert.Equal("Saved", toast.transform.Find("GenericToast/Header").GetComponent<TextMeshProUGUI>().text);
		Assert.Equal("Your squad is ready", toast.transform.Find("GenericToast/Text").GetComponent<TextMeshProUGUI>().text);
		Game.RunUntil(() => !Game.UiRoot.ActiveUiElements.Contains("Toast"), 100);
		Assert.DoesNotContain("Toast", Game.UiRoot.ActiveUiElements);
	}

	private static void ReachSettledCamp()
	{
		Game.ReachCamp();
		Game.RunUntil(() => !Game.UiRoot.ActiveUiElements.Contains("Element_LoadingSpinner"), 600);
	}

	private static ConfirmationPopupUIScene ShowConfirmation(string content, List<string> calls)
	{
		DIContainer.PopupService.DisplayConfirmationPopup("Header", content, () => calls.Add("yes"), () => calls.Add("no"));
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_Confirmation" && !Game.UiRoot.IsInTransition(), 300);
		Assert.Equal("Popup_Confirmation", Game.UiRoot.CurrentState);
		return Root.Instance.Registry.GetMonoBehaviour<ConfirmationPopupUIScene>();
	}
}
