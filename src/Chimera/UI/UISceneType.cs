namespace Chimera.UI
{
	public enum UISceneType
	{
		UIScene,
		UIElement,
		Overlay
	}
}
