// Stand-in for Unity's GUI (UnityEngine), written from what the game calls: there is no immediate-mode input, so no button is ever clicked.
namespace UnityEngine
{
	public static class GUI
	{
		public static bool Button(Rect position, string text)
		{
			return false;
		}
	}
}
