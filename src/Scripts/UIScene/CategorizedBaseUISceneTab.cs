using UnityEngine;

public abstract class CategorizedBaseUISceneTab : MonoBehaviour
{
	public abstract void Initialize(params object[] additionalArgs);
}
