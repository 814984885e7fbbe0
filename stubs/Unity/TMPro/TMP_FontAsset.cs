// Stand-in for TextMeshPro's TMP_FontAsset (TMPro), written from what the game calls.
using UnityEngine;

namespace TMPro
{
	public class TMP_FontAsset : ScriptableObject
	{
	}
}
