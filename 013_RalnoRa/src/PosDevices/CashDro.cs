using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices
{
    /// <summary>
    /// The CashDro cash machine, reached through the folders of its configuration: each request is
    /// written to the requests folder as "operation id.json" (the operation, its type and the amount
    /// owed), and the machine's answer (the same fields with the amounts inserted, given as change
    /// or paid out, and whether it succeeded) is read from the file of the same name in the
    /// responses folder, which is then deleted.
    /// </summary>
    public class CashDro : ICashMachine
    {
        public string DriverDescription => "CashDro";

        /// <summary>The settings dialog, which the program that shows it sets.</summary>
        public virtual BasicCommand ShowConfigOperation { get; set; }

        public BasicCommand CancellationOperation => null;

        public BasicCommand StartupOperation => null;

        public BasicCommand ShutdownOperation => null;

        public event EventHandler<ResponseArgs> ResponseReceived;
#pragma warning disable 67
        public event EventHandler<CROperationArgs> CashRegisterOperationReceived;
#pragma warning restore 67

        public string RequestSaleWithValue(decimal value, DbUniversal dbContext = null)
        {
            return Request(ResponseArgs.TransactionType.Sale, value);
        }

        public string RequestPaymentWithValue(decimal value)
        {
            return Request(ResponseArgs.TransactionType.Payment, value);
        }

        private string Request(ResponseArgs.TransactionType type, decimal amount)
        {
            var config = GlobalVars.GlobalCashDroConfig;
            string operationId = Guid.NewGuid().ToString("N");
            var request = new ResponseArgs { OperationIdentifier = operationId, Type = type, TotalOwed = amount };
            File.WriteAllText(Path.Combine(config.CashDroRequestsFolder, operationId + ".json"), JsonConvert.SerializeObject(request));

            new Thread(() => WaitForResponse(Path.Combine(config.CashDroResponsesFolder, operationId + ".json"), operationId)) { IsBackground = true }.Start();
            return operationId;
        }

        /// <summary>
        /// Waits for the machine's answer and raises it; an unreadable answer is raised as a failed
        /// operation.
        /// </summary>
        private void WaitForResponse(string responseFile, string operationId)
        {
            while (!File.Exists(responseFile))
            {
                Thread.Sleep(200);
            }

            ResponseArgs response;
            try
            {
                // Leaves the machine a moment to finish writing the file.
                Thread.Sleep(100);
                response = JsonConvert.DeserializeObject<ResponseArgs>(File.ReadAllText(responseFile)) ?? new ResponseArgs();
                File.Delete(responseFile);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                response = new ResponseArgs { SuccessfullOperation = false, ExtraData = new ExtraData { Data = ex.Message } };
            }

            response.OperationIdentifier = operationId;
            ResponseReceived?.Invoke(this, response);
        }
    }
}
