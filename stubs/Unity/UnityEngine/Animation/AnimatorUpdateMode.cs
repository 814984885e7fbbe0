// Stand-in for Unity's AnimatorUpdateMode (UnityEngine), written from what the game calls.
namespace UnityEngine
{
	public enum AnimatorUpdateMode
	{
		Normal,
		AnimatePhysics,
		UnscaledTime
	}
}
