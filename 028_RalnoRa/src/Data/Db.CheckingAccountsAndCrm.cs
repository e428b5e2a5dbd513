/*
 * Each public method forwards one call to CurrentDatabase for one kind of record and turns any
 * exception into a return value after handing it to Log.Write. Writes mostly return 0 on success,
 * 9000 plus the DbException ErrorCode on a database error, and 1 on any other error. Reads return
 * the entity or list, or null after an exception. A few methods depart from this scheme: the
 * report writes, the contact and cancellation-reason inserts, the menu copy and the card-locking
 * calls. The methods declare no fields and keep no state between calls, and only GetAllBarPrices
 * lets an exception reach its caller.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
	public static partial class Db
	{
		/*
		 * X64_Connection
		 */
		public static int X64ConectionInsert (X64ConectionBE x64Conection)
		{
			// Most write methods share one return contract: 0 means CurrentDatabase returned
			// without throwing, 9000 + ErrorCode means a DbException, and 1 means any other
			// exception. The DbException clause has to come before the general Exception clause,
			// because C# rejects a catch for a base type placed ahead of a catch for its derived
			// type.
			try {
				// The entity is passed on as the caller gave it, with no null check here. A null
				// entity only shows up if CurrentDatabase throws on it, and then it is mapped to 1
				// or to 9000 + ErrorCode.
				CurrentDatabase.X64ConectionInsert (x64Conection);
				// Reached only when the call above completes without throwing; nothing
				// CurrentDatabase might return is inspected.
				return 0;
			} catch (DbException exception) {
				// Log.Write runs before the code is computed. If Log.Write itself throws, that
				// exception leaves this method, because nothing catches inside a catch block.
				Log.Write (exception);
				// DbException.ErrorCode is already an int, so Convert.ToInt32 returns it
				// unchanged: ErrorCode 0 gives 9000 and ErrorCode 5 gives 9005. The addition is
				// unchecked by default, so an HRESULT-style value such as -2147467259 yields
				// -2147458259, a negative code outside the 9000 range.
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				// Any failure that is not a DbException collapses to 1, so the caller learns only
				// that the call failed. The exception details go only to Log.Write.
				return 1;
			}
		}

		/// <summary>
		/// A result of 0 says only that CurrentDatabase.X64ConectionUpdate did not throw; whether
		/// any stored record actually changed is not reported back.
		/// </summary>
		public static int X64ConectionUpdate (X64ConectionBE x64Conection)
		{
			try {
				CurrentDatabase.X64ConectionUpdate (x64Conection);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}

		/// <summary>
		/// Any value CurrentDatabase.X64ConectionDelete produces is not passed on. The caller sees
		/// only 0, 9000 + ErrorCode or 1.
		/// </summary>
		public static int X64ConectionDelete (X64ConectionBE x64Conection)
		{
			try {
				CurrentDatabase.X64ConectionDelete (x64Conection);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}

		/// <summary>
		/// Reads catch only the general Exception, so a DbException and every other failure alike
		/// become null. A null result therefore also covers a failed query, and callers need a null
		/// check before using the entity.
		/// </summary>
		public static X64ConectionBE X64ConectionSelect (int x64ConectionIDX64)
		{
			try {
				return CurrentDatabase.X64ConectionSelect (x64ConectionIDX64);
			} catch (Exception exception) {
				Log.Write (exception);
				return null;
			}
		}

		/// <summary>
		/// After an exception the caller gets null rather than an empty list, so a foreach over the
		/// result needs a null check first.
		/// </summary>
		public static List<X64ConectionBE> X64ConectionSelectAll ()
		{
			try {
				return CurrentDatabase.X64ConectionSelectAll ();
			} catch (Exception exception) {
				Log.Write (exception);
				return null;
			}
		}
	
		/*
		 * CheckingAccountCustomers
		 */
		public static int CheckingAccountCustomersInsert (CheckingAccountCustomersBE checkingAccountCustomer)
		{
			try {
				// Checking-account customer writes follow the same 0 / 9000 + ErrorCode / 1 scheme
				// as the connection methods above.
				CurrentDatabase.CheckingAccountCustomersInsert (checkingAccountCustomer);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception); 
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}

		public static int CheckingAccountCustomersUpdate (CheckingAccountCustomersBE checkingAccountCustomer)
		{
			try {
				CurrentDatabase.CheckingAccountCustomersUpdate (checkingAccountCustomer);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}

		public static int CheckingAccountCustomersDelete (CheckingAccountCustomersBE checkingAccountCustomer)
		{
			try {
				CurrentDatabase.CheckingAccountCustomersDelete (checkingAccountCustomer);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}

		/// <summary>
		/// This overload identifies the record by number, series id and document type id instead of
		/// an entity, and passes the three ints unchanged to the matching CurrentDatabase overload.
		/// Its return codes match the entity form.
		/// </summary>
		public static int CheckingAccountCustomersDelete (int number, int serieId, int documentTypeId)
		{
			try {
				CurrentDatabase.CheckingAccountCustomersDelete (number, serieId, documentTypeId);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}

		/// <summary>
		/// Looks up by numeric id. Null comes back after any exception as well as whenever
		/// CurrentDatabase itself yields null.
		/// </summary>
		public static CheckingAccountCustomersBE CheckingAccountCustomersSelect (int checkingAccountCustomerId)
		{
			try {
				return CurrentDatabase.CheckingAccountCustomersSelect (checkingAccountCustomerId);
			} catch (Exception exception) {
				Log.Write (exception);
				return null;
			}
		}

		/// <summary>
		/// Looks up by string key. The key is forwarded as given, null or empty included, and no
		/// validation happens here.
		/// </summary>
		public static CheckingAccountCustomersBE CheckingAccountCustomersSelect (string customerKeyId)
		{
			try {
				return CurrentDatabase.CheckingAccountCustomersSelect (customerKeyId);
			} catch (Exception exception) {
				Log.Write (exception);
				return null;
			}
		}

		public static List<CheckingAccountCustomersBE> CheckingAccountCustomerSelectAll ()
		{
			try {
				// Returns the list CurrentDatabase builds, or null after an exception.
				return CurrentDatabase.CheckingAccountCustomerSelectAll ();
			} catch (Exception exception) {
				Log.Write (exception);
				return null;
			}
		}

		/*
		 *MenuComposition
		 */
		public static int MenuCompositionInsert (MenuCompositionBE menuComposition)
		{
			try {
				// Menu composition writes return 0, 9000 + ErrorCode or 1, like the groups above.
				CurrentDatabase.MenuCompositionInsert (menuComposition);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}

		public static int MenuCompositionUpdate (MenuCompositionBE menuComposition)
		{
			try {
				CurrentDatabase.MenuCompositionUpdate (menuComposition);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}
		public static int MenuCompositionDelete (MenuCompositionBE menuComposition)
		{
			try {
				CurrentDatabase.MenuCompositionDelete (menuComposition);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}
		/// <summary>
		/// The lookup takes a whole MenuCompositionBE rather than an id, so which record is found
		/// depends on the fields CurrentDatabase reads from that object.
		/// </summary>
		public static MenuCompositionBE MenuCompositionSelect (MenuCompositionBE menuComposition)
		{
			try {
				return CurrentDatabase.MenuCompositionSelect (menuComposition);
			} catch (Exception exception) {
				Log.Write (exception);
				return null;
			}
		}
	
		/// <summary>
		/// CurrentDatabase's own true or false passes straight through, and any exception also
		/// yields false. A false result can therefore come either from CurrentDatabase or from a
		/// thrown error, and only the log tells them apart.
		/// </summary>
		public static bool MenuCompositionCopy (string fromKeyId, string toKeyId)
		{
			try {
				return CurrentDatabase.MenuCompositionCopy (fromKeyId, toKeyId);
			} catch (Exception exception) {
				Log.Write (exception);
				return false;
			}
		}

		/*
		 *Report
		 */
		public static int ReportInsert (ReportBE report)
		{
			// Report writes use a single catch for every exception and return a fixed 9000 with no
			// ErrorCode added, so a database error and any other failure give the same code. That
			// 9000 also equals what the other writes return for a DbException whose ErrorCode is
			// 0.
			try {
				CurrentDatabase.ReportInsert (report);
				return 0;
			} catch (Exception exception) {
				Log.Write (exception);
				return 9000;
			}
		}

		public static int ReportUpdate (ReportBE report)
		{
			try {
				CurrentDatabase.ReportUpdate (report);
				return 0;
			} catch (Exception exception) {
				Log.Write (exception);
				return 9000;
			}
		}
		public static int ReportDelete (ReportBE report)
		{
			try {
				CurrentDatabase.ReportDelete (report);
				return 0;
			} catch (Exception exception) {
				Log.Write (exception);
				return 9000;
			}
		}
		public static ReportBE ReportSelect (int reportId)
		{
			try {
				// Same null-on-exception handling as the other single-record reads.
				return CurrentDatabase.ReportSelect (reportId);
			} catch (Exception exception) {
				Log.Write (exception);
				return null;
			}
		}

		/*
		 *EntityContacts
		 */
		public static int EntityContactsInsert (EntityContactsBE entityContact)
		{
			// Unlike most inserts, success returns CurrentDatabase.EntityContactsInsert's own int
			// instead of 0. That success value shares the int range with the failure codes 1 and
			// 9000 + ErrorCode below.
			try {
				return CurrentDatabase.EntityContactsInsert (entityContact);
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}

		public static int EntityContactsUpdate (EntityContactsBE entityContact)
		{
			try {
				// Update and delete for contacts return 0 on success, unlike the insert just
				// above.
				CurrentDatabase.EntityContactsUpdate (entityContact);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}

		public static int EntityContactsDelete (EntityContactsBE entityContact)
		{
			try {
				CurrentDatabase.EntityContactsDelete (entityContact);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}

		public static EntityContactsBE EntityContactsSelect (int entityContactId)
		{
			try {
				return CurrentDatabase.EntityContactsSelect (entityContactId);
			} catch (Exception exception) {
				Log.Write (exception);
				return null;
			}
		}

		/*
		 *CRM_Task
		 */
		public static int CRM_TaskInsert (CRM_TaskBE crm_Task)
		{
			try {
				// CRM task writes use the standard 0 / 9000 + ErrorCode / 1 codes.
				CurrentDatabase.CRM_TaskInsert (crm_Task);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}
	
		public static int CRM_TaskUpdate (CRM_TaskBE crm_Task)
		{
			try {
				CurrentDatabase.CRM_TaskUpdate (crm_Task);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}
	
		public static int CRM_TaskDelete (CRM_TaskBE crm_Task)
		{
			try {
				CurrentDatabase.CRM_TaskDelete (crm_Task);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}
	
		public static CRM_TaskBE CRM_TaskSelect (int crm_TaskId)
		{
			try {
				// Returns the task for the given id, or null after any exception.
				return CurrentDatabase.CRM_TaskSelect (crm_TaskId);
			} catch (Exception exception) {
				Log.Write (exception);
				return null;
			}
		}
	
		/*
		 *CactExtractInsert
		 */
		public static int CactExtractInsert (CheckingAccountCustomersBE cac)
		{
			// The public name CactExtractInsert forwards to CurrentDatabase.CacExtractInsert. It
			// takes the same CheckingAccountCustomersBE type as the customer methods above and
			// returns 0, 9000 + ErrorCode or 1.
			try {
				CurrentDatabase.CacExtractInsert (cac);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}

		/*
		 *CRM_History
		 */
		public static int CRM_HistoryInsert (CRM_HistoryBE cRM_Histor)
		{
			try {
				// The history entity is passed unchanged, and the usual three-way return code
				// applies.
				CurrentDatabase.CRM_HistoryInsert (cRM_Histor);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}
	
		public static int CRM_HistoryUpdate (CRM_HistoryBE cRM_Histor)
		{
			try {
				CurrentDatabase.CRM_HistoryUpdate (cRM_Histor);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}
	
		public static int CRM_HistoryDelete (CRM_HistoryBE cRM_Histor)
		{
			try {
				CurrentDatabase.CRM_HistoryDelete (cRM_Histor);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}
	
		public static CRM_HistoryBE CRM_HistorySelect (int cRM_HistorId)
		{
			try {
				// Null after any exception, the same as the other reads.
				return CurrentDatabase.CRM_HistorySelect (cRM_HistorId);
			} catch (Exception exception) {
				Log.Write (exception);
				return null;
			}
		}
	
		/*
		 *LockedCards
		 */
		public static int LockedCardsInsert (LockedCardsBE lockedCard)
		{
			try {
				// Locked-card writes keep the 0 / 9000 + ErrorCode / 1 scheme.
				CurrentDatabase.LockedCardsInsert (lockedCard);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}
	
		public static int LockedCardsUpdate (LockedCardsBE lockedCard)
		{
			try {
				CurrentDatabase.LockedCardsUpdate (lockedCard);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}
	
		public static int LockedCardsDelete (LockedCardsBE lockedCard)
		{
			try {
				CurrentDatabase.LockedCardsDelete (lockedCard);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}

		public static LockedCardsBE LockedCardsSelect (int lockedCardId)
		{
			try {
				return CurrentDatabase.LockedCardsSelect (lockedCardId);
			} catch (Exception exception) {
				Log.Write (exception);
				return null;
			}
		}

		/// <summary>
		/// Lookup by string key. As with the int overload, null also results from any exception.
		/// </summary>
		public static LockedCardsBE LockedCardsSelect (string lockedCardKeyId)
		{
			try {
				return CurrentDatabase.LockedCardsSelect (lockedCardKeyId);
			} catch (Exception exception) {
				Log.Write (exception);
				return null;
			}
		}
		/// <summary>
		/// CurrentDatabase's int passes through unchanged, and any exception, DbException included,
		/// gives 1 with no 9000 offset. A successful result of 1 therefore reads the same as a
		/// failure.
		/// </summary>
		public static int LockOpenCards ()
		{
			try {
				return CurrentDatabase.LockOpenCards ();
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}
		/// <summary>
		/// Handled like LockOpenCards: the result passes through and any exception gives 1.
		/// lockDescription is forwarded as given, without checks here.
		/// </summary>
		public static int LockOpenCardsCustomers (string lockDescription)
		{
			try {
				return CurrentDatabase.LockOpenCardsCustomers (lockDescription);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}

		/*
		 *TransactionHistory
		 */
		public static int TransactionHistoryInsert (TransactionHistoryBE transactionHistor)
		{
			try {
				// Transaction history writes use the standard three-way return codes.
				CurrentDatabase.TransactionHistoryInsert (transactionHistor);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}

		public static int TransactionHistoryUpdate (TransactionHistoryBE transactionHistor)
		{
			try {
				CurrentDatabase.TransactionHistoryUpdate (transactionHistor);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}

		public static int TransactionHistoryDelete (TransactionHistoryBE transactionHistor)
		{
			try {
				CurrentDatabase.TransactionHistoryDelete (transactionHistor);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}
		public static TransactionHistoryBE TransactionHistorySelect (int transactionHistorId)
		{
			try {
				return CurrentDatabase.TransactionHistorySelect (transactionHistorId);
			} catch (Exception exception) {
				Log.Write (exception);
				return null;
			}
		}
		/// <summary>
		/// Both dates are passed through without checking that initialDate comes before finalDate
		/// and without trimming the time of day. How the bounds are applied is left to
		/// CurrentDatabase. Null comes back after any exception.
		/// </summary>
		public static List<TransactionHistoryBE> TransactionHistorySelectAll (
			DateTime initialDate, DateTime finalDate)
		{
			try {
				return CurrentDatabase.TransactionHistorySelectAll (initialDate, finalDate);
			} catch (Exception exception) {
				Log.Write (exception);
				return null;
			}
		}
	
		/*
		 *LoadUnloadPlace
		 */
		public static int LoadUnloadPlaceInsert (LoadUnloadPlaceBE loadUnloadPlace)
		{
			try {
				// Load/unload place writes return 0, 9000 + ErrorCode or 1.
				CurrentDatabase.LoadUnloadPlaceInsert (loadUnloadPlace);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}

		public static int LoadUnloadPlaceUpdate (LoadUnloadPlaceBE loadUnloadPlace)
		{
			try {
				CurrentDatabase.LoadUnloadPlaceUpdate (loadUnloadPlace);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}
	
		public static int LoadUnloadPlaceDelete (LoadUnloadPlaceBE loadUnloadPlace)
		{
			try {
				CurrentDatabase.LoadUnloadPlaceDelete (loadUnloadPlace);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}
	
		public static LoadUnloadPlaceBE LoadUnloadPlaceSelect (int loadUnloadPlaceId)
		{
			try {
				return CurrentDatabase.LoadUnloadPlaceSelect (loadUnloadPlaceId);
			} catch (Exception exception) {
				Log.Write (exception);
				return null;
			}
		}

		/// <summary>
		/// Null rather than an empty list after an exception.
		/// </summary>
		public static List<LoadUnloadPlaceBE> LoadUnloadPlaceSelectAll ()
		{
			try {
				return CurrentDatabase.LoadUnloadPlaceSelectAll ();
			} catch (Exception exception) {
				Log.Write (exception);
				return null;
			}
		}
	
		/*
		 *BarPrices
		 */
		public static int BarPricesInsert (BarPricesBE barPrice)
		{
			try {
				// Bar price writes use the standard three-way codes.
				CurrentDatabase.BarPricesInsert (barPrice);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}

		public static int BarPricesUpdate (BarPricesBE barPrice)
		{
			try {
				CurrentDatabase.BarPricesUpdate (barPrice);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}

		public static int BarPricesDelete (BarPricesBE barPrice)
		{
			try {
				CurrentDatabase.BarPricesDelete (barPrice);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}

		public static BarPricesBE BarPricesSelect (int barPriceId)
		{
			try {
				// Null after any exception.
				return CurrentDatabase.BarPricesSelect (barPriceId);
			} catch (Exception exception) {
				Log.Write (exception);
				return null;
			}
		}
		/// <summary>
		/// This is the only method here without a try/catch, so an exception from
		/// CurrentDatabase.GetAllBarPrices reaches the caller directly and is not passed to
		/// Log.Write here.
		/// </summary>
		public static List<BarPricesBE> GetAllBarPrices ()
		{
			return CurrentDatabase.GetAllBarPrices ();
		}
	
		/*
		 * ReasonsCancellation
		 */
		public static int ReasonsCancellationInsert (ReasonsCancellationBE reasonsCancellation)
		{
			// Success returns CurrentDatabase's own int, and both catch clauses return -1, so no
			// ErrorCode reaches the caller. In this method -1, not 1 or a 9000 code, marks
			// failure.
			try {
				return CurrentDatabase.ReasonsCancellationInsert (reasonsCancellation);
			} catch (DbException exception) {
				Log.Write (exception);
				return -1;
			} catch (Exception exception) {
				Log.Write (exception);
				return -1;
			}
		}

		/// <summary>
		/// Update and delete go back to the 0 / 9000 + ErrorCode / 1 scheme. Within this group, an
		/// insert failure gives -1 while an update or delete failure gives 1 or 9000 + ErrorCode.
		/// </summary>
		public static int ReasonsCancellationUpdate (ReasonsCancellationBE reasonsCancellation)
		{
			try {
				CurrentDatabase.ReasonsCancellationUpdate (reasonsCancellation);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}

		public static int ReasonsCancellationDelete (ReasonsCancellationBE reasonsCancellation)
		{
			try {
				CurrentDatabase.ReasonsCancellationDelete (reasonsCancellation);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}

		public static ReasonsCancellationBE ReasonsCancellationSelect (int reasonsCancellationId)
		{
			try {
				// Null after any exception.
				return CurrentDatabase.ReasonsCancellationSelect (reasonsCancellationId);	
			} catch (Exception exception) {
				Log.Write (exception);
				return null;
			}
		}

		/// <summary>
		/// Null rather than an empty list after an exception.
		/// </summary>
		public static List<ReasonsCancellationBE> ReasonsCancellationSelectAll ()
		{
			try {
				return CurrentDatabase.ReasonsCancellationSelectAll ();
			} catch (Exception exception) {
				Log.Write (exception);
				return null;
			}
		}

		/*
		 * XConfig_Extra_Printers
		 */
		public static int XConfigExtraPrintersInsert (XConfigExtraPrintersBE xConfigExtraPrinter)
		{
			try {
				// Extra printer writes use the standard three-way return codes.
				CurrentDatabase.XConfigExtraPrintersInsert (xConfigExtraPrinter);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}
	
		public static int XConfigExtraPrintersUpdate (XConfigExtraPrintersBE xConfigExtraPrinter)
		{
			try {
				CurrentDatabase.XConfigExtraPrintersUpdate (xConfigExtraPrinter);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}
	
		public static int XConfigExtraPrintersDelete (XConfigExtraPrintersBE xConfigExtraPrinter)
		{
			try {
				CurrentDatabase.XConfigExtraPrintersDelete (xConfigExtraPrinter);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}
	
		public static XConfigExtraPrintersBE XConfigExtraPrintersSelect (int xConfigExtraPrinterId)
		{
			try {
				// Returns the entity for the id, or null after any exception.
				return CurrentDatabase.XConfigExtraPrintersSelect (xConfigExtraPrinterId);
			} catch (Exception exception) {
				Log.Write (exception);
				return null;
			}
		}
	
		/*
		 * XConfig_Offer_System
		 */
		public static int XConfigOfferSystemInsert (XConfigOfferSystemBE xConfigOfferSystem)
		{
			try {
				// Offer system writes follow the same 0 / 9000 + ErrorCode / 1 scheme.
				CurrentDatabase.XConfigOfferSystemInsert (xConfigOfferSystem);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}
	
		public static int XConfigOfferSystemUpdate (XConfigOfferSystemBE xConfigOfferSystem)
		{
			try {
				CurrentDatabase.XConfigOfferSystemUpdate (xConfigOfferSystem);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}
	
		public static int XConfigOfferSystemDelete (XConfigOfferSystemBE xConfigOfferSystem)
		{
			try {
				CurrentDatabase.XConfigOfferSystemDelete (xConfigOfferSystem);
				return 0;
			} catch (DbException exception) {
				Log.Write (exception);
				return 9000 + Convert.ToInt32 (exception.ErrorCode);
			} catch (Exception exception) {
				Log.Write (exception);
				return 1;
			}
		}
	
		/// <summary>
		/// The id arrives under the parameter name Id and is forwarded unchanged. Null comes back
		/// after any exception.
		/// </summary>
		public static XConfigOfferSystemBE XConfigOfferSystemSelect (int Id)
		{
			try {
				return CurrentDatabase.XConfigOfferSystemSelect (Id);
			} catch (Exception exception) {
				Log.Write (exception);
				return null;
			}
		}
	}
}
