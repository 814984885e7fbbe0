/*
 * Renders a masked grayscale-and-blur effect over the camera image. Start chooses the shader once
 * from the device class in the Root registry, which is High unless a Root reports otherwise. On
 * High devices, OnRenderImage downsamples with pass 0, blurs twice with pass 1 through two
 * temporary buffers and composites with pass 2. On other devices it downsamples once and
 * composites with pass 1. Settings go to the material only when they differ from the values last
 * sent, and each temporary buffer is released before returning.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PostVFXGrayscaleBlur : MonoBehaviour 
{
	[SerializeField]
	Shader m_shaderGray;
	[SerializeField]
	Shader m_shaderSimplify;
	public Texture2D mask;
    
	[Range(0.0f, 1.0f)]
	public float intensity = 1f;
	/// <summary>
	/// These starting values lie outside each slider's range, so the first OnRenderImage pushes
	/// every setting to the material.
	/// </summary>
	float m_intensity = -1f;
    
	[Range(-2.0f, 2.0f)]
	public float offsetX = 0f;
	float m_offsetX = -9999f;
    
	[Range(-2.0f, 2.0f)]
	public float offsetY = 0f;
	float m_offsetY = -9999f;
    
	[Range(0.0f, 12.0f)]
	public float scaleMask = .21f;
	float m_scaleMask = -999f;
    
	[Range(0.1f, 3.0f)]
	public float blur = .95f;
	float m_blur = -999f;
    
	[Range(0.01f, 1.0f)]
	public float level = .135f;
	float m_level = -999f;

	/// <summary>
	/// Captured once in Start. While the screen size differs from it, _scaleMask is re-sent on
	/// every frame.
	/// </summary>
	Vector2 m_screenSize;
	private Material material;
	/// <summary>
	/// Stays High when no Root exists, which selects the two-stage blur path.
	/// </summary>
	private DeviceClassType _graphicsType=DeviceClassType.High;
	void Start () 
	{
		var rootController = Root.Instance;
		if(rootController != null)
		{
			_graphicsType = rootController.Registry.GetMonoBehaviour<DeviceClass>().GetDeviceClass();
		}

		if (_graphicsType == DeviceClassType.High) {
			material = new Material (m_shaderGray);
		} else {
			material = new Material (m_shaderSimplify);
		}
        if (!SystemInfo.supportsImageEffects)
        {
            enabled = false;
            return;
        }

		// The mask is bound only here, in Start.
		if (material != null && mask != null) {
			material.SetTexture("_MaskTex", mask);
			m_screenSize = new Vector2(Screen.width,Screen.height);
		}
	}
	
	public void OnRenderImage (RenderTexture source, RenderTexture destination) {
        if (!enabled || material == null || mask == null)
        {
            return;
        }
		if (_graphicsType == DeviceClassType.High) {
			// Integer division rounds down: at 1920x1080 these buffers are 640x360 and 384x216.
			RenderTexture temp1 = RenderTexture.GetTemporary (Screen.width / 3, Screen.height / 3, 0);
			RenderTexture temp2 = RenderTexture.GetTemporary (Screen.width / 5, Screen.height / 5, 0);
        
			Graphics.Blit (source, temp1, material, 0);
        
			// Zero intensity still runs pass 0 above, then copies the source unchanged and frees
			// both buffers.
			if(intensity == 0)
			{
				RenderTexture.ReleaseTemporary (temp1);
				RenderTexture.ReleaseTemporary (temp2);
				Graphics.Blit (source, destination);
				return;
			}
        
			if (m_intensity != intensity) {
				m_intensity = intensity;
				material.SetFloat("_Intensity", m_intensity);
			}
        
			if (m_offsetX != offsetX) {
				m_offsetX = offsetX;
				// offsetX is sent negated; offsetY is sent as is.
				material.SetFloat ("_offsetX", -offsetX);
			}

			if (m_offsetY != offsetY) {
				m_offsetY = offsetY;
				material.SetFloat ("_offsetY", offsetY);
			}
        
			if (m_scaleMask != scaleMask || m_screenSize != new Vector2(Screen.width,Screen.height)) {
				m_scaleMask = scaleMask;
				// The shader receives three times the slider value, so the default 0.21 becomes
				// 0.63.
				material.SetFloat ("_scaleMask", scaleMask*3f);
			}
        
			if (m_blur != blur) {
				m_blur = blur;
				material.SetFloat ("_blur", blur);
			}
        
			if (m_level != level) {
				m_level = level;
				material.SetFloat ("_level", level);
			}
        
			// Pass 1 reads the previous buffer through _BlurTex and writes the next one: first
			// temp1 into temp2, then temp2 back into temp1.
			material.SetTexture ("_BlurTex", temp1);
        
			Graphics.Blit (source, temp2, material, 1);
        
			// Tells Unity the old temp1 contents need not be kept before temp1 is written again.
			temp1.DiscardContents ();
        
			material.SetTexture ("_BlurTex", temp2);
        
			Graphics.Blit (source, temp1, material, 1);
        
			material.SetTexture ("_BlurTex", temp1);
        
			// Pass 2 combines the source with the twice-blurred temp1 to make the final image.
			Graphics.Blit (source, destination, material, 2);
        
			RenderTexture.ReleaseTemporary (temp1);
			RenderTexture.ReleaseTemporary (temp2);
		} else {
			// Low path: pass 0 fills a single one-third-size buffer, which pass 1 reads as
			// _GrayTex while drawing straight to destination. blur is not sent on this path.
			RenderTexture temp = RenderTexture.GetTemporary (Screen.width / 3, Screen.height / 3, 0);
      
			Graphics.Blit (source, temp, material, 0);
        
			if(intensity == 0)
			{
				RenderTexture.ReleaseTemporary (temp);
				Graphics.Blit (source, destination);
				return;
			}
        
			if (m_intensity != intensity) {
				m_intensity = intensity;
				material.SetFloat("_Intensity", m_intensity);
			}
        
			if (m_offsetX != offsetX) {
				m_offsetX = offsetX;
				material.SetFloat ("_offsetX", -offsetX);
			}

			if (m_offsetY != offsetY) {
				m_offsetY = offsetY;
				material.SetFloat ("_offsetY", offsetY);
			}
        
			if (m_scaleMask != scaleMask || m_screenSize != new Vector2(Screen.width,Screen.height)) {
				m_scaleMask = scaleMask;
				material.SetFloat ("_scaleMask", scaleMask*3f);
			}

			if (m_level != level) {
				m_level = level;
				material.SetFloat ("_level", level);
			}
        
			material.SetTexture ("_GrayTex", temp);
        
			Graphics.Blit (source, destination, material, 1);
        
			RenderTexture.ReleaseTemporary (temp);
		}
    }
}
