using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class InputTests
{
	[Fact]
	public void CanvasGroupAtZeroAlphaDisablesTheGraphicsBelowItAndRestoresThemAfterwards()
	{
		GameObject panel = new GameObject("Panel");
		panel.AddComponent<CanvasGroupHandler>();
		GameObject icon = new GameObject("Icon");
		icon.transform.SetParent(panel.transform, false);
		Image image = icon.AddComponent<Image>();
		CanvasGroup group = panel.GetComponent<CanvasGroup>();
		group.alpha = 0f;
		Assert.False(image.enabled);
		group.alpha = 0.5f;
		Assert.True(image.enabled);
		Object.DestroyImmediate(panel);
	}
}
