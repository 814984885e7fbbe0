using UnityEngine;

namespace Assets.Scripts.UI
{
	public static class RectTransformExtensions
	{
		public static void SetHeight(this RectTransform rectTransform, float height)
		{
			rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, height);
		}
	}
}
