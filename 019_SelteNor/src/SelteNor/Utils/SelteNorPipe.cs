/*
 * Forwards create, update and delete notifications for the listened entity types to another
 * process over a local named pipe. Each notification becomes a message on a BackgroundWorker and
 * is appended to a shared queue under a lock. Whichever worker finds no send loop running becomes
 * the sender and drains the queue, opening one pipe connection per message and writing three text
 * lines: refresh kind, operation type and id. A connection timeout keeps the message and waits
 * before retrying; any other error ends the loop and leaves the remaining messages for the loop a
 * later notification starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.ComponentModel;

using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Entities.SyncMessage;
using System.Windows;

namespace SelteNor.Utils
{
    /// <summary>
    /// Camada de comunicação de Pipes entre a Agenda e a Camada de Notificações.
    /// </summary>
    public class SelteNorPipe : IDataOperationListener, IDisposable
    {
        /// <summary>
        /// GetTypesToListen returns this list itself, not a copy.
        /// </summary>
        private List<Type> _typesToListen = new List<Type>()
        {
            typeof(AppointmentBE),
            typeof(Entity)
        };

        private NamedPipeClientStream _pipeClient;
        private List<SchedulerPipeMessage> _messages = new List<SchedulerPipeMessage>();
        private bool _sending;

        public void OnCreate(Object entity)
        {
            ProcessSendEvent(OperationType.Create, entity);
        }

        public void OnRead(Object entity)
        {
        }

        public void OnUpdate(Object entity)
        {
            ProcessSendEvent(OperationType.Update, entity);
        }

        public void OnDelete(Object entity)
        {
            ProcessSendEvent(OperationType.Delete, entity);
        }

        public void OnCheckEdition(EntityCheckMessage message) { }

        public List<Type> GetTypesToListen()
        {
            return _typesToListen;
        }

        public void Dispose() { }

        private void ProcessSendEvent(OperationType operationType, Object entity)
        {
            // Null entities are dropped. The checks below compare exact runtime types, so an
            // instance of a subclass produces no message.
            if (entity == null) return;
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler((object e, DoWorkEventArgs w) =>
            {
                Type entityType = entity.GetType();
                if (entityType == typeof(AppointmentBE))
                {
                    ProcessMessagesToSend(new SchedulerPipeMessage()
                    {
                        Refresh = SchedulerRefresh.Appointment,
                        OperationType = operationType,
                        Id = ((AppointmentBE)entity).Id.ToString()
                    });
                }
                else if (entityType == typeof(Entity))
                {
                    ProcessMessagesToSend(new SchedulerPipeMessage()
                    {
                        Refresh = SchedulerRefresh.Account,
                        OperationType = operationType,
                        Id = ((Account)entity).KeyId
                    });
                }
            });
            bw.RunWorkerAsync();
        }

        /// <summary>
        ///Bloqueio que adiciona as mensagens à lista a ser enviada
        /// </summary>
        /// <param name="message">Mensagem a enviar</param>
        private void ProcessMessagesToSend(SchedulerPipeMessage message)
        {
            try
            {
                bool startLoop = false;
                // _messages is the lock object guarding both the queue and _sending. Deciding to
                // become the sender inside the same lock ensures that at most one SendMessage loop
                // runs at a time.
                lock (_messages)
                {
                    _messages.Add(message);
                    if (!_sending)  //Check if there is no other connection running
                    {
                        _sending = true;
                        startLoop = true;
                    }
                }
                // Only the worker that set _sending runs the loop; any other worker just leaves
                // its message for that loop.
                if (startLoop)
                    SendMessage();
            }
            catch { }
        }

        private void SendMessage()
        {
            bool forceClose = false;
            // Back-off delay in milliseconds. It doubles before each sleep while it is under
            // 20000, so successive timeouts sleep 5000, 10000 and 20000 ms, and then 20000 ms each
            // time.
            int waitTimeout = 2500;

            do
            {
                try
                {
                    // The lock is held through the connect and the write, so new messages wait up
                    // to the 100 ms connect time plus the write. The head message is removed only
                    // after it has been written, so a failed attempt retries the same message and
                    // the order is kept.
                    lock (_messages)
                    {
                        SchedulerPipeMessage messageToSend = _messages[0];
                        _pipeClient = new NamedPipeClientStream(".", "SELTENORSERVER", PipeDirection.Out, PipeOptions.None);    //Open channel for the Pipe
                        _pipeClient.Connect(100);   //Waits for 100 milliseconds

                        //Send message to the scheduler receiver
                        using (StreamWriter sw = new StreamWriter(_pipeClient))
                        {
                            sw.AutoFlush = true;
                            sw.WriteLine(messageToSend.Refresh.ToString());
                            sw.WriteLine(messageToSend.OperationType.ToString());
                            sw.WriteLine(messageToSend.Id);
                        }
                        _pipeClient.Close();
                        _pipeClient.Dispose();
                        _messages.Remove(messageToSend);
                    }
                }
                catch (TimeoutException)
                {
                    _pipeClient.Close();
                    _pipeClient.Dispose();
                    if (waitTimeout < (20 * 1000))
                    {
                        waitTimeout = waitTimeout * 2;
                    }
                    // The sleep is outside the lock, so other workers can keep queueing while this
                    // loop waits.
                    Thread.Sleep(waitTimeout);
                }
                catch (Exception)
                {
                    _pipeClient.Close();
                    _pipeClient.Dispose();
                    // Any other failure stops this loop but keeps the message in the queue.
                    forceClose = true;
                }
                lock (_messages)
                {
                    if (forceClose || _messages.Count == 0)
                    {
                        // Clearing the flag marks that no loop is running, which lets the next
                        // ProcessMessagesToSend start one.
                        _pipeClient = null;
                        _sending = false;
                        break;
                    }
                }
            } while (true);
        }
    }

    /// <summary>
    /// Agenda | Definição de uma mensagem para as notificações
    /// </summary>
    public class SchedulerPipeMessage
    {
        /// <summary>
        /// Motivo pelo qual deve ser refrescada a Agenda
        /// </summary>
        public SchedulerRefresh Refresh { get; set; }
        /// <summary>
        /// Tipo de operação
        /// </summary>
        public OperationType OperationType { get; set; }
        /// <summary>
        /// Id do movimento
        /// </summary>
        public string Id { get; set; }
    }
}
