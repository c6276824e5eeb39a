/*
 * Runs the client update module with the instance arguments and waits for it to finish. A missing
 * module or a non-zero exit code becomes an exception, and success is logged.
 */
using System;
using System.IO;
using UpdateCommon;
using UpdateTask.Properties;

namespace UpdateTask
{
	partial class Program
	{
		static void CallClientUpdate()
		{
			//2. Запуск обновления клиента
			if (!File.Exists(_startModulePath))
				throw new Exception(string.Format(Resources.FileNotFound, _startModulePath));
			ChangeStatus(@"Запуск обновления клиента ""{0}""", _startModulePath);
			using (var process = ProcessHelper.StartProcess(_startModulePath, InstanceArguments()))
			{
				process.WaitForExit();
				if (process.ExitCode != 0)
					throw new Exception(string.Format("Обновление клиента завершилось с кодом {0}", process.ExitCode));
			}
			Logger.Info("Обновление клиента завершено");
		}
	}
}
