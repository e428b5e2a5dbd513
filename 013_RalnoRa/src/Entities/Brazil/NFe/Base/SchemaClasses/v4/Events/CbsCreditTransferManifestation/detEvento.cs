using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4.Events.CbsCreditTransferManifestation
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

        private detEventoIndAceitacao indAceitacaoField;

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

        public detEventoIndAceitacao indAceitacao
        {
            get => indAceitacaoField;
            set => indAceitacaoField = value;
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
