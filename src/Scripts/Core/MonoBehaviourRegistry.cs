using System;
using System.Collections.Generic;
using UnityEngine;

public class MonoBehaviourRegistry : MonoBehaviour
{
	private readonly Dictionary<Type, MonoBehaviour> m_monoBehaviours = new Dictionary<Type, MonoBehaviour>();

	public void AddMonoBehaviour<T>(T monoBehaviour) where T : MonoBehaviour
	{
		m_monoBehaviours[typeof(T)] = monoBehaviour;
	}

	public T GetMonoBehaviour<T>() where T : MonoBehaviour
	{
		MonoBehaviour monoBehaviour;
		if (!m_monoBehaviours.TryGetValue(typeof(T), out monoBehaviour))
		{
			return null;
		}
		if (monoBehaviour == null)
		{
			m_monoBehaviours.Remove(typeof(T));
			return null;
		}
		return (T)monoBehaviour;
	}

	public void RemoveMonoBehaviour<T>() where T : MonoBehaviour
	{
		m_monoBehaviours.Remove(typeof(T));
	}
}
