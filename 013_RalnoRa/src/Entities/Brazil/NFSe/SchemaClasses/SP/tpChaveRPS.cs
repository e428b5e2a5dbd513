using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFSe.SchemaClasses.SP
{
    /// <summary>
    /// Key of an RPS: the provider's municipal registration, the series and the number.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://www.prefeitura.sp.gov.br/nfe/tipos")]
    public class tpChaveRPS
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public long InscricaoPrestador { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string SerieRPS { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public long NumeroRPS { get; set; }
    }
}
