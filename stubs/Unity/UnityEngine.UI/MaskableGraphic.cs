// Stand-in for Unity's UI MaskableGraphic (UnityEngine.UI), written from what the game calls.
namespace UnityEngine.UI
{
	public abstract class MaskableGraphic : Graphic
	{
	}
}
