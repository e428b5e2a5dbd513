/*
 * Business layer for account headings. Record operations and the next free id are forwarded to the
 * data layer, while the full list is built here by mapping each row of the data layer's table into
 * an AccountHeadingBE. The entity passed to a constructor is kept and exposed through the
 * AccountHeading property. The ledger-usage check mirrors the category one but lets errors reach
 * the caller.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Data;
using System.Data;

namespace RalnoRa.Business
{
    public class AccountHeadingBO
    {
        /// <summary>
        /// Set only by GetInstance, on its first call; the constructors do not touch it.
        /// </summary>
        static AccountHeadingBO _instance;

        private AccountHeadingBE _accountHeading; 			


        public static AccountHeadingBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new AccountHeadingBO();
            }
            return _instance;
        } 

        //Constructors
        public AccountHeadingBO()
        {
        }
     
        public AccountHeadingBO(AccountHeadingBE item)
        {
            _accountHeading = item; 
        }


        public AccountHeadingBE AccountHeading
        {
            get { return _accountHeading; }
            set { _accountHeading = value; }
        }

        //database functions
        public int DbInsert(AccountHeadingBE item)
        {
            return Db.AccountHeadingInsert(item);
        }

        public int DbUpdate(AccountHeadingBE item)
        {
            return Db.AccountHeadingUpdate(item);
        }

        public int DbDelete(AccountHeadingBE item)
        {
            return Db.AccountHeadingDelete(item);
        }

        public AccountHeadingBE DbSelect(int itemId)
        {
            return Db.AccountHeadingSelect(itemId);
        }

        public List<AccountHeadingBE> GetAllAccountHeadings()
        {
            List<AccountHeadingBE> result = new List<AccountHeadingBE>();
            DataTable dt = new DataTable();

            // If the data layer returns a null table, the method returns null; a table with no
            // rows gives an empty list.
            dt = Db.AccountHeadingSelectAll();
            if(dt!=null)
            {
                AccountHeadingBE adOneRow;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    adOneRow = new AccountHeadingBE();
                    // Id is required here. A DBNull becomes an empty string, which Convert.ToInt32
                    // rejects with a FormatException that is not caught in this method.
                    adOneRow.Id = Convert.ToInt32(dt.Rows[i]["Id"].ToString());
                    // Description and Name keep their default values when the column is null.
                    if (!dt.Rows[i].IsNull("Description")) adOneRow.Description = dt.Rows[i]["Description"].ToString();
                    if (!dt.Rows[i].IsNull("Name")) adOneRow.Name = dt.Rows[i]["Name"].ToString();
                    // The picture and thumbnail ids are parsed only when present and non-empty.
                    // Any other text that is not a valid Guid makes the Guid constructor throw.
                    if (!dt.Rows[i].IsNull("PictureId") && !String.IsNullOrEmpty(dt.Rows[i]["PictureId"].ToString()))
                        adOneRow.PictureId = new Guid(dt.Rows[i]["PictureId"].ToString());
                    if (!dt.Rows[i].IsNull("ThumbId") && !String.IsNullOrEmpty(dt.Rows[i]["ThumbId"].ToString()))
                        adOneRow.ThumbId = new Guid(dt.Rows[i]["ThumbId"].ToString());
          
                    result.Add(adOneRow);
                }

                return result;
            }
            else
            {
                return null;
            }
            

        }

        public int GetNextFreeAccountHeadingId()
        {
            return Db.CurrentDatabase.GetNextFreeAccountHeadingId();
        }

        /// <summary>
        /// Same check as for categories, but matches AccountHeadingId. Any failure, including a
        /// missing row, is rethrown.
        /// </summary>
        public bool HasDocumentsAssociated(int creationAccountId)
        {
            try
            {
                //verifica se existem documentos associados à conta que se quer apagar
                string check = "select Count(Id) from ( " +
                               "\tselect Id from BusinessAccountLedger where AccountHeadingId = '" + creationAccountId.ToString() + "' " +
                               "\t) as tab";

                DataRow rowResult = Db.CurrentDatabase.GetDataRow(check);

                // The query yields one row with one column; for example, 2 ledger rows for the
                // heading converts to 2 and returns true.
                int count = Convert.ToInt32(rowResult[0].ToString());

                if (count != 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

    }
}
