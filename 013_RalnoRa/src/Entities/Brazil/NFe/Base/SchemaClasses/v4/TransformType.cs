using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class TransformType
    {
        [XmlElement("XPath")]
        public string[] XPath { get; set; }

        [XmlAttribute]
        public string Algorithm { get; set; }
    }
}
