using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Entities.Brazil.NFSe.SchemaClasses.SP
{
    /// <summary>
    /// Request of the São Paulo NFS-e web service (layout v1): a signed lot of RPS, the provisional receipts that become NFS-e.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.prefeitura.sp.gov.br/nfe")]
    [XmlRoot(Namespace = "http://www.prefeitura.sp.gov.br/nfe", IsNullable = false)]
    public class PedidoEnvioLoteRPS
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public PedidoEnvioLoteRPSCabecalho Cabecalho { get; set; }

        [XmlElement("RPS", Form = XmlSchemaForm.Unqualified)]
        public tpRPS[] RPS { get; set; }


        [XmlElement(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public SignatureType Signature { get; set; }

    }
}
