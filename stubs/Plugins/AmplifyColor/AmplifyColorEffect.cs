// Stand-in for Amplify Color's camera effect: keeps its lookup texture, grades nothing.
using UnityEngine;

public class AmplifyColorEffect : MonoBehaviour
{
	public Texture LutTexture;
}
