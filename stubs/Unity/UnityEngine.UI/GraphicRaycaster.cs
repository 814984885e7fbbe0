// Stand-in for Unity's UI GraphicRaycaster (UnityEngine.UI), written from what the game calls.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : UIBehaviour
	{
	}
}
