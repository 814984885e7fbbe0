// Stand-in for Unity's AnimatorStateInfo (UnityEngine), written from what the game calls.
namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		private readonly string m_name;
		private readonly string m_fullPath;

		internal AnimatorStateInfo(string name, string fullPath, float length, float normalizedTime)
		{
			m_name = name;
			m_fullPath = fullPath;
			this.length = length;
			this.normalizedTime = normalizedTime;
		}

		public float length { get; }

		public float normalizedTime { get; }

		public bool IsName(string name)
		{
			return name == m_name || name == m_fullPath;
		}
	}
}
