using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFSe.SchemaClasses.SP
{
    /// <summary>
    /// A CPF or a CNPJ; ItemElementName tells which element Item is written as.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://www.prefeitura.sp.gov.br/nfe/tipos")]
    public class tpCPFCNPJ
    {
        [XmlElement("CNPJ", typeof(string), Form = XmlSchemaForm.Unqualified)]
        [XmlElement("CPF", typeof(string), Form = XmlSchemaForm.Unqualified)]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }


        [XmlIgnore]
        public ItemChoiceType ItemElementName { get; set; }

    }
}
