// Stand-in for Unity's RuntimeAnimatorController (UnityEngine): the layers, states, parameters and transitions, animation events with their parameters and root motion speeds that the start sets up in place of an asset.
using System.Collections.Generic;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
		internal readonly List<Layer> m_layers = new List<Layer>();
		internal readonly List<AnimatorControllerParameter> m_parameters = new List<AnimatorControllerParameter>();

		public void AddParameter(string parameterName, AnimatorControllerParameterType type)
		{
			m_parameters.Add(new AnimatorControllerParameter { name = parameterName, type = type });
		}

		public void AddLayer(string layerName, string defaultState)
		{
			Layer layer = new Layer { Name = layerName, DefaultState = defaultState };
			layer.StateLengths[defaultState] = 0f;
			m_layers.Add(layer);
		}

		public void AddState(string layerName, string stateName, float length)
		{
			FindLayer(layerName).StateLengths[stateName] = length;
		}

		public void AddTransition(string layerName, string fromState, string toState, string condition)
		{
			Layer layer = FindLayer(layerName);
			if (!layer.StateLengths.ContainsKey(toState))
			{
				layer.StateLengths[toState] = 0f;
			}
			layer.Transitions.Add(new Transition { From = fromState, To = toState, Condition = condition });
		}

		public void AddEvent(string layerName, string stateName, float time, string functionName, object parameter = null)
		{
			FindLayer(layerName).Events.Add(new EventEntry { State = stateName, Time = time, Function = functionName, Parameter = parameter });
		}

		public void AddRootMotion(string layerName, string stateName, string speedParameter)
		{
			FindLayer(layerName).RootMotions[stateName] = speedParameter;
		}

		private Layer FindLayer(string layerName)
		{
			return m_layers.Find(l => l.Name == layerName);
		}

		internal class Layer
		{
			public string Name;
			public string DefaultState;
			public readonly Dictionary<string, float> StateLengths = new Dictionary<string, float>();
			public readonly List<Transition> Transitions = new List<Transition>();
			public readonly List<EventEntry> Events = new List<EventEntry>();
			public readonly Dictionary<string, string> RootMotions = new Dictionary<string, string>();
		}

		internal class EventEntry
		{
			public string State;
			public float Time;
			public string Function;
			public object Parameter;
		}

		internal class Transition
		{
			public string From;
			public string To;
			public string Condition;
		}
	}
}
