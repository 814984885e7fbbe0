// Stand-in for Unity's UI ScrollRect (UnityEngine.UI), written from what the game calls.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		[SerializeField]
		private bool m_Horizontal = true;

		private float m_horizontalNormalizedPosition;

		private float m_verticalNormalizedPosition = 1f;

		public bool horizontal
		{
			get
			{
				return m_Horizontal;
			}
			set
			{
				m_Horizontal = value;
			}
		}

		public float horizontalNormalizedPosition
		{
			get
			{
				return m_horizontalNormalizedPosition;
			}
			set
			{
				m_horizontalNormalizedPosition = value;
			}
		}

		public float verticalNormalizedPosition
		{
			get
			{
				return m_verticalNormalizedPosition;
			}
			set
			{
				m_verticalNormalizedPosition = value;
			}
		}
	}
}
