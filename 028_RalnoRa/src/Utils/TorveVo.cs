/*
 * Client for a remote licence web service. Each call posts a form with a hashed licence token to
 * one operation address and reads a JSON reply, stripping square brackets so that a single-element
 * array parses as an object. SelectLicence drives start-up checking: it inserts a licence record
 * when the service reports none, and otherwise applies the boot and partner-block rules,
 * optionally checks the work date, and then updates the record. The rule checks report their
 * outcome by throwing the nested warning and error exceptions. Other members read or store
 * database connection details, the mobile sync time, module usage and customer number changes, and
 * the field _dateWork links the work-date reads to the values sent by UpdateLicence and
 * InsertLicence.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Net;
using System.IO;
using System.Text;
using RalnoRa.Business;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using RalnoRa.License;

namespace RalnoRa.Utils
{


    public class TorveVo
    {
        /// <summary>
        /// Operation names are appended directly to this base address.
        /// </summary>
        private const string WEB_SERVICE_URI = "https://license-portal.example/";

        /// <summary>
        /// Starts as SolroMex.DateWork when the object is built; VerifyDateWork and GetDateWork
        /// replace it with the service value, and UpdateLicence and InsertLicence send it when it
        /// is later.
        /// </summary>
        private DateTime _dateWork = SolroMex.DateWork;

        private DateTime _tmpDate;

        public TorveVo()
        {

        }


        /// <summary>
        /// Typed list of service operations. ToString yields the name appended to the base address,
        /// and PerformRequest compares instances by reference, so only these static fields should
        /// be passed.
        /// </summary>
        public sealed class OperationMethod
        {
            public static readonly OperationMethod SELECT_LICENCE = new OperationMethod(1, "selectLicence");
            public static readonly OperationMethod UPDATE_LICENCE = new OperationMethod(2, "updateLicence");
            public static readonly OperationMethod INSERT_LICENCE = new OperationMethod(3, "insertLicence");
            public static readonly OperationMethod CURRENT_VERSION = new OperationMethod(3, "currentVersion");
            public static readonly OperationMethod SELECT_DATEWORK = new OperationMethod(5, "selectXDDateWork");
            public static readonly OperationMethod UPDATE_DBDATA = new OperationMethod(6, "updateDBData");
            public static readonly OperationMethod INSERT_DBDATA = new OperationMethod(7, "insertDBData");
            public static readonly OperationMethod SELECT_DBDATA = new OperationMethod(8, "selectDBData");
            public static readonly OperationMethod UPDATE_CUSTOMERNUMBER = new OperationMethod(9, "updateCustomerNumber");
            public static readonly OperationMethod UPDATE_MYXDPASSWORD = new OperationMethod(10, "updateMyXDPAssword");
            public static readonly OperationMethod UPDATE_MOBILESYNC = new OperationMethod(11, "updateMobileSync");
            public static readonly OperationMethod UPDATE_USEDMODULES = new OperationMethod(12, "updateUsedModules");
            public static readonly OperationMethod SELECT_VERIFICATIONCODE = new OperationMethod(13, "selectVerificationCode");

            private readonly string method;
            private readonly int value;

            OperationMethod(int value, string name)
            {
                this.method = name;
                this.value = value;
            }

            public override string ToString() => method;
        }

        /// <summary>
        /// Property names match the form keys sent by SaveDataBaseInfo and the JSON fields read by
        /// GetDataBaseInfo, except number, which is filled from LicenceNumber.
        /// </summary>
        public class DataBaseInfo
        {
            public DataBaseInfo()
            {
            }

            public string number { get; set; }

            public string Description { get; set; }

            public string DBHostNama { get; set; }

            public string DBPort { get; set; }

            public string DBUserName { get; set; }

            public string DBPassword { get; set; }

            public string DBName { get; set; }
        }


        /// <summary>
        /// Returns the raw reply body. It returns an empty string without any request when an
        /// insert or update of the licence has no details. Network failures and error statuses
        /// surface as exceptions from GetRequestStream or GetResponse.
        /// </summary>
        private string PerformRequest(OperationMethod method, Dictionary<string, string> licenceDetails = null)
        {
            string content = "";

            if (!((method == OperationMethod.INSERT_LICENCE || method == OperationMethod.UPDATE_LICENCE) && licenceDetails == null))
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(WEB_SERVICE_URI + method);

                UTF8Encoding utf8 = new UTF8Encoding();

                // Every request carries a token made by Hash.GetHash with MD5UTF8 over the licence
                // number joined with a fixed suffix.
                string postData = string.Format("token={0}", Hash.GetHash(SolroMex.Number.ToString() + "$SECRET_KEY_PLACEHOLDER", Hash.HashType.MD5UTF8, null));

                // Only the write operations append the dictionary, each pair as &key=value with no
                // escaping, which is why callers escape DBPassword themselves.
                if (method == OperationMethod.INSERT_LICENCE || method == OperationMethod.UPDATE_LICENCE
                    || method == OperationMethod.UPDATE_CUSTOMERNUMBER || method == OperationMethod.UPDATE_DBDATA
                    || method == OperationMethod.INSERT_DBDATA || method == OperationMethod.UPDATE_MYXDPASSWORD || method == OperationMethod.UPDATE_MOBILESYNC || method == OperationMethod.UPDATE_USEDMODULES)
                {
                    foreach (var item in licenceDetails)
                    {
                        postData += "&" + item.Key + "=" + item.Value;
                    }


                }

                byte[] data = utf8.GetBytes(postData);


                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = data.Length;
                // 15000 ms, so an unresponsive service can block the caller for about 15 seconds
                // per call.
                request.Timeout = 15000;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                content = new StreamReader(response.GetResponseStream()).ReadToEnd();

            }
            return content;
        }



        /// <summary>
        /// These error and warning exceptions keep their text in ErrorMessage and their date in a
        /// separate property. The base Exception is built without a message, so Message does not
        /// carry that text.
        /// </summary>
        public class DateWorkErrorException : Exception
        {
            private DateTime _datework;
            private string _errorMessage;

            public DateWorkErrorException(DateTime dateWork, string errorMessage)
            {
                _datework = dateWork;
                _errorMessage = errorMessage;
            }

            public string ErrorMessage
            {
                get
                {
                    return _errorMessage;
                }
            }

            public DateTime XDDateWork
            {
                get
                {
                    return _datework;
                }
            }
        }


        public class DateWorkWarningException : Exception
        {
            private string _errormessage;
            private DateTime _datework;

            public DateWorkWarningException(DateTime datework, string errorMessage)
            {
                _datework = datework;
                _errormessage = errorMessage;
            }

            public string ErrorMessage
            {
                get
                {
                    return _errormessage;
                }
            }

            public DateTime XDDateWork
            {
                get
                {
                    return _datework;
                }
            }
        }


        public class LicPartnerBlockErrorException : Exception
        {
            private string _errormessage;
            private DateTime _licPartnerBlockDate;

            public LicPartnerBlockErrorException(DateTime licPartnerBlockDate, string errorMessage)
            {
                _licPartnerBlockDate = licPartnerBlockDate;
                _errormessage = errorMessage;
            }

            public string ErrorMessage
            {
                get
                {
                    return _errormessage;
                }
            }

            public DateTime LicPartnerBlockDate
            {
                get
                {
                    return _licPartnerBlockDate;
                }
            }
        }


        public class LicPartnerBlockWarningException : Exception
        {
            private string _errormessage;
            private DateTime _licPartnerBlockDate;

            public LicPartnerBlockWarningException(DateTime licPartnerBlockDate, string errorMessage)
            {
                _licPartnerBlockDate = licPartnerBlockDate;
                _errormessage = errorMessage;
            }

            public string ErrorMessage
            {
                get
                {
                    return _errormessage;
                }
            }

            public DateTime LicPartnerBlockDate
            {
                get
                {
                    return _licPartnerBlockDate;
                }
            }
        }


        /// <summary>
        /// Boot exceptions report the outcome of VerifyLicenceRules by type alone; only
        /// Boot002WarningException carries text, taken from the service reply.
        /// </summary>
        public class Boot001_0WarningException : Exception
        {
            public Boot001_0WarningException() : base("")
            {

            }
        }


        public class Boot001_1WarningException : Exception
        {
            public Boot001_1WarningException() : base("")
            {

            }
        }


        public class Boot002WarningException : Exception
        {
            public Boot002WarningException(string message) : base(message)
            {

            }
        }


        public class Boot003WarningException : Exception
        {
            public Boot003WarningException() : base("")
            {

            }
        }


        public class Boot004WarningException : Exception
        {
            public Boot004WarningException() : base("")
            {

            }
        }
        /// <summary>
        /// Order matters: any rule or work-date exception leaves this method before UpdateLicence,
        /// so the stored record is refreshed only when all checks pass. An empty or non-JSON reply
        /// makes JObject.Parse throw, and that exception also propagates.
        /// </summary>
        public void SelectLicence(bool validateDateWork)
        {
            string response0 = PerformRequest(OperationMethod.SELECT_LICENCE);
            // Stripping the brackets lets a reply such as [{"number":"7"}] parse as
            // {"number":"7"}.
            JObject response = JObject.Parse(response0.Replace("[", "").Replace("]", ""));

            // A success key in the select reply is taken to mean there is no record for this
            // licence, so one is created instead of checked.
            if (response["success"] != null)
            {
                InsertLicence();
            }
            else
            {
                //avisos de licença

                VerifyLicenceRules(response);

                //data de trabalho
                if (validateDateWork)
                    VerifyDateWork();

                UpdateLicence();
            }


        }


        /// <summary>
        /// Acts only when the reply is for this licence number and its data_work is not 0000-00-00
        /// 00:00:00. Otherwise _dateWork keeps its earlier value and no check runs.
        /// </summary>
        private void VerifyDateWork()
        {
            string response0 = PerformRequest(OperationMethod.SELECT_DATEWORK);
            JObject response = JObject.Parse(response0.Replace("[", "").Replace("]", ""));

            if (response["number"].ToString().Replace("\"", "") == SolroMex.Number && response["data_work"].ToString().Replace("\"", "") != "0000-00-00 00:00:00")
            {
                // The stored value feeds UpdateLicence, which sends it back when it is later than
                // SolroMex.DateWork.
                _dateWork = Convert.ToDateTime(response["data_work"].ToString().Replace("\"", ""));
                _tmpDate = _dateWork;

                VerifyDateWork(_tmpDate);

            }
        }


        /// <summary>
        /// Returns LastVerificationCode without quotes, or an empty string when the reply belongs
        /// to another licence number or the code is blank.
        /// </summary>
        internal string GetVerificationCode()
        {
            string response1 = "";
            string response0 = PerformRequest(OperationMethod.SELECT_VERIFICATIONCODE);
            JObject response = JObject.Parse(response0.Replace("[", "").Replace("]", ""));

            if (response["number"].ToString().Replace("\"", "") == SolroMex.Number && !string.IsNullOrWhiteSpace(response["LastVerificationCode"].ToString()))
            {
                response1 = response["LastVerificationCode"].ToString().Replace("\"", "");
            }

            return response1;
        }


        /// <summary>
        /// Returns the later of the service work date and SolroMex.DateWork. It falls back to
        /// SolroMex.DateWork when the reply does not match this licence or holds 0000-00-00
        /// 00:00:00, and it also overwrites _dateWork with the service value.
        /// </summary>
        internal DateTime GetDateWork()
        {
            string response0 = PerformRequest(OperationMethod.SELECT_DATEWORK);
            JObject response = JObject.Parse(response0.Replace("[", "").Replace("]", ""));
            if (response["number"].ToString().Replace("\"", "") == SolroMex.Number && response["data_work"].ToString().Replace("\"", "") != "0000-00-00 00:00:00")
            {
                _dateWork = Convert.ToDateTime(response["data_work"].ToString().Replace("\"", ""));

                if (_dateWork < SolroMex.DateWork)
                    return SolroMex.DateWork;
                return _dateWork;
            }
            else
                return SolroMex.DateWork;
        }


        /// <summary>
        /// Measured against network time, or the local clock when that fails. A work date more than
        /// 20 days old throws DateWorkErrorException, and one at least 10 days old throws
        /// DateWorkWarningException unless CodeVerificationManager accepts
        /// AccessType.WarningMessage. Example: a date 25 days old gives the error, 12 days the
        /// warning path, and 5 days nothing.
        /// </summary>
        public static void VerifyDateWork(DateTime licenceDateWork)
        {
            DateTime networkTime;
            try
            {
                networkTime = RalnoRa.Utils.NetworkUtils.GetNetworkTime();
            }
            catch
            {
                networkTime = DateTime.Now;
            }

            // A licence date earlier than SolroMex.DateWork is raised to it, so the check never
            // uses a date older than the local one.
            if (licenceDateWork < SolroMex.DateWork) // se a data que vem do torvevo for inferior 
                licenceDateWork = SolroMex.DateWork; // coloco a data que vem do xd para nao ter problemas na construção das mensagens


            // A year of 9999 turns off both checks.
            if (licenceDateWork.Year != 9999)
            {
                if (licenceDateWork.Date.AddDays(20) < networkTime.Date)
                {
                    throw new DateWorkErrorException(licenceDateWork, SolroMex.GetDataWorkErrorMessage());
                }
                else
                {
                    // Unlike the error test, this one keeps the time of day on licenceDateWork. A
                    // date exactly 10 days old with a time after midnight therefore does not yet
                    // reach the warning.
                    if (licenceDateWork.AddDays(10) <= networkTime.Date)
                    {
                        CodeVerificationManager cvm = new CodeVerificationManager();
                        if (!cvm.Verify(AccessType.WarningMessage))
                        {
                            throw new TorveVo.DateWorkWarningException(licenceDateWork, SolroMex.GetDataWorkWarningMessage(networkTime, licenceDateWork));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports this installation's state; external_app is sent empty when no terminal
        /// configuration is loaded.
        /// </summary>
        private void UpdateLicence()
        {
            Dictionary<string, string> licenceDetails = new Dictionary<string, string>();

            licenceDetails.Add("number", SolroMex.Number.ToString());
            // The version literal 2.294 is formatted with the current culture. It appears again in
            // InsertLicence, UpdateDataBaseInfo, SaveDataBaseInfo and IsLastVersion, which
            // compares against it.
            licenceDetails.Add("program_version", 2.294m.ToString());
            licenceDetails.Add("program_last_access_date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            licenceDetails.Add("program_last_errorlog", "");
            licenceDetails.Add("program_database_type", IniFile.DbType.ToString());
            licenceDetails.Add("external_app", IniFile.TerminalConfiguration == null ? "" : IniFile.TerminalConfiguration.ExternalExe);

            // The date part of _dateWork is compared with the full SolroMex.DateWork, and only a
            // later value is sent. Otherwise SolroMex.DateWork is sent, so the service never
            // receives a date earlier than the local one.
            DateTime tempDate = _dateWork.Date;
            // o torvevo só recebe data minima se provier apenas do xd
            if (tempDate.CompareTo(SolroMex.DateWork) > 0)
                licenceDetails.Add("data_work", _dateWork.ToString("yyyy-MM-dd HH:mm:ss"));
            else
                // envio a data recebida
                licenceDetails.Add("data_work", SolroMex.DateWork.ToString("yyyy-MM-dd HH:mm:ss"));

            PerformRequest(OperationMethod.UPDATE_LICENCE, licenceDetails);
        }

        /// <summary>
        /// Creates the service record with the client VAT and the creation and protection dates,
        /// plus the same version, access date and work-date choice as UpdateLicence.
        /// </summary>
        private void InsertLicence()
        {
            Dictionary<string, string> licenceDetails = new Dictionary<string, string>();

            licenceDetails.Add("number", SolroMex.Number.ToString());
            licenceDetails.Add("vat", SolroMex.ClientVat);
            licenceDetails.Add("creation_date", SolroMex.CreationDate.ToString("yyyy-MM-dd"));
            licenceDetails.Add("active_protection_date", SolroMex.XDActiveProtectionDate.ToString("yyyy-MM-dd"));
            licenceDetails.Add("program_version", 2.294m.ToString());
            licenceDetails.Add("program_last_access_date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            licenceDetails.Add("program_last_errorlog", "");
            licenceDetails.Add("external_app", IniFile.TerminalConfiguration.ExternalExe);
            licenceDetails.Add("program_database_type", IniFile.DbType.ToString());

            DateTime tempDate = _dateWork.Date;

            if (tempDate.CompareTo(SolroMex.DateWork) > 0)
                licenceDetails.Add("data_work", _dateWork.ToString("yyyy-MM-dd HH:mm:ss"));

            else
                licenceDetails.Add("data_work", SolroMex.DateWork.ToString("yyyy-MM-dd HH:mm:ss"));

            PerformRequest(OperationMethod.INSERT_LICENCE, licenceDetails);
        }

        /// <summary>
        /// Returns false only when the service reports a number above 2.294; a missing number, or
        /// one StringUtils.StringToDecimal cannot read, counts as current. Example: 2.3 gives false
        /// and 2.294 gives true.
        /// </summary>
        private bool IsLastVersion()
        {
            bool response = true;

            string response0 = PerformRequest(OperationMethod.CURRENT_VERSION);
            JObject response1 = JObject.Parse(response0.Replace("[", "").Replace("]", ""));
            if (response1["number"] != null)
            {
                decimal serverVersion = 0;

                try
                {
                    serverVersion = StringUtils.StringToDecimal((string)response1["number"]);
                }
                catch (Exception)
                {
                }

                if (serverVersion > 2.294m)
                {
                    response = false;
                }
                else
                {
                    response = true;
                }
            }
            else
            {
                response = true;
            }

            return response;
        }

        #region Gestão de DataBases

        /// <summary>
        /// MySQL only. Sends connection details from IniFile, inserting when the select reply
        /// carries success and otherwise updating only for a host that looks remote; any failure is
        /// written to the console and swallowed.
        /// </summary>
        public void UpdateDataBaseInfo()
        {
            try
            {
                if (IniFile.DbType != DbTypes.MYSQL)
                    return;

                string response0 = PerformRequest(OperationMethod.SELECT_DBDATA);
                JObject response = JObject.Parse(response0.Replace("[", "").Replace("]", ""));

                Dictionary<string, string> licenceInfo = new Dictionary<string, string>();

                licenceInfo.Add("number", SolroMex.Number);
                licenceInfo.Add("program_version", 2.294m.ToString());
                licenceInfo.Add("program_last_access_date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                licenceInfo.Add("program_database_type", IniFile.DbType.ToString());
                licenceInfo.Add("Description", SolroMex.ClientComercialName);
                licenceInfo.Add("DBHostNama", IniFile.DbServer);
                licenceInfo.Add("DBPort", IniFile.DbPort.ToString());
                licenceInfo.Add("DBUserName", IniFile.DbUser);
                licenceInfo.Add("DBPassword", Uri.EscapeDataString(IniFile.DbPassword));
                licenceInfo.Add("DBName", IniFile.DbName);
                //varificar se o script devolveu erro
                if (response["success"] != null)
                {
                    response0 = PerformRequest(OperationMethod.INSERT_DBDATA, licenceInfo);
                }
                else
                {
                    //existe registo, actualizar
                    if (!string.IsNullOrEmpty(IniFile.DbServer) && IniFile.DbServer.ToLower() != "0" && IniFile.DbServer.ToLower() != "localhost"
                                && IniFile.DbServer.ToLower() != "127.0.0.1" && !IniFile.DbServer.StartsWith("192.168") && !IniFile.DbServer.StartsWith("10.0.0") && IniFile.DbServer.Contains("."))
                    {
                        response0 = PerformRequest(OperationMethod.UPDATE_DBDATA, licenceInfo);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
        /// <summary>
        /// Returns null when the reply carries success or when anything fails, including a missing
        /// field whose ToString call throws. Unlike the save methods, it does not check the
        /// database type.
        /// </summary>
        public DataBaseInfo GetDataBaseInfo()
        {
            DataBaseInfo dbinfo = null;
            try
            {
                string response0 = PerformRequest(OperationMethod.SELECT_DBDATA);
                JObject response = JObject.Parse(response0.Replace("[", "").Replace("]", ""));
                if (response["success"] == null)
                {
                    dbinfo = new DataBaseInfo();
                    dbinfo.number = response["LicenceNumber"].ToString();
                    dbinfo.Description = response["Description"].ToString();
                    dbinfo.DBHostNama = response["DBHostNama"].ToString();
                    dbinfo.DBPort = response["DBPort"].ToString();
                    dbinfo.DBUserName = response["DBUserName"].ToString();
                    dbinfo.DBPassword = response["DBPassword"].ToString();
                    dbinfo.DBName = response["DBName"].ToString();
                }
                return dbinfo;

            }
            catch (Exception e)
            {
                dbinfo = null;
                Console.WriteLine(e);
            }

            return dbinfo;

        }

        /// <summary>
        /// Stores caller-supplied details instead of IniFile values and, unlike UpdateDataBaseInfo,
        /// updates without filtering the host; a null dbinfo ends in the catch.
        /// </summary>
        public void SaveDataBaseInfo(DataBaseInfo dbinfo)
        {
            try
            {
                if (IniFile.DbType != DbTypes.MYSQL)
                    return;

                string response0 = PerformRequest(OperationMethod.SELECT_DBDATA);
                JObject response = JObject.Parse(response0.Replace("[", "").Replace("]", ""));
                Dictionary<string, string> licenceInfo = new Dictionary<string, string>();

                licenceInfo.Add("number", SolroMex.Number.ToString());
                licenceInfo.Add("program_version", 2.294m.ToString());
                licenceInfo.Add("program_last_access_date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                licenceInfo.Add("program_database_type", IniFile.DbType.ToString());
                licenceInfo.Add("DBHostNama", dbinfo.DBHostNama);
                licenceInfo.Add("DBUserName", dbinfo.DBUserName);
                licenceInfo.Add("DBPassword", Uri.EscapeDataString(dbinfo.DBPassword));
                licenceInfo.Add("DBPort", dbinfo.DBPort);
                licenceInfo.Add("DBName", dbinfo.DBName);
                licenceInfo.Add("Description", SolroMex.ClientComercialName);

                //varificar se o script devolveu erro
                if (response["success"] != null)
                {
                    response0 = PerformRequest(OperationMethod.INSERT_DBDATA, licenceInfo);
                }
                else
                {
                    //existe registo, actualizar

                    response0 = PerformRequest(OperationMethod.UPDATE_DBDATA, licenceInfo);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }


        /// <summary>
        /// MySQL only; failures go to the console.
        /// </summary>
        public void SaveTorveVoPassword(string pass)
        {
            try
            {
                if (IniFile.DbType != DbTypes.MYSQL)
                    return;

                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("myxdpAssword", pass);

                string response0 = PerformRequest(OperationMethod.UPDATE_MYXDPASSWORD, dict);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        #endregion

        /// <summary>
        /// Sends the current time as the last mobile sync, preferring network time and falling back
        /// to the local clock; failures go to the console.
        /// </summary>
        public void UpdateMobileSync()
        {
            try
            {
                DateTime networkTime = DateTime.Now;

                try
                {
                    networkTime = RalnoRa.Utils.NetworkUtils.GetNetworkTime();
                }
                catch
                {

                }

                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("mobilesync", networkTime.ToString("yyyy-MM-dd HH:mm:ss"));

                string response0 = PerformRequest(OperationMethod.UPDATE_MOBILESYNC, dict);

            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }



        /// <summary>
        /// agentDatabase is ES for country code 34 and PT otherwise. Returns true whenever the
        /// request completes, whatever the reply says; exceptions are logged and give false.
        /// </summary>
        public bool UpdateCustomerNumber(string newNumber, string oldNumber)
        {
            try
            {


                string agentDatabase = "PT";

                if (SolroMex.ClientCountryCode == 34)
                    agentDatabase = "ES";

                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("number", SolroMex.Number.ToString());
                dict.Add("newNumber", newNumber);
                dict.Add("oldNumber", oldNumber);
                dict.Add("agentDatabase", agentDatabase);


                string response = PerformRequest(OperationMethod.UPDATE_CUSTOMERNUMBER, dict);

                int result;

                int.TryParse(response, out result);

                return true;

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// UpdateUsedModules on a worker thread, for callers that must not wait on the service.
        /// </summary>
        public static System.Threading.Tasks.Task<bool> UpdateUsedModulesAsync(LicenseModules module)
        {
            // Each call builds its own TorveVo on the thread pool, so it shares no _dateWork with
            // the caller's instance.
            return System.Threading.Tasks.Task.Run(() => new TorveVo().UpdateUsedModules(module));
        }

        /// <summary>
        /// True only when the reply has a success key; a reply without it, an empty reply that
        /// cannot be parsed, or a network error all give false. moduleKeyId is the enum's integer
        /// value.
        /// </summary>
        public bool UpdateUsedModules(LicenseModules module)
        {


            try
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("licenceNumber", SolroMex.Number.ToString());
                dict.Add("moduleKeyId", Convert.ToInt32(module).ToString());
                dict.Add("terminalId", IniFile.Terminal.ToString());
                dict.Add("lastUsedDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));


                string response = PerformRequest(OperationMethod.UPDATE_USEDMODULES, dict);

                JObject response1 = JObject.Parse(response.Replace("[", "").Replace("]", ""));

                if (response1["success"] != null)
                {
                    return true;
                }

                return false;

            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
        }

        /// <summary>
        /// Checks run in a fixed order, and the first one that fires throws, so later rules are not
        /// evaluated; values that are not integers are ignored.
        /// </summary>
        private void VerifyLicenceRules(JObject response)
        {



            // Values 1 and 2 call IsLastVersion, which makes an extra request, and throw their own
            // exception type only when a newer version exists.
            if (response["boot_001"] != null)
            {
                int searchResult = 0;
                if (int.TryParse((string)response["boot_001"], out searchResult))
                {
                    if (searchResult == 1) //Update quando se recebe nova versão
                    {
                        if (!this.IsLastVersion())
                        {
                            throw new TorveVo.Boot001_0WarningException();
                        }
                    }
                    else if (searchResult == 2)
                    {
                        //Update quando se encontra em rotação de versão
                        //verificar a ultima versão quando se encontra em transição
                        if (!this.IsLastVersion())
                        {
                            throw new TorveVo.Boot001_1WarningException();
                        }
                    }
                }
            }


            if (response["boot_002"] != null)
            {
                int searchResult = 0;
                if (int.TryParse((string)response["boot_002"], out searchResult))
                {
                    if (searchResult == 1)
                    {
                        // The warning carries the service's boot_002_message text.
                        throw new TorveVo.Boot002WarningException((string)response["boot_002_message"]);
                    }
                }
            }

            if (response["boot_003"] != null)
            {
                int searchResult = 0;
                if (int.TryParse((string)response["boot_003"], out searchResult))
                {
                    if (searchResult == 1)
                    {
                        throw new TorveVo.Boot003WarningException();
                    }
                }
            }


            if (response["boot_004"] != null)
            {
                int searchResult = 0;
                if (int.TryParse((string)response["boot_004"], out searchResult))
                {
                    if (searchResult == 1)
                        throw new TorveVo.Boot004WarningException();
                }
            }

            // Fires only for the value 1 with a parseable licpartnerblockdate; a date that cannot
            // be parsed is ignored.
            if (response.ToString().Contains("licpartnerblock") && response["licpartnerblock"] != null)
            {
                int searchResult = 0;
                if (int.TryParse((string)response["licpartnerblock"], out searchResult))
                {
                    DateTime partnerDate = DateTime.Now;

                    if (searchResult == 1 && response.ToString().Contains("licpartnerblockdate") && response["licpartnerblockdate"] != null && DateTime.TryParse(response["licpartnerblockdate"].ToString().Replace("\"", ""), out partnerDate))
                    {
                        DateTime networkTime;
                        try
                        {
                            networkTime = RalnoRa.Utils.NetworkUtils.GetNetworkTime();
                        }
                        catch
                        {
                            networkTime = DateTime.Now;
                        }

                        // The start of the block date's day is compared with the full network
                        // time, so a block date of today already gives the error. A future date
                        // gives the warning with that date.
                        if (partnerDate.Date <= networkTime)
                        {
                            throw new LicPartnerBlockErrorException(partnerDate, SolroMex.GetLicPartnerBlockErrorMessage(partnerDate));
                        }
                        else
                        {
                            throw new LicPartnerBlockWarningException(partnerDate, SolroMex.GetLicPartnerBlockWarningMessage(partnerDate));
                        }
                    }
                }
            }
        }
    }
}
