// Stand-in for Unity's LineRenderer (UnityEngine), written from what the game calls: keeps its points and colours.
namespace UnityEngine
{
	public class LineRenderer : Renderer
	{
		private Vector3[] m_positions = new Vector3[2];

		public Color startColor { get; set; } = Color.white;

		public Color endColor { get; set; } = Color.white;

		public int positionCount
		{
			get { return m_positions.Length; }
			set { System.Array.Resize(ref m_positions, value); }
		}

		public void SetPosition(int index, Vector3 position)
		{
			m_positions[index] = position;
		}

		public Vector3 GetPosition(int index)
		{
			return m_positions[index];
		}

		public void SetColors(Color start, Color end)
		{
			startColor = start;
			endColor = end;
		}
	}
}
