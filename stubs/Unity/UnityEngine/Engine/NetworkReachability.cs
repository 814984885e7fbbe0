// Stand-in for Unity's NetworkReachability (UnityEngine), written from what the game calls.
namespace UnityEngine
{
	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}
}
