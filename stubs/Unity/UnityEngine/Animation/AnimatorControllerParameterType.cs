// Stand-in for Unity's AnimatorControllerParameterType (UnityEngine), written from what the game calls.
namespace UnityEngine
{
	public enum AnimatorControllerParameterType
	{
		Float = 1,
		Int = 3,
		Bool = 4,
		Trigger = 9
	}
}
