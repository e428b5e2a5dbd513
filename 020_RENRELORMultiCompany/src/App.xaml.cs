/*
 * Starts the application as a single instance and decides which window opens first. The
 * constructor switches MessageDispatcher to the client dispatcher, takes a named mutex and hooks
 * MainViewModel's static RequestConfigView event to the server configuration view. Startup then
 * loads the XML settings and tests the database connection. It opens the main window only when
 * MainViewModel reports that both the configuration file and the database exist; every other path,
 * including a failed connection, opens the configuration view instead.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using MySqlConnector;
using System.Security;
using RENRELOR.MultiCompany.ViewModel;
using RENRELOR.MultiCompany.Helpers;
using RENRELOR.MultiCompany.Views;
using System.Runtime.Versioning;
using RENRELOR.MultiCompany.Entities;
using RENRELOR.MultiCompany.Utils;
using System.Threading;
using RENRELOR.MultiCompany.Views.Wizard;
using RalnoRa.GC.Views.Wizard;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;

namespace RENRELOR.MultiCompany
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Held for the life of the process so that a second launch finds the name already taken;
        /// it is disposed in OnExit.
        /// </summary>
        private static Mutex _mutex;
        public App()
        {
            // Muda para o serviço síncrono com janelas Windows Forms para não usar as janelas em WPF dos projetos que consomem essa janela.
            MessageDispatcher.Dispatcher = new MessageDispatcherClient();
            bool createdNew;
            // With initiallyOwned true, createdNew comes back false when a mutex of this name
            // already exists, and the check below treats that as another running instance.
            _mutex = new Mutex(true, "RENRELOR.MultiCompany.Mutex", out createdNew);

            if (!createdNew)
            {
                MessageDispatcher.Dispatcher.Show("RENRELOR Multi-Company já está em execução", "Aviso", MessageButton.OK, MessageImage.Warning);
                Application.Current.Shutdown();
            }
            MainViewModel.RequestConfigView += (s, e) => ShowServerConfigView();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                var serverViewModel = new ServerViewModel();
                serverViewModel.LoadInitialXmlConfigData();

                // Garantir que os dados do XML estejam carregados antes de tentar conexão com banco de dados
                // e evitar seu ecerramento duvidoso.
                if (!ServerInfoHandler.TestingConnection(new ServerConfigData
                {
                    ServerName = ServerInfoHandler.ServerName,
                    Port = ServerInfoHandler.Port,
                    User = ServerInfoHandler.User,
                    Password = ServerInfoHandler.Password,
                    DataBaseName = ServerInfoHandler.DataBaseName
                }))
                {
                    ShowServerConfigView();
                    return;
                }

                // Created only after the connection test passes; its DatabaseEventArgs flags then
                // choose between the main window and the configuration window.
                MainViewModel mainViewModel = new MainViewModel();
                mainViewModel.Initialize();

                bool checkConfigFileExists = mainViewModel.DatabaseEventArgs.IsConfigFileExists;
                bool checkDataBaseExists = mainViewModel.DatabaseEventArgs.DoesExistDataBase;

                if (checkConfigFileExists && checkDataBaseExists)
                {
                    ShowMainWindow();
                }
                else
                {
                    ShowServerConfigView();
                }
            }
            catch (Exception ex)
            {
                // Uses the WPF MessageBox directly rather than MessageDispatcher, then shuts down;
                // the configuration view is not offered after an exception.
                System.Windows.MessageBox.Show("Erro ao inicializar a aplicação:\n" + ex.Message,
                    "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
            }
        }

        private void ShowMainWindow()
        {
            var mainWindow = new MainWindow();
            // ShowDialog blocks until the main window closes, whereas ShowServerConfigView opens
            // its window without blocking.
            mainWindow.ShowDialog();
        }

        private void ShowServerConfigView()
        {
            var serverViewModel = new ServerViewModel(false);
            var serverConfigView = new ServerConfigView(serverViewModel);
            serverConfigView.Show();
        }


        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            _mutex?.Dispose();
        }
    }
}
