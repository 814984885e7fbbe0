// Stand-in for Unity's UI RawImage (UnityEngine.UI), written from what the game calls.
namespace UnityEngine.UI
{
	public class RawImage : MaskableGraphic
	{
		[SerializeField]
		private Texture m_Texture;

		public Texture texture
		{
			get
			{
				return m_Texture;
			}
			set
			{
				m_Texture = value;
			}
		}

		public override void SetNativeSize()
		{
			RectTransform rect = rectTransform;
			if (m_Texture != null && rect != null)
			{
				rect.anchorMax = rect.anchorMin;
				rect.sizeDelta = new Vector2(m_Texture.width, m_Texture.height);
			}
		}
	}
}
