using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFSe.SchemaClasses.SP
{
    /// <summary>
    /// Address of the service taker; Cidade is the IBGE municipality code.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://www.prefeitura.sp.gov.br/nfe/tipos")]
    public class tpEndereco
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string TipoLogradouro { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string Logradouro { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string NumeroEndereco { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string ComplementoEndereco { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string Bairro { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public int Cidade { get; set; }

        [XmlIgnore]
        public bool CidadeSpecified { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string UF { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public int CEP { get; set; }

        [XmlIgnore]
        public bool CEPSpecified { get; set; }
    }
}
