// Stand-in for Unity's UIBehaviour (UnityEngine.EventSystems), written from what the game calls.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake()
		{
		}

		protected virtual void OnEnable()
		{
		}

		protected virtual void OnDisable()
		{
		}

		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}

		protected virtual void OnCanvasGroupChanged()
		{
		}

		protected virtual void OnDidApplyAnimationProperties()
		{
		}

		internal void NotifyCanvasGroupChanged()
		{
			OnCanvasGroupChanged();
		}
	}
}
