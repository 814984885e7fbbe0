// Stand-in for Unity's ResourceRequest (UnityEngine), written from what the game calls.
namespace UnityEngine
{
	public class ResourceRequest : AsyncOperation
	{
		internal ResourceRequest(Object asset)
		{
			this.asset = asset;
			SetDone();
		}

		public Object asset { get; private set; }
	}
}
