// Stand-in for Unity's CanvasGroup (UnityEngine), written from what the game calls.
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public class CanvasGroup : Behaviour
	{
		private float m_alpha = 1f;

		private bool m_blocksRaycasts = true;

		public float alpha
		{
			get
			{
				return m_alpha;
			}
			set
			{
				float newAlpha = Mathf.Clamp01(value);
				if (m_alpha != newAlpha)
				{
					m_alpha = newAlpha;
					NotifyChanged();
				}
			}
		}

		public bool blocksRaycasts
		{
			get
			{
				return m_blocksRaycasts;
			}
			set
			{
				if (m_blocksRaycasts != value)
				{
					m_blocksRaycasts = value;
					NotifyChanged();
				}
			}
		}

		public bool interactable { get; set; } = true;

		public bool ignoreParentGroups { get; set; }

		private void NotifyChanged()
		{
			foreach (UIBehaviour behaviour in GetComponentsInChildren<UIBehaviour>(true))
			{
				behaviour.NotifyCanvasGroupChanged();
			}
		}
	}
}
