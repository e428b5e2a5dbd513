using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeIde
    {
        public TCodUfIBGE cUF { get; set; }

        public string cNF { get; set; }

        public string natOp { get; set; }

        public TMod mod { get; set; }

        public string serie { get; set; }

        public string nNF { get; set; }

        public string dhEmi { get; set; }

        public string dhSaiEnt { get; set; }

        public TNFeInfNFeIdeTpNF tpNF { get; set; }

        public TNFeInfNFeIdeIdDest idDest { get; set; }

        public string cMunFG { get; set; }

        public TNFeInfNFeIdeTpImp tpImp { get; set; }

        public TNFeInfNFeIdeTpEmis tpEmis { get; set; }

        public string cDV { get; set; }

        public TAmb tpAmb { get; set; }

        public TFinNFe finNFe { get; set; }

        public TTpNFDebito tpNFDebito { get; set; }

        [XmlIgnore]
        public bool tpNFDebitoSpecified { get; set; }

        public TTpNFCredito tpNFCredito { get; set; }

        [XmlIgnore]
        public bool tpNFCreditoSpecified { get; set; }

        public TNFeInfNFeIdeIndFinal indFinal { get; set; }

        public TNFeInfNFeIdeIndPres indPres { get; set; }

        public TNFeInfNFeIdeIndIntermed indIntermed { get; set; }

        [XmlIgnore]
        public bool indIntermedSpecified { get; set; }

        public TProcEmi procEmi { get; set; }

        public string verProc { get; set; }

        public string dhCont { get; set; }

        public string xJust { get; set; }

        [XmlElement("NFref")]
        public TNFeInfNFeIdeNFref[] NFref { get; set; }
    }
}
