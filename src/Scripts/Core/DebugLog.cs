using System;
using UnityEngine;

public static class DebugLog
{
	private static bool s_nativeiOSLogEnabled;

	public static void EnableNativeiOSLog()
	{
		s_nativeiOSLogEnabled = Application.platform == RuntimePlatform.IPhonePlayer;
	}

	public static void Log(string message)
	{
		WriteLog(message, null);
	}

	public static void Log(string tag, string message)
	{
		WriteLog(Format(tag, message), null);
	}

	public static void Log(Type sender, string message, UnityEngine.Object context = null)
	{
		WriteLog(Format(sender != null ? sender.Name : null, message), context);
	}

	public static void Warn(string message)
	{
		WriteWarning(message, null);
	}

	public static void Warn(string tag, string message)
	{
		WriteWarning(Format(tag, message), null);
	}

	public static void Warn(Type sender, string message, UnityEngine.Object context = null)
	{
		WriteWarning(Format(sender != null ? sender.Name : null, message), context);
	}

	public static void Error(string message)
	{
		WriteError(message, null);
	}

	public static void Error(string tag, string message)
	{
		WriteError(Format(tag, message), null);
	}

	public static void Error(Type sender, string message, UnityEngine.Object context = null)
	{
		WriteError(Format(sender != null ? sender.Name : null, message), context);
	}

	private static string Format(string tag, string message)
	{
		return string.IsNullOrEmpty(tag) ? message : "[" + tag + "] " + message;
	}

	private static void WriteLog(string message, UnityEngine.Object context)
	{
		Debug.Log(message, context);
		WriteNative("Log", message);
	}

	private static void WriteWarning(string message, UnityEngine.Object context)
	{
		Debug.LogWarning(message, context);
		WriteNative("Warning", message);
	}

	private static void WriteError(string message, UnityEngine.Object context)
	{
		Debug.LogError(message, context);
		WriteNative("Error", message);
	}

	private static void WriteNative(string level, string message)
	{
		if (s_nativeiOSLogEnabled)
		{
			Console.WriteLine(level + ": " + message);
		}
	}
}
