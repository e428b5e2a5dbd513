/*
 * Wraps Db calls for function-password rows and reads the whole XConfigFunctionPasswords table,
 * either as a list of objects or as a dictionary from Function to Password. Both readers query the
 * table directly, and on any failure they log it and return null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data;


namespace RalnoRa.Business
{
    public class FunctionPasswordsBO
    {
        private FunctionPasswordsBE _functionPassword;
        /// <summary>
        /// Created on the first GetInstance call and reused after that; the public constructors
        /// still allow separate instances.
        /// </summary>
        private static FunctionPasswordsBO _instance;

        public FunctionPasswordsBO()
        {
        }

        public FunctionPasswordsBO(FunctionPasswordsBE functionPassword)
        { 
            _functionPassword = functionPassword;
        }

        public static FunctionPasswordsBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new FunctionPasswordsBO();
            }
            return _instance;
        }

        public FunctionPasswordsBE FunctionPasswords
        {
            get { return _functionPassword; }
            set { _functionPassword = value; }
        }

        #region Functions DB

        public int DbInsert( FunctionPasswordsBE functionPassword )
        {
            return Db.FunctionPasswordsInsert(functionPassword);
        }
        
        
        public int DbUpdate( FunctionPasswordsBE functionPassword )
        {
            return Db.FunctionPasswordsUpdate(functionPassword);
        }
        
        
        public int DbDelete( FunctionPasswordsBE functionPassword )
        {
            return Db.FunctionPasswordsDelete(functionPassword);
        }


        public FunctionPasswordsBE DbSelect( string functionPasswordFunction )
        {
            return Db.FunctionPasswordsSelect(functionPasswordFunction);
        }

        #endregion

        /// <summary>
        /// Each non-null row becomes one entry; a NULL Function or Password leaves that property at
        /// its default, and the row is still listed. If GetDataTable returns null, reading Rows
        /// throws and the method logs and returns null.
        /// </summary>
        public List<FunctionPasswordsBE> GetAllFunctionPasswords()
        {
            try
            {
                string sqlSelect = "SELECT Password, Function FROM XConfigFunctionPasswords;";

                DataTable dt = Db.CurrentDatabase.GetDataTable(sqlSelect);
                List<FunctionPasswordsBE> list = new List<FunctionPasswordsBE>(); ;

                DataRow row;
                FunctionPasswordsBE functionPasswordsBE;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (dt.Rows[i] != null)
                    {
                        row = dt.Rows[i];
                        functionPasswordsBE = new FunctionPasswordsBE();

                        if (!row.IsNull("Function"))
                        {
                            functionPasswordsBE.Function = row["Function"].ToString();
                        }

                        if (!row.IsNull("Password"))
                        {
                            functionPasswordsBE.Password = row["Password"].ToString();
                        }
                        list.Add(functionPasswordsBE);
                    }
                }
                return list;
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                return null;
            }
        }


        /// <summary>
        /// Rows missing either column are skipped. Dictionary.Add throws on a repeated Function
        /// value, which leads to the catch and a null result rather than a partial dictionary.
        /// </summary>
        public Dictionary<string, string> GetAllFunctionPasswordsDic()
        {
            try
            {
                string sqlSelect = "SELECT Password, Function FROM XConfigFunctionPasswords;";

                DataTable dt = Db.CurrentDatabase.GetDataTable(sqlSelect);
                Dictionary<string, string> dict = new Dictionary<string, string>(); ;

                DataRow row;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (dt.Rows[i] != null)
                    {
                        row = dt.Rows[i];


                        if (!row.IsNull("Function") && !row.IsNull("Password"))
                        {
                            // Keys are the Function text exactly as stored, so with the default
                            // comparer, lookups are case-sensitive.
                            dict.Add(row["Function"].ToString(), row["Password"].ToString());
                        }

                    }
                }
                return dict;
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                return null;
            }
        }
    }
}
