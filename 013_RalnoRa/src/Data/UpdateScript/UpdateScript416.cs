/*
 * Closes cashier sessions left open when a later session exists for the same cashier account, on
 * MySQL and SQLite, except under the two cloud program values. Work tables are built first,
 * outside any transaction: the candidate sessions, each one's next-session start, and close data
 * taken from the latest ledger entry in that window, with defaults for sessions that have none.
 * One transaction then writes a ledger entry that offsets each session's net total and stamps the
 * session closed. Failures roll back and are rethrown as CriticalUpdateScriptException, and a
 * finally block drops the work tables.
 */
using System;
using RalnoRa.License;
using RalnoRa.Utils;

namespace RalnoRa.Data.UpdateScript
{
	/// <summary>
	/// Fecha as sessões de caixa que não estão fechadas errôneamente abertas.
	/// </summary>
	class UpdateScript416 : IUpdateScript
	{
		public int Version => 416;

		public void ExecuteMySQL(MySqlDA mySqlDA)
		{
			Execute(mySqlDA);
		}

		public void ExecuteSQLite(SqliteDA sqliteDA)
		{
			Execute(sqliteDA);
		}

		private void Execute(ISqlDA db)
		{
			// Under a cloud program value it returns before the try, so no work tables are created
			// or dropped.
			if (!CanRunUpdateScript())
				return;

			try
			{
				// Only table creation and the two lookup steps differ in syntax between the
				// databases. The amount and default steps are shared and read columns these steps
				// fill, so the order must be kept.
				if (db.DatabaseType == DatabaseType.MySql)
				{
					db.ExecuteCommand(MySQLCommandCreateTmpTable);
					db.ExecuteCommand(MySQLCommandFindNextSessionDate);
					db.ExecuteCommand(MySQLCommandFindCloseSessionData);
				} else
				{
					db.ExecuteCommand(SQLiteCommandCreateTmpTable);
					db.ExecuteCommand(SQLiteCommandFindNextSessionDate);
					db.ExecuteCommand(SQLiteCommandFindCloseSessionData);
				}
				
				// Example: a session with no ledger entries still has the zero-date CloseDate
				// here, so the amount's BETWEEN matches nothing and IFNULL gives 0. Only the next
				// step then moves its CloseDate to OpenDate.
				db.ExecuteCommand(SQLCommandFindSessionAmount);
				db.ExecuteCommand(SQLCommandGenericData);

				// The transaction covers just the ledger insert and the session update, so the two
				// land together or not at all.
				db.StartTransaction();

				db.ExecuteCommand(SQLCommandInsertInLedger);

				if (db.DatabaseType == DatabaseType.MySql)
				{
					db.ExecuteCommand(MySQLCommandCloseSession);
				}
				else
				{
					db.ExecuteCommand(SQLiteCommandCloseSession);
				}

				db.CommitTransaction();

			}
			catch (Exception ex)
			{
				// A failure before StartTransaction leaves nothing to roll back, hence the check;
				// in either case the error is wrapped with this script's version.
				if (db.HasActiveTransactions())
				{
					db.RollbackTransaction();
				}
				

				throw new CriticalUpdateScriptException(Version, ex);
			} 
			finally
			{
				// Runs on success, on failure and before the rethrow; IF EXISTS covers work tables
				// that were never created.
				db.ExecuteCommand(DropTempTablesQuery);
			}
		}

		private bool CanRunUpdateScript()
		{
			return SolroMex.XDProgram != XDProg.XDCloud && SolroMex.XDProgram != XDProg.XDPCloud;
		}

		/// <summary>
		/// Net ledger total inside the session window, with BalanceType 1 counted as negative.
		/// Example: a type 2 entry of 50 and a type 1 entry of 20 give 30. IFNULL turns a window
		/// with no entries into 0 instead of NULL.
		/// </summary>
		private string SQLCommandFindSessionAmount
		{
			get
			{
				return @"-- Encontra o total da sessão
UPDATE temp_non_finished_session
SET Amount = IFNULL(
(
	SELECT
        SUM(
            CASE
                WHEN bal.BalanceType = 1 THEN bal.Amount * -1
                ELSE bal.Amount
            END
        ) AS Total
        FROM businessaccountledger AS bal
        WHERE
            bal.CreationDate BETWEEN temp_non_finished_session.OpenDate and temp_non_finished_session.CloseDate
            AND bal.BusinessAccountId = temp_non_finished_session.CashierAccountId
), 0);";
			}
		}

