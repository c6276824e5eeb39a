/*
 * Runs the built UpdateTask.exe as a child process and checks its exit codes, console output, logs
 * and side effects. MONO_REGISTRY_PATH sends Mono's registry to a temp folder, where Setup writes
 * an instance key for Delo. Setup also compiles a fake client update module and loads it, split in
 * two, into the module tables of a local PostgreSQL database.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.CSharp;
using Npgsql;
using Xunit;

namespace Tests
{
	public class UpdateTaskTests
	{
		static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

		/// <summary>
		/// All output is read before the wait, so a full output pipe cannot block the child.
		/// </summary>
		static int Run(string args, out string output)
		{
			var info = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateTask.exe"), args)
				{ UseShellExecute = false, RedirectStandardOutput = true };
			info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "registry");
			using (var process = Process.Start(info))
			{
				output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return process.ExitCode;
			}
		}

		// Ключ экземпляра Delo, модуль обновления клиента из двух частей (пишет свои аргументы и файлы рядом в trace.txt
		// и выходит с кодом exitCode), второй модуль того же ПО и модуль другого ПО; возвращает рабочую папку
		static string Setup(int exitCode = 0)
		{
			// Mono keeps each registry key as a folder holding values.xml, so this folder is the
			// instance key.
			var key = Directory.CreateDirectory(Path.Combine(Dir, "registry/LocalMachine/software/eos/update/delo")).FullName;
			File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name='DbProvider' type='string'>Npgsql</value>" +
				"<value name='DbServer' type='string'>localhost</value><value name='DbOwner' type='string'>delo</value></values>");
			var module = Path.Combine(Dir, "ClientUpdate.exe");
			// The trace format is the arguments joined by spaces, then "|", then the module
			// folder's file paths joined by commas.
			var compiled = new CSharpCodeProvider().CompileAssemblyFromSource(
				new CompilerParameters { GenerateExecutable = true, OutputAssembly = module },
				@"class M { static int Main(string[] a) { System.IO.File.WriteAllText(@""" + Path.Combine(Dir, "trace.txt") +
				@""", string.Join("" "", a) + ""|"" + string.Join("","", System.IO.Directory.GetFiles(System.AppDomain.CurrentDomain.BaseDirectory))); return " + exitCode + "; } }");
			Assert.Empty(compiled.Errors);
			var bytes = File.ReadAllBytes(module);
			using (var cn = new NpgsqlConnection("Host=localhost;Username=delo_0;Password=<delo-password>"))
			using (var cmd = new NpgsqlCommand("TRUNCATE SW_MODULES, SW_USE, SW_LIST, SOFTWARE;" +
				"INSERT INTO SOFTWARE VALUES (1, 'update'), (2, 'other');" +
				"INSERT INTO SW_LIST VALUES (1, 'ClientUpdate.exe'), (2, 'data.bin'), (3, 'other.bin');" +
				"INSERT INTO SW_USE VALUES (1, 1), (1, 2), (2, 3);" +
				"INSERT INTO SW_MODULES VALUES (1, 2, @second), (1, 1, @first), (2, 1, @first), (3, 1, @first)", cn))
			{
				cmd.Parameters.AddWithValue("first", bytes.Take(bytes.Length / 2).ToArray());
				cmd.Parameters.AddWithValue("second", bytes.Skip(bytes.Length / 2).ToArray());
				cn.Open();
				cmd.ExecuteNonQuery();
			}
			// Each call returns a fresh work folder name under Dir without creating the folder.
			return Path.Combine(Dir, Path.GetRandomFileName());
		}

		[Theory]
		[InlineData("-help")]
		[InlineData("Delo")]
		public void HelpPrintsUsages(string args)
		{
			string output;
			// The child's -1 exit status is seen here as 255, its low byte (-1 & 0xFF = 255);
			// "Delo" without options also prints the usage.
			Assert.Equal(255, Run(args, out output)); // -1
			Assert.StartsWith("UpdateTask -workdir", output);
		}

		[Fact]
		public void NoInstanceIsError()
		{
			string output;
			Assert.Equal(1, Run("-workdir " + Dir, out output));
			Assert.Contains("Ошибка: Не указано имя экземпляра", output);
		}

		[Fact]
		public void FirstStartRestartsCopyInWorkDir()
		{
			var work = Path.Combine(Dir, "first");
			string output;
			// An unknown instance still gives exit code 0 here: the work folder receives a copy of
			// UpdateTask.exe, and the instance error appears in the output and in the restarted
			// log.
			Assert.Equal(0, Run("-instance Unknown -workdir " + work, out output));
			Assert.True(File.Exists(Path.Combine(work, "UpdateTask", "UpdateTask.exe")));
			Assert.Contains("Ошибка: instanceKey not found.", output);
			Assert.Contains("ERROR", File.ReadAllText(Path.Combine(work, "LOG\\UpdateTask.Restarted.log")));
		}

		[Fact]
		public void RestartedDownloadsModulesAndWaitsForClientUpdate()
		{
			var work = Setup();
			string output;
			// With -restarted, the run passes the instance and work folder on to the client
			// module, which sees the downloaded files, and the Download folder is gone afterwards.
			Assert.Equal(0, Run("-restarted -instance Delo -workdir " + work, out output));
			var trace = File.ReadAllText(Path.Combine(Dir, "trace.txt")).Split('|');
			Assert.Equal("-instance Delo -workdir " + work, trace[0]);
			// The names are sorted because GetFiles returns them in no fixed order.
			Assert.Equal(new[] { "ClientUpdate.exe", "data.bin" }, trace[1].Split(',').Select(Path.GetFileName).OrderBy(name => name));
			Assert.False(Directory.Exists(Path.Combine(work, "Download")));
		}

		[Fact]
		public void ClientUpdateFailureIsError()
		{
			string output;
			Assert.Equal(1, Run("-restarted -instance Delo -workdir " + Setup(3), out output));
			Assert.Contains("Ошибка: Обновление клиента завершилось с кодом 3", output);
		}

		[Fact]
		public async Task StatusLinesGoToPipe()
		{
			var work = Setup();
			using (var server = new NamedPipeServerStream("UpdateTaskTests", PipeDirection.In))
			{
				// The read runs on another task so that the server waits for the child's
				// connection while Run blocks.
				var lines = Task.Run(() => { server.WaitForConnection(); return new StreamReader(server).ReadToEnd(); });
				string output;
				Assert.Equal(0, Run("-restarted -instance Delo -pipe UpdateTaskTests -workdir " + work, out output));
				Assert.Contains("Загрузка ресурсов обновления", await lines);
				// The pipe name is passed on to the client module as well.
				Assert.Contains("-pipe UpdateTaskTests", File.ReadAllText(Path.Combine(Dir, "trace.txt")));
			}
		}
	}
}
