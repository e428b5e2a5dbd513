/*
 * Manages an account on a remote service and a local connector process that is given this
 * database's connection settings. Each of the three account calls first GETs a value from the
 * service, hashes it with TokenSalt into a token and POSTs form data with that token in the query
 * string. Account data is kept through ConfigProvider. Start checks license and terminal settings,
 * stops any running connector, rewrites config.ini, clears connector files when api.ini names
 * another license, then launches the connector. The reset methods repeat the stop-and-clear steps
 * and drop a fixed set of tables and triggers.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using RalnoRa.Data;
using System.Diagnostics;
using RalnoRa.Utils;
using System.Data.Common;
using RalnoRa.Entities.XD360;

namespace RalnoRa.Business.XD360
{
    public class XD360Manager
    {
        /// <summary>
        /// Appended to the hashed text in all five token computations in this class, so changing it
        /// changes every token sent.
        /// </summary>
        private const string TokenSalt = "<token-salt>";

        /// <summary>
        /// Creates the remote account in two round trips: a GET to seed the token, then a POST of
        /// the account form. It returns true only when the POST reply deserializes to a non-null
        /// XD360Account, which is then saved. Any exception, including a timeout or bad JSON, is
        /// logged and gives false.
        /// </summary>
        public bool CreateXD360Account(string password)
        {
            try
            {
                string xd360auth = "http://api.sync-service.example/";
                string xd360authURL = xd360auth + "?token={0}";

                // The body of this GET is the only varying input to the token. GetResponse waits
                // up to 5000 ms.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(xd360auth);
                request.Method = "GET";
                request.Timeout = 5000;
                request.ContentType = "application/x-www-form-urlencoded";
                WebResponse response = request.GetResponse();

                string value;
                using (Stream dataStream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(dataStream))
                    {
                        value = reader.ReadToEnd();
                    }
                }

                // The token is Utils.Hash.GetHash over the reply text followed by TokenSalt, with
                // HashType.SHA1 and ASCII bytes. A reply of abc is hashed as abc plus the salt.
                string newToken = Utils.Hash.GetHash(value + TokenSalt, Utils.Hash.HashType.SHA1, new ASCIIEncoding());

                // The form body is joined with & in the order written: mode, client name from
                // SolroMex.ClientFiscalName, license from SolroMex.Number, the password, and two
                // fixed flags.
                StringBuilder parameters = new StringBuilder();
                parameters.Append("modo=criarConta");
                parameters.Append("&nomeCliente="); // clientNAme
                parameters.Append(SolroMex.ClientFiscalName);
                parameters.Append("&licenca="); //licence
                parameters.Append(SolroMex.Number);
                parameters.Append("&password="); //password
                parameters.Append(password);
                parameters.Append("&versao=gratis");
                parameters.Append("&versaoPro=sim");
                string postData = parameters.ToString();
                // ContentLength must equal the UTF-8 byte count of the body, which can exceed
                // postData.Length. For example, ã is one char but two bytes.
                request = (HttpWebRequest)WebRequest.Create(String.Format(xd360authURL, newToken));
                request.Method = "POST";
                request.Timeout = 5000;
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(postData);
                request.ContentLength = byteArray.Length;
                using (Stream dataStream = request.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);
                }



                // NEW REQUEST WITH ANSWER
                ConfigProvider prov = new ConfigProvider();
                XD360Account account = new XD360Account();

                // GetResponse on the POST sends the body and waits for the reply, which is parsed
                // as JSON into an XD360Account.
                response = request.GetResponse();
                using (Stream dataStream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(dataStream))
                    {
                        value = reader.ReadToEnd();

                        account = Newtonsoft.Json.JsonConvert.DeserializeObject<Entities.XD360.XD360Account>(value);
                    }
                }

            
                if (account != null)
                {
                    // The caller's password is put on the account before saving, replacing any
                    // password value parsed from the reply.
                    account.password = password;
                    prov.Save(account);
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Clears local state without contacting the service: it stops connector processes, drops
        /// tables and triggers, deletes connector files and passes a fresh XD360Account to
        /// ConfigProvider.Delete. All steps share one try with an empty catch, so the first step
        /// that throws skips the rest silently. A false result from KillAllProcesses does not stop
        /// the sequence.
        /// </summary>
        public void ResetXD360LocalSettings()
        {
            try
            {
                KillAllProcesses();
                DeleteXD360TablesAndTriggers();
                DeleteConnectorFiles();
                ConfigProvider prov = new ConfigProvider();
                Entities.XD360.XD360Account account = new Entities.XD360.XD360Account();
                prov.Delete(account);
            }
            catch
            {}
        }

        /// <summary>
        /// Resets the account on the service, then restarts the connector. It has no catch, so
        /// network, database and process errors reach the caller. It throws before anything is
        /// dropped when a connector process could not be killed.
        /// </summary>
        public void ResetXD360Account()
        {

            string xd360auth = "http://api.sync-service.example/";
            string xd360authURL = xd360auth + "?token={0}";


            //Stop Connector Process If RUnning
            if (!KillAllProcesses())
                throw new Exception("Could not stop sync processes");
            //drop xd360 Tables and Triggers
            DeleteXD360TablesAndTriggers();
            // Local tables, triggers and files are already gone before the service request is
            // made.
            DeleteConnectorFiles();


            //NEW REQUEST
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(xd360auth);
            request.Method = "GET";
            request.Timeout = 5000;
            request.ContentType = "application/x-www-form-urlencoded";
            WebResponse response = request.GetResponse();

            string value;
            using (Stream dataStream = response.GetResponseStream())
            {
                using (StreamReader reader = new StreamReader(dataStream))
                {
                    value = reader.ReadToEnd();
                }
            }

            // The token scheme is the same as in CreateXD360Account: the hash of this GET's reply
            // plus TokenSalt.
            string newToken = Utils.Hash.GetHash(value + TokenSalt, Utils.Hash.HashType.SHA1, new ASCIIEncoding());

            StringBuilder parameters = new StringBuilder();
            parameters.Append("modo=resetConta");
            parameters.Append("&licenca="); //licence
            parameters.Append(SolroMex.Number);
            string postData = parameters.ToString();

            request = (HttpWebRequest)WebRequest.Create(String.Format(xd360authURL, newToken));
            request.Method = "POST";
            request.Timeout = 5000;
            request.ContentType = "application/x-www-form-urlencoded";
            byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(postData);
            request.ContentLength = byteArray.Length;
            using (Stream dataStream = request.GetRequestStream())
            {
                dataStream.Write(byteArray, 0, byteArray.Length);
            }



            // NEW REQUEST WITH ANSWER
            ConfigProvider prov = new ConfigProvider();
            XD360Account account = new XD360Account();

            // The reply is read to the end but not inspected, so success here means only that no
            // exception occurred.
            response = request.GetResponse();
            using (Stream dataStream = response.GetResponseStream())
            {
                using (StreamReader reader = new StreamReader(dataStream))
                {
                    value = reader.ReadToEnd();
                }
            }

            // Start restarts the connector only if its own checks pass, and its bool result is
            // dropped.
            Start();
        }

        #region Private Functions

        /// <summary>
        /// Delete connector related file to avoid errors
        /// </summary>
        private void DeleteConnectorFiles()
        {
            try
            {
                // Removes api.ini and conector.ini under the connector's config folder.
                // File.Delete ignores a missing file but throws for a missing folder, and the
                // empty catch then skips the remaining steps.
                string configPath = Path.Combine(Constant.PathXD360Connector, "config");
                string apiFilePath = Path.Combine(configPath, "api.ini");
                File.Delete(apiFilePath);
                apiFilePath = Path.Combine(configPath, "conector.ini");
                File.Delete(apiFilePath);

                // Ensures the tmp folder exists after a call that got this far.
                string tmpPath = Path.Combine(configPath, "tmp");
                if (!Directory.Exists(tmpPath))
                {
                    Directory.CreateDirectory(tmpPath);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Tells whether api.ini matches the current license. It returns true when the file is
        /// absent or its text contains the normalized license, and false otherwise or on any read
        /// error. Start deletes the connector files on false.
        /// </summary>
        private bool CheckApiFile()
        {
            try
            {
                string configPath = Path.Combine(Constant.PathXD360Connector, "config");
                string apiFilePath = Path.Combine(configPath, "api.ini");
                // The license is lower-cased with dots removed, so AB.12.C becomes ab12c. Contains
                // is case-sensitive, so the file must hold that exact form.
                string license = SolroMex.Number.ToLower().Replace(".", string.Empty);

                // A missing api.ini counts as a match, so Start deletes nothing.
                if (!File.Exists(apiFilePath))
                    return true;

                string apiContent = File.ReadAllText(apiFilePath);

                return apiContent.Contains(license);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Runs a fixed list of drop statements on the object from Db.CurrentDatabase.Clone(),
        /// inside StartTransaction and CommitTransaction, and returns true. On any exception it
        /// calls RollbackTransaction and rethrows.
        /// </summary>
        private bool DeleteXD360TablesAndTriggers()
        {
            var dbServer = Db.CurrentDatabase.Clone();
            string databaseName = Db.CurrentDatabase.Database;
            // The name goes inside backtick quotes, where a literal backtick is written twice: a`b
            // becomes a``b. A null name stays null and formats as an empty string.
            if (databaseName != null)
                databaseName = databaseName.Replace("`", "``");
            // if exists makes each drop a no-op when the object is absent, so the query can run
            // repeatedly. Tables are unqualified and resolve against the connection's current
            // database, while triggers name the database explicitly.
            string query = string.Format(@"
                drop table if exists odw_api;
                drop table if exists odw_config;
                drop table if exists odw_deletes;
                drop table if exists odw_firstsync;
                drop trigger if exists `{0}`.`td_docbodyscanceled`;
                drop trigger if exists `{0}`.`td_docheaderscanceled`;
                drop trigger if exists `{0}`.`td_documentsbodys`;
                drop trigger if exists `{0}`.`td_documentsheaders`;
                drop trigger if exists `{0}`.`td_employeechecking`;
                drop trigger if exists `{0}`.`td_entities`;
                drop trigger if exists `{0}`.`td_items`;
                drop trigger if exists `{0}`.`td_itemsgroups`;
                drop trigger if exists `{0}`.`td_lockedcards`;
                drop trigger if exists `{0}`.`td_seriesdiscount`;
                drop trigger if exists `{0}`.`td_tmpdocumentstables`;
                drop trigger if exists `{0}`.`td_users`;
                drop trigger if exists `{0}`.`td_xconfig`;
                drop trigger if exists `{0}`.`td_xconfigcurrency`;
                drop trigger if exists `{0}`.`td_xconfigdocumentsseries`;
                drop trigger if exists `{0}`.`td_xconfigdocumentstypes`;
                drop trigger if exists `{0}`.`td_xconfigitemstypes`;
                drop trigger if exists `{0}`.`td_xconfigpaymenttypes`;
                drop trigger if exists `{0}`.`td_xconfigsalezonesareaobjects`;
                drop trigger if exists `{0}`.`td_xconfigtaxes`;
                drop trigger if exists `{0}`.`td_xconfigterminals`;
                drop trigger if exists `{0}`.`td_xconfigterminalversion`;", databaseName);

            try
            {

                dbServer.StartTransaction();
                dbServer.ExecuteCommand(query);
                dbServer.CommitTransaction();
                return true;
            }
            catch (Exception ex)
            {
                dbServer.RollbackTransaction();
                throw ex;
            }
        }


        /// <summary>
        /// change XD360account password info
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        public bool ChangeXD360AccountPassword(Entities.XD360.XD360Account account)
        {
            try
            {
                // Uses the same GET-then-POST exchange as CreateXD360Account, posting the license
                // and account.password with mode alterarPass.
                string xd360auth = "http://api.sync-service.example/";
                string xd360authURL = xd360auth + "?token={0}";

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(xd360auth);
                request.Method = "GET";
                request.Timeout = 5000;
                request.ContentType = "application/x-www-form-urlencoded";
                WebResponse response = request.GetResponse();

                string value;
                using (Stream dataStream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(dataStream))
                    {
                        value = reader.ReadToEnd();
                    }
                }

                string newToken = Utils.Hash.GetHash(value + TokenSalt, Utils.Hash.HashType.SHA1, new ASCIIEncoding());

                StringBuilder parameters = new StringBuilder();
                parameters.Append("modo=alterarPass");
                parameters.Append("&licenca="); //licence
                parameters.Append(SolroMex.Number);
                parameters.Append("&novaPassword="); //password
                parameters.Append(account.password);
                string postData = parameters.ToString();

                request = (HttpWebRequest)WebRequest.Create(String.Format(xd360authURL, newToken));
                request.Method = "POST";
                request.Timeout = 5000;
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(postData);
                request.ContentLength = byteArray.Length;
                using (Stream dataStream = request.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);
                }



                // NEW REQUEST WITH ANSWER
                response = request.GetResponse();
                using (Stream dataStream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(dataStream))
                    {
                        value = reader.ReadToEnd();
                    }
                }

                // Success is recognized only by an exact match of the whole reply text, so extra
                // whitespace or any other wording gives false. Only then is the account saved;
                // other replies are logged.
                if (value.ToString() == "password alterada com sucesso")
                {
                    ConfigProvider prov = new ConfigProvider();
                    prov.Save(account);
                    return true;
                }

                Log.Write("XD360 : " + value.ToString());
                return false;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Get XD360 URL inc Login info
        /// </summary>
        /// <returns></returns>
        public string GetXD360url()
        {
            try
            {
                string xd360authURL = "http://portal.sync-service.example/auth/?token={0}";

                // Unlike the account calls, the first request is a POST whose id is the license
                // and whose token hashes SolroMex.Number plus TokenSalt.
                string token = Utils.Hash.GetHash(SolroMex.Number + TokenSalt, Utils.Hash.HashType.SHA1, new ASCIIEncoding());

                // create request
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://portal.sync-service.example/auth/");
                request.Method = "POST";
                request.Timeout = 5000;
                request.ContentType = "application/x-www-form-urlencoded";

                // Create POST data and convert it to a byte array.
                string postData = "id=" + SolroMex.Number + "&token=" + token;
                byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(postData);
                request.ContentLength = byteArray.Length;
                using (Stream dataStream = request.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);
                }

                // Get the response.
                WebResponse response = request.GetResponse();

                // Get the stream containing content returned by the server.
                string value;
                using (Stream dataStream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(dataStream))
                    {
                        value = reader.ReadToEnd();
                    }
                }

                // The POST's reply is hashed with TokenSalt again and placed in the returned URL.
                // Any exception returns an empty string, which callers must check for.
                string newToken = Utils.Hash.GetHash(value + TokenSalt, Utils.Hash.HashType.SHA1, new ASCIIEncoding());

                return string.Format(xd360authURL, newToken);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Check if XD360 account exists
        /// </summary>
        /// <returns></returns>
        public bool CheckAccount()
        {
            ConfigProvider prov = new ConfigProvider();
            Entities.XD360.XD360Account account = new Entities.XD360.XD360Account();

            try
            {
                // Returns the result of ConfigProvider.Get for a fresh XD360Account, and an
                // exception counts as no account.
                if (!prov.Get(account))
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// using config.ini and api.ini files start connector
        /// if connector to XD360 enabled: check local .ini files, create/replace those files if needed
        /// get database info from .ini files
        /// start connector
        /// </summary>
        public bool Start()
        {
            // Checks run in order: license option, attached debugger, then active protection and
            // the SyncWithXD360 setting. Only the last branch can return true. Under a debugger
            // nothing is logged and no connector starts.
            if (!FunctionValidation.LicenseCanUseOption())
            {
                Console.WriteLine("XD360: License is demo. No connector needed!");
                return false;
            }
            else if (Debugger.IsAttached)
            {
                return false;
            }
            else if (!SolroMex.IsActiveProtectionExpired && IniFile.TerminalConfiguration.TerminalMisc.SyncWithXD360)
            {
                // With no stored account it returns false before touching anything. Otherwise the
                // connector is stopped before config.ini is rewritten and files are deleted, so it
                // is not running while they change. Exceptions from ConfigProvider, the file
                // writes or the launch reach the caller, and true follows only a successful
                // launch.
                ConfigProvider prov = new ConfigProvider();
                XD360Account account = new XD360Account();
                try
                {
                    //check xd360 account
                    if (!prov.Get(account))
                    {
                        Console.WriteLine("There is no XD 360 Account!");
                        //no account, do not do anything
                        return false;
                    }

                    //Stop Connector Process If RUnning
                    KillAllProcesses();

                    //create/replace config.ini file with database info
                    CreateOrReplaceIniFile();

                    // Verify if account changed and delete connector files so a new sync occurs
                    if (!CheckApiFile())
                        DeleteConnectorFiles();

                    //initialize connector
                    InitializeConnector();

                }
                catch (Exception)
                {
                    throw;
                }

                return true;
            }
            else
            {
                Console.WriteLine("Is Active protection Expired:" + (SolroMex.IsActiveProtectionExpired ? "True" : "False"));
                Console.WriteLine("Is SyncWithXD360:" + (IniFile.TerminalConfiguration.TerminalMisc.SyncWithXD360 ? "True" : "False"));
                return false;
            }
        }

        /// <summary>
        /// initialize XD360 Connector process
        /// </summary>
        public void InitializeConnector()
        {
            try
            {
                // The executable path is plain concatenation, so Constant.PathXD360Connector must
                // end with a separator. The working directory is that folder's full path, and
                // Process.Start returns without waiting for the connector.
                ProcessStartInfo startInfo =
                    new ProcessStartInfo(Constant.PathXD360Connector + "XD360sync.exe", "/LicFile=" + Constant.LicFile);
                startInfo.WindowStyle = ProcessWindowStyle.Minimized;

                startInfo.WorkingDirectory = Path.GetFullPath(Constant.PathXD360Connector);
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// get terminal config and create/replace config.ini file
        /// </summary>
        public void CreateOrReplaceIniFile()
        {
            Console.WriteLine("XD360: Path to config is " + Path.Combine(Constant.PathXD360Connector, "config") + Path.DirectorySeparatorChar + "config.ini");
            try
            {
                // Fills config.ini from IniFile's database settings and SolroMex.Number, at
                // config/config.ini under the connector path.
                CreateOrReplaceIniFile(Path.Combine(Constant.PathXD360Connector, "config") + Path.DirectorySeparatorChar + "config.ini", IniFile.DbServer,
                                       IniFile.DbName, IniFile.DbUser, IniFile.DbPassword, IniFile.DbPort.ToString(), SolroMex.Number);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// create or replace config.ini file
        /// </summary>
        /// <param name="iniFileName"></param>
        /// <param name="server"></param>
        /// <param name="database"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="port"></param>
        /// <param name="licNumber"></param>
        public void CreateOrReplaceIniFile(string iniFileName, string server,
                                           string database, string userName, string password, string port, string licNumber)
        {
            // Values go between double quotes exactly as given; a server srv yields the line
            // servidor = "srv".
            StringBuilder iniContents = new StringBuilder();

            iniContents.AppendLine("[base-de-dados]");
            iniContents.AppendLine("servidor = \"" + server + "\"");
            iniContents.AppendLine("basededados = \"" + database + "\"");
            iniContents.AppendLine("username = \"" + userName + "\"");
            iniContents.AppendLine("password = \"" + password + "\"");
            iniContents.AppendLine("porta = \"" + port + "\"");
            iniContents.AppendLine("[config]");
            // The last line has no trailing line break. WriteAllText then replaces any existing
            // file in full.
            iniContents.Append("licenca = \"" + licNumber + "\"");

            try
            {
                File.WriteAllText(iniFileName, iniContents.ToString());
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// check if XD360Sync process is running
        /// </summary>
        /// <returns></returns>
        public bool IsConnectorRunning()
        {
            Process[] connectorProcess;
            // Matches by process name without extension, and any count above zero means running.
            connectorProcess = Process.GetProcessesByName("XD360Sync");
            if (connectorProcess != null && connectorProcess.Length != 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Terminate running process if running
        /// </summary>
        /// <returns></returns>
        public bool KillAllProcesses()
        {
            // Starts true and turns false if any Kill throws, for example on access denied or a
            // process that already exited. Each failure is logged and the loop continues. With no
            // matching process it returns true, and it never waits for the killed processes to
            // exit.
            bool success = true;
            // Check if connector process is running 
            Process[] connectorProcess;
            connectorProcess = Process.GetProcessesByName("XD360Sync");
            if (connectorProcess != null && connectorProcess.Length != 0)
            {
                //kill process
                for (int i = 0; i < connectorProcess.Length; i++)
                {
                    try
                    {
                        connectorProcess[i].Kill();
                    }
                    catch (Exception ex)
                    {
                        success = false;
                        Log.Write(ex);
                    }
                }

            }
            return success;
        }
        #endregion
    }
}
