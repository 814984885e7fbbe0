// Stand-in for Unity's UI VerticalLayoutGroup (UnityEngine.UI), written from what the game calls.
namespace UnityEngine.UI
{
	public class VerticalLayoutGroup : LayoutGroup
	{
	}
}
