/*
 * Network reply telling a peer which licence this program runs, which terminal it is and its
 * program line. MakeDeliverable writes the text as LICENCERESPONSE followed by key[EQ]value pairs
 * joined with [NP]. ParseMessage reads those pairs back into a new message. DoWork does nothing,
 * because the receiver acts on the message type.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Text;

using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class LicenceResponseMessage : INetworkMessage
    {
        public LicenceResponseMessage()
        {

        }
        
        public string Licence { get; set; }
        public int TerminalId { get; set; }
        public int ProgramLine { get; set; }

        private string _messageString;

        public string ToMessageString()
        {
            return _messageString;
        }

        public DeliverableMessage MakeDeliverable()
        {
            var deliverable = new DeliverableMessage();

            // Licence is always overwritten with the running licence number, and the program line
            // comes from SolroMex rather than the ProgramLine property; only TerminalId comes from
            // the caller.
            Licence = SolroMex.Number;

            var sb = new StringBuilder();
            sb.Append(Grammar.RESPONSE_IDENTIFIER);
            sb.Append("[NP]");
            sb.Append(Grammar.LICENCE_IDENTIFIER);
            sb.Append("[EQ]");
            sb.Append(Licence);
            sb.Append("[NP]");
            sb.Append(Grammar.TERMINAL_IDENTIFIER);
            sb.Append("[EQ]");
            sb.Append(TerminalId);
            sb.Append("[NP]");
            sb.Append(Grammar.TERMINAL_PROGRAM_LINE);
            sb.Append("[EQ]");
            sb.Append((int)SolroMex.XDProgramLine);
            
            _messageString = sb.ToString();

            deliverable.AddMessage(typeof(LicenceResponseMessage), this);

            return deliverable;
        }

        public static class Grammar
        {
            public const string RESPONSE_IDENTIFIER = "LICENCERESPONSE";
            public const string LICENCE_IDENTIFIER = "LICENCE";
            public const string TERMINAL_IDENTIFIER = "TERMINAL_ID";
            public const string TERMINAL_PROGRAM_LINE = "PROGRAM_LINE";
        }

        public INetworkMessage ParseMessage(string messageToParse)
        {
            
            string _licence = "";
            string _terminalId = "";
            string _programLine = "";

            LicenceResponseMessage message = new LicenceResponseMessage();

            var list = NetworkMessageUtils.GetMessageParameters(messageToParse);
            for (int i = 1; i < list.Length; i++)
            {
                string[] keyVal;
                try
                {
                    keyVal = NetworkMessageUtils.GetMessageKeyValue(list[i]);
                }
                catch
                {
                    continue;
                }

                // The case labels repeat the values of the Grammar constants, so changing a
                // constant without changing its label breaks parsing.
                switch (keyVal[0])
                {
                    case "LICENCE": _licence = keyVal[1]; break;
                    case "TERMINAL_ID": _terminalId = keyVal[1]; break;
                    case "PROGRAM_LINE": _programLine = keyVal[1]; break;
                }

            }

            // A reply without a licence yields an empty message with TerminalId and ProgramLine
            // both 0.
            if (_licence == "") 
                return new LicenceResponseMessage();

            message.Licence = _licence;
            // Once a licence is present, both numbers are required: a missing key leaves "", and
            // Convert.ToInt32("") throws FormatException.
            message.TerminalId = Convert.ToInt32(_terminalId);
            message.ProgramLine = Convert.ToInt32(_programLine);
            
            return message;

        }

        public static LicenceResponseMessage Parse(string messageToParse)
        {
            INetworkMessage invoker = new LicenceResponseMessage();
            return (LicenceResponseMessage)invoker.ParseMessage(messageToParse);
        }

        /// <summary>
        /// The receiving side handles this message by its type, so the message itself has no
        /// work to do.
        /// </summary>
        public void DoWork(object sender)
        {
        }
    }
}
