using System;

namespace Chimera.Library.Components.Interfaces
{
	public interface ILogger
	{
		void Log(Type sender, string message);

		void Debug(string message);

		void DebugFormat(string format, params object[] args);

		void Warn(Type sender, string message);

		void WarnFormat(string format, params object[] args);

		void Error(string message);

		void Error(Type sender, string message, params object[] args);

		void ErrorFormat(string format, params object[] args);
	}
}
