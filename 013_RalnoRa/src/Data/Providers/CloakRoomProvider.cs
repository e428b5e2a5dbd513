/*
 * Manages cloakroom slots in the CloakRoom table, where a row's Id is a position and CardNumber
 * the card number stored against it. Basic reads and writes map rows through GetFromDataRow and
 * GetParameters, and Save picks Insert or Update by the isNew flag. GetFreePosition and
 * ValidatePosition test positions against the CloakIni..CloakEnd range of an XConfigBE; their
 * parameterless overloads first load that config on the same database. Most methods log and
 * rethrow errors, but GetAllForCard logs and returns an empty list, and DeleteAll and Clear catch
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Data.Providers
{
    public class CloakRoomProvider : IEntityProvider<CloakRoomBE>, IEntityProvider<CloakRoomBE, string>
    {
        /// <summary>
        /// Readonly and set by a constructor; the parameterless constructor takes
        /// Db.CurrentDatabase at construction.
        /// </summary>
        private readonly DbUniversal _currentDb;

        public CloakRoomProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }
        public CloakRoomProvider(DbUniversal currentDb)
        {
            _currentDb = currentDb;
        }

        /// <summary>
        /// Convert.ToInt32 gives 0 for null and throws FormatException for non-numeric text.
        /// </summary>
        public CloakRoomBE Get(string KeyId)
        {
            return Get(Convert.ToInt32(KeyId));
        }

        public CloakRoomBE Get(int id)
        {
            IDbDataParameter[] parameters = new[]
                                                {
                                                    _currentDb.CreateParameter("@p_id", id)
                                                };

            try
            {
                DataRow dr = _currentDb.GetDataRow
                    (@"select 
                    Id, CardNumber, EmployeeId, SyncStamp
                  from cloakroom
                     Where Id = @p_id          ", parameters);

                // Returns null when no row has the id. ValidatePosition relies on that null to
                // report an unused position as 0.
                return dr == null ? null : GetFromDataRow(dr);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public List<CloakRoomBE> GetAll() { throw new NotImplementedException(); }

        /// <summary>
        /// A cardNumber above 0 filters to that card. A value of 0 or below drops the WHERE clause
        /// and returns every slot, which is how GetFreePosition loads them all. The parameter is
        /// still passed when its placeholder is removed.
        /// </summary>
        public List<CloakRoomBE> GetAllForCard(int cardNumber)
        {
            IDbDataParameter[] parameters = new[]
                                                {
                                                    _currentDb.CreateParameter("@CardNumber", cardNumber)
                                                };

            string selectAllFromCloak =
                                        "select CloakRoom.Id, CloakRoom.CardNumber,CloakRoom.EmployeeId, CloakRoom.SyncStamp, ifnull(Users.Name,'') as UserName from CloakRoom left join Users on CloakRoom.EmployeeId = Users.Id <<WHERE>> order by CloakRoom.Id ";

            // Only fixed text replaces the <<WHERE>> marker; the card number itself stays a bound
            // parameter.
            selectAllFromCloak = selectAllFromCloak.Replace("<<WHERE>>", (cardNumber > 0 ? "where CardNumber = @CardNumber" : ""));

            List<CloakRoomBE> cloaks = new List<CloakRoomBE>();

            try
            {
                DataTable dt = _currentDb.GetDataTable(selectAllFromCloak, parameters);

                if (dt == null)
                {
                    return cloaks;
                }

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    CloakRoomBE tmpCloakRoom = GetFromDataRow(dt.Rows[i]);
                    // UserName comes from the left join, and ifnull turns a missing Users row into
                    // an empty string, so the holder text is never DBNull.
                    tmpCloakRoom.EmployeeDescriptionHolder = dt.Rows[i]["UserName"].ToString();
                    cloaks.Add(tmpCloakRoom);
                }

                return cloaks;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Unlike the other readers, this method logs and swallows the failure, leaving the
                // caller an empty list.
                return new List<CloakRoomBE>();
            }
        }

        /// <summary>
        /// Maps the four stored columns. SyncStamp passes 1 January 1900 as its fallback value to
        /// GetValueOrFallback.
        /// </summary>
        private static CloakRoomBE GetFromDataRow(DataRow dr)
        {
            return new CloakRoomBE
                       {
                           Id = dr.GetValueOrFallback<int>("Id"),
                           CardNumber = dr.GetValueOrFallback<int>("CardNumber"),
                           EmployeeId = dr.GetValueOrFallback<int>("EmployeeId"),
                           SyncStamp = dr.GetValueOrFallback<DateTime>("SyncStamp", new DateTime(1900, 1, 1))
                       };
        }

        public bool Delete(CloakRoomBE Entity)
        {
            IDbDataParameter[] parameters = new[]
                                                {
                                                    _currentDb.CreateParameter("@p_id", Entity.Id)
                                                };

            try
            {
                return _currentDb.ExecuteCommand
                    (@"delete from cloakroom
          Where Id = @p_id;", parameters) > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Removes every slot held by the given card and returns the number of rows deleted. Errors
        /// are neither caught nor logged here.
        /// </summary>
        public int DeleteAll(int cardNumber)
        {
            IDbDataParameter[] parameters = new[]
            {
                _currentDb.CreateParameter("@CardNumber", cardNumber)
            };

            return _currentDb.ExecuteCommand("delete from CloakRoom where CardNumber = @CardNumber", parameters);
        }

        public bool Save(CloakRoomBE Entity, bool isNew)
        {
            if(!isNew)
            {
                return Update(Entity);
            }

            return Insert(Entity);
        }
        public bool Insert(CloakRoomBE cloakroom)
        {
            IDbDataParameter[] parameters = GetParameters(cloakroom);

            try
            {
                // Id is written explicitly, so the caller must supply the slot position, for
                // example one found by GetFreePosition.
                return _currentDb.ExecuteCommand
                    (@"insert into cloakroom
                          (
                            Id, CardNumber, EmployeeId, SyncStamp
                          )
                          values
                          (
                            @p_id, @p_cardNumber, @p_employeeId, @p_syncStamp
                          )", parameters) > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public bool Update(CloakRoomBE cloakroom)
        {
            IDbDataParameter[] parameters = GetParameters(cloakroom);

            try
            {
                // Id only locates the row; Update cannot move a slot to another position.
                return _currentDb.ExecuteCommand
                    (@"update cloakroom
                          set
                CardNumber = @p_cardNumber, EmployeeId = @p_employeeId, SyncStamp = @p_syncStamp
                          Where Id = @p_id;", parameters) > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        private IDbDataParameter[] GetParameters(CloakRoomBE cloakroom)
        {
            return new[]
                       {
                           _currentDb.CreateParameter("@p_id", cloakroom.Id),
                           _currentDb.CreateParameter("@p_cardNumber", cloakroom.CardNumber),
                           _currentDb.CreateParameter("@p_employeeId", cloakroom.EmployeeId),
                           _currentDb.CreateParameter("@p_syncStamp", cloakroom.SyncStamp)
                       };
        }

        public void Fill(CloakRoomBE Entity)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Loads the config record for IniFile.ConfigID through an XConfigMemoryHelper on this
        /// provider's database, then runs the range scan. ValidatePosition(int) loads its config
        /// the same way.
        /// </summary>
        public int GetFreePosition()
        {
            var xMem = new XConfigMemoryHelper(_currentDb);
            var xconf = xMem.Get(IniFile.ConfigID);

            return GetFreePosition(xconf);
        }

        public int GetFreePosition(XConfigBE xconf)
        {
            var loadedCloaks = GetAllForCard(0);

            if (loadedCloaks == null)
            {
                throw new Exception(Language.Translate(14088));
            }

            // Scans positions in ascending order and returns the first one no loaded row uses;
            // with CloakIni 1, CloakEnd 5 and used ids 1, 2 and 4, the result is 3. Each step
            // checks the whole list, so cost grows with range size times slot count.
            for (var i = xconf.CloakIni; i <= xconf.CloakEnd; i++)
            {
                if (loadedCloaks.TrueForAll(o => o.Id != i))
                {
                    return i;
                }
            }

            // This also happens when the range is empty because CloakIni exceeds CloakEnd.
            return 0; //no free space
        }

        public int ValidatePosition(int position)
        {
            var xMem = new XConfigMemoryHelper(_currentDb);
            var xconf = xMem.Get(IniFile.ConfigID);

            return ValidatePosition(xconf, position);
        }

        /// <summary>
        /// Returns -1 outside CloakIni..CloakEnd, otherwise the card number stored at that
        /// position, or 0 when no row exists. With range 1..100, position 150 gives -1, a free 10
        /// gives 0, and 10 held by card 42 gives 42. A row whose CardNumber is 0 looks the same as
        /// a free slot.
        /// </summary>
        public int ValidatePosition(XConfigBE xconf, int position)
        {
            //cloak id not in defined range
            if (position < xconf.CloakIni || position > xconf.CloakEnd)
            {
                return -1;
            }

            var cloak = Get(position);

            return cloak?.CardNumber ?? 0;
        }

        /// <summary>
        /// Deletes every slot row regardless of card, without catching or logging errors.
        /// </summary>
        public void Clear()
        {
            _currentDb.ExecuteCommand("delete from CloakRoom;");
        }
    }
}
