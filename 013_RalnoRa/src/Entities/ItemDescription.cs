using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The description of an item or family (Type) in another language (IsoCode), shown by online
    /// menus.
    /// </summary>
    public class ItemDescription
    {
        public string KeyId { get; set; }
        public ExtraDescriptionType Type { get; set; }
        public string IsoCode { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
    }
}
