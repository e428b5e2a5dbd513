using System;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities.Brazil
{
    /// <summary>
    /// SAT (CF-e) settings of one terminal, kept as a config row per terminal: the vendor library,
    /// the activation code and software house signature, the client/server mode and where the XML
    /// files go.
    /// </summary>
    public class SatConfigBE : IConfig
    {
        public SatConfigBE()
        {
            TerminalId = IniFile.Terminal;
        }

        #region IConfig
        public string Id => "SatConfig";
        public string SecondaryId => TerminalId.ToString();

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Copies the stored values onto this instance; on bad JSON this instance is kept as it is
        /// and false is returned.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            try
            {
                JsonConvert.PopulateObject(objectString, this);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Terminal (caixa) whose settings these are; also written as numeroCaixa in the CF-e.
        /// </summary>
        public int TerminalId { get; set; }
        /// <summary>
        /// SatDllEnum value of the vendor library.
        /// </summary>
        public int DllEnumValue { get; set; }
        public string ActivationCode { get; set; }
        /// <summary>
        /// CNPJ of the software house (ide/CNPJ).
        /// </summary>
        public string CompanyCnpj { get; set; }
        public string CompanyName { get; set; }
        /// <summary>
        /// Software house signature of the taxpayer's CNPJ (ide/signAC).
        /// </summary>
        public string CompositeKey { get; set; }
        public string ClientCnpj { get; set; }
        public string ClientIe { get; set; }
        /// <summary>
        /// Serial number of the SAT device.
        /// </summary>
        public string NumSerie { get; set; }
        /// <summary>
        /// Layout: 0 for 0.07, 1 for 0.08.
        /// </summary>
        public int Version { get; set; }
        public string XmlPath { get; set; }
        public bool DisableImages { get; set; }

        /// <summary>
        /// The SAT documents' extract is e-mailed to the accountant every month (monthly report task).
        /// </summary>
        public bool SendMonthlyExtract { get; set; }

        /// <summary>
        /// The SAT documents' extract is e-mailed to the accountant every week (weekly report task).
        /// </summary>
        public bool SendWeeklyExtract { get; set; }
        /// <summary>
        /// The service charge goes as an item line instead of an increase on the subtotal.
        /// </summary>
        public bool UseItemForService { get; set; }
        /// <summary>
        /// This terminal sends its SAT calls to the terminal that holds the device.
        /// </summary>
        public bool IsClient { get; set; }
        /// <summary>
        /// This terminal holds the device and serves the other terminals' SAT calls.
        /// </summary>
        public bool IsServer { get; set; }
        public int ServerTerminalId { get; set; }
    }
}
