/*
 * Keeps scheduler resources, rows of scheduler_resources keyed by a Guid KeyId and also carrying
 * an integer Id, in step with the application-wide BindingList
 * GlobalVars.GlobalListSchedulerResources. Get, GetAll, Save and Delete map rows to
 * SchedulerResourceBE and back; they log failures and return null, an empty list or false instead
 * of throwing. InsertSchedulerResource, UpdateSchedulerResource and DeleteSchedulerResource write
 * through Save or Delete first and change the global list only when that call reports success, so
 * the list follows the table. Deleting can also remove appointments whose only resource is the
 * deleted one, which is the same set VerifyAppointmentsWithSingleResource looks for.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class SchedulerResourceProvider : IEntityProvider<SchedulerResourceBE>
    {

        #region Atributos
        /// <summary>
        /// Connection used for every query, taken from Db.CurrentDatabase unless a context is
        /// passed to the constructor.
        /// </summary>
        private DbUniversal _currentDb;
        #endregion

        #region Construtores
        public SchedulerResourceProvider()
        {
            this._currentDb = Db.CurrentDatabase;
        }

        public SchedulerResourceProvider(DbUniversal context)
        {
            this._currentDb = context;
        }
        #endregion

        #region Metodos

        /// <summary>
        /// Loads the row for this KeyId text, or returns null when none matches. Any error,
        /// including KeyId text that is not a Guid, is logged and also gives null, so a caller
        /// cannot tell a failure from a missing row.
        /// </summary>
        public SchedulerResourceBE Get(string KeyId)
        {
            try
            {
                DbParameter[] parameters = new DbParameter[1];
                string queryMySQL = @"Select
                                          *
                                      From
                                          scheduler_resources
                                      Where
                                          KeyId = @p_keyId;";

                parameters[0] = _currentDb.CreateParameter("@p_keyId", KeyId);

                DataRow dr = _currentDb.GetDataRow(queryMySQL, parameters);
                if (dr != null)
                {
                    // KeyId is taken from the argument, not from the row, because the query
                    // selects by it.
                    SchedulerResourceBE entity = new SchedulerResourceBE() { KeyId = new Guid(KeyId) };

                    if (!dr.IsNull("Id")) { entity.Id = Convert.ToInt32(dr["Id"].ToString()); }

                    if (!dr.IsNull("Name")) { entity.Name = dr["Name"].ToString(); }

                    if (!dr.IsNull("ImageId")) { entity.ImageId = new Guid(dr["ImageId"].ToString()); }

                    // Type.GetType returns null for a name it cannot resolve, and EntityType then
                    // stays null. The inner catch logs any other resolution error so that it does
                    // not discard the rest of the row.
                    try
                    {
                        if (!dr.IsNull("EntityType")) { entity.EntityType = Type.GetType(dr["EntityType"].ToString()); }
                    }
                    catch (Exception ExcepRes) { Log.Write(ExcepRes.ToString()); }

                    // HasWorkDays and HasWorkTime are read through DbUtil.GetBoolean with the
                    // current database type, not by a direct cast.
                    if (!dr.IsNull("HasWorkDays")) { entity.HasWorkDays = DbUtil.GetBoolean(_currentDb.DbType, dr["HasWorkDays"]); }

                    if (!dr.IsNull("WorkDays"))
                    {
                        int z = Convert.ToInt32(dr["WorkDays"].ToString());
                        // Only 1 to 127 are cast to WeekDays. 0, negative values and 128 or more
                        // leave WorkDays at its default, so a stored 200 is ignored.
                        if (z > 0 && z < 128)
                        {
                            entity.WorkDays = (WeekDays)z;
                        }
                    }

                    if (!dr.IsNull("HasWorkTime")) { entity.HasWorkTime = DbUtil.GetBoolean(_currentDb.DbType, dr["HasWorkTime"]); }

                    // Times are parsed from their text with Convert.ToDateTime, which uses the
                    // current culture.
                    if (!dr.IsNull("WorkTimeStart")) { entity.WorkTimeStart = Convert.ToDateTime(dr["WorkTimeStart"].ToString()); }
                    if (!dr.IsNull("WorkTimeEnd")) { entity.WorkTimeEnd = Convert.ToDateTime(dr["WorkTimeEnd"].ToString()); }

                    if (!dr.IsNull("GroupName")) { entity.Group = dr["GroupName"].ToString(); }



                    return entity;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                Log.Write(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Returns every resource ordered by Id ascending. On any error it logs and returns an
        /// empty list, never null. Rows are mapped the same way as in Get, except that KeyId is
        /// read from the row.
        /// </summary>
        public List<SchedulerResourceBE> GetAll()
        {
            try
            {
                List<SchedulerResourceBE> result = new List<SchedulerResourceBE>();

                string query = @"SELECT
                        scheduler_resources.*
                      FROM
                        scheduler_resources ";

                // Ordering by Id makes the list order match the order in which rows received their
                // Ids.
                query += " ORDER BY scheduler_resources.Id ASC;";

                DataTable dt = _currentDb.GetDataTable(query);

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    SchedulerResourceBE cur = new SchedulerResourceBE();
                    DataRow dr = dt.Rows[i];

                    if (!dr.IsNull("Id")) { cur.Id = Convert.ToInt32(dr["Id"].ToString()); }

                    if (!dr.IsNull("KeyId")) { cur.KeyId = new Guid(dr["KeyId"].ToString()); }

                    if (!dr.IsNull("Name")) { cur.Name = dr["Name"].ToString(); }

                    if (!dr.IsNull("ImageId")) { cur.ImageId = new Guid(dr["ImageId"].ToString()); }

                    try
                    {
                        if (!dr.IsNull("EntityType")) { cur.EntityType = Type.GetType(dr["EntityType"].ToString()); }
                    }
                    catch (Exception ExcepRes) { Log.Write(ExcepRes.ToString()); }

                    if (!dr.IsNull("HasWorkDays")) { cur.HasWorkDays = DbUtil.GetBoolean(_currentDb.DbType, dr["HasWorkDays"]); }

                    if (!dr.IsNull("WorkDays"))
                    {
                        int z = Convert.ToInt32(dr["WorkDays"].ToString());
                        if (z > 0 && z < 128)
                        {
                            cur.WorkDays = (WeekDays)z;
                        }
                    }

                    if (!dr.IsNull("HasWorkTime")) { cur.HasWorkTime = DbUtil.GetBoolean(_currentDb.DbType, dr["HasWorkTime"]); }
                    if (!dr.IsNull("WorkTimeStart")) { cur.WorkTimeStart = Convert.ToDateTime(dr["WorkTimeStart"].ToString()); }
                    if (!dr.IsNull("WorkTimeEnd")) { cur.WorkTimeEnd = Convert.ToDateTime(dr["WorkTimeEnd"].ToString()); }
                    if (!dr.IsNull("GroupName")) { cur.Group = dr["GroupName"].ToString(); }

                    result.Add(cur);

                }
                return result;
            }
            catch (Exception e)
            {
                Log.Write(e.ToString());
                return new List<SchedulerResourceBE>();
            }
        }

        public bool Delete(SchedulerResourceBE Entity)
        {
            // Without the flag, appointments are kept and only their links to this resource are
            // removed.
            return this.Delete(Entity, false);
        }

        /// <summary>
        /// With deleteAppointments false, only the link rows and the resource row are deleted. With
        /// true, appointments linked to this resource alone are deleted first. Returns false and
        /// logs on any error.
        /// </summary>
        public bool Delete(SchedulerResourceBE Entity, bool deleteAppointments)
        {
            string query = "Delete from scheduler_resources Where KeyId = @p_keyId;";
            string queryDelAppoints = "Delete from appointmentresources Where ResourceId = @p_id;";

            // The inner query keeps appointments that have exactly one row in
            // appointmentresources, and the join keeps those whose single row points at this
            // resource. For example, an appointment linked to resources 3 and 7 survives the
            // deletion of 3, while one linked only to 3 is deleted.
            string queryAppointments = @"delete from appointment 
                                                    WHERE Id IN 
                                                    (
							                            select appointmentresources.appointmentid from 
                                                        (
                                                        select
                                                        	appointmentid 
                                                        	from appointmentresources
                                                        	group by appointmentid 
                                                        	having count(appointmentid) = 1
                                                        ) singleresourceappointments
                                                        inner join appointmentresources on
                                                        	singleresourceappointments.appointmentid = appointmentresources.appointmentid and
                                                        	appointmentresources.resourceid = @p_resourceId
                                                    );";

            try
            {
                if (deleteAppointments)
                {
                    // One parameter array serves all three commands, and each command uses only
                    // the names its text contains. The link rows are matched by the integer Id and
                    // the resource row by KeyId.
                    DbParameter[] parametersAppoints = new DbParameter[3];
                    parametersAppoints[0] = _currentDb.CreateParameter("@p_resourceId", Entity.Id);
                    parametersAppoints[1] = _currentDb.CreateParameter("@p_id", Entity.Id);
                    // The order matters: the appointment delete finds its targets through
                    // appointmentresources, so it must run before the link rows are removed, or no
                    // appointment would match.
                    parametersAppoints[2] = _currentDb.CreateParameter("@p_keyId", Entity.KeyId);
                    //apaga o agendamento onde o único recurso é este recurso
                    _currentDb.ExecuteCommand(queryAppointments, parametersAppoints);
                    //apaga na tabela de associacao app->res
                    _currentDb.ExecuteCommand(queryDelAppoints, parametersAppoints);
                    //apaga o proprio recurso
                    _currentDb.ExecuteCommand(query, parametersAppoints);
                }
                else
                {
                    DbParameter[] parametersAppoints = new DbParameter[2];
                    parametersAppoints[0] = _currentDb.CreateParameter("@p_id", Entity.Id);
                    parametersAppoints[1] = _currentDb.CreateParameter("@p_keyId", Entity.KeyId);
                    //apaga na tabela de associacao app->res
                    _currentDb.ExecuteCommand(queryDelAppoints, parametersAppoints);
                    //apaga o proprio recurso
                    _currentDb.ExecuteCommand(query, parametersAppoints);
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
        }

        /// <summary>
        /// An insert stores only KeyId, Name, ImageId, EntityType, the group and both work times,
        /// which are set to the current moment; HasWorkDays, WorkDays and HasWorkTime are not
        /// written. Any error is logged and returned as false, including a null EntityType on
        /// insert, whose FullName read throws.
        /// </summary>
        public bool Save(SchedulerResourceBE Entity, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    DbParameter[] parameters = new DbParameter[7];
                    string query = "insert into scheduler_resources (KeyId, Name, ImageId, EntityType, WorkTimeStart, WorkTimeEnd, GroupName) values(@p_keyId, @p_name, @p_imageId, @p_entityType, @p_workTimeStart, @p_workTimeEnd, @p_groupName)";
                    parameters[0] = _currentDb.CreateParameter("@p_keyId", Entity.KeyId.ToString());
                    parameters[1] = _currentDb.CreateParameter("@p_name", Entity.Name);
                    parameters[2] = _currentDb.CreateParameter("@p_imageId", Entity.ImageId.ToString());
                    parameters[3] = _currentDb.CreateParameter("@p_entityType", Entity.EntityType.FullName);
                    parameters[4] = _currentDb.CreateParameter("@p_workTimeStart", DateTime.Now);
                    parameters[5] = _currentDb.CreateParameter("@p_workTimeEnd", DateTime.Now);
                    parameters[6] = _currentDb.CreateParameter("@p_groupName", Entity.Group);

                    _currentDb.ExecuteCommand(query, parameters);
                }
                else
                {
                    DbParameter[] parameters = new DbParameter[10];
                    // COALESCE keeps the stored EntityType when the entity has none. A null type
                    // is bound as DBNull, so a row with a stored type name keeps that name when
                    // the entity's EntityType is null.
                    string query = @"update scheduler_resources 
                                      set
                                              Name = @p_name, 
                                              ImageId = @p_imageId,
                                              EntityType = COALESCE(@p_entityType, EntityType),
                                              HasWorkTime = @p_hasWorkTime,
                                              HasWorkDays = @p_hasWorkDays,
                                              WorkDays = @p_workDays,
                                              WorkTimeStart = @p_workTimeStart,
                                              WorkTimeEnd = @p_workTimeEnd,
                                              GroupName = @p_groupName
                                      Where 
                                              KeyId = @p_keyId;";

                    parameters[0] = _currentDb.CreateParameter("@p_keyId", Entity.KeyId.ToString());
                    parameters[1] = _currentDb.CreateParameter("@p_name", Entity.Name);
                    parameters[2] = _currentDb.CreateParameter("@p_imageId", Entity.ImageId.ToString());
                    parameters[3] = _currentDb.CreateParameter("@p_hasWorkDays", Entity.HasWorkDays);
                    parameters[4] = _currentDb.CreateParameter("@p_workDays", Entity.WorkDays);
                    parameters[5] = _currentDb.CreateParameter("@p_hasWorkTime", Entity.HasWorkTime);
                    parameters[6] = _currentDb.CreateParameter("@p_workTimeStart", Entity.WorkTimeStart);
                    parameters[7] = _currentDb.CreateParameter("@p_workTimeEnd", Entity.WorkTimeEnd);
                    parameters[8] = _currentDb.CreateParameter("@p_groupName", Entity.Group);
                    parameters[9] = _currentDb.CreateParameter("@p_entityType", Entity.EntityType != null ? (object)Entity.EntityType.FullName : DBNull.Value);
                    _currentDb.ExecuteCommand(query, parameters);
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
        }

        /// <summary>
        /// Saves a new resource and, only if that succeeds, reads it back by KeyId so the list
        /// entry carries the Id and columns as stored. It then adds the entry to the global list,
        /// creating the list when it does not exist.
        /// </summary>
        public void InsertSchedulerResource(Guid SchedulerResource, string Name, Guid ImageId, Type EntityType)
        {
            SchedulerResourceBE newItem = new SchedulerResourceBE();
            newItem.KeyId = SchedulerResource;
            newItem.Name = Name;
            newItem.ImageId = ImageId;
            newItem.EntityType = EntityType;
            if (this.Save(newItem, true))
            {
                if (GlobalVars.GlobalListSchedulerResources != null)
                {
                    GlobalVars.GlobalListSchedulerResources.Add(Get(SchedulerResource.ToString()));
                }
                else
                {
                    //Aqui inicializa a lista GlobalListSchedulerResources
                    System.ComponentModel.BindingList<SchedulerResourceBE> newList = new System.ComponentModel.BindingList<SchedulerResourceBE>();
                    newList.Add(this.Get(SchedulerResource.ToString()));
                    GlobalVars.GlobalListSchedulerResources = newList;
                }
            }
        }

        /// <summary>
        /// Brings the table and the global list in line with whether the object with this KeyId
        /// should be a scheduler resource. If it is found and still a resource, it is saved only
        /// when the name, image or type changed. If it is found and no longer a resource, it is
        /// deleted, together with its single-resource appointments when requested, and then removed
        /// from the list. If it is not found and is a resource, it is stored and added. Only the
        /// global list is searched to decide "found".
        /// </summary>
        public void UpdateSchedulerResource(bool IsSchedulerResource, Guid SchedulerResource, string Name, Guid ImageId, Type EntityType, bool deleteAppointments)
        {
            //Localiza o registro na lista
            SchedulerResourceBE item = null;
            int pos = 0;
            if (GlobalVars.GlobalListSchedulerResources != null)
            {
                // When a match is found the loop breaks, so pos is that entry's index, and it is
                // reused below to replace the entry.
                for (pos = 0; pos < GlobalVars.GlobalListSchedulerResources.Count; pos++)
                {
                    if (GlobalVars.GlobalListSchedulerResources[pos].KeyId == SchedulerResource)
                    {
                        item = GlobalVars.GlobalListSchedulerResources[pos];
                        break;
                    }
                }
            }

            if (item != null)
            {
                if (IsSchedulerResource)
                {
                    //Anteriormente já se tratava de um recurso, portanto somente atualiza ele
                    bool isThereAnyChange = false;
                    if (Name != item.Name) { isThereAnyChange = true; }
                    if (ImageId != item.ImageId) { isThereAnyChange = true; }
                    if (EntityType != item.EntityType) { isThereAnyChange = true; }
                    if (isThereAnyChange)
                    {
                        // Work days, work hours and group are carried over from the existing entry.
                        SchedulerResourceBE newItem = new SchedulerResourceBE() { Id = item.Id, KeyId = SchedulerResource, Name = Name, ImageId = ImageId, EntityType = EntityType, HasWorkDays = item.HasWorkDays, WorkDays = item.WorkDays, HasWorkTime = item.HasWorkTime, WorkTimeStart = item.WorkTimeStart, WorkTimeEnd = item.WorkTimeEnd, Group = item.Group };
                        // The list entry is replaced only after the database update succeeds, so a
                        // failed save leaves the old entry in place.
                        if (this.Save(newItem, false))
                        {
                            GlobalVars.GlobalListSchedulerResources[pos] = newItem;
                            // ResetItem raises a ListChanged event for this index, so controls
                            // bound to the list show the replaced entry.
                            GlobalVars.GlobalListSchedulerResources.ResetItem(pos);
                        }
                    }
                }
                else
                {
                    //Anteriormente se tratava de um recurso, mas agora deve ser removido
                    if (this.Delete(item, deleteAppointments))
                    {
                        GlobalVars.GlobalListSchedulerResources.Remove(item);
                    }
                }
            }
            else
            {
                if (IsSchedulerResource)
                {
                    //Anteriormente NÃO se tratava de um recurso, portanto cria na tabela recurso e na lista
                    SchedulerResourceBE newItem = new SchedulerResourceBE() { KeyId = SchedulerResource, Name = Name, ImageId = ImageId, EntityType = EntityType };
                    // The row may already be in the table even when it is not in the list, so this
                    // checks and picks update or insert to avoid a duplicate insert. If the list
                    // was never created, it is created here.
                    if (this.Save(newItem, (this.Get(SchedulerResource.ToString()) != null) ? false : true))
                    {
                        if (GlobalVars.GlobalListSchedulerResources == null) { GlobalVars.GlobalListSchedulerResources = new System.ComponentModel.BindingList<SchedulerResourceBE>(); }
                        GlobalVars.GlobalListSchedulerResources.Add(Get(SchedulerResource.ToString()));
                    }
                }
            }

        }

        /// <summary>
        /// Deletes the first list entry with this KeyId and removes it from the list only when the
        /// delete succeeds. A KeyId that is not in the list changes nothing, even if a row exists
        /// in the table. GlobalListSchedulerResources must not be null, because it is read without
        /// a check.
        /// </summary>
        public void DeleteSchedulerResource(Guid SchedulerResource, bool deleteAppointments)
        {
            for (int pos = 0; pos < GlobalVars.GlobalListSchedulerResources.Count; pos++)
            {
                if (GlobalVars.GlobalListSchedulerResources[pos].KeyId == SchedulerResource)
                {
                    if (this.Delete(GlobalVars.GlobalListSchedulerResources[pos], deleteAppointments))
                    {
                        GlobalVars.GlobalListSchedulerResources.RemoveAt(pos);
                    }
                    break;
                }
            }
        }

        //indica se existem agendamentos cujo único recurso é este (relação m:m entre agendamentos e recursos)
        public bool VerifyAppointmentsWithSingleResource(int resourceId)
        {
            List<int> AppointIds = new List<int>();
            DbParameter[] parameters = new DbParameter[1];
            // This is the same selection the appointment delete in Delete uses, here read instead
            // of deleted.
            string query = @"select appointmentresources.appointmentid from 
                              (
                              select
                              	appointmentid 
                              	from appointmentresources
                              	group by appointmentid 
                              	having count(appointmentid) = 1
                              ) singleresourceappointments
                              inner join appointmentresources on
                              	singleresourceappointments.appointmentid = appointmentresources.appointmentid and
                              	appointmentresources.resourceid = @p_resourceId;";

            parameters[0] = _currentDb.CreateParameter("@p_resourceId", resourceId);
            // There is no catch here, so a query error reaches the caller. The result is true when
            // at least one non-null appointment id is returned.
            DataTable dt = _currentDb.GetDataTable(query, parameters);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (!dt.Rows[i].IsNull("appointmentid")) { AppointIds.Add(Convert.ToInt32(dt.Rows[i]["appointmentid"].ToString())); }
            }
            if (AppointIds.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion


        /// <summary>
        /// Declared to satisfy IEntityProvider; any call throws NotSupportedException, so entities
        /// of this type are loaded through Get or GetAll.
        /// </summary>
        public void Fill(SchedulerResourceBE Entity)
        {
            throw new System.NotSupportedException();
        }
    }
}
