// Stand-in for Unity's FilterMode (UnityEngine), written from what the game calls.
namespace UnityEngine
{
	public enum FilterMode
	{
		Point,
		Bilinear,
		Trilinear
	}
}
