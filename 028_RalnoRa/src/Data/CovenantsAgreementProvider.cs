/*
 * Loads and saves covenant agreements that are kept across three tables. A template row lives in
 * CovenantsAgreement, per-customer assignment rows in CustomerCovenantAgreements point at a
 * template through CovenantId, and item lines in CovenantAgreementItems are keyed by the
 * template's Id. Each read combines template and assignment columns into one CovenantsAgreement
 * object, then loads its items with a further query per row and, on SQL Server only, fills
 * extension data. A global template is shared by many assignment rows, while a non-global one is
 * written together with its single assignment. Most public methods log an exception and return
 * null or false, but GetAssignedCount, FillCovenantsAgreement and the two process-date updates
 * have no handler of their own.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using System.Data;
using RalnoRa.Utils;
using RalnoRa.Data.Providers;
using System.Data.Common;

namespace RalnoRa.Data
{
    /// <summary>
    /// The only state is the database handle, so instances are independent of each other; the
    /// constructor that takes a DbUniversal lets the same mapping run against a database other than
    /// the application-wide one.
    /// </summary>
    public class CovenantsAgreementProvider: IEntityProvider<CovenantsAgreement>
    {
        /// <summary>
        /// Used by every query and command here and handed to each ExtendableObjectDataProvider
        /// this class creates; set once by a constructor and never reassigned.
        /// </summary>
        private DbUniversal _currentDb;

        /// <summary>
        /// Binds to whatever Db.CurrentDatabase returns at construction time; a later change to
        /// that property does not reach an existing instance.
        /// </summary>
        public CovenantsAgreementProvider()
        {
            this._currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// The context is stored as given; a null one only fails when a method first calls into it,
        /// and most methods then log the error and return null or false.
        /// </summary>
        public CovenantsAgreementProvider(DbUniversal context)
        {
            this._currentDb = context;
        }

        public CovenantsAgreement Get(string KeyId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Passes no customer bounds and the current time; the overload keeps only the date part,
        /// so NextDate and FinalDate are compared against today at midnight.
        /// </summary>
        public List<CovenantsAgreement> GetAll()
        {
            return GetAll(null, null, DateTime.Now);
        }

        /// <summary>
        /// Returns the assignments due on processDate, each merged with its template. NextDate must
        /// be on or before the date, FinalDate must be on or after it or empty, and neither the
        /// assignment nor the customer entity may be inactive. A null or empty customerInitial or
        /// customerFinal leaves that side of the customer range open. Any exception, including a
        /// bad value in a single row, is logged and gives null instead of a partial list.
        /// </summary>
        public List<CovenantsAgreement> GetAll(string customerInitial, string customerFinal, DateTime processDate)
        {
            try
            {
                DataTable dt;

                // All three parameters are built whatever the bounds are; the conditions appended
                // below refer to the customer ones only when those bounds are set.
                DbParameter[] parameters = new DbParameter[3];
                parameters[0] = _currentDb.CreateParameter("@p_customerInitial", customerInitial);
                parameters[1] = _currentDb.CreateParameter("@p_customerFinal", customerFinal);
                // Only the date part is sent, so a processDate in the afternoon still compares as
                // midnight of that day.
                parameters[2] = _currentDb.CreateParameter("@p_processDate", processDate.Date);

                // SELECT * merges three tables, so columns with the same name in CA, CCA and ENT
                // collide. That is why the assignment Id and the assignment's PaymentMode and
                // IgnoreCustomerDiscount get explicit aliases. Unaliased shared names such as
                // Name, Description or Inactive are read below by whichever column the data table
                // resolves first.
                string sql = @"SELECT *, CCA.Id as CustomerCovenantId, CCA.PaymentMode as CCAPaymentMode, CCA.IgnoreCustomerDiscount as CCAIgnoreCustomerDiscount 
                                          FROM CovenantsAgreement AS CA 
                                            INNER JOIN CustomerCovenantAgreements AS CCA ON CA.ID = CCA.CovenantId
                                            INNER JOIN Entities AS ENT ON CCA.EntityKeyId = ENT.KeyId
                                         WHERE 
                                            CCA.NextDate <= @p_processDate AND 
                                            (CCA.FinalDate >= @p_processDate or CCA.FinalDate is null) AND 
                                            CCA.Inactive = 0 AND 
                                            ENT.Inactive = 0";

                // Bounds become extra AND conditions. When SortCustomerKeyIdAsNumber is set, both
                // sides are left-padded with zeros to 20 characters so that digit-only keys
                // compare in numeric order. With bounds 5 and 12, the padded form keeps keys 5
                // through 12, while a plain string comparison ranks 5 after 12, so no key lies
                // between them.
                if (!string.IsNullOrEmpty(customerInitial))
                {
                    if (GlobalVars.GlobalXConfigBE.SortConfiguration.SortCustomerKeyIdAsNumber)
                    {
                        sql += " AND LPAD(CCA.EntityKeyId,20,0) >= LPAD(@p_customerInitial,20,0)";
                    }
                    else
                    {
                        sql += " AND CCA.EntityKeyId >= @p_customerInitial";
                    }

                }
                // The upper bound mirrors the lower one and is inclusive, so a key equal to
                // customerFinal is returned.
                if (!string.IsNullOrEmpty(customerFinal))
                {
                    if (GlobalVars.GlobalXConfigBE.SortConfiguration.SortCustomerKeyIdAsNumber)
                    {
                        sql += " AND LPAD(CCA.EntityKeyId,20,0) <= LPAD(@p_customerFinal,20,0) ";
                    }
                    else
                    {
                        sql += " AND CCA.EntityKeyId <= @p_customerFinal ";
                    }
                }

                // The result has one row per assignment, so a template assigned to several
                // customers yields several objects that share the same Id.
                dt = _currentDb.GetDataTable(sql, parameters);

                List<CovenantsAgreement> list = new List<CovenantsAgreement>();

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];

                    CovenantsAgreement item = new CovenantsAgreement();

                    Guid covenantId;
                    // The template Id is read from the assignment's CovenantId column, which the
                    // join makes equal to CA.ID; text that does not parse as a Guid leaves Id
                    // unset.
                    if (Guid.TryParse(dr["CovenantId"].ToString(), out covenantId))
                    {
                        item.Id = covenantId;
                    }
                    Guid customerCovenantId;
                    // CustomerCovenantId is the alias for the assignment row's own Id, which later
                    // updates and deletes of this assignment use as their key.
                    if (Guid.TryParse(dr["CustomerCovenantId"].ToString(), out customerCovenantId))
                    {
                        item.CustomerCovenantAgreementId = customerCovenantId;
                    }
                    if (!dr.IsNull("Name")) item.Name = dr["Name"].ToString();
                    if (!dr.IsNull("Description")) item.Description = dr["Description"].ToString();
                    // Numeric columns go through ToString and Convert.ToInt32, so a value that is
                    // not an integer string throws and turns the whole call into null.
                    if (!dr.IsNull("DocumentSerie")) item.DocumentSerie = Convert.ToInt32(dr["DocumentSerie"].ToString());
                    if (!dr.IsNull("DocumentType")) item.DocumentType = Convert.ToInt32(dr["DocumentType"].ToString());
                    if (!dr.IsNull("DocumentTypeToConvert")) item.DocumentTypeToConvert = Convert.ToInt32(dr["DocumentTypeToConvert"].ToString());
                    if (!dr.IsNull("PeriodicityType")) item.PeriodicityType = Convert.ToInt32(dr["PeriodicityType"].ToString());
                    if (!dr.IsNull("PeriodicityValue")) item.PeriodicityValue = Convert.ToInt32(dr["PeriodicityValue"].ToString());
                    // PaymentMode is read first from the unaliased column and then overwritten by
                    // CCAPaymentMode when that is not null, so the assignment's value wins and the
                    // other only serves as a fallback.
                    if (!dr.IsNull("PaymentMode")) item.PaymentMode = Convert.ToInt32(dr["PaymentMode"].ToString());
                    if (!dr.IsNull("CCAPaymentMode")) item.PaymentMode = Convert.ToInt32(dr["CCAPaymentMode"].ToString());
                    // Dates are parsed back from their string form with Convert.ToDateTime, which
                    // uses the current culture.
                    if (!dr.IsNull("InicialDate")) item.InitialDate = Convert.ToDateTime(dr["InicialDate"].ToString());
                    if (!dr.IsNull("FinalDate")) item.FinalDate = Convert.ToDateTime(dr["FinalDate"].ToString());
                    if (!dr.IsNull("NextDate")) item.NextDate = Convert.ToDateTime(dr["NextDate"].ToString());
                    if (!dr.IsNull("IsGlobal")) item.IsGlobal = Convert.ToBoolean(dr["IsGlobal"]);
                    if (!dr.IsNull("EntityKeyId")) item.EntityKeyId = dr["EntityKeyId"].ToString();
                    if (!dr.IsNull("AddressId")) item.Address = Convert.ToInt32(dr["AddressId"].ToString());
                    if (!dr.IsNull("PriceType")) item.PriceType = (CovenantAgreementPrices)Convert.ToInt32(dr["PriceType"].ToString());
                    if (!dr.IsNull("WithTax")) item.WithTax = Convert.ToBoolean(dr["WithTax"]);
                    if (!dr.IsNull("LastProcessDate")) item.LastProcessDate = Convert.ToDateTime(dr["LastProcessDate"].ToString());
                    if (!dr.IsNull("DescriptionInDocument")) item.DescriptionInDocument = Convert.ToBoolean(dr["DescriptionInDocument"]);
                    // Only the assignment's IgnoreCustomerDiscount is read, through its alias; a
                    // null there leaves the property at its default whatever the template holds.
                    if (!dr.IsNull("CCAIgnoreCustomerDiscount")) item.IgnoreCustomerDiscount = Convert.ToBoolean(dr["CCAIgnoreCustomerDiscount"]);
                    if (!dr.IsNull("IssueDirectDebit")) item.IssueDirectDebit = Convert.ToBoolean(dr["IssueDirectDebit"]);
                    if (!dr.IsNull("DebitDirectAccount")) item.DebitDirectAccount = dr["DebitDirectAccount"].ToString();
                    if (!dr.IsNull("Inactive")) item.Inactive = Convert.ToBoolean(dr["Inactive"]);
                    if (!dr.IsNull("ExtraReference")) item.ExtraReference = dr["ExtraReference"].ToString();
                    if (!dr.IsNull("ExtraReference2")) item.ExtraReference2 = dr["ExtraReference2"].ToString();
                  

                    // Items are fetched with one extra query per row, keyed by the template Id, so
                    // each assignment of the same template gets its own list with the same lines.
                    // A failed item query leaves ItemList null rather than failing the row.
                    item.ItemList = GetAllCovenantsAgreementItems(item.Id);
                    // Fill receives the item by ref, so the object added to the list is whatever
                    // Fill leaves in the variable; on other engines the extension fields are not
                    // loaded.
                    if (_currentDb.DbType == DbTypes.SQLServer) new ExtendableObjectDataProvider<CovenantsAgreement>(_currentDb).Fill(ref item);
                    
                    list.Add(item);
                }

               return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Uses the same mapping as the dated GetAll but applies no date window and no customer
        /// range. It returns every assignment that is not inactive and whose customer entity is not
        /// inactive, whatever its NextDate or FinalDate. Errors are logged and give null.
        /// </summary>
        public List<CovenantsAgreement> GetAllCostumerCovenantsAgreement()
        {
            try
            {
                DataTable dt;

                // The select list matches GetAll's and the row mapping below is a copy of that
                // one, so a column change has to be made in both places.
                string sql = @"SELECT *, CCA.Id as CustomerCovenantId, CCA.PaymentMode as CCAPaymentMode, CCA.IgnoreCustomerDiscount as CCAIgnoreCustomerDiscount 
                                          FROM CovenantsAgreement AS CA 
                                            INNER JOIN CustomerCovenantAgreements AS CCA ON CA.ID = CCA.CovenantId
                                            INNER JOIN Entities AS ENT ON CCA.EntityKeyId = ENT.KeyId
                                         WHERE 
                                            CCA.Inactive = 0 AND 
                                            ENT.Inactive = 0";

                dt = _currentDb.GetDataTable(sql);

                List<CovenantsAgreement> list = new List<CovenantsAgreement>();

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];

                    CovenantsAgreement item = new CovenantsAgreement();

                    Guid covenantId;
                    if (Guid.TryParse(dr["CovenantId"].ToString(), out covenantId))
                    {
                        item.Id = covenantId;
                    }
                    Guid customerCovenantId;
                    if (Guid.TryParse(dr["CustomerCovenantId"].ToString(), out customerCovenantId))
                    {
                        item.CustomerCovenantAgreementId = customerCovenantId;
                    }
                    if (!dr.IsNull("Name")) item.Name = dr["Name"].ToString();
                    if (!dr.IsNull("Description")) item.Description = dr["Description"].ToString();
                    if (!dr.IsNull("DocumentSerie")) item.DocumentSerie = Convert.ToInt32(dr["DocumentSerie"].ToString());
                    if (!dr.IsNull("DocumentType")) item.DocumentType = Convert.ToInt32(dr["DocumentType"].ToString());
                    if (!dr.IsNull("DocumentTypeToConvert")) item.DocumentTypeToConvert = Convert.ToInt32(dr["DocumentTypeToConvert"].ToString());
                    if (!dr.IsNull("PeriodicityType")) item.PeriodicityType = Convert.ToInt32(dr["PeriodicityType"].ToString());
                    if (!dr.IsNull("PeriodicityValue")) item.PeriodicityValue = Convert.ToInt32(dr["PeriodicityValue"].ToString());
                    if (!dr.IsNull("PaymentMode")) item.PaymentMode = Convert.ToInt32(dr["PaymentMode"].ToString());
                    if (!dr.IsNull("CCAPaymentMode")) item.PaymentMode = Convert.ToInt32(dr["CCAPaymentMode"].ToString());
                    if (!dr.IsNull("InicialDate")) item.InitialDate = Convert.ToDateTime(dr["InicialDate"].ToString());
                    if (!dr.IsNull("FinalDate")) item.FinalDate = Convert.ToDateTime(dr["FinalDate"].ToString());
                    if (!dr.IsNull("NextDate")) item.NextDate = Convert.ToDateTime(dr["NextDate"].ToString());
                    if (!dr.IsNull("IsGlobal")) item.IsGlobal = Convert.ToBoolean(dr["IsGlobal"]);
                    if (!dr.IsNull("EntityKeyId")) item.EntityKeyId = dr["EntityKeyId"].ToString();
                    if (!dr.IsNull("AddressId")) item.Address = Convert.ToInt32(dr["AddressId"].ToString());
                    if (!dr.IsNull("PriceType")) item.PriceType = (CovenantAgreementPrices)Convert.ToInt32(dr["PriceType"].ToString());
                    if (!dr.IsNull("WithTax")) item.WithTax = Convert.ToBoolean(dr["WithTax"]);
                    if (!dr.IsNull("LastProcessDate")) item.LastProcessDate = Convert.ToDateTime(dr["LastProcessDate"].ToString());
                    if (!dr.IsNull("DescriptionInDocument")) item.DescriptionInDocument = Convert.ToBoolean(dr["DescriptionInDocument"]);
                    if (!dr.IsNull("CCAIgnoreCustomerDiscount")) item.IgnoreCustomerDiscount = Convert.ToBoolean(dr["CCAIgnoreCustomerDiscount"]);
                    if (!dr.IsNull("IssueDirectDebit")) item.IssueDirectDebit = Convert.ToBoolean(dr["IssueDirectDebit"]);
                    if (!dr.IsNull("DebitDirectAccount")) item.DebitDirectAccount = dr["DebitDirectAccount"].ToString();
                    if (!dr.IsNull("Inactive")) item.Inactive = Convert.ToBoolean(dr["Inactive"]);
                    if (!dr.IsNull("ExtraReference")) item.ExtraReference = dr["ExtraReference"].ToString();
                    if (!dr.IsNull("ExtraReference2")) item.ExtraReference2 = dr["ExtraReference2"].ToString();
                    

                    // As in GetAll, each row costs one more item query, so a large result means as
                    // many extra round trips.
                    item.ItemList = GetAllCovenantsAgreementItems(item.Id);
                    if (_currentDb.DbType == DbTypes.SQLServer) new ExtendableObjectDataProvider<CovenantsAgreement>(_currentDb).Fill(ref item);
                    
                    list.Add(item);
                }

                return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns every assignment of one customer, including inactive ones and those outside any
        /// date window, each built by FillCovenantsAgreement. Returns an empty list when the
        /// customer has none and null on error.
        /// </summary>
        public List<CovenantsAgreement> GetCustomerCovenantAgreements(string customerKeyId)
        {
            try
            {
                List<CovenantsAgreement> agreements = new List<CovenantsAgreement>();

                DbParameter[] parameters = new DbParameter[1];

                // The LEFT join keeps an assignment even when its template row is missing; the
                // template columns are then null, Id fails to parse and template fields keep their
                // defaults. The assignment columns carry the exact aliases FillCovenantsAgreement
                // reads, so an alias changed here must be changed there too.
                string sqlCustomerCovenants = @"SELECT    ca.*,    cca.Id AS customerCAId,    cca.CovenantId,    cca.EntityKeyId,    cca.InicialDate as cca_InitialDate,    cca.FinalDate as cca_FinalDate,    cca.NextDate,    cca.LastProcessDate,    cca.AddressId,    cca.PaymentMode AS CCAPaymentMode,    cca.IgnoreCustomerDiscount AS CCIgnoreCustomerDiscount,    cca.IssueDirectDebit AS CCAIssueDirectDebit,    cca.DebitDirectAccount AS CCADebitDirectAccount,    cca.Inactive AS CCAInactive,    cca.ExtraReference AS CCAExtraReference,    cca.ExtraReference2 AS CCAExtraReference2 FROM    customercovenantagreements as cca        LEFT join    covenantsagreement as ca ON cca.CovenantId = ca.id where    cca.EntityKeyId = @p_entityKeyId;";

                parameters[0] = _currentDb.CreateParameter("@p_entityKeyId", customerKeyId);

                // There is no join to Entities and no Inactive filter, so a customer key without
                // an entity row still returns its assignments.
                DataTable customerCovenants = _currentDb.GetDataTable(sqlCustomerCovenants, parameters);
                
                for (int i = 0; i < customerCovenants.Rows.Count; i++)
                {
                    DataRow dr = customerCovenants.Rows[i];

                    CovenantsAgreement agreement = FillCovenantsAgreement(dr);

                    agreements.Add(agreement);
                }

                return agreements;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Finds one assignment of a customer by template name and maps it with
        /// FillCovenantsAgreement, which turns a null row into null. Errors are logged and also
        /// give null, so null alone does not tell a missing match from a failure.
        /// </summary>
        public CovenantsAgreement GetCostumerCovenantsAgreement(string entityKeyId, string name)
        {
            try
            {
                CovenantsAgreement item = null;

                DbParameter[] parameters = new DbParameter[2];
                parameters[0] = _currentDb.CreateParameter("@p_entityKeyId", entityKeyId);
                parameters[1] = _currentDb.CreateParameter("@p_name", name);

                // The select list is the same as in GetCustomerCovenantAgreements, with a match on
                // Name added, so both methods feed FillCovenantsAgreement the column names it
                // expects.
                string sql = @"SELECT 
                                  ca.*, 
                                  cca.Id AS customerCAId, 
                                  cca.CovenantId, 
                                  cca.EntityKeyId, 
                                  cca.InicialDate as cca_InitialDate, 
                                  cca.FinalDate as cca_FinalDate, 
                                  cca.NextDate, 
                                  cca.LastProcessDate, 
                                  cca.AddressId, 
                                  cca.PaymentMode AS CCAPaymentMode, 
                                  cca.IgnoreCustomerDiscount AS CCIgnoreCustomerDiscount, 
                                  cca.IssueDirectDebit AS CCAIssueDirectDebit, 
                                  cca.DebitDirectAccount AS CCADebitDirectAccount, 
                                  cca.Inactive AS CCAInactive, 
                                  cca.ExtraReference AS CCAExtraReference, 
                                  cca.ExtraReference2 AS CCAExtraReference2 
                               FROM 
                                  customercovenantagreements as cca 
                                      LEFT join 
                                  covenantsagreement as ca ON cca.CovenantId = ca.id 
                               where 
                                  cca.EntityKeyId = @p_entityKeyId AND Name = @p_name;";

                // GetDataRow yields a single row, so when several assignments of this customer
                // match the name, only one of them is returned.
                DataRow dr = _currentDb.GetDataRow(sql, parameters);

                item = FillCovenantsAgreement(dr);

                return item;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Maps one row shaped like the select lists of GetCustomerCovenantAgreements and
        /// GetCostumerCovenantsAgreement: template fields come from the ca columns and assignment
        /// fields from the aliased cca columns. Reading a column the row lacks throws, so a row
        /// from GetAll's query, which has no customerCAId, cannot be passed here. A null row
        /// returns null. There is no try block, so parse errors reach the caller.
        /// </summary>
        public CovenantsAgreement FillCovenantsAgreement(DataRow dr)
        {
            if (dr != null)
            {
                CovenantsAgreement item = new CovenantsAgreement();

                Guid covenantId;
                // Because the assignment's Id is aliased to customerCAId, the column named Id can
                // only be the template's own Id.
                if (Guid.TryParse(dr["Id"].ToString(), out covenantId))
                {
                    item.Id = covenantId;
                }
                Guid customerCovenantId;
                if (Guid.TryParse(dr["customerCAId"].ToString(), out customerCovenantId))
                {
                    item.CustomerCovenantAgreementId = customerCovenantId;
                }
                // Template-level fields; PaymentMode, IgnoreCustomerDiscount, the dates, Inactive
                // and the references are not taken from template columns here.
                if (!dr.IsNull("Name")) item.Name = dr["Name"].ToString();
                if (!dr.IsNull("Description")) item.Description = dr["Description"].ToString();
                if (!dr.IsNull("DocumentSerie")) item.DocumentSerie = Convert.ToInt32(dr["DocumentSerie"].ToString());
                if (!dr.IsNull("DocumentType")) item.DocumentType = Convert.ToInt32(dr["DocumentType"].ToString());
                if (!dr.IsNull("DocumentTypeToConvert")) item.DocumentTypeToConvert = Convert.ToInt32(dr["DocumentTypeToConvert"].ToString());
                if (!dr.IsNull("PeriodicityType")) item.PeriodicityType = Convert.ToInt32(dr["PeriodicityType"].ToString());
                if (!dr.IsNull("PeriodicityValue")) item.PeriodicityValue = Convert.ToInt32(dr["PeriodicityValue"].ToString());
                if (!dr.IsNull("IsGlobal")) item.IsGlobal = Convert.ToBoolean(dr["IsGlobal"]);
                if (!dr.IsNull("EntityKeyId")) item.EntityKeyId = dr["EntityKeyId"].ToString();
                if (!dr.IsNull("PriceType")) item.PriceType = (CovenantAgreementPrices)Convert.ToInt32(dr["PriceType"].ToString());
                if (!dr.IsNull("WithTax")) item.WithTax = Convert.ToBoolean(dr["WithTax"]);
                if (!dr.IsNull("DescriptionInDocument")) item.DescriptionInDocument = Convert.ToBoolean(dr["DescriptionInDocument"]);

                // From here on every value comes from the assignment row. PaymentMode is taken
                // only from CCAPaymentMode, with no fallback to the template's value as in GetAll.
                if (!dr.IsNull("EntityKeyId")) item.EntityKeyId = dr["EntityKeyId"].ToString();
                if (!dr.IsNull("AddressId")) item.Address = Convert.ToInt32(dr["AddressId"].ToString());
                if (!dr.IsNull("cca_InitialDate")) item.InitialDate = Convert.ToDateTime(dr["cca_InitialDate"].ToString());
                if (!dr.IsNull("cca_FinalDate")) item.FinalDate = Convert.ToDateTime(dr["cca_FinalDate"].ToString());
                if (!dr.IsNull("NextDate")) item.NextDate = Convert.ToDateTime(dr["NextDate"].ToString());
                if (!dr.IsNull("LastProcessDate")) item.LastProcessDate = Convert.ToDateTime(dr["LastProcessDate"].ToString());
                if (!dr.IsNull("CCAPaymentMode")) item.PaymentMode = Convert.ToInt32(dr["CCAPaymentMode"].ToString());
                if (!dr.IsNull("CCIgnoreCustomerDiscount")) item.IgnoreCustomerDiscount = Convert.ToBoolean(dr["CCIgnoreCustomerDiscount"]);
                if (!dr.IsNull("CCAIssueDirectDebit")) item.IssueDirectDebit = Convert.ToBoolean(dr["CCAIssueDirectDebit"]);
                if (!dr.IsNull("CCADebitDirectAccount")) item.DebitDirectAccount = dr["CCADebitDirectAccount"].ToString();
                // Inactive reflects the assignment's flag, not the template's or the customer
                // entity's.
                if (!dr.IsNull("CCAInactive")) item.Inactive = Convert.ToBoolean(dr["CCAInactive"]);
                if (!dr.IsNull("CCAExtraReference")) item.ExtraReference = dr["CCAExtraReference"].ToString();
                if (!dr.IsNull("CCAExtraReference2")) item.ExtraReference2 = dr["CCAExtraReference2"].ToString();
                

                // Item loading and the SQL Server extension fill happen here, so each caller of
                // this method pays one item query per row it maps.
                item.ItemList = GetAllCovenantsAgreementItems(item.Id);
                if (_currentDb.DbType == DbTypes.SQLServer) new ExtendableObjectDataProvider<CovenantsAgreement>(_currentDb).Fill(ref item);
                
                return item;
            }

            return null;
        }

        /// <summary>
        /// Reads only template rows flagged IsGlobal, with no assignment data, so
        /// CustomerCovenantAgreementId, EntityKeyId, the dates and Inactive keep their defaults.
        /// Returns an empty list when there are none and null on error.
        /// </summary>
        public List<CovenantsAgreement> GetAllGlobals()
        {
            try
            {
                List<CovenantsAgreement> list = new List<CovenantsAgreement>();

                DbParameter[] parameters = new DbParameter[1];
                parameters[0] = _currentDb.CreateParameter("@p_isGlobal", true);

                string sql = @"SELECT * FROM CovenantsAgreement WHERE IsGlobal = @p_isGlobal;";

                DataTable dt = _currentDb.GetDataTable(sql, parameters);

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];

                    CovenantsAgreement item = new CovenantsAgreement();

                    Guid value;
                    if (Guid.TryParse(dr["Id"].ToString(), out value))
                    {
                        item.Id = value;
                    }
                    if (!dr.IsNull("Name")) item.Name = dr["Name"].ToString();
                    if (!dr.IsNull("Description")) item.Description = dr["Description"].ToString();
                    if (!dr.IsNull("DocumentSerie")) item.DocumentSerie = Convert.ToInt32(dr["DocumentSerie"].ToString());
                    if (!dr.IsNull("DocumentType")) item.DocumentType = Convert.ToInt32(dr["DocumentType"].ToString());
                    if (!dr.IsNull("DocumentTypeToConvert")) item.DocumentTypeToConvert = Convert.ToInt32(dr["DocumentTypeToConvert"].ToString());
                    if (!dr.IsNull("PeriodicityType")) item.PeriodicityType = Convert.ToInt32(dr["PeriodicityType"].ToString());
                    if (!dr.IsNull("PeriodicityValue")) item.PeriodicityValue = Convert.ToInt32(dr["PeriodicityValue"].ToString());
                    if (!dr.IsNull("PaymentMode")) item.PaymentMode = Convert.ToInt32(dr["PaymentMode"].ToString());
                    if (!dr.IsNull("IsGlobal")) item.IsGlobal = Convert.ToBoolean(dr["IsGlobal"]);
                    if (!dr.IsNull("PriceType")) item.PriceType = (CovenantAgreementPrices)Convert.ToInt32(dr["PriceType"].ToString());
                    if (!dr.IsNull("WithTax")) item.WithTax = Convert.ToBoolean(dr["WithTax"]);
                    if (!dr.IsNull("DescriptionInDocument")) item.DescriptionInDocument = Convert.ToBoolean(dr["DescriptionInDocument"]);
                    // With no assignment joined, PaymentMode and IgnoreCustomerDiscount come from
                    // the template itself.
                    if (!dr.IsNull("IgnoreCustomerDiscount")) item.IgnoreCustomerDiscount = Convert.ToBoolean(dr["IgnoreCustomerDiscount"]);

                    item.ItemList = GetAllCovenantsAgreementItems(item.Id);
                    if (_currentDb.DbType == DbTypes.SQLServer) new ExtendableObjectDataProvider<CovenantsAgreement>(_currentDb).Fill(ref item);
                    
                    list.Add(item);
                }

                return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the item lines stored under a template Id; items have no key of their own in
        /// this mapping, so each one gets the template Id as its Id. Decimal columns go through
        /// StringUtils.StringToDecimal. On error the failure is logged and null is returned, and
        /// callers store that directly in ItemList.
        /// </summary>
        public List<CovenantAgreementItem> GetAllCovenantsAgreementItems(Guid id)
        {
            try
            {
                List<CovenantAgreementItem> list = new List<CovenantAgreementItem>();

                DbParameter[] parameters = new DbParameter[1];
                parameters[0] = _currentDb.CreateParameter("@p_id", id);

                // The item table's Id column holds the template Id, so a template has as many rows
                // here as it has item lines.
                string sql = @"SELECT * FROM CovenantAgreementItems WHERE Id = @p_id;";

                DataTable dt = _currentDb.GetDataTable(sql, parameters);

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];

                    CovenantAgreementItem item = new CovenantAgreementItem();
                    item.Id = id;
                    if (!dr.IsNull("Reference")) item.ItemKeyId = dr["Reference"].ToString();
                    if (!dr.IsNull("Description")) item.Description = dr["Description"].ToString();
                    if (!dr.IsNull("Quantity")) item.Quantity = StringUtils.StringToDecimal(dr["Quantity"].ToString());
                    if (!dr.IsNull("UnitPrice")) item.UnitPrice = StringUtils.StringToDecimal(dr["UnitPrice"].ToString());
                    if (!dr.IsNull("NetPrice")) item.NetPrice = StringUtils.StringToDecimal(dr["NetPrice"].ToString());
                    if (!dr.IsNull("TaxIncludedPrice")) item.TaxIncludedPrice = StringUtils.StringToDecimal(dr["TaxIncludedPrice"].ToString());
                    if (!dr.IsNull("Discount")) item.Discount = StringUtils.StringToDecimal(dr["Discount"].ToString());
                    if (!dr.IsNull("ItemAttributeCode")) item.AttributesKey = dr["ItemAttributeCode"].ToString();

                    list.Add(item);
                }

                return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Counts the assignment rows that point at the template, active or not. Convert.ToInt32
        /// turns whatever numeric type the engine returns for count(*) into an int. With no handler
        /// here, a database error propagates to the caller.
        /// </summary>
        public int GetAssignedCount(Guid id)
        {
            string sql = "Select count(*) from customercovenantagreements where CovenantId=@p_guid;";
            DbParameter[] parameters = new DbParameter[1];
            parameters[0] = _currentDb.CreateParameter("@p_guid", id);

            object result = _currentDb.ExecuteScalarCommand(sql, parameters);

            return Convert.ToInt32(result);
        }

        /// <summary>
        /// Treats the call as a removal of the template, never as a single customer's unassignment.
        /// </summary>
        public bool Delete(CovenantsAgreement Entity)
        {
            return Delete(Entity, false);
        }

        /// <summary>
        /// What is removed depends on IsGlobal and fromEntity. For a global template removed from a
        /// customer, only that customer's assignment row, found by CustomerCovenantAgreementId, is
        /// removed; the template, its items and other customers' assignments stay. For a global
        /// template removed outright, its row, every assignment pointing at it and its items are
        /// removed. For a non-global template, its row, its one assignment and its items are
        /// removed. Any step that throws is logged and gives false.
        /// </summary>
        public bool Delete(CovenantsAgreement Entity, bool fromEntity)
        {
            try
            {
                if (Entity.IsGlobal)
                {
                    if (fromEntity)
                    {
                        // DeleteFromCustomerCovenant handles its own errors, so this branch goes
                        // on to the extension delete whatever that call returns.
                        DeleteFromCustomerCovenant(Entity.CustomerCovenantAgreementId);
                        if (_currentDb.DbType == DbTypes.SQLServer) new ExtendableObjectDataProvider<CovenantsAgreement>(_currentDb).Delete(Entity);
                        
                    }
                    else
                    {
                        DbParameter[] parameters = new DbParameter[2];

                        // Both statements run in one command: the template row by Id and every
                        // assignment whose CovenantId equals that Id, which is why both parameters
                        // carry Entity.Id.
                        string sql = "DELETE from CovenantsAgreement WHERE Id =  @p_id;DELETE from customercovenantagreements WHERE CovenantId = @p_covenantId;";

                        parameters[0] = _currentDb.CreateParameter("@p_id", Entity.Id);
                        parameters[1] = _currentDb.CreateParameter("@p_covenantId", Entity.Id);

                        _currentDb.ExecuteCommand(sql, parameters);

                        // Items are deleted in a separate command after the first has run, so if
                        // this one throws, the template and its assignments are already gone when
                        // false is returned.
                        DbParameter[] parameters2 = new DbParameter[1];
                        string sql2 = "DELETE from CovenantAgreementItems WHERE Id = @p_id;";

                        parameters2[0] = _currentDb.CreateParameter("@p_id", Entity.Id);

                        _currentDb.ExecuteCommand(sql2, parameters2);
                        if (_currentDb.DbType == DbTypes.SQLServer) new ExtendableObjectDataProvider<CovenantsAgreement>(_currentDb).Delete(Entity);
                        
                    }
                }
                else
                {
                    DbParameter[] parameters = new DbParameter[2];

                    // The second statement matches the assignment row's own Id, so only the single
                    // assignment of this non-global template is removed.
                    string sql = "DELETE from CovenantsAgreement WHERE Id = @p_id; DELETE from customercovenantagreements WHERE Id = @p_covenantId;";

                    parameters[0] = _currentDb.CreateParameter("@p_id", Entity.Id);
                    parameters[1] = _currentDb.CreateParameter("@p_covenantId", Entity.CustomerCovenantAgreementId);

                    _currentDb.ExecuteCommand(sql, parameters);

                    DbParameter[] parameters2 = new DbParameter[1];
                    string sql2 = "DELETE from CovenantAgreementItems WHERE Id = @p_id;";

                    parameters2[0] = _currentDb.CreateParameter("@p_id", Entity.Id);

                    _currentDb.ExecuteCommand(sql2, parameters2);
                    if (_currentDb.DbType == DbTypes.SQLServer) new ExtendableObjectDataProvider<CovenantsAgreement>(_currentDb).Delete(Entity);
                    
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes one assignment row matched on its own Id; the argument is an assignment Id such
        /// as CustomerCovenantAgreementId, not a template Id. Matching no row is not an error and
        /// still returns true.
        /// </summary>
        public bool DeleteFromCustomerCovenant(Guid covenantGuid)
        {
            try
            {
                DbParameter[] parameters = new DbParameter[1];
                string sql = "DELETE from customercovenantagreements WHERE Id = @p_covenantId;";

                parameters[0] = _currentDb.CreateParameter("@p_covenantId", covenantGuid);

                _currentDb.ExecuteCommand(sql, parameters);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// With useGlobal set, writes only the assignment row that ties an existing template,
        /// Entity.Id, to a customer; the template row and its items are left untouched. Without it,
        /// the call goes to Save(Entity, isNew), which writes the template as well.
        /// </summary>
        public bool Save(CovenantsAgreement Entity, bool isNew, bool useGlobal)
        {
            try
            {
                if (useGlobal)
                {
                    if (isNew)
                    {
                        // The caller supplies both ids: CovenantId from Entity.Id and the new
                        // row's Id from CustomerCovenantAgreementId, which this method does not
                        // generate.
                        string sql = @"INSERT INTO CustomerCovenantAgreements(CovenantId, EntityKeyId, AddressId, InicialDate, FinalDate, NextDate, PaymentMode, Id, LastProcessDate, IgnoreCustomerDiscount, IssueDirectDebit, DebitDirectAccount, Inactive, ExtraReference, ExtraReference2) VALUES(@p_covenantId, @p_entityKeyId, @p_addressId, @p_inicialDate, @p_finalDate, @p_nextDate, @p_paymentMode, @p_id, @p_lastProcessDate, @p_ignoreCustomerDiscount, @p_issueDirectDebit, @p_debitDirectAccount, @p_inactive, @p_extraReference, @p_extraReference2);";

                        DbParameter[] parameters = new DbParameter[15];
                        parameters[0] = _currentDb.CreateParameter("@p_covenantId", Entity.Id.ToString());
                        parameters[1] = _currentDb.CreateParameter("@p_entityKeyId", Entity.EntityKeyId);
                        parameters[2] = _currentDb.CreateParameter("@p_addressId", Entity.Address);
                        parameters[3] = _currentDb.CreateParameter("@p_inicialDate", Entity.InitialDate);
                        parameters[4] = _currentDb.CreateParameter("@p_finalDate", Entity.FinalDate);
                        parameters[5] = _currentDb.CreateParameter("@p_nextDate", Entity.NextDate);
                        parameters[6] = _currentDb.CreateParameter("@p_paymentMode", Entity.PaymentMode);
                        parameters[7] = _currentDb.CreateParameter("@p_id", Entity.CustomerCovenantAgreementId);
                        parameters[8] = _currentDb.CreateParameter("@p_lastProcessDate", Entity.LastProcessDate);
                        parameters[9] = _currentDb.CreateParameter("@p_ignoreCustomerDiscount", Entity.IgnoreCustomerDiscount);
                        parameters[10] = _currentDb.CreateParameter("@p_issueDirectDebit", Entity.IssueDirectDebit);
                        parameters[11] = _currentDb.CreateParameter("@p_debitDirectAccount", Entity.DebitDirectAccount);
                        parameters[12] = _currentDb.CreateParameter("@p_inactive", Entity.Inactive);
                        parameters[13] = _currentDb.CreateParameter("@p_extraReference", Entity.ExtraReference);
                        parameters[14] = _currentDb.CreateParameter("@p_extraReference2", Entity.ExtraReference2);

                        _currentDb.ExecuteCommand(sql, parameters);
                        if (_currentDb.DbType == DbTypes.SQLServer) new ExtendableObjectDataProvider<CovenantsAgreement>(_currentDb).Save(Entity, false);
                        
                    }
                    else
                    {
                        // The update is keyed on the assignment Id and leaves CovenantId and
                        // EntityKeyId as stored, so an assignment cannot be moved to another
                        // template or customer this way.
                        string sql = @"UPDATE CustomerCovenantAgreements SET AddressId = @p_addressId, InicialDate = @p_inicialDate, FinalDate = @p_finalDate, NextDate = @p_nextDate, PaymentMode = @p_paymentMode, LastProcessDate = @p_lastProcessDate, IgnoreCustomerDiscount = @p_ignoreCustomerDiscount, IssueDirectDebit = @p_issueDirectDebit, DebitDirectAccount = @p_debitDirectAccount, Inactive = @p_inactive, ExtraReference = @p_extraReference, ExtraReference2 = @p_extraReference2 WHERE Id = @p_id;";
                        DbParameter[] parameters = new DbParameter[13];
                        parameters[0] = _currentDb.CreateParameter("@p_id", Entity.CustomerCovenantAgreementId.ToString());
                        parameters[1] = _currentDb.CreateParameter("@p_addressId", Entity.Address);
                        parameters[2] = _currentDb.CreateParameter("@p_inicialDate", Entity.InitialDate);
                        parameters[3] = _currentDb.CreateParameter("@p_finalDate", Entity.FinalDate);
                        parameters[4] = _currentDb.CreateParameter("@p_nextDate", Entity.NextDate);
                        parameters[5] = _currentDb.CreateParameter("@p_paymentMode", Entity.PaymentMode);
                        parameters[6] = _currentDb.CreateParameter("@p_lastProcessDate", Entity.LastProcessDate);
                        parameters[7] = _currentDb.CreateParameter("@p_ignoreCustomerDiscount", Entity.IgnoreCustomerDiscount);
                        parameters[8] = _currentDb.CreateParameter("@p_issueDirectDebit", Entity.IssueDirectDebit);
                        parameters[9] = _currentDb.CreateParameter("@p_debitDirectAccount", Entity.DebitDirectAccount);
                        parameters[10] = _currentDb.CreateParameter("@p_inactive", Entity.Inactive);
                        parameters[11] = _currentDb.CreateParameter("@p_extraReference", Entity.ExtraReference);
                        parameters[12] = _currentDb.CreateParameter("@p_extraReference2", Entity.ExtraReference2);

                        _currentDb.ExecuteCommand(sql, parameters);
                        if (_currentDb.DbType == DbTypes.SQLServer) new ExtendableObjectDataProvider<CovenantsAgreement>(_currentDb).Save(Entity, false);
                        
                    }
                }
                else
                {
                    Save(Entity, isNew);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Writes a template and, for a non-global one, its single assignment, then replaces the
        /// item lines. Global templates get only their row and items here; assignments to customers
        /// go through the useGlobal overload. On error the failure is logged and false is returned,
        /// and commands that ran earlier stay applied.
        /// </summary>
        public bool Save(CovenantsAgreement Entity, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    DbParameter[] parameters = new DbParameter[14];
                    string sql = "INSERT INTO CovenantsAgreement (Id, Name, Description, DocumentSerie, DocumentType, PeriodicityType, PeriodicityValue, PaymentMode, IsGlobal, PriceType, WithTax, DescriptionInDocument, DocumentTypeToConvert, IgnoreCustomerDiscount) values(@p_id, @p_name, @p_description, @p_documentSerie, @p_documentType, @p_periodicityType, @p_periodicityValue, @p_paymentMode, @p_isGlobal, @p_priceType, @p_withTax, @p_descriptionInDocument, @p_documentTypeToConvert, @p_ignoreCustomerDiscount);";

                    // The insert sends the Id as a string, while the update below sends the Guid
                    // itself.
                    parameters[0] = _currentDb.CreateParameter("@p_id", Entity.Id.ToString());
                    parameters[1] = _currentDb.CreateParameter("@p_name", Entity.Name);
                    parameters[2] = _currentDb.CreateParameter("@p_description", Entity.Description);
                    parameters[3] = _currentDb.CreateParameter("@p_documentSerie", Entity.DocumentSerie);
                    parameters[4] = _currentDb.CreateParameter("@p_documentType", Entity.DocumentType);
                    parameters[5] = _currentDb.CreateParameter("@p_periodicityType", Entity.PeriodicityType);
                    parameters[6] = _currentDb.CreateParameter("@p_periodicityValue", Entity.PeriodicityValue);
                    parameters[7] = _currentDb.CreateParameter("@p_paymentMode", Entity.PaymentMode);
                    parameters[8] = _currentDb.CreateParameter("@p_isGlobal", Entity.IsGlobal);
                    parameters[9] = _currentDb.CreateParameter("@p_priceType", Entity.PriceType);
                    parameters[10] = _currentDb.CreateParameter("@p_withTax", Entity.WithTax);
                    parameters[11] = _currentDb.CreateParameter("@p_descriptionInDocument", Entity.DescriptionInDocument);
                    parameters[12] = _currentDb.CreateParameter("@p_documentTypeToConvert", Entity.DocumentTypeToConvert);
                    parameters[13] = _currentDb.CreateParameter("@p_ignoreCustomerDiscount", Entity.IgnoreCustomerDiscount);

                    _currentDb.ExecuteCommand(sql, parameters);
                    if (_currentDb.DbType == DbTypes.SQLServer) new ExtendableObjectDataProvider<CovenantsAgreement>(_currentDb).Save(Entity, false);
                    
                    // A non-global template is saved together with its assignment row, which
                    // reuses Entity.Id as CovenantId and needs CustomerCovenantAgreementId set by
                    // the caller.
                    if (!Entity.IsGlobal)
                    {
                        sql = @"INSERT INTO CustomerCovenantAgreements(Id, CovenantId, EntityKeyId, AddressId, InicialDate, FinalDate, NextDate, PaymentMode, LastProcessDate, IgnoreCustomerDiscount, IssueDirectDebit, DebitDirectAccount, Inactive, ExtraReference, ExtraReference2) VALUES(@p_id, @p_covenantId, @p_entityKeyId, @p_addressId, @p_inicialDate, @p_finalDate, @p_nextDate, @p_paymentMode, @p_lastProcessDate, @p_ignoreCustomerDiscount, @p_issueDirectDebit, @p_debitDirectAccount, @p_inactive, @p_extraReference, @p_extraReference2);";

                        parameters = new DbParameter[15];
                        parameters[0] = _currentDb.CreateParameter("@p_id", Entity.CustomerCovenantAgreementId);
                        parameters[1] = _currentDb.CreateParameter("@p_covenantId", Entity.Id.ToString());
                        parameters[2] = _currentDb.CreateParameter("@p_entityKeyId", Entity.EntityKeyId);
                        parameters[3] = _currentDb.CreateParameter("@p_addressId", Entity.Address);
                        parameters[4] = _currentDb.CreateParameter("@p_inicialDate", Entity.InitialDate);
                        parameters[5] = _currentDb.CreateParameter("@p_finalDate", Entity.FinalDate);
                        parameters[6] = _currentDb.CreateParameter("@p_nextDate", Entity.NextDate);
                        parameters[7] = _currentDb.CreateParameter("@p_paymentMode", Entity.PaymentMode);
                        parameters[8] = _currentDb.CreateParameter("@p_lastProcessDate", Entity.LastProcessDate);
                        parameters[9] = _currentDb.CreateParameter("@p_ignoreCustomerDiscount", Entity.IgnoreCustomerDiscount);
                        parameters[10] = _currentDb.CreateParameter("@p_issueDirectDebit", Entity.IssueDirectDebit);
                        parameters[11] = _currentDb.CreateParameter("@p_debitDirectAccount", Entity.DebitDirectAccount);
                        parameters[12] = _currentDb.CreateParameter("@p_inactive", Entity.Inactive);
                        parameters[13] = _currentDb.CreateParameter("@p_extraReference", Entity.ExtraReference);
                        parameters[14] = _currentDb.CreateParameter("@p_extraReference2", Entity.ExtraReference2);

                        _currentDb.ExecuteCommand(sql, parameters);
                        if (_currentDb.DbType == DbTypes.SQLServer) new ExtendableObjectDataProvider<CovenantsAgreement>(_currentDb).Save(Entity, false);
                        
                    }

                    // Items are deleted and reinserted, so the stored lines become exactly
                    // Entity.ItemList, and an empty list clears them.
                    this.SaveAllCovenantsAgreementItems(Entity.Id, Entity.ItemList);
                }
                else
                {
                    // Updating a global template's row changes it for every customer assigned to
                    // it, since all their assignment rows point at this one row.
                    DbParameter[] parameters = new DbParameter[14];
                    string sql = @"UPDATE CovenantsAgreement 
                                   SET
                                       Name = @p_name, 
                                       Description = @p_description, 
                                       DocumentSerie = @p_documentSerie, 
                                       DocumentType = @p_documentType, 
                                       PeriodicityType = @p_periodicityType, 
                                       PeriodicityValue = @p_periodicityValue, 
                                       PaymentMode = @p_paymentMode, 
                                       IsGlobal = @p_isGlobal, 
                                       PriceType = @p_priceType, 
                                       WithTax = @p_withTax, 
                                       DescriptionInDocument = @p_descriptionInDocument, 
                                       DocumentTypeToConvert = @p_documentTypeToConvert, 
                                       IgnoreCustomerDiscount = @p_ignoreCustomerDiscount
                                   WHERE 
                                        Id = @p_id;";

                    parameters[0] = _currentDb.CreateParameter("@p_id", Entity.Id);
                    parameters[1] = _currentDb.CreateParameter("@p_name", Entity.Name);
                    parameters[2] = _currentDb.CreateParameter("@p_description", Entity.Description);
                    parameters[3] = _currentDb.CreateParameter("@p_documentSerie", Entity.DocumentSerie);
                    parameters[4] = _currentDb.CreateParameter("@p_documentType", Entity.DocumentType);
                    parameters[5] = _currentDb.CreateParameter("@p_periodicityType", Entity.PeriodicityType);
                    parameters[6] = _currentDb.CreateParameter("@p_periodicityValue", Entity.PeriodicityValue);
                    parameters[7] = _currentDb.CreateParameter("@p_paymentMode", Entity.PaymentMode);
                    parameters[8] = _currentDb.CreateParameter("@p_isGlobal", Entity.IsGlobal);
                    parameters[9] = _currentDb.CreateParameter("@p_priceType", Entity.PriceType);
                    parameters[10] = _currentDb.CreateParameter("@p_withTax", Entity.WithTax);
                    parameters[11] = _currentDb.CreateParameter("@p_descriptionInDocument", Entity.DescriptionInDocument);
                    parameters[12] = _currentDb.CreateParameter("@p_documentTypeToConvert", Entity.DocumentTypeToConvert);
                    parameters[13] = _currentDb.CreateParameter("@p_ignoreCustomerDiscount", Entity.IgnoreCustomerDiscount);

                    _currentDb.ExecuteCommand(sql, parameters);
                    if (_currentDb.DbType == DbTypes.SQLServer) new ExtendableObjectDataProvider<CovenantsAgreement>(_currentDb).Save(Entity, false);
                    
                    // Only a non-global template updates its assignment here, again matched by
                    // CustomerCovenantAgreementId.
                    if (!Entity.IsGlobal)
                    {
                        sql = @"UPDATE CustomerCovenantAgreements SET AddressId = @p_addressId, InicialDate = @p_inicialDate, FinalDate = @p_finalDate, NextDate = @p_nextDate, PaymentMode = @p_paymentMode, LastProcessDate = @p_lastProcessDate, IgnoreCustomerDiscount = @p_ignoreCustomerDiscount, IssueDirectDebit = @p_issueDirectDebit, DebitDirectAccount = @p_debitDirectAccount, Inactive = @p_inactive, ExtraReference = @p_extraReference, ExtraReference2 = @p_extraReference2 WHERE Id = @p_id;";
                        parameters = new DbParameter[13];
                        parameters[0] = _currentDb.CreateParameter("@p_id", Entity.CustomerCovenantAgreementId.ToString());
                        parameters[1] = _currentDb.CreateParameter("@p_addressId", Entity.Address);
                        parameters[2] = _currentDb.CreateParameter("@p_inicialDate", Entity.InitialDate);
                        parameters[3] = _currentDb.CreateParameter("@p_finalDate", Entity.FinalDate);
                        parameters[4] = _currentDb.CreateParameter("@p_nextDate", Entity.NextDate);
                        parameters[5] = _currentDb.CreateParameter("@p_paymentMode", Entity.PaymentMode);
                        parameters[6] = _currentDb.CreateParameter("@p_lastProcessDate", Entity.LastProcessDate);
                        parameters[7] = _currentDb.CreateParameter("@p_ignoreCustomerDiscount", Entity.IgnoreCustomerDiscount);
                        parameters[8] = _currentDb.CreateParameter("@p_issueDirectDebit", Entity.IssueDirectDebit);
                        parameters[9] = _currentDb.CreateParameter("@p_debitDirectAccount", Entity.DebitDirectAccount);
                        parameters[10] = _currentDb.CreateParameter("@p_inactive", Entity.Inactive);
                        parameters[11] = _currentDb.CreateParameter("@p_extraReference", Entity.ExtraReference);
                        parameters[12] = _currentDb.CreateParameter("@p_extraReference2", Entity.ExtraReference2);

                        _currentDb.ExecuteCommand(sql, parameters);
                        if (_currentDb.DbType == DbTypes.SQLServer) new ExtendableObjectDataProvider<CovenantsAgreement>(_currentDb).Save(Entity, false);
                        
                    }

                    this.SaveAllCovenantsAgreementItems(Entity.Id, Entity.ItemList);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Replaces the item lines of one template: first deletes every row with that Id, then
        /// inserts one row per item, each keyed by the template Id. Errors are logged and not
        /// rethrown, so a failure here does not change the result of the Save that called it. A
        /// null itemList throws inside the try after the delete has run, which leaves the template
        /// with no items.
        /// </summary>
        public void SaveAllCovenantsAgreementItems(Guid id, List<CovenantAgreementItem> itemList)
        {
            DbParameter[] parameters = new DbParameter[1];

            string sql = "DELETE from CovenantAgreementItems WHERE Id = @p_id;";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_id", id);

                _currentDb.ExecuteCommand(sql, parameters);

                // Each insert is its own command, so a failure partway keeps the items inserted
                // before it.
                foreach (CovenantAgreementItem item in itemList)
                {
                    parameters = new DbParameter[9];
                    sql = "INSERT INTO CovenantAgreementItems (Id, Reference, Description, Quantity, UnitPrice, NetPrice, TaxIncludedPrice, Discount, ItemAttributeCode) values(@p_id, @p_reference, @p_description, @p_quantity, @p_unitPrice, @p_netPrice, @p_taxIncludedPrice, @p_discount, @p_itemAttributeCode);";

                    parameters[0] = _currentDb.CreateParameter("@p_id", id);
                    parameters[1] = _currentDb.CreateParameter("@p_reference", item.ItemKeyId);
                    parameters[2] = _currentDb.CreateParameter("@p_description", item.Description);
                    parameters[3] = _currentDb.CreateParameter("@p_quantity", item.Quantity);
                    parameters[4] = _currentDb.CreateParameter("@p_unitPrice", item.UnitPrice);
                    parameters[5] = _currentDb.CreateParameter("@p_netPrice", item.NetPrice);
                    parameters[6] = _currentDb.CreateParameter("@p_taxIncludedPrice", item.TaxIncludedPrice);
                    parameters[7] = _currentDb.CreateParameter("@p_discount", item.Discount);
                    parameters[8] = _currentDb.CreateParameter("@p_itemAttributeCode", item.AttributesKey);

                    _currentDb.ExecuteCommand(sql, parameters);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Writes only NextDate of one assignment, found by CustomerCovenantAgreementId sent as a
        /// string; the template and other assignments are unaffected. With no handler here, errors
        /// reach the caller.
        /// </summary>
        public void UpdateNextProcessDate(CovenantsAgreement agreement)
        {
            string sql = "UPDATE CustomerCovenantAgreements SET NextDate = @nextDate WHERE Id=@Id;";

            DbParameter[] parameters = new DbParameter[2];

            parameters[0] = this._currentDb.CreateParameter("@NextDate", agreement.NextDate);
            parameters[1] = this._currentDb.CreateParameter("@Id", agreement.CustomerCovenantAgreementId.ToString());

            this._currentDb.ExecuteCommand(sql, parameters);
        }

        /// <summary>
        /// Same pattern for LastProcessDate of one assignment, also without a handler of its own.
        /// </summary>
        public void UpdateLastProcessDate(CovenantsAgreement agreement)
        {
            string sql = "UPDATE CustomerCovenantAgreements SET LastProcessDate = @lastProcessDate WHERE Id=@Id;";

            DbParameter[] parameters = new DbParameter[2];

            parameters[0] = this._currentDb.CreateParameter("@lastProcessDate", agreement.LastProcessDate);
            parameters[1] = this._currentDb.CreateParameter("@Id", agreement.CustomerCovenantAgreementId.ToString());

            this._currentDb.ExecuteCommand(sql, parameters);
        }

        public void Fill(CovenantsAgreement Entity)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sets Inactive and NextDate on every assignment of the given template, matched on
        /// CovenantId, not on a single customer's assignment. A template with no assignments
        /// changes nothing and still returns true.
        /// </summary>
        public bool UpdateCovenantsAgreementInactive(Guid covenantsAgreementId, bool inactive, DateTime newNextDate)
        {
            try
            {
                string sql = @"UPDATE CustomerCovenantAgreements 
                                SET Inactive = @p_inactive, 
                                    NextDate = @p_nextDate
                                WHERE CovenantId = @p_id;";

                DbParameter[] parameters = new DbParameter[3];
                parameters[0] = _currentDb.CreateParameter("@p_inactive", inactive);
                parameters[1] = _currentDb.CreateParameter("@p_id", covenantsAgreementId.ToString());
                parameters[2] = _currentDb.CreateParameter("@p_nextDate", newNextDate);

                _currentDb.ExecuteCommand(sql, parameters);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Collects the customer keys assigned to a template, active or not; the group by already
        /// makes them unique and null keys are skipped. Returns an empty set when there are none
        /// and null after logging an error.
        /// </summary>
        public HashSet<string> GetAllEntitiesWithGlobalCovenant(Guid id)
        {
            HashSet<string> list = new HashSet<string>();

            try
            {
                string sql = @"select customercovenantagreements.EntityKeyId
                               from customercovenantagreements
                               where customercovenantagreements.CovenantId = @p_id
                               group by customercovenantagreements.EntityKeyId";

                DbParameter[] parameters = new DbParameter[1];
                parameters[0] = _currentDb.CreateParameter("@p_id", id);

                DataTable dt = _currentDb.GetDataTable(sql, parameters);

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (!dt.Rows[i].IsNull("EntityKeyId")) list.Add(dt.Rows[i]["EntityKeyId"].ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }

            return list;
        }
    }
}
