/*
 * Sends sync messages to other terminals by saving rows through TerminalSyncProvider, but only
 * when IniFile.DbType is Postgres; with any other database type every method returns without doing
 * anything. Each row pairs a target terminal id with the message's PrepMessage text. SendMessage
 * and Broadcast do their work on a BackgroundWorker, while SendIndividualMessage writes on the
 * caller's thread.
 */
namespace RalnoRa.Business
{
    using System.Collections.Generic;

    using Entities;
    using Data;
    using Utils;
    using System.ComponentModel;

    public class DatabaseSyncClient : ISyncClient
    {
        public void SendMessage(DeliverableMessage delivMessage)
        {
            if (IniFile.DbType == (int)DbTypes.Postgres)
            {
                // The fan-out runs on a BackgroundWorker so the caller returns at once; failures
                // are only logged and never reported back to it.
                BackgroundWorker work = new BackgroundWorker();
                work.DoWork += (sender, e) =>
                {
                    List<TerminalIdentification> terms = GlobalVars.GlobalListTerminals;
                    TerminalSyncProvider tsp = new TerminalSyncProvider();

                    foreach (TerminalIdentification t in terms)
                    {
                        // This terminal is skipped, so with terminals 1, 2 and 3 and
                        // IniFile.Terminal set to 2, rows are saved for 1 and 3 only.
                        if (t.Id == RalnoRa.Utils.IniFile.Terminal)
                        {
                            continue;
                        }

                        TerminalSyncBE tsbe = new TerminalSyncBE();
                        tsbe.Terminal = t.Id;
                        tsbe.Flag = delivMessage.PrepMessage;

                        // A failed save for one terminal is logged and the loop goes on to the
                        // next one.
                        try
                        {
                            tsp.Save(tsbe, true);
                        }
                        catch (System.Exception ex)
                        {
                            Log.Write(ex);
                        }
                    }
                };
                work.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Unlike SendMessage, this saves synchronously and lets any exception from Save reach the
        /// caller.
        /// </summary>
        public void SendIndividualMessage(ServerIdentifier si, DeliverableMessage delivMessage)
        {
            if (IniFile.DbType == (int)DbTypes.Postgres)
            {
                TerminalSyncProvider tsp = new TerminalSyncProvider();
                TerminalSyncBE tsbe = new TerminalSyncBE();
                tsbe.Terminal = si.TerminalId;
                tsbe.Flag = delivMessage.PrepMessage;

                tsp.Save(tsbe, true);
            }
        }

        public void Broadcast()
        {
            if (IniFile.DbType == (int)DbTypes.Postgres)
            {
                BackgroundWorker work = new BackgroundWorker();
                work.DoWork += DoBroadcast;
                work.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Deletes this terminal's old messages before inserting an add-me message for the listed
        /// terminals; an exception in either step is logged and ends the broadcast.
        /// </summary>
        private readonly DoWorkEventHandler DoBroadcast = (sender, e) =>
        {
            AddMeMessage addMe = new AddMeMessage();
            DeliverableMessage delivMsg = addMe.MakeDeliverable();

            List<TerminalIdentification> terms = GlobalVars.GlobalListTerminals;
            TerminalSyncProvider tsp = new TerminalSyncProvider();

            try
            {
                tsp.DeleteMyOldMessages();

                tsp.InsertAll(terms, delivMsg.PrepMessage);
            }
            catch (System.Exception ex)
            {
                Log.Write(ex);
            }
        };
    }
}
