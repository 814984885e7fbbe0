// Stand-in for Unity's UI Text (UnityEngine.UI), written from what the game calls.
namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		[SerializeField]
		private string m_Text = string.Empty;

		public virtual string text
		{
			get
			{
				return m_Text;
			}
			set
			{
				m_Text = value ?? string.Empty;
			}
		}
	}
}
