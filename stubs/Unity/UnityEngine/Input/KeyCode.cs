// Stand-in for Unity's KeyCode (UnityEngine), written from what the game calls.
namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Escape = 27,
		Space = 32
	}
}
