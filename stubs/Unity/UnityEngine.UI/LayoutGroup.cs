// Stand-in for Unity's UI LayoutGroup (UnityEngine.UI), written from what the game calls.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField]
		private RectOffset m_Padding = new RectOffset();

		public RectOffset padding
		{
			get
			{
				return m_Padding;
			}
			set
			{
				m_Padding = value;
			}
		}
	}
}
