namespace RalnoRa.Entities
{
    /// <summary>
    /// Pairs a plugin key with a boolean value and a signature string.
    /// </summary>
    public class PluginIdentifier
    {
        /// <summary>
        /// Key of plugin.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Value of plugin.
        /// </summary>
        public bool Value { get; set; }

        /// <summary>
        /// Signature of plugin.
        /// </summary>
        public string Signature { get; set; }
    }
}
