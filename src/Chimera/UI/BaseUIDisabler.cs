using UnityEngine;

namespace Chimera.UI
{
	public class BaseUIDisabler : MonoBehaviour
	{
		public virtual void EnableUI(bool enable)
		{
			gameObject.SetActive(enable);
		}
	}
}
