// Stand-in for Unity's FontStyle (UnityEngine), written from what the game calls.
namespace UnityEngine
{
	public enum FontStyle
	{
		Normal,
		Bold,
		Italic,
		BoldAndItalic
	}
}
