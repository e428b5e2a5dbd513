using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4.Events.BuyerDependentCreditAppropriationRequest
{

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [GeneratedCode("xsd", "4.8.3928.0")]
    public class detEventoGCredito
    {
        private string vCredIBSField;

        private string vCredCBSField;

        private string nItemField;

        public string vCredIBS
        {
            get => vCredIBSField;
            set => vCredIBSField = value;
        }

        public string vCredCBS
        {
            get => vCredCBSField;
            set => vCredCBSField = value;
        }

        [XmlAttribute]
        public string nItem
        {
            get => nItemField;
            set => nItemField = value;
        }
    }
}
