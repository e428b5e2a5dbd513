using System;

namespace RalnoRa.Business
{
    /// <summary>The scripts written in the program for its entities.</summary>
    public class LiveScriptManager
    {
        /// <summary>Asks for the script editor of the scripts of an interface over an entity type.</summary>
        public class LiveScriptArgs : EventArgs
        {
            public Type InterfaceType { get; set; }

            public Type EntityType { get; set; }
        }
    }
}
