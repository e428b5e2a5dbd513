/*
 * A key and value pair of strings, both set by the constructor and writable afterwards.
 */
namespace RalnoRa.Entities
{
    public class MobileServerSettings
    {
        public MobileServerSettings(string key, string value)
        {
            this.Key = key;
            this.Value = value;
        }

        public string Key { get; set; }

        public string Value { get; set; }
    }
}
