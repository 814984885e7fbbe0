/*
 * Receives animation events that set bool parameters or fire triggers on animators in an inspector
 * list. Each public method passes a string of the form key.parameter to HandleAnimator, which
 * splits it on dots. A numeric key is treated as a list index and any other key as an animator
 * name, and then the chosen action is applied. Every unusable input logs a warning on this object
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("")]
[DisallowMultipleComponent]
public class AnimationEventControlAnimators : AnimationEventBase
{
	[SerializeField]
	public List<Animator> m_Animators = new List<Animator>();

	private string[] m_separators = new string[]{"."};
	private enum AnimatorEventType
	{
		BoolTrue,
		BoolFalse,
		Trigger,
	}

	public void SetBoolTrue(string parseString)
	{
		this.HandleAnimator(parseString, AnimatorEventType.BoolTrue);
	}

	public void SetBoolFalse(string parseString)
	{
		this.HandleAnimator(parseString, AnimatorEventType.BoolFalse);
	}

	public void SetTrigger(string parseString)
	{
		this.HandleAnimator(parseString, AnimatorEventType.Trigger);
	}

	private void HandleAnimator(string parseString, AnimatorEventType type)
	{
		if (!string.IsNullOrEmpty(parseString))
		{
			// Empty pieces are dropped and only the first two are used: "0..Run" gives key "0" and
			// parameter "Run", and "Door.Open.x" ignores "x". A string with no dot yields one part
			// and is reported as unparseable.
			string[] parts = parseString.Split(m_separators, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length > 1)
			{
				string animatorKey = parts[0];
				string parameterName = parts[1];
				int animatorIndex;
				// A key that parses as an integer is always treated as an index, so an animator
				// whose name is a number can only be reached by position.
				if (int.TryParse(animatorKey, out animatorIndex))
				{
					if (animatorIndex >= 0 && animatorIndex < this.m_Animators.Count && this.m_Animators[animatorIndex] != null)
					{
						switch (type)
						{
							case AnimatorEventType.BoolTrue:
								this.m_Animators[animatorIndex].SetBool(parameterName, true);
								break;
							case AnimatorEventType.BoolFalse:
								this.m_Animators[animatorIndex].SetBool(parameterName, false);
								break;
							case AnimatorEventType.Trigger:
								this.m_Animators[animatorIndex].SetTrigger(parameterName);
								break;
						}
					}
					else
					{
						Debug.LogWarning(base.GetType() + " - Set" + type.ToString() + ": Animators[" + animatorIndex + "] is missing!", base.gameObject);
					}
				}
				else
				{
					// Every animator with a matching name gets the action, and a warning is logged
					// for each list entry that is null or named differently.
					for (int i = 0; i < this.m_Animators.Count; i++)
					{
						if (this.m_Animators[i] != null && this.m_Animators[i].name == animatorKey)
						{
							switch (type)
							{
								case AnimatorEventType.BoolTrue:
									this.m_Animators[i].SetBool(parameterName, true);
									break;
								case AnimatorEventType.BoolFalse:
									this.m_Animators[i].SetBool(parameterName, false);
									break;
								case AnimatorEventType.Trigger:
									this.m_Animators[i].SetTrigger(parameterName);
									break;
							}
						}
						else
						{
							Debug.LogWarning(base.GetType() + " - Set" + type.ToString() + ": Animator '" + animatorKey + "' is missing!", base.gameObject);
						}
					}
				}
			}
			else
			{
				Debug.LogWarning(base.GetType() + " - Set" + type.ToString() + ": Parameter string '" + parseString + "' can not be parsed!", base.gameObject);
			}
		}
		else
		{
			Debug.LogWarning(base.GetType() + " - Set" + type.ToString() + ": Parameter string is empty!", base.gameObject);
		}
	}
}
