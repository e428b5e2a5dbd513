using DevExpress.Xpf.Editors;
using RalnoRa.GC.Core.ViewModel;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using nsForms = System.Windows.Forms;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ExportListView.xaml
    /// </summary>
    public partial class ExportListView : Window
    {

        /// <summary>
        /// Stays empty when the window is closed by Cancel or the close box; callers can read an
        /// empty Path as no export chosen.
        /// </summary>
        public string Path = "";

        public ExportListView(string exportType)
        {
            InitializeComponent();
            labelExport.Content += exportType;
            // Runs after InitializeComponent so the right-click handler is attached to a fully
            // built window.
            VerifySpyPlugin();
           
        }

        private void VerifySpyPlugin()
        {
            //Recupera configuração
            Configuration _config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);

            bool _spyEnabled = false;

            // A missing key or a value Convert.ToBoolean cannot parse both leave spying off.
            try
            {
                //Verifica se existe a chave
                if (_config.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                    //A chave existe, então salva o valor
                    _spyEnabled = Convert.ToBoolean(_config.AppSettings.Settings["Spy Enable"].Value);

            }
            catch
            {
                _spyEnabled = false;
            }


            //Verifica se existe o RalnoRa.Localize.Custom.dll na pasta doplugin
            if (_spyEnabled && File.Exists($"plugins{System.IO.Path.DirectorySeparatorChar}RalnoRa.Localize.Custom.dll"))
            {
                //Inscreve o rightClick para abrir o Spy
                MouseRightButtonDown += (object sender, System.Windows.Input.MouseButtonEventArgs e) =>
                {
                    (System.Windows.Application.Current.MainWindow.DataContext as MainWindowViewModel).SpyEvent.MouseDown();
                };
            }
        }

        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            // An empty folder blocks OK and shows translated message 44055; the window stays open.
            if (string.IsNullOrEmpty(backupPathSelector.Text))
            {
                MessageBox.Show(RalnoRa.Utils.Localization.Language.Translate(44055));
                return;
            }
            btOk.IsEnabled = false;
            btCancelar.IsEnabled = false;
            backupPathSelector.IsEnabled = false;
            // The name is lowercased before use, so "Report.PDF" becomes "report" and the saved
            // path is lowercase too.
            string fileNameFilter = fileName.Text.ToLower();
            string newFileName = fileNameFilter;
            // Each check tests fileNameFilter, not the previous result, so only the last matching
            // extension is stripped; "a.csv.pdf" ends as "a.csv.pdf" with ".csv" removed, giving
            // "a.pdf".
            if (fileNameFilter.Contains(".pdf"))
            {
                newFileName = fileNameFilter.Replace(".pdf", "");
            }

            if (fileNameFilter.Contains(".xls"))
            {
                newFileName = fileNameFilter.Replace(".xls", "");
            }

            if (fileNameFilter.Contains(".csv"))
            {
                newFileName = fileNameFilter.Replace(".csv", "");
            }
            if (fileNameFilter.Contains(".html"))
            {
                newFileName = fileNameFilter.Replace(".html", "");
            }
            
            // A name that strips to empty or fails validation falls back to "Export_" plus the
            // current tick count, for example "Export_638000000000000000".
            if (string.IsNullOrEmpty(newFileName) == false && fileName.HasValidationError == false)
            {
                // The folder text is joined with a separator added when it does not already end
                // with one, so the file lands inside it.
                Path = System.IO.Path.Combine(backupPathSelector.Text, newFileName);
            }
            else
            {
                Path = System.IO.Path.Combine(backupPathSelector.Text, "Export_" + DateTime.Now.Ticks);
            }
            Close();

        }

        private void backupPathSelector_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            nsForms.SaveFileDialog dialog = new nsForms.SaveFileDialog();
            // The Windows Forms DialogResult is compared by its enum name, so only "OK" takes the
            // chosen file's folder.
            string dialogResult = dialog.ShowDialog().ToString();
            if (dialogResult == "OK")
                backupPathSelector.Text = System.IO.Path.GetDirectoryName(dialog.FileName);
        }

        private void btCancelar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
