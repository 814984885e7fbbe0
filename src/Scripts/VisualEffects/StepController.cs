using UnityEngine;

// MP-3986 Optimize Perf heavy Canvas IOS/Android
// This file updates the shader dynamic shadow and should not be used unless the MP-3986 shader is in use.

public class StepController : MonoBehaviour
{
    [SerializeField]
    private Transform m_footRight;
    [SerializeField]
    private Transform m_footLeft;
    [SerializeField]
    public GameObject m_shadow;
	// Amount of added texture when width = 1.
	[SerializeField]
	private float m_characterSize = 1.0f;
	private Renderer m_shadowRenderer;

    void Awake()
    {
        if (m_shadow != null)
        {
            m_shadowRenderer = m_shadow.GetComponent<Renderer>();
        }
    }

	void Start ()
	{
        if ((m_shadowRenderer != null) && (m_shadowRenderer.material != null))
        {
            // Sent only once, so later changes to the size do not reach the shader.
            m_shadowRenderer.material.SetFloat("_CharacterSize", m_characterSize);
        }
	}

	void Update () 
    {
        UpdatePosition();
	}

    private void UpdatePosition()
    {
        if (m_shadow != null && m_shadow.transform != null)
        {
			// Forced to identity every frame so the world-space foot offsets below line up with
			// the shadow's axes.
			m_shadow.transform.rotation = Quaternion.Euler(0,0,0);
            if ((m_footRight != null) && (m_footLeft != null) && (m_shadowRenderer.material != null))
            {
                Vector3 right = m_footRight.position - m_shadow.transform.position;
                Vector3 left = m_footLeft.position - m_shadow.transform.position;
                // Right foot xz goes in x,y and left foot xz in z,w; a right foot 1 right and 2
                // ahead of the shadow gives x=1, y=2.
                Vector4 v = new Vector4(right.x, right.z, left.x, left.z);
                m_shadowRenderer.material.SetVector("_FPosition", v);
                m_shadowRenderer.material.SetFloat("_StepHightR", right.y);
                m_shadowRenderer.material.SetFloat("_StepHightL", left.y);
            }
        }
    }
}
