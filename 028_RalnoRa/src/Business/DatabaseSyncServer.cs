/*
 * Polls for incoming sync messages every ten seconds once StartListening has run against a
 * Postgres database, and raises MessageReceived for each message fetched. StopListening clears
 * this terminal's old messages, stops the timer and sets the shutdown flag that IsShuttingDown
 * reports.
 */
namespace RalnoRa.Business
{
    using System;
    using System.Collections.Generic;
    using System.Timers;

    using Entities;
    using Data;
    using Utils;

    public class DatabaseSyncServer : ISyncServer
    {
        private const int TIMER_INTERVAL = 10000;

        public event ServerHandlers.MessageReceivedHandler MessageReceived;
        public event ServerHandlers.MobileMessageReceivedHandler MobileMessageReceived;

        public Timer syncTimer = null;

        private bool orderToShutdown = false;

        public DatabaseSyncServer()
        {
        }

        public void StartListening()
        {
            if (IniFile.DbType == (int)DbTypes.Postgres)
            {
                syncTimer = new Timer();
                syncTimer.Interval = TIMER_INTERVAL;
                syncTimer.Elapsed += new ElapsedEventHandler(syncTimer_Elapsed);
                syncTimer.Start();
            }
        }

        /// <summary>
        /// Each tick first deletes expired rows, then maps every fetched message's Flag to a
        /// message type and passes both to MessageReceived; with no subscriber, nothing is raised.
        /// </summary>
        private void syncTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            TerminalSyncProvider tsp = new TerminalSyncProvider();

            tsp.DeleteExpiredObjects();

            List<TerminalSyncBE> list = tsp.GetMyMessages();

            foreach (TerminalSyncBE te in list)
            {
                Type messageType = NetworkSyncUtils.GetMessageType(te.Flag);

                if (this.MessageReceived != null)
                {
                    this.MessageReceived(messageType, te.Flag);
                }
            }
        }

        public void StopListening()
        {
            // Old messages are deleted whatever the database type, unlike StartListening, which
            // checks for Postgres.
            TerminalSyncProvider tsp = new TerminalSyncProvider();
            tsp.DeleteMyOldMessages();

            // The timer is still null if StartListening was never called or the database is not
            // Postgres.
            if (syncTimer != null && syncTimer.Enabled)
            {
                syncTimer.Stop();
            }

            orderToShutdown = true;
        }

        public bool IsShuttingDown()
        {
            return orderToShutdown;
        }
    }
}
