/*
 * Reads and writes sales promotions stored in a Promo table, together with their items in a
 * PromoObject table, through the one DbUniversal context held by the instance. Readers turn each
 * Promo row into a SalesPromoBE and split the semicolon-separated TerminalList into an array. They
 * then attach the PromoItemBE list that GetFromRow builds row by row, and writers join that array
 * back with semicolons. Save and Delete open a transaction on the context, so the Insert, Update
 * and item calls they make run inside it and are rolled back together on failure. On PostgreSQL,
 * promo writes and deletes also go through ExtendableObjectDataProvider before the Promo command
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RalnoRa.Entities;
using System.Data.Common;
using RalnoRa.Data.Providers;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Most methods wrap their work in a try block that logs the exception with Log.Write and then
    /// rethrows it, so callers still see the failure.
    /// </summary>
    public class CampaignProvider : IEntityProvider<SalesPromoBE>
    {
         #region Attributes

        /// <summary>
        /// Database context used for every command, parameter and transaction in this provider;
        /// Save relies on the item methods running on this same object so that they take part in
        /// the transaction it opened.
        /// </summary>
        private DbUniversal _currentDb;

        #endregion
        
        #region Constructor
        /// <summary>
        /// Binds the provider to the object Db.CurrentDatabase holds at construction time; a later
        /// reassignment of Db.CurrentDatabase does not affect this instance.
        /// </summary>
        public CampaignProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Uses the given context instead, so this provider's commands and transactions run on that
        /// object.
        /// </summary>
        public CampaignProvider(DbUniversal context)
        {
            _currentDb = context;
        }
        #endregion

        #region IProvider<PromoBE> Members

        /// <summary>
        /// Parses the key with Convert.ToInt32, so a non-numeric string throws FormatException and
        /// a null string is read as id 0.
        /// </summary>
        public RalnoRa.Entities.SalesPromoBE Get(string KeyId)
        {
            return Get(Convert.ToInt32(KeyId));
        }

        /// <summary>
        /// Loads one promo by id, or returns null when no Promo row matches. Unlike GetAll, NULL
        /// columns get defaults here: empty strings for the texts and DateTime.Now for both dates.
        /// Items come from a second query through PromoItemSelectAll(int).
        /// </summary>
        public RalnoRa.Entities.SalesPromoBE Get(int id)
        {
            try
            {
                DbParameter[] parameters = new DbParameter[1];
                string sqlCommand =
                            @"Select
                        Description, InitialDate, EndDate, ShopDescription, TerminalList
                    From
                        Promo
                    Where
                        Id = @p_id;";

                parameters[0] = _currentDb.CreateParameter("@p_id", id);

                DataRow row = _currentDb.GetDataRow(sqlCommand, parameters);

                if (row != null)
                {
                    SalesPromoBE Entity = new SalesPromoBE();
                    Entity.Id = id;
                    if (!row.IsNull("Description"))
                        Entity.Description = row["Description"].ToString();
                    else
                        Entity.Description = "";

                    if (!row.IsNull("InitialDate"))
                        Entity.InitialDate = Convert.ToDateTime(row["InitialDate"].ToString());
                    else
                        Entity.InitialDate = DateTime.Now;


                    if (!row.IsNull("EndDate"))
                        Entity.EndDate = Convert.ToDateTime(row["EndDate"].ToString());
                    else
                        Entity.EndDate = DateTime.Now;

                    if (!row.IsNull("ShopDescription"))
                        Entity.ShopDescription = row["ShopDescription"].ToString();
                    else
                        Entity.ShopDescription = "";


                    // TerminalList is stored as ids joined by semicolons: '3;7' becomes {'3','7'},
                    // '3' becomes {'3'} and an empty string becomes an empty array, while a
                    // trailing semicolon as in '3;' yields {'3',''}. When the column is NULL, the
                    // property is left unassigned.
                    if (!row.IsNull("TerminalList"))
                    {
                        if (row["TerminalList"].ToString().Contains(";"))
                            Entity.TerminalList = row["TerminalList"].ToString().Split(';');
                        else if (!string.IsNullOrEmpty(row["TerminalList"].ToString()))
                            Entity.TerminalList = new string[] { row["TerminalList"].ToString() };
                        else
                            Entity.TerminalList = new string[] { };
                    }

                    Entity.PromoItems = PromoItemSelectAll(id);

                    return Entity;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Passes DateTime.MinValue, which GetAll(DateTime) treats as no date filter, so every
        /// promo row is returned.
        /// </summary>
        public List<RalnoRa.Entities.SalesPromoBE> GetAll()
        {
            try
            {
                return GetAll(DateTime.MinValue);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the promos active on the given day, comparing only the date parts of InitialDate
        /// and EndDate, or all promos when date is DateTime.MinValue. Promos and their items come
        /// back from one batch of two SELECT statements. The items are then grouped in memory per
        /// promo instead of being queried one promo at a time.
        /// </summary>
        public List<RalnoRa.Entities.SalesPromoBE> GetAll(DateTime date)
        {
            DbParameter[] parameters = new DbParameter[1];
            parameters[0] = _currentDb.CreateParameter("@p_date", date);

            List<SalesPromoBE> returnList = new List<SalesPromoBE>();
            // Filter shared by both queries; both sides pass through the SQL date() function, so a
            // promo whose EndDate falls at any time on the given day still counts as active.
            string strDate = "where date(p.InitialDate) <= date(@p_date) AND date(p.EndDate) >= date(@p_date) ";
            
            // MinValue drops the filter entirely; the parameter is still sent but no longer
            // referenced by the SQL.
            if (date == DateTime.MinValue)
               strDate = string.Empty;

                    string sqlCommand =
                        @"Select 
                            p.Id, p.Description,
                            p.InitialDate, 
                            p.EndDate, 
                            p.ShopDescription, 
                            p.TerminalList 
                        From 
                            Promo as p 
                        {0} 
                        Order By p.Id ;
                        Select 
                            po.IdPromo,
                            po.IdObject, 
                            po.ObjectType, 
                            po.Percentage, 
                            po.Quantity, 
                            po.AfterQuantity,
                            po.DiscountType,
                            po.PriceLine,
                            po.FixedPrice From 
                        PromoObject as po 
                        {1}
                        {0}
                        Order By  
                            po.IdPromo, 
                            po.ObjectType;";

            // Placeholder {0} receives the filter in both queries and {1} the join for the item
            // query, which the filter needs because it refers to alias p; with no filter, both
            // placeholders become empty. For a filtered call the second query reads 'From
            // PromoObject as po inner join promo as p on po.idpromo=p.id where date(p.InitialDate)
            // <= ...'.
            sqlCommand = string.Format(sqlCommand, (!string.IsNullOrEmpty(strDate)) ? strDate : string.Empty, (!string.IsNullOrEmpty(strDate)) ? "inner join promo as p on po.idpromo=p.id" : string.Empty);

            
            try
            {
                // The batch yields two tables in statement order: Tables[0] holds the promos
                // ordered by Id, and Tables[1] holds their items ordered by IdPromo, then
                // ObjectType.
                DataSet ds = _currentDb.GetDataSet(sqlCommand, parameters);

                DataTable promos = ds.Tables[0];
                DataTable promosObjs = ds.Tables[1];

                for (int i = 0; i < promos.Rows.Count; i++)
                {
                    DataRow row = promos.Rows[i];

                    SalesPromoBE Entity = new SalesPromoBE();
                    // Unlike Get, NULL columns here leave the property unassigned instead of
                    // substituting empty strings or DateTime.Now.
                    if (!row.IsNull("Id"))
                        Entity.Id = Convert.ToInt32(row["Id"].ToString());
                    if (!row.IsNull("Description"))
                        Entity.Description = row["Description"].ToString();
                    if (!row.IsNull("InitialDate"))
                        Entity.InitialDate = Convert.ToDateTime(row["InitialDate"].ToString());
                    if (!row.IsNull("EndDate"))
                        Entity.EndDate = Convert.ToDateTime(row["EndDate"].ToString());
                    if (!row.IsNull("ShopDescription"))
                        Entity.ShopDescription = row["ShopDescription"].ToString();

                    if (!row.IsNull("TerminalList"))
                    {
                        if (row["TerminalList"].ToString().Contains(";"))
                            Entity.TerminalList = row["TerminalList"].ToString().Split(';');
                        else if (!string.IsNullOrEmpty(row["TerminalList"].ToString()))
                            Entity.TerminalList = new string[] { row["TerminalList"].ToString() };
                        else
                            Entity.TerminalList = new string[] { };
                    }

                    // DataTable.Select picks this promo's rows from the item table by a filter
                    // expression such as 'idPromo=5', and the DataRow[] overload of
                    // PromoItemSelectAll converts them.
                    Entity.PromoItems = PromoItemSelectAll(promosObjs.Select("idPromo=" + Entity.Id));

                    returnList.Add(Entity);
                }

                return returnList;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Works like GetAll(date) but uses GlobalVars.GlobalListCampaign when it is set, without
        /// touching the database. The cached path compares the full DateTime values, including time
        /// of day, whereas the database path compares dates only. With filterCurrentTerminal, only
        /// promos whose TerminalList contains an element equal to IniFile.Terminal as text are
        /// kept: for terminal 7, the list {'3','7'} matches but {'17'} does not.
        /// </summary>
        public List<RalnoRa.Entities.SalesPromoBE> GetAll(DateTime date, bool filterCurrentTerminal)
        {
            List<RalnoRa.Entities.SalesPromoBE> returnList = null;
            if (RalnoRa.Utils.GlobalVars.GlobalListCampaign != null)
            {
                returnList = RalnoRa.Utils.GlobalVars.GlobalListCampaign.FindAll(x => x.InitialDate <= date && x.EndDate >= date);
            }
            else
            {
                returnList = GetAll(date);
            }
           
            // The terminal filter applies to cached and database results alike and is skipped for
            // a null or empty list.
            if (filterCurrentTerminal && returnList != null && returnList.Count>0)
                returnList = returnList.Where(x => x.TerminalList.Contains(RalnoRa.Utils.IniFile.Terminal.ToString())).ToList();

            return returnList;
        }

        /// <summary>
        /// Removes a promo inside a transaction on the context; any exception rolls the transaction
        /// back and is logged and rethrown, while success always returns true. The command deletes
        /// the PromoObject rows before the Promo row, and with deleteItems DeletePromoItems then
        /// runs for the same id within the transaction.
        /// </summary>
        public bool Delete(RalnoRa.Entities.SalesPromoBE promo, bool deleteItems)
        {
            
            DbParameter[] parameters = new DbParameter[1];

            string sqlCommand =
            @"Delete from PromoObject
    Where
        IdPromo = @p_id;
Delete from Promo
    Where
        Id = @p_id;";
            try
            {
                _currentDb.StartTransaction();
                // On PostgreSQL the promo's extendable object data is deleted first, through the
                // same context.
                if (_currentDb.DbType == DatabaseType.PostgreSQL)
                {
                    ExtendableObjectDataProvider<SalesPromoBE> providerExtendableObject = new ExtendableObjectDataProvider<SalesPromoBE>(_currentDb);
                    providerExtendableObject.Delete(promo);
                }
                
                parameters[0] = _currentDb.CreateParameter("@p_id", promo.Id);

                _currentDb.ExecuteCommand(sqlCommand, parameters);

                if (deleteItems)
                {
                    DeletePromoItems(promo.Id);
                }
                _currentDb.CommitTransaction();
                return true;
            }
            catch (Exception ex)
            {
                _currentDb.RollbackTransaction();
                Log.Write(ex);
                throw ex;

            }
        }

        /// <summary>
        /// Deletes the promo and its PromoObject rows through the SQL command, without the extra
        /// DeletePromoItems call.
        /// </summary>
        public bool Delete(RalnoRa.Entities.SalesPromoBE promo)
        {
            return Delete(promo, false);
        }

        /// <summary>
        /// Saves only the Promo row; stored items are left as they are.
        /// </summary>
        public bool Save(RalnoRa.Entities.SalesPromoBE Entity, bool isNew)
        {
            return Save(Entity, isNew, false);
        }

        /// <summary>
        /// Inserts or updates the promo inside one transaction; with saveItems, the stored items
        /// are replaced by Entity.PromoItems. A failure in any step rolls back all of them and is
        /// logged and rethrown; success returns true. The caller decides between insert and update
        /// through isNew.
        /// </summary>
        public bool Save(RalnoRa.Entities.SalesPromoBE Entity, bool isNew, bool saveItems)
        {
            try
            {
                _currentDb.StartTransaction();

                if (isNew)
                    Insert(Entity);
                else
                    Update(Entity);

                if (saveItems)
                {
                    // Replace rather than merge: every stored item for the id is deleted and each
                    // listed item is inserted again, so an item removed from the list disappears
                    // from the database. Entity.PromoItems must not be null here.
                    DeletePromoItems(Entity.Id);
                    for (int i = 0; i < Entity.PromoItems.Count; i++)
                    {
                        PromoItemBE itemMov = Entity.PromoItems[i];
                        // Items with a null or empty Id are skipped, and each saved item takes the
                        // promo's Id so it is linked to the row just written.
                        if (!string.IsNullOrEmpty(itemMov.Id))
                        {
                            itemMov.PromoId = Entity.Id;
                            this.SavePromoItem(itemMov, true);
                        }
                    }
                }
                _currentDb.CommitTransaction();
                return true;
            }
            catch (Exception ex)
            {
                _currentDb.RollbackTransaction();
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Writes a new Promo row with the caller-supplied Id, for example one from
        /// GetNextFreePromoId. TerminalList is joined with semicolons, the inverse of the split in
        /// the readers, so {'3','7'} is stored as '3;7'. It must not be null, since string.Join
        /// throws on a null array. syncStamp receives the current local time on every insert.
        /// </summary>
        private void Insert(SalesPromoBE promo)
        {
            DbParameter[] parameters = new DbParameter[7];

            var sqlCommand =
@"Insert into Promo(
    Id,
    Description,
    InitialDate,
    EndDate,
    ShopDescription,
    TerminalList,
    syncStamp)
values(
    @p_id,
    @p_description,
    @p_initialDate,
    @p_endDate,
    @p_shopDescription,
    @p_terminalList,
    @p_syncStamp);";

            try
            {

                parameters[0] = _currentDb.CreateParameter("@p_id", promo.Id);
                parameters[1] = _currentDb.CreateParameter("@p_description", promo.Description);
                parameters[2] = _currentDb.CreateParameter("@p_initialDate", promo.InitialDate);
                parameters[3] = _currentDb.CreateParameter("@p_endDate", promo.EndDate);
                parameters[4] = _currentDb.CreateParameter("@p_shopDescription", promo.ShopDescription);
                parameters[5] = _currentDb.CreateParameter("@p_terminalList", string.Join(";", promo.TerminalList));
                parameters[6] = _currentDb.CreateParameter("@p_syncStamp", DateTime.Now);

                // On PostgreSQL the extendable object data is saved before the Promo row, through
                // the same context.
                if (_currentDb.DbType == DatabaseType.PostgreSQL)
                {
                    ExtendableObjectDataProvider<SalesPromoBE> providerExtendableObject = new ExtendableObjectDataProvider<SalesPromoBE>(_currentDb);
                    providerExtendableObject.Save(promo, false);
                }
                _currentDb.ExecuteCommand(sqlCommand, parameters);

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Overwrites every column except Id in the Promo row with the matching Id, refreshing
        /// syncStamp, with the same TerminalList joining and PostgreSQL step as Insert; the Id
        /// itself is never changed.
        /// </summary>
        private void Update(SalesPromoBE promo)
        {
            DbParameter[] parameters = new DbParameter[7];

            var sqlCommand =
@"Update Promo
    Set
        Description = @p_description,
        InitialDate = @p_initialDate,
        EndDate = @p_endDate,
        ShopDescription = @p_shopDescription,
        TerminalList = @p_terminalList,
        syncStamp = @p_syncStamp
    Where
        Id = @p_id;";
            
            try
            {
               
                parameters[0] = _currentDb.CreateParameter("@p_id", promo.Id);
                parameters[1] = _currentDb.CreateParameter("@p_description", promo.Description);
                parameters[2] = _currentDb.CreateParameter("@p_initialDate", promo.InitialDate);
               
                parameters[3] = _currentDb.CreateParameter("@p_endDate", promo.EndDate);
                parameters[4] = _currentDb.CreateParameter("@p_shopDescription", promo.ShopDescription);
                parameters[5] = _currentDb.CreateParameter("@p_terminalList", string.Join(";", promo.TerminalList));
                parameters[6] = _currentDb.CreateParameter("@p_syncStamp", DateTime.Now);
 
                if (_currentDb.DbType == DatabaseType.PostgreSQL)
                {
                    ExtendableObjectDataProvider<SalesPromoBE> p = new ExtendableObjectDataProvider<SalesPromoBE>(_currentDb);
                    p.Save(promo, false);
                }
                _currentDb.ExecuteCommand(sqlCommand, parameters);
                    
               
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }
       
        /// <summary>
        /// Returns one item by its key of promo id, object id and type, or null; only Percentage,
        /// Quantity and AfterQuantity are loaded.
        /// </summary>
        public PromoItemBE GetPromoItem(int promoId, string itemId, int type)
        {
            return PromoItemSelect(promoId, itemId, type);
        }

        /// <summary>
        /// Returns all items of a promo, ordered by ObjectType, from a fresh query.
        /// </summary>
        public List<PromoItemBE> GetAllForPromo(int promoId)
        {

            return PromoItemSelectAll(promoId);
        }

        /// <summary>
        /// Opens no transaction of its own; when called from Save it runs inside the transaction
        /// Save started.
        /// </summary>
        public void SavePromoItem(PromoItemBE item, bool isNew)
        {
            try
            {
                if (isNew)
                    InsertPromoItem(item);
                else
                    UpdatePromoItem(item);
            }

            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Inserts one PromoObject row; IdPromo, IdObject and ObjectType together identify the row
        /// for UpdatePromoItem, DeletePromoItem and PromoItemSelect. DiscountType and PriceLine are
        /// stored as their integer values and cast back to the enums in GetFromRow.
        /// </summary>
        private void InsertPromoItem(PromoItemBE promoItem)
        {
            DbParameter[] parameters = new DbParameter[9];
 
            var sqlCommand =
@"Insert into PromoObject(
    IdPromo,
    IdObject,
    ObjectType,
    Percentage,
    Quantity,
    AfterQuantity,
    DiscountType,
    PriceLine,
    FixedPrice
    )values(
    @p_idPromo,
    @p_idObject,
    @p_objectType,
    @p_percentage,
    @p_quantity,
    @p_afterQuantity,
    @p_discountType,
    @p_priceLine,
    @p_fixedPrice
    );";

        	try
            {
                parameters[0] = _currentDb.CreateParameter("@p_IdPromo", promoItem.PromoId);
                parameters[1] = _currentDb.CreateParameter("@p_IdObject", promoItem.Id);
                parameters[2] = _currentDb.CreateParameter("@p_ObjectType", promoItem.Type);
                parameters[3] = _currentDb.CreateParameter("@p_Percentage", promoItem.Percentage);
                parameters[4] = _currentDb.CreateParameter("@p_quantity", promoItem.Quantity);
                parameters[5] = _currentDb.CreateParameter("@p_afterQuantity", promoItem.AfterQuantity);
                parameters[6] = _currentDb.CreateParameter("@p_discountType", (int)promoItem.DiscountType);
                parameters[7] = _currentDb.CreateParameter("@p_priceLine", (int)promoItem.PriceLine);
                parameters[8] = _currentDb.CreateParameter("@p_fixedPrice", promoItem.FixedPrice);
                _currentDb.ExecuteCommand(sqlCommand, parameters);
                
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Changes only the six value columns of the row matched by the key of promo id, object id
        /// and type; the key columns themselves cannot be changed this way, so moving an item means
        /// deleting it and inserting it again.
        /// </summary>
        private void UpdatePromoItem(PromoItemBE promoItem)
        {
            DbParameter[] parameters = new DbParameter[9];

            var sqlCommand =
@"Update PromoObject
    Set
        Percentage = @p_percentage,
        Quantity = @p_quantity,
        AfterQuantity = @p_afterQuantity,
        DiscountType = @p_discountType,
        PriceLine = @p_priceLine,
        FixedPrice = @p_fixedPrice
    Where
        IdPromo = @p_idPromo and IdObject = @p_idObject and ObjectType = @p_objecttype;";

        	try
            {
                parameters[0] = _currentDb.CreateParameter("@p_IdPromo", promoItem.PromoId);
                parameters[1] = _currentDb.CreateParameter("@p_IdObject", promoItem.Id);
                parameters[2] = _currentDb.CreateParameter("@p_ObjectType", promoItem.Type);
                parameters[3] = _currentDb.CreateParameter("@p_Percentage", promoItem.Percentage);
                parameters[4] = _currentDb.CreateParameter("@p_quantity", promoItem.Quantity);
                parameters[5] = _currentDb.CreateParameter("@p_afterQuantity", promoItem.AfterQuantity);
                parameters[6] = _currentDb.CreateParameter("@p_discountType", (int)promoItem.DiscountType);
                parameters[7] = _currentDb.CreateParameter("@p_priceLine", (int)promoItem.PriceLine);
                parameters[8] = _currentDb.CreateParameter("@p_fixedPrice", promoItem.FixedPrice);

                _currentDb.ExecuteCommand(sqlCommand, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

        }

        /// <summary>
        /// Removes every item of the promo; a promo with no items simply deletes nothing.
        /// </summary>
        public void DeletePromoItems(int promoId)
        {
            DbParameter[] parameters = new DbParameter[1];

            var sqlCommand = "Delete from PromoObject Where IdPromo = @p_idPromo;";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_idPromo", promoId);

                _currentDb.ExecuteCommand(sqlCommand, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the single item matched by its promo id, object id and type.
        /// </summary>
        public void DeletePromoItem(PromoItemBE promoItem) 
        {
            var sqlCommand =
@"Delete from PromoObject
    Where
        IdPromo = @p_idPromo and IdObject = @p_idObject and ObjectType = @p_objectType;";
            DbParameter[] parameters = new DbParameter[3];            

        	try
            {
                parameters[0] = _currentDb.CreateParameter("@p_idPromo",promoItem.PromoId);
                parameters[1] = _currentDb.CreateParameter("@p_idObject", promoItem.Id);
                parameters[2] = _currentDb.CreateParameter("@p_objectType",promoItem.Type);


                _currentDb.ExecuteCommand(sqlCommand , parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Loads all items of one promo, ordered by ObjectType; a null table from GetDataTable
        /// yields an empty list instead of null.
        /// </summary>
        private List<PromoItemBE> PromoItemSelectAll(int promoId) 
        {
            List<PromoItemBE> returnList = new List<PromoItemBE>();
            
            var sqlCommand =
@"Select
    IdPromo,
    IdObject,
    ObjectType,
    Percentage,
    Quantity,
    AfterQuantity,
    DiscountType,
    PriceLine,
    FixedPrice
From
    PromoObject
Where
    IdPromo = @p_idPromo
Order By ObjectType;";
             
         DbParameter[] parameters = new DbParameter[1];
         parameters[0] = _currentDb.CreateParameter("@p_idPromo", promoId);
        
        	try
            {
                DataTable allRows = _currentDb.GetDataTable(sqlCommand, parameters);

                if (allRows != null)
                {
                    return PromoItemSelectAll(allRows.Rows);
                }

                return returnList;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Converts a DataRow array, as returned by DataTable.Select in GetAll, taking the rows in
        /// array order.
        /// </summary>
        private List<PromoItemBE> PromoItemSelectAll(DataRow[] rows) 
        {

            List<PromoItemBE> returnList = new List<PromoItemBE>();
            for (int i = 0; i < rows.Length; i++)
            {
                returnList.Add(GetFromRow(rows[i]));
            }
            return returnList;
        }
        
        /// <summary>
        /// Converts every row of a whole table, as loaded by PromoItemSelectAll(int).
        /// </summary>
        private List<PromoItemBE> PromoItemSelectAll(DataRowCollection rows) 
        {
            List<PromoItemBE> returnList = new List<PromoItemBE>();

            foreach (DataRow row in rows)
            {
                returnList.Add(GetFromRow(row));
            }

            return returnList;
        }

        /// <summary>
        /// Builds one PromoItemBE from a PromoObject row. PromoId, Type, Percentage and Quantity
        /// are converted without NULL checks, so a NULL in any of them throws. DiscountType,
        /// PriceLine and FixedPrice are read only when the column exists and is not NULL, so rows
        /// from queries lacking them still load with those properties at their defaults.
        /// </summary>
        private PromoItemBE GetFromRow(DataRow row)
        {
            PromoItemBE promoItem = new PromoItemBE();

            promoItem.PromoId = Convert.ToInt32(row["idPromo"]);
            promoItem.Id = row["IdObject"].ToString();
            promoItem.Type = (PromoType)(Convert.ToInt32(row["ObjectType"].ToString()));
            promoItem.Percentage = Convert.ToDecimal(row["Percentage"].ToString());
            promoItem.Quantity = Convert.ToDecimal(row["Quantity"].ToString());
            // The boolean conversion is handed to DbUtil.GetBoolean together with the database
            // type, passing the raw stored value.
            promoItem.AfterQuantity = DbUtil.GetBoolean(_currentDb.DbType,row["AfterQuantity"]);
            if (row.Table.Columns.Contains("DiscountType") && !row.IsNull("DiscountType"))
                promoItem.DiscountType = (CampaignsDiscountType)Convert.ToInt32(row["DiscountType"]);
            if (row.Table.Columns.Contains("PriceLine") && !row.IsNull("PriceLine"))
                promoItem.PriceLine = (PriceLines)Convert.ToInt32(row["PriceLine"]);
            if (row.Table.Columns.Contains("FixedPrice") && !row.IsNull("FixedPrice"))
                promoItem.FixedPrice = Convert.ToDecimal(row["FixedPrice"]);


            return promoItem;
        }

        /// <summary>
        /// Reads at most the first matching row through a data reader and returns null when the
        /// reader is null or has no rows. DiscountType, PriceLine and FixedPrice are not selected,
        /// so they stay at their defaults on the returned item.
        /// </summary>
        private PromoItemBE PromoItemSelect(int promoId, string itemId, int type)
        {
            var sqlCommand =
            @"Select
        Percentage, Quantity, AfterQuantity
    From
        PromoObject
    Where
        IdPromo = @p_idPromo and IdObject = @p_idObject and ObjectType = @p_objectType;";

            DbParameter[] parameters = new DbParameter[3];


            DbDataReader reader = null;
            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_idPromo", promoId);
                parameters[1] = _currentDb.CreateParameter("@p_idObject", itemId);
                parameters[2] = _currentDb.CreateParameter("@p_objectType", type);

                reader = _currentDb.GetDataReader(sqlCommand, parameters);
                // The using block disposes the reader on every exit from it, including when an
                // exception is thrown.
                using (reader)
                {
                    if (reader != null && reader.HasRows)
                    {
                        reader.Read();
                        PromoItemBE promoItem = new PromoItemBE();

                        promoItem.PromoId = promoId;
                        promoItem.Id = itemId;
                        promoItem.Type = ((PromoType)type);

                        // Columns are looked up by name, and a NULL value leaves the matching
                        // property unassigned.
                        int index = reader.GetOrdinal("Percentage");
                        if (!reader.IsDBNull(index))
                        {
                            promoItem.Percentage = reader.GetDecimal(index);
                        }
                        int index2 = reader.GetOrdinal("Quantity");
                        if (!reader.IsDBNull(index2))
                        {
                            promoItem.Quantity = reader.GetDecimal(index2);
                        }
                        int index3 = reader.GetOrdinal("AfterQuantity");
                        if (!reader.IsDBNull(index3))
                        {
                            promoItem.AfterQuantity = reader.GetBoolean(index3);
                        }
                        if (!reader.IsClosed)
                        {
                            reader.Close();
                        }


                        return promoItem;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
                Log.Write(ex);
                throw ex;
            }
        }
 
        /// <summary>
        /// Returns the promos active on the given day with the same date-part comparison and NULL
        /// handling as GetAll(DateTime). It has no MinValue shortcut, and it runs one item query
        /// per promo through PromoItemSelectAll(int) instead of a single batched query.
        /// </summary>
        private List<SalesPromoBE> PromoSelectAll(DateTime date)
        {
            List<SalesPromoBE> returnList = new List<SalesPromoBE>();
            DataTable rows = new DataTable();
            
            var sqlCommand =
@"Select
    Id,
    Description,
    InitialDate,
    EndDate,
    ShopDescription,
    TerminalList
From
    Promo
WHERE DATE( InitialDate ) <= DATE (@p_date)  
	  AND  
	  DATE( EndDate ) >= DATE (@p_date) 
Order By Id; ";

DbParameter[] parameters = new DbParameter[1];

        	try
            {
                parameters[0] = _currentDb.CreateParameter("@p_date",date);
                rows = _currentDb.GetDataTable(sqlCommand,parameters);
        
                for (int i = 0; i < rows.Rows.Count; i++)
                {
                    DataRow row = rows.Rows[i];

                    SalesPromoBE Entity = new SalesPromoBE();
                    if (!row.IsNull("Id"))
                        Entity.Id = Convert.ToInt32(row["Id"].ToString());
                    if (!row.IsNull("Description"))
                        Entity.Description = row["Description"].ToString();
                    if (!row.IsNull("InitialDate"))
                        Entity.InitialDate = Convert.ToDateTime(row["InitialDate"].ToString());
                    if (!row.IsNull("EndDate"))
                        Entity.EndDate = Convert.ToDateTime(row["EndDate"].ToString());
                    if (!row.IsNull("ShopDescription"))
                        Entity.ShopDescription = row["ShopDescription"].ToString();

                    if (!row.IsNull("TerminalList"))
                    {
                        if (row["TerminalList"].ToString().Contains(";"))
                            Entity.TerminalList = row["TerminalList"].ToString().Split(';');
                        else if(!string.IsNullOrEmpty(row["TerminalList"].ToString()))
                            Entity.TerminalList = new string[] { row["TerminalList"].ToString() };
                        else
                            Entity.TerminalList = new string[] { };
                    }

                    Entity.PromoItems = PromoItemSelectAll(Entity.Id);

                    returnList.Add(Entity);
                }
                
                return returnList;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        //Returns the next free promo id
        public int GetNextFreePromoId()
        {
            // Returns the largest numeric Id plus one, or 1 when Promo is empty, because Max
            // yields NULL and ifnull replaces it: ids 1, 2 and 10 give 11, and gaps are not
            // reused, so ids 1 and 3 give 4. The cast makes the comparison numeric so that a text
            // '10' ranks above '9'; SQLite spells it 'as integer', other databases here 'as
            // signed'.
            try
            {
                if (_currentDb.DbType == DatabaseType.SQLite)
                    return Convert.ToInt32(_currentDb.ExecuteScalarCommand("Select ifnull(Max(cast(Id as integer)) + 1, 1) From Promo"));
                else
                    return Convert.ToInt32(_currentDb.ExecuteScalarCommand("Select ifnull( Max(cast(Id as signed)) + 1,1) From Promo"));
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// Throws NotSupportedException on every call; SalesPromoBE instances are populated by Get
        /// and the GetAll overloads.
        /// </summary>
        public void Fill(SalesPromoBE Entity)
        {
            throw new System.NotSupportedException();
        }
    }
}
