// Stand-in for Unity's AnimatorControllerParameter (UnityEngine), written from what the game calls.
namespace UnityEngine
{
	public class AnimatorControllerParameter
	{
		public string name { get; set; }

		public AnimatorControllerParameterType type { get; set; }
	}
}
