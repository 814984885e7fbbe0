// Stand-in for Unity's IEventSystemHandler (UnityEngine.EventSystems), written from what the game calls.
namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler
	{
	}
}
