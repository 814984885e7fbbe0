// Stand-in for Unity's UI Graphic (UnityEngine.UI), written from what the game calls.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	[RequireComponent(typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField]
		private Color m_Color = Color.white;

		private CanvasRenderer m_canvasRenderer;

		public virtual Color color
		{
			get
			{
				return m_Color;
			}
			set
			{
				m_Color = value;
			}
		}

		public CanvasRenderer canvasRenderer
		{
			get
			{
				if (m_canvasRenderer == null)
				{
					m_canvasRenderer = GetComponent<CanvasRenderer>();
					if (m_canvasRenderer == null)
					{
						m_canvasRenderer = gameObject.AddComponent<CanvasRenderer>();
					}
				}
				return m_canvasRenderer;
			}
		}

		public RectTransform rectTransform
		{
			get
			{
				return transform as RectTransform;
			}
		}

		public virtual void SetNativeSize()
		{
		}
	}
}
