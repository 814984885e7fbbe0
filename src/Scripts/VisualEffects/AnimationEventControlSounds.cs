/*
 * Lets animation events play sounds through the shared audio manager, using the names of
 * GameObjects in an inspector list as audio asset names. Both public methods go through
 * PlaySfxFromList, which resolves a string to a list entry by index or by name. The Global variant
 * calls PlayFromAsset with the name only, while the other also passes this object.
 */
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
[AddComponentMenu("")]
public class AnimationEventControlSounds : AnimationEventBase
{
	private AudioManager m_audioManager;

	[SerializeField]
	public List<GameObject> m_AudioAssets = new List<GameObject>();

	/// <summary>
	/// The manager is cached once here; if Root is absent at Awake, it stays null and every later
	/// play request returns silently.
	/// </summary>
	private void Awake()
	{
		if (Root.Instance != null)
		{
			this.m_audioManager = Root.Instance.AudioManager;
		}
	}

	public void PlayMappedSfx(string name)
	{
		this.PlaySfxFromList(name, false);
	}

	public void PlayMappedSfxGlobal(string name)
	{
		this.PlaySfxFromList(name, true);
	}

	private void PlaySfxFromList(string name, bool playGlobal)
	{
		// This check comes before input validation, so with no manager even empty or unknown names
		// log nothing.
		if (this.m_audioManager == null)
		{
			return;
		}
		string eventName = (!playGlobal) ? "PlayMappedSfx" : "PlayMappedSfxGlobal";
		if (!string.IsNullOrEmpty(name))
		{
			int assetIndex;
			if (int.TryParse(name, out assetIndex))
			{
				if (assetIndex >= 0 && assetIndex < this.m_AudioAssets.Count && this.m_AudioAssets[assetIndex] != null)
				{
					if (playGlobal)
					{
						this.m_audioManager.PlayFromAsset(this.m_AudioAssets[assetIndex].name);
					}
					else
					{
						this.m_audioManager.PlayFromAsset(this.m_AudioAssets[assetIndex].name, base.gameObject);
					}
				}
				else
				{
					DebugLog.Warn(base.GetType(), eventName + ": AudioAssets[" + assetIndex + "] is missing!", base.gameObject);
				}
			}
			else
			{
				// Every entry with a matching name is played, and each other or null entry logs a
				// warning.
				for (int i = 0; i < this.m_AudioAssets.Count; i++)
				{
					if (this.m_AudioAssets[i] != null && this.m_AudioAssets[i].name == name)
					{
						if (playGlobal)
						{
							this.m_audioManager.PlayFromAsset(this.m_AudioAssets[i].name);
						}
						else
						{
							this.m_audioManager.PlayFromAsset(this.m_AudioAssets[i].name, base.gameObject);
						}
					}
					else
					{
						DebugLog.Warn(base.GetType(), eventName + ": AudioAsset '" + name + "' is missing!", base.gameObject);
					}
				}
			}
		}
		else
		{
			DebugLog.Warn(base.GetType(), eventName + ": Parameter string is empty!", base.gameObject);
		}
	}
}
