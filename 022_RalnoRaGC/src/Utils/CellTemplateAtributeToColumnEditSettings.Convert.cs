using System;
using System.Globalization;
using RalnoRa.Utils;

namespace RalnoRa.GC.Utils
{
    public partial class CellTemplateAtributeToColumnEditSettings
    {
        /// <summary>
        /// The editor of a grid column from its cell template (values[0]), with the column's
        /// alignment (values[1]) and, for image and extension-table columns, the column itself
        /// (values[2]), which they bind. A column without a template gets an editor only for an
        /// alignment.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object result = null;
            var cellTemplate = values != null && values.Length > 0 ? values[0] as CellTemplateAttribute : null;
            if (cellTemplate is EnumCellTemplateAttribute enumTemplate)
                result = cell_enum(enumTemplate);
            else if (cellTemplate is EnumObjectCellTemplateAttribute enumObjectTemplate)
                result = cell_enumObject(enumObjectTemplate);
            else if (cellTemplate is AmountCellTemplateAttribute amountTemplate)
                result = cell_amount(amountTemplate);
            else if (cellTemplate is QuantityCellTemplateAttribute quantityTemplate)
                result = cell_quantity(quantityTemplate);
            else if (cellTemplate is ListCellTemplateAttribute listTemplate)
                result = cell_list(listTemplate);
            else if (cellTemplate is SearchCellTemplateAttribute searchTemplate)
                result = cell_search(searchTemplate);
            else if (cellTemplate is ImageTemplateAttribute)
                result = cell_image(cellTemplate, values);
            else if (cellTemplate is ExtendableObjectCellTemplateAttribute)
                cell_extendableObject_customValue(cellTemplate, values);

            var alignment = values != null && values.Length > 1 && values[1] is ColumnHorizontalContentAlignment columnAlignment
                ? columnAlignment
                : ColumnHorizontalContentAlignment.Default;
            return horizontalAlignment(result, alignment);
        }
    }
}
