// Stand-in for Curvy's CurvySplineSegment (FluffyUnderware.Curvy): a control point of a spline, at its transform's local position.
using UnityEngine;

namespace FluffyUnderware.Curvy
{
	public class CurvySplineSegment : MonoBehaviour
	{
		[SerializeField]
		private float m_autoHandleDistance = 0.39f;

		public Vector3 localPosition
		{
			get { return transform.localPosition; }
			set { transform.localPosition = value; }
		}

		public float AutoHandleDistance
		{
			get { return m_autoHandleDistance; }
			set { m_autoHandleDistance = value; }
		}

		public float Distance { get; internal set; }

		public float Length { get; internal set; }

		public void Delete()
		{
			CurvyUISpline spline = GetComponentInParent<CurvyUISpline>();
			if (spline != null)
			{
				spline.Remove(this);
			}
			Destroy(gameObject);
		}
	}
}
