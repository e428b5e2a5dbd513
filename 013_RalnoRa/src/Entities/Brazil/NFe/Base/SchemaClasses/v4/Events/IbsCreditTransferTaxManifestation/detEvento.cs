using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4.Events.IbsCreditTransferTaxManifestation
{

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    [GeneratedCode("xsd", "4.8.3928.0")]
    public class detEvento
    {
        private detEventoDescEvento descEventoField;

        private TCodUfIBGE cOrgaoAutorField;

        private detEventoTpAutor tpAutorField;

        private string verAplicField;

        private detEventoIndDeferimento indDeferimentoField;

        private detEventoCMotivo cMotivoField;

        private string xMotivoField;

        private detEventoVersao versaoField;

        private bool versaoFieldSpecified;

        public detEventoDescEvento descEvento
        {
            get => descEventoField;
            set => descEventoField = value;
        }

        public TCodUfIBGE cOrgaoAutor
        {
            get => cOrgaoAutorField;
            set => cOrgaoAutorField = value;
        }

        public detEventoTpAutor tpAutor
        {
            get => tpAutorField;
            set => tpAutorField = value;
        }

        public string verAplic
        {
            get => verAplicField;
            set => verAplicField = value;
        }

        public detEventoIndDeferimento indDeferimento
        {
            get => indDeferimentoField;
            set => indDeferimentoField = value;
        }

        public detEventoCMotivo cMotivo
        {
            get => cMotivoField;
            set => cMotivoField = value;
        }

        public string xMotivo
        {
            get => xMotivoField;
            set => xMotivoField = value;
        }

        [XmlAttribute]
        public detEventoVersao versao
        {
            get => versaoField;
            set => versaoField = value;
        }

        [XmlIgnore]
        public bool versaoSpecified
        {
            get => versaoFieldSpecified;
            set => versaoFieldSpecified = value;
        }
    }
}
