using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads and writes the movements of business accounts (table BusinessAccountLedger): cashier
    /// openings, closings, transfers (the two rows of a transfer share OriginalTransferId), sales
    /// payments and pending fixed movements. Credit (BalanceType 2) adds to a balance, anything
    /// else takes from it.
    /// </summary>
    public class BusinessAccountLedgerProvider : IEntityProvider<BusinessAccountLedgerBE>
    {
        private const string Columns = "Id, BusinessAccountId, CreationDate, PaymentDate, EntityType, EntityKeyId, AccountHeadingId, AccountCategoryId, BalanceType, Amount, Comments, CurrencyId, CurrencyRate, DocReferences, DocumentTypeId, DocumentSerieId, DocumentNumber, IsManual, IsPending, OriginalTransferId, DocumentGuid, DocumentIsDeposited, PaymentDetailGuid, CreatedBy, PaymentTypeId, MovementType, IsReconciled, Terminal, Shift, CreationUserId, ApplicationSessionDate";
        private const string Balance = "SUM(CASE WHEN BalanceType = 2 THEN Amount ELSE -Amount END)";
        private const string NotPending = "(IsPending IS NULL OR IsPending = 0)";
        private static readonly DateTime NoEnd = new DateTime(9999, 12, 31);

        private readonly DbUniversal _currentDb;

        public BusinessAccountLedgerProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public BusinessAccountLedgerProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public BusinessAccountLedgerBE Get(int id)
        {
            return List("WHERE Id = @p_id", P("@p_id", id)).FirstOrDefault();
        }

        public BusinessAccountLedgerBE Get(string id)
        {
            int number;
            return int.TryParse(id, out number) ? Get(number) : null;
        }

        public List<BusinessAccountLedgerBE> GetAll()
        {
            return List("ORDER BY Id");
        }

        public void Fill(BusinessAccountLedgerBE entity)
        {
            throw new NotSupportedException();
        }

        public bool Save(BusinessAccountLedgerBE ledger, bool isNew)
        {
            return Save(ledger, isNew, false);
        }

        /// <summary>
        /// A new movement without an Id gets the next free one. Unless forceAppend, a new movement
        /// of a document payment that is stored already replaces the stored one. A text left null
        /// is stored empty (the table's text columns are NOT NULL).
        /// </summary>
        public bool Save(BusinessAccountLedgerBE ledger, bool isNew = true, bool forceAppend = false)
        {
            if (isNew && !forceAppend && ledger.DocumentGuid != Guid.Empty && ledger.PaymentDetailGuid != Guid.Empty)
            {
                BusinessAccountLedgerBE stored = List("WHERE DocumentGuid = @p_documentGuid AND PaymentDetailGuid = @p_paymentDetailGuid AND BusinessAccountId = @p_accountId",
                    P("@p_documentGuid", ledger.DocumentGuid.ToString()), P("@p_paymentDetailGuid", ledger.PaymentDetailGuid.ToString()), P("@p_accountId", ledger.BusinessAccountId)).FirstOrDefault();
                if (stored != null)
                {
                    ledger.Id = stored.Id;
                    isNew = false;
                }
            }

            if (isNew && ledger.Id <= 0)
            {
                ledger.Id = GetNextFreeAccountId();
            }

            IDbDataParameter[] parameters =
            {
                P("@p_Id", ledger.Id), P("@p_BusinessAccountId", ledger.BusinessAccountId), P("@p_CreationDate", ledger.CreationDate),
                P("@p_PaymentDate", ledger.PaymentDate), P("@p_EntityType", ledger.EntityType), P("@p_EntityKeyId", ledger.EntityKeyId ?? string.Empty),
                P("@p_AccountHeadingId", ledger.AccountHeadingId), P("@p_AccountCategoryId", ledger.AccountCategoryId), P("@p_BalanceType", (int)ledger.BalanceType),
                P("@p_Amount", ledger.Amount), P("@p_Comments", ledger.Comments ?? string.Empty), P("@p_CurrencyId", ledger.CurrencyId), P("@p_CurrencyRate", ledger.CurrencyRate),
                P("@p_DocReferences", ledger.DocReferences ?? string.Empty), P("@p_DocumentTypeId", ledger.DocumentTypeId), P("@p_DocumentSerieId", ledger.DocumentSerieId),
                P("@p_DocumentNumber", ledger.DocumentNumber), P("@p_IsManual", ledger.IsManual ? 1 : 0), P("@p_IsPending", ledger.IsPending ? 1 : 0),
                P("@p_OriginalTransferId", ledger.OriginalTransferId),
                P("@p_DocumentGuid", ledger.DocumentGuid == Guid.Empty ? null : ledger.DocumentGuid.ToString()), P("@p_DocumentIsDeposited", ledger.DocumentIsDeposited ? 1 : 0),
                P("@p_PaymentDetailGuid", ledger.PaymentDetailGuid == Guid.Empty ? null : ledger.PaymentDetailGuid.ToString()), P("@p_CreatedBy", ledger.CreatedBy),
                P("@p_PaymentTypeId", ledger.PaymentTypeId), P("@p_MovementType", (int)ledger.MovementType), P("@p_IsReconciled", ledger.IsReconciled ? 1 : 0),
                P("@p_Terminal", ledger.Terminal), P("@p_Shift", ledger.Shift), P("@p_CreationUserId", ledger.CreationUserId),
                P("@p_ApplicationSessionDate", ledger.ApplicationSessionDate == DateTime.MinValue ? (object)null : ledger.ApplicationSessionDate.Date)
            };

            string[] names = Columns.Split(',').Select(c => c.Trim()).ToArray();
            string sql = isNew
                ? "INSERT INTO BusinessAccountLedger (" + Columns + ") VALUES (" + string.Join(", ", names.Select(c => "@p_" + c)) + ");"
                : "UPDATE BusinessAccountLedger SET " + string.Join(", ", names.Where(c => c != "Id").Select(c => c + " = @p_" + c)) + " WHERE Id = @p_Id;";

            return _currentDb.ExecuteCommand(sql, parameters) > 0;
        }

        public bool Delete(BusinessAccountLedgerBE ledger)
        {
            return _currentDb.ExecuteCommand("DELETE FROM BusinessAccountLedger WHERE Id = @p_id;", P("@p_id", ledger.Id)) > 0;
        }

        public int GetNextFreeAccountId()
        {
            object id = _currentDb.ExecuteScalarCommand("SELECT MAX(Id) FROM BusinessAccountLedger;");
            return (id == null || id == DBNull.Value ? 0 : Convert.ToInt32(id)) + 1;
        }

        public List<BusinessAccountLedgerBE> GetAllByDocumentGuid(Guid documentGuid)
        {
            return List("WHERE DocumentGuid = @p_guid ORDER BY Id", P("@p_guid", documentGuid.ToString()));
        }

        public bool DeleteByDocumentGuid(Guid documentGuid)
        {
            return _currentDb.ExecuteCommand("DELETE FROM BusinessAccountLedger WHERE DocumentGuid = @p_guid;", P("@p_guid", documentGuid.ToString())) > 0;
        }

        /// <summary>
        /// The movements of the document with this type, series and number.
        /// </summary>
        public bool DeleteByDocumentIdentifiers(int documentTypeId, int documentSerieId, int documentNumber)
        {
            return _currentDb.ExecuteCommand("DELETE FROM BusinessAccountLedger WHERE DocumentTypeId = @p_type AND DocumentSerieId = @p_serie AND DocumentNumber = @p_number;",
                P("@p_type", documentTypeId), P("@p_serie", documentSerieId), P("@p_number", documentNumber)) > 0;
        }

        /// <summary>
        /// The movements made in other documents to offset the payments of this one.
        /// </summary>
        public List<BusinessAccountLedgerBE> GetLedgerConvertionCompensations(Guid originDocumentGuid)
        {
            return List(@"WHERE OriginalTransferId IN (SELECT Id FROM BusinessAccountLedger WHERE DocumentGuid = @p_guid)
                AND (DocumentGuid IS NULL OR DocumentGuid <> @p_guid) ORDER BY Id", P("@p_guid", originDocumentGuid.ToString()));
        }

        /// <summary>
        /// Both rows of a transfer (or of an opening or closing that moved money between cashiers).
        /// </summary>
        public List<BusinessAccountLedgerBE> GetLedgersByOriginalTransferId(int originalTransferId)
        {
            return List("WHERE OriginalTransferId = @p_id ORDER BY Id", P("@p_id", originalTransferId));
        }

        public bool DeleteByOriginalTransferId(int originalTransferId)
        {
            return _currentDb.ExecuteCommand("DELETE FROM BusinessAccountLedger WHERE OriginalTransferId = @p_id;", P("@p_id", originalTransferId)) > 0;
        }

        /// <summary>
        /// Makes the rows of a transfer plain movements again.
        /// </summary>
        public bool ResetOriginalTransferId(int originalTransferId)
        {
            return _currentDb.ExecuteCommand("UPDATE BusinessAccountLedger SET OriginalTransferId = 0 WHERE OriginalTransferId = @p_id;", P("@p_id", originalTransferId)) > 0;
        }

        /// <summary>
        /// The accounts the rows of a transfer belong to.
        /// </summary>
        public List<int> GetAccountsOnTransfer(int originalTransferId)
        {
            return GetLedgersByOriginalTransferId(originalTransferId).Select(l => l.BusinessAccountId).Distinct().ToList();
        }

        public List<BusinessAccountLedgerBE> GetBusinessAccountLedgerByAccount(int businessAccountId)
        {
            return List("WHERE BusinessAccountId = @p_accountId ORDER BY CreationDate, Id", P("@p_accountId", businessAccountId));
        }

        /// <summary>
        /// The account's movements made by the user whose hashed name this is.
        /// </summary>
        public List<BusinessAccountLedgerBE> GetBusinessAccountLedgerByAccount(int businessAccountId, string hashedUserName)
        {
            return List("WHERE BusinessAccountId = @p_accountId AND CreatedBy = @p_createdBy ORDER BY CreationDate, Id",
                P("@p_accountId", businessAccountId), P("@p_createdBy", hashedUserName));
        }

        public List<BusinessAccountLedgerBE> GetBusinessAccountLedgerByDateAccount(DateTime initialDate, DateTime finalDate, int businessAccountId)
        {
            return List("WHERE BusinessAccountId = @p_accountId AND CreationDate >= @p_initialDate AND CreationDate <= @p_finalDate ORDER BY CreationDate, Id",
                P("@p_accountId", businessAccountId), P("@p_initialDate", initialDate), P("@p_finalDate", finalDate));
        }

        /// <summary>
        /// The pending movements of the account due between the two dates, made by the user whose
        /// hashed name this is.
        /// </summary>
        public List<BusinessAccountLedgerBE> GetBusinessAccountLedgerByDateAccountVencidas(DateTime initialDate, DateTime finalDate, int businessAccountId, string hashedUserName)
        {
            return List("WHERE BusinessAccountId = @p_accountId AND IsPending = 1 AND PaymentDate >= @p_initialDate AND PaymentDate <= @p_finalDate AND CreatedBy = @p_createdBy ORDER BY PaymentDate, Id",
                P("@p_accountId", businessAccountId), P("@p_initialDate", initialDate), P("@p_finalDate", finalDate), P("@p_createdBy", hashedUserName));
        }

        /// <summary>
        /// The movements the restriction clause (built by the ledger screen from account numbers
        /// and hashed user names) lets the user see; all of them for an empty clause.
        /// </summary>
        public List<BusinessAccountLedgerBE> GetBusinessAccountLedgerWithRestrictions(string restrictionsClause)
        {
            return List((string.IsNullOrWhiteSpace(restrictionsClause) ? string.Empty : "WHERE " + restrictionsClause) + " ORDER BY CreationDate, Id");
        }

        public int GetCountPendingBusinessAccountLedger(int fixedMovementId)
        {
            object count = _currentDb.ExecuteScalarCommand("SELECT COUNT(*) FROM BusinessAccountLedger WHERE FixedMovementId = @p_id AND IsPending = 1;", P("@p_id", fixedMovementId));
            return count == null || count == DBNull.Value ? 0 : Convert.ToInt32(count);
        }

        /// <summary>
        /// Deletes the movements of a fixed expense or revenue still pending between the two dates.
        /// </summary>
        public void DeletePendingFixedMovements(int fixedMovementId, DateTime initialDate, DateTime finalDate)
        {
            _currentDb.ExecuteCommand("DELETE FROM BusinessAccountLedger WHERE FixedMovementId = @p_id AND IsPending = 1 AND PaymentDate >= @p_initialDate AND PaymentDate <= @p_finalDate;",
                P("@p_id", fixedMovementId), P("@p_initialDate", initialDate), P("@p_finalDate", finalDate));
        }

        public decimal GetTotalBalanceOfAccount(int businessAccountId)
        {
            return Sum("SELECT " + Balance + " FROM BusinessAccountLedger WHERE BusinessAccountId = @p_accountId AND " + NotPending + ";", P("@p_accountId", businessAccountId));
        }

        public decimal GetTotalBalanceOfAccountUntilToday(int businessAccountId)
        {
            return Sum("SELECT " + Balance + " FROM BusinessAccountLedger WHERE BusinessAccountId = @p_accountId AND " + NotPending + " AND CreationDate < @p_tomorrow;",
                P("@p_accountId", businessAccountId), P("@p_tomorrow", DateTime.Today.AddDays(1)));
        }

        /// <summary>
        /// The last opening of the cashier account.
        /// </summary>
        public BusinessAccountLedgerBE GetOpenCashierMovement(int cashierAccountId)
        {
            return List("WHERE BusinessAccountId = @p_accountId AND MovementType = @p_type ORDER BY CreationDate DESC, Id DESC LIMIT 1",
                P("@p_accountId", cashierAccountId), P("@p_type", (int)CashierMovementType.Opening)).FirstOrDefault();
        }

        /// <summary>
        /// The last cash movement of the cashier account (an opening, an entry, an exit or a
        /// withdrawal made at the cashier, the movements its cash slip is printed for), or null.
        /// </summary>
        public BusinessAccountLedgerBE GetLastCxMovement(int cashierAccountId)
        {
            return List("WHERE BusinessAccountId = @p_accountId AND MovementType IN (@p_opening, @p_inlet, @p_outlet, @p_depletion) ORDER BY CreationDate DESC, Id DESC LIMIT 1",
                P("@p_accountId", cashierAccountId), P("@p_opening", (int)CashierMovementType.Opening), P("@p_inlet", (int)CashierMovementType.Inlet),
                P("@p_outlet", (int)CashierMovementType.Outlet), P("@p_depletion", (int)CashierMovementType.Depletion)).FirstOrDefault();
        }

        /// <summary>
        /// The row the last opening of the cashier took its money from, in the other cashier.
        /// </summary>
        public BusinessAccountLedgerBE GetOriginCashierMovement(int cashierAccountId)
        {
            BusinessAccountLedgerBE opening = GetOpenCashierMovement(cashierAccountId);
            return opening == null || opening.OriginalTransferId == 0
                ? null
                : GetLedgersByOriginalTransferId(opening.OriginalTransferId).FirstOrDefault(l => l.BusinessAccountId != cashierAccountId);
        }

        /// <summary>
        /// The opening of the cashier account between the two dates.
        /// </summary>
        public BusinessAccountLedgerBE GetOpeningMovementByDateAccount(DateTime startDate, DateTime endDate, int cashierAccountId)
        {
            return List("WHERE BusinessAccountId = @p_accountId AND MovementType = @p_type AND CreationDate >= @p_startDate AND CreationDate <= @p_endDate ORDER BY CreationDate, Id LIMIT 1",
                P("@p_accountId", cashierAccountId), P("@p_type", (int)CashierMovementType.Opening), P("@p_startDate", startDate), P("@p_endDate", endDate)).FirstOrDefault();
        }

        /// <summary>
        /// The closing of the session.
        /// </summary>
        public BusinessAccountLedgerBE GetCloseCashierMovement(CashierAccountSession session)
        {
            return List("WHERE BusinessAccountId = @p_accountId AND MovementType = @p_type AND CreationDate >= @p_startDate AND CreationDate <= @p_endDate ORDER BY CreationDate DESC, Id DESC LIMIT 1",
                P("@p_accountId", session.CashierAccountId), P("@p_type", (int)CashierMovementType.Closing), P("@p_startDate", session.StartDate),
                P("@p_endDate", session.EndDate ?? NoEnd)).FirstOrDefault();
        }

        /// <summary>
        /// The row in the cashier that took the money at the closing of the session.
        /// </summary>
        public BusinessAccountLedgerBE GetDestinationCashierMovement(CashierAccountSession session)
        {
            BusinessAccountLedgerBE closing = GetCloseCashierMovement(session);
            return closing == null || closing.OriginalTransferId == 0
                ? null
                : GetLedgersByOriginalTransferId(closing.OriginalTransferId).FirstOrDefault(l => l.BusinessAccountId != session.CashierAccountId);
        }

        /// <summary>
        /// What the open session of the cashier holds now.
        /// </summary>
        public decimal GetTotalInOpenCashierAccountSession(int cashierAccountId, DateTime startDate)
        {
            return Sum("SELECT " + Balance + " FROM BusinessAccountLedger WHERE BusinessAccountId = @p_accountId AND CreationDate >= @p_startDate;",
                P("@p_accountId", cashierAccountId), P("@p_startDate", startDate));
        }

        /// <summary>
        /// The session's movements other than sales, the opening left out when hideOpeningValue.
        /// </summary>
        public decimal GetTotalMovementsFromCashierAccountSession(CashierAccountSession session, bool hideOpeningValue)
        {
            return Sum("SELECT " + Balance + " FROM BusinessAccountLedger WHERE BusinessAccountId = @p_accountId AND CreationDate >= @p_startDate AND CreationDate <= @p_endDate AND MovementType <> @p_sales"
                + (hideOpeningValue ? " AND MovementType <> @p_opening;" : ";"),
                P("@p_accountId", session.CashierAccountId), P("@p_startDate", session.StartDate), P("@p_endDate", session.EndDate ?? NoEnd),
                P("@p_sales", (int)CashierMovementType.sales), P("@p_opening", (int)CashierMovementType.Opening));
        }

        /// <summary>
        /// The session's sales.
        /// </summary>
        public decimal GetTotalSalesFromCashierAccountSession(CashierAccountSession session)
        {
            return Sum("SELECT " + Balance + " FROM BusinessAccountLedger WHERE BusinessAccountId = @p_accountId AND CreationDate >= @p_startDate AND CreationDate <= @p_endDate AND MovementType = @p_sales;",
                P("@p_accountId", session.CashierAccountId), P("@p_startDate", session.StartDate), P("@p_endDate", session.EndDate ?? NoEnd),
                P("@p_sales", (int)CashierMovementType.sales));
        }

        /// <summary>
        /// The movements of the cashier session, or null when there is no such session.
        /// </summary>
        public List<BusinessAccountLedgerBE> GetAllBusinessAccountLedgerForCashierAccount(int cashierAccountSessionId)
        {
            CashierAccountSession session = new CashierAccountSessionProvider(_currentDb).Get(cashierAccountSessionId);
            if (session == null)
            {
                return null;
            }

            return List("WHERE BusinessAccountId = @p_accountId AND CreationDate >= @p_startDate AND CreationDate <= @p_endDate ORDER BY CreationDate, Id",
                P("@p_accountId", session.CashierAccountId), P("@p_startDate", session.StartDate), P("@p_endDate", session.EndDate ?? NoEnd));
        }

        /// <summary>
        /// The movements of the cashier session other than sales (openings, transfers, manual
        /// movements, closings).
        /// </summary>
        public List<BusinessAccountLedgerBE> GetAllMovementsForCashierSessionWithoutSales(Guid cashierAccountSessionGuid)
        {
            CashierAccountSession session = new CashierAccountSessionProvider(_currentDb).Get(cashierAccountSessionGuid);
            if (session == null)
            {
                return new List<BusinessAccountLedgerBE>();
            }

            return List("WHERE BusinessAccountId = @p_accountId AND CreationDate >= @p_startDate AND CreationDate <= @p_endDate AND MovementType <> @p_sales ORDER BY CreationDate, Id",
                P("@p_accountId", session.CashierAccountId), P("@p_startDate", session.StartDate), P("@p_endDate", session.EndDate ?? NoEnd),
                P("@p_sales", (int)CashierMovementType.sales));
        }

        /// <summary>
        /// The session's movements summed per movement type, payment type and balance type, one
        /// row each; null when there is no such session.
        /// </summary>
        public List<BusinessAccountLedgerBE> GetAllBusinessAccountLedgerForCashierAccountResume(int cashierAccountSessionId)
        {
            return GetAllBusinessAccountLedgerForCashierAccount(cashierAccountSessionId)?
                .GroupBy(l => new { l.MovementType, l.PaymentTypeId, l.BalanceType })
                .Select(g => new BusinessAccountLedgerBE
                {
                    BusinessAccountId = g.First().BusinessAccountId,
                    MovementType = g.Key.MovementType,
                    PaymentTypeId = g.Key.PaymentTypeId,
                    BalanceType = g.Key.BalanceType,
                    CurrencyId = g.First().CurrencyId,
                    CurrencyRate = g.First().CurrencyRate,
                    Amount = g.Sum(l => l.Amount)
                })
                .ToList();
        }

        /// <summary>
        /// The balance of the account's movements (credit adds, debit takes) in the month that
        /// starts on the date given, of everyone or of the user whose hashed name is given.
        /// </summary>
        public decimal GetTotalBalanceAccountMonth(int businessAccountId, DateTime monthStart, string hashedUserName = null)
        {
            return Sum("SELECT " + Balance + " FROM BusinessAccountLedger WHERE BusinessAccountId = @p_accountId AND " + NotPending + " AND CreationDate >= @p_start AND CreationDate < @p_end" +
                (hashedUserName == null ? string.Empty : " AND CreatedBy = @p_createdBy") + ";",
                P("@p_accountId", businessAccountId), P("@p_start", monthStart), P("@p_end", monthStart.AddMonths(1)), P("@p_createdBy", hashedUserName ?? string.Empty));
        }

        /// <summary>
        /// The account's average balance of each month (January first) over the years that have
        /// movements in that month, of everyone or of the user whose hashed name is given.
        /// </summary>
        public List<decimal> GetAverageMonthAccountAmount(int businessAccountId, string hashedUserName = null)
        {
            return MonthAverages(List("WHERE BusinessAccountId = @p_accountId AND " + NotPending + (hashedUserName == null ? string.Empty : " AND CreatedBy = @p_createdBy"),
                P("@p_accountId", businessAccountId), P("@p_createdBy", hashedUserName ?? string.Empty)));
        }

        /// <summary>The average balance of each month (January first) over the years that have movements in that month.</summary>
        public static List<decimal> MonthAverages(IEnumerable<BusinessAccountLedgerBE> ledgers)
        {
            var months = ledgers.GroupBy(l => l.CreationDate.Month)
                .ToDictionary(g => g.Key, g => Math.Round(g.Sum(l => l.BalanceType == BalanceTypes.credit ? l.Amount : -l.Amount) / g.Select(l => l.CreationDate.Year).Distinct().Count(), 2));
            return Enumerable.Range(1, 12).Select(m => months.TryGetValue(m, out decimal average) ? average : 0m).ToList();
        }

        /// <summary>The years that have movements, in order.</summary>
        public List<int> GetYearsWithLedgers()
        {
            return _currentDb.GetDataTable("SELECT DISTINCT CreationDate FROM BusinessAccountLedger WHERE CreationDate IS NOT NULL;").Rows.Cast<DataRow>()
                .Select(r => Convert.ToDateTime(r[0]).Year).Distinct().OrderBy(y => y).ToList();
        }

        private List<BusinessAccountLedgerBE> List(string clause, params IDbDataParameter[] parameters)
        {
            List<BusinessAccountLedgerBE> ledgers = new List<BusinessAccountLedgerBE>();
            DataTable table = _currentDb.GetDataTable("SELECT " + Columns + " FROM BusinessAccountLedger " + clause + ";", parameters);

            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    ledgers.Add(DataRowMapper.Fill<BusinessAccountLedgerBE>(row));
                }
            }
            return ledgers;
        }

        private decimal Sum(string sql, params IDbDataParameter[] parameters)
        {
            object value = _currentDb.ExecuteScalarCommand(sql, parameters);
            return value == null || value == DBNull.Value ? 0m : Convert.ToDecimal(value);
        }

        private IDbDataParameter P(string name, object value)
        {
            return _currentDb.CreateParameter(name, value);
        }
    }
}
