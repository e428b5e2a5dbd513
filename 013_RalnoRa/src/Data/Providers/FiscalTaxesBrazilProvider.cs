/*
 * Reads fiscal tax codes from the FiscalTaxesBrazil table and maps each row to a
 * FiscalTaxesBrazilBE through GetFromDataRow. Rows can be fetched by id with a bound parameter, by
 * position within a caller-supplied clause, or as a list ordered by Code. The operation-type
 * overload builds a filter, and falls back to the unfiltered list when the operation is null.
 * Every query uses the DbUniversal chosen in the constructor, and read errors are logged and
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities.Brazil;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    public class FiscalTaxesBrazilProvider : IEntityProvider<FiscalTaxesBrazilBE, Int32>
    {
        /// <summary>
        /// Fixed after construction; shared by every query below.
        /// </summary>
        private readonly DbUniversal _currentDb;
        
        /// <summary>
        /// Constructor padrao que pega currentDb.
        /// </summary>
        public FiscalTaxesBrazilProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Uses the given database instead of Db.CurrentDatabase.
        /// </summary>
        public FiscalTaxesBrazilProvider(DbUniversal db)
        {
            _currentDb = db;
        }

        #region Implementação da Interface

        /// <summary>
        /// Obtém um imposto fiscal usando o id informado como chave
        /// </summary>
        /// <param name="primaryKey">id do imposto fiscal</param>
        /// <returns>uma instância da classe FiscalTaxesBrazilBE</returns>
        public FiscalTaxesBrazilBE Get(int primaryKey)
        {
            const string query = @"SELECT
                                    Id, Code, Type, ShortDescription, InOrOut, FullDescription
                                    FROM FiscalTaxesBrazil WHERE Id = @p_id";

            var pars = new IDbDataParameter[1];
            pars[0] = _currentDb.CreateParameter("@p_id", primaryKey);

            try
            {
                // A null row means no tax has this id, so the caller gets null rather than an
                // exception.
                DataRow dr = _currentDb.GetDataRow(query, pars);
                if (dr == null)
                    return null;

                return GetFromDataRow(dr);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }
		
		/// <summary>
		/// whereCriteria is inserted verbatim after the table name, so it must be empty or a whole
		/// clause starting with WHERE. position is zero-based: with 2, "limit 1 offset 2" returns
		/// the third matching row. There is no ORDER BY, so the row at a position follows the
		/// database's own order.
		/// </summary>
		public FiscalTaxesBrazilBE Get(int position, string whereCriteria) {
			string query = @"SELECT
                                    Id, Code, Type, ShortDescription, InOrOut, FullDescription
                                    FROM FiscalTaxesBrazil " + whereCriteria +  @" 
                                    limit 1 offset " + position;

            try
            {
                // No parameters are bound; all values are already in the query text.
                DataRow dr = _currentDb.GetDataRow(query);
                if (dr == null)
                    return null;

                return GetFromDataRow(dr);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
		}

        public List<FiscalTaxesBrazilBE> GetAll()
        {
            // An empty clause means no filter, so every tax code is returned, sorted by Code.
            return GetAll(string.Empty);
        }
		
        /// <summary>
        /// The codes for an operation: those of its kind (E or S) and those for both (A).
        /// </summary>
        public List<FiscalTaxesBrazilBE> GetAll(FiscalOperationType operation)
        {
            if (operation == null)
                return GetAll();
            // For an operation whose Code is "E" this becomes WHERE InOrOut IN ('E', 'A'),
            // returning entries for that kind plus those marked for both.
            return GetAll("WHERE InOrOut IN ('" + operation.Code + "', 'A')");
        }

		/// <summary>
		/// strWhere follows the same rules as in the positional Get. Unlike the other readers, this
		/// returns null when the table is null, and an empty list when the table has no rows.
		/// </summary>
		public List<FiscalTaxesBrazilBE> GetAll(string strWhere)
        {
            string query = @"SELECT
                                    Id, Code, Type, ShortDescription, InOrOut, FullDescription
                                    FROM FiscalTaxesBrazil " + strWhere + @" 
                                    ORDER BY Code;";

            try
            {
                DataTable dbTable = _currentDb.GetDataTable(query);
                if (dbTable == null)
                    return null;

                var list = new List<FiscalTaxesBrazilBE>();

                for (int i = 0; i < dbTable.Rows.Count; i++)
                {
                    var row = dbTable.Rows[i];
                    // Null rows are skipped, so the list can be shorter than the row count.
                    if (row != null)
                    {
                        FiscalTaxesBrazilBE p = GetFromDataRow(row);
                        list.Add(p);
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Each column is copied only when it is not DBNull, so a null column leaves the property
        /// at its default. Code passes through its string form to an int, so a non-numeric Code
        /// throws FormatException.
        /// </summary>
        private static FiscalTaxesBrazilBE GetFromDataRow(DataRow dr)
        {
            var retorno = new FiscalTaxesBrazilBE();

            if (!dr.IsNull("Id"))
                retorno.Id = Convert.ToInt32(dr["Id"].ToString());

            if (!dr.IsNull("Code"))
                retorno.Code = Convert.ToInt32(dr["Code"].ToString());

            if (!dr.IsNull("Type"))
                retorno.Type = dr["Type"].ToString();

            if (!dr.IsNull("ShortDescription"))
                retorno.ShortDescription = dr["ShortDescription"].ToString();

            if (!dr.IsNull("InOrOut"))
                retorno.InOrOut = dr["InOrOut"].ToString();

            if (!dr.IsNull("FullDescription"))
                retorno.FullDescription = dr["FullDescription"].ToString();

            return retorno;
        }

        public bool Delete(FiscalTaxesBrazilBE entity)
        {
            throw new NotImplementedException();
        }

        public bool Save(FiscalTaxesBrazilBE entity, bool isNew)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
