// Stand-in for Unity's Texture (UnityEngine), written from what the game calls: keeps its values.
namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }

		public virtual int height { get; set; }

		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}
}
