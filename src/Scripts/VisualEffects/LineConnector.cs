/*
 * Keeps a LineRenderer's two points on two transforms, refreshing them on enable and every frame.
 * It can also reapply fixed start and end colors and stretch the main texture's tiling with the
 * line length.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class LineConnector : MonoBehaviour
{
	private LineRenderer m_lineRenderer;

	[HideInInspector]
	[SerializeField]
	private Color m_startColor = new Color(1f, 1f, 1f, 0f);

	[HideInInspector]
	[SerializeField]
	private Color m_endColor = new Color(1f, 1f, 1f, 0f);

	[SerializeField]
	public Transform m_StartPosition;

	[SerializeField]
	public Transform m_EndPosition;

	[SerializeField]
	private bool m_updateColors;

	[SerializeField]
	private bool m_updateTiling;

	private Vector4 m_materialVector;

	private void Awake()
	{
		m_lineRenderer = GetComponent<LineRenderer>();
		// Only the x tiling is changed later, so the other tiling and offset components keep the
		// values read here.
		m_materialVector = m_lineRenderer.material.GetVector("_MainTex_ST");
	}

	private void OnEnable()
	{
		SetColors();
		SetTiling();
		SetPositions();
	}

	private void Update()
	{
		SetColors();
		SetTiling();
		SetPositions();
	}

	private void SetColors()
	{
		if (m_updateColors)
		{
			m_lineRenderer.SetColors(m_startColor, m_endColor);
		}
	}

	private void SetTiling()
	{
		if (m_updateTiling && m_StartPosition != null && m_EndPosition != null)
		{
			// Tiling is half the world distance, so ends 4 units apart give an x tiling of 2.
			m_materialVector.x = Vector3.Distance(m_StartPosition.position, m_EndPosition.position) * 0.5f;
			m_lineRenderer.material.SetVector("_MainTex_ST", m_materialVector);
		}
	}

	private void SetPositions()
	{
		// A missing transform leaves that end at its previous position; only points 0 and 1 are
		// ever written.
		if (m_StartPosition != null)
		{
			m_lineRenderer.SetPosition(0, m_StartPosition.position);
		}
		if (m_EndPosition != null)
		{
			m_lineRenderer.SetPosition(1, m_EndPosition.position);
		}
	}
}
