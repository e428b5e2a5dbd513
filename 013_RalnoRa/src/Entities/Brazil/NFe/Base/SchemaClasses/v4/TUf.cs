using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public enum TUf
    {
        [XmlEnum("AC")]
        AC,
        [XmlEnum("AL")]
        AL,
        [XmlEnum("AM")]
        AM,
        [XmlEnum("AP")]
        AP,
        [XmlEnum("BA")]
        BA,
        [XmlEnum("CE")]
        CE,
        [XmlEnum("DF")]
        DF,
        [XmlEnum("ES")]
        ES,
        [XmlEnum("GO")]
        GO,
        [XmlEnum("MA")]
        MA,
        [XmlEnum("MG")]
        MG,
        [XmlEnum("MS")]
        MS,
        [XmlEnum("MT")]
        MT,
        [XmlEnum("PA")]
        PA,
        [XmlEnum("PB")]
        PB,
        [XmlEnum("PE")]
        PE,
        [XmlEnum("PI")]
        PI,
        [XmlEnum("PR")]
        PR,
        [XmlEnum("RJ")]
        RJ,
        [XmlEnum("RN")]
        RN,
        [XmlEnum("RO")]
        RO,
        [XmlEnum("RR")]
        RR,
        [XmlEnum("RS")]
        RS,
        [XmlEnum("SC")]
        SC,
        [XmlEnum("SE")]
        SE,
        [XmlEnum("SP")]
        SP,
        [XmlEnum("TO")]
        TO,
        [XmlEnum("EX")]
        EX
    }
}
