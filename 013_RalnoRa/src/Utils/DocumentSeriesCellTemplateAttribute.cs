/*
 * Attribute that links a column to the "cell_documentsSeries" template and the global document
 * series list. The parameters are built per instance by the field initializer.
 */
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public class DocumentSeriesCellTemplateAttribute : ListCellTemplateAttribute
    {
        public override object Parameters
        {
            get => _listCellTemplateAttributeParameters;
        }

        private ListCellTemplateAttributeParameters _listCellTemplateAttributeParameters = new ListCellTemplateAttributeParameters<XConfigDocumentsSeriesBE>(GlobalVars.GlobalListXConfigDocumentsSeries, "cell_documentsSeries");



    }
}
