// Stand-in for Unity's RenderTexture (UnityEngine), written from what the game calls: keeps its values, renders nothing.
namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
		}

		public static RenderTexture active { get; set; }

		public int depth { get; set; }

		public bool useMipMap { get; set; }

		public bool isCreated { get; private set; }

		public bool Create()
		{
			isCreated = true;
			return true;
		}

		public void Release()
		{
			isCreated = false;
		}

		public void DiscardContents()
		{
		}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
		{
			return new RenderTexture(width, height, depthBuffer);
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null)
			{
				temp.Release();
			}
		}
	}
}
