/*
 * Sends one-line text commands to a local named-pipe server, blocking the caller until each
 * exchange ends. Subclasses supply the pipe and process names. Each call opens its own connection,
 * and failures are logged, not thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices
{
	public abstract class GenericPipe
	{
		public abstract string PipeName { get; }
		public abstract string ProcessName { get; }


		public void TurnOffServer()
		{
			// Skips connecting when no process named ProcessName is running, so there is no
			// five-second connect wait.
			if (Platform.GetProcessesByName(ProcessName).Length == 0)
				return;

			Task.Run(async () =>
			{
				try
				{
					using (var pipeClient = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut))
					{
						// ConnectAsync waits at most 5 seconds for the server to accept.
						await pipeClient.ConnectAsync(5000);
						using (StreamWriter writer = new StreamWriter(pipeClient))
						{
							writer.AutoFlush = true;

							// No reply is read, so the call returns once the line is flushed.
							await writer.WriteLineAsync("QUIT");
							return;
						}
					}
				}
				catch (Exception ex)
				{
					Log.Write("Generic Pipe: " + ex.Message);
				}
			}).Wait();
		}

		/// <summary>
		/// The default of -1 makes ConnectAsync wait indefinitely for the server.
		/// </summary>
		public string SendMessage(string message, int timeoutMiliseconds = -1)
		{
			// Stays empty if connecting, writing or reading fails. It becomes null if the server
			// closes without replying.
			string response = "";

			Task.Run(async () =>
			  {
				  try
				  {
					  using (var pipeClient = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut))
					  {
						  await pipeClient.ConnectAsync(timeoutMiliseconds);
						  using (StreamReader reader = new StreamReader(pipeClient))
						  {
							  using (StreamWriter writer = new StreamWriter(pipeClient))
							  {
								  writer.AutoFlush = true;

								  await writer.WriteLineAsync(message);
								  response = await reader.ReadLineAsync();
								  return;

							  }
						  }
					  }
				  }
				  catch (Exception ex)
				  {
					  Log.Write("Generic Pipe: " + ex.Message);
				  }
			  }).Wait();

			return response;
		}
	}
}
