// Stand-in for Unity's AudioMixerGroup (UnityEngine.Audio), written from what the game calls.
namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object
	{
		public AudioMixer audioMixer { get; set; } = new AudioMixer();
	}
}
