// Stand-in for Unity's MeshRenderer (UnityEngine), written from what the game calls.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
