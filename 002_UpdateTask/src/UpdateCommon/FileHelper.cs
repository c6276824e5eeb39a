/*
 * Deletes a folder recursively, logging any failure instead of throwing it.
 */
using System;
using System.IO;

namespace UpdateCommon
{
	public static class FileHelper
	{
		public static void TryDeleteDirectory(string path)
		{
			try
			{
				Directory.Delete(path, true);
			}
			catch (Exception ex)
			{
				Logger.Error(@"Не удалось удалить папку ""{0}"": {1}", path, ex.Message);
			}
		}
	}
}
