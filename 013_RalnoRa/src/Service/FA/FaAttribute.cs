namespace RalnoRa.Service.FA
{
    /// <summary>One citizen attribute returned by the attribute manager (name, availability, value).</summary>
    public class FaAttribute
    {
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>"Available" when the value was returned.</summary>
        [Newtonsoft.Json.JsonProperty("state")]
        public string State { get; set; }

        [Newtonsoft.Json.JsonProperty("value")]
        public string Value { get; set; }

        public bool IsAvailable => string.Equals(State, "Available", System.StringComparison.OrdinalIgnoreCase);
    }
}
