// Stands in for Unity's Debug: messages go to the console (and to Application.logMessageReceived); drawing does nothing.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		static void Write(LogType type, string message, string stackTrace)
		{
			if (type == LogType.Log)
				Console.Out.WriteLine(message);
			else
				Console.Error.WriteLine(type + ": " + message + (stackTrace.Length > 0 ? Environment.NewLine + stackTrace : ""));
			Application.RaiseLog(message, stackTrace, type);
		}

		public static void Log(object message)
		{
			Debug.Write(LogType.Log, message == null ? "Null" : message.ToString(), "");
		}

		public static void LogWarning(object message)
		{
			// Warnings and plain messages carry no stack trace here; Unity passes one to
			// logMessageReceived by default.
			Debug.Write(LogType.Warning, message == null ? "Null" : message.ToString(), "");
		}

		public static void LogError(object message)
		{
			Debug.Write(LogType.Error, message == null ? "Null" : message.ToString(), Environment.StackTrace);
		}

		public static void LogException(Exception exception)
		{
			Debug.Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
		}

		public static void DrawLine(Vector3 start, Vector3 end)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest)
		{
		}
	}
}
