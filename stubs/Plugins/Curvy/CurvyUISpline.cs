// Stand-in for Curvy's CurvyUISpline (FluffyUnderware.Curvy): a spline through its control points, measured as straight segments; draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace FluffyUnderware.Curvy
{
	public class CurvyUISpline : MonoBehaviour
	{
		[SerializeField]
		private List<CurvySplineSegment> m_controlPoints = new List<CurvySplineSegment>();
		[SerializeField]
		private bool m_usePooling = true;
		[SerializeField]
		private float m_autoHandleDistance = 0.39f;

		public bool UsePooling
		{
			get { return m_usePooling; }
			set { m_usePooling = value; }
		}

		public float AutoHandleDistance
		{
			get { return m_autoHandleDistance; }
			set { m_autoHandleDistance = value; }
		}

		public List<CurvySplineSegment> ControlPoints
		{
			get { return m_controlPoints; }
		}

		public float Length { get; private set; }

		public int Count
		{
			get { return m_controlPoints.Count; }
		}

		public CurvySplineSegment this[int index]
		{
			get { return m_controlPoints[index]; }
		}

		public CurvySplineSegment InsertAfter(CurvySplineSegment controlPoint)
		{
			GameObject pointObject = new GameObject("CP" + m_controlPoints.Count);
			pointObject.transform.SetParent(transform, false);
			CurvySplineSegment newPoint = pointObject.AddComponent<CurvySplineSegment>();
			int index = controlPoint == null ? m_controlPoints.Count : m_controlPoints.IndexOf(controlPoint) + 1;
			m_controlPoints.Insert(index, newPoint);
			return newPoint;
		}

		public void Refresh()
		{
			float distance = 0f;
			for (int i = 0; i < m_controlPoints.Count; i++)
			{
				if (i > 0)
				{
					m_controlPoints[i - 1].Length = Vector3.Distance(m_controlPoints[i - 1].localPosition, m_controlPoints[i].localPosition);
					distance += m_controlPoints[i - 1].Length;
				}
				m_controlPoints[i].Distance = distance;
				m_controlPoints[i].Length = 0f;
			}
			Length = distance;
		}

		internal void Remove(CurvySplineSegment controlPoint)
		{
			m_controlPoints.Remove(controlPoint);
		}
	}
}
