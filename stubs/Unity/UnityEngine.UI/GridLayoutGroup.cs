// Stand-in for Unity's UI GridLayoutGroup (UnityEngine.UI), written from what the game calls.
namespace UnityEngine.UI
{
	public class GridLayoutGroup : LayoutGroup
	{
	}
}