		/// <summary>
		/// Touches only rows whose CloseDate is still the zero date, meaning no ledger entry was
		/// found in the window. Such a session closes at its own OpenDate, with shift, currency,
		/// user and terminal set to 1 and a rate of 1.
		/// </summary>
		private string SQLCommandGenericData
		{
			get
			{
				return @"-- Dados genéricos pra fechar sessões que não tem nada na Ledger
UPDATE temp_non_finished_session
SET
   	Shift = 1,
   	CurrencyId = 1,
   	CurrencyRate = 1.000000,
   	UserId = 1,
   	CloseDate = temp_non_finished_session.OpenDate,
   	Terminal = 1
WHERE
   	temp_non_finished_session.CloseDate = '0000-00-00 00:00:00';";
			}
		}

		/// <summary>
		/// Inserts one ledger row per work-table row, dated at CloseDate. Example: Amount 30 gives
		/// BalanceType 1 with 30, Amount -12 gives BalanceType 2 with 12, and 0 gives BalanceType 2
		/// with 0. Comments is built by DbUtil.GetConcatExpression from the literal prefix and the
		/// account name looked up in businessaccounts.
		/// </summary>
		private string SQLCommandInsertInLedger
		{
			get
			{
				return @"-- Fecha as sessões que não deveriam estar abertas
INSERT INTO businessaccountledger 
(
    BusinessAccountId, CreationDate, PaymentDate, EntityType, EntityKeyId, AccountHeadingId,
  	AccountCategoryId, BalanceType, Amount, Comments, CurrencyId, CurrencyRate, DocReferences,
  	DocumentTypeId, DocumentSerieId, DocumentNumber, IsManual, IsPending, FixedMovementId,
  	OriginalTransferId, DocumentGuid, DocumentIsDeposited, PaymentDetailGuid, CreatedBy, PaymentTypeId, 
  	MovementType, IsReconciled, Terminal, Shift, CreationUserId, ApplicationSessionDate
)
SELECT 
  	tnfs.CashierAccountId AS BusinessAccountId,
  	tnfs.CloseDate AS CreationDate,
  	tnfs.CloseDate AS PaymentDate,
  	0 AS EntityType,
  	'' AS EntityKeyId, 
  	0 AS AccountHeadingId,
  	0 AS AccountCategoryId,
  	CASE 
        WHEN tnfs.Amount > 0 THEN 1 -- debit
        ELSE 2 -- credit
  	END AS BalanceType,
  	CASE 
        WHEN tnfs.Amount < 0 THEN (-1 * tnfs.Amount)
        ELSE tnfs.Amount
  	END AS Amount,
	(" + DbUtil.GetConcatExpression("'Fecho de '", "(SELECT b.Name FROM businessaccounts b WHERE b.Id = tnfs.CashierAccountId)") + @") AS Comments,
  	tnfs.CurrencyId,
  	tnfs.CurrencyRate,
  	'' AS DocReferences, 
  	0 AS DocumentTypeId,
  	0 AS DocumentSerieId,
  	0 AS DocumentNumber,
  	0 AS IsManual,
  	0 AS IsPending,
  	0 AS FixedMovementId,
  	0 AS OriginalTransferId,
  	'00000000-0000-0000-0000-000000000000' AS DocumentGuid,
  	0 AS DocumentIsDeposited,
  	'00000000-0000-0000-0000-000000000000' AS PaymentDetailGuid,
  	NULL AS CreatedBy,
  	1 AS PaymentTypeId,
  	6 AS MovementType,
  	0 AS IsReconciled,
  	tnfs.Terminal,
  	tnfs.Shift,
  	tnfs.UserId AS CreationUserId,
  	DATE(tnfs.CloseDate) AS ApplicationSessionDate
FROM temp_non_finished_session AS tnfs;";
			}
		}

		/// <summary>
		/// Candidates are sessions with no EndDate whose Id is below the highest Id for the same
		/// CashierAccountId, so the newest session of each account stays open. Example: sessions 10
		/// (open), 11 (closed) and 12 (open) of one account yield only 10. The zero values and
		/// zero-date strings are placeholders that later steps overwrite.
		/// </summary>
		private string MySQLCommandCreateTmpTable
		{
			get
			{
				return @"-- Cria uma tabela temporaria de apoio
CREATE TABLE temp_non_finished_session AS
SELECT
   	c.Id,
   	c.CashierAccountId,
   	CAST(0 AS DECIMAL(18, 6)) as Amount,
   	c.StartDate AS OpenDate,
   	'0000-00-00 00:00:00' AS CloseDate,
   	'0000-00-00 00:00:00' AS NextSessionStartDate,
   	0 as UserId,
   	0 as Shift,
   	0 as CurrencyId,
   	0 as Terminal,
   	CAST(0 AS DECIMAL(18, 6)) as CurrencyRate
FROM cashieraccountsession AS c
INNER JOIN
(
   	SELECT
      	MAX(Id) AS MaxSessionId,
      	c.CashierAccountId AS BaId
   	FROM cashieraccountsession AS c
   	GROUP BY
      	c.CashierAccountId
) AS open_sessions ON c.CashierAccountId = open_sessions.BaId
WHERE
   	c.Id < open_sessions.MaxSessionId
   	AND c.EndDate IS NULL;";
			}
		}

