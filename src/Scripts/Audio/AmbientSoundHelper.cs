/*
 * Each time the object is enabled, disables its AudioSource while the shared audio manager reports
 * sound muted, and otherwise routes the source through the manager's ambient mixer group. With no
 * Root or no manager it changes nothing.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
[DisallowMultipleComponent]
internal class AmbientSoundHelper : MonoBehaviour
{
	private AudioSource m_audioSource;

	private AudioManager m_audioManager
	{
		get
		{
			return (!(Root.Instance != null)) ? null : Root.Instance.AudioManager;
		}
	}

	private void Awake()
	{
		this.m_audioSource = base.GetComponent<AudioSource>();
	}

	private void OnEnable()
	{
		if (this.m_audioManager == null)
		{
			return;
		}
		this.m_audioSource.enabled = !this.m_audioManager.IsSoundMuted();
		if (!this.m_audioManager.IsSoundMuted())
		{
			this.m_audioSource.outputAudioMixerGroup = this.m_audioManager.AmbientSounds;
		}
	}
}
