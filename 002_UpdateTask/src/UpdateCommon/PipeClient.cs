using System;
using System.IO;
using System.IO.Pipes;

namespace UpdateCommon
{
	/// <summary>
	/// Передача строк состояния в именованный канал программы, запустившей обновление
	/// </summary>
	public class PipeClient
	{
		readonly NamedPipeClientStream _pipe;

		readonly int _timeout;

		StreamWriter _writer;

		/// <param name="timeout">Время ожидания подключения, секунды</param>
		public PipeClient(string name, int timeout)
		{
			// The pipe is on the local machine and is write-only.
			_pipe = new NamedPipeClientStream(".", name, PipeDirection.Out);
			_timeout = timeout;
		}

		public void Do(Action action)
		{
			try
			{
				// The timeout is in seconds, so 30 waits 30000 ms. The pipe is disposed even on
				// failure, so each instance serves one Do call.
				_pipe.Connect(_timeout * 1000);
				_writer = new StreamWriter(_pipe) { AutoFlush = true };
				action();
			}
			finally
			{
				_pipe.Dispose();
			}
		}

		public void Write(string format, params object[] args)
		{
			// This is valid only inside the Do action. AutoFlush sends each line to the reader at
			// once.
			_writer.WriteLine(format, args);
		}
	}
}
