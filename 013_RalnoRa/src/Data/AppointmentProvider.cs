/*
 * Reads and writes calendar appointments in the appointment table and their resource links in
 * AppointmentResources, through one DbUniversal connection held by AppointmentProvider. Most
 * queries left-join the link table, so one appointment comes back as several rows, one per linked
 * resource. Get, GetForIntervention, GetAll and GetEntityAppointments fold consecutive rows with
 * the same Id into a single AppointmentBE whose ResourceIds collects each linked ResourceId, while
 * GetAppointmentsByCategoryAndFinalDate maps each row on its own through GetFromDataRow. Save
 * inserts links for a new appointment and replaces them on update, and Delete removes them before
 * the row; constructing a provider can also fill the shared lists in GlobalVars with the scheduler
 * resources and every appointment.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Implements both provider interfaces for AppointmentBE, so callers can look an appointment up
    /// by int Id or by its key as a string; every method works on _currentDb, fixed at
    /// construction.
    /// </summary>
    public class AppointmentProvider : IEntityProvider<Entities.AppointmentBE>, IEntityProvider<Entities.AppointmentBE, string>
    {

        /// <summary>
        /// Connection that every query and command of this instance runs on; it is set in each
        /// constructor before any list loading, because GetAll reads through it.
        /// </summary>
        private readonly DbUniversal _currentDb;
        /// <summary>
        /// Construtor para utilizar a conexão corrente
        /// </summary>
        public AppointmentProvider(bool loadClass = true)
        {
            _currentDb = Db.CurrentDatabase;

            // With loadClass false, nothing is loaded and GlobalVars is left as it is; the
            // instance only binds the connection.
            if (loadClass)
            {
                // Each global list is loaded only while it is still null, so later construction
                // with this overload reuses the cached lists instead of querying again; the
                // resources are wrapped in a BindingList, which raises change notifications for
                // data binding.
                if (GlobalVars.GlobalListSchedulerResources == null)
                {
                    // The resource provider is handed this same connection, so both cached lists
                    // come from one database.
                    var res = new SchedulerResourceProvider(_currentDb);
                    GlobalVars.GlobalListSchedulerResources = new BindingList<Entities.SchedulerResourceBE>(res.GetAll());
                }

                if (GlobalVars.GlobalListAppointments == null)
                {
                    GlobalVars.GlobalListAppointments = GetAll();
                }
            }
        }

        /// <summary>
        /// Construtor para utilizar em modo de atualização em cascata
        /// </summary>
        /// <param name="context"></param>
        /// <param name="loadClass">true para indicar para carregar a lista. Como por defeito é true, não é necessário passar este parametro. 
        /// para ser utilizado em queries</param>
        public AppointmentProvider(DbUniversal context, bool loadClass = true)
        {
            this._currentDb = context;

            // Unlike the parameterless constructor, this one reloads GlobalListAppointments
            // whenever loadClass is true, even if the list is already filled, replacing it with a
            // fresh GetAll result read through the given context; the resource list is not touched
            // here.
            if (loadClass)
            {
                GlobalVars.GlobalListAppointments = GetAll();
            }
        }
        
        #region Métodos IEntityProvider

        /// <summary>
        /// Parses the string key as an int and delegates to Get(int); a key that does not parse,
        /// such as an empty or null string, returns null without querying.
        /// </summary>
        public Entities.AppointmentBE Get(string KeyId)
        {
            int id;
            if (int.TryParse(KeyId, out id)) 
            {
                return Get(id);
            }
            return null;
        }

        /// <summary>
        /// Returns the appointment with the given Id, or null when no row matches. The join ties
        /// AppointmentResources rows to the same parameter as the WHERE clause, so for Id 7 linked
        /// to resources 3 and 5 the table holds two rows and the result has ResourceIds [3, 5].
        /// </summary>
        public Entities.AppointmentBE Get(int Id)
        {
            var pars = new DbParameter[1];
            const string sqlCmd = "SELECT Id, Subject, Location, StartTime, EndTime, AllDay, EntityKeyId, Label, Status, ReminderInfo, RecurrenceInfo, Description, " +
                                  "EventType, appointment.ResourceId as ResourceId, aptRes.ResourceId as ResourceIds, appointment.EntityType as EntityType, InterventionGuid " +
                                  "FROM appointment " +
                                  "LEFT JOIN AppointmentResources aptRes " +
                                  " ON aptRes.AppointmentId = @p_id "+
                                  "WHERE Id = @p_id ;";

            try
            {
                pars[0] = _currentDb.CreateParameter("@p_id", Id);

                var dt = _currentDb.GetDataTable(sqlCmd, pars);

                if (dt.Rows.Count > 0)
                {
                    // Stays null until the first row is mapped; after that each further row only
                    // contributes its ResourceIds value, since every row here describes the same
                    // appointment.
                    Entities.AppointmentBE entity = null;
                    foreach (DataRow r in dt.Rows)
                    {
                        try
                        {
                            if (entity != null)
                            {
                                if(!r.IsNull("ResourceIds"))
                                {
                                    if(entity.ResourceIds != null)
                                    {
                                        entity.ResourceIds.Add(Convert.ToInt32(r["ResourceIds"].ToString()));
                                    }
                                    else
                                    {
                                        entity.ResourceIds = new List<int>() { Convert.ToInt32(r["ResourceIds"].ToString()) };
                                    }
                                }
                                continue;
                            }

                            entity = new Entities.AppointmentBE();

                            // Each column is copied only when it is not null, leaving the
                            // AppointmentBE default otherwise; numeric and date columns are
                            // converted through their text form, so text that does not parse
                            // throws and reaches the catch below.
                            if (!r.IsNull("Id"))
                                entity.Id = Convert.ToInt32(r["Id"].ToString());
                            if (!r.IsNull("Subject"))
                                entity.Subject = r["Subject"].ToString();
                            if (!r.IsNull("Location"))
                                entity.Location = r["Location"].ToString();
                            if (!r.IsNull("StartTime"))
                                entity.StartTime = Convert.ToDateTime(r["StartTime"].ToString());
                            if (!r.IsNull("EndTime"))
                                entity.EndTime = Convert.ToDateTime(r["EndTime"].ToString());
                            // The column is read as Allday while the SELECT names it AllDay;
                            // DataTable column lookup falls back to a case-insensitive match, so
                            // both refer to the same column, and the value is converted through
                            // DbUtil.GetBoolean with the connection's DbType rather than a plain
                            // cast.
                            if (!r.IsNull("Allday"))
                                entity.AllDay = DbUtil.GetBoolean(_currentDb.DbType, r["Allday"]);
                            if (!r.IsNull("EntityKeyId"))
                                entity.EntityKeyId = r["EntityKeyId"].ToString();
                            if (!r.IsNull("Label"))
                                entity.Label = Convert.ToInt32(r["Label"].ToString());
                            if (!r.IsNull("Status"))
                                entity.Status = Convert.ToInt32(r["Status"].ToString());
                            if (!r.IsNull("ReminderInfo"))
                                entity.ReminderInfo = r["ReminderInfo"].ToString();
                            if (!r.IsNull("RecurrenceInfo"))
                                entity.RecurrenceInfo = r["RecurrenceInfo"].ToString();
                            if (!r.IsNull("Description"))
                                entity.Description = r["Description"].ToString();
                            if (!r.IsNull("EventType"))
                                entity.EventType = Convert.ToInt32(r["EventType"].ToString());
                            if (!r.IsNull("EntityType"))
                                entity.EntityType = r["EntityType"].ToString();
                            if (!r.IsNull("ResourceId"))
                                entity.ResourceId = Convert.ToInt32(r["ResourceId"].ToString());
                            // Starts the list with the first row's link; when the appointment has
                            // no links the left join yields one row with null here and ResourceIds
                            // is not assigned.
                            if (!r.IsNull("ResourceIds"))
                                entity.ResourceIds = new List<int>() { Convert.ToInt32(r["ResourceIds"].ToString())};
                            // InterventionGuid is rebuilt from its text form, and text that is not
                            // a valid Guid makes the Guid constructor throw.
                            if (!r.IsNull("InterventionGuid"))
                                entity.InterventionGuid = new Guid(r["InterventionGuid"].ToString());
                        }
                        catch (Exception ex)
                        {
                            // A mapping error is logged by message here and, after the rethrow,
                            // logged again in full by the outer catch before it reaches the
                            // caller.
                            Log.Write(ex.Message);
                            throw ex;
                        }

                    }

                    return entity;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            // Reached only when the query returns no rows.
            return null;
        }

        /// <summary>
        /// Finds the appointment tied to an intervention Guid, or null if none. Here the join uses
        /// appointment.Id, so rows can belong to several appointments; the entity is built from
        /// whichever row comes first in the returned table.
        /// </summary>
        public Entities.AppointmentBE GetForIntervention(Guid interventionGuid)
        {
            var pars = new DbParameter[1];
            const string sqlCmd = "SELECT Id, Subject, Location, StartTime, EndTime, AllDay, EntityKeyId, Label, Status, ReminderInfo, RecurrenceInfo, Description, " +
                                  "EventType, appointment.ResourceId as ResourceId, aptRes.ResourceId as ResourceIds, appointment.EntityType as EntityType, InterventionGuid " +
                                  "FROM appointment " +
                                  "LEFT JOIN AppointmentResources aptRes " +
                                  " ON aptRes.AppointmentId = appointment.Id " +
                                  "WHERE InterventionGuid = @p_interventionGuid ;";

            try
            {
                pars[0] = _currentDb.CreateParameter("@p_interventionGuid", interventionGuid);

                var dt = _currentDb.GetDataTable(sqlCmd, pars);

                if (dt.Rows.Count > 0)
                {
                    Entities.AppointmentBE entity = null;
                    // Only the first row builds the entity. Every later row of that same appointment
                    // only adds its ResourceIds; rows of other appointments with the same guid are skipped.
                    foreach (DataRow r in dt.Rows)
                    {
                        try
                        {
                            if (entity != null)
                            {
                                if (!r.IsNull("ResourceIds") && !r.IsNull("Id") && Convert.ToInt32(r["Id"].ToString()) == entity.Id)
                                {
                                    if (entity.ResourceIds != null)
                                    {
                                        entity.ResourceIds.Add(Convert.ToInt32(r["ResourceIds"].ToString()));
                                    }
                                    else
                                    {
                                        entity.ResourceIds = new List<int>() { Convert.ToInt32(r["ResourceIds"].ToString()) };
                                    }
                                }
                                continue;
                            }

                            entity = new Entities.AppointmentBE();

                            if (!r.IsNull("Id"))
                                entity.Id = Convert.ToInt32(r["Id"].ToString());
                            if (!r.IsNull("Subject"))
                                entity.Subject = r["Subject"].ToString();
                            if (!r.IsNull("Location"))
                                entity.Location = r["Location"].ToString();
                            if (!r.IsNull("StartTime"))
                                entity.StartTime = Convert.ToDateTime(r["StartTime"].ToString());
                            if (!r.IsNull("EndTime"))
                                entity.EndTime = Convert.ToDateTime(r["EndTime"].ToString());
                            if (!r.IsNull("Allday"))
                                entity.AllDay = DbUtil.GetBoolean(_currentDb.DbType, r["Allday"]);
                            if (!r.IsNull("EntityKeyId"))
                                entity.EntityKeyId = r["EntityKeyId"].ToString();
                            if (!r.IsNull("Label"))
                                entity.Label = Convert.ToInt32(r["Label"].ToString());
                            if (!r.IsNull("Status"))
                                entity.Status = Convert.ToInt32(r["Status"].ToString());
                            if (!r.IsNull("ReminderInfo"))
                                entity.ReminderInfo = r["ReminderInfo"].ToString();
                            if (!r.IsNull("RecurrenceInfo"))
                                entity.RecurrenceInfo = r["RecurrenceInfo"].ToString();
                            if (!r.IsNull("Description"))
                                entity.Description = r["Description"].ToString();
                            if (!r.IsNull("EventType"))
                                entity.EventType = Convert.ToInt32(r["EventType"].ToString());
                            if (!r.IsNull("EntityType"))
                                entity.EntityType = r["EntityType"].ToString();
                            if (!r.IsNull("ResourceId"))
                                entity.ResourceId = Convert.ToInt32(r["ResourceId"].ToString());
                            if (!r.IsNull("ResourceIds"))
                                entity.ResourceIds = new List<int>() { Convert.ToInt32(r["ResourceIds"].ToString()) };
                            if (!r.IsNull("InterventionGuid"))
                                entity.InterventionGuid = new Guid(r["InterventionGuid"].ToString());
                        }
                        catch (Exception ex)
                        {
                            // As in Get, the error is logged here by message, then once more in
                            // full by the outer catch, and rethrown to the caller.
                            Log.Write(ex.Message);
                            throw ex;
                        }

                    }

                    return entity;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            // Null when no appointment carries this intervention Guid.
            return null;
        }

        /// <summary>
        /// Loads every appointment with its linked resource Ids and the display name of the record
        /// it is attached to. The CASE picks Name from one of four tables by the EntityType string,
        /// and each LEFT JOIN carries the same EntityType condition, so at most one of them matches
        /// a given appointment; any other EntityType gives a null EntityName.
        /// </summary>
        public List<Entities.AppointmentBE> GetAll()
        {
            const string sqlCmd = "SELECT appointment.Id as Id, Subject, Location, StartTime, EndTime, AllDay, EntityKeyId, Label, Status, ReminderInfo, RecurrenceInfo, Description, " +
                                  "EventType, appointment.ResourceId as ResourceId, aptRes.ResourceId as ResourceIds, appointment.EntityType as EntityType, InterventionGuid, " +
                                  "(case " +
                                  " when appointment.EntityType = 'RalnoRa.Entities.Entity, RalnoRa.NET' then entity.Name " +
                                  " when appointment.EntityType = 'RalnoRa.Entities.XDfree01, RalnoRa.NET' then xdfree01.Name " +
                                  " when appointment.EntityType = 'RalnoRa.Entities.XDfree02, RalnoRa.NET' then xdfree02.Name " +
                                  " when appointment.EntityType = 'RalnoRa.Entities.XDfree03, RalnoRa.NET' then xdfree03.Name " +
                                  " else null" +
                                  " end) as EntityName "+
                                  " FROM appointment " +
                                  "LEFT JOIN entities entity " +
                                  " ON appointment.EntityKeyId = entity.KeyId AND appointment.EntityKeyId is not null AND appointment.EntityType = 'RalnoRa.Entities.Entity, RalnoRa.NET'"+
                                  "LEFT JOIN xdfree01 " +
                                  " ON appointment.EntityKeyId = xdfree01.KeyId AND appointment.EntityKeyId is not null AND appointment.EntityType = 'RalnoRa.Entities.XDfree01, RalnoRa.NET'"+
                                  "LEFT JOIN xdfree02 " +
                                  " ON appointment.EntityKeyId = xdfree02.KeyId AND appointment.EntityKeyId is not null AND appointment.EntityType = 'RalnoRa.Entities.XDfree02, RalnoRa.NET'"+
                                  "LEFT JOIN xdfree03 " +
                                  " ON appointment.EntityKeyId = xdfree03.KeyId AND appointment.EntityKeyId is not null AND appointment.EntityType = 'RalnoRa.Entities.XDfree03, RalnoRa.NET'"+
                                  "LEFT JOIN AppointmentResources aptRes " +
                                  " ON appointment.Id = aptRes.AppointmentId ";

            // ORDER BY appointment.Id keeps all rows of one appointment together, which the
            // merging below depends on, since each row is only compared with the entity built just
            // before it. The query runs outside the try, so a database error reaches the caller
            // without being logged here.
            var dt = _currentDb.GetDataTable(sqlCmd + " ORDER BY appointment.Id;");
            var apts = new List<Entities.AppointmentBE>();
            // Starts as a blank entity that is never added to the list; it only gives the first
            // comparison something to test.
            var entity = new Entities.AppointmentBE();

            if (dt.Rows.Count > 0)
            {
                // Holds the last non-null Id seen; a row whose Id is null keeps the previous value
                // and is therefore merged into the preceding appointment.
                int currId = -1;
                foreach (DataRow r in dt.Rows)
                {
                    try
                    {
                        if(!r.IsNull("Id"))
                            currId = Convert.ToInt32(r["Id"].ToString());

                        // Same Id as the entity just built, so the row is only another resource
                        // link. Example: rows (7, resource 3), (7, resource 5), (9, null) give two
                        // entities, 7 with ResourceIds [3, 5] and 9 with ResourceIds not assigned.
                        if (entity != null && entity.Id == currId)
                        {
                            if (!r.IsNull("ResourceIds"))
                            {
                                if (entity.ResourceIds != null)
                                {
                                    entity.ResourceIds.Add(Convert.ToInt32(r["ResourceIds"].ToString()));
                                }
                                else
                                {
                                    entity.ResourceIds = new List<int>() { Convert.ToInt32(r["ResourceIds"].ToString()) };
                                }
                            }
                            continue;
                        }

                        // A new Id starts a new entity; it is added to the list after its fields
                        // are filled, and because the list holds the same reference, later rows
                        // for this Id extend its ResourceIds in place.
                        entity = new Entities.AppointmentBE { Id = currId };

                        if (!r.IsNull("Subject"))
                            entity.Subject = r["Subject"].ToString();
                        if (!r.IsNull("Location"))
                            entity.Location = r["Location"].ToString();
                        if (!r.IsNull("StartTime"))
                            entity.StartTime = Convert.ToDateTime(r["StartTime"].ToString());
                        if (!r.IsNull("EndTime"))
                            entity.EndTime = Convert.ToDateTime(r["EndTime"].ToString());
                        if (!r.IsNull("Allday"))
                            entity.AllDay = DbUtil.GetBoolean(_currentDb.DbType, r["Allday"]);
                        if (!r.IsNull("EntityKeyId"))
                            entity.EntityKeyId = r["EntityKeyId"].ToString();
                        // EntityName comes only from this query's CASE expression; the other
                        // readers in this class do not select it.
                        if (!r.IsNull("EntityName"))
                            entity.EntityName = r["EntityName"].ToString();
                        if (!r.IsNull("Label"))
                            entity.Label = Convert.ToInt32(r["Label"].ToString());
                        if (!r.IsNull("Status"))
                            entity.Status = Convert.ToInt32(r["Status"].ToString());
                        if (!r.IsNull("ReminderInfo"))
                            entity.ReminderInfo = r["ReminderInfo"].ToString();
                        if (!r.IsNull("RecurrenceInfo"))
                            entity.RecurrenceInfo = r["RecurrenceInfo"].ToString();
                        if (!r.IsNull("Description"))
                            entity.Description = r["Description"].ToString();
                        if (!r.IsNull("EventType"))
                            entity.EventType = Convert.ToInt32(r["EventType"].ToString());
                        if (!r.IsNull("EntityType"))
                            entity.EntityType = r["EntityType"].ToString();
                        if (!r.IsNull("ResourceId"))
                            entity.ResourceId = Convert.ToInt32(r["ResourceId"].ToString());
                        if (!r.IsNull("ResourceIds"))
                            entity.ResourceIds = new List<int>() { Convert.ToInt32(r["ResourceIds"].ToString()) };
                        if (!r.IsNull("InterventionGuid"))
                            entity.InterventionGuid = new Guid(r["InterventionGuid"].ToString());
                        
                        apts.Add(entity);
                    }
                    catch (Exception ex)
                    {
                        // A mapping error is logged and rethrown, ending the load, and the
                        // appointments already built are not returned.
                        Log.Write(ex.Message);
                        throw ex;
                    }

                }
            }

            return apts;
        }

        /// <summary>
        /// Computes the next Id as one more than the highest stored Id, with Id cast to a signed
        /// integer before MAX. Example: stored Ids 3, 10 and 41 give 42; an empty table makes MAX
        /// null and IFNULL turns that into 1. Returns 0 when GetDataRow yields no row; errors are
        /// logged and rethrown.
        /// </summary>
        public int GetNextFreeAppointmentId()
        {
            const string sqlCmd = "SELECT IFNULL( MAX(CAST(Id AS SIGNED)) + 1,1) FROM appointment";

            try
            {
                var dr = _currentDb.GetDataRow(sqlCmd);
                return dr != null ? Convert.ToInt32(dr[0].ToString()) : 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Removes the appointment's resource links and then the appointment row, both matched by
        /// apt.Id. Returns true when the delete command runs; an error from it is logged and
        /// rethrown, so false is never returned. A failure while removing the links is only logged
        /// inside DeleteResourcesFromAppointment and does not stop the row delete.
        /// </summary>
        public bool Delete(Entities.AppointmentBE apt)
        {
            const string sqlCmd = "Delete from appointment Where Id = @p_id;";

            try
            {
                var pars = new DbParameter[1];
                pars[0] = _currentDb.CreateParameter("@p_id", apt.Id);

                DeleteResourcesFromAppointment(apt);

                _currentDb.ExecuteCommand(sqlCmd, pars);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Removes every AppointmentResources row of the appointment. Errors are logged and
        /// swallowed, so callers such as Save and Delete go on with their next command.
        /// </summary>
        private void DeleteResourcesFromAppointment(Entities.AppointmentBE apt)
        {
            const string sqlCmd = "Delete from AppointmentResources Where AppointmentId = @p_id;";

            try
            {
                var pars = new DbParameter[1];
                pars[0] = _currentDb.CreateParameter("@p_id", apt.Id);

                _currentDb.ExecuteCommand(sqlCmd, pars);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Removes every link to one scheduler resource, across all appointments; errors are logged
        /// and swallowed as in the appointment overload.
        /// </summary>
        private void DeleteResourcesFromAppointment(Entities.SchedulerResourceBE res)
        {
            const string sqlCmd = "Delete from AppointmentResources Where ResourceId = @p_id;";

            try
            {
                var pars = new DbParameter[1];
                pars[0] = _currentDb.CreateParameter("@p_id", res.Id);

                _currentDb.ExecuteCommand(sqlCmd, pars);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Inserts a new appointment or updates an existing one, as isNew says, and returns true on
        /// success; an error from the appointment command is logged and rethrown. Both paths bind
        /// the same sixteen parameters from apt.
        /// </summary>
        public bool Save(Entities.AppointmentBE apt, bool isNew)
        {
            const string sqlCmd = "INSERT INTO appointment (Id, Subject, Location, StartTime, EndTime, AllDay, EntityKeyId, ResourceId, " +
                                  "Label, Status, ReminderInfo, RecurrenceInfo, Description, EventType, EntityType, InterventionGuid) " +
                                  " VALUES (@p_id, @p_subject, @p_location, @p_startTime, @p_endTime, @p_allDay, @p_entityKeyId, @p_resourceId, @p_label, @p_status, " +
                                  "@p_reminderInfo, @p_recurrenceInfo, @p_description, @p_eventType, @p_entityType, @p_interventionGuid)";

            const string sqlCmdUpdate = "UPDATE appointment SET Subject = @p_subject, Location = @p_location, StartTime = @p_startTime, EndTime = @p_endTime, " +
                                        "Allday = @p_allDay, EntityKeyId = @p_entityKeyId, ResourceId = @p_resourceId, Label = @p_label, Status = @p_status, ReminderInfo = @p_reminderInfo, " +
                                        "RecurrenceInfo = @p_recurrenceInfo, Description = @p_description, EventType = @p_eventType, EntityType = @p_entityType, InterventionGuid = @p_interventionGuid " +
                                        "WHERE Id = @p_id;";

            try
            {
                if (isNew)
                {
                    // A new appointment always gets its Id from GetNextFreeAppointmentId,
                    // replacing whatever apt.Id held, and the caller sees the assigned Id on the
                    // same object afterwards.
                    apt.Id = GetNextFreeAppointmentId();

                    var pars = new DbParameter[16];


                    pars[0] = _currentDb.CreateParameter("@p_id", apt.Id);
                    pars[1] = _currentDb.CreateParameter("@p_subject", apt.Subject);
                    pars[2] = _currentDb.CreateParameter("@p_location", apt.Location);
                    pars[3] = _currentDb.CreateParameter("@p_startTime", apt.StartTime);
                    pars[4] = _currentDb.CreateParameter("@p_endTime", apt.EndTime);
                    pars[5] = _currentDb.CreateParameter("@p_allDay", apt.AllDay);

                    pars[6] = _currentDb.CreateParameter("@p_entityKeyId", apt.EntityKeyId);
                    pars[7] = _currentDb.CreateParameter("@p_resourceId", apt.ResourceId);
                    pars[8] = _currentDb.CreateParameter("@p_label", apt.Label);
                    pars[9] = _currentDb.CreateParameter("@p_status", apt.Status);
                    pars[10] = _currentDb.CreateParameter("@p_reminderInfo", apt.ReminderInfo);
                    pars[11] = _currentDb.CreateParameter("@p_recurrenceInfo", apt.RecurrenceInfo);
                    pars[12] = _currentDb.CreateParameter("@p_description", apt.Description);
                    pars[13] = _currentDb.CreateParameter("@p_eventType", apt.EventType);
                    pars[14] = _currentDb.CreateParameter("@p_entityType", apt.EntityType);
                    pars[15] = _currentDb.CreateParameter("@p_interventionGuid", apt.InterventionGuid);

                    // Links are written with the new Id before the appointment row itself is
                    // inserted; a failure there is only logged, and the row insert still runs.
                    InsertResourcesFromAppointment(apt);
                    
                    _currentDb.ExecuteCommand(sqlCmd, pars);
                }
                else
                {
                    var pars = new DbParameter[16];
                    pars[0] = _currentDb.CreateParameter("@p_id", apt.Id);
                    pars[1] = _currentDb.CreateParameter("@p_subject", apt.Subject);
                    pars[2] = _currentDb.CreateParameter("@p_location", apt.Location);
                    pars[3] = _currentDb.CreateParameter("@p_startTime", apt.StartTime);
                    pars[4] = _currentDb.CreateParameter("@p_endTime", apt.EndTime);
                    pars[5] = _currentDb.CreateParameter("@p_allDay", apt.AllDay);
                    pars[6] = _currentDb.CreateParameter("@p_entityKeyId", apt.EntityKeyId);
                    pars[7] = _currentDb.CreateParameter("@p_resourceId", apt.ResourceId);
                    pars[8] = _currentDb.CreateParameter("@p_label", apt.Label);
                    pars[9] = _currentDb.CreateParameter("@p_status", apt.Status);
                    pars[10] = _currentDb.CreateParameter("@p_reminderInfo", apt.ReminderInfo);
                    pars[11] = _currentDb.CreateParameter("@p_recurrenceInfo", apt.RecurrenceInfo);
                    pars[12] = _currentDb.CreateParameter("@p_description", apt.Description);
                    pars[13] = _currentDb.CreateParameter("@p_eventType", apt.EventType);
                    pars[14] = _currentDb.CreateParameter("@p_entityType", apt.EntityType);
                    pars[15] = _currentDb.CreateParameter("@p_interventionGuid", apt.InterventionGuid);

                    // On update the links are replaced wholesale: all existing links are deleted
                    // and ResourceIds is inserted again, so a null or empty ResourceIds leaves the
                    // appointment with no links. Both helpers log and swallow errors, so the
                    // UPDATE runs even if they fail.
                    DeleteResourcesFromAppointment(apt);
                    InsertResourcesFromAppointment(apt);

                    _currentDb.ExecuteCommand(sqlCmdUpdate, pars);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return true;
        }

        /// <summary>
        /// Writes one link row per entry in ResourceIds as a single batch of statements built as
        /// text. Example: Id 12 with ResourceIds [3, 5] runs INSERT ... VALUES (12,3);INSERT ...
        /// VALUES (12,5); in one command. Null or empty ResourceIds returns before touching the
        /// database; errors are logged and swallowed.
        /// </summary>
        private void InsertResourcesFromAppointment(Entities.AppointmentBE apt)
        {
            if (apt.ResourceIds == null || apt.ResourceIds.Count <= 0)
                return;

            try
            {
                var cmdPrefix = "INSERT INTO AppointmentResources (AppointmentId, ResourceId) VALUES (" + apt.Id.ToString() + ",";
                string cmd = "";

                for(int i=0; i< apt.ResourceIds.Count; i++)
                {
                    cmd += cmdPrefix + apt.ResourceIds[i].ToString() + ");";
                }

                _currentDb.ExecuteCommand(cmd);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// True when a row with this Id exists; query errors are logged by message and rethrown.
        /// </summary>
        public bool Exists(int Id)
        {
            const string sqlCmd = "SELECT Id FROM appointment WHERE Id = @p_id;";

            try
            {
                var pars = new DbParameter[1];
                pars[0] = _currentDb.CreateParameter("@p_id", Id);

                var obj = _currentDb.GetDataRow(sqlCmd, pars);

                return obj != null ? true : false;
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);
                throw ex;
            }
        }

        #endregion

        /// <summary>
        /// Returns appointments whose EntityType is the Entity class and whose EntityKeyId matches,
        /// optionally bounded by start date. Each bound is added to the SQL only when it has a
        /// value and compares date parts only, so bounds on day 5 and day 7 of a month keep
        /// appointments starting at any hour of days 5 through 7. All three parameters are passed
        /// every time; one without a value is simply not referenced by the SQL.
        /// </summary>
        public List<Entities.AppointmentBE> GetEntityAppointments(String entityKeyId, DateTime? initialDate = null, DateTime? finalDate = null)
        {
            var apts = new List<Entities.AppointmentBE>();

            try
            {
                var dt = _currentDb.GetDataTable("SELECT Id, Subject, Location, StartTime, EndTime, AllDay, EntityKeyId, Label, Status, ReminderInfo, RecurrenceInfo, Description, " +
                                                    "EventType, appointment.ResourceId as ResourceId, aptRes.ResourceId as ResourceIds, EntityType, InterventionGuid " +
                                                    "FROM appointment LEFT JOIN AppointmentResources aptRes ON appointment.Id = aptRes.AppointmentId " +
                                                    "Where EntityType = 'RalnoRa.Entities.Entity, RalnoRa.NET' and EntityKeyId = @p_entityKeyId" +
                                                    (initialDate.HasValue ? " and DATE(appointment.StartTime) >= date(@p_initialDate)" : "") +
                                                    (finalDate.HasValue ? " and DATE(appointment.StartTime) <= date(@p_finalDate)" : "") + ";",
                                                    _currentDb.CreateParameter("@p_entityKeyId", entityKeyId),
                                                    _currentDb.CreateParameter("@p_initialDate", initialDate),
                                                    _currentDb.CreateParameter("@p_finalDate", finalDate)
                                );
                // Rows with the same Id are merged as in GetAll; EntityType and EntityName are not
                // copied onto these entities.
                var entity = new Entities.AppointmentBE();
                if (dt.Rows.Count > 0)
                {
                    int currId = -1;
                    foreach (DataRow r in dt.Rows)
                    {
                        if (!r.IsNull("Id"))
                            currId = Convert.ToInt32(r["Id"].ToString());

                        if (entity != null && entity.Id == currId)
                        {
                            if (!r.IsNull("ResourceIds"))
                            {
                                if (entity.ResourceIds != null)
                                {
                                    entity.ResourceIds.Add(Convert.ToInt32(r["ResourceIds"].ToString()));
                                }
                                else
                                {
                                    entity.ResourceIds = new List<int>() { Convert.ToInt32(r["ResourceIds"].ToString()) };
                                }
                            }
                            continue;
                        }

                        entity = new Entities.AppointmentBE { Id = currId };

                        if (!r.IsNull("Subject"))
                            entity.Subject = r["Subject"].ToString();
                        if (!r.IsNull("Location"))
                            entity.Location = r["Location"].ToString();
                        if (!r.IsNull("StartTime"))
                            entity.StartTime = Convert.ToDateTime(r["StartTime"].ToString());
                        if (!r.IsNull("EndTime"))
                            entity.EndTime = Convert.ToDateTime(r["EndTime"].ToString());
                        if (!r.IsNull("Allday"))
                            entity.AllDay = DbUtil.GetBoolean(_currentDb.DbType, r["Allday"]);
                        if (!r.IsNull("EntityKeyId"))
                            entity.EntityKeyId = r["EntityKeyId"].ToString();
                        if (!r.IsNull("Label"))
                            entity.Label = Convert.ToInt32(r["Label"].ToString());
                        if (!r.IsNull("Status"))
                            entity.Status = Convert.ToInt32(r["Status"].ToString());
                        if (!r.IsNull("ReminderInfo"))
                            entity.ReminderInfo = r["ReminderInfo"].ToString();
                        if (!r.IsNull("RecurrenceInfo"))
                            entity.RecurrenceInfo = r["RecurrenceInfo"].ToString();
                        if (!r.IsNull("Description"))
                            entity.Description = r["Description"].ToString();
                        if (!r.IsNull("EventType"))
                            entity.EventType = Convert.ToInt32(r["EventType"].ToString());
                        if (!r.IsNull("ResourceId"))
                            entity.ResourceId = Convert.ToInt32(r["ResourceId"].ToString());
                        if (!r.IsNull("ResourceIds"))
                            entity.ResourceIds = new List<int>() { Convert.ToInt32(r["ResourceIds"].ToString()) };
                        if (!r.IsNull("InterventionGuid"))
                            entity.InterventionGuid = new Guid(r["InterventionGuid"].ToString());

                        apts.Add(entity);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, in the query or the mapping, is logged and swallowed, and the
                // caller gets the appointments mapped before the error, possibly none.
                Log.Write(ex);
            }

            return apts;
        }

        /// <summary>
        /// Deletes every appointment carrying the given intervention Guid. Only the appointment
        /// table is touched, and AppointmentResources rows are left as they are; errors are logged
        /// and not rethrown.
        /// </summary>
        public void DeleteFromIntervention(Guid guid)
        {
            const string sqlCmd = "Delete from appointment Where InterventionGuid = @p_id;";

            try
            {
                var pars = new DbParameter[1];
                pars[0] = _currentDb.CreateParameter("@p_id", guid);

                _currentDb.ExecuteCommand(sqlCmd, pars);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Updates only ReminderInfo of the appointment with apt.Id. Returns true only when exactly
        /// one row is affected; no matching row, or any exception, which is discarded without
        /// logging, gives false.
        /// </summary>
        public bool SaveReminder(Entities.AppointmentBE apt)
        {
            try
            {
                const string sqlCmdUpdate = "UPDATE appointment SET ReminderInfo = @p_reminderInfo WHERE Id = @p_id;";

                var pars = new DbParameter[2];
                pars[0] = _currentDb.CreateParameter("@p_id", apt.Id);
                pars[1] = _currentDb.CreateParameter("@p_reminderInfo", apt.ReminderInfo);

                return _currentDb.ExecuteCommand(sqlCmdUpdate, pars) == 1 ? true : false;
            }
            catch {}

            return false;

        }
        
        /// <summary>
        /// Returns Entity-type appointments with the given Label whose end time is at or after
        /// endTime. Rows are mapped one by one through GetAppointmentListFromDataTable without
        /// merging, so an appointment linked to two resources appears twice, each copy holding one
        /// ResourceId. Errors are logged and give an empty list.
        /// </summary>
        public List<Entities.AppointmentBE> GetAppointmentsByCategoryAndFinalDate(int label, DateTime endTime)
        {
            try
            {
                var dt = _currentDb.GetDataTable("SELECT Id, Subject, Location, StartTime, EndTime, AllDay, EntityKeyId, Label, Status, ReminderInfo, " +
                                                 "RecurrenceInfo, Description, " +
                                                    "EventType, appointment.ResourceId as ResourceId, aptRes.ResourceId as ResourceIds, EntityType, InterventionGuid " +
                                                    "FROM appointment LEFT JOIN AppointmentResources aptRes ON appointment.Id = aptRes.AppointmentId " +
                                                    "Where EntityType = 'RalnoRa.Entities.Entity, RalnoRa.NET' and Label = @p_label AND endTime >= @p_endTime",
                                                    _currentDb.CreateParameter("@p_label", label),
                                                    _currentDb.CreateParameter("@p_endTime", endTime)
                                               );
                
                return GetAppointmentListFromDataTable(dt);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new List<Entities.AppointmentBE>();
            }
        }


        /// <summary>
        /// Maps one joined row into a new AppointmentBE through GetValueOrFallback, passing empty
        /// strings, DateTime.MinValue or 0 as fallbacks; AllDay is true for any nonzero value read.
        /// A null Id gives -1 and a null InterventionGuid gives Guid.Empty, and ResourceIds is
        /// always a list holding the row's single linked resource or nothing. A null row returns
        /// null.
        /// </summary>
        internal Entities.AppointmentBE GetFromDataRow(DataRow dr)
        {
            if (dr == null)
                return null;

            var AppointmentId = dr.IsNull("Id") ? -1 : Convert.ToInt32(dr["Id"]);
            var entity = new Entities.AppointmentBE()
            {
                Id = AppointmentId,
                Description = dr.GetValueOrFallback("Description", string.Empty),
                Subject = dr.GetValueOrFallback("Subject", string.Empty),
                Location = dr.GetValueOrFallback("Location", string.Empty),
                StartTime = dr.GetValueOrFallback("StartTime", DateTime.MinValue),
                EndTime = dr.GetValueOrFallback("EndTime", DateTime.MinValue),
                AllDay = dr.GetValueOrFallback("AllDay", 0) != 0,
                EntityKeyId = dr.GetValueOrFallback("EntityKeyId", string.Empty),
                EntityName = dr.GetValueOrFallback("EntityName", string.Empty),
                Label = dr.GetValueOrFallback("Label", 0),
                Status = dr.GetValueOrFallback("Status", 0),
                ReminderInfo = dr.GetValueOrFallback("ReminderInfo", string.Empty),
                RecurrenceInfo = dr.GetValueOrFallback("RecurrenceInfo", string.Empty),
                EventType = dr.GetValueOrFallback("EventType", 0),
                EntityType = dr.GetValueOrFallback("EntityType", string.Empty),
                ResourceId = dr.GetValueOrFallback("ResourceId", 0),
                InterventionGuid = dr.IsNull("InterventionGuid") ? Guid.Empty : new Guid(dr["InterventionGuid"].ToString()),
                ResourceIds = new List<int>()
            };

            if (!dr.IsNull("ResourceIds"))
            {
                entity.ResourceIds.Add(Convert.ToInt32(dr["ResourceIds"]));
            }

            return entity;
        }

        /// <summary>
        /// Turns each row of the table into its own entity through GetFromDataRow, in table order;
        /// an empty table gives an empty list.
        /// </summary>
        List<Entities.AppointmentBE> GetAppointmentListFromDataTable(DataTable dt)
        {
            var appointmentList = new List<Entities.AppointmentBE>();
            foreach (DataRow dr in dt.Rows)
            {
                var entity = GetFromDataRow(dr);

                appointmentList.Add(entity);
            }
            return appointmentList;
        }

        /// <summary>
        /// Always throws NotSupportedException, whatever the argument.
        /// </summary>
        public void Fill(Entities.AppointmentBE Entity)
        {
            throw new System.NotSupportedException();
        }
    }
}
