// Stand-in for Unity's IBeginDragHandler (UnityEngine.EventSystems), written from what the game calls.
namespace UnityEngine.EventSystems
{
	public interface IBeginDragHandler : IEventSystemHandler
	{
		void OnBeginDrag(PointerEventData eventData);
	}
}
