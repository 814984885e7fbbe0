using UnityEngine;

public class CameraController : MonoBehaviour
{
	public Animator m_animator;

	public bool m_DynamicCamera = true;

	[SerializeField]
	private Camera m_battlefieldCamera;

	[SerializeField]
	private Behaviour m_depthOfField;

	private Root m_root
	{
		get { return Root.Instance; }
	}

	public Camera BattlefieldCamera
	{
		get { return m_battlefieldCamera; }
	}

	private void Awake()
	{
		if (m_root != null)
		{
			m_root.Registry.AddMonoBehaviour(this);
		}
	}

	private void OnDestroy()
	{
		if (m_root != null)
		{
			m_root.Registry.RemoveMonoBehaviour<CameraController>();
		}
	}

	private void Update()
	{
		m_animator.SetBool("Dynamic", m_DynamicCamera);
	}

	public void TriggerCameraAnimation(CamAnimType camAnimType)
	{
		m_animator.SetTrigger(camAnimType.ToString());
	}

	public void ToggleDOF()
	{
		m_depthOfField.enabled = !m_depthOfField.enabled;
	}
}
