/*
 * Value type pairing a Data string with message display flags and a MessageImage type.
 */
using System;
using System.Web;
using RalnoRa.Framework;

namespace RalnoRa.PosDevices
{
    public struct ExtraData
    {
        public bool ShowMessage { get; set; }
        public MessageImage Type { get; set; }
        public bool MessageBlocksExecution { get; set; }
        public string Data { get; set; }
    }

}
