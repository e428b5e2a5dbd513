using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFSe.SchemaClasses.SP
{
    /// <summary>
    /// Element names of tpCPFCNPJ.Item.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://www.prefeitura.sp.gov.br/nfe/tipos", IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        CNPJ,
        CPF
    }
}
