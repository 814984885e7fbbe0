/*
 * Lets animation events play, pause, stop or clear particle systems kept in an inspector list. The
 * per-system methods pass a name string and an action to HandlePfx, which uses the string as a
 * list index when it parses as an integer and otherwise acts on every system with that name. The
 * All variants go to HandlePfxAll, which applies the action to each non-null entry. Lookups that
 * find nothing log a warning naming the called method.
 */
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
[AddComponentMenu("")]
public class AnimationEventControlParticleSystems : AnimationEventBase
{
	[SerializeField]
	public List<ParticleSystem> m_ParticleSystems = new List<ParticleSystem>();

	/// <summary>
	/// The member names double as the warning prefix; for example, Stop produces "StopPfx" or
	/// "StopPfxAll".
	/// </summary>
	private enum ParticleEventType
	{
		Play,
		Pause,
		Stop,
		Clear,
	}

	public void PlayPfx(string name)
	{
		this.HandlePfx(name, ParticleEventType.Play);
	}

	public void PausePfx(string name)
	{
		this.HandlePfx(name, ParticleEventType.Pause);
	}

	public void StopPfx(string name)
	{
		this.HandlePfx(name, ParticleEventType.Stop);
	}

	public void ClearPfx(string name)
	{
		this.HandlePfx(name, ParticleEventType.Clear);
	}

	private void HandlePfx(string name, ParticleEventType type)
	{
		if (!string.IsNullOrEmpty(name))
		{
			int systemIndex;
			// A numeric string is always taken as an index, so a system whose name is a number is
			// only reachable by position.
			if (int.TryParse(name, out systemIndex))
			{
				if (systemIndex >= 0 && systemIndex < this.m_ParticleSystems.Count && this.m_ParticleSystems[systemIndex] != null)
				{
					switch (type)
					{
						case ParticleEventType.Play:
							this.m_ParticleSystems[systemIndex].Play();
							break;
						case ParticleEventType.Pause:
							this.m_ParticleSystems[systemIndex].Pause();
							break;
						case ParticleEventType.Stop:
							this.m_ParticleSystems[systemIndex].Stop();
							break;
						case ParticleEventType.Clear:
							this.m_ParticleSystems[systemIndex].Clear();
							break;
					}
				}
				else
				{
					Debug.LogWarning(base.GetType() + " - " + type.ToString() + "Pfx: ParticleSystems[" + systemIndex + "] is missing!", base.gameObject);
				}
			}
			else
			{
				// Matches are gathered first, so a single warning is logged, and only when no
				// system has the name; null entries are excluded by the predicate.
				List<ParticleSystem> list = this.m_ParticleSystems.FindAll((ParticleSystem particleSystem) => particleSystem != null && particleSystem.name == name);
				if (list.Count > 0)
				{
					for (int i = 0; i < list.Count; i++)
					{
						if (list[i] != null)
						{
							switch (type)
							{
								case ParticleEventType.Play:
									list[i].Play();
									break;
								case ParticleEventType.Pause:
									list[i].Pause();
									break;
								case ParticleEventType.Stop:
									list[i].Stop();
									break;
								case ParticleEventType.Clear:
									list[i].Clear();
									break;
							}
						}
					}
				}
				else
				{
					Debug.LogWarning(base.GetType() + " - " + type.ToString() + "Pfx: ParticleSystem '" + name + "' is missing!", base.gameObject);
				}
			}
		}
		else
		{
			Debug.LogWarning(base.GetType() + " - " + type.ToString() + "Pfx: Parameter string is empty!", base.gameObject);
		}
	}

	public void PlayPfxAll()
	{
		this.HandlePfxAll(ParticleEventType.Play);
	}

	public void PausePfxAll()
	{
		this.HandlePfxAll(ParticleEventType.Pause);
	}

	public void StopPfxAll()
	{
		this.HandlePfxAll(ParticleEventType.Stop);
	}

	public void ClearPfxAll()
	{
		this.HandlePfxAll(ParticleEventType.Clear);
	}

	private void HandlePfxAll(ParticleEventType type)
	{
		// Each null slot logs its own warning without stopping the loop, so the remaining systems
		// still get the action.
		for (int i = 0; i < this.m_ParticleSystems.Count; i++)
		{
			if (this.m_ParticleSystems[i] != null)
			{
				switch (type)
				{
					case ParticleEventType.Play:
						this.m_ParticleSystems[i].Play();
						break;
					case ParticleEventType.Pause:
						this.m_ParticleSystems[i].Pause();
						break;
					case ParticleEventType.Stop:
						this.m_ParticleSystems[i].Stop();
						break;
					case ParticleEventType.Clear:
						this.m_ParticleSystems[i].Clear();
						break;
				}
			}
			else
			{
				Debug.LogWarning(base.GetType() + " - " + type.ToString() + "PfxAll: m_ParticleSystems[" + i + "] is missing!", base.gameObject);
			}
		}
	}
}
