// Stand-in for Unity's IEndDragHandler (UnityEngine.EventSystems), written from what the game calls.
namespace UnityEngine.EventSystems
{
	public interface IEndDragHandler : IEventSystemHandler
	{
		void OnEndDrag(PointerEventData eventData);
	}
}
