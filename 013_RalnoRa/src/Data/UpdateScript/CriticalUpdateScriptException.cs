using System;

namespace RalnoRa.Data.UpdateScript
{
    /// <summary>An update script whose failure must stop the database update; names the script version.</summary>
    public class CriticalUpdateScriptException : Exception
    {
        public int Version { get; }

        /// <summary>The failed script, as the startup screens name it (its version).</summary>
        public int ScriptIdentification => Version;

        public CriticalUpdateScriptException(int version, Exception inner)
            : base("Critical update script " + version + " failed: " + inner?.Message, inner)
        {
            Version = version;
        }
    }
}
