/*
 * Process-wide logger. Each message is checked against the LogFilter flags and prefixed with its
 * type, and optionally with the thread and time. It is then sent to the console, an in-memory list
 * and a file, as the settings allow. All settings live in one static LoggerSettings, so a change
 * affects every caller at once. With the defaults nothing is written anywhere: console and memory
 * output are off and no file path is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Daldevel.Rpc.Utils
{
	public static class Logger
	{
		private static readonly object logLock = new object();
		private static readonly List<string> logs = new List<string>();

		public static LoggerSettings Settings { get; } = new LoggerSettings();

		/// <summary>
		/// LogFilter is a flags value, so enabling one type leaves the others as they were.
		/// </summary>
		public static void EnableLogType(LogType logType)
			=> Settings.LogFilter |= logType;

		/// <summary>
		/// Clears the file at Settings.LogFilePath
		/// </summary>
		public static void ClearLogFile()
		{
			if (!string.IsNullOrWhiteSpace(Settings.LogFilePath))
			{
				try
				{
					// Deletes the file outright; the next file write recreates it through
					// AppendAllLines.
					File.Delete(Settings.LogFilePath);
				}
				catch (Exception e)
				{
					Console.WriteLine("Failed to log to file " + Settings.LogFilePath + ", " + e.Message);
				}
			}
		}

		public static void DisableLogType(LogType logType)
			=> Settings.LogFilter &= ~logType;

		private static void Log(string message, LogType logType)
		{
			// HasFlag needs every bit of logType to be set in the filter.
			if (Settings.LogFilter.HasFlag(logType))
			{
				// The lock keeps the three outputs in the same order across threads and guards the
				// shared logs list.
				lock (logLock)
				{
					string logMessage = $"[{logType}]";

					// A full prefix looks like [Error][Worker(7)] [time] message; the type tag has
					// no trailing space.
					if (Settings.LogThread)
						logMessage += $"[{Thread.CurrentThread.Name ?? "Unnamed thread"}({Thread.CurrentThread.ManagedThreadId})] ";

					if (Settings.LogTime)
						logMessage += $"[{DateTime.Now}] ";

					logMessage += message;

					LogToConsole(logMessage);
					LogToMemory(logMessage);
					LogToFile(logMessage);
				}
			}
		}

		public static void Message(string message) => Log(message, LogType.Message);
		public static void Debug(string message) => Log(message, LogType.Debug);
		public static void Trace(string message) => Log(message, LogType.Trace);
		public static void Warning(string message) => Log(message, LogType.Warning);
		public static void Error(string message) => Log(message, LogType.Error);
		public static void Fatal(string message) => Log(message, LogType.Fatal);

		/// <summary>
		/// Log an exception message and stacktrace
		/// </summary>
		/// <param name="ex">The exception to log</param>
		/// <param name="recursive">Whether to log the inner exceptions of the exception as well</param>
		public static void Exception(Exception ex, bool recursive = true)
		{
			// All exception text is logged at Error level through Log(object).
			Log(ex.Message);
			Log(ex.StackTrace);

			if (recursive)
			{
				// Each InnerException of an AggregateException is logged recursively; otherwise
				// the chain of single InnerExceptions is followed.
				if (ex is AggregateException)
				{
					Log("InnerExceptions :");

					foreach (Exception inner in (ex as AggregateException).InnerExceptions)
						Exception(inner);
				}
				else if (ex.InnerException != null)
				{
					Log("InnerException :");

					Exception(ex.InnerException);
				}
			}
		}

		private static void Log(object obj) => Log(obj?.ToString(), LogType.Error);

		private static void LogToConsole(string message)
		{
			if (Settings.LogToConsole)
				Console.WriteLine(message);
		}

		private static void LogToMemory(string message)
		{
			if (Settings.LogToMemory)
				logs.Add(message);
		}

		private static void LogToFile(string message)
		{
			if (!string.IsNullOrWhiteSpace(Settings.LogFilePath))
			{
				try
				{
					// Opens and closes the file for every message; a failed write is reported on
					// the console instead of throwing.
					File.AppendAllLines(Settings.LogFilePath, new[] { message });
				}
				catch (Exception e)
				{
					Console.WriteLine("Failed to log to file " + Settings.LogFilePath + ", " + e.Message);
				}
			}
		}

		public static string CreateFileNameWithTime(string prefix = "", string suffix = ".log")
		{
			DateTime now = DateTime.Now;
			// Fields are not zero-padded: prefix run- at 14:05:09.123 gives run-14-5-9-123.log.
			return prefix + $"{now.Hour}-{now.Minute}-{now.Second}-{now.Millisecond}" + suffix;
		}

		/// <summary>
		/// Prints the logs kept in memory to the Console.
		/// </summary>
		public static void PrintLogsToConsole()
		{
			// Only messages logged while LogToMemory was on are present.
			foreach (string log in logs) Console.WriteLine(log);
		}

		public class LoggerSettings
		{
			public bool LogToConsole { get; set; }

			public bool LogToMemory { get; set; }

			public string LogFilePath { get; set; }

			/// <summary>
			/// Defaults to All, so every type passes until one is disabled.
			/// </summary>
			public LogType LogFilter { get; set; } = LogType.All;

			/// <summary>
			/// Log the time of the message
			/// </summary>
			public bool LogTime { get; set; } = true;

			/// <summary>
			/// Log the current thread name and Id
			/// </summary>
			public bool LogThread { get; set; } = true;
		}
	}
}
