/*
 * Reads and writes appointment records and their resource links, turning database rows into
 * AppointmentBE objects. The readers join appointment with AppointmentResources, so one
 * appointment comes back as one row per linked resource. Each reader builds the object from the
 * first row of an Id and folds later rows into ResourceIds. Writers keep the link table in step:
 * saving rewrites an appointment's links, and deleting removes them before the appointment row.
 * Constructors can fill shared static lists in GlobalVars. Public methods mostly log and rethrow,
 * while the link helpers, GetEntityAppointments and DeleteFromIntervention only log.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Implements IEntityProvider for AppointmentBE; every query and command goes through the
    /// single DbUniversal held in _currentDb.
    /// </summary>
    public class AppointmentProvider : IEntityProvider<AppointmentBE>
    {
        /// <summary>
        /// Database used by every method; a constructor sets it once, either from
        /// Db.CurrentDatabase or from the caller's context.
        /// </summary>
        DbUniversal _currentDb;

        /// <summary>
        /// With loadClass true, fills the shared GlobalVars lists only while they are still null,
        /// so building more providers does not reload them; resources are loaded before
        /// appointments. Passing false leaves global state untouched.
        /// </summary>
        public AppointmentProvider(bool loadClass = true)
        {
            _currentDb = Db.CurrentDatabase;
            if (loadClass)
            {
                if (GlobalVars.GlobalListSchedulerResources == null)
                {
                    // Resources are wrapped in a BindingList so that changes to the list raise
                    // ListChanged events.
                    SchedulerResourceProvider srp = new SchedulerResourceProvider();
                    GlobalVars.GlobalListSchedulerResources = new BindingList<SchedulerResourceBE>(srp.GetAll());
                }
                if (GlobalVars.GlobalListAppointments == null)
                {
                    // GetAll is called from inside the constructor, so _currentDb must already be
                    // assigned above it.
                    GlobalVars.GlobalListAppointments = GetAll();
                }
            }
        }

        /// <summary>
        /// Unlike the default constructor, this one always replaces
        /// GlobalVars.GlobalListAppointments with a fresh read from the given database and leaves
        /// the resource list alone.
        /// </summary>
        public AppointmentProvider(DbUniversal context)
        {
            _currentDb = context;
            GlobalVars.GlobalListAppointments = GetAll();
        }

        public object SchedulerResourcesProvider { get; private set; }
                     

        /// <summary>
        /// Accepts the key as text; input that int.TryParse rejects, such as "abc", returns null
        /// without running a query.
        /// </summary>
        public AppointmentBE Get(string KeyId)
        {
            int Id;
            if (int.TryParse(KeyId, out Id))
                return Get(Id);
            return null;
        }

        /// <summary>
        /// Returns the appointment with this Id, or null when no row matches. The LEFT JOIN gives
        /// one row per linked resource, or a single row with a null ResourceIds when there are
        /// none. For example, appointment 7 linked to resources 3 and 5 comes back as two rows and
        /// ends with ResourceIds [3, 5], while an unlinked appointment keeps ResourceIds null.
        /// </summary>
        public AppointmentBE Get(int Id)
        {
            DbParameter[] dbParam = new DbParameter[1];
            string cmdString = "SELECT Id, Subject, Location, StartTime, EndTime, AllDay, EntityKeyId, Label, Status, ReminderInfo, RecurrenceInfo, Description, EventType, appointment.ResourceId as ResourceId, aptRes.ResourceId as ResourceIds, appointment.EntityType as EntityType, InterventionGuid FROM appointment " +
                               " LEFT JOIN AppointmentResources aptRes " +
                               " ON aptRes.AppointmentId = @p_id " +
                               "WHERE Id = @p_id ;";
            try
            {

                dbParam[0] = _currentDb.CreateParameter("@p_id", Id);
                DataTable dt = _currentDb.GetDataTable(cmdString, dbParam);
                if (dt.Rows.Count > 0)
                {
                    AppointmentBE apt = null;
                    foreach (DataRow r in dt.Rows)
                    {
                        try
                        {
                            // Rows after the first add only their resource id, because their other
                            // columns repeat the values of the first row.
                            if (apt != null)
                            {
                                if (!r.IsNull("ResourceIds"))
                                {
                                    if (apt.ResourceIds != null)
                                        apt.ResourceIds.Add(Convert.ToInt32(r["ResourceIds"].ToString()));
                                    else
                                        apt.ResourceIds = new List<int>() { Convert.ToInt32(r["ResourceIds"].ToString()) };
                                }
                            }
                            else
                            {
                                apt = new AppointmentBE();

                                if (!r.IsNull("Id"))
                                    apt.Id = Convert.ToInt32(r["Id"].ToString());

                                if (!r.IsNull("Subject"))
                                    apt.Subject = r["Subject"].ToString();

                                if (!r.IsNull("Location"))
                                    apt.Location = r["Location"].ToString();

                                if (!r.IsNull("StartTime"))
                                    apt.StartTime = Convert.ToDateTime(r["StartTime"].ToString());

                                if (!r.IsNull("EndTime"))
                                    apt.EndTime = Convert.ToDateTime(r["EndTime"].ToString());

                                // The column is read as Allday and decoded for the database type
                                // by DbUtil.GetBoolean rather than by a plain cast.
                                if (!r.IsNull("Allday"))
                                    apt.AllDay = DbUtil.GetBoolean(_currentDb.DbType, r["Allday"]);

                                if (!r.IsNull("EntityKeyId"))
                                    apt.EntityKeyId = r["EntityKeyId"].ToString();

                                if (!r.IsNull("Label"))
                                    apt.Label = Convert.ToInt32(r["Label"].ToString());

                                if (!r.IsNull("Status"))
                                    apt.Status = Convert.ToInt32(r["Status"].ToString());

                                if (!r.IsNull("ReminderInfo"))
                                    apt.ReminderInfo = r["ReminderInfo"].ToString();

                                if (!r.IsNull("RecurrenceInfo"))
                                    apt.RecurrenceInfo = r["RecurrenceInfo"].ToString();

                                if (!r.IsNull("Description"))
                                    apt.Description = r["Description"].ToString();

                                if (!r.IsNull("EventType"))
                                    apt.EventType = Convert.ToInt32(r["EventType"].ToString());

                                if (!r.IsNull("EntityType"))
                                    apt.EntityType = r["EntityType"].ToString();

                                if (!r.IsNull("ResourceId"))
                                    apt.ResourceId = Convert.ToInt32(r["ResourceId"].ToString());

                                if (!r.IsNull("ResourceIds"))
                                    apt.ResourceIds = new List<int>() { Convert.ToInt32(r["ResourceIds"].ToString()) };

                                // InterventionGuid is parsed from its text form; text that is not
                                // a GUID makes the Guid constructor throw, which is logged and
                                // rethrown.
                                if (!r.IsNull("InterventionGuid"))
                                    apt.InterventionGuid = new Guid(r["InterventionGuid"].ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Write(ex.Message);
                            // The inner handler logs only the message before rethrowing; the outer
                            // handler then logs the whole exception a second time.
                            throw ex;
                        }
                    }
                    // The object is returned only after every row has been folded in; any failure
                    // on the way rethrows, so a half-built object is never returned.
                    return apt;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            // Reached only when the query returns zero rows.
            return null;
        }

        /// <summary>
        /// Uses the same row folding as Get(int) but is keyed by InterventionGuid. The first row
        /// supplies the appointment fields, and every later row adds its ResourceIds value to that
        /// one object. Returns null when nothing matches.
        /// </summary>
        public AppointmentBE GetForIntervention(Guid interventionGuid)
        {          
            DbParameter[] dbParam = new DbParameter[1];
            string cmdString = "SELECT Id, Subject, Location, StartTime, EndTime, AllDay, EntityKeyId, Label, Status, ReminderInfo, RecurrenceInfo, Description, EventType, appointment.ResourceId as ResourceId, aptRes.ResourceId as ResourceIds, appointment.EntityType as EntityType, InterventionGuid FROM appointment " +
                               " LEFT JOIN AppointmentResources aptRes " +
                               " ON aptRes.AppointmentId = appointment.Id " +
                               "WHERE InterventionGuid = @p_InterventionGuid ;";
            try
            {
                dbParam[0] = _currentDb.CreateParameter("@p_InterventionGuid", interventionGuid);
                DataTable dt = _currentDb.GetDataTable(cmdString, dbParam);
                if (dt.Rows.Count > 0)
                {
                    AppointmentBE apt = null;
                    foreach (DataRow r in dt.Rows)
                    {
                        try
                        {
                            if (apt != null)
                            {
                                if (!r.IsNull("ResourceIds"))
                                {
                                    if (apt.ResourceIds != null)
                                        apt.ResourceIds.Add(Convert.ToInt32(r["ResourceIds"].ToString()));
                                    else
                                        apt.ResourceIds = new List<int>() { Convert.ToInt32(r["ResourceIds"].ToString()) };
                                }
                            }
                            else
                            {
                                apt = new AppointmentBE();

                                if (!r.IsNull("Id"))
                                    apt.Id = Convert.ToInt32(r["Id"].ToString());

                                if (!r.IsNull("Subject"))
                                    apt.Subject = r["Subject"].ToString();

                                if (!r.IsNull("Location"))
                                    apt.Location = r["Location"].ToString();

                                if (!r.IsNull("StartTime"))
                                    apt.StartTime = Convert.ToDateTime(r["StartTime"].ToString());

                                if (!r.IsNull("EndTime"))
                                    apt.EndTime = Convert.ToDateTime(r["EndTime"].ToString());

                                if (!r.IsNull("Allday"))
                                    apt.AllDay = DbUtil.GetBoolean(_currentDb.DbType, r["Allday"]);

                                if (!r.IsNull("EntityKeyId"))
                                    apt.EntityKeyId = r["EntityKeyId"].ToString();

                                if (!r.IsNull("Label"))
                                    apt.Label = Convert.ToInt32(r["Label"].ToString());

                                if (!r.IsNull("Status"))
                                    apt.Status = Convert.ToInt32(r["Status"].ToString());

                                if (!r.IsNull("ReminderInfo"))
                                    apt.ReminderInfo = r["ReminderInfo"].ToString();

                                if (!r.IsNull("RecurrenceInfo"))
                                    apt.RecurrenceInfo = r["RecurrenceInfo"].ToString();

                                if (!r.IsNull("Description"))
                                    apt.Description = r["Description"].ToString();

                                if (!r.IsNull("EventType"))
                                    apt.EventType = Convert.ToInt32(r["EventType"].ToString());

                                if (!r.IsNull("EntityType"))
                                    apt.EntityType = r["EntityType"].ToString();

                                if (!r.IsNull("ResourceId"))
                                    apt.ResourceId = Convert.ToInt32(r["ResourceId"].ToString());

                                if (!r.IsNull("ResourceIds"))
                                    apt.ResourceIds = new List<int>() { Convert.ToInt32(r["ResourceIds"].ToString()) };

                                if (!r.IsNull("InterventionGuid"))
                                    apt.InterventionGuid = new Guid(r["InterventionGuid"].ToString());
                            }
                        } catch (Exception ex)
                        {
                            Log.Write(ex.Message);
                            throw ex;
                        }
                    }
                    return apt;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return null;
        }

        /// <summary>
        /// Loads every appointment with its linked resource ids and the display name of its linked
        /// entity. A new object starts whenever a row's Id differs from the current object's Id.
        /// For example, rows (4, res 2), (4, res 9), (6, null) give two objects: 4 with ResourceIds
        /// [2, 9], and 6 with ResourceIds null. Returns an empty list when the table is empty.
        /// </summary>
        public List<AppointmentBE> GetAll()
        {
            // EntityName comes from whichever of the four joined tables matches the stored
            // EntityType string. Each join also filters on that string, so at most one table
            // contributes, and any other EntityType gives null.
            string cmdString = "SELECT appointment.Id as Id, Subject, Location, StartTime, EndTime, AllDay, EntityKeyId, Label, Status, ReminderInfo, RecurrenceInfo, Description, EventType, appointment.ResourceId as ResourceId, aptRes.ResourceId as ResourceIds, appointment.EntityType as EntityType, InterventionGuid, (case " +
                " when appointment.EntityType = 'RalnoRa.Entities.Entity, RalnoRa.NET' then entity.Name " +
                " when appointment.EntityType = 'RalnoRa.Entities.XDfree01, RalnoRa.NET' then xdfree01.Name " +
                " when appointment.EntityType = 'RalnoRa.Entities.XDfree02, RalnoRa.NET' then xdfree02.Name " +
                " when appointment.EntityType = 'RalnoRa.Entities.XDfree03, RalnoRa.NET' then xdfree03.Name " +
                " else null end) as EntityName " +
                " FROM appointment" +
                " LEFT JOIN entities entity" +
                " ON appointment.EntityKeyId = entity.KeyId AND appointment.EntityKeyId is not null AND appointment.EntityType = 'RalnoRa.Entities.Entity, RalnoRa.NET'" +
                "LEFT JOIN xdfree01" +
                " ON appointment.EntityKeyId = xdfree01.KeyId AND appointment.EntityKeyId is not null AND appointment.EntityType = 'RalnoRa.Entities.XDfree01, RalnoRa.NET'" +
                "LEFT JOIN xdfree02" +
                " ON appointment.EntityKeyId = xdfree02.KeyId AND appointment.EntityKeyId is not null AND appointment.EntityType = 'RalnoRa.Entities.XDfree02, RalnoRa.NET'" +
                "LEFT JOIN xdfree03" +
                " ON appointment.EntityKeyId = xdfree03.KeyId AND appointment.EntityKeyId is not null AND appointment.EntityType = 'RalnoRa.Entities.XDfree03, RalnoRa.NET'" +
                "LEFT JOIN AppointmentResources aptRes" +
                " ON appointment.Id = aptRes.AppointmentId ";
            // The ORDER BY lets the loop group rows by comparing Ids; without it, the rows of one
            // appointment could be split across several objects.
            cmdString += " ORDER BY appointment.Id;";

            DataTable dt = _currentDb.GetDataTable(cmdString);
            List<AppointmentBE> apts = new List<AppointmentBE>();
            // Placeholder to compare against; only objects created in the else branch are added to
            // apts.
            AppointmentBE apt = new AppointmentBE();
            if (dt.Rows.Count > 0)
            {
                int tmpId = -1;
                foreach (DataRow r in dt.Rows)
                {
                    try
                    {
                        // A row with a null Id keeps tmpId from the previous row, so it is folded
                        // into the previous appointment.
                        if (!r.IsNull("Id"))
                            tmpId = Convert.ToInt32(r["Id"].ToString());                    

                        if (apt != null && apt.Id == tmpId)
                        {
                            if (!r.IsNull("ResourceIds"))
                            {
                                if (apt.ResourceIds != null)
                                    apt.ResourceIds.Add(Convert.ToInt32(r["ResourceIds"].ToString()));
                                else
                                    apt.ResourceIds = new List<int>() { Convert.ToInt32(r["ResourceIds"].ToString()) };
                            }
                        }
                        else
                        {
                            // The Id is set from tmpId rather than read again, so it matches the
                            // value used in the comparison above.
                            apt = new AppointmentBE() { Id = tmpId }; 

                            if (!r.IsNull("Subject"))
                                apt.Subject = r["Subject"].ToString();

                            if (!r.IsNull("Location"))
                                apt.Location = r["Location"].ToString();

                            if (!r.IsNull("StartTime"))
                                apt.StartTime = Convert.ToDateTime(r["StartTime"].ToString());

                            if (!r.IsNull("EndTime"))
                                apt.EndTime = Convert.ToDateTime(r["EndTime"].ToString());

                            if (!r.IsNull("Allday"))
                                apt.AllDay = DbUtil.GetBoolean(_currentDb.DbType, r["Allday"]);

                            if (!r.IsNull("EntityKeyId"))
                                apt.EntityKeyId = r["EntityKeyId"].ToString();

                            // EntityName is filled only by this reader; the other queries do not
                            // select it.
                            if (!r.IsNull("EntityName"))
                                apt.EntityName = r["EntityName"].ToString();

                            if (!r.IsNull("Label"))
                                apt.Label = Convert.ToInt32(r["Label"].ToString());

                            if (!r.IsNull("Status"))
                                apt.Status = Convert.ToInt32(r["Status"].ToString());

                            if (!r.IsNull("ReminderInfo"))
                                apt.ReminderInfo = r["ReminderInfo"].ToString();

                            if (!r.IsNull("RecurrenceInfo"))
                                apt.RecurrenceInfo = r["RecurrenceInfo"].ToString();

                            if (!r.IsNull("Description"))
                                apt.Description = r["Description"].ToString();

                            if (!r.IsNull("EventType"))
                                apt.EventType = Convert.ToInt32(r["EventType"].ToString());

                            if (!r.IsNull("EntityType"))
                                apt.EntityType = r["EntityType"].ToString();

                            if (!r.IsNull("ResourceId"))
                                apt.ResourceId = Convert.ToInt32(r["ResourceId"].ToString());

                            if (!r.IsNull("ResourceIds"))
                                apt.ResourceIds = new List<int>() { Convert.ToInt32(r["ResourceIds"].ToString()) };

                            if (!r.IsNull("InterventionGuid"))
                                apt.InterventionGuid = new Guid(r["InterventionGuid"].ToString());
                            // The object is added as soon as it is created, and later rows with
                            // the same Id still change it through the shared reference.
                            apts.Add(apt);
                        }
                   
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex.Message);
                        throw ex;
                    }

                }
             }
             return apts;
        }

        /// <summary>
        /// Computes the next Id as one more than the largest existing Id, casting each Id to a
        /// signed integer before MAX; an empty table makes MAX NULL, and IFNULL turns the result
        /// into 1. For example, Ids 3, 10 and 41 give 42. Returns 0 if no row comes back.
        /// </summary>
        public int GetNextFreeAppointmentId()
        {
            string cmdString = "SELECT IFNULL( MAX(CAST(Id AS SIGNED)) + 1,1) FROM appointment";
            try
            {
                DataRow dr = _currentDb.GetDataRow(cmdString);
                if (dr != null)
                    return Convert.ToInt32(dr[0].ToString());
                return 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Always throws NotSupportedException; appointments are loaded through Get, GetAll and the
        /// other query methods instead.
        /// </summary>
        public void Fill(AppointmentBE Entity)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Removes the appointment's rows in AppointmentResources first, then the appointment row
        /// itself, and returns true once the second command runs without throwing. A failure in the
        /// link cleanup is only logged, so the appointment row is still deleted.
        /// </summary>
        public bool Delete(AppointmentBE apt)
        {
            DbParameter[] dbParam = new DbParameter[1];
            string cmdString = "Delete from appointment " +
                     "Where Id = @p_id;";

            try
            {
                dbParam[0] = _currentDb.CreateParameter("@p_id", apt.Id);
                DeleteResourcesFromAppointment(apt);
                _currentDb.ExecuteCommand(cmdString, dbParam);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Deletes every link row of this appointment. Exceptions are logged and swallowed, so
        /// callers such as Delete and the update branch of Save carry on.
        /// </summary>
        void DeleteResourcesFromAppointment(AppointmentBE apt)
        {
            DbParameter[] dbParam = new DbParameter[1];
            string cmdString = "Delete from AppointmentResources " +
                     "Where AppointmentId = @p_id;";

            try
            {
                dbParam[0] = _currentDb.CreateParameter("@p_id", apt.Id);
                _currentDb.ExecuteCommand(cmdString, dbParam);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Overload keyed by resource: removes this resource from every appointment it is linked to
        /// and leaves the appointment rows in place. Errors are only logged.
        /// </summary>
        void DeleteResourcesFromAppointment(SchedulerResourceBE res)
        {
            DbParameter[] dbParam = new DbParameter[1];
            string cmdString = "Delete from AppointmentResources " +
                     "Where ResourceId = @p_id;";

            try
            {
                dbParam[0] = _currentDb.CreateParameter("@p_id", res.Id);
                _currentDb.ExecuteCommand(cmdString, dbParam);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Inserts when isNew is true and otherwise updates the row with apt.Id; returns true, or
        /// logs and rethrows. In both branches the link table is written through helpers that only
        /// log their errors, so the links can fail while the appointment row still saves.
        /// </summary>
        public bool Save(AppointmentBE apt, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    // A new appointment always gets a fresh Id here, which overwrites apt.Id on
                    // the caller's object. The Id must be set before the parameters and link rows
                    // below use it.
                    apt.Id = GetNextFreeAppointmentId();

                    DbParameter[] dbParam = new DbParameter[16];
                    string cmdString = "INSERT INTO appointment (Id, Subject, Location, StartTime, EndTime, AllDay, EntityKeyId, ResourceId, Label, Status, ReminderInfo, RecurrenceInfo, Description, EventType, EntityType, InterventionGuid) " +
                               " VALUES (@p_id, @p_subject, @p_location, @p_startTime, @p_endTime, @p_allDay, @p_entityKeyId, @p_resourceId, @p_label, @p_status, @p_reminderInfo, @p_recurrenceInfo, @p_description, @p_eventType, @p_entityType, @p_interventionGuid)";

                    dbParam[0] = _currentDb.CreateParameter("@p_id", apt.Id);
                    dbParam[1] = _currentDb.CreateParameter("@p_subject", apt.Subject);
                    dbParam[2] = _currentDb.CreateParameter("@p_location", apt.Location);
                    dbParam[3] = _currentDb.CreateParameter("@p_startTime", apt.StartTime);
                    dbParam[4] = _currentDb.CreateParameter("@p_endTime", apt.EndTime);
                    dbParam[5] = _currentDb.CreateParameter("@p_allDay", apt.AllDay);
                    dbParam[6] = _currentDb.CreateParameter("@p_entityKeyId", apt.EntityKeyId);
                    dbParam[7] = _currentDb.CreateParameter("@p_resourceId", apt.ResourceId);
                    dbParam[8] = _currentDb.CreateParameter("@p_label", apt.Label);
                    dbParam[9] = _currentDb.CreateParameter("@p_status", apt.Status);
                    dbParam[10] = _currentDb.CreateParameter("@p_reminderInfo", apt.ReminderInfo);
                    dbParam[11] = _currentDb.CreateParameter("@p_recurrenceInfo", apt.RecurrenceInfo);
                    dbParam[12] = _currentDb.CreateParameter("@p_description", apt.Description);
                    dbParam[13] = _currentDb.CreateParameter("@p_eventType", apt.EventType);
                    dbParam[14] = _currentDb.CreateParameter("@p_entityType", apt.EntityType);
                    dbParam[15] = _currentDb.CreateParameter("@p_interventionGuid", apt.InterventionGuid);

                    // Link rows are written before the appointment row is inserted.
                    InsertResourcesFromAppointment(apt);
                    _currentDb.ExecuteCommand(cmdString, dbParam);
                }
                else
                {
                    DbParameter[] dbParam = new DbParameter[16];
                    string cmdString = @"UPDATE appointment " +
                                     "SET Subject = @p_subject, Location = @p_location, StartTime = @p_startTime, EndTime = @p_endTime, Allday = @p_allDay, EntityKeyId = @p_EntityKeyId, ResourceId = @p_resourceId, Label = @p_label, Status = @p_status, ReminderInfo = @p_reminderInfo, RecurrenceInfo = @p_recurrenceInfo, Description = @p_description, EventType = @p_eventType, EntityType = @p_entityType, InterventionGuid = @p_interventionGuid " +
                                     "WHERE Id = @p_id;";

                    dbParam[0] = _currentDb.CreateParameter("@p_id", apt.Id);
                    dbParam[1] = _currentDb.CreateParameter("@p_subject", apt.Subject);
                    dbParam[2] = _currentDb.CreateParameter("@p_location", apt.Location);
                    dbParam[3] = _currentDb.CreateParameter("@p_startTime", apt.StartTime);
                    dbParam[4] = _currentDb.CreateParameter("@p_endTime", apt.EndTime);
                    dbParam[5] = _currentDb.CreateParameter("@p_allDay", apt.AllDay);
                    dbParam[6] = _currentDb.CreateParameter("@p_entityKeyId", apt.EntityKeyId);
                    dbParam[7] = _currentDb.CreateParameter("@p_resourceId", apt.ResourceId);
                    dbParam[8] = _currentDb.CreateParameter("@p_label", apt.Label);
                    dbParam[9] = _currentDb.CreateParameter("@p_status", apt.Status); ;
                    dbParam[10] = _currentDb.CreateParameter("@p_reminderInfo", apt.ReminderInfo);
                    dbParam[11] = _currentDb.CreateParameter("@p_recurrenceInfo", apt.RecurrenceInfo);
                    dbParam[12] = _currentDb.CreateParameter("@p_description", apt.Description);
                    dbParam[13] = _currentDb.CreateParameter("@p_eventType", apt.EventType);
                    dbParam[14] = _currentDb.CreateParameter("@p_entityType", apt.EntityType);
                    dbParam[15] = _currentDb.CreateParameter("@p_interventionGuid", apt.InterventionGuid);

                    // Links are replaced as a whole: every existing link is deleted, then the
                    // current ResourceIds are inserted. Removing an id from the list therefore
                    // drops its link, and a null or empty list leaves the appointment with no
                    // links.
                    DeleteResourcesFromAppointment(apt);
                    InsertResourcesFromAppointment(apt);
                    _currentDb.ExecuteCommand(cmdString, dbParam);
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
        /// Writes one link row per entry in ResourceIds as a single batch of joined INSERT
        /// statements. For example, Id 12 with ResourceIds [3, 5] runs INSERT ... VALUES
        /// (12,3);INSERT ... VALUES (12,5);. A null or empty list writes nothing. The values are
        /// ints formatted straight into the text rather than passed as parameters. Duplicate ids
        /// produce duplicate inserts, and any error is only logged.
        /// </summary>
        void InsertResourcesFromAppointment(AppointmentBE apt)
        {
            if (apt.ResourceIds != null && apt.ResourceIds.Count > 0)
            {
                try
                {
                    string insertCmd = "INSERT INTO AppointmentResources (AppointmentId, ResourceId) VALUES (" + apt.Id + ",";
                    string allCommandsString = "";

                    for (int i = 0; i < apt.ResourceIds.Count; i++)
                        allCommandsString += insertCmd + apt.ResourceIds[i] + ");";

                    _currentDb.ExecuteCommand(allCommandsString);

                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
        }

        /// <summary>
        /// Returns true when a row with this Id exists; a query failure is logged and rethrown
        /// rather than reported as false.
        /// </summary>
        public bool Exists(int Id)
        {
            string cmdString = "SELECT Id FROM appointment WHERE Id = @p_id;";

            try
            {
                DbParameter[] dbParam = new DbParameter[1];
                dbParam[0] = _currentDb.CreateParameter("@p_id", Id);

                DataRow dr = _currentDb.GetDataRow(cmdString, dbParam);
                if (dr != null)
                    return true;
                return false;

            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the appointments linked to one record of type RalnoRa.Entities.Entity. They can
        /// be limited to those whose start date lies between initialDate and finalDate, with both
        /// bounds inclusive and compared by date only, so the time of day is ignored. Errors are
        /// logged, and the list built so far is returned instead of throwing.
        /// </summary>
        public List<AppointmentBE> GetEntityAppointments(string entityKeyId, DateTime? initialDate = null, DateTime? finalDate = null)
        {
            List<AppointmentBE> apts = new List<AppointmentBE>();
            try
            {
                string cmdString = "SELECT Id, Subject, Location, StartTime, EndTime, AllDay, EntityKeyId, Label, Status, ReminderInfo, RecurrenceInfo, Description, EventType, appointment.ResourceId as ResourceId, aptRes.ResourceId as ResourceIds, EntityType, InterventionGuid FROM appointment " +
                                        " LEFT JOIN AppointmentResources aptRes " +
                                        " ON appointment.Id = aptRes.AppointmentId" +
                                        " Where EntityType = 'RalnoRa.Entities.Entity, RalnoRa.NET' and EntityKeyId = @p_entityKeyId";
                // Each bound is added to the WHERE clause only when it is supplied; all three
                // parameters are still created below, and an unused one is simply not referenced
                // by the text.
                if (initialDate != null)
                    cmdString += " and DATE(appointment.StartTime) >= date(@p_initialDate)";
                if (finalDate != null)
                    cmdString += " and DATE(appointment.StartTime) <= date(@p_finalDate)";
                cmdString += ";";

                DbParameter[] dbParam = new DbParameter[3];
                dbParam[0] = _currentDb.CreateParameter("@p_entityKeyId", entityKeyId);
                dbParam[1] = _currentDb.CreateParameter("@p_initialDate", initialDate);
                dbParam[2] = _currentDb.CreateParameter("@p_finalDate", finalDate);

                DataTable dt = _currentDb.GetDataTable(cmdString, dbParam);
                AppointmentBE apt = new AppointmentBE();
                if (dt.Rows.Count > 0)
                {
                    int tmpId = -1;
                    foreach (DataRow r in dt.Rows)
                    {
                        if (!r.IsNull("Id"))
                            tmpId = Convert.ToInt32(r["Id"].ToString());

                        // Only consecutive rows with the same Id are merged into one object; a row
                        // with a null Id keeps the previous tmpId.
                        if (apt != null && apt.Id == tmpId)
                        {
                            if (!r.IsNull("ResourceIds"))
                            {
                                if (apt.ResourceIds != null)
                                    apt.ResourceIds.Add(Convert.ToInt32(r["ResourceIds"].ToString()));
                                else
                                    apt.ResourceIds = new List<int>() { Convert.ToInt32(r["ResourceIds"].ToString()) };
                            }
                        }
                        else
                        {
                            // This reader fills neither EntityType nor EntityName; the WHERE
                            // clause already fixes EntityType.
                            apt = new AppointmentBE() { Id = tmpId };                             

                            if (!r.IsNull("Subject"))
                                apt.Subject = r["Subject"].ToString();

                            if (!r.IsNull("Location"))
                                apt.Location = r["Location"].ToString();

                            if (!r.IsNull("StartTime"))
                                apt.StartTime = Convert.ToDateTime(r["StartTime"].ToString());

                            if (!r.IsNull("EndTime"))
                                apt.EndTime = Convert.ToDateTime(r["EndTime"].ToString());

                            if (!r.IsNull("Allday"))
                                apt.AllDay = DbUtil.GetBoolean(_currentDb.DbType, r["Allday"]);

                            if (!r.IsNull("EntityKeyId"))
                                apt.EntityKeyId = r["EntityKeyId"].ToString();

                            if (!r.IsNull("Label"))
                                apt.Label = Convert.ToInt32(r["Label"].ToString());

                            if (!r.IsNull("Status"))
                                apt.Status = Convert.ToInt32(r["Status"].ToString());

                            if (!r.IsNull("ReminderInfo"))
                                apt.ReminderInfo = r["ReminderInfo"].ToString();

                            if (!r.IsNull("RecurrenceInfo"))
                                apt.RecurrenceInfo = r["RecurrenceInfo"].ToString();

                            if (!r.IsNull("Description"))
                                apt.Description = r["Description"].ToString();

                            if (!r.IsNull("EventType"))
                                apt.EventType = Convert.ToInt32(r["EventType"].ToString());

                            if (!r.IsNull("ResourceId"))
                                apt.ResourceId = Convert.ToInt32(r["ResourceId"].ToString());

                            if (!r.IsNull("ResourceIds"))
                                apt.ResourceIds = new List<int>() { Convert.ToInt32(r["ResourceIds"].ToString()) };

                            if (!r.IsNull("InterventionGuid"))
                                apt.InterventionGuid = new Guid(r["InterventionGuid"].ToString());

                            // Added as soon as it is created; later rows of the same appointment
                            // keep adding ResourceIds through the shared reference.
                            apts.Add(apt);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            return apts;
        }

        /// <summary>
        /// Deletes every appointment that carries this InterventionGuid. Unlike Delete, it touches
        /// only the appointment table, and a failure is logged without being rethrown.
        /// </summary>
        public void DeleteFromIntervention(Guid guid)
        {
            DbParameter[] dbParam = new DbParameter[1];
            string cmdString = "Delete from appointment " +
                     "Where InterventionGuid = @p_id;";

            try
            {
                dbParam[0] = _currentDb.CreateParameter("@p_id", guid);
                _currentDb.ExecuteCommand(cmdString, dbParam);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }
    }
}
