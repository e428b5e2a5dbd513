/*
 * Stores one password per function name in XConfigFunctionPasswords and maps rows to
 * FunctionPasswordsBE. Get looks up a single function, and GetAll loads every row.
 * GetAllWithDictionary turns that list into a map from function to password. Writes use the
 * Function column as their key: Save sends new entries to Insert and others to Update, and Delete
 * removes by Function, all binding values through GetParameters. Errors are logged; Get and the
 * writes rethrow them, while GetAll returns null instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
	public class FunctionPasswordProvider : IEntityProvider<FunctionPasswordsBE>, IEntityProvider<FunctionPasswordsBE, string>
	{
		/// <summary>
		/// Set once by a constructor and used by every statement below.
		/// </summary>
		DbUniversal _currentDb;
		
		#region constructors
		public FunctionPasswordProvider() {
			_currentDb = Db.CurrentDatabase;
		}
		
		public FunctionPasswordProvider(DbUniversal currentDb)	{
			_currentDb = currentDb;
		}
		#endregion
		
		#region get methods
        /// <summary>
        /// Returns null when no row has this function name. Nulls in either column leave that
        /// property at its default.
        /// </summary>
        public FunctionPasswordsBE Get(string function)
        {
            var pars = new IDbDataParameter[1];
            pars[0] = _currentDb.CreateParameter("@Function", function);

            try
            {
                DataRow dr = _currentDb.GetDataRow(@" Select Password, Function " +
                                                   "  From XConfigFunctionPasswords " +
                                                   " Where Function = @Function;", pars);

                if (dr == null)
                    return null;

                var funcPassword = new FunctionPasswordsBE();
                if (!dr.IsNull("Function"))
                    funcPassword.Function = dr["Function"].ToString();

                if (!dr.IsNull("Password"))
                    funcPassword.Password = dr["Password"].ToString();

                return funcPassword;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public List<FunctionPasswordsBE> GetAll()
        {
            try
            {
                // No filter, so every function's password is loaded.
                DataTable dbTable = _currentDb.GetDataTable(@"SELECT Password, Function FROM XConfigFunctionPasswords;");

                var list = new List<FunctionPasswordsBE>();

                for (int i = 0; i < dbTable.Rows.Count; i++)
                {
                    var row = dbTable.Rows[i];
                    if (row != null)
                    {
                        FunctionPasswordsBE p = GetFromDataRow(row);
                        list.Add(p);
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Errors are swallowed here: the caller receives null rather than an exception and
                // must check for it.
                return null;
            }
        }
        
		public Dictionary<string, string> GetAllWithDictionary()
		{
			var list = GetAll();
			// Function becomes the key. Two entries with the same Function make ToDictionary throw
			// ArgumentException.
			return list.ToDictionary(i => i.Function, i => i.Password);
		}

		private static FunctionPasswordsBE GetFromDataRow(DataRow dr)
        {
			var retorno = new FunctionPasswordsBE();

			if (!dr.IsNull("Function"))
				retorno.Function = dr["Function"].ToString();

			if (!dr.IsNull("Password"))
				retorno.Password = dr["Password"].ToString();
            
            return retorno;
		}
		#endregion
		
		#region public methods
		
		#region delete
		public bool Delete(FunctionPasswordsBE Entity) {
			try {
				var pars = GetParameters(Entity);
			
				return _currentDb.ExecuteCommand(
					"Delete from XConfigFunctionPasswords " +
                        "  Where " +
                        "       Function = @p_function;", pars) > 0;
			}
			catch (Exception ex) {
				Log.Write(ex);
				throw;
			}
		}
		#endregion delete
		
		#region save
		
		public bool Save(FunctionPasswordsBE Entity, bool isNew) {
			// isNew true adds a row; false changes the password of the row with this Function.
			return isNew ? Insert(Entity) : Update(Entity);
		}
		
		public bool Insert(FunctionPasswordsBE functionPassword) {
			try {
				var pars = GetParameters(functionPassword);
			
				// True when the row was added.
				return _currentDb.ExecuteCommand(
					"Insert into XConfigFunctionPasswords(" +
                        "   Function, Password" +
                        ")values(" +
                        "   @p_function, @p_password" +
                        ");", pars) > 0;

			}
			catch (Exception ex) {
				Log.Write(ex);
				throw;
			}
		}
		
		public bool Update(FunctionPasswordsBE functionPassword) {
			try {
				var parameters = GetParameters(functionPassword);
			
				// Only Password changes. Function is the lookup key, so a function cannot be
				// renamed this way. Returns false when no row has that Function.
				return _currentDb.ExecuteCommand(
					" Update XConfigFunctionPasswords " +
                        "  Set " +
                        "       Password = @p_password" +
                        " Where " +
                        "       Function = @p_function;", parameters) > 0;
			}
			catch (Exception ex) {
				Log.Write(ex);
				throw;
			}
		}

		/// <summary>
		/// Both values are bound for every statement; each SQL text uses the names it needs and
		/// ignores the rest.
		/// </summary>
		IDbDataParameter[] GetParameters(FunctionPasswordsBE functionPassword) {
			return new[] {
				_currentDb.CreateParameter("@p_function", functionPassword.Function),
				_currentDb.CreateParameter("@p_password", functionPassword.Password),
			};
		}
		#endregion save
		#endregion
		
		public void Fill(FunctionPasswordsBE Entity) {
			throw new NotImplementedException();
		}
	}
}
