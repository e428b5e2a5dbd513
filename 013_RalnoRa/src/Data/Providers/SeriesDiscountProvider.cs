/*
 * Reads and writes discount series in the SeriesDiscount table through a database wrapper held in
 * one field, and answers back-office searches about cards that fall inside a series. Get maps a
 * single row through GetFromDataRow, while GetAll reads a data reader with typed getters. Insert
 * and Update share one parameter set from GetParameters, and Save picks between them. The usage
 * checks combine in-memory global lists with SQL, and history rows copy a series against a card
 * and a document guid that the later searches join on. The card searches add an item filter from
 * BuildSqlListItems, whose @p_itemN placeholders must match the parameters CreateItemParameters
 * makes from the same item string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// Serves both provider interfaces: the string-keyed Get converts the key to int and reuses the
    /// int lookup, so both share one query and one row mapping.
    /// </summary>
    public class SeriesDiscountProvider : IEntityProvider<SeriesDiscountBE>, IEntityProvider<SeriesDiscountBE, string>
    {
        /// <summary>
        /// Every method here runs its SQL through this wrapper; it is set by a constructor and no
        /// method in this class reassigns it.
        /// </summary>
        private DbUniversal _currentDb;

        public SeriesDiscountProvider()
        {
            // Stores whatever Db.CurrentDatabase returns at construction time, so assigning a new
            // value to it later does not reach an instance already built.
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Lets the caller choose the database instead of reading the global current one.
        /// </summary>
        public SeriesDiscountProvider(DbUniversal currentDb)
        {
            _currentDb = currentDb;
        }

        #region IEntityProvider<SeriesDiscountBE,string> Members

        /// <summary>
        /// Convert.ToInt32 turns a null string into 0 and throws FormatException on text that is
        /// not an integer, so "42" loads row 42 while null looks up Id 0.
        /// </summary>
        public SeriesDiscountBE Get(string KeyId)
        {
            return Get(Convert.ToInt32(KeyId));
        }

        /// <summary>
        /// Returns null when no row has the Id. Database errors are logged and then rethrown.
        /// </summary>
        public SeriesDiscountBE Get(int id)
        {
            // Criar os parémetros SqlQL
            IDbDataParameter[] p = {
            _currentDb.CreateParameter("@p_id", id),
};

            // Estabelecer a query SQL
            string query = @"    Select     
	    Id, Name, StartSerie, EndSerie, MinConsumption, MaxConsumption, Price, Observation, ReservedToTables, PrepaidCards, EntryPrice, InternalConsumption, EntryPriceAsConsumption, OpenTablesOnce, InitializedCardsOnly, Active, SerieType, CloseOnDayClose, AllowCardReactivationOnDiscoP 
    From SeriesDiscount
    Where
        Id = @p_id;";

            // Ir buscar registo
            try
            {
                var dataRow = _currentDb.GetDataRow(query, p);

                if (dataRow == null)
                {
                    return null;
                }
                else
                {
                    var result = GetFromDataRow(dataRow);
                    // The requested id overwrites whatever GetFromDataRow read, so the returned
                    // entity's Id always equals the argument.
                    result.Id = id;
                    return result;
                }
            }
            catch (Exception ex)
            {
                // A bare throw keeps the original stack trace after the error has been logged.
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Maps one row onto a new SeriesDiscountBE. A null column leaves the matching property at
        /// its default, except SerieType, which is read without a null check.
        /// </summary>
        private static SeriesDiscountBE GetFromDataRow(DataRow dr)
        {
            var item = new SeriesDiscountBE();

            // Integer columns are read through ToString and Convert.ToInt32, so a value of 12 maps
            // to 12 whether the column holds it as text or as a number.
            if (!dr.IsNull("Id"))
            {
                item.Id = Convert.ToInt32(dr["Id"].ToString());
            };
            if (!dr.IsNull("Name"))
            {
                item.Name = dr["Name"].ToString();
            };
            if (!dr.IsNull("StartSerie"))
            {
                item.StartSerie = Convert.ToInt32(dr["StartSerie"].ToString());
            };
            if (!dr.IsNull("EndSerie"))
            {
                item.EndSerie = Convert.ToInt32(dr["EndSerie"].ToString());
            };
            if (!dr.IsNull("MinConsumption"))
            {
                item.MinConsumption = StringUtils.StringToDecimal(dr["MinConsumption"].ToString());
            };
            if (!dr.IsNull("MaxConsumption"))
            {
                item.MaxConsumption = StringUtils.StringToDecimal(dr["MaxConsumption"].ToString());
            };
            if (!dr.IsNull("Price"))
            {
                // Price goes straight to Convert.ToInt32 without ToString. For a decimal value
                // this rounds to the nearest integer with ties to even, so 12.5 becomes 12 and
                // 13.5 becomes 14.
                item.Price = Convert.ToInt32(dr["Price"]);
            };
            if (!dr.IsNull("Observation"))
            {
                item.Observation = dr["Observation"].ToString();
            };
            if (!dr.IsNull("EntryPrice"))
            {
                item.EntryPrice = StringUtils.StringToDecimal(dr["EntryPrice"].ToString());
            };

            // These two flags are reset to false before parsing. The other flags keep whatever
            // SeriesDiscountBE initializes them to when their column is null or fails to parse.
            item.ReservedToTables = false;
            item.PrepaidCards = false;

            bool resBool;
            // bool.TryParse accepts only "True" or "False" in any letter case. A column whose text
            // is "1" or "0" fails the parse, and the property keeps its earlier value.
            if (!dr.IsNull("ReservedToTables") && bool.TryParse(dr["ReservedToTables"].ToString(), out resBool))
            {
                item.ReservedToTables = resBool;
            };
            if (!dr.IsNull("PrepaidCards") && bool.TryParse(dr["PrepaidCards"].ToString(), out resBool))
            {
                item.PrepaidCards = resBool;
            };
            if (!dr.IsNull("InternalConsumption") && bool.TryParse(dr["InternalConsumption"].ToString(), out resBool))
            {
                item.InternalConsumption = resBool;
            };
            if (!dr.IsNull("EntryPriceAsConsumption") && bool.TryParse(dr["EntryPriceAsConsumption"].ToString(), out resBool))
            {
                item.EntryPriceAsConsumption = resBool;
            };
            if (!dr.IsNull("OpenTablesOnce") && bool.TryParse(dr["OpenTablesOnce"].ToString(), out resBool))
            {
                item.OpenTablesOnce = resBool;
            }
            if (!dr.IsNull("InitializedCardsOnly") && bool.TryParse(dr["InitializedCardsOnly"].ToString(), out resBool))
            {
                item.InitializedCardsOnly = resBool;
            }
            if (!dr.IsNull("Active") && bool.TryParse(dr["Active"].ToString(), out resBool))
            {
                item.Active = resBool;
            }
            // The column text is converted to an int and cast to the enum. The cast does not check
            // membership, so a number outside SeriesDiscountType's members is still stored.
            item.SerieType = (SeriesDiscountType)Convert.ToInt32(dr["SerieType"].ToString());
            if (!dr.IsNull("CloseOnDayClose") && bool.TryParse(dr["CloseOnDayClose"].ToString(), out resBool))
            {
                item.CloseOnDayClose = resBool;
            }
            if (!dr.IsNull("AllowCardReactivationOnDiscoP") && bool.TryParse(dr["AllowCardReactivationOnDiscoP"].ToString(), out resBool))
            {
                item.AllowCardReactivationOnDiscoP = resBool;
            }

            return item;
        }

        /// <summary>
        /// Busca todos os Series de Descontos
        /// </summary>
        public List<SeriesDiscountBE> GetAll()
        {
            // Filled in the order of the query's order by Id, so the list comes back sorted by Id.
            var listItems = new List<SeriesDiscountBE>();
            // Estabelecer a query SQL
            string query = @"
                    Select 
                        Id, Name, StartSerie, EndSerie, MinConsumption, MaxConsumption, Price, 
                        Observation, ReservedToTables, PrepaidCards, EntryPrice, InternalConsumption, EntryPriceAsConsumption, 
                        OpenTablesOnce, InitializedCardsOnly, Active, SerieType, CloseOnDayClose,AllowCardReactivationOnDiscoP
                    From SeriesDiscount
                    order by Id";

            // Ler os registos
            DbDataReader dr = null;
            // On any failure the reader is closed, the error logged and null returned instead of a
            // partial list.
            try
            {
                dr = _currentDb.GetDataReader(query);

                while (dr.Read())
                {
                    // The typed getters throw on a database null, so every column must be non-null
                    // for a row to load. The series limits and the price are converted, as MySQL
                    // keeps the limits as text and the price as a decimal.
                    var item = new SeriesDiscountBE
                    {
                        Id = dr.GetInt32(dr.GetOrdinal("Id")),
                        Name = dr.GetString(dr.GetOrdinal("Name")),
                        StartSerie = Convert.ToInt32(dr.GetValue(dr.GetOrdinal("StartSerie"))),
                        EndSerie = Convert.ToInt32(dr.GetValue(dr.GetOrdinal("EndSerie"))),
                        MinConsumption = dr.GetDecimal(dr.GetOrdinal("MinConsumption")),
                        MaxConsumption = dr.GetDecimal(dr.GetOrdinal("MaxConsumption")),
                        Price = Convert.ToInt32(dr.GetValue(dr.GetOrdinal("Price"))),
                        Observation = dr.GetString(dr.GetOrdinal("Observation")),
                        ReservedToTables = dr.GetBoolean(dr.GetOrdinal("ReservedToTables")),
                        PrepaidCards = dr.GetBoolean(dr.GetOrdinal("PrepaidCards")),
                        InternalConsumption = dr.GetBoolean(dr.GetOrdinal("InternalConsumption")),
                        EntryPrice = dr.GetDecimal(dr.GetOrdinal("EntryPrice")),
                        EntryPriceAsConsumption = dr.GetBoolean(dr.GetOrdinal("EntryPriceAsConsumption")),
                        OpenTablesOnce = dr.GetBoolean(dr.GetOrdinal("OpenTablesOnce")),
                        InitializedCardsOnly = dr.GetBoolean(dr.GetOrdinal("InitializedCardsOnly")),
                        Active = dr.GetBoolean(dr.GetOrdinal("Active")),
                        SerieType = (SeriesDiscountType)dr.GetInt32(dr.GetOrdinal("SerieType")),
                        CloseOnDayClose = dr.GetBoolean(dr.GetOrdinal("CloseOnDayClose")),
                        AllowCardReactivationOnDiscoP = dr.GetBoolean(dr.GetOrdinal("AllowCardReactivationOnDiscoP"))
                    };

                    listItems.Add(item);
                }

                //Fechar reader se ainda estiver aberto
                if (dr != null && !dr.IsClosed)
                {
                    // The reader is closed here and again in the catch block because it is not
                    // wrapped in a using statement. An exception from Read or from a getter skips
                    // this block and reaches the catch.
                    dr.Close();
                }

                return listItems;
            }
            catch (Exception ex)
            {
                //Fechar reader se ainda estiver aberto
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                }

                Log.Write(ex);
                // Null, not an empty list, signals a failure. An empty table still returns an
                // empty list, so callers must tell the two apart.
                return null;
            }
        }

        /// <summary>
        /// Deletes by Entity.Id only. Returns true when at least one row was deleted and false when
        /// no row had that Id; database errors are logged and rethrown.
        /// </summary>
        public bool Delete(SeriesDiscountBE Entity)
        {
            // Criar os parémetros SqlQL
            IDbDataParameter[] p = {
            _currentDb.CreateParameter("@p_id", Entity.Id),

};

            // Estabelecer a query SQL
            string query = @"Delete from SeriesDiscount
    Where
        Id = @p_id;";

            // Apagar registo
            try { return _currentDb.ExecuteCommand(query, p) > 0; }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public bool Save(SeriesDiscountBE Entity, bool isNew)
        {
            // isNew chooses the statement. True inserts a row with the entity's own Id; false
            // updates the row with that Id, and an update that matches nothing returns false
            // rather than inserting.
            return isNew ? Insert(Entity) : Update(Entity);
        }

        public bool Insert(SeriesDiscountBE item)
        {
            // Insert and Update bind the same parameter array. A placeholder renamed in
            // GetParameters must be renamed in both statements too, including the @p_startSeri
            // spelling.
            IDbDataParameter[] p = GetParameters(item);

            // The Id column is filled from item.Id, so the key comes from the caller rather than
            // from this statement.
            string query = @"Insert into SeriesDiscount(
	Id, Name, StartSerie, EndSerie, MinConsumption, MaxConsumption, Price, Observation, ReservedToTables, PrepaidCards, EntryPrice, InternalConsumption, EntryPriceAsConsumption, OpenTablesOnce, InitializedCardsOnly, Active, SerieType, CloseOnDayClose, AllowCardReactivationOnDiscoP ) values( @p_id, @p_name, @p_startSeri, @p_endSerie, @p_minConsumption, @p_maxConsumption, @p_price, @p_observation, @p_reservedToTables, @p_prepaidCards, @p_entryPrice, @p_internalConsumption, @p_entryPriceAsConsumption, @p_openTablesOnce, @p_initializedCardsOnly, @p_active, @p_serieType, @p_closeOnDayClose, @p_allowCardReactivationOnDiscoP );";

            // Inserir registo
            try { return _currentDb.ExecuteCommand(query, p) > 0; }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public bool Update(SeriesDiscountBE item)
        {
            IDbDataParameter[] p = GetParameters(item);

            // Estabelecer a query SQL
            string query = @"Update SeriesDiscount
    Set 
        Name = @p_name,
        StartSerie = @p_startSeri,
        EndSerie = @p_endSerie,
        MinConsumption = @p_minConsumption,
        MaxConsumption = @p_maxConsumption,
        Price = @p_price,
        Observation = @p_observation,
        ReservedToTables = @p_reservedToTables, 
        PrepaidCards = @p_prepaidCards, 
        EntryPrice = @p_entryPrice, 
        InternalConsumption = @p_internalConsumption, 
        EntryPriceAsConsumption = @p_entryPriceAsConsumption, 
        OpenTablesOnce = @p_openTablesOnce, 
        InitializedCardsOnly = @p_initializedCardsOnly, 
        Active = @p_active, 
        SerieType = @p_serieType, 
        CloseOnDayClose = @p_closeOnDayClose, 
        AllowCardReactivationOnDiscoP = @p_allowCardReactivationOnDiscoP
    Where 
        Id = @p_id;";

            // Atualizar registo
            try { return _currentDb.ExecuteCommand(query, p) > 0; }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        private IDbDataParameter[] GetParameters(SeriesDiscountBE item)
        {
            // SerieType is cast to int, so the column receives the enum's number, which is what
            // GetFromDataRow and GetAll read back and cast to the enum.
            IDbDataParameter[] p = {
            _currentDb.CreateParameter("@p_id", item.Id),
            _currentDb.CreateParameter("@p_name", item.Name),
            _currentDb.CreateParameter("@p_startSeri", item.StartSerie),
            _currentDb.CreateParameter("@p_endSerie", item.EndSerie),
            _currentDb.CreateParameter("@p_minConsumption", item.MinConsumption),
            _currentDb.CreateParameter("@p_maxConsumption", item.MaxConsumption),
            _currentDb.CreateParameter("@p_price", item.Price),
            _currentDb.CreateParameter("@p_observation", item.Observation),
            _currentDb.CreateParameter("@p_reservedToTables", item.ReservedToTables),
            _currentDb.CreateParameter("@p_prepaidCards", item.PrepaidCards),
            _currentDb.CreateParameter("@p_entryPrice", item.EntryPrice),
            _currentDb.CreateParameter("@p_internalConsumption", item.InternalConsumption),
            _currentDb.CreateParameter("@p_entryPriceAsConsumption", item.EntryPriceAsConsumption),
            _currentDb.CreateParameter("@p_openTablesOnce", item.OpenTablesOnce),
            _currentDb.CreateParameter("@p_initializedCardsOnly", item.InitializedCardsOnly),
            _currentDb.CreateParameter("@p_active", item.Active),
            _currentDb.CreateParameter("@p_serieType", (int)item.SerieType),
            _currentDb.CreateParameter("@p_closeOnDayClose" , item.CloseOnDayClose),
            _currentDb.CreateParameter("@p_allowCardReactivationOnDiscoP", item.AllowCardReactivationOnDiscoP)
        };

            return p;
        }

        /// <summary>
        /// Returns true when at least one matching line exists for the card, either in the
        /// terminal's temporary bodies table or in tmpDocumentstables. For prepaid cards it also
        /// searches the session day's Documentsbodys. There is no try block, so database errors
        /// reach the caller.
        /// </summary>
        public bool VerifyEntryPrice(int cardNumber, bool isPrepaid)
        {
            // {0} is a table-name suffix, {1} the card number and {2} the optional prepaid union.
            // All three are inserted into the SQL as text rather than bound as parameters.
            string query = @"
            select 1 
                from 
                (   

                    select 
                        ItemkeyId, SaleZoneAreaObjectId 
                        from tmpDocumentsBodys{0} 
                        where 
                            ItemKeyId = '9016' and
                            SaleZoneAreaObjectId = {1}   
                    union all   
                    select
                        ItemkeyId, SaleZoneAreaObjectId 
                        from tmpDocumentstables 
                    where 
                        ItemKeyId = '9016' and
                        SaleZoneAreaObjectId = {1} 
                    {2}
                )
                TmpView 
            ";

            // Stays empty for cards that are not prepaid, so {2} adds nothing and only the two
            // temporary tables are searched.
            string unionPrepaid = string.Empty;

            if (isPrepaid)
            {
                unionPrepaid = @"
                    union all
                    select
                        ItemKeyId, SaleZoneAreaObjectId
                        from Documentsbodys
                        where
                            itemkeyid = '9016' and
                            date(creationdate) = date('{0}') and
                            SaleZoneAreaObjectId = {1}
                ";

                // The fragment is formatted before it goes into the outer query. string.Format
                // does not reparse the text of its arguments, so braces left in it would stay as a
                // literal {0} and {1}. The yyyy-MM-dd form lets date() compare by day.
                unionPrepaid = string.Format(unionPrepaid, GlobalVars.GlobalXConfigBE.SessionDate.ToString("yyyy-MM-dd"), cardNumber);
            }

            // IniFile.Terminal supplies the suffix. With terminal 3 and card 150, the first
            // subquery reads tmpDocumentsBodys3 where SaleZoneAreaObjectId = 150.
            query = string.Format(query, IniFile.Terminal, cardNumber, unionPrepaid);
            var result = _currentDb.GetDataRow(query);

            // Only existence matters: any returned row, whichever union branch produced it, gives
            // true.
            return result != null;
        }

        /// <summary>
        /// Reports whether a series still has cards tied to it. It first checks memory for an
        /// active VIP card series, then asks the database for any active series.
        /// </summary>
        public bool VerifySerieIsInUse(int serieId)
        {
            // @Active is bound to true, so an inactive series never counts in the SQL check. Such
            // a series returns false unless an error occurs.
            var parameters = new[]
            {
                _currentDb.CreateParameter("@Id", serieId),
                _currentDb.CreateParameter("@Active", true)
            };

            try
            {
                #region VipCards

                //Em caso de se tratar de uma serie que ainda não está registada na base de dados, apesar de ser Vipcard, não faz sentido continuar com as verificaçoes
                //Para o fazer vai ao array dos seriesdiscount system e verifica se existe alguma serie com o id que buacamos, se existir significa que ela 
                //passou por aqui no momento em que fizemos o serie discount update/initilize cards, esta serie estava ligada, fazemos a verificação e se o cartão pertencer
                //a essa serie retornamos true (é necessário abrir a loja), caso contrario só podemos apagar todos ou deixar desligado e retornamos false (não é necessario abrir a loja)).

                var serieDiscountData = GlobalVars.GlobalListSeriesDiscount.FirstOrDefault(o => o.Id == serieId && o.Active);

                // Only an active VIPCard series found in GlobalVars.GlobalListSeriesDiscount takes
                // this shortcut. Other types, and series missing from that list, go straight to
                // the SQL count, as does a VIP series with no card in range.
                if (serieDiscountData != null && serieDiscountData.SerieType == SeriesDiscountType.VIPCard)
                {
                    // A match is any entity whose CustomerCardNumber lies in the inclusive range.
                    // With StartSerie 100 and EndSerie 199, a card numbered 150 returns true at
                    // once, while 200 does not.
                    var isCardInRecharge = GlobalVars.GlobalListEntity.FirstOrDefault(o => o.CustomerCardNumber >= serieDiscountData.StartSerie && o.CustomerCardNumber <= serieDiscountData.EndSerie);

                    if (isCardInRecharge != null)
                    {
                        return true;
                    }
                }

                #endregion

                // Counts the series when some sale zone object either names it through cardserieid
                // or has an Id inside StartSerie..EndSerie. With a 100 to 199 series, an object
                // with Id 150 satisfies the second join even without a cardserieid link.
                int result = Convert.ToInt32
                    (
                        _currentDb.ExecuteScalarCommand(
                        @"
                select
                    ifnull(count(*),0) as c
                    from seriesdiscount sd
                    left join xconfigsalezonesareaobjects szao on
                        sd.Id = szao.cardserieid
                    left join xconfigsalezonesareaobjects szao2 on
                        szao2.id >= sd.startserie and szao2.id <= sd.endserie
                    where
                        (szao.Id is not null or szao2.id is not null) and
                        sd.id = @Id and
                        sd.Active = @Active", parameters)
                );

                // Only a positive count matters, so extra rows produced by the two left joins do
                // not change the answer.
                return result > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Any error is logged and reported as "in use", so the series is never reported as
                // unused by mistake.
                return true;
            }
        }

        /// <summary>
        /// Writes a copy of the series settings into seriesdiscounthistory, keyed by session date,
        /// card and document guid; StartSerie, EndSerie and Observation are not copied.
        /// SelectCardAfterConsumption and SelectCardResultItems later reach documents through that
        /// guid.
        /// </summary>
        public void SaveSeriesDiscountHistory(DateTime sessionDate, int saleZoneAreaObjectId, SeriesDiscountBE serie, Guid documentGuid)
        {
            var p = new[]
            {
                _currentDb.CreateParameter("@p_sessiondate", sessionDate),
                _currentDb.CreateParameter("@p_salezoneareaobjectid", saleZoneAreaObjectId),
                _currentDb.CreateParameter("@p_serieid", serie.Id),
                _currentDb.CreateParameter("@p_name", serie.Name),
                _currentDb.CreateParameter("@p_minconsumption", serie.MinConsumption),
                _currentDb.CreateParameter("@p_maxconsumption", serie.MaxConsumption),
                _currentDb.CreateParameter("@p_price", serie.Price),
                _currentDb.CreateParameter("@p_reservedtotables", serie.ReservedToTables),
                _currentDb.CreateParameter("@p_prepaidcards", serie.PrepaidCards),
                _currentDb.CreateParameter("@p_entryprice", serie.EntryPrice),
                _currentDb.CreateParameter("@p_internalconsumption", serie.InternalConsumption),
                _currentDb.CreateParameter("@p_entrypriceasconsumption", serie.EntryPriceAsConsumption),
                _currentDb.CreateParameter("@p_opentablesonce", serie.OpenTablesOnce),
                _currentDb.CreateParameter("@p_initializedcardsonly", serie.InitializedCardsOnly),
                _currentDb.CreateParameter("@p_active", serie.Active),
                _currentDb.CreateParameter("@p_documentGuid", documentGuid),
                _currentDb.CreateParameter("@p_serieType", serie.SerieType),
                _currentDb.CreateParameter("@p_closeOnDayClose", serie.CloseOnDayClose),
                _currentDb.CreateParameter("@p_allowCardReactivationOnDiscoP", serie.AllowCardReactivationOnDiscoP)
            };

            var query = @"insert into seriesdiscounthistory
                      (
                        sessiondate, salezoneareaobjectid, serieid, name, minconsumption, maxconsumption, 
                        price, reservedtotables, prepaidcards, entryprice, internalconsumption, entrypriceasconsumption, 
                        opentablesonce, initializedcardsonly, active, documentGuid, serieType, closeOnDayClose,AllowCardReactivationOnDiscoP
                      )
                      values
                      (
                        @p_sessiondate, @p_salezoneareaobjectid, @p_serieid, @p_name, @p_minconsumption, @p_maxconsumption, 
                        @p_price, @p_reservedtotables, @p_prepaidcards, @p_entryprice, @p_internalconsumption, @p_entrypriceasconsumption, 
                        @p_opentablesonce, @p_initializedcardsonly, @p_active, @p_documentGuid, @p_serieType, @p_closeOnDayClose, @p_allowCardReactivationOnDiscoP
                      )";

            try
            {
                _currentDb.ExecuteCommand(query, p);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, and the affected-row count is not checked.
                // The caller therefore gets no signal when the history row was not written.
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Uses the overload without parameters when the array is null or empty. Either way, errors
        /// are logged and rethrown.
        /// </summary>
        private DataTable ExecuteQuery(string query, IDbDataParameter[] parameters = null)
        {
            try
            {
                return parameters != null && parameters.Length > 0
                    ? _currentDb.GetDataTable(query, parameters)
                    : _currentDb.GetDataTable(query);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Builds a new table holding the rows of both inputs under the union of their column
        /// names. Either input being null gives null.
        /// </summary>
        public DataTable MergeDataTables(DataTable table1, DataTable table2)
        {
            try
            {
                if (table1 == null || table2 == null)
                {
                    return null;
                }

                DataTable mergedTable = new DataTable();

                // Columns are grouped by name and the first occurrence wins, so table1's
                // definition takes precedence. Columns A,B and B,C merge to A,B,C, with B defined
                // as in table1.
                foreach (DataColumn column in table1.Columns.Cast<DataColumn>().Concat(table2.Columns.Cast<DataColumn>())
                .GroupBy(c => c.ColumnName)
                .Select(g => g.First()))
                {
                    // On a MySQL database every merged column is typed string regardless of the
                    // source type. Other databases keep the type of the column that was kept.
                    Type columnType = (_currentDb.DbType == DatabaseType.MySql) ? typeof(string) : column.DataType;

                    mergedTable.Columns.Add(column.ColumnName, columnType);
                }

                // All table1 rows come before all table2 rows, and each group keeps its own order.
                foreach (DataRow row in table1.Rows.Cast<DataRow>().Concat(table2.Rows.Cast<DataRow>()))
                {
                    DataRow newRow = mergedTable.NewRow();
                    foreach (DataColumn column in mergedTable.Columns)
                    {
                        // A column that the row's source table lacks is filled with DBNull. In the
                        // A,B,C example, a row from table2 gets DBNull in A.
                        newRow[column.ColumnName] = (row.Table.Columns.Contains(column.ColumnName)) ? (row[column.ColumnName] ?? DBNull.Value) : DBNull.Value;
                    }
                    mergedTable.Rows.Add(newRow);
                }

                return mergedTable;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        #endregion

        #region BackOffice SeriesDiscount - PsPopulateGrid

        /// <summary>
        /// Binds the ten search bounds used by both card searches. An empty string for a card,
        /// user, bar or series bound makes the matching CASE in the SQL fall back to 0 or 9999,
        /// which opens that side of the filter. The two time bounds have no such fallback and are
        /// always compared.
        /// </summary>
        private IDbDataParameter[] CreateParameters(SearchCardParameters data)
        {
            IDbDataParameter[] p = new[]
            {
                _currentDb.CreateParameter("@p_initialTime", data.InitialTime),
                _currentDb.CreateParameter("@p_finalTime", data.FinalTime),


                _currentDb.CreateParameter("@p_initialUser", data.InitialUser),
                _currentDb.CreateParameter("@p_finalUser", data.FinalUser),

                _currentDb.CreateParameter("@p_initialSerie", data.InitialSerie),
                _currentDb.CreateParameter("@p_finalSerie", data.FinalSerie),

                _currentDb.CreateParameter("@p_initialCard", data.InitialCard),
                _currentDb.CreateParameter("@p_finalCard", data.FinalCard),

                _currentDb.CreateParameter("@p_initialBar", data.InitialBar),
                _currentDb.CreateParameter("@p_finalBar", data.FinalBar)
            };

            return p;
        }

        /// <summary>
        /// Splits on semicolons, then on commas as well when there is more than one entry. "A;B,C"
        /// gives A, B and C, while a single "A,B" stays one value because the comma split is
        /// skipped.
        /// </summary>
        private string[] SplitItemValues(string item)
        {
            string[] items = item.Split(';');
            return items.Length == 1 ? items : string.Join(",", items).Split(',');
        }

        private IDbDataParameter[] CreateItemParameters(string item)
        {
            return SplitItemValues(item)
                .Select((value, index) => (IDbDataParameter)_currentDb.CreateParameter("@p_item" + index, value))
                .ToArray();
        }

        /// <summary>
        /// Lists cards from xconfigsalezonesareaobjects with Status 1 or 4 whose Id lies inside a
        /// series range, with user, client, rounded total and a locked or unlocked text. A card
        /// inside two overlapping series appears once per series because of the range join.
        /// </summary>
        public DataTable SelectCardInConsumption(SearchCardParameters data)
        {
            // The filter text is built before the emptiness check below, but it is only appended
            // when data.Item has text.
            string itemFilter = BuildSqlListItems(data.Item, "ItemKeyId");

            // Translated texts are written into the SQL as literals through string.Format, while
            // the search bounds stay as parameters. Rows with no terminal bar or no user are kept
            // regardless of the bar and user bounds, because each of those filters starts with an
            // IS NULL test.
            string queryPartial = string.Format(@"
                        SELECT
                            x.Id AS Card,
                            u.Id AS UserId,
                            'Guid' AS Guid,
                            s.Name AS SerieName,
                            IFNULL(u.Name, '{0}') AS UserName,
                            x.LoginDate,
                            e.Name AS Client,
                            ROUND(x.Total, 2) AS Consumed,
                            '{1}' AS Conta,
                            CASE 
                                WHEN x.Id IN (SELECT KeyId FROM lockedcards) THEN '{2}' 
                                ELSE '{3}'
                            END AS STATUS
                        FROM xconfigsalezonesareaobjects x
                        INNER JOIN seriesdiscount s ON x.Id BETWEEN s.StartSerie AND s.EndSerie
                        LEFT JOIN users u ON u.Id = x.InitialUser
                        LEFT JOIN xconfigterminals t ON t.Id = x.Terminal
                        LEFT JOIN entities e ON e.KeyId = x.CustomerKeyId
                        WHERE x.Status IN ({4}, {5})
                        AND (
                            CASE 
                                WHEN @p_initialCard != ''
                                THEN x.Id >= @p_initialCard
                                ELSE x.Id >= 0 
                            END
                        ) AND (
                            CASE 
                                WHEN @p_finalCard != '' 
                                THEN x.Id <= @p_finalCard 
                                ELSE x.Id <= 9999 
                            END
                        ) AND (
                            t.DefaultBar IS NULL OR
                            CASE 
                                WHEN @p_initialBar != '' 
                                THEN t.DefaultBar >= @p_initialBar 
                                ELSE t.DefaultBar >= 0 
                            END
                        ) AND (
                            t.DefaultBar IS NULL OR
                            CASE 
                                WHEN @p_finalBar != '' 
                                THEN t.DefaultBar <= @p_finalBar 
                                ELSE t.DefaultBar <= 9999 
                            END
                        ) AND (
                            CASE 
                                WHEN @p_initialSerie != '' 
                                THEN s.Id >= @p_initialSerie 
                                ELSE s.Id >= 0 
                            END
                        ) 
                        AND (
                            CASE 
                                WHEN @p_finalSerie != '' 
                                THEN s.Id <= @p_finalSerie 
                                ELSE s.Id <= 9999 
                            END
                        ) 
                        AND (
                            x.LoginDate >= @p_initialTime 
                            AND x.LoginDate <= @p_finalTime
                        ) 
                        AND (
                            u.Id IS NULL OR
                            CASE 
                                WHEN @p_initialUser != '' 
                                THEN u.Id >= @p_initialUser 
                                ELSE u.Id >= 0 
                            END
                        ) 
                        AND (
                            u.Id IS NULL OR
                            CASE    
                                WHEN @p_finalUser != '' 
                                THEN u.Id <= @p_finalUser 
                                ELSE u.Id <= 9999 
                            END
                        )            
                    ", Language.Translate(46907), Language.Translate(44462), Language.Translate(33814), Language.Translate(46880), 1, 4);

            // Without an item, every matching card is returned. With an item, a card must also
            // have at least one tmpdocumentstables line that passes the item filter.
            if (!string.IsNullOrEmpty(data.Item))
            {
                queryPartial += "AND EXISTS ( SELECT 1 FROM tmpdocumentstables t " +
                    " WHERE t.SaleZoneAreaObjectId = x.Id AND " + itemFilter + " );";
            }

            // Item parameters are bound even when no item filter was appended. With data.Item
            // empty, this adds only @p_item0 set to the empty string.
            return ExecuteQuery(queryPartial, CreateParameters(data).Concat(CreateItemParameters(data.Item)).ToArray());
        }

        /// <summary>
        /// Lists closed consumption per card and series from seriesdiscounthistory joined to the
        /// documents it points to. Rows are filtered by the same bounds applied to close date,
        /// closing user, bar, series and card.
        /// </summary>
        public DataTable SelectCardAfterConsumption(SearchCardParameters data)
        {

            // Unlike the in-consumption search, the item filter is always part of the WHERE
            // clause. A single empty item matches any non-null ItemKeyId through LIKE '%'.
            string itemFilter = BuildSqlListItems(data.Item, "DocBodys.ItemKeyId");

            // When EntityKeyId is 0, Conta depends on whether the card's FCR documents still carry
            // a positive due value. Otherwise it depends on the customer's credits minus debits in
            // CheckingAccountCustomers; a zero balance, such as 50 credit against 50 debit, gives
            // text 44810, and anything else gives 44462. Consumed sums RetailPrice times Quantity
            // over every body line of a card and series group, so lines of 2 × 1.50 and 1 × 3.00
            // give 6.00.
            string query = @"
                        SELECT 
                            SerieDHistory.salezoneareaobjectid AS Card, 
                            DocHeaders.DocumentKeyId as document, 
                            (CASE 
                                WHEN DocHeaders.EntityKeyId = 0 
                                THEN (CASE 
                                        WHEN (SELECT IFNULL(SUM(duevalue), 0) AS balance 
                                              FROM documentsheaders 
                                              WHERE duevalue > 0 
                                              AND documentkeyid = 'FCR' 
                                              AND salezoneareaobjectid = SerieDHistory.salezoneareaobjectid) = 0 
                                        THEN '" + Language.Translate(44810) + @"' 
                                        ELSE '" + Language.Translate(44462) + @"' 
                                      END)
                                ELSE (CASE 
                                        WHEN (SELECT IFNULL(SUM(CASE 
                                                                    WHEN Type = 'C' 
                                                                    THEN ROUND((Total + 0.000000), 2) 
                                                                    WHEN Type = 'D' 
                                                                    THEN (-1) * ROUND((Total + 0.000000), 2) 
                                                                    ELSE 0.000000 
                                                                  END), 0) AS Balance 
                                              FROM CheckingAccountCustomers 
                                              WHERE CustomerKeyId = DocHeaders.EntityKeyId) = 0 
                                        THEN '" + Language.Translate(44810) + @"' 
                                        ELSE '" + Language.Translate(44462) + @"' 
                                      END) 
                              END) AS Conta, 
                            users.Id AS UserId, 
                            users.Name AS UserName, 
                            DocHeaders.CloseDate AS LoginDate, 
                            ROUND(SUM(DocBodys.RetailPrice * DocBodys.Quantity), 2) AS Consumed, 
                            CASE 
                                WHEN DocHeaders.SaleZoneAreaObjectId IN (SELECT KeyId FROM lockedcards) 
                                THEN '" + Language.Translate(33814) + @"' 
                                ELSE '" + Language.Translate(46880) + @"' 
                            END AS STATUS, 
                            SerieDHistory.name AS SerieName, 
                            SerieDHistory.documentguid AS Guid,
                            DocHeaders.EntityDescription AS Client
                        FROM 
                            seriesdiscounthistory SerieDHistory 
                        INNER JOIN 
                            documentsheaders AS DocHeaders ON DocHeaders.Guid = SerieDHistory.DocumentGuid 
                        JOIN 
                            users ON DocHeaders.CloseUserId = users.Id 
                        INNER JOIN 
                            documentsbodys AS DocBodys ON DocHeaders.Guid = DocBodys.DocumentGuid 
                        INNER JOIN 
                            xconfigterminals ON DocHeaders.Terminal = xconfigterminals.Id 
                        WHERE 
                            (CASE 
                                WHEN @p_initialBar != '' 
                                THEN xconfigterminals.DefaultBar >= @p_initialBar 
                                ELSE xconfigterminals.DefaultBar >= 0 
                             END) 
                        AND 
                            (CASE 
                                WHEN @p_finalBar != '' 
                                THEN xconfigterminals.DefaultBar <= @p_finalBar 
                                ELSE xconfigterminals.DefaultBar <= 9999 
                             END) 
                        AND 
                            (DocHeaders.CloseDate >= @p_initialTime  AND DocHeaders.CloseDate <= @p_finalTime)  
                        AND 
                            (CASE 
                                WHEN @p_initialUser != '' 
                                THEN DocHeaders.CloseUserId >= @p_initialUser 
                                ELSE DocHeaders.CloseUserId >= 0 
                             END) 
                        AND 
                            (CASE 
                                WHEN @p_finalUser != '' 
                                THEN DocHeaders.CloseUserId <= @p_finalUser 
                                ELSE DocHeaders.CloseUserId <= 9999 
                             END) 
                        AND 
                            (CASE 
                                WHEN @p_initialSerie != '' 
                                THEN SerieDHistory.serieid >= @p_initialSerie 
                                ELSE SerieDHistory.serieid >= 0 
                             END) 
                        AND 
                            (CASE 
                                WHEN @p_finalSerie != '' 
                                THEN SerieDHistory.serieid <= @p_finalSerie 
                                ELSE SerieDHistory.serieid <= 9999 
                             END) 
                        AND 
                            (CASE 
                                WHEN @p_initialCard != '' 
                                THEN SerieDHistory.salezoneareaobjectid >= @p_initialCard 
                                ELSE SerieDHistory.salezoneareaobjectid >= 0 
                             END) 
                        AND 
                            (CASE 
                                WHEN @p_finalCard != '' 
                                THEN SerieDHistory.salezoneareaobjectid <= @p_finalCard 
                                ELSE SerieDHistory.salezoneareaobjectid <= 9999 
                             END) 
                        AND 
                            " + itemFilter + @"
                        GROUP BY 
                            SerieDHistory.salezoneareaobjectid, SerieDHistory.serieid 
                        ORDER BY 
                            Card, UserName;";

            // Uses the same parameter set as the in-consumption search, so both queries rely on
            // the same @p_ names.
            return ExecuteQuery(query, CreateParameters(data).Concat(CreateItemParameters(data.Item)).ToArray());
        }

        private string BuildSqlListItems(string item, string columnName)
        {
            string itemFilter = "";
            // The branch is chosen from the semicolon split alone, the same test SplitItemValues
            // makes, so both agree on which case applies.
            string[] items = item.Split(';');

            if (items.Length == 1)
            {
                // columnName is written into the SQL as text, so it must be a column expression;
                // only the item values are bound.
                itemFilter = $"(case when @p_item0 !='' then {columnName} = @p_item0 ELSE {columnName} LIKE '%' END)";
            }
            else
            {
                string itemParameters = string.Join(",", SplitItemValues(item).Select((value, index) => "@p_item" + index));

                itemFilter = $"{columnName} in ({itemParameters})";
            }
            return itemFilter;
        }

        /// <summary>
        /// Returns the item lines for one card from closed documents linked through
        /// seriesdiscounthistory and from open tmpdocumentstables. Both are merged into one table
        /// with the closed lines first.
        /// </summary>
        public DataTable SelectCardResultItems(string saleZoneAreaObjectId, string item)
        {

            string itemFilterDocBodys = "";
            string itemFilterTmpDocumentsTables = "";
            string[] items = item.Split(';');

            // In the single-entry branch, the filters use @p_item, which holds the whole item
            // string, rather than @p_item0. Both are bound below, so either placeholder resolves.
            if (items.Length == 1)
            {
                itemFilterDocBodys = "(CASE WHEN @p_item != '' THEN DocBodys.ItemKeyId = @p_item ELSE DocBodys.ItemKeyId LIKE '%' END)";
                itemFilterTmpDocumentsTables = "(CASE WHEN @p_item != '' THEN ItemKeyId = @p_item ELSE ItemKeyId LIKE '%' END)";

            }
            else
            {
                // Several entries give an IN list of @p_item0, @p_item1 and so on, shared by both
                // filters.
                string itemParameters = string.Join(",", SplitItemValues(item).Select((value, index) => "@p_item" + index));

                itemFilterDocBodys = $"DocBodys.ItemKeyId IN ({itemParameters})";
                itemFilterTmpDocumentsTables = $"ItemKeyId IN ({itemParameters})";
            }


            #region Query

            // A body line belongs to the card when the history row for its document names that
            // card.
            var QueryCardIdB = @"
                    SELECT 
                        ROUND(DocBodys.Quantity, 2) AS Quantity,
                        DocBodys.ItemDescription,
                        ROUND(DocBodys.Total, 2) AS Total,
                        TIME(DocBodys.CreationDate) AS DATETIME,
                        users.Name AS UserName,
                        xconfigterminals.DefaultBar AS Bar
                    FROM 
                        documentsbodys DocBodys
                    INNER JOIN 
                        documentsheaders DocHeaders ON DocHeaders.Guid = DocBodys.DocumentGuid
                    INNER JOIN 
                        seriesdiscounthistory AS SerDisc ON SerDisc.DocumentGuid = DocBodys.DocumentGuid
                    INNER JOIN 
                        xconfigterminals ON DocHeaders.Terminal = xconfigterminals.Id
                    INNER JOIN 
                        users ON DocHeaders.CloseUserId = users.Id
                    WHERE 
                        SerDisc.salezoneareaobjectid = @p_saleZoneAreaObjectId
                    AND 
                        " + itemFilterDocBodys + ";";


            // Open lines are read straight from tmpdocumentstables by SaleZoneAreaObjectId, using
            // the creating user instead of the closing user.
            var QueryCardIdA = @"
                    SELECT 
                        ROUND(DocTmp.Quantity, 2) AS Quantity,
                        DocTmp.ItemDescription,
                        ROUND(DocTmp.Total, 2) AS Total,
                        TIME(DocTmp.CreationDate) AS DATETIME,
                        users.Name AS UserName,
                        xconfigterminals.DefaultBar AS Bar
                    FROM 
                        tmpdocumentstables DocTmp
                    INNER JOIN 
                        xconfigterminals ON DocTmp.Terminal = xconfigterminals.Id
                    INNER JOIN 
                        users ON DocTmp.CreationUserId = users.Id
                    WHERE 
                        SaleZoneAreaObjectId = @p_saleZoneAreaObjectId
                    AND 
                        " + itemFilterTmpDocumentsTables + ";";


            #endregion Query

            try
            {
                // One array serves both queries, so it carries @p_item and every @p_itemN even
                // when a query uses only some of them.
                IDbDataParameter[] parameters = new IDbDataParameter[] {
                _currentDb.CreateParameter("@p_saleZoneAreaObjectId", saleZoneAreaObjectId),
                _currentDb.CreateParameter("@p_item", item)
            }.Concat(CreateItemParameters(item)).ToArray();


                // Both queries return the same six column aliases, so MergeDataTables lines the
                // two results up by name without leaving empty columns.
                DataTable bodys = _currentDb.GetDataTable(QueryCardIdB, parameters);
                DataTable table = _currentDb.GetDataTable(QueryCardIdA, parameters);

                return MergeDataTables(bodys, table);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Always throws NotSupportedException; entities are loaded through Get and GetAll instead.
        /// </summary>
        public void Fill(SeriesDiscountBE Entity)
        {
            throw new System.NotSupportedException();
        }
    }
}