		/// <summary>
		/// Sets the window end to one second before the earliest start among later sessions of the
		/// same account; 10:00:00 gives 09:59:59. Every candidate has a higher Id in its account,
		/// so the MIN has a row to work on.
		/// </summary>
		private string MySQLCommandFindNextSessionDate
		{
			get
			{
				return @"-- Encontra a data de inicio da próxima sessão
UPDATE temp_non_finished_session AS tnfs
SET tnfs.NextSessionStartDate = (
	SELECT 
		DATE_SUB(MIN(cas.StartDate), INTERVAL 1 SECOND) AS StartDate
	FROM cashieraccountsession AS cas
	WHERE 
		cas.CashierAccountId = tnfs.CashierAccountId 
		AND cas.Id > tnfs.Id
);";
			}
		}

		/// <summary>
		/// Copies every ledger entry of the account inside each session's window into tfns_aux. An
		/// anti-join then keeps, per session, the entries with no later CreationDate, whose shift,
		/// currency, rate, user, date and terminal become the close data. Sessions without entries
		/// get no aux row and keep their placeholders.
		/// </summary>
		private string MySQLCommandFindCloseSessionData
		{
			get
			{
				return @"-- Encontra alguns dados necessários para fechar a sessão

CREATE TABLE tfns_aux AS
SELECT 
	tnfs.Id,
    bal.Shift,
    bal.CurrencyId,
	bal.CurrencyRate,
	bal.CreationUserId,
	bal.CreationDate,
	bal.Terminal 
FROM businessaccountledger AS bal
INNER JOIN temp_non_finished_session AS tnfs
	ON bal.CreationDate BETWEEN tnfs.OpenDate AND tnfs.NextSessionStartDate
	AND bal.BusinessAccountId = tnfs.CashierAccountId;

UPDATE temp_non_finished_session AS tnfs
INNER JOIN (
	SELECT 
        aux1.Id,
		aux1.Shift,
        aux1.CurrencyId,
	    aux1.CurrencyRate,
	    aux1.CreationUserId,
	    aux1.CreationDate,
	    aux1.Terminal
	FROM tfns_aux AS aux1 
	LEFT OUTER JOIN tfns_aux AS aux2 ON aux1.Id = aux2.Id AND (aux1.CreationDate < aux2.CreationDate
		OR (aux1.CreationDate = aux2.CreationDate AND aux1.Id < aux2.Id))
	WHERE aux2.Id IS NULL
) AS aux ON aux.Id = tnfs.Id
SET 
	tnfs.Shift = aux.Shift,
	tnfs.CurrencyId = aux.CurrencyId,
	tnfs.CurrencyRate = aux.CurrencyRate,
	tnfs.UserId = aux.CreationUserId,
	tnfs.CloseDate = aux.CreationDate,
	tnfs.Terminal = aux.Terminal;";
			}
		}

		/// <summary>
		/// For each candidate session, stores the net Amount as Balance, the user as
		/// CloseSalesmanId and CloseDate as EndDate; the WHERE on Id is what pairs the rows.
		/// </summary>
		private string MySQLCommandCloseSession
		{
			get
			{
				return @"-- Fecha as sessões que não deveriam estar abertas
UPDATE cashieraccountsession AS c
INNER JOIN temp_non_finished_session AS tnfs
SET 
   	c.Balance = tnfs.Amount,
   	c.CloseSalesmanId = tnfs.UserId,
   	c.EndDate = tnfs.CloseDate
WHERE
   	c.Id = tnfs.Id;";
			}
		}

		/// <summary>
		/// Same candidate selection as the MySQL version, written for SQLite.
		/// </summary>
		private string SQLiteCommandCreateTmpTable
		{
			get
			{
				return @"-- Cria uma tabela temporária de apoio
CREATE TABLE temp_non_finished_session AS
SELECT
  	c.Id,
  	c.CashierAccountId,
  	(CAST(0 AS DECIMAL(12, 6)) + 0.000000) as Amount,
  	c.StartDate AS OpenDate,
  	'0000-00-00 00:00:00' AS CloseDate,
  	'0000-00-00 00:00:00' AS NextSessionStartDate,
  	0 as UserId,
  	0 as Shift,
  	0 as CurrencyId,
  	0 as Terminal,
  	(CAST(0 AS DECIMAL(12, 6)) + 0.000000) as CurrencyRate
FROM cashieraccountsession AS c
INNER JOIN
(
  	SELECT
		MAX(Id) AS MaxSessionId,
		c.CashierAccountId AS BaId
  	FROM cashieraccountsession AS c
  	GROUP BY
		c.CashierAccountId
) AS open_sessions ON c.CashierAccountId = open_sessions.BaId
WHERE
  	c.Id < open_sessions.MaxSessionId
  	AND c.EndDate IS NULL;";
			}
		}

