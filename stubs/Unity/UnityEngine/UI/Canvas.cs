// Stand-in for Unity's Canvas (UnityEngine), written from what the game calls.
using System.Collections.Generic;

namespace UnityEngine
{
	[RequireComponent(typeof(RectTransform))]
	public class Canvas : Behaviour
	{
		private static readonly List<string> s_sortingLayers = new List<string> { "Default" };

		private string m_sortingLayerName = "Default";

		public string sortingLayerName
		{
			get
			{
				return m_sortingLayerName;
			}
			set
			{
				m_sortingLayerName = string.IsNullOrEmpty(value) ? "Default" : value;
				if (!s_sortingLayers.Contains(m_sortingLayerName))
				{
					s_sortingLayers.Add(m_sortingLayerName);
				}
			}
		}

		public int sortingLayerID
		{
			get
			{
				return s_sortingLayers.IndexOf(m_sortingLayerName);
			}
		}

		public int sortingOrder { get; set; }

		public bool overrideSorting { get; set; }

		public float planeDistance { get; set; } = 100f;

		public Camera worldCamera { get; set; }

		public float scaleFactor { get; set; } = 1f;
	}
}
