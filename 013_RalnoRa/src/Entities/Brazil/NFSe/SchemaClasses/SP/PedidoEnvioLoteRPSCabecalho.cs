using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFSe.SchemaClasses.SP
{
    /// <summary>
    /// Header of a lot: the sender, whether it is a transaction, the dates and totals of its RPS.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.prefeitura.sp.gov.br/nfe")]
    public class PedidoEnvioLoteRPSCabecalho
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public tpCPFCNPJ CPFCNPJRemetente { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public bool transacao { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, DataType = "date")]
        public DateTime dtInicio { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, DataType = "date")]
        public DateTime dtFim { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public long QtdRPS { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string ValorTotalServicos { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string ValorTotalDeducoes { get; set; }

        [XmlAttribute]
        public long Versao { get; set; } = 1;

    }
}
