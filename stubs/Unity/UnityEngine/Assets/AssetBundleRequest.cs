// Stand-in for Unity's AssetBundleRequest (UnityEngine), written from what the game calls.
namespace UnityEngine
{
	public class AssetBundleRequest : AsyncOperation
	{
		internal AssetBundleRequest(Object[] assets)
		{
			allAssets = assets;
			SetDone();
		}

		public Object asset { get { return allAssets.Length > 0 ? allAssets[0] : null; } }

		public Object[] allAssets { get; private set; }
	}
}
