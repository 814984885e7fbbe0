/*
 * Stores one callback for the end of the splash animation and runs it from OnAnimationFinished if
 * one was set, while Awake and OnDestroy add and remove this component in Root's registry.
 */
using UnityEngine;

public class SplashScreen : MonoBehaviour
{
	private System.Action m_animationFinishedAction;

	private Root m_root
	{
		get
		{
			return Root.Instance;
		}
	}

	private void Awake()
	{
		if ((bool)m_root)
		{
			m_root.Registry.AddMonoBehaviour(this);
		}
	}

	private void OnDestroy()
	{
		if ((bool)m_root)
		{
			m_root.Registry.RemoveMonoBehaviour<SplashScreen>();
		}
	}

	public void Initialize(System.Action animationFinishedCallback)
	{
		m_animationFinishedAction = animationFinishedCallback;
	}

	public void OnAnimationFinished()
	{
		if (m_animationFinishedAction != null)
		{
			m_animationFinishedAction();
		}
	}
}
