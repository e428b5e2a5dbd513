/*
 * Maps business-account records between the Db data layer and BusinessAccount entities, and
 * answers a few direct SQL questions about them. Insert, update, delete and single select go
 * straight to Db. The three list methods each call Db.BusinessAccountSelectAll and copy every
 * DataTable row into a fresh entity. They differ only in the collection type they return and, for
 * GetArrayList, an optional leading placeholder entry. HasDocumentsAssociated and
 * GetNextFreeBusinessAccountId run their own SQL through Db.CurrentDatabase.GetDataRow, and
 * GetInstance hands out one shared instance, though the public constructors still allow separate
 * ones.
 */
using System;
using System.Collections;
using System.Data;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;


namespace RalnoRa.Business
{
    public class BusinessAccountBO
    {
        /// <summary>
        /// Holds the account given to the constructor or set through the BusinessAccount property;
        /// none of the Db methods read it, since they take the account as a parameter instead.
        /// </summary>
        private BusinessAccount _bussinessAccount;
        /// <summary>
        /// Created on the first GetInstance call and then returned for every later call.
        /// </summary>
        private static BusinessAccountBO _instance;

        public static BusinessAccountBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new BusinessAccountBO();
            }
            return _instance;
        }


        /// <summary>
        /// Construtor padrão
        /// </summary>
        public BusinessAccountBO()
        {

        }

        public BusinessAccountBO(BusinessAccount account)
        {
            _bussinessAccount = account;
        }

        /// <summary>
        /// Centro de custo
        /// </summary>
        public BusinessAccount BusinessAccount
        {
            get { return _bussinessAccount; }
            set { _bussinessAccount = value; }
        }

        #region Database Management

        /// <summary>
        /// Returns whatever Db.BusinessAccountInsert returns, unchanged; DbUpdate, DbDelete and
        /// DbSelect below do the same with their own Db calls.
        /// </summary>
        public int DbInsert(BusinessAccount bussinessAccount)
        {
            int iRet = Db.BusinessAccountInsert(bussinessAccount);
            

            return iRet;
        }

        public int DbUpdate(BusinessAccount bussinessAccount)
        {
            int iRet = Db.BusinessAccountUpdate(bussinessAccount);
                       

            return iRet;
        }

        public int DbDelete(BusinessAccount bussinessAccount)
        {
            int iRet = Db.BusinessAccountDelete(bussinessAccount);
            return iRet;
        }

        public BusinessAccount DbSelect(int bussinessAccountID)
        {
            BusinessAccount businessAccount = Db.BusinessAccountSelect(bussinessAccountID);

            
            return businessAccount;
        }

        /// <summary>
        /// Returns null when the data layer gives no table, an empty list when the table has no
        /// rows, and otherwise one BusinessAccount per row in table order; exceptions from the
        /// query or the conversions are not caught here.
        /// </summary>
        public ArrayList DbSelectAll()
        {
            ArrayList arrBusinessAccount = new ArrayList();
            DataTable dataTable = new DataTable();

            dataTable = Db.BusinessAccountSelectAll();

            if (dataTable != null)
            {
                BusinessAccount businessAccount;
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    businessAccount = new BusinessAccount();
                    // Id has no null check: a DBNull becomes "" through ToString, and
                    // Convert.ToInt32 then throws.
                    businessAccount.Id = Convert.ToInt32(dataTable.Rows[i]["Id"].ToString());
                    // Testing the text rather than IsNull means both DBNull and an empty string
                    // leave Description at its default; Name is handled the same way.
                    if (dataTable.Rows[i]["Description"].ToString() != "")
                        businessAccount.Description = dataTable.Rows[i]["Description"].ToString();
                    if (dataTable.Rows[i]["Name"].ToString() != "")
                        businessAccount.Name = dataTable.Rows[i]["Name"].ToString();
                    // The numeric columns are checked with IsNull, so a null column keeps the
                    // entity's default, and a non-null value is converted from its string form by
                    // StringUtils.StringToDecimal.
                    if (!dataTable.Rows[i].IsNull("Balance"))
                        businessAccount.Balance = StringUtils.StringToDecimal(dataTable.Rows[i]["Balance"].ToString());

                    if (!dataTable.Rows[i].IsNull("MaxBalance"))
                        businessAccount.MaxBalance = StringUtils.StringToDecimal(dataTable.Rows[i]["MaxBalance"].ToString());

                    if (!dataTable.Rows[i].IsNull("WarningBalance"))
                        businessAccount.WarningBalance = StringUtils.StringToDecimal(dataTable.Rows[i]["WarningBalance"].ToString());

                    if (!dataTable.Rows[i].IsNull("Type"))
                        businessAccount.Type = Convert.ToInt32(dataTable.Rows[i]["Type"].ToString());



                    arrBusinessAccount.Add(businessAccount);
                }
                return arrBusinessAccount;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the same entities from the same query as DbSelectAll, but returns them in a typed
        /// List; the null-table and empty-table results follow the same rules.
        /// </summary>
        public System.Collections.Generic.List<BusinessAccount> GetAllBusinessAccounts()
        {
            System.Collections.Generic.List<BusinessAccount> arrBusinessAccount = new System.Collections.Generic.List<BusinessAccount>();
            DataTable dataTable = new DataTable();

            dataTable = Db.BusinessAccountSelectAll();

            if (dataTable != null)
            {
                BusinessAccount businessAccount;
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    businessAccount = new BusinessAccount();
                    businessAccount.Id = Convert.ToInt32(dataTable.Rows[i]["Id"].ToString());
                    if (dataTable.Rows[i]["Description"].ToString() != "")
                        businessAccount.Description = dataTable.Rows[i]["Description"].ToString();
                    if (dataTable.Rows[i]["Name"].ToString() != "")
                        businessAccount.Name = dataTable.Rows[i]["Name"].ToString();
                    if (!dataTable.Rows[i].IsNull("Balance"))
                        businessAccount.Balance = StringUtils.StringToDecimal(dataTable.Rows[i]["Balance"].ToString());

                    if (!dataTable.Rows[i].IsNull("MaxBalance"))
                        businessAccount.MaxBalance = StringUtils.StringToDecimal(dataTable.Rows[i]["MaxBalance"].ToString());

                    if (!dataTable.Rows[i].IsNull("WarningBalance"))
                        businessAccount.WarningBalance = StringUtils.StringToDecimal(dataTable.Rows[i]["WarningBalance"].ToString());

                    if (!dataTable.Rows[i].IsNull("Type"))
                        businessAccount.Type = Convert.ToInt32(dataTable.Rows[i]["Type"].ToString());

                    arrBusinessAccount.Add(businessAccount);
                }
                return arrBusinessAccount;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The filtering by type is done entirely by Db.BusinessAccountSelectAllByType, whose list
        /// is returned unchanged.
        /// </summary>
        public System.Collections.Generic.List<BusinessAccount> BusinessAccountSelectAllByType(int type)
        {
            return Db.BusinessAccountSelectAllByType(type);
        }

        /// <summary>
        /// Builds a choice list. When addNullOption is true, the list starts with a placeholder
        /// account whose Id is 0 and whose Description is localized text, followed by one entry per
        /// row. If the data layer returns no table, the result is null and the placeholder is
        /// dropped with it.
        /// </summary>
        public ArrayList GetArrayList(bool addNullOption)
        {
            var bussinessAccount = new ArrayList();
            var dataTable = new DataTable();

            BusinessAccount businessAccount;

            if (addNullOption)
            {
                businessAccount = new BusinessAccount();
                businessAccount.Id = 0;
                businessAccount.Description = Language.Translate(34);
                bussinessAccount.Add(businessAccount);
            }


            dataTable = Db.BusinessAccountSelectAll();

            if (dataTable != null)
            {

                for (var i = 0; i < dataTable.Rows.Count; i++)
                {
                    businessAccount = new BusinessAccount();
                    businessAccount.Id = Convert.ToInt32(dataTable.Rows[i]["Id"].ToString());
                    if (dataTable.Rows[i]["Description"].ToString() != "")
                        businessAccount.Description = dataTable.Rows[i]["Description"].ToString();
                    if (dataTable.Rows[i]["Name"].ToString() != "")
                        businessAccount.Name = dataTable.Rows[i]["Name"].ToString();
                    if (!dataTable.Rows[i].IsNull("Balance"))
                        businessAccount.Balance = StringUtils.StringToDecimal(dataTable.Rows[i]["Balance"].ToString());

                    if (!dataTable.Rows[i].IsNull("MaxBalance"))
                        businessAccount.MaxBalance = StringUtils.StringToDecimal(dataTable.Rows[i]["MaxBalance"].ToString());

                    if (!dataTable.Rows[i].IsNull("WarningBalance"))
                        businessAccount.WarningBalance = StringUtils.StringToDecimal(dataTable.Rows[i]["WarningBalance"].ToString());

                    bussinessAccount.Add(businessAccount);
                }

                return bussinessAccount;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Counts the BusinessAccountLedger rows that reference the given account id and returns
        /// true for a count of one or more. Any exception, including the one raised when no row
        /// comes back, yields false without being logged.
        /// </summary>
        public bool HasDocumentsAssociated(int creationAccountId)
        {
            try
            {
                // The id is an int, so concatenating it can only place digits and a minus sign
                // inside the quotes.
                string sql = "select Count(Id) from ( select Id from BusinessAccountLedger where BusinessAccountId = '" + creationAccountId + "' ) as tab";
                DataRow dt = Db.CurrentDatabase.GetDataRow(sql);

                int result = Convert.ToInt32(dt[0].ToString());

                if (result > 0)
                    return true;

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the highest Id plus one, or 1 for an empty table; for Ids 1, 2 and 7 it returns
        /// 8. A null row, or an exception (which is logged), yields 0.
        /// </summary>
        public int GetNextFreeBusinessAccountId()
        {
            // Procura o proximo ID disponivel
            string sql = "Select ifnull( Max(cast(Id as signed)) + 1,1) From BusinessAccounts";
            DataRow row;

            try
            {
                // CAST(Id AS SIGNED) compares Ids as numbers even when they are stored as text, so
                // "10" ranks above "9"; IFNULL turns the NULL maximum of an empty table into 1.
                row = Db.CurrentDatabase.GetDataRow(sql);
                if (row != null)
                {
                    return Convert.ToInt32(row[0].ToString());
                }
                return 0;
            }
            catch (Exception o)
            {
                Log.Write(o);
                return 0;
            }

        }

        /// <summary>
        /// Returns the answer of Db.UserAlreadyExists for the given id, unchanged.
        /// </summary>
        public bool AlreadyExists(int userId)
        {
            return Db.UserAlreadyExists(userId);
        }

        #endregion
    }
}
