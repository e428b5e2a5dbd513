/*
 * Runs a named-pipe server on a background worker that takes one client at a time, reads text
 * lines until an empty line or end of stream, and hands each batch to its own worker. A batch of
 * exactly three lines names an entity kind, an operation and a key. Deletes are forwarded to
 * SchedulerMessenger at once, while creates and updates reload the record from a cloned database
 * first. StopServer sets the cancel flag and then connects briefly as a client, so the blocking
 * wait returns and the loop can see the flag.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using RalnoRa.Data;
using RalnoRa.DataSync;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace XRest
{
	public class SelteNorPipe
	{
		private BackgroundWorker bw;
		private NamedPipeServerStream pipeServer;

		public void StartServer()
		{
			try
			{
				if (bw == null)
				{
					// WorkerSupportsCancellation must stay true, because CancelAsync in StopServer
					// throws otherwise.
					bw = new BackgroundWorker() { WorkerReportsProgress = false, WorkerSupportsCancellation = true };
					bw.DoWork += (a, b) =>
					{
						try
						{
							do
							{
								// The field is cleared before construction so the catch block can
								// tell whether the constructor itself failed.
								pipeServer = null;
								using (pipeServer = new NamedPipeServerStream("SELTENORSERVER", PipeDirection.In, 1, PipeTransmissionMode.Message, PipeOptions.None))
								{
									Console.WriteLine("WaitForConnection");
									var message = new System.Collections.Generic.List<string>();
									// The wait has no timeout, so cancellation is only noticed
									// after some client connects.
									pipeServer.WaitForConnection();


									if (bw.CancellationPending)
										break;

									string line;
									using (var sr = new StreamReader(pipeServer))
									{
										// An empty line ends the message, so anything after a
										// blank line in the middle of a message is dropped.
										while (!string.IsNullOrEmpty(line = sr.ReadLine()))
										{
											message.Add(line);
										}
									}

									if (bw.CancellationPending)
										break;

									var t = new BackgroundWorker();
									// A new list is built per connection, so each processing
									// worker gets its own list.
									t.DoWork += (x, z) => { ProcessReceivedMessage(message); };
									t.RunWorkerAsync();

									if (bw.CancellationPending)
										break;

									if (pipeServer.IsConnected)
									{
										pipeServer.WaitForPipeDrain();
										pipeServer.Disconnect();
									}
								}
							}
							while (!bw.CancellationPending);

							// Clearing bw on a normal exit makes RunWorkerCompleted skip the
							// restart and lets StartServer build a fresh worker later.
							bw = null;
						}
						catch (Exception ex)
						{
							Console.WriteLine(ex.Message);
							// A pipe that could not be created stays unavailable on an immediate
							// retry, so the server does not restart in that case.
							if (pipeServer == null)
								bw = null;
						}
					};
					bw.RunWorkerCompleted += (sender, e) =>
					{
						// bw is still set only when the loop ended through an error after the pipe
						// was created, so the server restarts itself.
						if (bw != null)
						{
							bw = null;
							StartServer();
						}
					};

					bw.RunWorkerAsync();
				}
			}
			catch { }
		}

		public void StopServer()
		{
			try
			{
				if (bw != null)
				{
					bw.CancelAsync();
					// Any connection failure is ignored, since the connection is only used to wake
					// the waiting server.
					var pipe = new NamedPipeClientStream(".", "SELTENORSERVER", PipeDirection.Out, PipeOptions.None);
					try
					{
						pipe.Connect(100);
						pipe.Close();
					}
					catch { }
					pipe.Dispose();
				}
			}
			catch { }
		}

		private void ProcessReceivedMessage(System.Collections.Generic.List<string> message)
		{
			try
			{
				// Example: the lines "Appointment", "Create", "42" parse id 42, wait 100 ms, load
				// appointment 42 and raise OnCreate. Any other line count or an undefined name is
				// ignored.
				if (message.Count == 3 && Enum.IsDefined(typeof(SchedulerRefresh), message[0]) && Enum.IsDefined(typeof(SyncMessage.OperationType), message[1]))
				{
					var operation = (SyncMessage.OperationType)Enum.Parse(typeof(SyncMessage.OperationType), message[1]);

					Entity entity;
					switch ((SchedulerRefresh)Enum.Parse(typeof(SchedulerRefresh), message[0]))
					{
						case SchedulerRefresh.Appointment:
							if (int.TryParse(message[2], out int id))
							{
								AppointmentBE appointment;
								if (operation == SyncMessage.OperationType.Delete)
									SchedulerMessenger.OnDelete(new AppointmentBE() { Id = id });
								else if (operation == SyncMessage.OperationType.Create)
								{
									System.Threading.Thread.Sleep(100);
									appointment = new AppointmentProvider(Db.CurrentDatabase.Clone(), false).Get(id);
									if (appointment != null)
										SchedulerMessenger.OnCreate(appointment);
								}
								else if (operation == SyncMessage.OperationType.Update)
								{
									System.Threading.Thread.Sleep(100);
									appointment = new AppointmentProvider(Db.CurrentDatabase.Clone(), false).Get(id);
									if (appointment != null)
										SchedulerMessenger.OnUpdate(appointment);
								}
							}
							break;
						// The patient key is passed on as the raw string, with no numeric check as
						// there is for appointments.
						case SchedulerRefresh.Patient:
							if (operation == SyncMessage.OperationType.Delete)
								SchedulerMessenger.OnDelete(new Entity() { KeyId = message[2] });
							else if (operation == SyncMessage.OperationType.Create)
							{
								System.Threading.Thread.Sleep(100);
								entity = new EntityProvider(Db.CurrentDatabase.Clone()).Get(message[2]);
								if (entity != null)
									SchedulerMessenger.OnCreate(entity);
							}
							else if (operation == SyncMessage.OperationType.Update)
							{
								System.Threading.Thread.Sleep(100);
								entity = new EntityProvider(Db.CurrentDatabase.Clone()).Get(message[2]);
								if (entity != null)
									SchedulerMessenger.OnUpdate(entity);
							}
							break;
					}
				}
			}
			catch { }
		}
	}
}
