using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFSe.SchemaClasses.SP
{
    /// <summary>
    /// Kind of RPS: receipt, mixed receipt (RPS-M) or coupon (RPS-C).
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://www.prefeitura.sp.gov.br/nfe/tipos")]
    public enum tpTipoRPS
    {
        RPS,

        [XmlEnum("RPS-M")]
        RPSM,

        [XmlEnum("RPS-C")]
        RPSC
    }
}
