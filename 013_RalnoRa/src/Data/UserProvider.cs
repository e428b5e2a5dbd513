using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads and writes users (table Users) through the database's user operations, with the
    /// checks the user screens make before a delete.
    /// </summary>
    public class UserProvider : IEntityProvider<UserBE, int>
    {
        private readonly DbUniversal _currentDb;

        public UserProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public UserProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// True when the password typed is the user's, as the POS's login checks it: a stored
        /// password is the SHA-512 hash of the typed one; a user without one passes only with an
        /// empty entry.
        /// </summary>
        public bool ValidateUserCredentials(UserBE user, string password)
        {
            if (user == null)
                return false;
            if (string.IsNullOrEmpty(user.Password))
                return string.IsNullOrEmpty(password);
            return Hash.CheckHash(password ?? string.Empty, user.Password, Hash.HashType.SHA512, null);
        }

        /// <summary>
        /// The user with this number, with the actions of its group, or null.
        /// </summary>
        public UserBE Get(int id)
        {
            UserBE user = _currentDb.UserSelect(id);
            if (user != null)
                user.DefaultAccountId = Convert.ToInt32(_currentDb.ExecuteScalarCommand("SELECT DefaultAccountId FROM Users WHERE Id = @p_userId;", _currentDb.CreateParameter("@p_userId", id)));
            return user;
        }

        public List<UserBE> GetAll()
        {
            List<UserBE> users = new List<UserBE>();
            DataTable table = _currentDb.UserSelectAll();

            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    UserBE user = Get(Convert.ToInt32(row["Id"]));
                    if (user != null)
                    {
                        users.Add(user);
                    }
                }
            }
            return users;
        }

        /// <summary>
        /// Stores the map coordinates of a user (the user is saved again with them).
        /// </summary>
        public void UpdateGeoCoordinates(IEntityGeoLocalize entity)
        {
            UserBE user = Get(entity.Id);
            if (user == null)
                return;
            user.Latitude = entity.Latitude;
            user.Longitude = entity.Longitude;
            Save(user, false);
        }

        public bool Save(UserBE user, bool isNew)
        {
            bool saved = (isNew ? _currentDb.UserInsert(user) : _currentDb.UserUpdate(user)) > 0;
            if (saved)
                _currentDb.ExecuteCommand("UPDATE Users SET DefaultAccountId = @p_defaultAccountId WHERE Id = @p_userId;",
                    _currentDb.CreateParameter("@p_defaultAccountId", user.DefaultAccountId),
                    _currentDb.CreateParameter("@p_userId", user.Id));
            return saved;
        }

        /// <summary>
        /// With canReasign, the appointments of a user who stops being a scheduler resource are
        /// deleted with the resource.
        /// </summary>
        public bool Save(UserBE user, bool isNew, bool canReasign)
        {
            if (canReasign && !isNew)
            {
                new SchedulerResourceProvider(_currentDb).UpdateSchedulerResource(user.IsSchedulerResource, user.SchedulerResource, user.Name, user.ThumbId, typeof(UserBE), true);
            }
            return Save(user, isNew);
        }

        public bool Delete(UserBE user)
        {
            return _currentDb.UserDelete(user) > 0;
        }

        /// <summary>
        /// With canDeleteAppointments, the appointments of the user's scheduler resource go too.
        /// </summary>
        public bool Delete(UserBE user, bool canDeleteAppointments)
        {
            if (canDeleteAppointments)
            {
                new SchedulerResourceProvider(_currentDb).DeleteSchedulerResource(user.SchedulerResource, true);
            }
            return Delete(user);
        }

        /// <summary>
        /// One row whose first field is the number after the highest user number.
        /// </summary>
        public DataRow GetNextFreeUserId()
        {
            return _currentDb.GetDataRow("SELECT IFNULL(MAX(Id), 0) + 1 AS NextId FROM Users;");
        }

        /// <summary>
        /// True when documents were opened or closed by this user.
        /// </summary>
        public bool HasDocumentsAssociated(int userId)
        {
            return Count("SELECT COUNT(*) FROM DocumentsHeaders WHERE CreationUserId = @p_userId OR CloseUserId = @p_userId;", userId) > 0;
        }

        /// <summary>
        /// True when tasks were created or last changed by this user.
        /// </summary>
        public bool HasUserTasksAssociated(int userId)
        {
            return Count("SELECT COUNT(*) FROM UserTask WHERE CreateUser = @p_userId OR ChangeUser = @p_userId;", userId) > 0;
        }

        /// <summary>
        /// The number of the user whose sales key is this hash, or 0.
        /// </summary>
        public int SalesKeyIdExists(string salesKeyIdHash)
        {
            object id = _currentDb.ExecuteScalarCommand("SELECT Id FROM Users WHERE SalesKeyId = @p_salesKeyId LIMIT 1;", _currentDb.CreateParameter("@p_salesKeyId", salesKeyIdHash));
            return id == null || id == DBNull.Value ? 0 : Convert.ToInt32(id);
        }

        public bool UpdatePassword(int userId, string password, int changePassword)
        {
            return _currentDb.ExecuteCommand("UPDATE Users SET Password = @p_password, ChangePassword = @p_changePassword WHERE Id = @p_userId;",
                _currentDb.CreateParameter("@p_password", password),
                _currentDb.CreateParameter("@p_changePassword", changePassword),
                _currentDb.CreateParameter("@p_userId", userId)) > 0;
        }

        /// <summary>
        /// Counts a login of the user now (to the minute), as the POS's login does.
        /// </summary>
        public bool UpdateLastLogin(UserBE user)
        {
            user.Logins++;
            user.LastLogin = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
            return _currentDb.ExecuteCommand("UPDATE Users SET LastLogin = @p_lastLogin, Logins = @p_logins WHERE Id = @p_userId;",
                _currentDb.CreateParameter("@p_lastLogin", user.LastLogin),
                _currentDb.CreateParameter("@p_logins", user.Logins),
                _currentDb.CreateParameter("@p_userId", user.Id)) > 0;
        }

        /// <summary>
        /// Reloads the user's allowed actions from its group (administrators keep theirs).
        /// </summary>
        public void UpdateInMemoryUserActions(UserBE user)
        {
            if (!user.IsAdmin)
            {
                user.Actions = _currentDb.SelectUserActions(user.GroupId);
            }
        }

        /// <summary>
        /// Takes the group away from its users; the numbers of those users.
        /// </summary>
        public List<int> UpdateGroupIdDelete(int groupId)
        {
            List<int> ids = new List<int>();
            DataTable table = _currentDb.GetDataTable("SELECT Id FROM Users WHERE GroupId = @p_groupId;", _currentDb.CreateParameter("@p_groupId", groupId));

            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    ids.Add(Convert.ToInt32(row["Id"]));
                }
            }
            _currentDb.ExecuteCommand("UPDATE Users SET GroupId = 0 WHERE GroupId = @p_groupId;", _currentDb.CreateParameter("@p_groupId", groupId));
            return ids;
        }

        /// <summary>
        /// The user who opened the order that is open on this table, or null.
        /// </summary>
        public UserBE GetCreationUserByTable(int saleZoneAreaObjectId)
        {
            object id = _currentDb.ExecuteScalarCommand(@"SELECT CreationUserId FROM TmpDocumentsTables
                WHERE SaleZoneAreaObjectId = @p_objectId AND (Deleted IS NULL OR Deleted = 0) ORDER BY CreationDate LIMIT 1;",
                _currentDb.CreateParameter("@p_objectId", saleZoneAreaObjectId));
            return id == null || id == DBNull.Value ? null : Get(Convert.ToInt32(id));
        }

        /// <summary>
        /// Deletes the settings saved for this user.
        /// </summary>
        public void DeleteAllConfiguration(int userId)
        {
            _currentDb.ExecuteCommand("DELETE FROM Config WHERE UserId = @p_userId;", _currentDb.CreateParameter("@p_userId", userId));
        }

        private long Count(string sql, int userId)
        {
            object count = _currentDb.ExecuteScalarCommand(sql, _currentDb.CreateParameter("@p_userId", userId));
            return count == null || count == DBNull.Value ? 0 : Convert.ToInt64(count);
        }
    }
}
