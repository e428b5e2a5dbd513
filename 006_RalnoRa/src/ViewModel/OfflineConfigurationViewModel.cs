using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The offline configuration screen (ribbon "OfflineConfiguration", OfflineConfigurationView): the connection to
    /// this machine's MySQL server that holds the offline copy of the company database (IniFile.OfflineDbPort,
    /// OfflineDbUser, OfflineDbPassword, the ones OfflineDatabaseManager and Db.Configure use), the terminals with
    /// their offline series, and the making of the offline copy for this terminal.
    /// </summary>
    public class OfflineConfigurationViewModel : ViewModelBase<TerminalBE>
    {
        private readonly TerminalPresenter _presenter = new TerminalPresenter();
        private TerminalBE _terminal;
        private int _port = IniFile.OfflineDbPort;
        private string _user = IniFile.OfflineDbUser;
        private string _password = IniFile.OfflineDbPassword;
        private string _connectionTestMessage;

        /// <summary>The offline copy was made (or failed): the screen closes its progress bar.</summary>
        public event EventHandler ProgressBarImportCloseRequest;

        public OfflineConfigurationViewModel()
        {
            ViewId = "OfflineConfigurationView";
            Terminals = _presenter.GetEntityList();
            _terminal = Terminals.FirstOrDefault(x => x.Id == IniFile.Terminal) ?? Terminals.FirstOrDefault();
        }

        /// <summary>The terminals (the screen's grid) with the offline series each one sells with.</summary>
        public List<TerminalBE> Terminals { get; }

        /// <summary>The terminal whose offline settings are saved; this machine's to begin with.</summary>
        public TerminalBE Terminal
        {
            get { return _terminal; }
            set { _terminal = value; RaisePropertyChanged(nameof(Terminal)); }
        }

        public int Port
        {
            get { return _port; }
            set { _port = value; RaisePropertyChanged(nameof(Port)); }
        }

        public string User
        {
            get { return _user; }
            set { _user = value; RaisePropertyChanged(nameof(User)); }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; RaisePropertyChanged(nameof(Password)); }
        }

        /// <summary>What the last connection test gave.</summary>
        public string ConnectionTestMessage
        {
            get { return _connectionTestMessage; }
            private set { _connectionTestMessage = value; RaisePropertyChanged(nameof(ConnectionTestMessage)); }
        }

        /// <summary>Whether this machine's MySQL server answers with the port, user and password given.</summary>
        public bool TestConnection()
        {
            try
            {
                var db = new DbUniversal(1, User, Password, "information_schema", "localhost", Port, IniFile.DbExtraOptions, IniFile.DbDriver);
                db.Open();
                db.Close();
                ConnectionTestMessage = OfflineDatabaseManager.GetStatusMessage(OfflineDatabaseManager.ProgressStatus.Successful);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                ConnectionTestMessage = OfflineDatabaseManager.GetStatusMessage(OfflineDatabaseManager.ProgressStatus.OfflineDatabaseUnavailable);
                return false;
            }
        }

        /// <summary>Keeps the connection in the terminal's ini file and saves the terminal (its offline series and account).</summary>
        public bool Save()
        {
            IniFile.OfflineDbPort = Port;
            IniFile.OfflineDbUser = User;
            IniFile.OfflineDbPassword = Password;
            IniFile.Save();
            if (_terminal == null)
                return true;
            if (_presenter.Save(_terminal, false))
            {
                if (_terminal.Id == IniFile.Terminal)
                    IniFile.TerminalConfiguration = _terminal;
                return true;
            }
            MessageDispatcher.ViewMessage(ViewMessageImage.Error, Title, Language.Translate(41951));
            return false;
        }

        /// <summary>
        /// Makes the offline copy (structure, then the company's data) off the screen's thread; the steps are
        /// told through OfflineDatabaseManager.StatusChanged, and the end through ProgressBarImportCloseRequest.
        /// </summary>
        public void InitializeOfflineDataBase()
        {
            var worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                var manager = new OfflineDatabaseManager();
                manager.InitializeOfflineDatabase();
                if (manager.Status == OfflineDatabaseManager.ProgressStatus.Successful)
                    manager.Start();
            };
            worker.RunWorkerCompleted += (s, e) =>
            {
                if (e.Error != null)
                    Log.Write(e.Error);
                ProgressBarImportCloseRequest?.Invoke(this, EventArgs.Empty);
            };
            worker.RunWorkerAsync();
        }

        public override TerminalBE Model => _terminal;

        public override PresenterBase<TerminalBE> Presenter => _presenter;

        public override Type ModelType => typeof(TerminalBE);

        public override string Title => Language.Translate(38520);

        public override MenuGroups Menu => null;

        public override PresenterBase BasePresenter => _presenter;

        public override object BaseModel => _terminal;

        protected override bool CanExecute(CommandParameter param) => true;
    }
}
