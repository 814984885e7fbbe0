// Stand-in for Unity's Behaviour (UnityEngine): a component that can be enabled.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
				{
					return;
				}
				m_enabled = value;
				if (gameObject != null && m_awakeCalled && gameObject.activeInHierarchy)
				{
					EngineLoop.SendMessage(this, value ? "OnEnable" : "OnDisable");
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_enabled && gameObject != null && gameObject.activeInHierarchy; }
		}
	}
}
