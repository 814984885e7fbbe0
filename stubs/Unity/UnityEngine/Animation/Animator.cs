// Stand-in for Unity's Animator (UnityEngine), written from what the game calls: keeps its parameters and follows the states of its controller, one transition a layer each update, a trigger consumed when its transition fires; root motion moves the transform forward at the speed of the state's parameter, nothing else is animated.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		private Dictionary<string, object> m_values = new Dictionary<string, object>();
		private HashSet<string> m_triggers = new HashSet<string>();
		private RuntimeAnimatorController m_controller;
		private string[] m_states = new string[0];
		private float[] m_enteredAt = new float[0];
		private float[] m_firedUpTo = new float[0];
		private float[] m_frozenElapsed = new float[0];
		private float m_speed = 1f;
		private float m_extraTime;

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_controller; }
			set
			{
				m_controller = value;
				int count = value != null ? value.m_layers.Count : 0;
				m_states = new string[count];
				m_enteredAt = new float[count];
				m_firedUpTo = new float[count];
				m_frozenElapsed = new float[count];
				EngineLoop.AddAnimator(this);
				for (int i = 0; i < count; i++)
				{
					Enter(i, value.m_layers[i].DefaultState, 0f);
				}
			}
		}

		public float speed
		{
			get { return m_speed; }
			set
			{
				float[] elapsed = new float[m_states.Length];
				for (int i = 0; i < elapsed.Length; i++)
				{
					elapsed[i] = Elapsed(i);
				}
				m_speed = value;
				for (int i = 0; i < elapsed.Length; i++)
				{
					SetElapsed(i, elapsed[i]);
				}
			}
		}

		public bool applyRootMotion { get; set; }

		public AnimatorUpdateMode updateMode { get; set; }

		public bool isInitialized { get { return isActiveAndEnabled; } }

		public int layerCount { get { return m_states.Length; } }

		public AnimatorControllerParameter[] parameters
		{
			get { return m_controller != null ? m_controller.m_parameters.ToArray() : new AnimatorControllerParameter[0]; }
		}

		private float Now
		{
			get { return (updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time) + m_extraTime; }
		}

		public void SetTrigger(string name)
		{
			m_triggers.Add(name);
		}

		public void ResetTrigger(string name)
		{
			m_triggers.Remove(name);
		}

		public void SetBool(string name, bool value)
		{
			m_values[name] = value;
		}

		public bool GetBool(string name)
		{
			object value;
			return m_values.TryGetValue(name, out value) && value is bool && (bool)value;
		}

		public void SetFloat(string name, float value)
		{
			m_values[name] = value;
		}

		public float GetFloat(string name)
		{
			object value;
			return m_values.TryGetValue(name, out value) && value is float ? (float)value : 0f;
		}

		public void SetInteger(string name, int value)
		{
			m_values[name] = value;
		}

		public int GetInteger(string name)
		{
			object value;
			return m_values.TryGetValue(name, out value) && value is int ? (int)value : 0;
		}

		public int GetLayerIndex(string layerName)
		{
			return m_controller != null ? m_controller.m_layers.FindIndex(l => l.Name == layerName) : -1;
		}

		public bool IsInTransition(int layerIndex)
		{
			return false;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			if (layerIndex < 0 || layerIndex >= m_states.Length)
			{
				return default(AnimatorStateInfo);
			}
			string state = m_states[layerIndex];
			float length = Length(layerIndex, state);
			float elapsed = Elapsed(layerIndex);
			return new AnimatorStateInfo(state, m_controller.m_layers[layerIndex].Name + "." + state, length, length > 0f ? elapsed / length : 1f);
		}

		public void Play(string stateName)
		{
			Play(stateName, -1, 0f);
		}

		public void Play(string stateName, int layer)
		{
			Play(stateName, layer, 0f);
		}

		public void Play(string stateName, int layer, float normalizedTime)
		{
			int dot = stateName.IndexOf('.');
			if (dot >= 0 && layer < 0)
			{
				layer = GetLayerIndex(stateName.Substring(0, dot));
			}
			if (dot >= 0)
			{
				stateName = stateName.Substring(dot + 1);
			}
			layer = layer < 0 ? 0 : layer;
			if (layer < m_states.Length)
			{
				Enter(layer, stateName, normalizedTime);
			}
		}

		public void Update(float deltaTime)
		{
			m_extraTime += deltaTime;
			Advance();
		}

		private void Enter(int layer, string state, float normalizedTime)
		{
			m_states[layer] = state;
			m_firedUpTo[layer] = -1f;
			SetElapsed(layer, normalizedTime * Length(layer, state));
		}

		private float Elapsed(int layer)
		{
			return m_speed != 0f ? (Now - m_enteredAt[layer]) * m_speed : m_frozenElapsed[layer];
		}

		private void SetElapsed(int layer, float elapsed)
		{
			m_frozenElapsed[layer] = elapsed;
			m_enteredAt[layer] = Now - (m_speed != 0f ? elapsed / m_speed : 0f);
		}

		internal void CopyFrom(Animator source)
		{
			m_values = new Dictionary<string, object>(source.m_values);
			m_triggers = new HashSet<string>(source.m_triggers);
			runtimeAnimatorController = source.m_controller;
		}

		internal void Tick()
		{
			for (int layer = 0; layer < m_states.Length; layer++)
			{
				FireEvents(layer);
			}
			Advance();
			for (int layer = 0; layer < m_states.Length; layer++)
			{
				FireEvents(layer);
				MoveRoot(layer);
			}
		}

		private void MoveRoot(int layer)
		{
			string speedParameter;
			if (applyRootMotion && m_controller.m_layers[layer].RootMotions.TryGetValue(m_states[layer], out speedParameter))
			{
				float deltaTime = updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
				transform.position += transform.forward * (Mathf.Max(0f, GetFloat(speedParameter)) * speed * deltaTime);
			}
		}

		private void FireEvents(int layer)
		{
			string state = m_states[layer];
			float length = Length(layer, state);
			float elapsed = Elapsed(layer);
			if (length > 0f && elapsed > length)
			{
				elapsed = length;
			}
			float firedUpTo = m_firedUpTo[layer];
			m_firedUpTo[layer] = elapsed;
			foreach (RuntimeAnimatorController.EventEntry entry in m_controller.m_layers[layer].Events)
			{
				if (entry.State == state && entry.Time > firedUpTo && entry.Time <= elapsed)
				{
					foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
					{
						EngineLoop.SendMessage(behaviour, entry.Function, entry.Parameter);
					}
				}
			}
		}

		private float Length(int layer, string state)
		{
			float length;
			return m_controller.m_layers[layer].StateLengths.TryGetValue(state, out length) ? length : 0f;
		}

		private void Advance()
		{
			for (int layer = 0; layer < m_states.Length; layer++)
			{
				RuntimeAnimatorController.Transition transition = m_controller.m_layers[layer].Transitions.Find(t => CanTake(layer, t));
				if (transition != null)
				{
					if (transition.Condition != null)
					{
						m_triggers.Remove(transition.Condition);
					}
					Enter(layer, transition.To, 0f);
				}
			}
		}

		private bool CanTake(int layer, RuntimeAnimatorController.Transition transition)
		{
			string state = m_states[layer];
			if (transition.From == null ? transition.To == state : transition.From != state)
			{
				return false;
			}
			string condition = transition.Condition;
			if (condition == null)
			{
				return Elapsed(layer) >= Length(layer, state);
			}
			if (condition.StartsWith("!"))
			{
				return !GetBool(condition.Substring(1));
			}
			object value;
			return m_triggers.Contains(condition) || (m_values.TryGetValue(condition, out value) && !value.Equals(false) && !value.Equals(0) && !value.Equals(0f));
		}
	}
}
