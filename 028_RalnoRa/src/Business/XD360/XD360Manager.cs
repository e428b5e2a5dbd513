/*
 * Drives an external sync connector and the remote account tied to the current license. Each
 * account call first fetches a token with a GET, passes that token plus a fixed suffix to
 * Hash.GetHash as SHA1, then POSTs a URL-encoded form to the same base address with the hash as
 * the token query parameter. Account data is saved through ConfigProvider only after a successful
 * reply. Start checks the license, debugger, protection and terminal setting. It then stops
 * running XD360Sync processes, rewrites config.ini, clears stale connector files and launches the
 * executable. ResetXD360Account runs these steps in order: stop processes, drop database objects,
 * delete files, post the remote reset, and restart.
 */
using System;
using System.Linq;
using System.Text;
using RalnoRa.Entities.XD360;
using System.Diagnostics;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Utils;


namespace RalnoRa.Business.XD360
{
    /// <summary>
    /// Holds no fields, so every call builds its own requests, ConfigProvider and process handles,
    /// and calls do not depend on one another's state.
    /// </summary>
    public class XD360Manager
    {
        #region Public Methods

        public XD360Manager()
        {
        }


        /// <summary>
        /// Registers a remote account for the current license and keeps the server's JSON reply as
        /// the local account. Returns false when the reply deserializes to null or any step throws.
        /// Exceptions are logged and not rethrown.
        /// </summary>
        public bool CreateXD360Account(string password)
        {
            try
            {

                string uri = "http://api.sync-service.example/";
                string endpoint = uri + "?token={0}";


                // This GET exists only to obtain the token whose hash authorises the POST, so it
                // must come first.
                HttpWebRequest req =   (HttpWebRequest)WebRequest.Create(uri);
                req.Method = "GET";
                req.Timeout = 5000;
                req.ContentType = "application/x-www-form-urlencoded";
                WebResponse response = req.GetResponse();
                string _strToken;
                using (var s = response.GetResponseStream())
                using (var sr = new StreamReader(s))
                {
                    _strToken = sr.ReadToEnd();
                }
                // The token is combined with the fixed suffix and passed to Hash.GetHash as SHA1
                // with ASCII encoding. A new token per call means a new hash per call.
                string _hash = Hash.GetHash(_strToken + "HASH_SECRET_PLACEHOLDER", Hash.HashType.SHA1, new ASCIIEncoding());


                StringBuilder sb = new StringBuilder();
                sb.Append("modo=criarConta");
                // Every value is URL-encoded so characters like & or = in the name or password
                // cannot split or add form fields.
                sb.Append("&nomeCliente=" + WebUtility.UrlEncode(SolroMex.ClientFiscalName));
                sb.Append("&licenca=" + WebUtility.UrlEncode(SolroMex.Number));
                sb.Append("&password=" + WebUtility.UrlEncode(password));
                sb.Append("&versao=gratis");
                sb.Append("&versaoPro=sim");


                string url = sb.ToString();

                req = (HttpWebRequest)WebRequest.Create(string.Format(endpoint, _hash));
                req.Method = "POST";
                req.Timeout = 5000;
                req.ContentType = "application/x-www-form-urlencoded";
                // ContentLength must be the UTF-8 byte count, not the character count. For
                // example, a password containing "é" adds two bytes.
                byte[] sentData = System.Text.Encoding.UTF8.GetBytes(url);
                req.ContentLength = sentData.Length;
                using (System.IO.Stream sendStream = req.GetRequestStream())
                {
                    sendStream.Write(sentData, 0, sentData.Length);
                }

                ConfigProvider conf = new ConfigProvider();

                XD360Account _account = new XD360Account();
                response = req.GetResponse();

                using (var s = response.GetResponseStream())
                using (var sr = new StreamReader(s))
                {
                    _strToken = sr.ReadToEnd();
                    // Invalid JSON throws and ends up in the catch block, giving false. A JSON
                    // null body yields null and reaches the else branch.
                    _account = JsonConvert.DeserializeObject<XD360Account>(_strToken);
                }


                if (_account != null)
                {
                    // The password field is overwritten with the caller's value before saving, so
                    // the stored account holds what was passed in, whatever the reply contained.
                    _account.password = password;
                    conf.Save(_account);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Timeouts (5000 ms per request), HTTP error statuses and deserialization errors
                // all end here.
                Log.Write(ex);
                return false;
            }
        }
        
        /// <summary>
        /// Has no try/catch, so every failure reaches the caller. Connector processes must be
        /// stopped before the database objects and files are removed; if any kill fails, nothing
        /// else runs.
        /// </summary>
        public void ResetXD360Account()
        {
            string uri = "http://api.sync-service.example/";
            string endpoint = uri + "?token={0}";

            // KillAllProcesses returns false if even one Kill threw, while it still tries the
            // others.
            if (!this.KillAllProcesses())
                throw new Exception("Could not stop sync processes");

            this.DeleteXD360TablesAndTriggers();
            this.DeleteConnectorFiles();

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
            req.Method = "GET";
            req.Timeout = 5000;
            req.ContentType = "application/x-www-form-urlencoded";
            WebResponse response = req.GetResponse();
            string _strToken;
            using (var s = response.GetResponseStream())
            using (var sr = new StreamReader(s))
            {
                _strToken = sr.ReadToEnd();
            }
            string _hash = Hash.GetHash(_strToken + "HASH_SECRET_PLACEHOLDER", Hash.HashType.SHA1, new ASCIIEncoding());


            StringBuilder sb = new StringBuilder();
            // Only the mode and the license number are sent for a reset.
            sb.Append("modo=resetConta");
            sb.Append("&licenca=" + WebUtility.UrlEncode(SolroMex.Number));

            

            string url = sb.ToString();

            req = (HttpWebRequest)WebRequest.Create(string.Format(endpoint, _hash));
            req.Method = "POST";
            req.Timeout = 5000;
            req.ContentType = "application/x-www-form-urlencoded";
            byte[] sentData = System.Text.Encoding.UTF8.GetBytes(url);
            req.ContentLength = sentData.Length;
            using (System.IO.Stream sendStream = req.GetRequestStream())
            {
                sendStream.Write(sentData, 0, sentData.Length);
            }

            ConfigProvider conf = new ConfigProvider();

            XD360Account _account = new XD360Account();
            response = req.GetResponse();

            using (var s = response.GetResponseStream())
            using (var sr = new StreamReader(s))
            {
                // The reply body is read but not inspected, so only an exception from GetResponse
                // stops the reset before Start.
                _strToken = sr.ReadToEnd();
            }

            // Start's result is not checked. It returns false without relaunching for a demo
            // license, an attached debugger, expired protection, sync turned off or no saved
            // account.
            this.Start();
        }


        /// <summary>
        /// Removes api.ini and conector.ini from the connector's config folder and makes sure a tmp
        /// subfolder exists. File.Delete does nothing for a missing file, but a missing config
        /// folder or a locked file throws, and the empty catch lets callers carry on.
        /// </summary>
        private void DeleteConnectorFiles()
        {
            try
            {
                var XD360ConfPath = Path.Combine(Constant.PathXD360Connector, "config");
                var fileName = Path.Combine(XD360ConfPath, "api.ini");
                File.Delete(fileName);
                fileName = Path.Combine(XD360ConfPath, "conector.ini");
                File.Delete(fileName);
                var tmpPath = Path.Combine(XD360ConfPath, "tmp");
                if (!Directory.Exists(tmpPath))
                    Directory.CreateDirectory(tmpPath);
            }
            catch { }
        }

        /// <summary>
        /// Returns true when api.ini is absent or its text contains the license number lowercased
        /// with dots removed; for example, "AB.12.3" is searched as "ab123". The match is
        /// case-sensitive against the raw file text. Read errors give false, which makes Start
        /// delete the connector files.
        /// </summary>
        private bool CheckApiFile()
        {
            try
            {
                var XD360ConfPath = Path.Combine(Constant.PathXD360Connector, "config");
                var fileName = Path.Combine(XD360ConfPath, "api.ini");
                var bd = SolroMex.Number.ToLower().Replace(".", string.Empty);
                if (!File.Exists(fileName)) return true;
                var fileContents = File.ReadAllText(fileName);
                return fileContents.Contains(bd);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Drops four odw_ tables and a fixed list of td_ triggers in the current database as one
        /// command inside a transaction on a cloned connection. It returns true or throws; it never
        /// returns false.
        /// </summary>
        private bool DeleteXD360TablesAndTriggers()
        {
            var db = Db.CurrentDatabase.Clone();
            // The database name is escaped by doubling backticks, so a`b becomes `a``b` inside the
            // identifier quotes. A null name becomes empty.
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
                drop trigger if exists `{0}`.`td_xconfigterminalversion`;", (Db.CurrentDatabase.Database ?? string.Empty).Replace("`", "``"));
            try
            {
                db.StartTransaction();
                db.ExecuteCommand(query);
                db.CommitTransaction();
                return true;
            }
            catch (Exception ex)
            {
                // The rollback happens on the cloned connection before the exception is passed up
                // to ResetXD360Account.
                db.RollbackTransaction();
                throw ex;
            }
        }

        #region Account

        /// <summary>
        /// Sends account.password as the new password. The call succeeds only when the reply body
        /// equals the expected text exactly, case and spacing included. Any other reply is logged
        /// and returns false. On success the whole passed account is saved, not just its password.
        /// A null account throws inside the try and returns false.
        /// </summary>
        public bool ChangeXD360AccountPassword(XD360Account account)
        {
            try
            {

                string uri = "http://api.sync-service.example/";
                string endpoint = uri + "?token={0}";


                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
                req.Method = "GET";
                req.Timeout = 5000;
                req.ContentType = "application/x-www-form-urlencoded";
                WebResponse response = req.GetResponse();
                string _strToken;
                using (var s = response.GetResponseStream())
                using (var sr = new StreamReader(s))
                {
                    _strToken = sr.ReadToEnd();
                }
                string _hash = Hash.GetHash(_strToken + "HASH_SECRET_PLACEHOLDER", Hash.HashType.SHA1, new ASCIIEncoding());

                StringBuilder sb = new StringBuilder();
                sb.Append("modo=alterarPass");

                sb.Append("&licenca=" + WebUtility.UrlEncode(SolroMex.Number));

                sb.Append("&novaPassword=" + WebUtility.UrlEncode(account.password));

                string url = sb.ToString();

                req = (HttpWebRequest)WebRequest.Create(string.Format(endpoint, _hash));
                req.Method = "POST";
                req.Timeout = 5000;
                req.ContentType = "application/x-www-form-urlencoded";
                byte[] sentData = System.Text.Encoding.UTF8.GetBytes(url);
                req.ContentLength = sentData.Length;
                using (System.IO.Stream sendStream = req.GetRequestStream())
                {
                    sendStream.Write(sentData, 0, sentData.Length);
                }

                
                response = req.GetResponse();

                using (var s = response.GetResponseStream())
                using (var sr = new StreamReader(s))
                {
                    _strToken = sr.ReadToEnd();
                }


                if (_strToken.ToString() == "password alterada com sucesso")
                {
                    ConfigProvider conf = new ConfigProvider();
                    conf.Save(account);
                    return true;
                }
                else
                {
                    Log.Write("XD360 : " + _strToken.ToString());
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Builds a login URL in two hashing rounds. First it hashes the license number and POSTs
        /// it as id and token to the auth endpoint. Then it hashes the reply body and places that
        /// hash in the auth URL template. Returns an empty string on any failure.
        /// </summary>
        public string GetXD360url()
        {
            try
            {
                string uri = "http://demo.sync-service.example/auth/?token={0}";

                string hash = Hash.GetHash(SolroMex.Number + "HASH_SECRET_PLACEHOLDER", Hash.HashType.SHA1, new ASCIIEncoding());

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://demo.sync-service.example/auth/");
                req.Method = "POST";
                req.Timeout = 5000;
                req.ContentType = "application/x-www-form-urlencoded";

                // The plain license number goes as id and its hash as token, both URL-encoded.
                string strPostData = "id=" + WebUtility.UrlEncode(SolroMex.Number) + "&token=" + WebUtility.UrlEncode(hash);

                byte[] sentData = System.Text.Encoding.UTF8.GetBytes(strPostData);
                req.ContentLength = sentData.Length;

                using (System.IO.Stream sendStream = req.GetRequestStream())
                {
                    sendStream.Write(sentData, 0, sentData.Length);
                }

                WebResponse response = req.GetResponse();

                string _strToken;

                using (var s = response.GetResponseStream())
                using (var sr = new StreamReader(s))
                {
                    _strToken = sr.ReadToEnd();
                }

                string _hash = Hash.GetHash(_strToken + "HASH_SECRET_PLACEHOLDER", Hash.HashType.SHA1, new ASCIIEncoding());

                return string.Format(uri, _hash);
            }
            catch(Exception ex)
            {
                Log.Write(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns true only when ConfigProvider.Get reports that a saved XD360Account exists.
        /// Exceptions give false. The filled account object is discarded.
        /// </summary>
        public bool CheckAccount()
        {
            var confP = new ConfigProvider();
            var acc = new XD360Account();
            try
            {
                var exists = confP.Get(acc);

                if (!exists)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        #endregion

        #region Connector

        /// <summary>
        /// Returns true only after the connector launch has been started. It returns false for a
        /// demo license, an attached debugger, expired protection, sync turned off, or no saved
        /// account, logging a reason to the console in most of these cases.
        /// </summary>
        public bool Start()
        {
            if (!FunctionValidation.LicenseCanUseOption())
            {
                Console.WriteLine("XD360: License is demo. No connector needed!");
                return false;
            }

            // Under a debugger the connector is never launched, and no console message is written.
            if (Debugger.IsAttached)
            {
                return false;
            }

            if (!SolroMex.IsActiveProtectionExpired && IniFile.TerminalConfiguration.TerminalMisc.SyncWithXD360)
            {
                var confP = new ConfigProvider();
                var acc = new XD360Account();
                try
                {
                    var exists = confP.Get(acc);
                    if (!exists)
                    {
                        Console.WriteLine("There is no XD 360 Account!");
                        return false;
                    }
                    // The kill result is not checked. Config is then rewritten, stale api.ini and
                    // conector.ini are removed when they name another license, and the connector
                    // is launched.
                    this.KillAllProcesses();
                    this.CreateOrReplaceIniFile();
                    if (!this.CheckApiFile()) this.DeleteConnectorFiles();
                    this.InitializeConnector();
                }
                catch (Exception)
                {
                    // Rethrows unchanged, so file-write and process-start errors reach the caller
                    // after being logged inside those methods.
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
        /// Starts XD360sync.exe minimized with the license file as its /LicFile argument. The path
        /// is joined by plain concatenation, so Constant.PathXD360Connector must end with a
        /// directory separator.
        /// </summary>
        public void InitializeConnector()
        {
            try
            {
                var process = new ProcessStartInfo(string.Concat(Utils.Constant.PathXD360Connector, @"XD360sync.exe"), "/LicFile=" + Utils.Constant.LicFile);
                process.WindowStyle = ProcessWindowStyle.Minimized;
                // The working directory is the connector folder resolved to an absolute path.
                process.WorkingDirectory = Path.GetFullPath(Utils.Constant.PathXD360Connector);
                Process.Start(process);
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Writes config.ini into the connector's config folder using the database settings from
        /// IniFile and the current license number.
        /// </summary>
        public void CreateOrReplaceIniFile()
        {
            Console.WriteLine("XD360: Path to config is " + Path.Combine(Utils.Constant.PathXD360Connector, "config") + Path.DirectorySeparatorChar + "config.ini");

            try
            {
                CreateOrReplaceIniFile(
                    Path.Combine(Utils.Constant.PathXD360Connector, "config") + Path.DirectorySeparatorChar + "config.ini",
                    IniFile.DbServer,
                    IniFile.DbName,
                    IniFile.DbUser,
                    IniFile.DbPassword,
                    IniFile.DbPort.ToString(),
                    SolroMex.Number);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds a [base-de-dados] section with five quoted keys and a [config] section with the
        /// license, the last line having no trailing newline. Values are inserted as given, without
        /// escaping. File.WriteAllText replaces any existing file. Write errors are logged and
        /// rethrown.
        /// </summary>
        public void CreateOrReplaceIniFile(string iniFileName, string server, string database, string userName, string password, string port, string licNumber)
        {
            StringBuilder iniFileStr = new StringBuilder();
            iniFileStr.AppendLine("[base-de-dados]");
            iniFileStr.AppendLine("servidor = \"" + server + "\"");
            iniFileStr.AppendLine("basededados = \"" + database + "\"");
            iniFileStr.AppendLine("username = \"" + userName + "\"");
            iniFileStr.AppendLine("password = \"" + password + "\"");
            iniFileStr.AppendLine("porta = \"" + port + "\"");
            iniFileStr.AppendLine("[config]");
            iniFileStr.Append("licenca = \"" + licNumber + "\"");

            try
            {
                File.WriteAllText(iniFileName, iniFileStr.ToString());
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// GetProcessesByName takes the name without the .exe extension. One or more matches means
        /// the connector is running.
        /// </summary>
        public bool IsConnectorRunning()
        {
            var procList = Process.GetProcessesByName("XD360Sync");

            if (procList != null && procList.Length > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries to kill every XD360Sync process and keeps going after individual failures, logging
        /// each one. Returns false if any kill threw, and true when none were running.
        /// </summary>
        public bool KillAllProcesses()
        {
            bool suceed = true;

            var procList = Process.GetProcessesByName("XD360Sync");

            if (procList != null && procList.Length > 0)
            {
                for (int i = 0; i < procList.Length; i++)
                {
                    try
                    {
                        procList[i].Kill();
                    }
                    catch (Exception ex)
                    {
                        suceed = false;
                        Utils.Log.Write(ex);
                    }
                }

            }

            return suceed;
        }

        #endregion

        #endregion
    }
}
