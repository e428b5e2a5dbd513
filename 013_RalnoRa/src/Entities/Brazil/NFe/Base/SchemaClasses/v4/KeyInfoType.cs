using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class KeyInfoType
    {
        public X509DataType X509Data { get; set; }

        [XmlAttribute(DataType = "ID")]
        public string Id { get; set; }
    }
}
