/*
 * Lets animation events start and stop emission on trail renderers held in an inspector list by
 * setting their Emit flag. StartTrail and StopTrail take a string that is read as a list index
 * when it parses as an integer and is otherwise matched against trail names. StartTrailAll and
 * StopTrailAll set the flag on each non-null entry. Bad or missing entries log a warning on this
 * object.
 */
using System.Collections.Generic;
using PigeonCoopToolkit.Effects.Trails;
using UnityEngine;

[AddComponentMenu("")]
[DisallowMultipleComponent]
public class AnimationEventControlTrails : AnimationEventBase
{
	[SerializeField]
	public List<TrailRenderer_Base> m_Trails = new List<TrailRenderer_Base>();

	public void StartTrail(string name)
	{
		this.EnableTrail(name, true);
	}

	public void StopTrail(string name)
	{
		this.EnableTrail(name, false);
	}

	private void EnableTrail(string name, bool isEnabled)
	{
		string eventName = (!isEnabled) ? "StopTrail" : "StartTrail";
		if (!string.IsNullOrEmpty(name))
		{
			int trailIndex;
			if (int.TryParse(name, out trailIndex))
			{
				if (trailIndex >= 0 && trailIndex < this.m_Trails.Count && this.m_Trails[trailIndex] != null)
				{
					this.m_Trails[trailIndex].Emit = isEnabled;
				}
				else
				{
					Debug.LogWarning(base.GetType() + " - " + eventName + ": Trails[" + trailIndex + "] is missing!", base.gameObject);
				}
			}
			else
			{
				// Each trail with the name is switched, and every other or null entry logs its own
				// warning.
				for (int i = 0; i < this.m_Trails.Count; i++)
				{
					if (this.m_Trails[i] != null && name == this.m_Trails[i].name)
					{
						this.m_Trails[i].Emit = isEnabled;
					}
					else
					{
						Debug.LogWarning(base.GetType() + " - " + eventName + ": Trail '" + name + "' is missing!", base.gameObject);
					}
				}
			}
		}
		else
		{
			Debug.LogWarning(base.GetType() + " - " + eventName + ": Parameter string is empty!", base.gameObject);
		}
	}

	public void StartTrailAll()
	{
		for (int i = 0; i < this.m_Trails.Count; i++)
		{
			if (this.m_Trails[i] != null)
			{
				this.m_Trails[i].Emit = true;
			}
			else
			{
				Debug.LogWarning(base.GetType() + " - StartTrailAll: Trails[" + i + "] is missing!", base.gameObject);
			}
		}
	}

	public void StopTrailAll()
	{
		for (int i = 0; i < this.m_Trails.Count; i++)
		{
			if (this.m_Trails[i] != null)
			{
				this.m_Trails[i].Emit = false;
			}
			else
			{
				Debug.LogWarning(base.GetType() + " - StopTrailAll: Trails[" + i + "] is missing!", base.gameObject);
			}
		}
	}
}
