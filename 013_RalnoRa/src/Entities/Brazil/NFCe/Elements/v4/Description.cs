using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Entities.Brazil.NFCe.Elements.v4
{
    /// <summary>
    /// Identification block (ide) of the invoice, mapped to and from the schema class
    /// TNFeInfNFeIde. The invoice is always for a final consumer, issued by the taxpayer's own
    /// application.
    /// </summary>
    public class Description : NFCeElement<TNFeInfNFeIde>
    {
        /// <summary>
        /// Date and time format of the layout (TDateTimeUTC), e.g. 2024-03-01T10:15:00-03:00.
        /// </summary>
        public const string DateTimeFormat = "yyyy-MM-ddTHH:mm:sszzz";

        public TCodUfIBGE UFCode { get; set; }
        public string NFCode { get; set; }
        public string OperationNature { get; set; }
        public TMod DocumentModel { get; set; }
        public string Serie { get; set; }
        public string NFNumber { get; set; }
        public DateTime EmissionDate { get; set; }
        public TNFeInfNFeIdeTpNF NFType { get; set; }
        public TNFeInfNFeIdeIdDest DestId { get; set; }
        public string MunicipalCode { get; set; }
        public TNFeInfNFeIdeTpImp PrintingType { get; set; }
        public TNFeInfNFeIdeTpEmis IssueType { get; set; }
        public string VerificationCode { get; set; }
        public TAmb AmbientType { get; set; }
        public TFinNFe NFePurpose { get; set; }
        public TTpNFCredito? CreditNoteType { get; set; }
        public TTpNFDebito? DebitNoteType { get; set; }
        public TNFeInfNFeIdeIndPres PresenceIndicator { get; set; }
        /// <summary>
        /// Intermediary indicator (indIntermed); left out of the XML while null.
        /// </summary>
        public TNFeInfNFeIdeIndIntermed? IntermedIndicator { get; set; }
        public string SoftwareVersion { get; set; }
        public DateTime? ContDate { get; set; }
        public string ContJust { get; set; }
        public List<TNFeInfNFeIdeNFref> NFRef { get; set; }

        public override TNFeInfNFeIde ToBasic()
        {
            var ide = new TNFeInfNFeIde
            {
                cUF = UFCode,
                cNF = NFCode,
                natOp = OperationNature,
                mod = DocumentModel,
                serie = Serie,
                nNF = NFNumber,
                dhEmi = EmissionDate.ToString(DateTimeFormat, CultureInfo.InvariantCulture),
                tpNF = NFType,
                idDest = DestId,
                cMunFG = MunicipalCode,
                tpImp = PrintingType,
                tpEmis = IssueType,
                cDV = VerificationCode,
                tpAmb = AmbientType,
                finNFe = NFePurpose,
                tpNFCredito = CreditNoteType ?? default(TTpNFCredito),
                tpNFCreditoSpecified = CreditNoteType.HasValue,
                tpNFDebito = DebitNoteType ?? default(TTpNFDebito),
                tpNFDebitoSpecified = DebitNoteType.HasValue,
                indFinal = TNFeInfNFeIdeIndFinal.Item1,
                indPres = PresenceIndicator,
                indIntermed = IntermedIndicator ?? default(TNFeInfNFeIdeIndIntermed),
                indIntermedSpecified = IntermedIndicator.HasValue,
                procEmi = TProcEmi.Item0,
                verProc = SoftwareVersion,
                NFref = NFRef != null && NFRef.Count > 0 ? NFRef.ToArray() : null
            };

            // Contingency date and reason are written only for an offline (contingency) issue.
            if (IssueType != TNFeInfNFeIdeTpEmis.Item1 && ContDate.HasValue)
            {
                ide.dhCont = ContDate.Value.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
                ide.xJust = ContJust;
            }

            return ide;
        }

        public static Description FromBasic(TNFeInfNFeIde ide)
        {
            return new Description
            {
                UFCode = ide.cUF,
                NFCode = ide.cNF,
                OperationNature = ide.natOp,
                DocumentModel = ide.mod,
                Serie = ide.serie,
                NFNumber = ide.nNF,
                EmissionDate = DateTime.Parse(ide.dhEmi, CultureInfo.InvariantCulture),
                NFType = ide.tpNF,
                DestId = ide.idDest,
                MunicipalCode = ide.cMunFG,
                PrintingType = ide.tpImp,
                IssueType = ide.tpEmis,
                VerificationCode = ide.cDV,
                AmbientType = ide.tpAmb,
                NFePurpose = ide.finNFe,
                CreditNoteType = ide.tpNFCreditoSpecified ? ide.tpNFCredito : (TTpNFCredito?)null,
                DebitNoteType = ide.tpNFDebitoSpecified ? ide.tpNFDebito : (TTpNFDebito?)null,
                PresenceIndicator = ide.indPres,
                IntermedIndicator = ide.indIntermedSpecified ? ide.indIntermed : (TNFeInfNFeIdeIndIntermed?)null,
                SoftwareVersion = ide.verProc,
                ContDate = string.IsNullOrEmpty(ide.dhCont) ? (DateTime?)null : DateTime.Parse(ide.dhCont, CultureInfo.InvariantCulture),
                ContJust = ide.xJust,
                NFRef = ide.NFref?.ToList()
            };
        }
    }
}
