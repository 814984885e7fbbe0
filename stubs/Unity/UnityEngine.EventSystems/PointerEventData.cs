// Stand-in for Unity's PointerEventData (UnityEngine.EventSystems), written from what the game calls.
namespace UnityEngine.EventSystems
{
	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left = 0,
			Right = 1,
			Middle = 2
		}

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public int pointerId { get; set; }

		public InputButton button { get; set; }
	}
}
