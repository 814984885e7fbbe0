// Stand-in for Unity's Renderer (UnityEngine), written from what the game calls: keeps its materials and sorting, draws nothing.
namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material[] m_materials = new Material[0];

		public bool enabled { get; set; } = true;

		public string sortingLayerName { get; set; } = "Default";

		public int sortingOrder { get; set; }

		public Material[] materials
		{
			get { return (Material[])m_materials.Clone(); }
			set { m_materials = value != null ? (Material[])value.Clone() : new Material[0]; }
		}

		public Material material
		{
			get
			{
				if (m_materials.Length == 0)
				{
					m_materials = new Material[] { new Material((Shader)null) };
				}
				return m_materials[0];
			}
			set
			{
				if (m_materials.Length == 0)
				{
					m_materials = new Material[1];
				}
				m_materials[0] = value;
			}
		}

		public Material sharedMaterial
		{
			get { return material; }
			set { material = value; }
		}
	}
}
