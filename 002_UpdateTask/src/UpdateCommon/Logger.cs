/*
 * A static file logger gives each Info, Error or Verbose line a millisecond timestamp and its
 * level, and appends it to the file set by SetLogFile; until that call, writes are dropped.
 */
using System;
using System.IO;

namespace UpdateCommon
{
	public static class Logger
	{
		static string _logFile;

		public static void SetLogFile(string path)
		{
			// Creating the folder first means the first append cannot fail on a missing directory.
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			_logFile = path;
		}

		public static void Info(string format, params object[] args)
		{
			Write("INFO", format, args);
		}

		public static void Error(string format, params object[] args)
		{
			Write("ERROR", format, args);
		}

		public static void Verbose(string format, params object[] args)
		{
			Write("VERBOSE", format, args);
		}

		static void Write(string level, string format, object[] args)
		{
			if (_logFile != null)
				File.AppendAllText(_logFile, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}",
					DateTime.Now, level, string.Format(format, args), Environment.NewLine));
		}
	}
}
