using UnityEngine;

public class ReflectionManager : MonoBehaviour
{
	public float ReflectRTIntensity = 1f;
	public float ReflectRTSpecular = 1f;
	public float ReflectRTBlur = 0.02f;
	public RenderTexture m_ReflectionTexture;
	public bool m_isActive = true;

	[SerializeField]
	private int m_textureSize = 256;

	private Camera m_reflectionCamera;

	private Root m_root
	{
		get { return Root.Instance; }
	}

	private void Awake()
	{
		if (m_ReflectionTexture == null)
		{
			m_ReflectionTexture = new RenderTexture(m_textureSize, m_textureSize, 16);
		}
		m_reflectionCamera = GetComponentInChildren<Camera>();
		if (m_reflectionCamera != null)
		{
			m_reflectionCamera.targetTexture = m_ReflectionTexture;
		}
		if (m_root != null)
		{
			m_root.Registry.AddMonoBehaviour(this);
		}
	}

	private void Update()
	{
		if (m_reflectionCamera != null)
		{
			m_reflectionCamera.enabled = m_isActive;
		}
	}

	private void OnDestroy()
	{
		if (m_root != null && m_root.Registry.GetMonoBehaviour<ReflectionManager>() == this)
		{
			m_root.Registry.RemoveMonoBehaviour<ReflectionManager>();
		}
	}
}
