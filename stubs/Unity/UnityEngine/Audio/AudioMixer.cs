// Stand-in for Unity's AudioMixer (UnityEngine.Audio), written from what the game calls: keeps its exposed parameters.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		private readonly Dictionary<string, float> m_parameters = new Dictionary<string, float>();

		public bool SetFloat(string name, float value)
		{
			m_parameters[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			return m_parameters.TryGetValue(name, out value);
		}
	}
}
