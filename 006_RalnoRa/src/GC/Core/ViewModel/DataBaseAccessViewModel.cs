/*
 * Holds the database connection settings for an editing form, backed by the static IniFile store.
 * The constructor copies the stored values into the fields, the bound properties edit them, and
 * SaveIniFile writes them back and persists them. ExistModifications compares the fields with what
 * IniFile currently holds. The IDataErrorInfo indexer sets one flag per checked field in _error,
 * which ValidateConForm reads. TestCon and TestDBExists try a MySqlConnector connection with the
 * current values.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using MySqlConnector;
using RalnoRa.GC.Core.Model;

namespace RalnoRa.GC.Core.ViewModel {
    public class DataBaseAccessViewModel : ViewModelBase, System.ComponentModel.IDataErrorInfo {


        public DataBaseAccessViewModel() {
            // Loading writes the backing fields directly, so no change notifications are raised
            // while the object is being built.
            LoadIniFile();
        }

        private string _server;

        public string Server {
            get { return _server; }
            set {

                _server = value;
                RaisePropertyChanged("Server");
            }
        }

        private int _port;

        public int Port {
            get { return _port; }
            set {
                _port = value;
                RaisePropertyChanged("Port");
            }
        }

        private string _userServer;

        public string UserServer {
            get { return _userServer; }
            set {

                _userServer = value;
                RaisePropertyChanged("UserServer");
            }
        }

        private string _passServer;

        public string PassServer {
            get { return _passServer; }
            set {
                // A null value keeps the previous password, but the notification is still raised,
                // so bindings read back the old value.
                if (value != null) {
                    _passServer = value;

                }
                RaisePropertyChanged("PassServer");
            }
        }
        private string _db;

        public string DB {
            get { return _db; }
            set {
                _db = value;
                RaisePropertyChanged("DB");
            }
        }

        private bool _ignoreVerifyDatabase;

        public bool IgnoreVerifyDatabase {
            get { return _ignoreVerifyDatabase; }
            set {
                _ignoreVerifyDatabase = value;
                RaisePropertyChanged("IgnoreVerifyDatabase");
            }
        }

        private void LoadIniFile() {
            _server = RalnoRa.Utils.IniFile.DbServer;
            _port = RalnoRa.Utils.IniFile.DbPort;
            _userServer = RalnoRa.Utils.IniFile.DbUser;
            _passServer = IniFile.DbPassword;
            _db = IniFile.DbName;
            _ignoreVerifyDatabase = IniFile.IgnoreMySQLVersionCheck;
           
        }

        /// <summary>
        /// Copies all six fields into IniFile before calling Save, so after this ExistModifications
        /// compares against the values just written.
        /// </summary>
        public void SaveIniFile() {
            IniFile.DbServer = _server;
            IniFile.DbPort = _port;
            IniFile.DbUser = _userServer;
            IniFile.DbPassword = _passServer;
            IniFile.DbName = _db;
            RalnoRa.Utils.IniFile.IgnoreMySQLVersionCheck = _ignoreVerifyDatabase;
            RalnoRa.Utils.IniFile.Save();
        }
        /// <summary>
        /// One flag per validated field, in the order Server, Port, UserServer, PassServer, DB. All
        /// start false, so ValidateConForm returns true before the indexer has been queried for any
        /// field.
        /// </summary>
        private bool[] _error = new bool[5];

        private bool _errorCon = true;

        public bool ErrorCon {
            get { return _errorCon; }
            set { _errorCon = value; }
        }

        /// <summary>
        /// Returns true only when none of the five flags is set. Flags change only when the indexer
        /// is read, usually by binding validation, so a field that was never validated counts as
        /// valid.
        /// </summary>
        public bool ValidateConForm() {
            if (!_error[0] && !_error[1] && !_error[2] && !_error[3] && !_error[4]) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The connection string has no database name, so success only shows that the server
        /// accepted the host, port and credentials. For example, Server "db1" and Port 3306 give
        /// "server=db1;port=3306;uid=…". Any exception from Open becomes false, and finally closes
        /// the connection in both outcomes.
        /// </summary>
        public bool TestCon() {
            
            MySqlConnection _conn = new MySqlConnection("server=" + Server + ";" + "port=" + Port + ";" + "uid="
                + UserServer + ";" + "pwd=" + PassServer + ";");
            try {

                _conn.Open();
                return true;
            }
            catch (Exception) {
                return false;
            }
            finally {
                _conn.Close();
            }
        }
        /// <summary>
        /// Same as TestCon but adds database=DB, so Open also fails when the login works but MySQL
        /// will not open that database for the user.
        /// </summary>
        public bool TestDBExists() {
            MySqlConnection _conn = new MySqlConnection("server=" + Server + ";" + "port=" + Port + ";" + "uid="
                + UserServer + ";" + "pwd=" + PassServer + ";" + "database=" + DB + ";");
            try {
                _conn.Open();
                return true;
            }
            catch (Exception) {
                return false;
            }
            finally {
                _conn.Close();
            }
        }

        /// <summary>
        /// Checks the fields against IniFile one at a time and returns at the first difference. It
        /// returns false only when all six match.
        /// </summary>
        public bool ExistModifications() {
            if(IniFile.DbServer != _server){
                return true;
            }
            if(IniFile.DbPort != _port){
                return true;
            }
            if (IniFile.DbUser != _userServer){
                return true;
            }
            if (IniFile.DbPassword != _passServer){
                return true;
            }
            if (IniFile.DbName != _db){
                return true;
            }
            if (IniFile.IgnoreMySQLVersionCheck != _ignoreVerifyDatabase){
                return true;
            }
                 
            return false;
        }

        /// <summary>
        /// The indexer returns this same fixed text for every failing field.
        /// </summary>
        public string Error {
            get { return "error"; }
        }

        /// <summary>
        /// For the five known names, returns null and clears the field's flag when the value is
        /// present, or sets the flag and returns Error when it is missing. Any other column name
        /// skips the switch and also returns Error, without touching any flag.
        /// </summary>
        public string this[string columnName] {
            get {
                switch (columnName) {
                    case "Server":
                        if (!string.IsNullOrEmpty(Server)) {
                            _error[0] = false;
                            return null;
                        }
                        _error[0] = true;
                        break;

                    case "Port":
                        // Only 0 counts as missing. Any other int, including a negative one,
                        // passes.
                        if (Port != 0) {
                            _error[1] = false;
                            return null;
                        }
                        _error[1] = true;
                        break;
                    case "UserServer":
                        if (!string.IsNullOrEmpty(this.UserServer)) {
                            _error[2] = false;
                            return null;
                        }
                        _error[2] = true;
                        break;
                    case "PassServer":
                        if (!string.IsNullOrEmpty(this.PassServer)) {
                            _error[3] = false;
                            return null;
                        }
                        _error[3] = true;
                        break;
                    case "DB":
                        if (!string.IsNullOrEmpty(this.DB)) {
                            _error[4] = false;
                            return null;
                        }
                        _error[4] = true;
                        break;
                }
                return this.Error;
            }
        }

        /// <summary>
        /// This view model has no model type, menu, presenter or base model, so these overrides
        /// return null. CanExecute allows every command.
        /// </summary>
        public override Type ModelType {
            get { return null; }
        }

        public override string Title {
            get { return Language.Translate(34698); }
        }

        public override MenuGroups Menu {
            get { return null; }
        }

        protected override bool CanExecute(CommandParameter param) {
            return true;
        }

        public override PresenterBase BasePresenter {
            get { return null; }
        }

        public override object BaseModel {
            get { return null; }
        }
   }
}
