/*
 * Dialog content for the SEPA export that holds the target file path and payment date, and uses
 * itself as DataContext. The path selector's button opens a save dialog limited to XML files, with
 * a default name built from the payment date. The process object reads ExportPath and PaymentDate
 * after the dialog closes.
 */
using DevExpress.Xpf.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Utils.WaitingDialog;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.BulkPayment
{
    /// <summary>
    /// Interaction logic for BulkPaymentSEPAExport.xaml
    /// </summary>
    public partial class BulkPaymentSEPAExport : UserControl
    {
        #region Membros de Instância
        private string _exportPath;
        /// <summary>
        /// The default is the current moment, which always passes the caller's check that the date
        /// is not before today.
        /// </summary>
        DateTime _paymentDate = DateTime.Now;
        #endregion

        #region Construtor
        public BulkPaymentSEPAExport()
        {
            this.DataContext = this;

            InitializeComponent();

            // _exportPath is still null here, so the selector starts empty.
            this.uiPathSelector.Text = _exportPath;
        }
        #endregion

        #region Membros públicos

        public string ExportPath
        {
            get
            {
                return _exportPath;
            }

            set
            {
                _exportPath = value;
            }
        }


        public DateTime PaymentDate
        {
            get
            {
                return _paymentDate;
            }
            set
            {
                _paymentDate = value;
            }
        }

        #endregion

        #region Eventos da Vista

        /// <summary>
        /// Onde escolhe o caminho para onde vai gravar o ficheiro de export
        /// </summary>
        private void uiPathSelector_DefaultButtonClick(object sender, RoutedEventArgs e)
        {

            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Filter = "xml files (*.xml)|*.xml";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.DefaultExt = ".xml";
            saveFileDialog.AddExtension = true;
            saveFileDialog.RestoreDirectory = true;
            // The default file name is "PAG" followed by a 14-digit timestamp of the payment date.
            saveFileDialog.FileName = "PAG" + _paymentDate.ToString("yyyyMMddHHmmss");

            // The Windows Forms result is compared by its name, so only an OK result counts.
            if (saveFileDialog.ShowDialog().ToString() == "OK")
            {
                // Only the selector's text is set; ExportPath is not assigned in this method.
                uiPathSelector.Text = saveFileDialog.FileName;
            }
        }

        #endregion
    }
}
