// Stand-in for Unity's AudioMixerSnapshot (UnityEngine.Audio), written from what the game calls: mixes nothing.
namespace UnityEngine.Audio
{
	public class AudioMixerSnapshot : Object
	{
		public AudioMixer audioMixer { get; set; }

		public void TransitionTo(float timeToReach)
		{
		}
	}
}
