/*
 * Samples the terrain under a character with three short downward rays and passes the terrain's
 * lightmap, its position and the hit UVs to the character's materials. Start reads once and then,
 * one second later, gathers the renderers and their materials; Update waits for that and for a
 * terrain renderer, then re-reads every m_updateLoop seconds. The first ray tracks which terrain
 * piece is underneath and reloads its "_LM" texture and "_YOff" value when the piece changes. All
 * rays store second-channel UVs and hit positions. Except for the glow toggle, every method
 * returns early unless m_isShadowMapCollectorEnabled is set.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

// MP-2295 "Optimize Perf for Character Shaders.", Tool for finding UV coordinates (u,v) and texture for global daynamic shadow(and glow) on characters. 

public class ShadowMapCollector : MonoBehaviour
{
    private bool m_isShadowMapCollectorEnabled;
    [SerializeField]
    private List<Renderer> m_staticShadowCollectorRenderers;
    /// <summary>
    /// Static renderers come first, followed by those found under the dynamic containers;
    /// UpdateShadowCollectorMaterials depends on this order.
    /// </summary>
    private readonly List<Renderer> m_shadowCollectorRenderers = new List<Renderer>();   
    /// <summary>
    /// The number of leading material slots on each static renderer that receive the shadow values.
    /// </summary>
    [SerializeField]
    private int m_staticMaterialCount = 1;

    [SerializeField]
    private List<Transform> m_dynamicRenderersContainer;

    [SerializeField]
    private Renderer m_glow;

    [SerializeField]
    private LayerMask m_layer;
    [SerializeField]
    private float m_updateLoop = 0.1f;

    private bool m_isInitialized;
    private Texture m_shadowMap;
    private bool m_indoor;

    /// <summary>
    /// Position of the terrain object hit by the first ray. It is used both to detect a new terrain
    /// piece and as the terrain half of _TerrainPos.
    /// </summary>
    private Vector3 m_terrainPos;

    private List<Material> m_materials;
    private float m_tempTime;
    private float m_currentTime;
    private float m_uvYoffset;
    private Vector4 m_posOffset;
    private Renderer m_terrainRenderer;

    private class RayInfo
    {
        public Vector3 Offset;
        public RaycastHit Hit;
        public Vector4 UV;
    }

    private List<RayInfo> m_rayInfo;

    /// <summary>
    /// Creates three rays, each starting 0.1 above the object: one at its centre, one 1 unit along
    /// +Z and one 1 unit along +X. Because each ray is twice that height in length, each reaches
    /// 0.1 below the object.
    /// </summary>
    void Awake()
    {
        m_rayInfo = new List<RayInfo>();
        RayInfo r = new RayInfo();
        r.Offset = new Vector3 ( 0.0f, 0.1f, 0.0f );
        m_rayInfo.Add(r);
        r = new RayInfo ();
        r.Offset = new Vector3 (0.0f, 0.1f, 1.0f);
        m_rayInfo.Add (r);
        r = new RayInfo ();
        r.Offset = new Vector3 (1.0f, 0.1f, 0.0f);
        m_rayInfo.Add (r);
    }
    
	void Start () 
	{
		SetIndoorSettings();
		RefreshCurrentTerrainRenderer();
        // Performs the initial read. Invoke then builds the renderer list after one second, and
        // only that step sets m_isInitialized, which Update waits for.
        ReadTerrainRenderer();
		//init
		Invoke("UpdateShadowCollectorRenderers",1.0f);	
	}

	void Update () 
	{
        if (!m_isShadowMapCollectorEnabled)
        {
            return;
        }
        if (!m_isInitialized)
        {
            return;
        }
        if (m_terrainRenderer == null)
        {
			RefreshCurrentTerrainRenderer();
            return;
        }
        if (m_tempTime <= Time.time)
        {
            ReadTerrainRenderer();
        }
    }

	public void UpdateShadowCollectorRenderers()
    {
        if (!m_isShadowMapCollectorEnabled)
        {
            return;
        }
        m_shadowCollectorRenderers.Clear();
		
		if (m_staticShadowCollectorRenderers != null)
		{
      		m_shadowCollectorRenderers.AddRange(m_staticShadowCollectorRenderers);
		}		
		
		if (m_dynamicRenderersContainer != null)
		{
			foreach (Transform trans in m_dynamicRenderersContainer)
			{
				m_shadowCollectorRenderers.AddRange(trans.GetComponentsInChildren<Renderer>());
			}
		}	
		
        UpdateShadowCollectorMaterials();
		
        m_isInitialized = true;
    }

    public void UpdateShadowCollectorMaterials()
    {
        if (!m_isShadowMapCollectorEnabled)
        {
            return;
        }
        m_materials = new List<Material>();
        for (int i = 0; i < m_shadowCollectorRenderers.Count; i++)
        {
            Renderer r = m_shadowCollectorRenderers[i];
            // An index below the static count means a static renderer, because those were added
            // first. A static renderer contributes up to m_staticMaterialCount slots; for example,
            // a count of 1 takes only materials[0] from a three-material renderer. Dynamic
            // renderers contribute just their main material.
            if (i < m_staticShadowCollectorRenderers.Count)
            {
                for (int m = 0; m < m_staticMaterialCount; m++)
                {
                    if ((m) < (r.materials.Length))
                    {
                        m_materials.Add(r.materials[m]);
                    }
                }
            }
            else if (r != null && r.material != null)
            {
                m_materials.Add(r.material);
            }
        }
    }

    /// <summary>
    /// The glow renderer is shown only indoors; this works even when the collector is disabled.
    /// </summary>
    public void SetIndoor(bool indoor)
    {
        if (m_glow != null)
		{
			m_glow.gameObject.SetActive (indoor);
		}
        m_indoor = indoor;
        SetIndoorSettings();
    }

    /// <summary>
    /// Pushes a null lightmap to every collected material that has an _LM property.
    /// </summary>
    public void ClearShadowMap()
    {
        if (!m_isShadowMapCollectorEnabled)
        {
            return;
        }
        m_shadowMap = null;
        SetLightmapOnCharacters();
    }


    private void ReadTerrainRenderer()
    {
        if (!m_isShadowMapCollectorEnabled)
        {
            return;
        }
        // Schedules the next read; Update compares this time against Time.time.
        m_tempTime = Time.time + m_updateLoop;
		if ( m_rayInfo != null && m_rayInfo.Count>0)
		{
	        for (int i = 0; i < m_rayInfo.Count; i++)
	        {
                RayInfo r = m_rayInfo[i];
				Debug.DrawRay(transform.position + m_rayInfo[i].Offset, Vector3.down, Color.red, m_rayInfo[i].Offset .y *2 );
                if ( r != null && Physics.Raycast(transform.position + r.Offset, Vector3.down, out r.Hit, r.Offset.y * 2f, m_layer))
                {
                    if (i == 0)
					{
                        // A different terrain position means a new terrain piece is under the
                        // character, so its renderer and lightmap are fetched again.
                        if ( m_terrainPos != m_rayInfo[0].Hit.transform.position )
                        {
                            m_terrainPos = m_rayInfo[0].Hit.transform.position;
                            RefreshCurrentTerrainRenderer();
                            RefreshShadowMap();
                        }
					}

                    float uvX = r.Hit.textureCoord2.x;
                    float uvY = r.Hit.textureCoord2.y;
      			    float posX = r.Hit.point.x;
			        float posZ = r.Hit.point.z;
                    
                    // A non-finite coordinate leaves the ray's previous UV in place.
                    if (IsValidNumber(uvX) &&
                        IsValidNumber(uvY) &&
                        IsValidNumber(posX) &&
                        IsValidNumber(posZ))
                    {
                        // The values are packed as UV u, UV v, hit z, hit x.
                        Vector4 uv = new Vector4(uvX, uvY, posZ, posX);
                        r.UV = uv;
                    }
                }
            }
        }
        SetLightmapOnCharacters();
    }

    private bool IsValidNumber(float number)
    {
        if (float.IsInfinity(number) || float.IsNaN(number))
        {
            return false;
        }

        return true;
    }

    private void RefreshCurrentTerrainRenderer()
	{
		if (!m_isShadowMapCollectorEnabled)
		{
			return;
		}

		if ( m_rayInfo != null && m_rayInfo.Count > 0 )
		{
			// get the current terrain Renderer
			if (Physics.Raycast(transform.position + m_rayInfo[0].Offset, Vector3.down, out m_rayInfo[0].Hit, m_rayInfo[0].Offset.y * 2f, m_layer))
			{
				m_terrainRenderer = m_rayInfo[0].Hit.transform.GetComponent<Renderer>();
			}
		}
	}

    private void RefreshShadowMap()
    {
        if (!m_isShadowMapCollectorEnabled)
        {
            return;
        }

        if (m_terrainRenderer == null || m_terrainRenderer.material == null)
        {
            return;
        }

        // The Y offset is read again only when a new lightmap texture is read.
        if (m_shadowMap != m_terrainRenderer.material.GetTexture("_LM"))
        {
            m_shadowMap = m_terrainRenderer.material.GetTexture("_LM");
            m_uvYoffset = m_terrainRenderer.material.GetFloat("_YOff");
        }
    }

    private void SetLightmapOnCharacters()
    {
		if (!m_isShadowMapCollectorEnabled)
        {
            return;
        }

        if (m_materials == null)
        {
            return;
        }

        // Holds terrain x and z in the first two components and character x and z in the last two.
        m_posOffset = new Vector4(m_terrainPos.x, m_terrainPos.z, transform.position.x, transform.position.z);

		if ( m_materials != null && m_materials.Count > 0 ) 
		{
	        for (int m = 0; m < m_materials.Count; m++)
	        {
	            if (m_materials[m] != null)
	            {
	                if (m_materials[m].HasProperty("_LM"))
	                {
	                    m_materials[m].SetTexture("_LM", m_shadowMap);
					}
					if ( m_materials[m].HasProperty("_TerrainPos"))
					{
	                    	m_materials[m].SetVector("_TerrainPos", m_posOffset);
					}
					if (m_materials[m].HasProperty("_YOff"))
					{
						m_materials[m].SetFloat("_YOff", m_uvYoffset);
					}
					if ( m_rayInfo != null && m_rayInfo.Count > 0)
					{
	                    // The loop starts at 1, so rays 1 and 2 fill _UV1 and _UV2; the first
	                    // ray's UV is never sent.
	                    for (int r = 1; r < m_rayInfo.Count; r++)
	                    {
	                        if (m_materials[m].HasProperty("_UV" + r))
	                        {
	                            m_materials[m].SetVector("_UV" + r, m_rayInfo[r].UV );
	                        }
	                    }
					}
	            }
	        }
		}
    }

    private void SetIndoorSettings()
    {
        if (m_glow == null)
        {
            return;
        }
        if (m_glow != null)
		{
			m_glow.gameObject.SetActive (m_indoor);
		}
    }
}
