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
			string[] array = parseString.Split(m_separators, StringSplitOptions.RemoveEmptyEntries);
			if (array.Length > 1)
			{
				string text = array[0];
				string text2 = array[1];
				int num;
				if (int.TryParse(text, out num))
				{
					if (num >= 0 && num < this.m_Animators.Count && this.m_Animators[num] != null)
					{
						switch (type)
						{
							case AnimatorEventType.BoolTrue:
								this.m_Animators[num].SetBool(text2, true);
								break;
							case AnimatorEventType.BoolFalse:
								this.m_Animators[num].SetBool(text2, false);
								break;
							case AnimatorEventType.Trigger:
								this.m_Animators[num].SetTrigger(text2);
								break;
						}
					}
					else
					{
						Debug.LogWarning(base.GetType() + " - Set" + type.ToString() + ": Animators[" + num + "] is missing!", base.gameObject);
					}
				}
				else
				{
					for (int i = 0; i < this.m_Animators.Count; i++)
					{
						if (this.m_Animators[i] != null && this.m_Animators[i].name == text)
						{
							switch (type)
							{
								case AnimatorEventType.BoolTrue:
									this.m_Animators[i].SetBool(text2, true);
									break;
								case AnimatorEventType.BoolFalse:
									this.m_Animators[i].SetBool(text2, false);
									break;
								case AnimatorEventType.Trigger:
									this.m_Animators[i].SetTrigger(text2);
									break;
							}
						}
						else
						{
							Debug.LogWarning(base.GetType() + " - Set" + type.ToString() + ": Animator '" + text + "' is missing!", base.gameObject);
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
