// Stand-in for Unity's Material (UnityEngine), written from what the game calls: properties and keywords are kept in dictionaries.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private readonly Dictionary<string, object> m_properties = new Dictionary<string, object>();
		private readonly HashSet<string> m_keywords = new HashSet<string>();

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : string.Empty;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			m_properties = new Dictionary<string, object>(source.m_properties);
			m_keywords = new HashSet<string>(source.m_keywords);
		}

		public Shader shader { get; set; }

		public bool HasProperty(string name)
		{
			return m_properties.ContainsKey(name);
		}

		public void SetFloat(string name, float value)
		{
			m_properties[name] = value;
		}

		public float GetFloat(string name)
		{
			object value;
			return m_properties.TryGetValue(name, out value) && value is float ? (float)value : 0f;
		}

		public void SetColor(string name, Color value)
		{
			m_properties[name] = value;
		}

		public Color GetColor(string name)
		{
			object value;
			return m_properties.TryGetValue(name, out value) ? (value is Color ? (Color)value : value is Vector4 ? (Color)(Vector4)value : default(Color)) : default(Color);
		}

		public void SetVector(string name, Vector4 value)
		{
			m_properties[name] = value;
		}

		public Vector4 GetVector(string name)
		{
			object value;
			return m_properties.TryGetValue(name, out value) ? (value is Vector4 ? (Vector4)value : value is Color ? (Vector4)(Color)value : default(Vector4)) : default(Vector4);
		}

		public void SetTexture(string name, Texture value)
		{
			m_properties[name] = value;
		}

		public Texture GetTexture(string name)
		{
			object value;
			return m_properties.TryGetValue(name, out value) ? value as Texture : null;
		}

		public void EnableKeyword(string keyword)
		{
			m_keywords.Add(keyword);
		}

		public void DisableKeyword(string keyword)
		{
			m_keywords.Remove(keyword);
		}

		public bool IsKeywordEnabled(string keyword)
		{
			return m_keywords.Contains(keyword);
		}
	}
}
