using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class ReferenceType
    {
        [XmlArrayItem("Transform", IsNullable = false)]
        public TransformType[] Transforms { get; set; }

        public ReferenceTypeDigestMethod DigestMethod { get; set; }

        [XmlElement(DataType = "base64Binary")]
        public byte[] DigestValue { get; set; }

        [XmlAttribute(DataType = "ID")]
        public string Id { get; set; }

        [XmlAttribute]
        public string URI { get; set; }

        [XmlAttribute]
        public string Type { get; set; }
    }
}
