using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views.Helpers
{
    /// <summary>
    /// The cell editors of the document lines grid (point of sale and document lines control), by
    /// field: the attributes and quantity popups the screens fill when a cell is edited, the price
    /// choices of the line's item, the taxes and the warehouses. A column the grid lacks is skipped.
    /// </summary>
    internal static class SalesDetailsGridEditors
    {
        /// <summary>The tax list is made on the screen's first call (classInitialize) and kept after.</summary>
        public static void Apply(GridControl grid, ref ComboBoxEditSettings taxListCombo, bool classInitialize)
        {
            if (grid?.Columns == null)
                return;

            if (taxListCombo == null || classInitialize)
                taxListCombo = new ComboBoxEditSettings { ItemsSource = GlobalVars.GlobalListTaxes, DisplayMember = "Description", ValueMember = "Id" };

            Set(grid, "AttributesHolder", new PopupBaseEditSettings());
            Set(grid, "UnitPrice", new ComboBoxEditSettings { IsTextEditable = true });
            Set(grid, "DefaultTaxId", taxListCombo);
            Set(grid, "OriginWarehouse", new ComboBoxEditSettings { ItemsSource = GlobalVars.GlobalListWarehouses, DisplayMember = "Description", ValueMember = "Id" });

            // The quantity calculator keeps the mask the column had (the unit's decimals).
            GridColumn quantity = grid.Columns.GetColumnByFieldName("Quantity");
            if (quantity != null)
            {
                var calc = new CalcEditSettings { AcceptsReturn = true };
                if (quantity.EditSettings is TextEditSettings text)
                {
                    calc.MaskType = text.MaskType;
                    calc.Mask = text.Mask;
                    calc.MaskUseAsDisplayFormat = text.MaskUseAsDisplayFormat;
                }
                quantity.EditSettings = calc;
            }
        }

        private static void Set(GridControl grid, string fieldName, BaseEditSettings settings)
        {
            GridColumn column = grid.Columns.GetColumnByFieldName(fieldName);
            if (column != null)
                column.EditSettings = settings;
        }
    }
}
