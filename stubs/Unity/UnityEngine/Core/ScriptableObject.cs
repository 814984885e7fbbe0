// Stand-in for Unity's ScriptableObject (UnityEngine): a data asset.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(string className)
		{
			foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(className);
				if (type != null)
				{
					return CreateInstance(type);
				}
			}
			return null;
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
			instance.name = type.Name;
			EngineLoop.InitSerializedFields(instance, null);
			EngineLoop.SendMessage(instance, "Awake");
			EngineLoop.SendMessage(instance, "OnEnable");
			return instance;
		}
	}
}
