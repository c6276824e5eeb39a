/*
 * Starts a program directly, not through the shell, with a relative path resolved against the
 * current directory.
 */
using System.Diagnostics;
using System.IO;

namespace UpdateCommon
{
	public static class ProcessHelper
	{
		public static Process StartProcess(string fileName, string arguments)
		{
			return Process.Start(new ProcessStartInfo(Path.GetFullPath(fileName), arguments) { UseShellExecute = false });
		}
	}
}
