using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil
{
    /// <summary>
    /// NF-e/NFC-e layout version; the XML value is the text of the versao attributes.
    /// </summary>
    public enum NFCeVersion
    {
        [XmlEnum("3.10")]
        v310 = 310,
        [XmlEnum("4.00")]
        v400 = 400
    }
}