		/// <summary>
		/// The scalar subquery takes the first later session SQLite returns for the account, and
		/// DATETIME with '-1 second' gives the window end.
		/// </summary>
		private string SQLiteCommandFindNextSessionDate
		{
			get
			{
				return @"-- Encontra a data de inicio da próxima sessão
UPDATE temp_non_finished_session
SET NextSessionStartDate = (
	SELECT 
		DATETIME(cas.StartDate, '-1 second') AS StartDate
	FROM cashieraccountsession AS cas
	WHERE 
		cas.CashierAccountId = temp_non_finished_session.CashierAccountId 
		AND cas.Id > temp_non_finished_session.Id
);";
			}
		}

		/// <summary>
		/// Same latest-entry selection as the MySQL version, applied with UPDATE ... FROM in place
		/// of a joined UPDATE.
		/// </summary>
		private string SQLiteCommandFindCloseSessionData
		{
			get
			{
				return @"-- Encontra alguns dados necessários para fechar a sessão
CREATE TABLE tfns_aux AS
SELECT 
	tnfs.Id,
    bal.Shift,
    bal.CurrencyId,
	bal.CurrencyRate,
	bal.CreationUserId,
	bal.CreationDate,
	bal.Terminal 
FROM businessaccountledger AS bal
INNER JOIN temp_non_finished_session AS tnfs
	ON bal.CreationDate BETWEEN tnfs.OpenDate AND tnfs.NextSessionStartDate
	AND bal.BusinessAccountId = tnfs.CashierAccountId;

UPDATE temp_non_finished_session
SET 
	Shift = aux.Shift,
	CurrencyId = aux.CurrencyId,
	CurrencyRate = aux.CurrencyRate,
	UserId = aux.CreationUserId,
	CloseDate = aux.CreationDate,
	Terminal = aux.Terminal
FROM (
	SELECT 
        aux1.Id,
		aux1.Shift,
        aux1.CurrencyId,
	    aux1.CurrencyRate,
	    aux1.CreationUserId,
	    aux1.CreationDate,
	    aux1.Terminal
	FROM tfns_aux AS aux1 
	LEFT OUTER JOIN tfns_aux AS aux2 ON aux1.Id = aux2.Id AND (aux1.CreationDate < aux2.CreationDate
		OR (aux1.CreationDate = aux2.CreationDate AND aux1.Id < aux2.Id))
	WHERE aux2.Id IS NULL
) AS aux WHERE aux.Id = temp_non_finished_session.Id;";
			}
		}

		/// <summary>
		/// Each column is set by its own correlated subquery on the work table, and the WHERE
		/// limits the update to sessions present in it. IFNULL keeps the existing Balance when the
		/// subquery yields NULL.
		/// </summary>
		private string SQLiteCommandCloseSession
		{
			get
			{
				return @"-- Fecha as sessões que não deveriam estar abertas
UPDATE cashieraccountsession
SET
    Balance = IFNULL(
    (
	    SELECT 
	        tnfs.Amount 
	    " + FromClauseSQLiteCommandCloseSession + @"
    ), cashieraccountsession.Balance),
    CloseSalesmanId =
    (
        SELECT 
            UserId 
        " + FromClauseSQLiteCommandCloseSession + @"
    ),
    EndDate = 
    (
        SELECT 
            CloseDate 
        " + FromClauseSQLiteCommandCloseSession + @"
    )
WHERE
	cashieraccountsession.Id = 
	(
		SELECT
			tnfs.Id 
	    " + FromClauseSQLiteCommandCloseSession + @"
	);";
			}
		}

		/// <summary>
		/// Correlates the work table with the session row being updated; it is spliced into all
		/// four subqueries of the close statement.
		/// </summary>
		private string FromClauseSQLiteCommandCloseSession
		{
			get
			{
				return @"FROM temp_non_finished_session AS tnfs
WHERE
    cashieraccountsession.Id = tnfs.Id";
			}
		}

		private string DropTempTablesQuery
		{
			get
			{
				return @"DROP TABLE IF EXISTS temp_non_finished_session;
DROP TABLE IF EXISTS tfns_aux;";
			}
		}
	}
}
