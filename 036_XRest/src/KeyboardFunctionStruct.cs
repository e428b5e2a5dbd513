/*
 * Pairs a function string with its parameter string as settable properties.
 */
using Gtk;
using RalnoRa.Entities;

using NLog;

namespace XRest
{
    public class KeyboardFunctionStruct 
    {
        public string Parameter { get; set; }
        public string Function { get; set; }
    }
}
