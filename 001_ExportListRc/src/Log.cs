/*
 * Formats a message, appends it with a timestamp to FileName when that is set, and passes the bare
 * line to Written subscribers.
 */
using System;
using System.IO;

namespace ARM
{
	public class Log
	{
		public string FileName;

		public event Action<string> Written;

		public void Write(string format, params object[] args)
		{
			var line = string.Format(format, args);
			if (FileName != null)
				File.AppendAllText(FileName, string.Format("{0:dd.MM.yyyy HH:mm:ss} {1}{2}", DateTime.Now, line, Environment.NewLine));
			if (Written != null)
				Written(line);
		}
	}
}
