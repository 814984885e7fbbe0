// Stand-in for TextMeshPro's TextMeshProUGUI (TMPro), written from what the game calls.
namespace TMPro
{
	public class TextMeshProUGUI : TMP_Text
	{
	}
}
