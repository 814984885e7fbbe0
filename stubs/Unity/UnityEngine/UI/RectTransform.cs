// Stand-in for Unity's RectTransform (UnityEngine), written from what the game calls.
namespace UnityEngine
{
	public class RectTransform : Transform
	{
		private Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
		private Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
		private Vector2 m_pivot = new Vector2(0.5f, 0.5f);
		private Vector2 m_sizeDelta = new Vector2(100f, 100f);

		public Vector2 anchorMin
		{
			get
			{
				return m_anchorMin;
			}
			set
			{
				Vector2 anchored = anchoredPosition;
				m_anchorMin = value;
				anchoredPosition = anchored;
			}
		}

		public Vector2 anchorMax
		{
			get
			{
				return m_anchorMax;
			}
			set
			{
				Vector2 anchored = anchoredPosition;
				m_anchorMax = value;
				anchoredPosition = anchored;
			}
		}

		public Vector2 pivot
		{
			get
			{
				return m_pivot;
			}
			set
			{
				Vector2 anchored = anchoredPosition;
				m_pivot = value;
				anchoredPosition = anchored;
			}
		}

		public Vector2 sizeDelta
		{
			get
			{
				return m_sizeDelta;
			}
			set
			{
				m_sizeDelta = value;
			}
		}

		public Vector2 anchoredPosition
		{
			get
			{
				Vector2 reference = GetAnchorReference();
				Vector3 local = localPosition;
				return new Vector2(local.x - reference.x, local.y - reference.y);
			}
			set
			{
				Vector2 reference = GetAnchorReference();
				localPosition = new Vector3(value.x + reference.x, value.y + reference.y, localPosition.z);
			}
		}

		public Rect rect
		{
			get
			{
				Vector2 size = GetSize();
				return new Rect(-m_pivot.x * size.x, -m_pivot.y * size.y, size.x, size.y);
			}
		}

		private Vector2 GetParentSize()
		{
			RectTransform parentRect = parent as RectTransform;
			if (parentRect != null)
			{
				Rect r = parentRect.rect;
				return new Vector2(r.width, r.height);
			}
			return new Vector2(Screen.width, Screen.height);
		}

		private Vector2 GetSize()
		{
			Vector2 parentSize = GetParentSize();
			return new Vector2(parentSize.x * (m_anchorMax.x - m_anchorMin.x) + m_sizeDelta.x, parentSize.y * (m_anchorMax.y - m_anchorMin.y) + m_sizeDelta.y);
		}

		private Vector2 GetAnchorReference()
		{
			RectTransform parentRect = parent as RectTransform;
			if (parentRect == null)
			{
				return new Vector2(0f, 0f);
			}
			Rect r = parentRect.rect;
			float anchorX = m_anchorMin.x + (m_anchorMax.x - m_anchorMin.x) * m_pivot.x;
			float anchorY = m_anchorMin.y + (m_anchorMax.y - m_anchorMin.y) * m_pivot.y;
			return new Vector2(r.x + r.width * anchorX, r.y + r.height * anchorY);
		}
	}
}
