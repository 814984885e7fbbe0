// Stand-in for Unity's BaseEventData (UnityEngine.EventSystems), written from what the game calls.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}
}
