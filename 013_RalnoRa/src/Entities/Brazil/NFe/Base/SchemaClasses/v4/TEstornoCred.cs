using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TEstornoCred
    {
        public string vIBSEstCred { get; set; }

        public string vCBSEstCred { get; set; }
    }
}
