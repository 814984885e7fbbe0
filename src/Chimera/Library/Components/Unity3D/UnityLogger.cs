using System;
using Chimera.Library.Components.Interfaces;

namespace Chimera.Library.Components.Unity3D
{
	public class UnityLogger : ILogger
	{
		public void Log(Type sender, string message)
		{
			UnityEngine.Debug.Log(Format(sender, message));
		}

		public void Debug(string message)
		{
			UnityEngine.Debug.Log(message);
		}

		public void DebugFormat(string format, params object[] args)
		{
			UnityEngine.Debug.Log(string.Format(format, args));
		}

		public void Warn(Type sender, string message)
		{
			UnityEngine.Debug.LogWarning(Format(sender, message));
		}

		public void WarnFormat(string format, params object[] args)
		{
			UnityEngine.Debug.LogWarning(string.Format(format, args));
		}

		public void Error(string message)
		{
			UnityEngine.Debug.LogError(message);
		}

		public void Error(Type sender, string message, params object[] args)
		{
			UnityEngine.Debug.LogError(Format(sender, args != null && args.Length > 0 ? string.Format(message, args) : message));
		}

		public void ErrorFormat(string format, params object[] args)
		{
			UnityEngine.Debug.LogError(string.Format(format, args));
		}

		private static string Format(Type sender, string message)
		{
			return sender != null ? "[" + sender.Name + "] " + message : message;
		}
	}
}
