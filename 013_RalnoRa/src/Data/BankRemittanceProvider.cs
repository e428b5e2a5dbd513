using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Bank remittances (table BankRemittance) and the bank receipts each one sends (table
    /// BankRemittanceBodys: the remittance's Guid and the receipt's document Guid).
    /// </summary>
    public class BankRemittanceProvider
    {
        private readonly DbUniversal _currentDb;

        public BankRemittanceProvider() : this(Db.CurrentDatabase)
        {
        }

        public BankRemittanceProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>The remittance of this type, series and number with its receipts; null when there is none.</summary>
        public BankRemittance Get(int type, int serie, int number)
        {
            DataRow row = _currentDb.GetDataRow("SELECT * FROM BankRemittance WHERE Type = @p_type AND Serie = @p_serie AND Number = @p_number;",
                new IDbDataParameter[] { _currentDb.CreateParameter("@p_type", type), _currentDb.CreateParameter("@p_serie", serie), _currentDb.CreateParameter("@p_number", number) });
            if (row == null)
                return null;

            var remittance = new BankRemittance
            {
                Guid = new Guid(row["Guid"].ToString()), IsNew = false, Type = type, Serie = serie, Number = number,
                Date = Convert.ToDateTime(row["Date"]), BankId = Convert.ToInt32(row["Bank"]), Observations = row["Observation"].ToString(),
                Total = Convert.ToDecimal(row["Total"]), Deleted = Convert.ToBoolean(row["Deleted"]), Exported = Convert.ToBoolean(row["Exported"]),
                SequenceType = (SepaSequenceType)Convert.ToInt32(row["SequenceType"]), LocalInstrumentCode = (LocalInstrumentCode)Convert.ToInt32(row["LocalInstrumentCode"]),
                TypeEntity = GlobalVars.GlobalListXConfigDocumentsTypes?.FirstOrDefault(x => x.Id == type)
            };
            var receipts = new BankReceiptProvider(EDocumentType.Invoice, _currentDb);
            foreach (DataRow body in _currentDb.GetDataTable("SELECT ReceiptGuid FROM BankRemittanceBodys WHERE DocumentGuid = @p_guid;",
                new IDbDataParameter[] { _currentDb.CreateParameter("@p_guid", remittance.Guid.ToString()) }).Rows)
            {
                BankReceipt receipt = receipts.Get(new Guid(body["ReceiptGuid"].ToString()));
                if (receipt != null)
                    remittance.ListBankReceipt.Add(receipt);
            }
            remittance.OriginalListBankReceipt = new List<BankReceipt>(remittance.ListBankReceipt);
            return remittance;
        }

        /// <summary>Every remittance, with its receipts.</summary>
        public List<BankRemittance> GetAll()
        {
            return _currentDb.GetDataTable("SELECT Type, Serie, Number FROM BankRemittance ORDER BY Date, Number;").Rows.Cast<DataRow>()
                .Select(x => Get(Convert.ToInt32(x["Type"]), Convert.ToInt32(x["Serie"]), Convert.ToInt32(x["Number"]))).ToList();
        }

        /// <summary>Writes the remittance and, in place of the ones it had, the receipts it sends.</summary>
        public bool Save(BankRemittance remittance, IEnumerable<BankReceipt> receipts, bool isNew)
        {
            IDbDataParameter[] parameters =
            {
                _currentDb.CreateParameter("@p_guid", remittance.Guid.ToString()), _currentDb.CreateParameter("@p_type", remittance.Type),
                _currentDb.CreateParameter("@p_serie", remittance.Serie), _currentDb.CreateParameter("@p_number", remittance.Number),
                _currentDb.CreateParameter("@p_date", remittance.Date), _currentDb.CreateParameter("@p_bank", remittance.BankId),
                _currentDb.CreateParameter("@p_observation", remittance.Observations ?? string.Empty), _currentDb.CreateParameter("@p_total", remittance.Total),
                _currentDb.CreateParameter("@p_deleted", remittance.Deleted), _currentDb.CreateParameter("@p_exported", remittance.Exported),
                _currentDb.CreateParameter("@p_sequenceType", (int)remittance.SequenceType), _currentDb.CreateParameter("@p_localInstrumentCode", (int)remittance.LocalInstrumentCode)
            };
            _currentDb.ExecuteCommand(isNew
                ? "INSERT INTO BankRemittance (Guid, Type, Serie, Number, Date, Bank, Observation, Total, Deleted, Exported, SequenceType, LocalInstrumentCode) " +
                  "VALUES (@p_guid, @p_type, @p_serie, @p_number, @p_date, @p_bank, @p_observation, @p_total, @p_deleted, @p_exported, @p_sequenceType, @p_localInstrumentCode);"
                : "UPDATE BankRemittance SET Type = @p_type, Serie = @p_serie, Number = @p_number, Date = @p_date, Bank = @p_bank, Observation = @p_observation, Total = @p_total, " +
                  "Deleted = @p_deleted, Exported = @p_exported, SequenceType = @p_sequenceType, LocalInstrumentCode = @p_localInstrumentCode WHERE Guid = @p_guid;", parameters);

            _currentDb.ExecuteCommand("DELETE FROM BankRemittanceBodys WHERE DocumentGuid = @p_guid;", new IDbDataParameter[] { _currentDb.CreateParameter("@p_guid", remittance.Guid.ToString()) });
            foreach (BankReceipt receipt in receipts)
            {
                _currentDb.ExecuteCommand("INSERT INTO BankRemittanceBodys (DocumentGuid, ReceiptGuid) VALUES (@p_guid, @p_receipt);",
                    new IDbDataParameter[] { _currentDb.CreateParameter("@p_guid", remittance.Guid.ToString()), _currentDb.CreateParameter("@p_receipt", receipt.Document.Guid.ToString()) });
            }
            return true;
        }
    }
}
