using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.SAT.XMLModels
{
    [Serializable]
    [XmlType(Namespace = "")]
    public class envCFeCFeInfCFeDet
    {
        public envCFeCFeInfCFeDetProd prod { get; set; }

        public envCFeCFeInfCFeDetImposto imposto { get; set; }

        public string infAdProd { get; set; }

        [XmlAttribute]
        public string nItem { get; set; }
    }
}
