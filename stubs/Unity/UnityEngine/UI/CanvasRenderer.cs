// Stand-in for Unity's CanvasRenderer (UnityEngine), written from what the game calls.
namespace UnityEngine
{
	public class CanvasRenderer : Component
	{
		private float m_alpha = 1f;

		public float GetAlpha()
		{
			return m_alpha;
		}

		public void SetAlpha(float alpha)
		{
			m_alpha = alpha;
		}
	}
}
