// Stand-in for Unity's AudioSource (UnityEngine), written from what the game calls: keeps its values and plays for the clip's length, silently.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		private bool m_playing;
		private float m_startedAt;

		public AudioClip clip { get; set; }

		public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

		public float volume { get; set; } = 1f;

		public bool mute { get; set; }

		public bool loop { get; set; }

		public float spatialBlend { get; set; }

		public bool isPlaying
		{
			get { return m_playing && clip != null && (loop || Time.unscaledTime - m_startedAt < clip.length); }
		}

		public void Play()
		{
			m_playing = clip != null;
			m_startedAt = Time.unscaledTime;
		}

		public void Pause()
		{
			m_playing = false;
		}

		public void Stop()
		{
			m_playing = false;
		}
	}
}
