using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFSe.SchemaClasses.SP
{
    /// <summary>
    /// One RPS: its key and signature, the service, values and taxes, and the service taker.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://www.prefeitura.sp.gov.br/nfe/tipos")]
    public class tpRPS
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string Assinatura { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public tpChaveRPS ChaveRPS { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public tpTipoRPS TipoRPS { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, DataType = "date")]
        public DateTime DataEmissao { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public tpStatusNFe StatusRPS { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string TributacaoRPS { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string ValorServicos { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string ValorDeducoes { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string ValorPIS { get; set; }

        [XmlIgnore]
        public bool ValorPISSpecified { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string ValorCOFINS { get; set; }

        [XmlIgnore]
        public bool ValorCOFINSSpecified { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string ValorINSS { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string ValorIR { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string ValorCSLL { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public int CodigoServico { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string AliquotaServicos { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public bool ISSRetido { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public tpCPFCNPJ CPFCNPJTomador { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public long InscricaoMunicipalTomador { get; set; }

        [XmlIgnore]
        public bool InscricaoMunicipalTomadorSpecified { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public long InscricaoEstadualTomador { get; set; }

        [XmlIgnore]
        public bool InscricaoEstadualTomadorSpecified { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string RazaoSocialTomador { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public tpEndereco EnderecoTomador { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string EmailTomador { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string Discriminacao { get; set; }

        /// <summary>
        /// Number of the document that encloses the service (0 when none).
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public long NumeroEncapsulamento { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string ValorCargaTributaria { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string PercentualCargaTributaria { get; set; }
    }
}
