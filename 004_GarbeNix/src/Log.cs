/*
 * Wraps Unity's Debug.LogFormat so every message is written as "GarbeNix: " plus the message,
 * without a stack trace, at Log, Warning or Error level. Some overloads tie the entry to a context
 * object.
 */
using UnityEngine;

namespace GarbeNix
{
	/// <summary>
	/// All log output gets the "GarbeNix: " prefix and omits stack traces.
	/// </summary>
	internal static class Log
	{
		/// <summary>
		/// The message is passed as the format argument, so braces inside it are printed as they
		/// are rather than parsed.
		/// </summary>
		private const string Format = "GarbeNix: {0}";

		public static void Message(Object context, string message)
		{
			Debug.LogFormat(LogType.Log, LogOption.NoStacktrace, context, Format, message);
		}

		public static void Message(string message)
		{
			Debug.LogFormat(LogType.Log, LogOption.NoStacktrace, null, Format, message);
		}

		public static void MessageFormat(string format, params object[] args)
		{
			// string.Format runs first, so a malformed format string throws here before anything
			// is logged.
			Message(string.Format(format, args));
		}

		public static void Message(LogType logType, string message)
		{
			Debug.LogFormat(logType, LogOption.NoStacktrace, null, Format, message);
		}

		public static void Warning(Object context, string message)
		{
			Debug.LogFormat(LogType.Warning, LogOption.NoStacktrace, context, Format, message);
		}

		public static void Warning(string message)
		{
			Debug.LogFormat(LogType.Warning, LogOption.NoStacktrace, null, Format, message);
		}

		public static void WarningFormat(string format, params object[] args)
		{
			Warning(string.Format(format, args));
		}

		public static void Error(Object context, string message)
		{
			Debug.LogFormat(LogType.Error, LogOption.NoStacktrace, context, Format, message);
		}

		public static void Error(string message)
		{
			Debug.LogFormat(LogType.Error, LogOption.NoStacktrace, null, Format, message);
		}

		public static void ErrorFormat(string format, params object[] args)
		{
			Error(string.Format(format, args));
		}
	}
}
