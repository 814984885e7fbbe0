/*
 * Casts short downward rays from fixed offsets around the object at a set interval, counts how
 * many hit a collider tagged "Shadow", and eases a shadow amount toward that count. The eased
 * count divided by the number of rays is written as "_ShadowAmount" to per-renderer material
 * copies made in Start. A ShadowTex component on a hit collider supplies the global "_ShadowTex"
 * texture.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class ShadowAreaCollector : MonoBehaviour
{
    [Serializable]
    private class RayInfo
    {
        public Vector3 Offset;
        public RaycastHit Hit;
        /// <summary>
        /// Marks the ray as already counted in m_blend, so each entry into or exit from shadow
        /// changes the count only once.
        /// </summary>
        public bool InShadow;
    }

	[SerializeField]
	private List<Renderer> m_renderers;
	private List<Material> m_materials;
	public LayerMask Layer;
	public string Tag = "Shadow";
	public Texture ShadowTex;
	private Texture m_tempTex;
	private float m_blend;
	private float m_tempBlend;
	private float m_lerpBlend;
	public float BlendSpeed = 1.0f;
	private float m_tempTime;
	private float m_currentTime;
	public float UpdateLoop = 0.1f;

    [SerializeField]
    private List<RayInfo> m_rayInfo;

	void Start ()
	{
		m_materials = new List<Material>();
		foreach (Renderer r in m_renderers)
		{
			m_materials.Add (r.material);
		}
	}

	void Update ()
	{
        if (m_tempTime <= Time.time)                
		  RayCheck (m_rayInfo);
		if (ShadowTex != m_tempTex)
		{
			SetShadowTex( ShadowTex );
		}
		LerpBlend();
	}

	private void SetShadowTex (Texture value)
	{
		m_tempTex = value;
		if ((value) != null)
		{
			Shader.SetGlobalTexture( "_ShadowTex", value );	
		}
	}

	private void LerpBlend()
	{
		if( m_lerpBlend != m_blend )
		{
			m_currentTime += Time.deltaTime;
			// The lerp factor grows with elapsed time and reaches 1 once m_currentTime reaches
			// BlendSpeed, so the value lands exactly on the target; with BlendSpeed 1 this takes
			// at most about one second.
			m_lerpBlend = Mathf.Lerp(m_lerpBlend, m_blend, m_currentTime / BlendSpeed);
		}
		else if ( m_blend == m_lerpBlend )
		{
			m_currentTime  = 0.0f;
		}
	}

	private void RayCheck ( List<RayInfo> value )
	{
		m_tempTime = Time.time + UpdateLoop;
		for( int i = 0; i < value.Count; i++)
        {
            Debug.DrawRay(transform.position + value[i].Offset, Vector3.down, Color.red, value[i].Offset .y *2 );
            // Each ray starts Offset.y above the object and spans twice that distance, so it ends
            // Offset.y below the object's position.
            if (Physics.Raycast(transform.position + value[i].Offset, Vector3.down, out value[i].Hit, value[i].Offset.y * 2f, Layer) && (value[i].Hit.collider.tag)==("Shadow"))
            {
                if ((value[i].Hit.collider.tag)==("Shadow"))
                {
                    if ( value[i].Hit.collider .gameObject .GetComponent<ShadowTex>() != null)
                    {
                        ShadowTex = value[i].Hit.collider.gameObject.GetComponent<ShadowTex>().ShadowStructure;
                    }

                    if (!value[i].InShadow )
                    {
                        m_blend++;
                        value[i].InShadow = true;
                    }
                }
            }
            else if (value[i].InShadow)
            {
                m_blend--;
                value[i].InShadow = false;
            }
		}
		SetBlend();
	}

	private void SetBlend()
	{
		if ( m_lerpBlend != m_tempBlend )
		{
			m_tempBlend = m_lerpBlend;
			for (int i = 0; i < m_materials.Count; i++)
			{
				// Gives the eased fraction of rays in shadow; with four rays and three of them in
				// shadow, the target is 0.75. This runs only from RayCheck, so the materials
				// update at the UpdateLoop rate, not every frame.
				m_materials[i].SetFloat("_ShadowAmount", m_lerpBlend / m_rayInfo.Count);
			}
		}
	}
}
