/*
 * Runs a two-phase update for one instance. The first run copies its own files into a work
 * directory, starts that copy with -restarted and the instance arguments, and exits. The copy
 * reads the instance's database settings from the registry and downloads the update modules, which
 * are stored as binary parts, into a Download folder. It then calls CallClientUpdate and deletes
 * the folder. Static fields carry the parsed arguments and settings between these steps, so
 * LoadCmdParams must run before Execute, and ReadSettings before Download.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using Eos.Setup.Common.DataBase.Common;
using Microsoft.Win32;
using UpdateCommon;
using UpdateTask.Properties;

namespace UpdateTask
{
	partial class Program
	{
		static bool _restarted;

		static bool _showHelp;

		static bool _pauseOnExit;

		static string _pipeName = "";

		static string _workDir = "";

		static string _instance = "";

		static PipeClient _pipeClient;

		/// <summary>
		/// ReadSettings fills these from the registry, and Download uses them to pick the provider,
		/// the server and the schema owner.
		/// </summary>
		static string _dbProvider = "", _dbServer = "", _dbOwner = "";

		/// <summary>
		/// Set to the file of the module with the lowest ISN_SW_LIST.
		/// </summary>
		static string _startModulePath = "";

		/// <summary>
		/// Looked up by instance name when connecting; an instance that is not in the map gets the
		/// password "-Unknown-".
		/// </summary>
		static readonly Dictionary<string, string> NullUserPassword = new Dictionary<string, string>
			{
				{"Delo", "<delo-password>"},
				{"Archive", "<archive-password>"}
			};

		/// <summary>
		/// Returns -1 after showing usage, 0 on success and 1 after printing any error. With -pause
		/// it waits for a key in every case.
		/// </summary>
		static int Main(string[] args)
		{
			try
			{
				LoadCmdParams(args);
				if (_showHelp)
				{
					Console.WriteLine(Resources.Usages);
					return -1;
				}

				Execute();
				return 0;
			}
			catch (Exception ex)
			{
				Console.WriteLine(Resources.ProgramError, ex.Message);
				return 1;
			}
			finally
			{
				if (_pauseOnExit)
					Console.ReadKey();
			}
		}

		/// <summary>
		/// A switch starting with '-' becomes the pending key, and the next plain argument is its
		/// value. For example, "-instance X -pause" sets _instance to "X", then sets the key to
		/// "pause".
		/// </summary>
		static void LoadCmdParams(string[] args)
		{
			var key = "";
			if (args == null)
				return;
			foreach (var arg in args)
			{
				string argKey;
				if (arg[0] == '-' || arg[0] == '/' && Path.DirectorySeparatorChar == '\\')
				{
					key = "";
					argKey = arg.ToLower().Substring(1);
				}
				else
					argKey = "";
				// A plain argument with no switch before it shows the help.
				if (key == "" && argKey == "")
				{
					_showHelp = true;
				}
				if (argKey == "restarted")
					_restarted = true;
				if (argKey == "pause")
					_pauseOnExit = true;
				if (argKey == "help" || argKey == "?")
					_showHelp = true;
				if (key == "instance")
					_instance = arg;
				if (key == "pipe")
					_pipeName = arg;
				// Creates the directory and moves the log at once, so -restarted must come before
				// -workdir for the ".Restarted" log name.
				if (key == "workdir")
				{
					SetWorkDir(arg);
				}
				// The key is not cleared after a value, so a second plain argument overwrites the
				// first.
				if (!string.IsNullOrEmpty(argKey))
					key = argKey;
			}
		}

		static void Execute()
		{
			if (_instance == "")
				throw new Exception("Не указано имя экземпляра");
			try
			{
				if (string.IsNullOrEmpty(_workDir))
				{
					// The folder name holds the current time down to ten-thousandths of a second.
					var workDir = Path.Combine(Path.GetTempPath(), "EOS", "ClientUpdate", DateTime.Now.ToString("yyyyMMdd_HHmmss_ffff"));
					SetWorkDir(workDir);
				}

				Logger.Info("restarted: {0}", _restarted);
				Logger.Info("instance: {0}", _instance);
				Logger.Info("pipeName: {0}", _pipeName);
				Logger.Info("pauseOnExit: {0}", _pauseOnExit);

				// The update always runs from the copy in the work directory, never from the
				// program's own folder.
				if (!_restarted)
				{
					//1. Перезапуск программы
					RestartTaskApplication();
					return;
				}
				if (string.IsNullOrEmpty(_pipeName))
				{
					Update();
				}
				else
				{
					int pipeClientTimeout;
					// A missing or non-numeric PipeClientTimeout falls back to 1.
					if (!int.TryParse(ConfigurationManager.AppSettings["PipeClientTimeout"], out pipeClientTimeout))
						pipeClientTimeout = 1;
					_pipeClient = new PipeClient(_pipeName, pipeClientTimeout);
					_pipeClient.Do(Update);
				}
			}
			catch (Exception ex)
			{
				Logger.Error(Resources.ProgramError, ex.Message);
				throw;
			}
		}

		static void RestartTaskApplication()
		{
			Logger.Info("RestartTaskApplication");
			var folderPath = Path.Combine(_workDir, "UpdateTask");
			Directory.CreateDirectory(folderPath);
			foreach (var sourceFileName in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
			{
				var destFileName = Path.Combine(folderPath, Path.GetFileName(sourceFileName));
				// Only top-level files are copied, and File.Copy throws if the target already
				// exists, for example in a reused work directory.
				File.Copy(sourceFileName, destFileName);
			}
			ProcessHelper.StartProcess(Path.Combine(folderPath, Path.GetFileName(Assembly.GetEntryAssembly().Location)),
				"-restarted " + InstanceArguments() +
				(_pauseOnExit ? " -pause" : "")
			);
		}

		//Аргументы экземпляра для перезапущенной программы и для обновления клиента
		static string InstanceArguments()
		{
			return string.Format(@"-instance {0} -workdir ""{1}""", _instance, _workDir) +
				(string.IsNullOrEmpty(_pipeName) ? "" : string.Format(@" -pipe ""{0}""", _pipeName));
		}

		static void Update()
		{
			Logger.Info("Update");
			ReadSettings();
			var downloadDir = Path.Combine(_workDir, "Download");
			try
			{
				Download(downloadDir);

				CallClientUpdate();
			}
			finally
			{
				// Runs whether the download or the client update succeeded or threw.
				FileHelper.TryDeleteDirectory(downloadDir);
			}
		}

		static void SetWorkDir(string value)
		{
			//Директория для загрузки свежих файлов приложения из базы обновлений
			_workDir = value;
			Console.WriteLine("work dir: " + _workDir);
			Directory.CreateDirectory(_workDir);
			Logger.SetLogFile(Path.Combine(value, @"LOG\UpdateTask" + (_restarted ? ".Restarted" : "") + ".log"));
		}

		static void ReadSettings()
		{
			// Throws if the instance has no key; missing values become null.
			var instanceKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\EOS\Update\" + _instance,
				RegistryKeyPermissionCheck.ReadSubTree);
			if (instanceKey == null)
				throw new Exception("instanceKey not found.");
			_dbProvider = instanceKey.GetValue("DbProvider") as string;
			_dbServer = instanceKey.GetValue("DbServer") as string;
			_dbOwner = instanceKey.GetValue("DbOwner") as string;
			instanceKey.Close();
		}

		static void Download(string saveDir)
		{
			ChangeStatus(@"UpdateTask is logged in '{0}'", _workDir);
			ChangeStatus("Загрузка ресурсов обновления");
			Logger.Info("dbProviderName: {0}; dbServerName: {1}; dbOwner:{2}",
				_dbProvider, _dbServer,
				_dbOwner);
			Directory.CreateDirectory(saveDir);

			Logger.Info("Подключение к БД");
			var factory = DbServerFactories.GetFactory(_dbProvider);
			var server = factory.CreateServer(Logger.Verbose);
			server.Name = _dbServer;
			// The login name is the owner followed by "_0".
			server.User = new DbUser(_dbOwner + "_0",
				NullUserPassword.ContainsKey(_instance)
					? NullUserPassword[_instance]
					: "-Unknown-");

			var dicIsnSwFileName = new Dictionary<int, string>(); //ISN-Имя файла загрузочного модуля
			using (var cn = server.CreateConnection())
			using (var cmd = cn.CreateCommand())
			{
				cmd.CommandTimeout = 3000;
				cn.Open();
				// Oracle only: sets the session schema so unqualified table names resolve to the
				// owner's tables.
				if (factory.ProviderName == @"System.Data.OracleClient")
				{
					cmd.CommandText = "ALTER SESSION SET CURRENT_SCHEMA=" + _dbOwner;
					cmd.ExecuteNonQuery();
				}
				Logger.Info("Получение списка модулей");
				cmd.CommandText =
					"SELECT sl.ISN_SW_LIST, sl.SW_FILENAME " +
					"FROM SW_LIST sl " +
					"INNER JOIN SW_USE su ON sl.ISN_SW_LIST = su.ISN_SW_LIST " +
					"INNER JOIN SOFTWARE sw ON su.ISN_SOFTWARE = sw.ISN_SOFTWARE " +
					"WHERE sw.STAMP_BASE='update' " +
					"ORDER BY ISN_SW_LIST"
					;

				// A duplicate ISN makes Add throw, and an empty result makes First() below throw
				// before any file is written.
				using (var dr = cmd.ExecuteReader(System.Data.CommandBehavior.SequentialAccess))
					while (dr.Read())
						dicIsnSwFileName.Add(dr.GetInt32(0), dr.GetValue(1) as string);
				_startModulePath = Path.Combine(saveDir, dicIsnSwFileName.First().Value);
				foreach (var swList in dicIsnSwFileName)
				{
					Logger.Info(@"Загрузка модуля ""{0}""", swList);
					using (var fs = new FileStream(Path.Combine(saveDir, swList.Value), System.IO.FileMode.Create))
					{
						cmd.CommandText = string.Format(
							"SELECT PART_CONTENTS FROM SW_MODULES WHERE ISN_SW_LIST='{0}' ORDER BY PART_NUMBER",
							swList.Key);
						// Parts are appended in PART_NUMBER order. Each part is read in 4096-byte
						// chunks until a read comes back short: 10000 bytes give 4096, 4096 and
						// 1808, and exactly 8192 bytes need a last read of 0.
						using (var dr = cmd.ExecuteReader(System.Data.CommandBehavior.SequentialAccess))
							while (dr.Read())
							{
								var buffer = new byte[4096];
								long offset = 0, byteRead;
								do
								{
									byteRead = dr.GetBytes(0, offset, buffer,
										0, buffer.Length);
									fs.Write(buffer, 0, (int) byteRead);
									offset += byteRead;
								} while (byteRead == buffer.Length);
							}
					}
					Logger.Info(@"Загрузка модуля ""{0}"" завершена", swList);
				}
			}

			Logger.Info("Загрузка ресурсов обновления завершена");
		}

		/// <summary>
		/// The status goes to the pipe when one is connected, and always to the console and the
		/// verbose log.
		/// </summary>
		static void ChangeStatus(string format, params object[] args)
		{
			if (_pipeClient != null)
			{
				_pipeClient.Write(format, args);
			}
			Console.WriteLine(format, args);
			Logger.Verbose("ChangeStatus: " + format, args);
		}
	}
}
