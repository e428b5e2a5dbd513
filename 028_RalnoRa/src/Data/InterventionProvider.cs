/*
 * Reads and writes service interventions and their dependent rows through a DbUniversal context.
 * The dependent rows are detail lines stored in ServiceOrderDetails under the intervention's Guid,
 * an hours log, scheduler appointments and, on MySQL, extendable data. Every method that returns
 * whole Intervention objects passes each row through GetIntervention, which fills lookups from the
 * in-memory global lists and runs further queries for equipment, details, hours log and extendable
 * data, so each loaded intervention costs several round trips. Writes go through Save, which opens
 * a transaction and calls Insert or Update; both rewrite details and hours log by
 * delete-then-insert, after which Save syncs the appointment and commits. Further members compute
 * contract hours, logged time, invoice presence and the documents that reference an intervention.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Implements IEntityProvider&lt;Intervention&gt;. The instance holds one database context and
    /// uses it for most statements, while Get(Guid), GetDocumentDetails, GetNextFreeId and
    /// InterventionHoursTotal go straight to Db.CurrentDatabase instead.
    /// </summary>
    public class InterventionProvider : IEntityProvider<Intervention>
    {

        /// <summary>
        /// Context for parameters, commands, transactions and DbType checks. The
        /// AppointmentProvider, ServiceOrderProvider and ExtendableObjectDataProvider instances
        /// created in this class receive this same context, so their statements go through the
        /// context on which Save and Delete started a transaction.
        /// </summary>
        DbUniversal _currentDb;

        /// <summary>
        /// Copies the value of Db.CurrentDatabase at construction time into the field; a later
        /// reassignment of Db.CurrentDatabase does not reach an instance that already exists.
        /// </summary>
        public InterventionProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }
        /// <summary>
        /// Uses the given context for every statement that goes through _currentDb. No null check
        /// is made here, so a null context fails only at the first call that uses it.
        /// </summary>
        public InterventionProvider(DbUniversal context)
        {
            _currentDb = context;
        }
        #region IEntityProvider implementation

        /// <summary>
        /// Select an Intervention by Id
        /// </summary>
        /// <param name="id">Intervention Id</param>
        /// <returns>Entities.Intervention</returns>
        public Intervention Get(int id)
        {
            try
            {
                Intervention intervention = null;
                DbParameter[] parameters = new DbParameter[1];

                parameters[0] = _currentDb.CreateParameter("@p_id", id);
                // The shared GetSelect column list guarantees GetIntervention finds every column
                // it reads by name; only the appended WHERE clause differs between the lookup
                // methods.
                string query = GetSelect() + " WHERE Id = @p_id";
                // When no row matches, the result stays null, so callers must test for null rather
                // than expect an exception for a missing id.
                DataRow dr = _currentDb.GetDataRow(query, parameters);
                if (dr != null)
                {
                    // GetIntervention also runs follow-up queries for equipment, details, hours
                    // log and, on MySQL, extendable data, so this single lookup issues several
                    // statements.
                    intervention = this.GetIntervention(dr);
                }
                return intervention;
            }
            catch (Exception ex)
            {
                // Failures are written to the log and then raised again, so the caller still
                // receives the exception after it is recorded.
                Log.Write(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Select an Intervention by GUID
        /// </summary>
        /// <param name="guid">Intervention Guid</param>
        /// <returns>Entities.Intervention</returns>
        public Intervention Get(Guid guid)
        {
            try
            {
                Intervention intervention = null;
                DbParameter[] parameters = new DbParameter[1];
                parameters[0] = _currentDb.CreateParameter("@p_guid", guid);
                // Two statements go in one batch and both bind @p_guid. The first returns the
                // intervention row and the second its detail lines, which arrive as the second
                // table of the DataSet.
                string query = GetSelect() + " WHERE Guid = @p_guid; " + GetDetailSelect();

                // This batch runs on Db.CurrentDatabase, not on _currentDb, so the context passed
                // to the constructor is not used for this lookup.
                DataSet ds = Db.CurrentDatabase.GetDataSet(query, parameters); // Important: select first SO, after Details				
                // A missing DataSet, a DataSet with no tables or an empty first table all leave
                // the result null.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                {
                    DataRow dr = ds.Tables[0].Rows[0];
                    if (dr == null) return null;
                    intervention = GetIntervention(dr);
                    // GetIntervention has already loaded Details through ServiceOrderProvider; the
                    // second table then replaces them with lines built by GetDetails from the same
                    // ServiceOrderDetails rows.
                    if (ds.Tables[1] != null)
                        intervention.Details = GetDetails(ds.Tables[1]);
                }
                return intervention;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Check if an intervention guid exists
        /// </summary>
        /// <param name="interventionGuid"></param>
        /// <returns></returns>
        public bool Exists(Guid interventionGuid)
        {
            // Unlike the Get overloads there is no try/catch here, so errors reach the caller
            // without being logged.
            DbParameter[] parameters = new DbParameter[1];
            parameters[0] = _currentDb.CreateParameter("@p_guid", interventionGuid);
            // Counts rows instead of loading one, so none of GetIntervention's follow-up queries
            // run. Any count above zero, duplicates included, gives true.
            string query = @"Select count(*) from intervention where guid=@p_guid;";
            return Convert.ToInt32(_currentDb.ExecuteScalarCommand(query, parameters)) > 0;
        }
        /// <summary>
        /// Select an Intervention by GUID
        /// </summary>
        /// <param name="guid">Intervention Guid</param>
        /// <returns>Entities.Intervention</returns>
        public Intervention Get(string guid)
        {
            try
            {
                Intervention intervention = null;
                DbParameter[] parameters = new DbParameter[1];

                // Same lookup as the Guid overload, but with the Guid passed as a string and
                // without the detail batch. Details therefore come only from GetIntervention's own
                // query.
                parameters[0] = _currentDb.CreateParameter("@p_guid", guid);
                string query = GetSelect() + " WHERE Guid = @p_guid";
                DataRow dr = _currentDb.GetDataRow(query, parameters);
                if (dr != null)
                {
                    intervention = this.GetIntervention(dr);
                }
                return intervention;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Select a collection of Intervention
        /// </summary>
        /// <returns>collection of Entities.Intervention</returns>
        public List<Intervention> GetAll()
        {
            try
            {
                // Starts empty, so a null table or a table with no rows yields an empty list
                // rather than null.
                List<Intervention> interventions = new List<Intervention>();
                string query = GetSelect();
                // No filter is applied; every row of the Intervention table is loaded.
                DataTable dt = _currentDb.GetDataTable(query);
                if (dt != null)
                {
                    // Rows are converted one by one in table order. Each GetIntervention call runs
                    // its own follow-up queries, so the cost grows with the row count.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = dt.Rows[i];
                        Intervention intervention = GetIntervention(dr);
                        interventions.Add(intervention);
                    }
                }
                return interventions;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Select a collection of Intervention
        /// </summary>
        /// <returns>collection of Entities.Intervention</returns>
        public List<Intervention> GetAllForUser(int userId)
        {
            try
            {
                List<Intervention> interventions = new List<Intervention>();
                DbParameter[] parameters = new DbParameter[1];

                parameters[0] = _currentDb.CreateParameter("@p_userId", userId);
                // Same row-to-entity path as GetAll, limited to one UserId. An id with no
                // interventions gives an empty list.
                string query = GetSelect() + " WHERE UserId = @p_userId";
                DataTable dt = _currentDb.GetDataTable(query, parameters);
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = dt.Rows[i];
                        Intervention intervention = GetIntervention(dr);
                        interventions.Add(intervention);
                    }
                }
                return interventions;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Delete a Intervention from Database
        /// </summary>
        /// <param name="intervention">Entities.Intervention</param>
        /// <returns>bool</returns>
        public bool Delete(Intervention intervention)
        {
            try
            {
                bool intervOK = false;
                // Started before any delete, so the statements issued through this context are
                // committed together further down.
                _currentDb.StartTransaction();

                DbParameter[] parameters = new DbParameter[1];

                // Rows are matched by Guid, not by Id, so the entity must carry the Guid it was
                // saved with.
                parameters[0] = _currentDb.CreateParameter("@p_guid", intervention.Guid);
                string sqlDelInterv = @"DELETE FROM Intervention WHERE Guid = @p_guid";
                // On MySQL the extendable data is removed before the intervention row itself.
                if (_currentDb.DbType == DbTypes.MYSQL) // Extendable only for mysql
                    new ExtendableObjectDataProvider<Intervention>(_currentDb).Delete(intervention);
                // Only a positive affected-row count counts as success. Deleting an intervention
                // that is already gone returns false and skips the appointment cleanup.
                if (_currentDb.ExecuteCommand(sqlDelInterv, parameters) > 0)
                {
                    intervOK = true;
                }

                if (intervOK)
                {
                    // Also delete the appointment
                    AppointmentProvider appointmentProvider = new AppointmentProvider(_currentDb);
                    // Appointments are found by the intervention Guid, which matches the
                    // InterventionGuid that Save puts on the appointments it creates.
                    appointmentProvider.DeleteFromIntervention(intervention.Guid);
                }

                // Committed whether or not a row was deleted; the return value alone tells the
                // caller which case happened.
                _currentDb.CommitTransaction();

                return intervOK;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }
        /// <summary>
        /// Delete the Interventions of a Service Order from Database
        /// </summary>
        /// <param name="ServiceOrderGuid">Service Order Guid</param>
        /// <returns>bool</returns>
        public bool DeleteFromServiceOrder(Guid ServiceOrderGuid)
        {
            try
            {

                DbParameter[] parameters = new DbParameter[1];

                parameters[0] = _currentDb.CreateParameter("@p_guid", ServiceOrderGuid);
                // Physically removes every intervention of the service order. Returns true when at
                // least one row was removed and false when none matched.
                string sqlDelInterv = @"DELETE FROM Intervention WHERE ServiceOrderGuid = @p_guid";
                if (_currentDb.ExecuteCommand(sqlDelInterv, parameters) > 0)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Mark the Interventions of a Service Order as deleted
        /// </summary>
        /// <param name="ServiceOrderGuid">Service Order Guid</param>
        /// <param name="DeleteDate">Deletion date</param>
        /// <returns>bool</returns>
        public bool VoidFromServiceOrder(Guid ServiceOrderGuid, DateTime DeleteDate)
        {
            try
            {

                DbParameter[] parameters = new DbParameter[2];

                parameters[0] = _currentDb.CreateParameter("@p_guid", ServiceOrderGuid);
                parameters[1] = _currentDb.CreateParameter("@p_deleteDate", DeleteDate);
                // Soft delete: the rows stay in the table, with Deleted set and DeletedDate taken
                // from the caller's value. True means at least one row was affected.
                string sqlDelInterv = @"UPDATE Intervention SET Deleted=1, DeletedDate=@p_deleteDate WHERE ServiceOrderGuid = @p_guid";
                if (_currentDb.ExecuteCommand(sqlDelInterv, parameters) > 0)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }


        /// <summary>
        /// save the Details of an Intervention into DataBase
        /// </summary>
        /// <param name="intervention">Entities.Intervention</param>
        private void SaveDetails(Intervention intervention)
        {
            // Delete all Details from the intervention and add the new ones
            string sqlDel = "Delete from ServiceOrderDetails where ServiceOrderGuid = @p_serviceOrderGuid;";


            // The ON DUPLICATE KEY clause is MySQL syntax. If an inserted line collides with an
            // existing key, that row is updated in place with the new values instead of the
            // statement failing.
            string sqlIns = @"
				INSERT INTO ServiceOrderDetails
				(
					Guid, ServiceOrderGuid, ItemKeyId, ItemGroupId, ItemDescription, ItemType,
					Quantity, RetailPrice, NetPrice, TaxId, TaxValue, SerialNumber, IMEI
				)
				VALUES
				(
					@p_guid, @p_serviceOrderGuid, @p_itemKeyId, @p_itemGroupId, @p_itemDescription, @p_itemType,
					@p_quantity, @p_retailPrice, @p_netPrice, @p_taxId, @p_taxValue, @p_serialNumber, @p_imei
				)
				ON DUPLICATE KEY
				UPDATE 
					ServiceOrderGuid = @p_serviceOrderGuid,
					ItemKeyId		 = @p_itemKeyId,
					ItemGroupId		 = @p_itemGroupId,
					ItemDescription	 = @p_itemDescription,
					ItemType		 = @p_itemType,
					Quantity		 = @p_quantity,
					RetailPrice		 = @p_retailPrice,
					NetPrice		 = @p_netPrice,
					TaxId			 = @p_taxId,
					TaxValue		 = @p_taxValue,
					SerialNumber	 = @p_serialNumber,
					Imei		 	 = @p_imei;";

            ServiceOrderDetail interDetail = null;

            DbParameter[] parameters = new DbParameter[1];
            // Detail lines of an intervention are stored in ServiceOrderDetails with the
            // intervention's own Guid in ServiceOrderGuid. That is how GetDocumentDetails,
            // GetDetailSelect and ServiceOrderProvider find them again.
            parameters[0] = _currentDb.CreateParameter("@p_serviceOrderGuid", intervention.Guid);
            // All stored lines are removed first, so lines dropped from Details disappear and the
            // loop below recreates the current set.
            _currentDb.ExecuteCommand(sqlDel, parameters);

            // Details must not be null. An empty collection leaves the intervention with no lines
            // once the delete above has run.
            for (int i = 0; i < intervention.Details.Count; i++)
            {
                interDetail = intervention.Details[i];
                // A line without a Guid gets a new one, written back onto the entity, so a second
                // save of the same object reuses that Guid.
                if (interDetail.Guid == Guid.Empty)
                    interDetail.Guid = Guid.NewGuid();

                parameters = new DbParameter[13];

                parameters[0] = _currentDb.CreateParameter("@p_guid", interDetail.Guid);
                parameters[1] = _currentDb.CreateParameter("@p_serviceOrderGuid", intervention.Guid);
                parameters[2] = _currentDb.CreateParameter("@p_itemKeyId", interDetail.ItemKeyId);
                // Item, ItemGroup, Price and TaxValue are dereferenced without checks, so every
                // line needs all four set before it is saved.
                parameters[3] = _currentDb.CreateParameter("@p_itemGroupId", interDetail.ItemGroup.Id);
                parameters[4] = _currentDb.CreateParameter("@p_itemDescription", interDetail.Item.Description);
                parameters[5] = _currentDb.CreateParameter("@p_itemType", interDetail.Item.ItemType);
                parameters[6] = _currentDb.CreateParameter("@p_quantity", interDetail.Quantity);
                // RetailPrice receives the tax-included price and NetPrice the net one. GetDetails
                // reads them back into the same two Price fields.
                parameters[7] = _currentDb.CreateParameter("@p_retailPrice", interDetail.Price.TaxIncludedPrice);
                parameters[8] = _currentDb.CreateParameter("@p_netPrice", interDetail.Price.NetPrice);
                // The tax column is written from DefaultTaxId, while the stored rate comes from
                // TaxValue.Tax.
                parameters[9] = _currentDb.CreateParameter("@p_taxId", interDetail.DefaultTaxId);
                parameters[10] = _currentDb.CreateParameter("@p_taxValue", interDetail.TaxValue.Tax);
                parameters[11] = _currentDb.CreateParameter("@p_serialNumber", interDetail.SerialNumber);
                parameters[12] = _currentDb.CreateParameter("@p_imei", interDetail.Imei);

                // One statement runs per line; the affected-row count is not checked.
                _currentDb.ExecuteCommand(sqlIns, parameters);
            }

        }

        /// <summary>
        /// Get an Intervention's Details from Database
        /// </summary>
        /// <param name="document">Entities.Intervention</param>
        public void FillDocumentDetails(Intervention document)
        {
            // Replaces Details with a freshly loaded collection, dropping any unsaved edits held
            // in the previous one.
            document.Details = GetDocumentDetails(document);
        }

        /// <summary>
        /// Get an Intervention's Details from Database
        /// </summary>
        /// <param name="document">Entities.Intervention</param>
        public ObservableCollection<ServiceOrderDetail> GetDocumentDetails(Intervention document)
        {
            // Selects the same columns as GetDetailSelect, so GetDetails can map the result of
            // either query.
            string query = @"
				SELECT
					Guid, ServiceOrderGuid, ItemKeyId, ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice, NetPrice, TaxId, TaxValue, SerialNumber, IMEI
                FROM ServiceOrderDetails
                WHERE ServiceOrderGuid = @p_guid;";


            DbParameter[] parameters = new DbParameter[1];
            parameters[0] = _currentDb.CreateParameter("@p_guid", document.Guid);
            // Runs on Db.CurrentDatabase rather than on _currentDb.
            DataTable dtDocuments = Db.CurrentDatabase.GetDataTable(query, parameters);

            // A null table is turned into an exception, while an empty table gives an empty
            // collection.
            if (dtDocuments != null)
                return GetDetails(dtDocuments);
            else
                throw new Exception("Error getting service order details from database");
        }


        /// <summary>
        /// Get a collection of documents details from a DataTable
        /// </summary>
        /// <param name="dataTable">DataTable</param>
        private ObservableCollection<ServiceOrderDetail> GetDetails(DataTable dataTable)
        {
            // Maps each row of a detail result to a ServiceOrderDetail. Item, item group and tax
            // are resolved from the global lists, so the lines carry full objects without further
            // queries.
            ObservableCollection<ServiceOrderDetail> details = new ObservableCollection<ServiceOrderDetail>();
            try
            {
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    DataRow dr = dataTable.Rows[i];

                    ServiceOrderDetail interDetail = new ServiceOrderDetail();
                    interDetail.State = DetailStateType.Changed;

                    if (!dr.IsNull("Guid"))
                        interDetail.Guid = new Guid(dr["Guid"].ToString());

                    if (!dr.IsNull("ServiceOrderGuid"))
                        interDetail.DocumentGuid = new Guid(dr["ServiceOrderGuid"].ToString());

                    if (!dr.IsNull("SerialNumber"))
                        interDetail.SerialNumber = dr["SerialNumber"].ToString();

                    if (!dr.IsNull("IMEI"))
                        interDetail.Imei = dr["IMEI"].ToString();

                    if (!dr.IsNull("ItemKeyId"))
                    {
                        // When the item key is in the global item cache, the detail receives a
                        // clone of the cached item, so edits to the line never alter the shared
                        // cache entry. The key is kept either way (the line is saved by it).
                        if (RalnoRa.Utils.GlobalVars.GlobalDictionaryItems.ContainsKey(dr["ItemKeyId"].ToString()))
                        {
                            interDetail.Item = RalnoRa.Utils.GlobalVars.GlobalDictionaryItems[dr["ItemKeyId"].ToString()].Clone();
                        }
                        interDetail.ItemKeyId = dr["ItemKeyId"].ToString();

                        // ItemType is read only when ItemKeyId is present. It overrides the value
                        // on the item, including a clone taken from the cache.
                        if (!dr.IsNull("ItemType"))
                            interDetail.Item.ItemType = Convert.ToInt32(dr["ItemType"].ToString());
                    }

                    // A known group id gets a clone of the global group. An unknown id gets a bare
                    // ItemGroupBE holding only the Id, so SaveDetails can still write ItemGroup.Id
                    // back.
                    if (!dr.IsNull("ItemGroupId"))
                    {
                        int _itemGroupId = Convert.ToInt32(dr["ItemGroupId"].ToString());
                        if (RalnoRa.Utils.GlobalVars.GlobalListItemGroups.Any(x => x.Id == _itemGroupId))
                        {
                            interDetail.ItemGroup = RalnoRa.Utils.GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == _itemGroupId).Clone();
                        }
                        else
                        {
                            interDetail.ItemGroup = new ItemGroupBE();
                            interDetail.ItemGroup.Id = _itemGroupId;
                        }
                    }

                    // Price is built only when both price columns are present. With either one
                    // missing, the line keeps whatever Price the ServiceOrderDetail constructor
                    // gave it.
                    if (!dr.IsNull("RetailPrice") && !dr.IsNull("NetPrice"))
                    {
                        interDetail.Price = new CommonStructures.Price()
                        {
                            NetPrice = StringUtils.StringToDecimal(dr["NetPrice"].ToString()),
                            TaxIncludedPrice = StringUtils.StringToDecimal(dr["RetailPrice"].ToString())
                        };
                    }

                    if (!dr.IsNull("TaxValue"))
                    {
                        int _itemGroupId = Convert.ToInt32(dr["ItemGroupId"].ToString());
                        if (RalnoRa.Utils.GlobalVars.GlobalListItemGroups.Any(x => x.Id == _itemGroupId))
                        {
                            interDetail.ItemGroup = RalnoRa.Utils.GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == _itemGroupId).Clone();
                        }
                        else
                        {
                            interDetail.ItemGroup = new ItemGroupBE();
                            interDetail.ItemGroup.Id = _itemGroupId;
                        }
                    }

                    // A tax found in GlobalListTaxes becomes a new TaxValue copied field by field,
                    // and in that case DefaultTaxId is not set here. An unknown tax id is kept
                    // only as DefaultTaxId.
                    if (!dr.IsNull("TaxId"))
                    {
                        // Check if there is any change on the current tax
                        int taxId = Convert.ToInt32(dr["TaxId"]);
                        if (Utils.GlobalVars.GlobalListTaxes.Any(x => x.Id == taxId))
                        {
                            XConfigTaxesBE _taxBE = Utils.GlobalVars.GlobalListTaxes.FirstOrDefault(x => x.Id == taxId);
                            if (_taxBE != null)
                            {
                                interDetail.TaxValue = new TaxValue();
                                interDetail.TaxValue.Id = _taxBE.Id;
                                interDetail.TaxValue.Tax = _taxBE.Tax;
                                interDetail.TaxValue.TaxCode = _taxBE.TaxCode;
                                interDetail.TaxValue.TaxType = _taxBE.TaxType;
                                interDetail.TaxValue.Description = _taxBE.Description;
                                interDetail.TaxValue.DocumentDescription = _taxBE.DocumentDescription;
                                interDetail.TaxValue.ExemptionKeyId = _taxBE.ExemptionKeyId;
                                // The three amounts start at zero; only the rate and the
                                // descriptive fields come from the configuration.
                                interDetail.TaxValue.TaxAmount = 0;
                                interDetail.TaxValue.TaxIncidenceAmount = 0;
                                interDetail.TaxValue.TaxTotalAmount = 0;
                            }
                        }
                        else
                        {
                            interDetail.DefaultTaxId = Convert.ToInt32(dr["TaxId"].ToString());
                        }
                    }

                    // The stored rate overrides the one copied from configuration. For example, a
                    // configured Tax of 23 and a stored TaxValue of 13 leave the line with Tax 13.
                    if (!dr.IsNull("TaxValue"))
                        interDetail.TaxValue.Tax = StringUtils.StringToDecimal(dr["TaxValue"].ToString());

                    // The text saved from Item.Description is read back into the line's own
                    // Description, not onto the item.
                    if (!dr.IsNull("ItemDescription"))
                        interDetail.Description = dr["ItemDescription"].ToString();
                    if (!dr.IsNull("Quantity"))
                        interDetail.Quantity = StringUtils.StringToDecimal(dr["Quantity"].ToString());

                    details.Add(interDetail);
                }
                return details;
            }
            catch (Exception ex)
            {
                // The exception is passed on to the caller without being logged here.
                throw ex;
            }
        }


        /// <summary>
        /// save an intervention in DataBase
        /// </summary>
        /// <param name="Entity">Entities.Intervention</param>
        /// <param name="isNew">bool</param>
        public bool Save(Intervention Entity, bool isNew)
        {
            try
            {

                // One transaction covers the intervention row, its details and hours log,
                // extendable data on MySQL and the appointment, all issued through _currentDb.
                _currentDb.StartTransaction();

                // isNew chooses between Insert and Update. Inside Insert, the entity's own IsNew
                // flag and Id decide whether an explicit Id is written.
                if (isNew)
                {
                    Insert(Entity);
                }
                else
                {
                    Update(Entity);
                }
                // Only interventions flagged ToScheduler and not attached to a service order get
                // an appointment.
                if (Entity.ToScheduler && Entity.ServiceOrderGuid == Guid.Empty)
                {
                    AppointmentProvider appointmentProvider = new AppointmentProvider(_currentDb);

                    AppointmentBE _app = new AppointmentBE();
                    _app.InterventionGuid = Entity.Guid;
                    // For Id 42 and Type "Repair", the placeholders make the subject end in "42
                    // (Repair) ", with a trailing space after the fixed prefix.
                    _app.Subject = string.Format("Intervenção: {0} ({1}) ", Entity.Id.ToString(), Entity.Type);
                    // Description and Problem are joined by a blank line.
                    _app.Description = string.Format("{0}\n\n{1}", Entity.Description, Entity.Problem);
                    // The appointment spans from OpeningTime to EstimatedConclusion.
                    _app.StartTime = Entity.OpeningTime;
                    _app.EndTime = Entity.EstimatedConclusion;
                    _app.EntityKeyId = Entity.EntityKeyId;
                    _app.Location = string.Empty;
                    // Only an EntityKeyId of exactly "0" leaves EntityType empty. Any other value,
                    // including null or an empty string, gets Entity's full type name followed by
                    // the suffix in the literal.
                    _app.EntityType = Entity.EntityKeyId != "0" ? typeof(RalnoRa.Entities.Entity).FullName + ", RalnoRa.NET" : string.Empty;
                    _app.ReminderInfo = string.Empty;
                    // This will only work for System Generated Appointments, no way to change POI later on
                    if (RalnoRa.Utils.GlobalVars.GlobalListSchedulerResources.Any(x => x.KeyId == Entity.User.SchedulerResource))
                    {
                        // Every scheduler resource whose KeyId equals the user's SchedulerResource
                        // is attached; with no match, ResourceIds keeps the AppointmentBE default.
                        // Entity.User must be set, because its SchedulerResource is read for each
                        // resource checked.
                        var resList = RalnoRa.Utils.GlobalVars.GlobalListSchedulerResources.Where(x => x.KeyId == Entity.User.SchedulerResource).ToList();
                        _app.ResourceIds = new List<int>();

                        foreach (var item in resList)
                            _app.ResourceIds.Add(item.Id);
                    }


                    // The existing appointment is looked up in GlobalListAppointments, not in the
                    // database, so an appointment absent from that list leads to an insert.
                    AppointmentBE _oriApp = RalnoRa.Utils.GlobalVars.GlobalListAppointments.FirstOrDefault(x => x.InterventionGuid == Entity.Guid);
                    if (_oriApp != null && _oriApp != null)
                    {
                        // Carrying over the cached Id makes the save an update of that
                        // appointment.
                        _app.Id = _oriApp.Id;
                        appointmentProvider.Save(_app, false);
                    }
                    else
                    {
                        appointmentProvider.Save(_app, true);
                    }
                }
                // The commit is reached only when every earlier step succeeded. An exception goes
                // to the catch, which logs and rethrows without committing here.
                _currentDb.CommitTransaction();
                // Success is always reported as true; failures surface as exceptions, never as
                // false.
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Insert an Intervention Entity into Database
        /// </summary>
        /// <param name="intervention">Entities.Intervention</param>
        private void Insert(Intervention intervention)
        {
            // Both statements share this parameter array, so @p_id is bound even when the chosen
            // statement does not use it.
            DbParameter[] parameters = new DbParameter[27];

            string query;
            if (intervention.IsNew && intervention.Id == 0)//SQLite has a problem, it doesn't have a AUTO_INCREMENT column, it has a workaround, but it doens't translate IIF(@p_id = 0, NULL, @p_id)
            {
                // The Id column is left out so the database assigns it. The trailing SELECT in the
                // same batch then reads the new Id back by Guid.
                query = @"INSERT INTO Intervention
		          (
		            Guid, ServiceOrderGuid, ServiceOrderNumber, ServiceOrderSerie, Type, Status, Description, UserId, EquipmentId, EntityKeyId, EstimatedConclusion, OpeningTime, ClosureTime, DiscountTime, CommuteTime, Problem, Solution, PrivateObs, Concluded, Urgent, External, InvoiceGuid, CommuteTimeItemId, DiscountTimeItemId, EntityContractId, ToScheduler
		          )
		          VALUES
		          (
		            @p_Guid, @p_soGuid, @p_soNumber, @p_soSerie, @p_type, @p_status, @p_description, @p_userId, @p_equipmentId, @p_entityKeyId, @p_estimatedConclusion, @p_openingTime, @p_closureTime, @p_discountTime, @p_commuteTime, @p_problem, @p_solution, @p_privateObs, @p_concluded, @p_urgent, @p_external, @p_invoiceGuid, @p_commuteTimeItemId, @p_discountTimeItemId, @p_entityContractId, @p_toScheduler
		          ); Select Id from Intervention Where Guid = @p_Guid;";
            }
            else
            {
                // Otherwise the entity's Id is written explicitly.
                query = @"INSERT INTO Intervention
		          (
		            id,Guid, ServiceOrderGuid, ServiceOrderNumber, ServiceOrderSerie, Type, Status, Description, UserId, EquipmentId, EntityKeyId, EstimatedConclusion, OpeningTime, ClosureTime, DiscountTime, CommuteTime, Problem, Solution, PrivateObs, Concluded, Urgent, External, InvoiceGuid, CommuteTimeItemId, DiscountTimeItemId, EntityContractId, ToScheduler
		          )
		          VALUES
		          (
		            @p_id, @p_Guid, @p_soGuid, @p_soNumber, @p_soSerie, @p_type, @p_status, @p_description, @p_userId, @p_equipmentId, @p_entityKeyId, @p_estimatedConclusion, @p_openingTime, @p_closureTime, @p_discountTime, @p_commuteTime, @p_problem, @p_solution, @p_privateObs, @p_concluded, @p_urgent, @p_external, @p_InvoiceGuid, @p_commuteTimeItemId, @p_discountTimeItemId, @p_entityContractId, @p_toScheduler
		          ); Select Id from Intervention Where Guid = @p_Guid;";
            }

            // Guid must already be set, because nothing here generates one, and the details, hours
            // log and appointment are all keyed on it.
            parameters[0] = _currentDb.CreateParameter("@p_Guid", intervention.Guid);
            parameters[1] = _currentDb.CreateParameter("@p_soGuid", intervention.ServiceOrderGuid);
            parameters[2] = _currentDb.CreateParameter("@p_soNumber", intervention.ServiceOrderNumber);
            parameters[3] = _currentDb.CreateParameter("@p_soSerie", intervention.ServiceOrderSerie);
            // A null Type is written as an empty string on insert.
            parameters[4] = _currentDb.CreateParameter("@p_type", intervention.Type ?? "");
            parameters[5] = _currentDb.CreateParameter("@p_status", intervention.Status);
            parameters[6] = _currentDb.CreateParameter("@p_description", intervention.Description);
            parameters[7] = _currentDb.CreateParameter("@p_userId", intervention.UserId);
            parameters[8] = _currentDb.CreateParameter("@p_equipmentId", intervention.EquipmentId);
            parameters[9] = _currentDb.CreateParameter("@p_entityKeyId", intervention.EntityKeyId);
            parameters[10] = _currentDb.CreateParameter("@p_estimatedConclusion", intervention.EstimatedConclusion);
            parameters[11] = _currentDb.CreateParameter("@p_openingTime", intervention.OpeningTime);
            parameters[12] = _currentDb.CreateParameter("@p_closureTime", intervention.ClosureTime);
            // SpentHours is stored in DiscountTime and Kms in CommuteTime, with their item ids in
            // the matching ItemId columns. GetIntervention maps them back the same way.
            parameters[13] = _currentDb.CreateParameter("@p_discountTime", intervention.SpentHours);
            parameters[14] = _currentDb.CreateParameter("@p_commuteTime", intervention.Kms);
            parameters[15] = _currentDb.CreateParameter("@p_problem", intervention.Problem);
            parameters[16] = _currentDb.CreateParameter("@p_solution", intervention.Solution);
            parameters[17] = _currentDb.CreateParameter("@p_privateObs", intervention.PrivateObs);
            parameters[18] = _currentDb.CreateParameter("@p_concluded", intervention.Concluded);
            parameters[19] = _currentDb.CreateParameter("@p_urgent", intervention.Urgent);
            parameters[20] = _currentDb.CreateParameter("@p_external", intervention.External);
            parameters[21] = _currentDb.CreateParameter("@p_id", intervention.Id);
            parameters[22] = _currentDb.CreateParameter("@p_invoiceGuid", intervention.InvoiceGuid);
            parameters[23] = _currentDb.CreateParameter("@p_commuteTimeItemId", intervention.KmsItemId);
            parameters[24] = _currentDb.CreateParameter("@p_discountTimeItemId", intervention.SpentHoursItemId);
            parameters[25] = _currentDb.CreateParameter("@p_entityContractId", intervention.EntityContractId);
            parameters[26] = _currentDb.CreateParameter("@p_toScheduler", intervention.ToScheduler);

            //Extended Data For MySql
            if (_currentDb.DbType == DbTypes.MYSQL) // Extendable data only for mysql
                new RalnoRa.Data.Providers.ExtendableObjectDataProvider<RalnoRa.Entities.Intervention>(_currentDb).Save(intervention, false);

            // The returned row supplies the Id. When the row or its Id is null, the entity keeps
            // the Id it already had.
            DataRow dr = _currentDb.GetDataRow(query, parameters);

            if (dr != null && !dr.IsNull("Id"))
            {
                intervention.Id = Convert.ToInt32(dr["Id"].ToString());
            }

            // Details and hours log are written after the row, keyed on the same Guid.
            this.SaveDetails(intervention);
            this.SaveHoursLog(intervention);
        }


        /// <summary>
        /// Update an Intervention Entity into Database
        /// </summary>
        /// <param name="intervention">Entities.Intervention</param>
        private void Update(Intervention intervention)
        {
            DbParameter[] parameters = new DbParameter[27];

            // Rows are matched by Guid, and this statement does not change Id.
            string query = @"UPDATE Intervention
                    SET 
                        ServiceOrderGuid = @p_soGuid,
                        ServiceOrderNumber = @p_soNumber,
                        ServiceOrderSerie = @p_soSerie,
                        Type = @p_type,
                        Status = @p_status,
                        Description = @p_description,
                        UserId = @p_userId,
                        EquipmentId = @p_equipmentId, 
                        EntityKeyId = @p_entityKeyId,
                        EstimatedConclusion = @p_estimatedConclusion,
                        OpeningTime = @p_openingTime,
                        ClosureTime = @p_closureTime,
                        DiscountTime = @p_discountTime,
                        CommuteTime  = @p_commuteTime,
                        Problem  = @p_problem,
                        Solution  = @p_solution,
                        PrivateObs  = @p_privateObs,
                        Concluded  = @p_concluded,
                        Urgent  = @p_urgent,
                        External  = @p_external,
                        InvoiceGuid= @p_invoiceGuid,
                        CommuteTimeItemId = @p_commuteTimeItemId,
                        DiscountTimeItemId = @p_discountTimeItemId,
                        EntityContractId = @p_entityContractId,
                        ToScheduler = @p_toScheduler
                    WHERE Guid = @p_Guid;
                    ";

            parameters[0] = _currentDb.CreateParameter("@p_Guid", intervention.Guid);
            parameters[1] = _currentDb.CreateParameter("@p_Id", intervention.Id);
            parameters[2] = _currentDb.CreateParameter("@p_soGuid", intervention.ServiceOrderGuid);
            parameters[3] = _currentDb.CreateParameter("@p_soNumber", intervention.ServiceOrderNumber);
            parameters[4] = _currentDb.CreateParameter("@p_soSerie", intervention.ServiceOrderSerie);
            parameters[5] = _currentDb.CreateParameter("@p_type", intervention.Type);
            parameters[6] = _currentDb.CreateParameter("@p_status", intervention.Status);
            parameters[7] = _currentDb.CreateParameter("@p_description", intervention.Description);
            parameters[8] = _currentDb.CreateParameter("@p_userId", intervention.UserId);
            parameters[9] = _currentDb.CreateParameter("@p_equipmentId", intervention.EquipmentId);
            parameters[10] = _currentDb.CreateParameter("@p_entityKeyId", intervention.EntityKeyId);
            parameters[11] = _currentDb.CreateParameter("@p_estimatedConclusion", intervention.EstimatedConclusion);
            parameters[12] = _currentDb.CreateParameter("@p_openingTime", intervention.OpeningTime);
            parameters[13] = _currentDb.CreateParameter("@p_closureTime", intervention.ClosureTime);
            parameters[14] = _currentDb.CreateParameter("@p_discountTime", intervention.SpentHours);
            parameters[15] = _currentDb.CreateParameter("@p_commuteTime", intervention.Kms);
            parameters[16] = _currentDb.CreateParameter("@p_problem", intervention.Problem);
            parameters[17] = _currentDb.CreateParameter("@p_solution", intervention.Solution);
            parameters[18] = _currentDb.CreateParameter("@p_privateObs", intervention.PrivateObs);
            parameters[19] = _currentDb.CreateParameter("@p_concluded", intervention.Concluded);
            parameters[20] = _currentDb.CreateParameter("@p_urgent", intervention.Urgent);
            parameters[21] = _currentDb.CreateParameter("@p_external", intervention.External);
            parameters[22] = _currentDb.CreateParameter("@p_invoiceGuid", intervention.InvoiceGuid);
            parameters[23] = _currentDb.CreateParameter("@p_commuteTimeItemId", intervention.KmsItemId);
            parameters[24] = _currentDb.CreateParameter("@p_discountTimeItemId", intervention.SpentHoursItemId);
            parameters[25] = _currentDb.CreateParameter("@p_entityContractId", intervention.EntityContractId);
            parameters[26] = _currentDb.CreateParameter("@p_toScheduler", intervention.ToScheduler);

            //Extended Data For MySql
            if (_currentDb.DbType == DbTypes.MYSQL) // Extendable data only for mysql
                new RalnoRa.Data.Providers.ExtendableObjectDataProvider<RalnoRa.Entities.Intervention>(_currentDb).Save(intervention, false);

            // The affected-row count is ignored, so updating a Guid that is not in the table still
            // goes on to rewrite details and hours log.
            _currentDb.ExecuteCommand(query, parameters);
            this.SaveDetails(intervention);
            this.SaveHoursLog(intervention);
        }

        #endregion

        #region Private Methods


        /// <summary>
        /// Intervention table columns for select actions
        /// </summary>
        /// <returns></returns>
        private string GetSelect()
        {
            // Ends with a space after the table name so callers can append a WHERE clause.
            // GetIntervention reads every listed column by name, so a new column must be added
            // both here and there.
            return @"SELECT
                        Id,
                        Guid,
                        ServiceOrderGuid,
                        ServiceOrderNumber,
                        ServiceOrderSerie,
                        Type,
                        Status,
                        Description,
                        UserId,
                        EquipmentId,
                        EntityKeyId,
                        EstimatedConclusion,
                        OpeningTime,
                        ClosureTime,
                        DiscountTime,
                        CommuteTime,
                        Problem,
                        Solution,
                        PrivateObs,
                        Concluded,
                        Urgent,
                        External,
                        InvoiceGuid,
                        CommuteTimeItemId,
                        DiscountTimeItemId,
                        EntityContractId,
                        ToScheduler
                    FROM Intervention ";
        }

        private string GetDetailSelect()
        {
            return @"SELECT Guid, ServiceOrderGuid, ItemKeyId, ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice, NetPrice, TaxId, TaxValue, SerialNumber, IMEI
                        FROM ServiceOrderDetails
                        WHERE ServiceOrderGuid = @p_guid; ";
        }

        /// <summary>
        /// Builds a full Intervention from one row. Non-null columns are copied and some text
        /// fields default to empty. Lookups come from the global caches, and Details, HoursLog,
        /// Equipment and extendable data are loaded with further queries.
        /// </summary>
        public Intervention GetIntervention(DataRow dr)
        {
            Intervention intervention = new Intervention();

            if (!dr.IsNull("Id"))
                intervention.Id = Convert.ToInt32(dr["Id"].ToString());

            Guid GuidCachedID;
            if (!dr.IsNull("Guid"))
            {
                // TryParse sets the out value to Guid.Empty when the text does not parse, so a
                // malformed value yields an empty Guid instead of an exception.
                Guid.TryParse(dr["Guid"].ToString(), out GuidCachedID);
            }
            else
            {
                GuidCachedID = default(Guid);
            }
            intervention.Guid = GuidCachedID;

            Guid ServiceOrderGuidCachedID;
            if (!dr.IsNull("ServiceOrderGuid"))
            {
                Guid.TryParse(dr["ServiceOrderGuid"].ToString(), out ServiceOrderGuidCachedID);
            }
            else
            {
                ServiceOrderGuidCachedID = default(Guid);
            }
            intervention.ServiceOrderGuid = ServiceOrderGuidCachedID;

            if (!dr.IsNull("ServiceOrderNumber"))
                intervention.ServiceOrderNumber = Convert.ToInt32(dr["ServiceOrderNumber"].ToString());

            if (!dr.IsNull("ServiceOrderSerie"))
                intervention.ServiceOrderSerie = Convert.ToInt32(dr["ServiceOrderSerie"].ToString());

            if (!dr.IsNull("Type"))
                intervention.Type = dr["Type"].ToString();

            if (!dr.IsNull("Description"))
                intervention.Description = dr["Description"].ToString();

            if (!dr.IsNull("UserId"))
                intervention.UserId = Convert.ToInt32(dr["UserId"].ToString());

            if (!dr.IsNull("EquipmentId"))
                intervention.EquipmentId = Convert.ToInt32(dr["EquipmentId"].ToString());

            if (!dr.IsNull("EntityKeyId"))
                intervention.EntityKeyId = dr["EntityKeyId"].ToString();

            if (!dr.IsNull("EstimatedConclusion"))
                intervention.EstimatedConclusion = Convert.ToDateTime(dr["EstimatedConclusion"].ToString());

            if (!dr.IsNull("OpeningTime"))
                intervention.OpeningTime = Convert.ToDateTime(dr["OpeningTime"].ToString());

            if (!dr.IsNull("ClosureTime"))
                intervention.ClosureTime = Convert.ToDateTime(dr["ClosureTime"].ToString());

            // DiscountTime holds SpentHours and CommuteTime holds Kms, mirroring Insert and
            // Update.
            if (!dr.IsNull("DiscountTime"))
                intervention.SpentHours = RalnoRa.Utils.StringUtils.StringToDecimal(dr["DiscountTime"].ToString());

            if (!dr.IsNull("CommuteTime"))
                intervention.Kms = RalnoRa.Utils.StringUtils.StringToDecimal(dr["CommuteTime"].ToString());

            // Problem, Solution, PrivateObs and Status fall back to empty strings; the other text
            // fields keep their defaults when the column is null.
            if (!dr.IsNull("Problem"))
                intervention.Problem = dr["Problem"].ToString();
            else
                intervention.Problem = string.Empty;

            if (!dr.IsNull("Solution"))
                intervention.Solution = dr["Solution"].ToString();
            else
                intervention.Solution = string.Empty;

            if (!dr.IsNull("PrivateObs"))
                intervention.PrivateObs = dr["PrivateObs"].ToString();
            else
                intervention.PrivateObs = string.Empty;

            // Flags go through DbUtil.GetBoolean together with the DbType, which is passed in for
            // each read.
            if (!dr.IsNull("Concluded"))
                intervention.Concluded = DbUtil.GetBoolean(_currentDb.DbType, dr["Concluded"]);

            if (!dr.IsNull("Urgent"))
                intervention.Urgent = DbUtil.GetBoolean(_currentDb.DbType, dr["Urgent"]);

            if (!dr.IsNull("External"))
                intervention.External = DbUtil.GetBoolean(_currentDb.DbType, dr["External"]);

            // Unlike Guid and ServiceOrderGuid, InvoiceGuid uses the Guid constructor, which
            // throws on malformed text.
            if (!dr.IsNull("InvoiceGuid"))
                intervention.InvoiceGuid = new Guid(dr["InvoiceGuid"].ToString());

            if (!dr.IsNull("Status"))
                intervention.Status = dr["Status"].ToString();
            else
                intervention.Status = string.Empty;

            if (!dr.IsNull("DiscountTimeItemId"))
                intervention.SpentHoursItemId = dr["DiscountTimeItemId"].ToString();

            if (!dr.IsNull("CommuteTimeItemId"))
                intervention.KmsItemId = dr["CommuteTimeItemId"].ToString();

            if (!dr.IsNull("EntityContractId"))
                intervention.EntityContractId = Convert.ToInt32(dr["EntityContractId"].ToString());

            if (!dr.IsNull("ToScheduler"))
                intervention.ToScheduler = DbUtil.GetBoolean(_currentDb.DbType, dr["ToScheduler"]);

            // Customer is filled only when the key is present in GlobalDictionaryEntities;
            // otherwise it stays unset.
            if (!String.IsNullOrEmpty(intervention.EntityKeyId))
                if (Utils.GlobalVars.GlobalDictionaryEntities.ContainsKey(intervention.EntityKeyId))
                    intervention.Customer = RalnoRa.Utils.GlobalVars.GlobalDictionaryEntities[intervention.EntityKeyId];

            if (intervention.UserId != 0)
            {
                // FirstOrDefault leaves User null when the employee is not in GlobalListEmployee.
                intervention.User = RalnoRa.Utils.GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == intervention.UserId);
            }
            if (intervention.EquipmentId != 0)
            {
                // EquipmentProvider is built with its parameterless constructor, not with
                // _currentDb.
                intervention.Equipment = new EquipmentProvider().Get(intervention.EquipmentId);
            }

            // Marks the entity as stored, which makes Insert write the explicit Id if this object
            // is inserted again.
            intervention.IsNew = false;

            ServiceOrderProvider serviceOrderProvider = new ServiceOrderProvider(_currentDb);
            // Details come from ServiceOrderProvider.GetDocumentDetails, keyed by this
            // intervention's Guid, not from this class's GetDocumentDetails.
            intervention.Details = serviceOrderProvider.GetDocumentDetails(intervention.Guid);
            // GetHoursLog returns null when its query fails, so HoursLog can be null here.
            intervention.HoursLog = GetHoursLog(intervention.Guid);
            //Extended Data For MySql
            if (_currentDb.DbType == DbTypes.MYSQL) // Extendable data only for mysql
                new RalnoRa.Data.Providers.ExtendableObjectDataProvider<RalnoRa.Entities.Intervention>(_currentDb).Fill(ref intervention);

            return intervention;
        }


        /// <summary>
        /// Loads every intervention whose ServiceOrderGuid matches, each through GetIntervention;
        /// the collection is empty when none match.
        /// </summary>
        public ObservableCollection<Intervention> GetAllFromServiceOrder(Guid serviceOrderGuid)
        {
            try
            {
                ObservableCollection<Intervention> interventions = new ObservableCollection<Intervention>();
                string query = GetSelect();
                query += " WHERE ServiceOrderGuid = @p_SOGuid";

                DbParameter[] _params = new DbParameter[1];
                _params[0] = _currentDb.CreateParameter("@p_SOGuid", serviceOrderGuid);

                DataTable dt = _currentDb.GetDataTable(query, _params);
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
						DataRow dr = dt.Rows[i];
						Intervention intervention = GetIntervention(dr);
                        interventions.Add(intervention);
                    }
                }
                return interventions;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Select a collection of Intervention
        /// </summary>
        /// <returns>collection of Entities.Intervention</returns>
        public ObservableCollection<Intervention> GetAllFromEntityContract(int EntityContractId)
        {
            try
            {
                ObservableCollection<Intervention> interventions = new ObservableCollection<Intervention>();
                string query = GetSelect();
                // Filters on the contract id only. No ordering is requested, so the rows come back
                // in whatever order the database returns them.
                query += " WHERE EntityContractId = @p_EntityContractId";

                DbParameter[] _params = new DbParameter[1];
                _params[0] = _currentDb.CreateParameter("@p_EntityContractId", EntityContractId);

                DataTable dt = _currentDb.GetDataTable(query, _params);
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = dt.Rows[i];
						Intervention intervention = GetIntervention(dr);
                        interventions.Add(intervention);
                    }
                }
                return interventions;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }




        /// <summary>
        /// returns the next free Intervention id number
        /// </summary>
        /// <returns></returns>
        public int GetNextFreeId()
        {

            int NextFreeId;

            try
            {
                // IFNULL turns the MAX of an empty table into 1. With Ids 1, 2 and 7 present the
                // result is 8, so gaps are not reused.
                string query = @" SELECT 
                            IFNULL( MAX(Id) + 1,1) AS Counter 
                       FROM 
                            Intervention
                       ;";

                // Runs on Db.CurrentDatabase.
                DataRow returnValue = Db.CurrentDatabase.GetDataRow(query);
                // TryParse leaves NextFreeId at 0 when the value does not parse, and errors also
                // return 0, so callers must treat 0 as no id.
                int.TryParse(returnValue[0].ToString(), out NextFreeId);

                return NextFreeId;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return 0;


            }
        }

        /// <summary>
        /// Entries come back ordered by OpeningTime. An empty collection means none exist, while
        /// null means the query failed and was logged.
        /// </summary>
        public ObservableCollection<InterventionHoursLog> GetHoursLog(Guid InterventionGuid)
        {
            ObservableCollection<InterventionHoursLog> _returnList = new ObservableCollection<InterventionHoursLog>();
            DbParameter[] parameters = new DbParameter[1];

            try
            {
                string query = @"Select 
                                Id, InterventionGuid,
                                OpeningTime, ClosureTime
                               from InterventionHoursLog
                               where InterventionGuid = @p_InterventionGuid 
                               Order by OpeningTime;";
                parameters[0] = _currentDb.CreateParameter("@p_InterventionGuid", InterventionGuid);
                DataTable dtInterHrLog = _currentDb.GetDataTable(query, parameters);

                if (dtInterHrLog != null)
                {
                    for (int i = 0; i < dtInterHrLog.Rows.Count; i++)
                    {
                        DataRow dr = dtInterHrLog.Rows[i];
						InterventionHoursLog interventionHoursLog = GetInterventionHoursLog(dr);
                        _returnList.Add(interventionHoursLog);
                    }
                }
                return _returnList;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Maps one InterventionHoursLog row. A null or malformed InterventionGuid becomes an empty
        /// Guid, and null times leave the defaults.
        /// </summary>
        private InterventionHoursLog GetInterventionHoursLog(DataRow dr)
        {
            var returnItem = new InterventionHoursLog();

            if (!dr.IsNull("Id"))
                returnItem.Id = Convert.ToInt32(dr["Id"].ToString());

            Guid GuidCachedID;
            if (!dr.IsNull("InterventionGuid"))
            {
                Guid.TryParse(dr["InterventionGuid"].ToString(), out GuidCachedID);
            }
            else
            {
                GuidCachedID = default(Guid);
            }
            returnItem.InterventionGuid = GuidCachedID;

            if (!dr.IsNull("OpeningTime"))
                returnItem.OpeningTime = Convert.ToDateTime(dr["OpeningTime"].ToString());
            if (!dr.IsNull("ClosureTime"))
                returnItem.ClosureTime = Convert.ToDateTime(dr["ClosureTime"].ToString());

            return returnItem;
        }



        /// <summary>
        /// Rewrites the log by delete-then-insert, the same way SaveDetails rewrites the detail
        /// lines.
        /// </summary>
        private void SaveHoursLog(Intervention intervention)
        {
            // Delete all hours log entries from the intervention and add the new ones
            string sqlDel = "Delete from InterventionHoursLog where InterventionGuid = @p_interventionGuid;";
            // Id is not in the column list, so the Ids of the entries in HoursLog are not written
            // back.
            string sqlIns = @"
				INSERT INTO InterventionHoursLog
				(
					InterventionGuid, OpeningTime, ClosureTime
                )
				VALUES
				(
					@p_interventionGuid,
                    @p_openingTime, @p_closureTime
                )
				ON DUPLICATE KEY
				UPDATE 
					InterventionGuid     = @p_interventionGuid,
                    OpeningTime         = @p_openingTime, 
                    ClosureTime         = @p_closureTime;";

            InterventionHoursLog interDetail = null;

            DbParameter[] parameters = new DbParameter[1];
            parameters[0] = _currentDb.CreateParameter("@p_interventionGuid", intervention.Guid);
            // The delete removes rows by the intervention's own Guid.
            _currentDb.ExecuteCommand(sqlDel, parameters);

            // HoursLog must not be null here.
            for (int i = 0; i < intervention.HoursLog.Count; i++)
            {
                interDetail = intervention.HoursLog[i];

                parameters = new DbParameter[3];

                // Each entry is written with its own InterventionGuid rather than the
                // intervention's, so entries must already carry the right Guid to be found again.
                parameters[0] = _currentDb.CreateParameter("@p_interventionGuid", interDetail.InterventionGuid);
                parameters[1] = _currentDb.CreateParameter("@p_closureTime", interDetail.ClosureTime);
                parameters[2] = _currentDb.CreateParameter("@p_openingTime", interDetail.OpeningTime);

                _currentDb.ExecuteCommand(sqlIns, parameters);
            }

        }

        public TimeSpan InterventionHoursTotal(Guid InterventionGuid)
        {
            TimeSpan ts = new TimeSpan();
            DbParameter[] parameters = new DbParameter[1];

            try
            {
                // Only closed entries count. Each contributes ClosureTime minus OpeningTime in
                // seconds, and SEC_TO_TIME formats the sum. Entries of 1h30 and 45 min give 8100
                // seconds, read back as 02:15:00.
                string query = @"
                    Select SEC_TO_TIME(secondsdiffs.seconds) as TimeDiff
                    from(
                      SELECT  SUM( TIME_TO_SEC(TIMEDIFF(ClosureTime,OpeningTime)) ) as seconds 
                      from interventionhourslog
                      where ClosureTime IS NOT NULL and interventionGuid = @p_interventionGuid
                    ) as secondsdiffs ;";
                // Uses Db.CurrentDatabase for both the parameter and the query.
                parameters[0] = Db.CurrentDatabase.CreateParameter("@p_interventionGuid", InterventionGuid);
                DataRow dr = Db.CurrentDatabase.GetDataRow(query, parameters);
                // With no closed entries SUM is NULL, so TimeDiff is NULL and the zero TimeSpan is
                // returned; errors are logged and also give zero.
                if (dr != null && !dr.IsNull("TimeDiff"))
                {

                    ts = TimeSpan.Parse(dr["TimeDiff"].ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            return ts;
        }
        /// <summary>
        /// True when any non-deleted header with InvoiceType 'FT' is referenced as a destination of
        /// this intervention; errors are logged and give false.
        /// </summary>
        public Boolean InterventionHasInvoice(Guid InterventionGuid)
        {
            DbParameter[] parameters = new DbParameter[1];
            DataTable returnList;
            Boolean returnValue = false;
            // The left join is filtered on header columns in WHERE, so only references that have a
            // matching header remain.
            var query = "Select " +
                            "DestinationDocumentGuid " +
                           "from documentsreferences " +
                            "left join" +
                            "(" +
                                "select * from documentsHeaders" +
                            ") as headers " +
                                "on headers.Guid = documentsreferences.DestinationDocumentGuid" +
                           " where " +
                                "OriginDocumentGuid = @p_interventionGuid and " +
                                "headers.InvoiceType = 'FT' and !headers.Deleted";
            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_interventionGuid", InterventionGuid);
                returnList = _currentDb.GetDataTable(query, parameters);
                // A single matching reference is enough; the values in the rows are not read.
                if (returnList.Rows.Count > 0)
                {
                    returnValue = true;
                }
                return returnValue;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }


        /// <summary>
        /// Returns EntityContractHours by default and InvoiceHours when getInvoiceHours is true. A
        /// missing row, a null column or an error all give 0.
        /// </summary>
        public decimal GetInterventionContractHours(Int32 InterventionId, Boolean getInvoiceHours = false)
        {
            DbParameter[] parameters = new DbParameter[1];
            DataRow returnValue;
            // EntityContractHours is the intervention's DiscountTime minus the quantities invoiced
            // from it. DiscountTime is counted only when the intervention is Concluded, otherwise
            // it counts as 0. For example, a concluded intervention with 5 hours and 2 invoiced
            // gives 3. When several references exist, their quantities are summed into one row
            // per intervention.
            var query = @"Select
	                           i.Id as InterventionId,
                               i.DiscountTime as TotalHours,
                               ifnull(noinvoice.DiscountHours,0) - ifnull(refs.InvoiceHours,0) as EntityContractHours,
                               ifnull(refs.InvoiceHours,0) as InvoiceHours,
                               i.OpeningTime,
                               i.ClosureTime
                           from intervention as i
                           left join (
	                           Select
		                           SUM(Quantity) as InvoiceHours,
                                   OriginBodyGuid
	                           from documentsreferences
	                           group by OriginBodyGuid
                           ) as refs on OriginBodyGuid = i.Guid
                           left join(
	                           Select
		                           Id as InterventionId,
                                   DiscountTime as DiscountHours
	                           from Intervention
                           ) as noinvoice on 
	                           InterventionId = i.Id 
                               AND i.Concluded
                           where i.Id = @p_InterventionId";
            try
            {
                // With getInvoiceHours false, an intervention that is not concluded but has 2
                // hours invoiced gives 0 - 2 = -2, since its DiscountTime counts as 0.
                parameters[0] = _currentDb.CreateParameter("@p_InterventionId", InterventionId);
                returnValue = _currentDb.GetDataRow(query, parameters);
                if (!getInvoiceHours)
                {
                    if (returnValue != null && !returnValue.IsNull("EntityContractHours"))
                    {
                        return StringUtils.StringToDecimal(returnValue["EntityContractHours"].ToString());
                    }
                }
                else
                {
                    if (returnValue != null && !returnValue.IsNull("InvoiceHours"))
                    {
                        return StringUtils.StringToDecimal(returnValue["InvoiceHours"].ToString());
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            return 0;
        }

        /// <summary>
        /// Returns, in ascending order, the Ids of interventions whose ServiceOrderGuid equals the
        /// literal in the query. The list is empty when no rows match and null on error.
        /// </summary>
        public IEnumerable<int> InterventionMainIndexList()
        {
            ObservableCollection<int> returnList = new ObservableCollection<int>();
            string query = @"SELECT
	                                Id
                               FROM 
	                                Intervention
                               WHERE
	                                ServiceOrderGuid = '00000000-0000-0000-0000-000000000000'
                               ORDER BY Id ;";
            try
            {
                var returnValue = _currentDb.GetDataTable(query);
                if (returnValue != null)
                {
                    for (int i = 0; i < returnValue.Rows.Count; i++)
                    {
                        DataRow dr = returnValue.Rows[i];
                        // Rows with a null Id are skipped rather than added as 0.
                        if (dr != null && !dr.IsNull("Id"))
                            returnList.Add(Convert.ToInt32(dr["Id"].ToString()));
                    }
                }
                return returnList;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Get all Sales Documents that have a reference to this intervention
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public List<SalesDocument> GetInterventionIssuedDocuments(Guid guid)
        {
            SalesDocument doc;
            List<SalesDocument> det = new List<SalesDocument>();

            // GROUP BY dh.Guid collapses several references to the same document into one row, and
            // rows come newest first.
            string query = @"SELECT 
                            dh.Guid,
                            dh.DocumentTypeId,
                            dh.SerieId,
                            dh.Number,
                            dh.CreationDate,
                            dh.Total
                        FROM
                            documentsHeaders AS dh
                                INNER JOIN
                            documentsreferences AS dr ON dh.Guid = dr.DestinationDocumentGuid
                        WHERE
                            dr.OriginDocumentGuid = @p_interventionGuid
                        GROUP BY 
		                        dh.Guid
                        ORDER BY
                            dh.CreationDate DESC;";
            DbParameter[] parameters = new DbParameter[1];
            parameters[0] = _currentDb.CreateParameter("@p_interventionGuid", guid);

            // There is no try/catch here, so query errors reach the caller unlogged, and a null in
            // any of the converted columns throws during conversion.
            DataTable dtDocuments = _currentDb.GetDataTable(query, parameters);

            if (dtDocuments != null)
            {
                for (int i = 0; i < dtDocuments.Rows.Count; i++)
                {
                    DataRow dr = dtDocuments.Rows[i];
                    doc = new SalesDocument();
                    // The Guid constructor throws on malformed text.
                    doc.Guid = new Guid(dr["Guid"].ToString());
                    doc.Type = Convert.ToInt32(dr["DocumentTypeId"]);
                    doc.Series = Convert.ToInt32(dr["SerieId"]);
                    doc.Number = Convert.ToInt32(dr["Number"]);
                    doc.CreateDate = Convert.ToDateTime(dr["CreationDate"]);
                    doc.TotalAmount = StringUtils.StringToDecimal(dr["Total"]);
                    // TypeEntity stays null when the type id is not in
                    // GlobalListXConfigDocumentsTypes.
                    doc.TypeEntity = Utils.GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == doc.Type);
                    det.Add(doc);
                }
            }
            return det;
        }

        #endregion

        /// <summary>
        /// Always throws NotSupportedException; entities are populated through GetIntervention and
        /// the Get methods instead.
        /// </summary>
        public void Fill(Intervention Entity)
        {
            throw new System.NotSupportedException();
        }
    }
}
