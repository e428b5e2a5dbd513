/*
 * Reads and writes tax group rows in xconfigtaxesgroups through one DbUniversal held for the
 * instance's lifetime, mapping rows to XConfigTaxGroupBE. Get and GetAll read rows. Save sends new
 * entities to Insert and existing ones to Update, which deletes the row by Id and then inserts the
 * entity again. Insert checks CountGroup against a per-client limit, then updates the linked tax's
 * type and writes the row between StartTransaction and CommitTransaction. InitializeCountries and
 * InitializeTaxGroups seed reference tables with SQL chosen by database type, and errors are
 * logged before being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Data
{
    public class TaxGroupProvider : IEntityProvider<XConfigTaxGroupBE>, IEntityProvider<XConfigTaxGroupBE, string>
    {
        /// <summary>
        /// Every query, command and transaction in this instance goes through this context, and the
        /// nested providers created in Insert and Delete are handed the same object.
        /// </summary>
        private readonly DbUniversal _currentDb;
        
        /// <summary>
        /// Initializes with default values
        /// </summary>
        public TaxGroupProvider()
        {
            // The database is read once, here, so a later reassignment of Db.CurrentDatabase is
            // not picked up by this instance.
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Initializes by setting the database context
        /// </summary>
        /// <param name="context">The database context for this instance</param>
        public TaxGroupProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        #region IEntityProvider<XConfigTaxGroupBE> Members
        /// <summary>
        /// Returns null when no row matches. Null integer columns become 0 and a null TaxTypeKeyId
        /// stays null, so a stored 0 cannot be told apart from a missing value. Id is copied from
        /// the argument, not read from the row.
        /// </summary>
        public XConfigTaxGroupBE Get(int id)
        {
            const string query = @"
                                SELECT 
                                    TaxCodeId, TaxTypeKeyId, RegionId, TaxId, Id
                                FROM 
                                    xconfigtaxesgroups
                                WHERE 
                                    Id = @p_id;";

            try
            {
                var parameters = new[] { _currentDb.CreateParameter("@p_id", id) };
                DataRow rowGroup = _currentDb.GetDataRow(query, parameters);

                if (rowGroup == null)
                {
                    return null;
                }

                return new XConfigTaxGroupBE
                {
                    Id = id,
                    TaxCodeId = rowGroup.IsNull("TaxCodeId") ? 0 : Convert.ToInt32(rowGroup["TaxCodeId"]),
                    TaxTypeKeyId = rowGroup.IsNull("TaxTypeKeyId") ? null : rowGroup["TaxTypeKeyId"].ToString(),
                    RegionId = rowGroup.IsNull("RegionId") ? 0 : Convert.ToInt32(rowGroup["RegionId"]),
                    TaxId = rowGroup.IsNull("TaxId") ? 0 : Convert.ToInt32(rowGroup["TaxId"])
                };
            }
            catch (Exception ex)
            {
                // The exception is logged here and then thrown on to the caller, the same pattern
                // used by the other methods.
                Log.Write(ex);
                throw ex;
            }
        }

        public List<XConfigTaxGroupBE> GetAll()
        {
            return GetAll("");
        }

        /// <summary>
        /// The filter is appended verbatim after WHERE, so it must be a complete SQL condition such
        /// as "RegionId = 2". A null or empty filter returns every row.
        /// </summary>
        public List<XConfigTaxGroupBE> GetAll(string filter)
        {
            string query = @"select TaxCodeId, TaxTypeKeyId, RegionId, TaxId, Id from XConfigTaxesGroups";
            if (!string.IsNullOrEmpty(filter))
            {
                query += " where " + filter;
            }

            var result = new List<XConfigTaxGroupBE>();

            // A null table yields an empty list rather than null.
            DataTable dt = _currentDb.GetDataTable(query);

            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    // Unlike Get, there are no null checks here. A DBNull in TaxCodeId, RegionId,
                    // TaxId or Id makes Convert.ToInt32 throw, and a DBNull TaxTypeKeyId becomes
                    // an empty string.
                    result.Add(new XConfigTaxGroupBE
                                   {
                                       TaxCodeId = Convert.ToInt32(row["TaxCodeId"]),
                                       TaxTypeKeyId = row["TaxTypeKeyId"].ToString(),
                                       RegionId = Convert.ToInt32(row["RegionId"]),
                                       TaxId = Convert.ToInt32(row["TaxId"]),
                                       Id=Convert.ToInt32(row["Id"])
                                   });
                }
            }

            return result;
        }

        /// <summary>
        /// Only taxGroup.Id is used to find the group row, after
        /// ExtendableObjectDataProvider.Delete has been called for the entity. The method returns
        /// true when both steps finish; otherwise the exception propagates.
        /// </summary>
        public bool Delete(XConfigTaxGroupBE taxGroup)
        {
            const string query = @"DELETE FROM xconfigtaxesgroups WHERE Id = @p_id;";
            try
            {
                new Providers.ExtendableObjectDataProvider<XConfigTaxGroupBE>(_currentDb).Delete(taxGroup);
                var parameters = new[]
                                     {
                                         _currentDb.CreateParameter("@p_id", taxGroup.Id)
                                     };
                _currentDb.ExecuteCommand(query, parameters);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        #endregion

        /// <summary>
        /// isNew picks the path. True runs Insert, which enforces the per-client limit on
        /// duplicates, and false runs Update, which replaces the existing row.
        /// </summary>
        public bool Save(XConfigTaxGroupBE Entity, bool isNew)
        {
            try
            {

                if (isNew)
                {
                    Insert(Entity);
                }
                else
                {
                    Update(Entity);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// The INSERT lists no Id column, so taxGroup.Id is never written by this statement.
        /// </summary>
        private void Insert(XConfigTaxGroupBE taxGroup)
        {
            var parameters = new[]
                                 {
                                     _currentDb.CreateParameter("@p_taxCodeId", taxGroup.TaxCodeId),
                                     _currentDb.CreateParameter("@p_taxTypeKeyId", taxGroup.TaxTypeKeyId),
                                     _currentDb.CreateParameter("@p_regionId", taxGroup.RegionId),
                                     _currentDb.CreateParameter("@p_taxId", taxGroup.TaxId)
                                 };
            const string query =
                @"insert into xconfigtaxesgroups
					          (
					TaxCodeId, TaxTypeKeyId, RegionId, TaxId
					          )
					          values
					          (
					@p_taxCodeId, @p_taxTypeKeyId, @p_regionId, @p_taxId
					          )";

            try
            {
                // Existing rows with the same tax code and region are counted before any
                // transaction starts. When SolroMex.ClientCountryCode is 34, up to two such rows
                // may exist; otherwise only one may. For example, with one existing row, a client
                // whose code is 34 may insert a second, while any other client gets the translated
                // error.
                var count = CountGroup(taxGroup.TaxCodeId, taxGroup.RegionId);
                if (SolroMex.ClientCountryCode == 34)
                {
                    if (count >= 2)
                    {
                        throw new Exception(Language.Translate(36866));
                    }
                }
                else
                {
                    if (count >= 1)
                    {
                        throw new Exception(Language.Translate(36866));
                    }
                }

                // The tax update, the extension save and the group insert are wrapped between
                // StartTransaction and CommitTransaction, and the catch block rolls back if any of
                // them throws.
                _currentDb.StartTransaction();
                var taxProvider = new TaxProvider(_currentDb);
                // The group's tax type is copied onto the referenced tax record, so that tax's
                // TaxType follows the group saved last.
                var ent = taxProvider.Get(taxGroup.TaxId);
                ent.TaxType = taxGroup.TaxTypeKeyId;
                taxProvider.InsertOrUpdate(ent);
                // The extension data is saved only on MySQL; the other database type skips this
                // step.
                if (_currentDb.DbType == DatabaseType.MySQL)
                    new Providers.ExtendableObjectDataProvider<XConfigTaxGroupBE>(_currentDb).Save(taxGroup, false);

                _currentDb.ExecuteCommand(query, parameters);
                _currentDb.CommitTransaction();
            }
            catch (Exception ex)
            {
                _currentDb.RollbackTransaction();
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// The row is replaced by deleting it by Id and inserting the entity again. Because the old
        /// row is deleted first, the count in Insert no longer includes it, so re-saving an
        /// unchanged group does not count against itself.
        /// </summary>
        private void Update(XConfigTaxGroupBE taxGroup)
        {
            try
            {
                _currentDb.StartTransaction();
                if (!Delete(taxGroup))
                    throw new InvalidOperationException(Language.Translate(46081));
                Insert(taxGroup);
                _currentDb.CommitTransaction();
            }
            catch (Exception ex)
            {
                _currentDb.RollbackTransaction();
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Copies each distinct TaxCodeKeyId and TaxTypeKeyId pair in XConfigTaxesGroups that has
        /// no matching row in XConfigTaxesLinks, adding the pairs in order of the smallest TaxId in
        /// each. InitializeTaxGroups calls it after seeding.
        /// </summary>
        [Obsolete("Not used anymore but needed for database creation")]
        void XConfigTaxGroupMakeLinks()
        {
            _currentDb.ExecuteCommand(@"
				insert into XConfigTaxesLinks (TaxCodeKeyId, TaxTypeKeyId)    
				select
				    XConfigTaxesGroups.TaxCodeKeyId,
				    XConfigTaxesGroups.TaxTypeKeyId
				    from XConfigTaxesGroups
				    left join XConfigTaxesLinks on
				        XConfigTaxesGroups.TaxCodeKeyId = XConfigTaxesLinks.TaxCodeKeyId and
				        XConfigTaxesGroups.TaxTypeKeyId = XConfigTaxesLinks.TaxTypeKeyId 
				    where
				        XConfigTaxesLinks.Id is null
				    group by
				        XConfigTaxesGroups.TaxCodeKeyId, XConfigTaxesGroups.TaxTypeKeyId
					order by
						min(XConfigTaxesGroups.TaxId)
				;");
        }

        /// <summary>
        /// count(*) without GROUP BY always yields exactly one row, so Rows[0][0] is read directly
        /// and converted through its string form. Insert relies on this number for its limit.
        /// </summary>
        public int CountGroup(int taxCodeId, int taxRegionId)
        {
            const string query = @"
				select 
					ifnull(count(*),0) as cont 
					from xconfigtaxesgroups
				where
					taxcodeid = @p_taxCodeId and
					regionid = @p_taxRegionId;
			";
            var parameters = new[] {_currentDb.CreateParameter("@p_taxCodeId", taxCodeId),_currentDb.CreateParameter("@p_taxRegionId", taxRegionId)};
            try
            {
                return Convert.ToInt32(_currentDb.GetDataTable(query, parameters).Rows[0][0].ToString());
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Seeds XConfigCountries with fixed rows using each database type's ignore form of insert,
        /// so rows whose key already exists are skipped and the method can run repeatedly.
        /// </summary>
        public void InitializeCountries()
        {
            _currentDb.ExecuteCommand(_currentDb.DbType == DatabaseType.MySQL
                ? @"
                insert ignore into XConfigCountries(Id,KeyId,ShortDescription,Description) values (33,'FR','FR_FR','France');
                insert ignore into XConfigCountries(Id,KeyId,ShortDescription,Description) values (34,'ES','ES_ES','España');
                insert ignore into XConfigCountries(Id,KeyId,ShortDescription,Description) values (39,'IT','IT_IT','Italia');
                insert ignore into XConfigCountries(Id,KeyId,ShortDescription,Description) values (44,'UK','EN_UK','United Kingdom');
                insert ignore into XConfigCountries(Id,KeyId,ShortDescription,Description) values (55,'BR','PT_BR','Brasil');
                insert ignore into XConfigCountries(Id,KeyId,ShortDescription,Description) values (258,'MZ','MZ_MZ','Moçambique');
                insert ignore into XConfigCountries(Id,KeyId,ShortDescription,Description) values (351,'PT','PT_PT','Portugal');
                insert ignore into XConfigCountries(Id,KeyId,ShortDescription,Description) values (244,'AO','PT_AO','Angola');
                "
                : @"
                insert or ignore into XConfigCountries(Id,KeyId,ShortDescription,Description) values (33,'FR','FR_FR','France');                
                insert or ignore into XConfigCountries(Id,KeyId,ShortDescription,Description) values (34,'ES','ES_ES','España');
                insert or ignore into XConfigCountries(Id,KeyId,ShortDescription,Description) values (39,'IT','IT_IT','Italia');
                insert or ignore into XConfigCountries(Id,KeyId,ShortDescription,Description) values (44,'UK','EN_UK','United Kingdom');
                insert or ignore into XConfigCountries(Id,KeyId,ShortDescription,Description) values (55,'BR','PT_BR','Brasil');
                insert or ignore into XConfigCountries(Id,KeyId,ShortDescription,Description) values (258,'MZ','MZ_MZ','Moçambique');
                insert or ignore into XConfigCountries(Id,KeyId,ShortDescription,Description) values (351,'PT','PT_PT','Portugal');
                insert or ignore into XConfigCountries(Id,KeyId,ShortDescription,Description) values (244,'AO','PT_AO','Angola');
                "
            );
        }

        /// <summary>
        /// Builds one tax code and one group from each XConfigTaxes row. The key is the upper-cased
        /// first three characters of the description followed by the tax Id, so a tax with Id 7 and
        /// description "Reduced" gets the key "RED7". Every group gets the given tax type and
        /// region, and the code's TaxCode falls back to that short key when TaxCode is null.
        /// </summary>
        public void InitializeTaxGroups(string taxTypeKeyId, int regionId)
        {
            var queryMsSql =
                @"
                insert or ignore into XConfigTaxesCodes
                select    
                    (ShortKey || Id) as TaxCodeKeyId,
                    '<<TAXTYPE>>' as TaxTypeKeyId,
                    Description,
                    ifnull(TaxCode,ShortKey) as TaxCode
                    from
                    (
                        select
                            Id,
                            upper(substr(Description,1,3)) as ShortKey,
                            Description,
                            TaxCode
                            from XConfigTaxes
                    ) as TabX;

                insert or ignore into XConfigTaxesGroups
                select    
                    (ShortKey || Id) as TaxCodeKeyId,
                    '<<TAXTYPE>>' as TaxTypeKeyId,
                    <<REGIONID>> as RegionId,
                    Id as TaxId
                    from
                    (
                        select
                            Id,
                            upper(substr(Description,1,3)) as ShortKey,
                            Description,
                            TaxCode
                            from XConfigTaxes
                    ) as TabX;
                ";
            var queryMsySql =
                @"
                insert ignore into XConfigTaxesCodes (KeyId, TypeKeyId, Description, TaxCode)
                select
                    concat(ShortKey,Id) as KeyId,
                    '<<TAXTYPE>>' as TypeKeyId,
                    Description,
                    ifnull(TaxCode,ShortKey) as TaxCode
                    from
                    (
                        select
                            Id,
                            ucase(substr(Description,1,3)) as ShortKey,
                            Description,
                            TaxCode
                            from XConfigTaxes
                    ) as TabX;

                insert ignore into XConfigTaxesGroups (TaxCodeKeyId, TaxTypeKeyId, RegionId, TaxId)
                select
                    concat(ShortKey,Id) as TaxCodeKeyId,
                    '<<TAXTYPE>>' as TaxTypeKeyId,
                    <<REGIONID>> as RegionId,
                    Id as TaxId
                    from
                    (
                        select
                            Id,
                            ucase(substr(Description,1,3)) as ShortKey,
                            Description,
                            TaxCode
                            from XConfigTaxes
                    ) as TabX;
                ";
            // From here on the variable holds whichever dialect matches the current database type.
            queryMsySql = _currentDb.DbType == DatabaseType.MySQL ? queryMsySql : queryMsSql;

            // The tax type is spliced into a quoted SQL literal, so single quotes are doubled; for
            // example a'b becomes a''b. On MySQL, backslashes are doubled as well. Null becomes an
            // empty string, and regionId needs no escaping because it is an int.
            var safeTaxType = (taxTypeKeyId ?? string.Empty).Replace("'", "''");
            if (_currentDb.DbType == DatabaseType.MySQL)
                safeTaxType = safeTaxType.Replace("\\", "\\\\");

            queryMsySql = queryMsySql.Replace("<<TAXTYPE>>", safeTaxType);
            queryMsySql = queryMsySql.Replace("<<REGIONID>>", regionId.ToString());
            try
            {
                _currentDb.ExecuteCommand(queryMsySql);

                // Links are built only after the groups exist, because the link statement reads
                // its pairs from XConfigTaxesGroups.
                XConfigTaxGroupMakeLinks();
            }
            catch (Exception ex)
            {
                // The final SQL text is logged alongside the exception, which shows the
                // substituted tax type and region when a statement fails.
                Log.Write(queryMsySql);
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Parses the key as an integer and defers to Get(int). A null or non-numeric key returns
        /// null instead of throwing.
        /// </summary>
        public XConfigTaxGroupBE Get(string id)
        {
            int number;
            return int.TryParse(id, out number) ? Get(number) : null;
        }

        /// <summary>
        /// This interface member is not implemented by this provider, and every call throws
        /// NotSupportedException.
        /// </summary>
        public void Fill(XConfigTaxGroupBE Entity)
        {
            throw new System.NotSupportedException();
        }
    }
}
