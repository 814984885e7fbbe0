// Stand-in for Unity's TextAsset (UnityEngine), written from what the game calls.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		private readonly byte[] m_bytes;

		public TextAsset(string text)
		{
			m_bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
		}

		public TextAsset(string name, byte[] bytes)
		{
			this.name = name;
			m_bytes = bytes ?? new byte[0];
		}

		public string text { get { return Encoding.UTF8.GetString(m_bytes); } }

		public byte[] bytes { get { return (byte[])m_bytes.Clone(); } }
	}
}
