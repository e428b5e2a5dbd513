/*
 * Modal dialog that collects bank remittance export options into the shared view model. On
 * construction it loads the remembered path, character exclusion and due-date grouping from stored
 * settings into the view model. OK checks the payment date, saves the current values back as the
 * new defaults, sets the view model's Export flag and closes the dialog. Cancel clears the flag
 * without saving anything.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Forms;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Framework;
using System.IO;
using RalnoRa.Utils;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for BankRemittanceExportDialog.xaml
    /// </summary>
    public partial class BankRemittanceExportDialog : DevExpress.Xpf.Core.DXWindow
    {
        private BankRemittanceViewModel _viewModel;
        private BankRemittanceExportSettings _settings;

        public BankRemittanceExportDialog()
        {
            // Making the main window the owner keeps the dialog above that window while it is
            // open.
            this.Owner = System.Windows.Application.Current.MainWindow;
            InitializeComponent();

            // Por defecto siempre es asi
            this.UsePaymentDate.IsChecked = true;
        }

        public BankRemittanceExportDialog(BankRemittanceViewModel viewModel)
            : this()
        {
            // When nothing is stored yet, a fresh settings object is used and the view model keeps
            // its own values.
            _settings = ConfigHelper.Load<BankRemittanceExportSettings>("BankRemittanceExportSettings", SecondaryIdMode.Type);
            if (_settings != null)
            {
                viewModel.ExportPath = _settings.Path;
                viewModel.ExcludeChars = _settings.ExcludeChars;
                viewModel.GroupByDueDate = _settings.GroupByDate;
            }
            else
                _settings = new BankRemittanceExportSettings();
              

            // Seteamos el ViewModel
            this.DataContext = _viewModel  =viewModel;
        }

        private void uiPathSelector_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            // Only an OK result copies the chosen folder into the path box.
            if (fbd.ShowDialog().ToString() == "OK")
            {
                  uiPathSelector.Text = fbd.SelectedPath;
            }
        }


        private void uiOkBt_Click(object sender, RoutedEventArgs e)
        {
            // Without due-date grouping, the payment date must be at least two days after today:
            // if today is day 10, day 11 is rejected and day 12 is accepted.
            if (!_viewModel.GroupByDueDate)
                if (_viewModel.PaymentDate.Date < DateTime.Now.Date.AddDays(2))
                {
                    // Mensaje de error
                    MessageDispatcher.ViewMessage(ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(41021), RalnoRa.Utils.Localization.Language.Translate(41056, DateTime.Now.Date.AddDays(2).ToShortDateString()));
                    return;

                }

            // Guardamos los valores como defaults
            _settings.ExcludeChars = _viewModel.ExcludeChars;
            _settings.GroupByDate = _viewModel.GroupByDueDate;
            _settings.Path = _viewModel.ExportPath;
            // Defaults are saved only after the date check passes.
            ConfigHelper.Save<BankRemittanceExportSettings>("BankRemittanceExportSettings", _settings, SecondaryIdMode.Type);

            _viewModel.Export = true;

            this.DialogResult = true;
        }

        private void uiCancelBt_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Export = false;
            this.DialogResult = false;
        }
    }
}
