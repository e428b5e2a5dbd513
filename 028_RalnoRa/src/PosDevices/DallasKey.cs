/*
 * Reads framed tokens from a serial port on a background thread and turns them into key events.
 * StartListening checks that the port name and the three marker strings are set, then starts
 * Listening. Listening opens the port and, every 100 ms, appends newly read text to a buffer that
 * it hands to ProcessBuffer. ProcessBuffer cuts out removal tokens and PreAmble…PostAmble frames
 * in arrival order and returns the unfinished tail for the next read; Port_DataReceived maps each
 * piece to KeyRemoved or KeyInserted. Events fire on the listener thread, and StopListening closes
 * the port, which ends the polling loop.
 */
using System;
using System.IO.Ports;
using System.Runtime.Serialization;
using System.Threading;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices
{
    public class DallasKey
    {
        private SerialPort port = null;
        private Thread thread = null;

        #region "Properties"
        public string SerialPort { get; set; }
        public string PreAmble { get; set; }
        public string PostAmble { get; set; }
        public string RemoveData { get; set; }
        public DallasKeyRemovalAction RemovalAction { get; set; }
        #endregion

        #region "Constructors"
        public DallasKey(string serialPort, string preAmble, string postAmble, string removeData, DallasKeyRemovalAction removalAction)
        {
            SerialPort = serialPort;
            PreAmble = preAmble;
            PostAmble = postAmble;
            RemoveData = removeData;
            RemovalAction = removalAction;
        }
        #endregion

        #region "Events"
        public event EventHandler<KeyInsertedArgs> KeyInserted;
        public event EventHandler<KeyRemovedArgs> KeyRemoved;

        /// <summary>
        /// Raises KeyInserted only when a handler is attached; it is reached from the listener
        /// thread, not the caller's.
        /// </summary>
        public void OnKeyInserted(object sender, KeyInsertedArgs args)
        {
            if (KeyInserted != null)
            {
                this.KeyInserted(sender, args);
            }
        }

        public void OnKeyRemoved(object sender, KeyRemovedArgs args)
        {
            if (KeyRemoved != null)
            {
                this.KeyRemoved(sender, args);
            }
        }
       
        #endregion

        #region "Class Methods"

        public void StartListening()
        {
            // All four strings must be non-empty, because ProcessBuffer searches for them and uses
            // their lengths.
            if (string.IsNullOrEmpty(SerialPort) || string.IsNullOrEmpty(PreAmble) || string.IsNullOrEmpty(PostAmble) || string.IsNullOrEmpty(RemoveData))
            {
                throw new InsufficientDataException();
            }

            ThreadStart threadStart = new ThreadStart(Listening);
            Thread thread = new Thread(threadStart);
            thread.Start();
        }

        private void Listening()
        {
            try
            {
                // Reuses a port that is already open; otherwise creates one for the named port
                // with default settings.
                if (port == null || !port.IsOpen)
                {
                    port = new SerialPort(SerialPort);
                    port.Open();
                }

                string buffer = "";

                // Loops while the port is open, so closing it from StopListening ends the thread;
                // an exception from the port is logged and also ends it.
                while (port.IsOpen)
                {
                    Thread.Sleep(100);

                    if (port.IsOpen)
                    {
                        string data = port.ReadExisting();
                        if (!string.IsNullOrEmpty(data))
                        {
                            // The returned tail is kept, so a frame split across two reads is
                            // completed on the next one.
                            buffer = ProcessBuffer(buffer + data);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Closes an open port, which ends the Listening loop; a port that is already closed is
        /// disposed instead.
        /// </summary>
        public void StopListening()
        {
            if (port != null)
            {
                if (port.IsOpen)
                {
                    port.Close();
                }
                else
                {
                    port.Dispose();
                }
            }

            if (thread != null)
            {
                thread.Abort();
            }
        }

        private string ProcessBuffer(string buffer)
        {
            while (true)
            {
                int removeIndex = buffer.IndexOf(RemoveData, StringComparison.Ordinal);
                int preIndex = buffer.IndexOf(PreAmble, StringComparison.Ordinal);
                // The earlier marker wins, and at the same index the longer removal token wins.
                // Example with RemoveData "R", PreAmble "[" and PostAmble "]": "x[12]R[4" emits
                // "[12]", then "R", and returns "[4" to wait for its end.
                if (removeIndex >= 0 && (preIndex < 0 || removeIndex < preIndex || (removeIndex == preIndex && RemoveData.Length > PreAmble.Length)))
                {
                    Port_DataReceived(RemoveData);
                    // Any text before the removal token is dropped along with it.
                    buffer = buffer.Substring(removeIndex + RemoveData.Length);
                }
                else if (preIndex >= 0)
                {
                    int postIndex = buffer.IndexOf(PostAmble, preIndex + PreAmble.Length, StringComparison.Ordinal);
                    if (postIndex < 0)
                    {
                        // The frame has no end yet, so it is kept from its preamble onward.
                        return buffer.Substring(preIndex);
                    }
                    Port_DataReceived(buffer.Substring(preIndex, postIndex + PostAmble.Length - preIndex));
                    buffer = buffer.Substring(postIndex + PostAmble.Length);
                }
                else
                {
                    // No marker starts here, so only the last max-length-minus-one characters are
                    // kept, enough to hold a marker cut by the read. With lengths 3 and 2 this
                    // keeps 2 characters; with both lengths 1 it keeps nothing.
                    int keep = Math.Max(PreAmble.Length, RemoveData.Length) - 1;
                    return buffer.Length > keep ? buffer.Substring(buffer.Length - keep) : buffer;
                }
            }
        }

        private void Port_DataReceived(string data)
        {
            
            if (data.Equals(RemoveData))
            {               
                OnKeyRemoved(this, new KeyRemovedArgs());
            }
            else if (data.StartsWith(PreAmble))
            {
                // Every occurrence of both markers is removed, not only those at the ends.
                var cardKey = data.Replace(PreAmble, "").Replace(PostAmble, "");

                KeyInsertedArgs args = new KeyInsertedArgs();
                args.SerialNumber = cardKey;

                OnKeyInserted(this, args);                
            }
        }
        #endregion

        #region "Event Classes"
        public class KeyInsertedArgs : EventArgs
        {
            public KeyInsertedArgs() { }

            public string SerialNumber { get; set; }
        }

        public class KeyRemovedArgs : EventArgs
        {
            public KeyRemovedArgs() { }
        }
        #endregion

        #region "Exceptions"
        /// <summary>
        /// Thrown by StartListening when the port name or any marker string is null or empty.
        /// </summary>
        public class InsufficientDataException : Exception
        {
            public InsufficientDataException() : base() { }
            public InsufficientDataException(string message) : base(message) { }
            public InsufficientDataException(string message, Exception innerException) : base(message, innerException) { }
            protected InsufficientDataException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }
        #endregion

    }
}
