/*
 * Reads and writes rows of the BankReceiptHistory table through the one DbUniversal held in
 * _currentDb, which is chosen at construction. Reads take GetSelect, add a WHERE clause and pass
 * every row through GetBankReceipt. GetBankReceipt maps columns to a BankReceiptHistory and, when
 * the row names a remittance, runs a second query on bankremittance to build its display
 * identifier. Save inserts a history row built from a BankReceipt, while AppendHistory inserts one
 * by copying the status column out of bankreceipt. GetHistory, GetAllHistory and Save log any
 * exception before throwing it again, and AppendHistory lets it pass unlogged.
 */
namespace RalnoRa.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;
    using RalnoRa.Entities;
    using RalnoRa.Utils;

    /// <summary>
    /// BankReceiptHistoryProvider
    /// </summary>
    public class BankReceiptHistoryProvider
    {
        /// <summary>
        /// The current database
        /// </summary>
        private DbUniversal _currentDb;

        /// <summary>
        /// Initializes a new instance of the <see cref="BankReceiptHistoryProvider"/> class.
        /// </summary>
        public BankReceiptHistoryProvider()
        {
            // The parameterless form takes whatever Db.CurrentDatabase holds at this moment;
            // assigning a new value to Db.CurrentDatabase later does not change this instance.
            this._currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Lets the caller supply the DbUniversal, so every query of this instance runs on that
        /// context.
        /// </summary>
        public BankReceiptHistoryProvider(DbUniversal context)
        {
            this._currentDb = context;
        }

        /// <summary>
        /// Gets the history.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>BankReceiptHistory</returns>
        /// <exception cref="System.Exception"></exception>
        public RalnoRa.Entities.BankReceiptHistory GetHistory(int id)
        {
            RalnoRa.Entities.BankReceiptHistory bankReceiptHistory = null;
            System.Data.DataRow dr = null;
            DbParameter[] parameters = new DbParameter[] 
            {
                this._currentDb.CreateParameter("@p_id", id),
            };

            // GetSelect ends with a space, so the WHERE clause can be appended directly; the id is
            // sent as the @p_id parameter rather than written into the text.
            string commandText = this.GetSelect() + " WHERE Id = @p_id;";

            try
            {
                dr = this._currentDb.GetDataRow(commandText, parameters);
                // No matching row gives null rather than an exception, so callers must check the
                // result.
                if (dr != null)
                {
                    bankReceiptHistory = this.GetBankReceipt(dr);
                    return bankReceiptHistory;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Gets all history.
        /// </summary>
        /// <param name="guid">The unique identifier.</param>
        /// <returns>List of history</returns>
        /// <exception cref="System.Exception"></exception>
        public List<RalnoRa.Entities.BankReceiptHistory> GetAllHistory(Guid guid)
        {
            // The list starts empty, so a guid with no history returns an empty list rather than
            // null.
            List<RalnoRa.Entities.BankReceiptHistory> bankReceiptHistoryList = new List<BankReceiptHistory>();
            DataTable dt = null;
            DbParameter[] parameters = new DbParameter[] 
            {
                this._currentDb.CreateParameter("@p_guid", guid),
            };

            // Rows come newest first: by date, then by MovimentationHour. This class writes that
            // hour as zero-padded HH:mm:ss text, so ordering the text follows the clock, e.g.
            // "09:05:07" before "10:00:00" ascending.
            string commandText = this.GetSelect() + " WHERE Guid = @p_guid ORDER BY MovimentationDate DESC, MovimentationHour DESC;";

            try
            {
                dt = this._currentDb.GetDataTable(commandText, parameters);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    // GetBankReceipt can run one more query for each row that carries a remittance
                    // guid.
                    RalnoRa.Entities.BankReceiptHistory bankReceiptHistories = this.GetBankReceipt(dr);
                    bankReceiptHistoryList.Add(bankReceiptHistories);
                }

                return bankReceiptHistoryList;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Gets the document identifier remittance.
        /// </summary>
        /// <param name="remittanceGuid">The remittance unique identifier.</param>
        /// <returns>Remittance document number</returns>
        /// <exception cref="System.Exception"></exception>
        private string GetDocumentIdentifierRemittance(Guid remittanceGuid)
        {
            // -1 marks a part that was not read; the identifier is built only when Type, Serie and
            // Number all came back non-null.
            int type = -1;
            int serie = -1;
            int number = -1;
            // Callers get this empty string when no bankremittance row matches or any of its three
            // parts is null.
            string remittanceDocId = "";

            System.Data.DataRow dr = null;
            DbParameter[] parameters = new DbParameter[] 
            {
                this._currentDb.CreateParameter("@p_remittanceGuid", remittanceGuid),
            };

            string commandText = "SELECT Type, Serie, Number FROM bankremittance where Guid = @p_remittanceGuid ;";
            try
            {
                dr = this._currentDb.GetDataRow(commandText, parameters);
                if (dr != null)
                {
                    if (!dr.IsNull("Type"))
                    {
                        type = Convert.ToInt32(dr["Type"].ToString());
                    }

                    if (!dr.IsNull("Serie"))
                    {
                        serie = Convert.ToInt32(dr["Serie"].ToString());
                    }

                    if (!dr.IsNull("Number"))
                    {
                        number = Convert.ToInt32(dr["Number"].ToString());
                    }

                    if (type != -1 && serie != -1 && number != -1)
                    {
                        // Finds the configured document type whose Id equals Type and joins its
                        // KeyId with serie and number; for example KeyId REM, serie 2 and number
                        // 15 give "REM 2/15".
                        remittanceDocId = RalnoRa.Utils.GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == type).KeyId + " " + serie + "/" + number;
                    }
                }

                return remittanceDocId;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Saves the specified bank receipt.
        /// </summary>
        /// <param name="bankReceipt">The bank receipt.</param>
        /// <returns>true if the save was a success, false otherwise</returns>
        /// <exception cref="System.Exception"></exception>
        public bool Save(BankReceipt bankReceipt)
        {
            try
            {
                // The history row's Guid is the receipt's document guid, its RemittanceGuid is the
                // receipt's Remittance, and the status message becomes Observations.
                RalnoRa.Entities.BankReceiptHistory bankReceiptHistory = new RalnoRa.Entities.BankReceiptHistory();
                bankReceiptHistory.Guid = bankReceipt.Document.Guid;
                // Keeps only the day of the current local time; the time of day is stored
                // separately in MovimentationHour.
                bankReceiptHistory.MovimentationDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                // Each part is padded to two digits, so 9:05:07 is stored as "09:05:07".
                bankReceiptHistory.MovimentationHour = string.Format("{0}:{1}:{2}", string.Format("{0:00}", DateTime.Now.Hour), string.Format("{0:00}", DateTime.Now.Minute), string.Format("{0:00}", DateTime.Now.Second));
                bankReceiptHistory.Status = bankReceipt.Status;
                bankReceiptHistory.NewStatus = bankReceipt.NewStatus;
                bankReceiptHistory.RemittanceGuid = bankReceipt.Remittance;
                bankReceiptHistory.Observations = bankReceipt.NewStatusMessage;

                // Both statuses are cast to int so the columns hold their numbers, which
                // GetBankReceipt turns back into BankReceiptStatus values.
                DbParameter[] parameters = new DbParameter[]
                {
                    this._currentDb.CreateParameter("@p_guid", bankReceiptHistory.Guid),
                    this._currentDb.CreateParameter("@p_movimentationDate", bankReceiptHistory.MovimentationDate),
                    this._currentDb.CreateParameter("@p_movimentationHour", bankReceiptHistory.MovimentationHour),
                    this._currentDb.CreateParameter("@p_status", (int)bankReceiptHistory.Status),
                    this._currentDb.CreateParameter("@p_newStatus", (int)bankReceiptHistory.NewStatus),
                    this._currentDb.CreateParameter("@p_remittanceGuid", bankReceiptHistory.RemittanceGuid),
                    this._currentDb.CreateParameter("@p_observations", bankReceiptHistory.Observations),
                };

                string commandText = "INSERT INTO BankReceiptHistory" +
                                     " (Guid, MovimentationDate, MovimentationHour, Status, NewStatus, RemittanceGuid, Observations)" +
                                     " values" +
                                     "(@p_guid, @p_movimentationDate, @p_movimentationHour, @p_status, @p_newStatus, @p_remittanceGuid, @p_observations);";

                this._currentDb.ExecuteCommand(commandText, parameters);

                // The method either returns true or, after logging, throws; it never returns
                // false.
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Appends the history.
        /// </summary>
        /// <param name="receiptId">The receipt identifier.</param>
        /// <param name="newStatus">The new status.</param>
        /// <param name="documentGuid">The document unique identifier.</param>
        /// <param name="newStatusMessage">The new status message.</param>
        public void AppendHistory(Guid receiptId, BankReceiptStatus newStatus, Guid documentGuid, string newStatusMessage = null)
        {
            // A null message becomes empty so the Observations column receives text rather than a
            // database null.
            if (newStatusMessage == null)
            {
                newStatusMessage = string.Empty;
            }

            // receiptId serves both as the new row's Guid and as the bankreceipt.document value to
            // match, and documentGuid is stored in RemittanceGuid.
            DbParameter[] parameters = new DbParameter[]
            {
                this._currentDb.CreateParameter("@p_guid", receiptId),
                this._currentDb.CreateParameter("@p_date", DateTime.Now.Date),
                this._currentDb.CreateParameter("@p_time", string.Format("{0}:{1}:{2}", string.Format("{0:00}", DateTime.Now.Hour), string.Format("{0:00}", DateTime.Now.Minute), string.Format("{0:00}", DateTime.Now.Second))),
                this._currentDb.CreateParameter("@p_newStatus", (object)newStatus),
                this._currentDb.CreateParameter("@p_docGuid", documentGuid),
                this._currentDb.CreateParameter("@p_observations", newStatusMessage),
            };

            // INSERT ... SELECT copies Status from the bankreceipt row at insert time instead of
            // taking it as an argument; with no bankreceipt row for that document nothing is
            // inserted, and each matching row adds one history row.
            string commandText = "insert into BankReceiptHistory (Guid, MovimentationDate, MovimentationHour, Status, NewStatus, RemittanceGuid, Observations) \r\n" +
                   "                   select @p_guid, @p_date, @p_time, Status, @p_newStatus, @p_docGuid, @p_observations from bankreceipt where document=@p_guid;";

            this._currentDb.ExecuteCommand(commandText, parameters);
        }

        #region MethodsRegion
        /// <summary>
        /// Gets the select.
        /// </summary>
        /// <returns>Select string</returns>
        public string GetSelect()
        {
            // If you add more please also add below
            string qryString = "SELECT Id, Guid, MovimentationDate, MovimentationHour, Status, NewStatus, RemittanceGuid, Observations " +
                                "FROM BankReceiptHistory ";

            // The column list must stay the one GetBankReceipt reads, and the trailing space lets
            // callers append a WHERE clause.
            return qryString;
        }

        /// <summary>
        /// Gets the bank receipt.
        /// </summary>
        /// <param name="dr">The dr.</param>
        /// <returns>BankReceiptHistory</returns>
        private RalnoRa.Entities.BankReceiptHistory GetBankReceipt(DataRow dr)
        {
            // Each column is checked for DBNull first, so a null column leaves its property at the
            // default: 0, Guid.Empty, DateTime.MinValue, null or the enum's zero value.
            RalnoRa.Entities.BankReceiptHistory bankReceiptHistory = new RalnoRa.Entities.BankReceiptHistory();
            if (!dr.IsNull("Id"))
            {
                bankReceiptHistory.Id = Convert.ToInt32(dr["Id"].ToString());
            }

            if (!dr.IsNull("Guid"))
            {
                // Parsing the text form works whether the driver returns a Guid or a string.
                bankReceiptHistory.Guid = new Guid(dr["Guid"].ToString());
            }

            if (!dr.IsNull("MovimentationDate"))
            {
                // Convert.ToDateTime parses the text with the current culture.
                bankReceiptHistory.MovimentationDate = Convert.ToDateTime(dr["MovimentationDate"].ToString());
            }

            if (!dr.IsNull("MovimentationHour"))
            {
                bankReceiptHistory.MovimentationHour = dr["MovimentationHour"].ToString();
            }

            // A stored number that is not a BankReceiptStatus member, say 99, is skipped and
            // leaves Status at its default instead of an undefined enum value.
            if (!dr.IsNull("Status") && Enum.IsDefined(typeof(BankReceiptStatus), Convert.ToInt32(dr["Status"].ToString())))
            {
                bankReceiptHistory.Status = (BankReceiptStatus)Convert.ToInt32(dr["Status"].ToString());
            }

            if (!dr.IsNull("NewStatus") && Enum.IsDefined(typeof(BankReceiptStatus), Convert.ToInt32(dr["NewStatus"].ToString())))
            {
                bankReceiptHistory.NewStatus = (BankReceiptStatus)Convert.ToInt32(dr["NewStatus"].ToString());
            }

            if (!dr.IsNull("RemittanceGuid"))
            {
                bankReceiptHistory.RemittanceGuid = new Guid(dr["RemittanceGuid"].ToString());
            }

            if (!dr.IsNull("Observations"))
            {
                bankReceiptHistory.Observations = dr["Observations"].ToString();
            }

            // A row without a remittance guid gets "ND" and no extra query; otherwise
            // GetDocumentIdentifierRemittance queries bankremittance and may return an empty
            // string.
            if (bankReceiptHistory.RemittanceGuid != Guid.Empty)
            {
                bankReceiptHistory.RemittanceDocumentIdentidier = this.GetDocumentIdentifierRemittance(bankReceiptHistory.RemittanceGuid);
            }
            else
            {
                bankReceiptHistory.RemittanceDocumentIdentidier = "ND";
            }

            return bankReceiptHistory;
        }
        #endregion
    }
}
