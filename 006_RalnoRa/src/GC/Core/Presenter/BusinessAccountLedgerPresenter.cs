/*
 * Wraps BusinessAccountLedgerProvider for ledger movements. Each data call creates a fresh
 * provider, and Save and Delete also report the change to DataOperationsManager. AccountTransfer
 * chains several provider saves to move a movement between accounts, and it links the new records
 * to the original through OriginalTransferId. GetAccountRestrictionClause reads the cached account
 * list, the employee list and the current user to build a text filter over BusinessAccountId and
 * CreatedBy. GetBusinessAccountLedgerWithRestrictions can take that filter as its argument.
 */
namespace RalnoRa.GC.Core.Presenter
{
	using System.Collections;
	using System.Collections.Generic;
	using System;
	using System.Linq;

	using Newtonsoft.Json;

	using RalnoRa.Entities;
	using RalnoRa.Framework;
	using RalnoRa.Data;
	using RalnoRa.Utils;
	using static RalnoRa.Utils.Localization;

	public class BusinessAccountLedgerPresenter : PresenterBase<BusinessAccountLedgerBE>
    {   
        public int CurrentDocumentId;

        #region Data Provider Methods
        /// <summary>
        /// Any exception from the provider or from the DataOperationsManager notification is caught
        /// and reported as false. A false result therefore does not tell whether the row was
        /// written.
        /// </summary>
        public override bool Save(BusinessAccountLedgerBE value, bool isNew)
        {
            try
            {
                bool result = new BusinessAccountLedgerProvider().Save(value, isNew);
                // isNew selects both the provider's insert-or-update mode and which
                // DataOperationsManager event is raised.
                if (isNew)
                {
                    DataOperationsManager.OnCreate(value);
                }
                else
                {
                    DataOperationsManager.OnUpdate(value);
                }

                return result;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Asks for confirmation only when the user's AskUpdateConfirmation preference is on. With
        /// it off, the movement is deleted straight away.
        /// </summary>
        public override bool Delete(BusinessAccountLedgerBE value)
        {
            MessageResult result = MessageResult.OK;

            if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                result = MessageDispatcher.Show(Language.Translate(36173), Language.Translate(36174), MessageButton.YesNo, MessageImage.Question);
            }

            // With the preference on, only an explicit Yes proceeds. The second test is what lets
            // the preference-off case through, since result then stays OK.
            if (result == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                bool boolResult = new BusinessAccountLedgerProvider().Delete(value);
                // OnDelete is raised whatever the provider returned, and the provider's result is
                // what the caller gets.
                DataOperationsManager.OnDelete(value);
                return boolResult;
            }

            return false;
        }

        /// <summary>
        /// LoadFullData is not passed on, so both list methods return the provider's full result.
        /// </summary>
        public override System.Collections.IList GetAll(bool LoadFullData = false)
        {
            return new BusinessAccountLedgerProvider().GetAll();
        }

        public override bool Save(object value, bool isNew)
        {
            return this.Save((BusinessAccountLedgerBE)value, isNew);
        }

        public override bool Delete(object value)
        {
            return this.Delete((BusinessAccountLedgerBE)value);
        }

        public override List<BusinessAccountLedgerBE> GetEntityList(bool LoadFullData = false)
        {
            return new BusinessAccountLedgerProvider().GetAll();
        }

        public BusinessAccountLedgerBE GetBusinessAccountLedger(int keyId)
        {
            return new BusinessAccountLedgerProvider().Get(keyId);
        }

        /// <summary>
        /// The key is converted with Convert.ChangeType, so any convertible key works: a long, or
        /// the string "12", becomes 12. A non-numeric string throws FormatException.
        /// </summary>
        public override BusinessAccountLedgerBE GetEntity<K>(K id)
        {
            return this.GetBusinessAccountLedger((int)Convert.ChangeType(id, typeof(int)));
        }

        public List<BusinessAccountLedgerBE> GetBusinessAccountLedgerByDateAccount(DateTime InitialDate, DateTime FinalDate, int account)
        {
            return new BusinessAccountLedgerProvider().GetBusinessAccountLedgerByDateAccount(InitialDate, FinalDate, account);
        }

        public int GetNextFreeAccountId()
        {
            return new BusinessAccountLedgerProvider().GetNextFreeAccountId();
        }

        public bool ExistsBusinessAccount(int BusinessAccountId)
        {
            // Checks the in-memory GlobalListBusinessAccount rather than the database, so an
            // account not loaded into that list counts as missing.
            return GlobalVars.GlobalListBusinessAccount.Find(x => x.Id == BusinessAccountId) != null;
        }

        public List<BusinessAccountLedgerBE> GetBusinessAccountLedgerByAccount(int BusinessAccountId)
        {
            return new BusinessAccountLedgerProvider().GetBusinessAccountLedgerByAccount(BusinessAccountId);
        }

        public decimal GetBusinessAccountBalance(int BusinessAccountId)
        {
            return new BusinessAccountLedgerProvider().GetTotalBalanceOfAccount(BusinessAccountId);
        }

        public decimal GetTotalBalanceOfAccountUntilToday(int BusinessAccountId)
        {
            return new BusinessAccountLedgerProvider().GetTotalBalanceOfAccountUntilToday(BusinessAccountId);
        }

        /// <summary>
        /// Turns one movement into three stored records: the original is updated in place, an
        /// inverse copy is inserted on the same account, and a copy is inserted on the target
        /// account BusinessAccountId. Returns false without touching anything when movement is null
        /// or the target id is not positive; otherwise it returns the result of the last save
        /// attempted. The target account must be in GlobalListBusinessAccount, and so must the
        /// source account when observation is null, because Name is read from the lookup result.
        /// movement.Payment must be set.
        /// </summary>
        public bool AccountTransfer(BusinessAccountLedgerBE movement, int BusinessAccountId, DateTime newCreationDate, string observation = null)
        {
            if (movement != null && BusinessAccountId > 0)
            {
                BusinessAccountLedgerProvider provider = new BusinessAccountLedgerProvider();

                bool result = false;
                bool isPaymentApply = false;

                // Captured before any change, because movement.Comments is overwritten and the
                // later records build their text from the original comments. The original id and
                // account are also needed once movement itself is reused as the third record.
                String comments = movement.Comments;
                int originalMovementId = movement.Id;
                int originalAccountId = movement.BusinessAccountId;

                movement.IsManual = false;
                // -1 marks the original as the source of a transfer. The two new records store
                // originalMovementId instead.
                movement.OriginalTransferId = -1;

                if (observation == null)
                {
                    // With no observation, each record gets the original comments plus a
                    // translated note and the name of the other account. A supplied observation
                    // replaces the text on all three records.
                    movement.Comments = comments + " " + "(" + Language.Translate(37258) + " '" + GlobalVars.GlobalListBusinessAccount.FirstOrDefault(x => x.Id == BusinessAccountId).Name + "')";
                }
                else
                {
                    movement.Comments = observation;
                }

                // PaymentMechanism is held as text, so the enum name is compared as a string.
                isPaymentApply = movement.Payment.PaymentMechanism == (PaymentMechanism.CH).ToString();
                if (isPaymentApply)
                {
                    movement.DocumentIsDeposited = true;
                }

                // Updates the original row. If this fails, neither copy is written.
                result = provider.Save(movement, false);
                DataOperationsManager.OnUpdate(movement);


                if (result)
                {
                    // Cloned after the flags above are set, so the copy carries IsManual false
                    // and, for CH payments, DocumentIsDeposited true.
                    BusinessAccountLedgerBE ledgerMovement = movement.Clone();
                    if (observation == null)
                    {
                        ledgerMovement.Comments = comments + " " + Language.Translate(37259)
                            + "'" + GlobalVars.GlobalListBusinessAccount.FirstOrDefault(x => x.Id == BusinessAccountId).Name + "').";
                    }
                    else
                    {
                        ledgerMovement.Comments = observation;
                    }

                    // The copy stays on the source account but with the opposite BalanceType.
                    ledgerMovement.BalanceType = ledgerMovement.BalanceType.GetInverse();
                    ledgerMovement.Id = provider.GetNextFreeAccountId();
                    ledgerMovement.IsManual = false;
                    ledgerMovement.OriginalTransferId = originalMovementId;

                    // Keeps the gap between creation and payment date while moving both to
                    // newCreationDate. Days is the whole-day part of the TimeSpan, so a gap of
                    // 30.5 days becomes 30. For example, a movement created on the 1st and payable
                    // on the 31st, re-dated to the 10th, becomes payable 30 days after the 10th.
                    int difference = (ledgerMovement.PaymentDate - ledgerMovement.CreationDate).Days;
                    ledgerMovement.CreationDate = newCreationDate;
                    ledgerMovement.PaymentDate = newCreationDate.AddDays(difference);

                    result = provider.Save(ledgerMovement, true);
                    DataOperationsManager.OnCreate(ledgerMovement);
                }

                // Runs only if both earlier saves succeeded. Nothing already written is undone
                // when a later save fails.
                if (result)
                {
                    // The record on the target account is reset to not deposited, unlike the two
                    // records on the source account.
                    if (isPaymentApply)
                    {
                        movement.DocumentIsDeposited = false;
                    }

                    movement.BusinessAccountId = BusinessAccountId;
                    // movement is reused as a new row, so it needs a fresh Id from the provider.
                    // Saving with isNew true below inserts it instead of overwriting the original.
                    movement.Id = provider.GetNextFreeAccountId();
                    movement.IsManual = false;
                    movement.OriginalTransferId = originalMovementId;
                    if (observation == null)
                    {
                        // Here the note names the source account, found through originalAccountId
                        // because BusinessAccountId has already been changed.
                        movement.Comments = comments + " " + "(" + Language.Translate(37260) + " '" + GlobalVars.GlobalListBusinessAccount.FirstOrDefault(x => x.Id == originalAccountId).Name + "')";
                    }
                    else
                    {
                        movement.Comments = observation;
                    }
                    int difference = (movement.PaymentDate - movement.CreationDate).Days;
                    movement.CreationDate = newCreationDate;
                    movement.PaymentDate = newCreationDate.AddDays(difference);
                    result = provider.Save(movement, true);
                    DataOperationsManager.OnCreate(movement);
                }

                return result;
            }

            return false;
        }

        public bool DeleteByOriginalTransferId(int OriginalTransferId)
        {
            return new BusinessAccountLedgerProvider().DeleteByOriginalTransferId(OriginalTransferId);
        }

        public bool ResetOriginalTransferId(int OriginalTransferId)
        {
            return new BusinessAccountLedgerProvider().ResetOriginalTransferId(OriginalTransferId);
        }
        
        #endregion

        #region Other Methods
        public int GetCountPendingBusinessAccountLedger(int FixedMovementId)
        {
            return new BusinessAccountLedgerProvider().GetCountPendingBusinessAccountLedger(FixedMovementId);
        }

        public List<int> GetAccountsOnTransfer(int originalTransferId)
        {
            return new BusinessAccountLedgerProvider().GetAccountsOnTransfer(originalTransferId);
        }

        public List<BusinessAccountLedgerBE> GetBusinessAccountLedgerByAccount(int BusinessAccountId, string HashedUserName)
        {
            return new BusinessAccountLedgerProvider().GetBusinessAccountLedgerByAccount(BusinessAccountId, HashedUserName);
        }

        public List<BusinessAccountLedgerBE> GetBusinessAccountLedgerByDateAccountVencidas(DateTime InitialDate, DateTime FinalDate, int BusinessAccountId, string HashedUserName)
        {
            return new BusinessAccountLedgerProvider().GetBusinessAccountLedgerByDateAccountVencidas(InitialDate, FinalDate, BusinessAccountId, HashedUserName);
        }

        public List<BusinessAccountLedgerBE> GetBusinessAccountLedgerWithRestrictions(string RestrictionsClause)
        {
            return new BusinessAccountLedgerProvider().GetBusinessAccountLedgerWithRestrictions(RestrictionsClause);
        }

        /// <summary>
        /// Returns null when a UserId is given but is not in GlobalListEmployee. Returns an empty
        /// string when no condition applies. Permission lists are JSON arrays of user ids held as
        /// strings.
        /// </summary>
        public string GetAccountRestrictionClause(int BusinessAccountId = 0, int? UserId = null)
        {
            string clause = string.Empty;
            string orClause = string.Empty;
            string UserName = string.Empty;
            // With no UserId the current user is used; otherwise the name comes from the employee
            // cache. The name matters because CreatedBy conditions compare against a hash of it.
            if (UserId == null)
            {
                UserId = SystemSettings.CurrentUser.Id;
                UserName = SystemSettings.CurrentUser.Name;
            }
            else
            {
                UserBE responsible = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == UserId);
                if (responsible == null || responsible == null)
                {
                    return null;
                }

                UserName = responsible.Name;
            }

            // Zero means every cached account. An account without a Password, or one owned by the
            // user, adds an unrestricted BusinessAccountId term. A protected account whose
            // permission list contains the user id, or whose list is null or "[]", adds a term
            // limited to rows CreatedBy the hashed user name. A protected account with a non-empty
            // list lacking the user goes into orClause as an exclusion.
            if (BusinessAccountId == 0)
            {
                foreach (BusinessAccount businessAccount in GlobalVars.GlobalListBusinessAccount)
                {
                    if (businessAccount.Password != null)
                    {
                        if (businessAccount.AccountOwner == UserId)
                        {
                            // Terms in clause are joined with or, and exclusions in orClause with
                            // and.
                            clause += clause != string.Empty ? " or ( BusinessAccountId = " + businessAccount.Id.ToString() + " ) " : " ( BusinessAccountId = " + businessAccount.Id.ToString() + " ) ";
                        }
                        else
                        {
                            if (businessAccount.UserPermissions != null && businessAccount.UserPermissions != "[]")
                            {
                                List<string> usersWithPermission = JsonConvert.DeserializeObject<List<String>>(businessAccount.UserPermissions);
                                string hashUserName = Hash.GetHash(UserName);

                                if (usersWithPermission.Contains(UserId.ToString()))
                                {
                                    clause += clause != string.Empty ? " or ( CreatedBy = '" + hashUserName + "' and  BusinessAccountId = " + businessAccount.Id.ToString() + " )" : " ( CreatedBy = '" + hashUserName + "' and  BusinessAccountId = " + businessAccount.Id.ToString() + " )";
                                }
                                else
                                {
                                    orClause += orClause != string.Empty ? " and ( BusinessAccountId <> " + businessAccount.Id.ToString() + " ) " : " ( BusinessAccountId <> " + businessAccount.Id.ToString() + " ) ";
                                }
                            }
                            else
                            {
                                string hashUserName = Hash.GetHash(UserName);

                                clause += clause != string.Empty ? " or ( CreatedBy = '" + hashUserName + "' and  BusinessAccountId = " + businessAccount.Id.ToString() + " )" : " ( CreatedBy = '" + hashUserName + "' and  BusinessAccountId = " + businessAccount.Id.ToString() + " )";
                            }
                        }
                    }
                    else
                    {
                        clause += clause != string.Empty ? " or ( BusinessAccountId = " + businessAccount.Id.ToString() + " ) " : " ( BusinessAccountId = " + businessAccount.Id.ToString() + " ) ";
                    }
                }
            }
            else
            {
                BusinessAccount businessAccount = GlobalVars.GlobalListBusinessAccount.FirstOrDefault(x => x.Id == BusinessAccountId);
                // Unlike the loop, an account without a Password, or an id not in the cache,
                // yields no condition here, so an empty string is returned.
                if (businessAccount != null && businessAccount != null && businessAccount.Password != null)
                {
                    if (businessAccount.AccountOwner == UserId)
                    {
                        clause = "( BusinessAccountId = " + BusinessAccountId.ToString() + " )";
                    }
                    else
                    {
                        if (businessAccount.UserPermissions != null && businessAccount.UserPermissions != "[]")
                        {
                            List<string> usersWithPermission = JsonConvert.DeserializeObject<List<String>>(businessAccount.UserPermissions);
                            string hashUserName = Hash.GetHash(UserName);

                            if (usersWithPermission.Contains(UserId.ToString()))
                            {
                                clause = "( CreatedBy = '" + hashUserName + "' and BusinessAccountId = " + BusinessAccountId.ToString() + " )";
                            }
                            else
                            {
                                clause = "( BusinessAccountId <> " + businessAccount.Id.ToString() + " )";
                            }
                        }
                        else
                        {
                            string hashUserName = Hash.GetHash(UserName);

                            clause = "( CreatedBy = '" + hashUserName + "' and BusinessAccountId = " + BusinessAccountId.ToString() + " )";
                        }
                    }
                }
            }

            // Example for user 7: account 1 has no Password, and account 2 is protected, owned by
            // someone else, with permissions ["5"]. The result is the BusinessAccountId = 1 term,
            // in parentheses, AND the BusinessAccountId <> 2 term, all in parentheses. With only
            // exclusions, orClause alone is returned in parentheses.
            clause = clause != string.Empty ? " ( " + clause + " ) " : string.Empty;
            clause = orClause != string.Empty ? (clause != string.Empty ? "( " + clause + " AND " + orClause + " ) " : "( " + orClause + " ) ") : clause;
            return clause;
        }
        #endregion
    }
}
