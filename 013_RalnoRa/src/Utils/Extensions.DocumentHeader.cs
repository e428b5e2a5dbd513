using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public static partial class Extensions
    {
        /// <summary>
        /// Angola prints the document number in its SAF-T form, "Nature: TYPE KEYSERIES/NUMBER"
        /// (the year before the series when the settings ask for it).
        /// </summary>
        public static string GetDocumentIdentifierAO(this DocumentHeaderBE document, XConfigDocumentsTypesBE documentType)
        {
            bool includeYear = GlobalVars.GlobalXConfigBE?.OtherConfigurations?.AO_IncludeYearInDocIdentifiers ?? false;
            string year = includeYear ? document.CreationDate.Year.ToString() : string.Empty;
            return $"{documentType?.Nature}: {document.InvoiceType} {document.DocumentKeyId}{year}{document.SerieId}/{document.Number}";
        }
    }
}
