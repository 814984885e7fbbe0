// Stand-in for Unity's EventSystem (UnityEngine.EventSystems), written from what the game calls.
namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		public bool IsPointerOverGameObject(int pointerId)
		{
			return false;
		}
	}
}
