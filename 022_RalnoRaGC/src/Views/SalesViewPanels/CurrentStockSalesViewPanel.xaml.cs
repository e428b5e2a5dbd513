/*
 * Code-behind for a stock panel. Its handler opens a field chooser listing the sales document's
 * visible stock fields and saves the user's selection back to the document.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views.Spreadsheet;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views.SalesViewPanels
{
	/// <summary>
	/// Interaction logic for CurrentStockSalesViewPanel.xaml
	/// </summary>
	public partial class CurrentStockSalesViewPanel : UserControl
    {
        #region c'tor

        public CurrentStockSalesViewPanel()
        {
            this.InitializeComponent();
        }

        #endregion

        #region private methods

        /// <summary>
        /// The handler acts only when the DataContext is a SalesDocumentViewModel; otherwise it
        /// does nothing. Any exception from building or showing the dialog, or from saving, is
        /// written to the log and not rethrown.
        /// </summary>
        private void ShowStockFieldsConfiguration(object sender, EventArgs e)
        {
            try
            {
                if (this.DataContext is SalesDocumentViewModel salesDocument)
                {
                    DocumentFieldsConfigView documentFieldsConfigView = new DocumentFieldsConfigView(new ColumnChooserViewModel(false) { Columns = salesDocument.GetItemStockVisibleFields(false).ToList() });
                    // ShowDialog returns a nullable bool, and only a true result saves the chosen
                    // fields, so cancelling leaves the stored set unchanged.
                    if (documentFieldsConfigView.ShowDialog().Value)
                        salesDocument.SaveStockVisibleFields(documentFieldsConfigView.VisibleFields);
                }
            }
            catch (Exception exception)
            {
                Log.Write(exception);
            }
        }

        #endregion
    }
}
