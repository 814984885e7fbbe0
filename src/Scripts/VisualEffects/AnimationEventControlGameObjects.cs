/*
 * Lets animation events switch on, switch off or destroy GameObjects from an inspector list.
 * Activate, Deactivate and Destroy take a string that is read as a list index when it parses as an
 * integer and is otherwise matched against object names. ActivateAll and DeactivateAll walk the
 * whole list. Null entries and failed lookups log a warning on this object rather than throwing.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("")]
[DisallowMultipleComponent]
public class AnimationEventControlGameObjects : AnimationEventBase
{
	[SerializeField]
	public List<GameObject> m_GameObjects = new List<GameObject>();

	public void Activate(string name)
	{
		this.EnableGameObject(name, true);
	}

	public void Deactivate(string name)
	{
		this.EnableGameObject(name, false);
	}

	private void EnableGameObject(string name, bool isEnabled)
	{
		// Used only to label warnings with the public method that was called.
		string eventName = (!isEnabled) ? "Deactivate" : "Activate";
		if (!string.IsNullOrEmpty(name))
		{
			int objectIndex;
			if (int.TryParse(name, out objectIndex))
			{
				if (objectIndex >= 0 && objectIndex < this.m_GameObjects.Count && this.m_GameObjects[objectIndex] != null)
				{
					this.m_GameObjects[objectIndex].SetActive(isEnabled);
				}
				else
				{
					Debug.LogWarning(base.GetType() + " - " + eventName + ": GameObjects[" + objectIndex + "] is missing!", base.gameObject);
				}
			}
			else
			{
				// All objects carrying the name are switched, and each null or differently named
				// entry logs its own warning, so a successful match can still be accompanied by
				// warnings.
				for (int i = 0; i < this.m_GameObjects.Count; i++)
				{
					if (this.m_GameObjects[i] != null && this.m_GameObjects[i].name == name)
					{
						this.m_GameObjects[i].SetActive(isEnabled);
					}
					else
					{
						Debug.LogWarning(base.GetType() + " - " + eventName + ": GameObject '" + name + "' is missing!", base.gameObject);
					}
				}
			}
		}
		else
		{
			Debug.LogWarning(base.GetType() + " - " + eventName + ": Parameter string is empty!", base.gameObject);
		}
	}

	public void ActivateAll()
	{
		for (int i = 0; i < this.m_GameObjects.Count; i++)
		{
			if (this.m_GameObjects[i] != null)
			{
				this.m_GameObjects[i].SetActive(true);
			}
			else
			{
				Debug.LogWarning(base.GetType() + " - ActivateAll: GameObjects[" + i + "] is missing!", base.gameObject);
			}
		}
	}

	public void DeactivateAll()
	{
		for (int i = 0; i < this.m_GameObjects.Count; i++)
		{
			if (this.m_GameObjects[i] != null)
			{
				this.m_GameObjects[i].SetActive(false);
			}
			else
			{
				Debug.LogWarning(base.GetType() + " - DeactiveAll: GameObjects[" + i + "] is missing!", base.gameObject);
			}
		}
	}

	public void Destroy(string name)
	{
		if (!string.IsNullOrEmpty(name))
		{
			int objectIndex;
			if (int.TryParse(name, out objectIndex))
			{
				if (objectIndex >= 0 && objectIndex < this.m_GameObjects.Count && this.m_GameObjects[objectIndex] != null)
				{
					// Unity destroys the object at the end of the frame. Afterwards its list slot
					// compares equal to null, so later calls for that index or name log a missing
					// warning.
					UnityEngine.Object.Destroy(this.m_GameObjects[objectIndex]);
				}
				else
				{
					Debug.LogWarning(base.GetType() + " - Destroy: GameObjects[" + objectIndex + "] is missing!", base.gameObject);
				}
			}
			else
			{
				for (int i = 0; i < this.m_GameObjects.Count; i++)
				{
					if (this.m_GameObjects[i] != null && this.m_GameObjects[i].name == name)
					{
						UnityEngine.Object.Destroy(this.m_GameObjects[i]);
					}
					else
					{
						Debug.LogWarning(base.GetType() + " - Destroy: GameObject '" + name + "' is missing!", base.gameObject);
					}
				}
			}
		}
		else
		{
			Debug.LogWarning(base.GetType() + " - Destroy: Parameter string is empty!", base.gameObject);
		}
	}
}
