// Stand-in for Unity's IDeselectHandler (UnityEngine.EventSystems), written from what the game calls.
namespace UnityEngine.EventSystems
{
	public interface IDeselectHandler : IEventSystemHandler
	{
		void OnDeselect(BaseEventData eventData);
	}
}
