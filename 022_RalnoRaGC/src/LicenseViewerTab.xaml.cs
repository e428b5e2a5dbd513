/*
 * Shows one license through data binding and lets the user save its stored file text to a .lic
 * file chosen in a save dialog.
 */
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;
using RalnoRa.License;

namespace RalnoRa.GC
{
    /// <summary>
    /// Lógica interna para LicenseViewerTab.xaml
    /// </summary>
    public partial class LicenseViewerTab : UserControl
    {
        public LicenseViewerTab(LicenceData tmpLic)
        {
            InitializeComponent();
            this.DataContext = tmpLic;
        }

        private void LicenseDownloadClick(object sender, RoutedEventArgs e)
        {
            var tmpLic = this.DataContext as LicenceData;
            // Nothing is offered when the tab is unbound or the license has no file text.
            if(tmpLic == null || string.IsNullOrWhiteSpace(tmpLic.LicenseFileContent))
                return;
            var l = new System.Windows.Forms.SaveFileDialog();
            l.Filter = "Ficheiro de Licença Nortex |*.lic";
            // The default name is the license number, so number 123 gives 123.lic.
            l.FileName = tmpLic.Number + ".lic";
            var g = l.ShowDialog();
            if (g != System.Windows.Forms.DialogResult.OK)
                return;

            System.IO.File.WriteAllText(l.FileName, tmpLic.LicenseFileContent);
            MessageDispatcher.ViewMessage("Gravado com Sucesso!", "Licenças");
        }
    }
}
