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
			using (var process = ProcessHelper.StartProcess(_startModulePath,
				string.Format(@"-instance {0} -workdir ""{1}""", _instance, _workDir) +
				(string.IsNullOrEmpty(_pipeName) ? "" : string.Format(@" -pipe ""{0}""", _pipeName))))
			{
				process.WaitForExit();
				if (process.ExitCode != 0)
					throw new Exception(string.Format("Обновление клиента завершилось с кодом {0}", process.ExitCode));
			}
			Logger.Info("Обновление клиента завершено");
		}
	}
}
