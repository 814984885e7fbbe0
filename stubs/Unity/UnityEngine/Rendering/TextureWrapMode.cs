// Stand-in for Unity's TextureWrapMode (UnityEngine), written from what the game calls.
namespace UnityEngine
{
	public enum TextureWrapMode
	{
		Repeat,
		Clamp,
		Mirror,
		MirrorOnce
	}
}
