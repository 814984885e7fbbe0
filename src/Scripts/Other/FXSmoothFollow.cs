/*
 * Feeds a trailing offset to this object's renderer. Each LateUpdate writes the gap between a
 * lagging point and the followed position into the _LatePosition shader vector. The followed
 * object is m_referenceObject if one is set, otherwise this object, while the renderer always
 * comes from this object. Start picks the target, snaps the lagging point onto it and caches the
 * renderer.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FXSmoothFollow : MonoBehaviour 
{
	
    [SerializeField]
    private bool m_isMultiMaterial = false;
    [SerializeField]
    private float m_timeOffset=.2f;

    [SerializeField]
    private bool m_update = true;
    [SerializeField]
    private GameObject m_referenceObject;

    private Vector3 m_position;
    private Vector3 m_latePosition;
    private float m_tempTime = 0;
    private GameObject m_fxObject;
    private Renderer m_fxRenderer;

    private Vector3 m_shaderPos;
    private Vector4 m_shaderLatePos;

    private void Start()
    {
        m_fxObject = !m_referenceObject ? gameObject : m_referenceObject;
        if (m_referenceObject == null)
        {
            m_position = m_fxObject.transform.position;
        }
        else
        {
            m_position = gameObject.transform.position;
        }
        Reset();

        UpdateProperty();
    }

    /// <summary>
    /// Snaps the lagging point onto the target, so the offset written next becomes zero.
    /// </summary>
    public void Reset()
    {
        m_latePosition = m_fxObject.transform.position;
    }

    void LateUpdate()
    {
        // Runs before the update below, so the shader sees the lag computed on the previous frame.
        SmoothFollow();
        if (m_fxObject != null) {
			if( Time.time >= m_tempTime + m_timeOffset){
				// A Lerp of 0.5 moves the lagging point halfway to the target. A 4-unit gap
				// shrinks to 2, then 1, on successive frames, with one extra halving every
				// m_timeOffset seconds.
				m_latePosition = Vector3.Lerp(m_fxObject.transform.position, m_latePosition,.5f);
				m_tempTime = Time.time;
			}
			m_latePosition = Vector3.Lerp(m_fxObject.transform.position, m_latePosition,.5f);
            if (m_referenceObject == null)
            {
                m_position = m_fxObject.transform.position;
            }
            else
            {
                m_position = gameObject.transform.position;
            }
        }
    }

    void UpdateProperty()
    {
        if (m_fxObject != null)
        {
            UpdateFxProperties();
        }
        m_update = false;
    }

    void UpdateFxProperties()
    {
        m_fxRenderer = gameObject.GetComponent<Renderer>();
    }

    void SmoothFollow()
    {
        m_shaderPos = m_latePosition-m_position;

        if (m_fxRenderer == null)
        {
            return;
        }

        Material[] mtrls = null;

        mtrls = m_fxRenderer.materials;
        if(mtrls == null)
        {
            return;
        }

        m_shaderLatePos = new Vector4(m_shaderPos.x, m_shaderPos.y, m_shaderPos.z, 2f);

        // Only the first material is written unless m_isMultiMaterial is set.
        int mtrlLength = (m_isMultiMaterial == true) ? mtrls.Length : 1;
        for (int i = 0; i < mtrlLength; i++)
            mtrls[i].SetVector("_LatePosition", m_shaderLatePos);
    }
}
