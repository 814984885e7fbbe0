// Stand-in for TextMeshPro's TMP_Text (TMPro), written from what the game calls.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField]
		private string m_text = string.Empty;

		[SerializeField]
		private TMP_FontAsset m_fontAsset;

		[SerializeField]
		private Material m_sharedMaterial;

		[SerializeField]
		private FontStyles m_fontStyle = FontStyles.Normal;

		[SerializeField]
		private float m_fontSize = 36f;

		[SerializeField]
		private float m_fontSizeMin;

		[SerializeField]
		private float m_fontSizeMax;

		[SerializeField]
		private bool m_enableAutoSizing;

		[SerializeField]
		private float m_characterSpacing;

		[SerializeField]
		private float m_lineSpacing;

		[SerializeField]
		private float m_paragraphSpacing;

		public virtual string text
		{
			get
			{
				return m_text;
			}
			set
			{
				m_text = value ?? string.Empty;
			}
		}

		public TMP_FontAsset font
		{
			get
			{
				return m_fontAsset;
			}
			set
			{
				m_fontAsset = value;
			}
		}

		public virtual Material fontSharedMaterial
		{
			get
			{
				return m_sharedMaterial;
			}
			set
			{
				m_sharedMaterial = value;
			}
		}

		public FontStyles fontStyle
		{
			get
			{
				return m_fontStyle;
			}
			set
			{
				m_fontStyle = value;
			}
		}

		public float fontSize
		{
			get
			{
				return m_fontSize;
			}
			set
			{
				m_fontSize = value;
			}
		}

		public float fontSizeMin
		{
			get
			{
				return m_fontSizeMin;
			}
			set
			{
				m_fontSizeMin = value;
			}
		}

		public float fontSizeMax
		{
			get
			{
				return m_fontSizeMax;
			}
			set
			{
				m_fontSizeMax = value;
			}
		}

		public bool enableAutoSizing
		{
			get
			{
				return m_enableAutoSizing;
			}
			set
			{
				m_enableAutoSizing = value;
			}
		}

		public float characterSpacing
		{
			get
			{
				return m_characterSpacing;
			}
			set
			{
				m_characterSpacing = value;
			}
		}

		public float lineSpacing
		{
			get
			{
				return m_lineSpacing;
			}
			set
			{
				m_lineSpacing = value;
			}
		}

		public float paragraphSpacing
		{
			get
			{
				return m_paragraphSpacing;
			}
			set
			{
				m_paragraphSpacing = value;
			}
		}
	}
}
