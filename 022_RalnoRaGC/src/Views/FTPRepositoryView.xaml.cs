using System.Windows;
using DevExpress.Xpf.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The FTP repository's settings (the preferences' "FTP" button): read from the settings, saved on OK, and then the
    /// program's copy (GlobalVars.GlobalFTPRepositoryConfig) is the saved one, as the document types' screen does.
    /// </summary>
    public partial class FTPRepositoryView : DXWindow
    {
        private readonly FTPRepositoryConfig _config = new FTPRepositoryConfig();

        public FTPRepositoryView()
        {
            InitializeComponent();
            new ConfigProvider().Get(_config);
            uiServerPassword.Password = _config.ServerPassword;
            DataContext = _config;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            _config.ServerPassword = uiServerPassword.Password;
            new ConfigProvider().Save(_config);
            GlobalVars.GlobalFTPRepositoryConfig = _config;
            DialogResult = true;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
