/*
 * Applies a damage overlay to the camera image by drawing each frame through a material that takes
 * a mask texture, a decal texture, a tint, and a radius and an intensity for each texture.
 * OnEnable checks for image-effect support and the three assets, pushes the starting values to the
 * material and seeds the caches. OnRenderImage then re-sends only the settings that changed since,
 * and turns the component off if any asset has gone missing.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PostVFXDamage : MonoBehaviour
{
    /// <summary>
    /// Must be assigned together with _mask and _decal, or OnEnable and OnRenderImage switch the
    /// component off.
    /// </summary>
    public Material _material;
    public Texture2D _mask;
    /// <summary>
    /// Each m_ field holds the value last sent to the material, so OnRenderImage can skip material
    /// calls for unchanged settings.
    /// </summary>
    Texture2D m_mask;
    public Texture2D _decal;
    Texture2D m_decal;
    
    public Color         _tint = Color.white;
	Color				  m_tint = Color.white;
    
	[Range(0.0f, 5.0f)]	 
	public float         _radiusDecal = 1f;
	float				 m_radiusDecal = 1f;
    
	[Range(0.0f, 3.0f)]	
	public float         _intensityDecal = 1f;
	float				 m_intensityDecal = 1f;
    
	[Range(0.0f, 5.0f)]	
	public float         _radiusMask = 1f;
	float				 m_radiusMask = 1f;
    
	[Range(0.0f, 1.0f)]	
	public float         _intensityMask = 1f;
	float				 m_intensityMask = 1f;
    
    void OnEnable()
    {
        if (!SystemInfo.supportsImageEffects || _mask == null || _material == null || _decal == null)
        {
            enabled = false;
            return;
        }

        _material.SetTexture("_MaskTex", _mask);
        _material.SetTexture("_DecalTex", _decal);

        _material.SetFloat("_RadiusMask", 	_radiusMask);
        _material.SetFloat("_RadiusDecal", 	_radiusDecal);
        _material.SetFloat("_IntensityDecal", _intensityDecal);
        _material.SetFloat("_IntensityMask", _intensityMask);

        
        // Seeding the caches with the values just pushed keeps the first OnRenderImage from
        // sending them again.
        m_mask = _mask;
        m_decal = _decal;
        m_intensityDecal = _intensityDecal;
        m_intensityMask = _intensityMask;
        m_radiusMask = _radiusMask;
        m_radiusDecal = _radiusDecal;
    }

    public void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (!enabled || _material == null || _mask == null || _decal == null)
        {
            enabled = false;
            return;
        }

        // Each block compares an Inspector value with its cache and writes the material only on a
        // change, so edits made while running, or in edit mode, still reach the shader.
        if (m_tint != _tint)
        {
            m_tint = _tint;
            _material.SetColor("_Tint", m_tint);
        }

        if (m_radiusMask != _radiusMask)
        {
            m_radiusMask = _radiusMask;
            _material.SetFloat("_RadiusMask", m_radiusMask);
        }

        if (m_radiusDecal != _radiusDecal)
        {
            m_radiusDecal = _radiusDecal;
            _material.SetFloat("_RadiusDecal", m_radiusDecal);
        }

        if (m_intensityDecal != _intensityDecal)
        {
            m_intensityDecal = _intensityDecal;
            _material.SetFloat("_IntensityDecal", m_intensityDecal);
        }

        if (m_intensityMask != _intensityMask)
        {
            m_intensityMask = _intensityMask;
            _material.SetFloat("_IntensityMask", m_intensityMask);
        }

        if (m_mask != _mask)
        {
            m_mask = _mask;
            _material.SetTexture("_MaskTex", m_mask);
        }

        if (m_decal != _decal)
        {
            m_decal = _decal;
            _material.SetTexture("_DecalTex", m_decal);
        }

        // The whole source image is drawn through the material into destination.
        Graphics.Blit(source, destination, _material);
    }
}
