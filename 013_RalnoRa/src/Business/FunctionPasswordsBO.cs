/*
 * Reads and writes the function passwords kept in XConfigFunctionPasswords. Single-record
 * operations forward to static Db methods; DbSelect is keyed by the function name. Two bulk
 * readers load every row: one returns a list of FunctionPasswordsBE, the other a map from function
 * to password. Both readers run the same query, log any exception and return null instead of
 * throwing it.
 */
namespace RalnoRa.Business
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    using RalnoRa.Data;
    using RalnoRa.Entities;
    using RalnoRa.Utils;

    public class FunctionPasswordsBO
    {
        private FunctionPasswordsBE _functionPassword;
        /// <summary>
        /// Shared instance, created only on the first GetInstance call.
        /// </summary>
        private static FunctionPasswordsBO _instance;

        public static FunctionPasswordsBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new FunctionPasswordsBO();
            }
            return _instance;
        }

        public FunctionPasswordsBO()
        {
        }

        public FunctionPasswordsBO(FunctionPasswordsBE functionPassword)
        {
            this._functionPassword = functionPassword;
        }

        public FunctionPasswordsBE FunctionPasswords
        {
            get
            {
                return _functionPassword;
            }
            set
            {
                _functionPassword = value;
            }
        }

        /// <summary>
        /// Each data method uses its argument, not the record held in the property, and returns
        /// Db's result unchanged.
        /// </summary>
        public int DbInsert(FunctionPasswordsBE functionPassword)
        {
            return Db.FunctionPasswordsInsert(functionPassword);
        }

        public int DbUpdate(FunctionPasswordsBE functionPassword)
        {
            return Db.FunctionPasswordsUpdate(functionPassword);
        }

        public int DbDelete(FunctionPasswordsBE functionPassword)
        {
            return Db.FunctionPasswordsDelete(functionPassword);
        }

        public FunctionPasswordsBE DbSelect(string functionPasswordFunction)
        {
            return Db.FunctionPasswordsSelect(functionPasswordFunction);
        }

        /// <summary>
        /// Lists every row in table order. A row with a null Function or Password still appears,
        /// with that property left at its default.
        /// </summary>
        public List<FunctionPasswordsBE> GetAllFunctionPasswords()
        {
            string sql = "SELECT Password, Function FROM XConfigFunctionPasswords;";

            try
            {
                List<FunctionPasswordsBE> functionPasswords;

                DataTable tableFunctionPasswords = Db.CurrentDatabase.GetDataTable(sql);

                functionPasswords = new List<FunctionPasswordsBE>();

                for (int i = 0; i < tableFunctionPasswords.Rows.Count; i++)
                {
                    if (tableFunctionPasswords.Rows[i] != null)
                    {
                        DataRow row = tableFunctionPasswords.Rows[i];

                        FunctionPasswordsBE functionPassword = new FunctionPasswordsBE();

                        if (!row.IsNull("Function"))
                            functionPassword.Function = row["Function"].ToString();
                        if (!row.IsNull("Password"))
                            functionPassword.Password = row["Password"].ToString();

                        functionPasswords.Add(functionPassword);
                    }
                }

                return functionPasswords;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Builds a lookup from Function to Password. Rows missing either value are left out.
        /// </summary>
        public Dictionary<string, string> GetAllFunctionPasswordsDic()
        {
            string sql = "SELECT Password, Function FROM XConfigFunctionPasswords;";

            try
            {
                DataTable tableFunctionPasswords = Db.CurrentDatabase.GetDataTable(sql);

                Dictionary<string, string> functionPasswords;

                functionPasswords = new Dictionary<string, string>();

                for (int i = 0; i < tableFunctionPasswords.Rows.Count; i++)
                {
                    if (tableFunctionPasswords.Rows[i] != null)
                    {
                        DataRow row = tableFunctionPasswords.Rows[i];

                        // Dictionary.Add throws on a repeated function name. So two rows with the
                        // same Function make the whole call log the error and return null, rather
                        // than keep one of them.
                        if (!row.IsNull("Function") && !row.IsNull("Password"))
                            functionPasswords.Add(row["Function"].ToString(), row["Password"].ToString());
                    }
                }

                return functionPasswords;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }
    }
}
