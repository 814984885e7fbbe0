// Stand-in for Unity's IDragHandler (UnityEngine.EventSystems), written from what the game calls.
namespace UnityEngine.EventSystems
{
	public interface IDragHandler : IEventSystemHandler
	{
		void OnDrag(PointerEventData eventData);
	}
}
