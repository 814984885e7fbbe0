// Stand-in for Unity's UI Image (UnityEngine.UI), written from what the game calls.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		[SerializeField]
		private Sprite m_Sprite;

		[SerializeField]
		private float m_FillAmount = 1f;

		public Sprite sprite
		{
			get
			{
				return m_Sprite;
			}
			set
			{
				m_Sprite = value;
			}
		}

		public float fillAmount
		{
			get
			{
				return m_FillAmount;
			}
			set
			{
				m_FillAmount = Mathf.Clamp01(value);
			}
		}

		public override void SetNativeSize()
		{
			RectTransform rect = rectTransform;
			if (m_Sprite != null && rect != null)
			{
				rect.anchorMax = rect.anchorMin;
				rect.sizeDelta = new Vector2(m_Sprite.rect.width, m_Sprite.rect.height);
			}
		}
	}
}
