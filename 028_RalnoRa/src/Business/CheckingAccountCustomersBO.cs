/*
 * Business layer for customer checking-account records. Most methods pass straight through to the
 * static Db facade or to Db.CurrentDatabase, and the class adds statement building and bulk
 * maintenance on top. The GetAllFromCustomer overloads can feed the loaded records through
 * RebuildExtractList, which sorts them and writes running movement and balance figures onto each
 * record. The negative-balance routines ask CustomerBO for each customer's balance, then either
 * export it as semicolon-separated text or post an adjusting credit and reset the customer's
 * balance. GetCustomerExtract writes every customer's records to a text file in batches, and a
 * shared instance is available through GetInstance, although the public constructors can still
 * create separate ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RalnoRa.Entities;
using RalnoRa.Data;
using System.IO;
using System.Data;

namespace RalnoRa.Business
{
    public class CheckingAccountCustomersBO
    {
        /// <summary>
        /// Lazily filled by GetInstance; because it is public, other code can also read or replace
        /// it.
        /// </summary>
        public static CheckingAccountCustomersBO _instance;

        /// <summary>
        /// Singleton
        /// </summary>
        public CheckingAccountCustomersBO()
        {

        }

        /// <summary>
        /// Constructor for delegate
        /// </summary>
        /// <param name="checkingAccountCustomer">checking account customer object</param>
        public CheckingAccountCustomersBO(CheckingAccountCustomersBE checkingAccountCustomer)
        {
            // Keeps the record so it can be read back or replaced through
            // CheckingAccountCustomers; none of the database methods in this class use it.
            _checkingAccountCustomer = checkingAccountCustomer;
        }

        /// <summary>
        /// Singleton
        /// </summary>
        /// <returns>CheckingAccountCustomers instance</returns>
        public static CheckingAccountCustomersBO GetInstance()
        {
            // The first call creates the shared instance, and later calls return that same object.
            if (_instance == null)
            {
                _instance = new CheckingAccountCustomersBO();
            }
            return _instance;
        }

        private CheckingAccountCustomersBE _checkingAccountCustomer;

        public CheckingAccountCustomersBE CheckingAccountCustomers
        {
            get { return _checkingAccountCustomer; }
            set { _checkingAccountCustomer = value; }
        }

        public int DbInsert(CheckingAccountCustomersBE checkingAccountCustomer)
        {
            return Db.CheckingAccountCustomersInsert(checkingAccountCustomer);
        }

        public int DbUpdate(CheckingAccountCustomersBE checkingAccountCustomer)
        {
            return Db.CheckingAccountCustomersUpdate(checkingAccountCustomer);
        }

        public int DbDelete(CheckingAccountCustomersBE checkingAccountCustomer)
        {
            return Db.CheckingAccountCustomersDelete(checkingAccountCustomer);
        }

        public CheckingAccountCustomersBE DbSelect(int checkingAccountCustomerId)
        {

            return Db.CheckingAccountCustomersSelect(checkingAccountCustomerId);
        }

        public CheckingAccountCustomersBE DbSelect(string customerKeyId)
        {

            return Db.CheckingAccountCustomersSelect(customerKeyId);
        }

        /// <summary>
        /// Get all CheckingAccountCustomers from database
        /// </summary>
        /// <returns>List of CheckingAccountCustomers</returns>
        public List<CheckingAccountCustomersBE> SelectAll()
        {
            return Db.CheckingAccountCustomerSelectAll();
        }

        public int DbDelete(int number, int serieId, int documentTypeId)
        {
            return Db.CheckingAccountCustomersDelete(number, serieId, documentTypeId);
        }

        public List<CheckingAccountCustomersBE> GetAllFromCustomer(string customerKeyId)
        {
            return Db.CurrentDatabase.GetAllFromCustomer(customerKeyId);
        }

        public List<CheckingAccountCustomersBE> GetAllDetailedFromCustomer(string entityKeyId)
        {
            return Db.CurrentDatabase.GetAllDetailedFromCustomer(entityKeyId);
        }

        public List<CheckingAccountCustomersBE> GetAllFromCustomer(string customerKeyId, bool rebuildTotals)
        {
            List<CheckingAccountCustomersBE> list = Db.CurrentDatabase.GetAllFromCustomer(customerKeyId);

            // Records are rebuilt only when the customer has any, and RebuildExtractList gets no
            // dates here, so nothing is filtered out.
            if (list.Count > 0)
            {
                if (rebuildTotals)
                {
                    list = RebuildExtractList(list, null, null);
                }
            }

            return list;
        }

        public List<CheckingAccountCustomersBE> GetAllFromCustomer(string customerKeyId,DateTime startDate,DateTime endDate)
        {
            List<CheckingAccountCustomersBE> list = Db.CurrentDatabase.GetAllFromCustomer(customerKeyId);

            if (list.Count > 0)
            {
                // The dates are passed in swapped order: endDate lands in the parameter named
                // startDate and startDate in endDate, so the final filter there keeps records
                // dated from startDate through endDate, both inclusive.
                list = RebuildExtractList(list, endDate, startDate);
            }
            return list;
        }

        public List<Entity> GetAllCustomerWithCA()
        {
            return Db.CurrentDatabase.GetAllCustomerWithCA();
        }

        /// <summary>
        /// Delete all records from checkingAccountCustomers
        /// </summary>
        public int DeleteAllCheckingAccountCustomers()
        {
            int result;

            try
            {
                // Removes every row of the table in one command.
                result = Db.CurrentDatabase.ExecuteCommand("DELETE FROM CheckingAccountCustomers;");
            }
            catch (Exception e)
            {
                // Any exception is logged and reported as 0 instead of being rethrown.
                RalnoRa.Utils.Log.Write(e);
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// Insert record in CactExtract table
        /// </summary>
        public int DbInsertCacExtract(CheckingAccountCustomersBE cac)
        {
            return Db.CactExtractInsert(cac);
        }
        /// <summary>
        /// Rebuild extract numbers to right view
        /// </summary>
        /// <param name="clientCCList"></param>
        private List<CheckingAccountCustomersBE> RebuildExtractList(List<CheckingAccountCustomersBE> clientCCList, DateTime? startDate, DateTime? endDate)
        {
            // balanceDebt tracks debits minus credits and balanceCredit tracks credits minus
            // debits, so the two always hold opposite values; positiveNumber and negativeNumber
            // sum all credit and debit totals.
            decimal balanceDebt = 0, balanceCredit = 0, positiveNumber = 0, negativeNumber = 0;

            // Each OrderBy re-sorts the whole list, and because OrderBy is stable the result is
            // ordered by RegisterDate, then by DocNumber, then by DocumentTypeId for ties.
            clientCCList = clientCCList.OrderBy(o => o.DocumentTypeId).OrderBy(o => o.DocNumber).OrderBy(o => o.RegisterDate).ToList();

            // Records are walked in date order so each one carries the balance reached after it.
            // Type must be non-null, since Equals is called on it. Records whose Type is neither
            // "C" nor "D" leave the running figures unchanged but still have them added to their
            // totals.
            foreach (var item in clientCCList)
            {
                //Credit
                if (item.Type.Equals("C"))
                {
                    positiveNumber = positiveNumber + item.Total;
                    // Only the displayed movement is rounded to four places, away from zero; the
                    // running sums use the unrounded Total.
                    item.MovementCredit = Math.Round(item.Total, 4, MidpointRounding.AwayFromZero);

                    balanceDebt = (balanceDebt - item.Total);
                    balanceCredit = balanceCredit + item.Total;

                    // Only one side of the balance is written for each record: the debt side while
                    // debits exceed credits, otherwise the credit side. For example, a debit of
                    // 100 followed by a credit of 130 gives balanceDebt 100 and then -30, so the
                    // first record gets BalanceDebt 100 and the second BalanceCredit 30.
                    if (balanceDebt > 0)
                    {
                        item.BalanceDebt = balanceDebt;
                    }
                    else
                    {
                        item.BalanceCredit = balanceCredit;
                    }

                    //negative?
                    if (item.BalanceCredit < 0)
                        item.BalanceCredit = 0;
                    // Clamps the record's balances so neither side is shown below zero.
                    if (item.BalanceDebt < 0)
                        item.BalanceDebt = 0;
                }
                //Debit
                else if (item.Type.Equals("D"))
                {
                    negativeNumber = negativeNumber + item.Total;
                    item.MovementDebt = Math.Round(item.Total, 4, MidpointRounding.AwayFromZero);

                    // A debit raises what the customer owes and lowers the credit side by the same
                    // amount.
                    balanceDebt = (balanceDebt + item.Total);
                    balanceCredit = balanceCredit - item.Total;

                    if (balanceDebt > 0)
                    {
                        item.BalanceDebt = balanceDebt;
                    }
                    else
                    {
                        item.BalanceCredit = balanceCredit;
                    }

                    //negative?
                    if (item.BalanceCredit < 0)
                        item.BalanceCredit = 0;
                    if (item.BalanceDebt < 0)
                        item.BalanceDebt = 0;
                }

                // The running figures are added to whatever totals the record already holds,
                // unlike the balances above, which are assigned.
                item.TotalBalanceCredit += balanceCredit;
                item.TotalBalanceDebt += balanceDebt;
            }

            if (clientCCList.Count > 0)
            {
                // Grand totals of all credit and debit movements go only on the last record. For
                // example, debits of 100 and 50 and one credit of 30 end with TotalMovementDebt
                // 150 and TotalMovementCredit 30.
                clientCCList[clientCCList.Count - 1].TotalMovementDebt = negativeNumber;
                clientCCList[clientCCList.Count - 1].TotalMovementCredit = positiveNumber;

                if (clientCCList[clientCCList.Count - 1].TotalBalanceDebt < 0)
                    clientCCList[clientCCList.Count - 1].TotalBalanceDebt = 0;
                if (clientCCList[clientCCList.Count - 1].TotalBalanceCredit < 0)
                    clientCCList[clientCCList.Count - 1].TotalBalanceCredit = 0;
            }

            if (startDate!= null || endDate != null)
            {
                // Keeps records whose RegisterDate lies between the two arguments, with the
                // parameter named startDate acting as the upper bound and endDate as the lower
                // bound.
                clientCCList = clientCCList.Where(o=> (startDate != null && o.RegisterDate  <= startDate && (endDate != null && o.RegisterDate >= endDate))).ToList();
            }

            return clientCCList;

        }

        public List<string> GetCsvNegativeCustomers()
        {
            List<string> lstCsv = new List<string>();

            // Customers are selected by a negative balance, and the balance is fetched again for
            // each customer below, so CustomerBO computes it twice for every selected customer.
            List<Entity> customers = CustomerBO.GetInstance().GetAllCustomers().FindAll(l => CustomerBO.GetInstance().GetCustomerBalance(l.KeyId) < 0);

            foreach (Entity customer in customers)
            {
                decimal balance = CustomerBO.GetInstance().GetCustomerBalance(customer.KeyId);

                if (balance < 0)
                {
                    // Each line reads KeyId;'Name';balance, with the balance to two decimals and
                    // any dot turned into a comma. For example, -5.5 becomes -5,50 where the
                    // current culture uses a dot.
                    string temp = customer.KeyId + ";'" + customer.Name + "';" + balance.ToString("0.00").Replace(".", ",");
                    lstCsv.Add(temp);
                }
            }

            return lstCsv;
        }



        /// <summary>
        /// Para todos os clientes que têm saldo negativo adiciona uma fatura com total igual ao saldo em modulo,
        /// que leva os seu saldo a zero. 
        /// </summary>
        public int SetNegativeCustomerToZeroDate()
        {
            int count = 0;

            try
            {
                CheckingAccountCustomersBE newExtract;

                List<Entity> customers = CustomerBO.GetInstance().GetAllCustomers().FindAll(l => CustomerBO.GetInstance().GetCustomerBalance(l.KeyId) < 0);

                foreach (Entity customer in customers)
                {
                    decimal balance = CustomerBO.GetInstance().GetCustomerBalance(customer.KeyId);

                    if (balance < 0)
                    {
                        newExtract = new CheckingAccountCustomersBE();
                        newExtract.CustomerKeyId = customer.KeyId;
                        newExtract.CustomerName = customer.Name;

                        newExtract.Description = "Fatura Ajuste";

                        // The next number is the table's highest InternalNumber plus one, or 1
                        // when the table is empty. It is read again for each customer after the
                        // previous insert, so successive adjustments get increasing numbers.
                        DataRow dr = Db.CurrentDatabase.GetDataRow("Select ifnull(max(InternalNumber), 0) + 1 from checkingAccountCustomers;");

                        if (dr[0] != null)
                        {
                            newExtract.DocNumber = Convert.ToInt32(dr[0].ToString());
                            newExtract.InternalNumber = Convert.ToInt32(dr[0].ToString());
                        }

                        newExtract.ExpirationDate = DateTime.Now.Date;
                        newExtract.RegisterDate = DateTime.Now.Date;
                        newExtract.Type = "C";

                        // Posts a credit of the balance's absolute value, so it brings the balance
                        // to zero. Math.Round without a mode rounds halves to even, so a balance
                        // of -12.345 gives 12.34.
                        newExtract.Total = Math.Round(balance * -1, 2);

                        newExtract.CurrencyId = Utils.GlobalVars.GlobalActualCurrency.Id;
                        newExtract.CurrencyRate = Utils.GlobalVars.GlobalActualCurrency.EuroConvertionRate;

                        DbInsert(newExtract);

                        // The stored customer balance is set to zero directly rather than
                        // recomputed.
                        customer.Balance = 0;

                        CustomerBO.GetInstance().DbUpdate(customer);

                        count++;
                    }
                }


            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex.Message);
                // Any failure is logged by its message only and reported as -1.
                return -1;
            }

            return count;
        }





        public int GetCustomerExtract(string filename)
        {
            int count = 0;

            List<CheckingAccountCustomersBE> list;

            List<string> csvList = new List<string>();

            List<Entity> customers = CustomerBO.GetInstance().GetAllCustomers();

            foreach (Entity customer in customers)
            {
                // Uses the shared instance and the overload without rebuilding, so records come
                // back in the order the database returns them.
                list = CheckingAccountCustomersBO.GetInstance().GetAllFromCustomer(customer.KeyId);

                if (list.Count > 0)
                {
                    csvList.Add("NumeroCliente: " + customer.KeyId + "; NomeCliente: " + customer.Name);
                }

                foreach (CheckingAccountCustomersBE cac in list)
                {
                    // Adjusting invoices are recognised only by the exact description that
                    // SetNegativeCustomerToZeroDate writes.
                    if (cac.Description == "Fatura Ajuste")
                    {
                        csvList.Add("Data: " + cac.RegisterDate.ToString("dd/MM/yyyy") + "; Total: " + cac.Total.ToString("0.00").Replace(".", ",") + "; Tipo: " + cac.Type + "; FATURA AJUSTE");
                    }
                    else
                    {
                        csvList.Add("Data: " + cac.RegisterDate.ToString("dd/MM/yyyy") + "; Total: " + cac.Total.ToString("0.00").Replace(".", ",") + "; Tipo: " + cac.Type);
                    }
                }

                // A blank line separates customers, and count includes only customers with at
                // least one record.
                if (list.Count > 0)
                {
                    csvList.Add("");
                    count++;
                }

                // The buffer is checked only after a full customer, so a batch can exceed 1000
                // lines. AppendAllLines adds to any existing file rather than overwriting it, and
                // creates the file if it is absent.
                if (csvList.Count >= 1000)
                {
                    File.AppendAllLines(filename, csvList, Encoding.UTF8);
                    csvList = new List<string>();
                }
            }

            // Writes whatever lines remain after the loop.
            if (csvList.Count > 0)
            {
                File.AppendAllLines(filename, csvList, Encoding.UTF8);
            }

            return count;
        }
    }
}
