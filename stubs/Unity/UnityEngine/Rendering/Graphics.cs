// Stand-in for Unity's Graphics (UnityEngine), written from what the game calls: draws nothing, the destination becomes the active target.
namespace UnityEngine
{
	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest)
		{
			RenderTexture.active = dest;
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
			RenderTexture.active = dest;
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
		{
			RenderTexture.active = dest;
		}
	}
}
