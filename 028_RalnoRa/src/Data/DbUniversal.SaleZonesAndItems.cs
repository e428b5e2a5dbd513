using System;
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Entities;
using System.Data;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
	public partial class DbUniversal
	{
        #region UserBE

        #region UserBE DataBase Selection
        /// <summary>
        /// Inserts a new UserBE into the database log of the current workPlace
        /// </summary>
        /// <param name="user"> UserBE object to be inserted</param>
        /// <returns> keyId of the UserBE inserted, if the field is auto increment</returns>
        public int UserInsert(UserBE user)
        {
            // Every public method in this class has the same shape: a switch on _dbType inside a
            // try block. The chosen engine layer's result is returned unchanged. The gateway does
            // no checking of its own, so null entities, unknown ids and empty strings reach the
            // engine layer exactly as given.
            try
            {
                // _dbType is read again on every call, so every operation goes to whichever engine
                // it names at that moment. 1 selects the MySQL layer and 2 the SQLite layer. 3 to
                // 5 throw NotImplementedException. Any other value, including an unset engine,
                // throws a plain Exception.
                switch (_dbType)
                {
                    // To add an engine, give it a case in every switch of this class. A number
                    // above 5 that one method lacks falls to default there, and that method then
                    // reports the class as not initialized.
                    case DbTypes.MYSQL:
                        return _mySql.UserInsert(user);
                    case DbTypes.SQLITE:
                        return _sqlite.UserInsert(user);
                    // Cases 3 to 5 throw a different exception type from default. This lets a
                    // caller tell a reserved engine number from an unset one.
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    // Reached for 0, negative numbers and anything above 5. The type is the base
                    // Exception, so the message text is the only thing that sets this failure
                    // apart from others.
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Update a UserBE into the database log of the current workPlace
        /// </summary>
        /// <param name="user"> UserBE object to be update</param>
        /// <returns> keyId of the UserBE updated</returns>
        public int UserUpdate(UserBE user)
        {
            try
            {
                // Whatever the engine layer returns is handed back as is. Nothing here compares it
                // with the id of the user passed in.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.UserUpdate(user);
                    case DbTypes.SQLITE:
                        return _sqlite.UserUpdate(user);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Delete from the database the UserBE
        /// </summary>
        /// <param name="user"> UserBE object to be deleted</param>
        /// <returns> keyId of the UserBE</returns>
        public int UserDelete(UserBE user)
        {
            try
            {
                // The delete goes straight to the engine layer. Nothing here checks that the user
                // exists; UserAlreadyExists is the check a caller can run first.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.UserDelete(user);
                    case DbTypes.SQLITE:
                        return _sqlite.UserDelete(user);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Gets a object from the database
        /// </summary>
        /// <param name="userId"> to select userBe</param>
        /// <returns> UserBE</returns>
        public UserBE UserSelect(int userId)
        {
            try
            {
                // The id is forwarded unchanged. What comes back for an id with no row is decided
                // by the engine layer, not here.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.UserSelect(userId);
                    case DbTypes.SQLITE:
                        return _sqlite.UserSelect(userId);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Creates and returns a DataTable with all UserBE of the database
        /// </summary>
        /// <return>
        /// System.Data.DataTable
        /// </return>
		public DataTable UserSelectAll()
		{
			try
			{
				// Both engines return a DataTable, but the column names come from each engine
				// layer. Code that reads columns by name relies on the MySQL and SQLite layers
				// producing the same names.
				switch (_dbType)
				{
				case DbTypes.MYSQL:
					return _mySql.UserSelectAll();
				case DbTypes.SQLITE:
					return _sqlite.UserSelectAll();
				case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw(new NotImplementedException());
				case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw(new NotImplementedException());
				case DbTypes.ORACLE:	/* Not yet implemented */
                        throw(new NotImplementedException());
				default:
					throw(new Exception("DbUniversal not Initialized"));
				}
			}
			catch (Exception exc)
			{
				throw exc;
			}
		}

        /// <summary>
        /// Creates a hashset with the users configurations
        /// </summary>
        /// <param name="groupId">the groupId</param>
        /// <return>
        /// HashSet
        /// </return>
        public HashSet<string> SelectUserActions(int groupId)
        {
            try
            {
                // The parameter is a group id, not a user id. The result is a HashSet, so each
                // action string appears at most once and membership tests are cheap.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SelectUserActions(groupId);
                    case DbTypes.SQLITE:
                        return _sqlite.SelectUserActions(groupId);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Returns a DataRow of the next free UserId
        /// </summary>
        /// <return>
        /// System.Data.DataRow
        /// </return>
        public DataRow GetNextFreeUserId()
        {
            try
            {
                // The result is a DataRow rather than an int, so the caller reads the id out of
                // the row. This method only forwards the call and writes nothing itself.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetNextFreeUserId();
                    case DbTypes.SQLITE:
                        return _sqlite.GetNextFreeUserId();
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Check if a UserId already exists
        /// </summary>
        /// <param name="userId"> to check</param>
        /// <returns> true, if already exists</returns>
        public bool UserAlreadyExists(int userId)
        {
            try
            {
                // True means the id is already taken. A caller choosing an id for UserInsert can
                // test it here first, including one taken from GetNextFreeUserId.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.UserAlreadyExists(userId);
                    case DbTypes.SQLITE:
                        return _sqlite.UserAlreadyExists(userId);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        #endregion
        #endregion

        #region XConfigTaxesBE (taxes)

        #region XConfigTaxesBE DataBase Selection
        /// <summary>
        /// Inserts a new XConfigTaxesBE into the database log of the current workPlace
        /// </summary>
        /// <param name="xconfigTaxes"> XConfigTaxesBE object to be inserted</param>
        /// <returns> keyId of the XConfigTaxesBE inserted, if the field is auto increment</returns>
        public int XConfigTaxesInsert(XConfigTaxesBE xconfigTaxes)
        {
            try
            {
                // The summary says the returned key is meaningful only when the table key is
                // auto-increment. The gateway passes back whatever the engine layer gives, without
                // interpreting it.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.XConfigTaxesInsert(xconfigTaxes);
                    case DbTypes.SQLITE:
                        return _sqlite.XConfigTaxesInsert(xconfigTaxes);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Update a XConfigTaxesBE into the database log of the current workPlace
        /// </summary>
        /// <param name="xconfigTaxes"> XConfigTaxesBE object to be update</param>
        /// <returns> keyId of the XConfigTaxesBE updated</returns>
        public int XConfigTaxesUpdate(XConfigTaxesBE xconfigTaxes)
        {
            try
            {
                // The tax row to change is identified by the entity passed in. The returned value
                // comes from the engine layer unchanged.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.XConfigTaxesUpdate(xconfigTaxes);
                    case DbTypes.SQLITE:
                        return _sqlite.XConfigTaxesUpdate(xconfigTaxes);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Delete from the database the XConfigTaxesBE
        /// </summary>
        /// <param name="xconfigTaxes"> XConfigTaxesBE object to be deleted</param>
        /// <returns> keyId of the XConfigTaxesBE</returns>
        public int XConfigTaxesDelete(XConfigTaxesBE xconfigTaxes)
        {
            try
            {
                // The delete is forwarded unchanged. Any rule about taxes still in use elsewhere
                // is up to the engine layer or the caller.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.XConfigTaxesDelete(xconfigTaxes);
                    case DbTypes.SQLITE:
                        return _sqlite.XConfigTaxesDelete(xconfigTaxes);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Gets a object from the database
        /// </summary>
        /// <param name="xconfigTaxesId"> to select XConfigTaxesBE</param>
        /// <returns> XConfigTaxesBE</returns>
        public XConfigTaxesBE XConfigTaxesSelect(int xconfigTaxesId)
        {
            try
            {
                // The id is forwarded unchanged. The result for an id with no row is decided by
                // the engine layer.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.XConfigTaxesSelect(xconfigTaxesId);
                    case DbTypes.SQLITE:
                        return _sqlite.XConfigTaxesSelect(xconfigTaxesId);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Creates and returns a DataTable with all XConfigTaxesBE of the database
        /// </summary>
        /// <return>
        /// System.Data.DataTable
        /// </return>
		public DataTable XConfigTaxesSelectAll()
		{
			try
			{
				// This returns every tax row. XConfigTaxesSelectAvailable below returns the ones
				// the engine layer treats as available.
				switch (_dbType)
				{
				case DbTypes.MYSQL:
					return _mySql.XConfigTaxesSelectAll();
				case DbTypes.SQLITE:
					return _sqlite.XConfigTaxesSelectAll();
				case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw(new NotImplementedException());
				case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw(new NotImplementedException());
				case DbTypes.ORACLE:	/* Not yet implemented */
                        throw(new NotImplementedException());
				default:
					throw(new Exception("DbUniversal not Initialized"));
				}
			}
			catch (Exception exc)
			{
				throw exc;
			}
		}

        /// <summary>
        /// Creates and returns a DataTable with all XConfigTaxesBE available of the database
        /// </summary>
        /// <return>
        /// System.Data.DataTable
        /// </return>
		public DataTable XConfigTaxesSelectAvailable()
		{
			try
			{
                // The filter for what counts as available lives in each engine layer. The MySQL
                // and SQLite layers must apply the same rule, or the list differs between engines.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
						return _mySql.XConfigTaxesSelectAvailable();
                    case DbTypes.SQLITE:
						return _sqlite.XConfigTaxesSelectAvailable();
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw(new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw(new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw(new NotImplementedException());
                    default:
                        throw(new Exception("DbUniversal not Initialized"));
                }
			}
			catch (Exception exc)
			{
				throw exc;
			}
		}
		#endregion
		#endregion

		#region UserActionConfigBE (user permitions)

		#region UserActionConfigBE DataBase Selection
		/// <summary>
		/// Inserts a new UserActionConfigBE into the database log of the current workPlace
		/// </summary>
		/// <param name="userActionConfig"> UserActionConfigBE object to be inserted</param>
		/// <returns> keyId of the UserActionConfigBE inserted, if the field is auto increment</returns>
		public int UserActionConfigInsert(UserActionConfigBE userActionConfig)
		{
			try
			{
				// User permission rows go through here. The returned key is passed through as the
				// engine layer gives it.
				switch (_dbType)
				{
				case DbTypes.MYSQL:
					return _mySql.UserActionConfigInsert(userActionConfig);
				case DbTypes.SQLITE:
					return _sqlite.UserActionConfigInsert(userActionConfig);
				case DbTypes.SQLSERVER:	/* Not yet implemented */
                    throw(new NotImplementedException());
				case DbTypes.POSTGRES:	/* Not yet implemented */
                    throw(new NotImplementedException());
				case DbTypes.ORACLE:	/* Not yet implemented */
                    throw(new NotImplementedException());
				default:
					throw(new Exception("DbUniversal not Initialized"));
				}
			}
			catch (Exception exc)
			{
				throw exc;
			}
		}
		/// <summary>
		/// Update a UserActionConfigBE into the database log of the current workPlace
		/// </summary>
		/// <param name="userActionConfig"> UserActionConfigBE object to be update</param>
		/// <returns> keyId of the UserActionConfigBE updated</returns>
		public int UserActionConfigUpdate(UserActionConfigBE userActionConfig)
		{
			try
			{
				// The entity passed in decides which permission row changes. No comparison with an
				// existing row is made here.
				switch (_dbType)
				{
				case DbTypes.MYSQL:
					return _mySql.UserActionConfigUpdate(userActionConfig);
				case DbTypes.SQLITE:
					return _sqlite.UserActionConfigUpdate(userActionConfig);
				case DbTypes.SQLSERVER:	/* Not yet implemented */
                    throw(new NotImplementedException());
				case DbTypes.POSTGRES:	/* Not yet implemented */
                    throw(new NotImplementedException());
				case DbTypes.ORACLE:	/* Not yet implemented */
                    throw(new NotImplementedException());
				default:
					throw(new Exception("DbUniversal not Initialized"));
				}
			}
			catch (Exception exc)
			{
				throw exc;
			}
		}
		/// <summary>
		/// Delete from the database the UserActionConfigBE
		/// </summary>
		/// <param name="userActionConfig"> UserActionConfigBE object to be deleted</param>
		/// <returns> keyId of the UserActionConfigBE</returns>
		public int UserActionConfigDelete(UserActionConfigBE userActionConfig)
		{
			try
			{
				// The delete is forwarded unchanged. Whether the row existed is not checked in
				// this class.
				switch (_dbType)
				{
				case DbTypes.MYSQL:
					return _mySql.UserActionConfigDelete(userActionConfig);
				case DbTypes.SQLITE:
					return _sqlite.UserActionConfigDelete(userActionConfig);
				case DbTypes.SQLSERVER:	/* Not yet implemented */
                    throw(new NotImplementedException());
				case DbTypes.POSTGRES:	/* Not yet implemented */
                    throw(new NotImplementedException());
				case DbTypes.ORACLE:	/* Not yet implemented */
                    throw(new NotImplementedException());
				default:
					throw(new Exception("DbUniversal not Initialized"));
				}
			}
			catch (Exception exc)
			{
				throw exc;
			}
		}
		/// <summary>
		/// Gets a object from the database
		/// </summary>
		/// <param name="userActionConfigId"> to select UserActionConfigBE</param>
		/// <returns> UserActionConfigBE</returns>
		public UserActionConfigBE UserActionConfigSelect(int userActionConfigId)
		{
			try
			{
				// The id is forwarded unchanged. The result for a missing row is decided by the
				// engine layer.
				switch (_dbType)
				{
				case DbTypes.MYSQL:
					return _mySql.UserActionConfigSelect(userActionConfigId);
				case DbTypes.SQLITE:
					return _sqlite.UserActionConfigSelect(userActionConfigId);
				case DbTypes.SQLSERVER:	/* Not yet implemented */
                    throw(new NotImplementedException());
				case DbTypes.POSTGRES:	/* Not yet implemented */
                    throw(new NotImplementedException());
				case DbTypes.ORACLE:	/* Not yet implemented */
                    throw(new NotImplementedException());
				default:
					throw(new Exception("DbUniversal not Initialized"));
				}
			}
			catch (Exception exc)
			{
				throw exc;
			}
		}
		#endregion
		#endregion

        #region SaleZoneBE (main zone in sale window, in ERP context this is all window)

        #region SaleZoneBE DataBase Selection
        /// <summary>
        /// Inserts a new SaleZoneBE into the database log of the current workPlace
        /// </summary>
        /// <param name="saleZone"> SaleZoneBE object to be inserted</param>
        /// <returns> keyId of the SaleZoneBE inserted, if the field is auto increment</returns>
        public int SaleZoneInsert(SaleZoneBE saleZone)
        {
            try
            {
                // A SaleZoneBE is the main zone of the sale window, the whole window in the ERP
                // context. Areas and objects below hang under it. The returned key comes unchanged
                // from the engine layer.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SaleZoneInsert(saleZone);
                    case DbTypes.SQLITE:
                        return _sqlite.SaleZoneInsert(saleZone);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Update a SaleZoneBE into the database log of the current workPlace
        /// </summary>
        /// <param name="saleZone"> SaleZoneBE object to be update</param>
        /// <returns> keyId of the SaleZoneBE updated</returns>
        public int SaleZoneUpdate(SaleZoneBE saleZone)
        {
            try
            {
                // The update is forwarded unchanged. Any areas or objects that refer to the zone
                // are not touched by this class.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SaleZoneUpdate(saleZone);
                    case DbTypes.SQLITE:
                        return _sqlite.SaleZoneUpdate(saleZone);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Delete from the database the SaleZoneBE
        /// </summary>
        /// <param name="saleZone"> SaleZoneBE object to be deleted</param>
        /// <returns> keyId of the SaleZoneBE</returns>
        public int SaleZoneDelete(SaleZoneBE saleZone)
        {
            try
            {
                // Only the zone is passed to the engine layer. This class does not delete the
                // zone's areas or objects; that is up to the engine layer or the caller.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SaleZoneDelete(saleZone);
                    case DbTypes.SQLITE:
                        return _sqlite.SaleZoneDelete(saleZone);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Gets a object from the database
        /// </summary>
        /// <param name="saleZoneId"> to select SaleZoneBE</param>
        /// <returns> SaleZoneBE</returns>
        public SaleZoneBE SaleZoneSelect(int saleZoneId)
        {
            try
            {
                // The id is forwarded unchanged. The result for a missing zone is decided by the
                // engine layer.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SaleZoneSelect(saleZoneId);
                    case DbTypes.SQLITE:
                        return _sqlite.SaleZoneSelect(saleZoneId);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        #endregion

        #endregion

        #region SaleZoneAreaBE (the defined areas of the window)

        #region SaleZoneAreaBE DataBase Selection
        /// <summary>
        /// Inserts a new SaleZoneAreaBE into the database log of the current workPlace
        /// </summary>
        /// <param name="saleZoneArea"> SaleZoneAreaBE object to be inserted</param>
        /// <returns> keyId of the SaleZoneAreaBE inserted, if the field is auto increment</returns>
        public int SaleZoneAreaInsert(SaleZoneAreaBE saleZoneArea)
        {
            try
            {
                // Areas are the defined regions of a sale zone window. The returned key is passed
                // back as the engine layer gives it.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SaleZoneAreaInsert(saleZoneArea);
                    case DbTypes.SQLITE:
                        return _sqlite.SaleZoneAreaInsert(saleZoneArea);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Update a SaleZoneAreaBE into the database log of the current workPlace
        /// </summary>
        /// <param name="saleZoneArea"> SaleZoneAreaBE object to be update</param>
        /// <returns> keyId of the SaleZoneAreaBE updated</returns>
        public int SaleZoneAreaUpdate(SaleZoneAreaBE saleZoneArea)
        {
            try
            {
                // The update is forwarded unchanged. Nothing here checks that the area's zone
                // exists.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SaleZoneAreaUpdate(saleZoneArea);
                    case DbTypes.SQLITE:
                        return _sqlite.SaleZoneAreaUpdate(saleZoneArea);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Delete from the database the SaleZoneAreaBE
        /// </summary>
        /// <param name="saleZoneArea"> SaleZoneAreaBE object to be deleted</param>
        /// <returns> keyId of the SaleZoneAreaBE</returns>
        public int SaleZoneAreaDelete(SaleZoneAreaBE saleZoneArea)
        {
            try
            {
                // Only the area is passed on. This class leaves the area's objects alone; it sends
                // no separate delete for them.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SaleZoneAreaDelete(saleZoneArea);
                    case DbTypes.SQLITE:
                        return _sqlite.SaleZoneAreaDelete(saleZoneArea);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Gets a object from the database
        /// </summary>
        /// <param name="saleZoneAreaId"> to select SaleZoneAreaBE</param>
        /// <returns> SaleZoneAreaBE</returns>
        public SaleZoneAreaBE SaleZoneAreaSelect(int saleZoneAreaId)
        {
            try
            {
                // The id is forwarded unchanged. The result for a missing area is decided by the
                // engine layer.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SaleZoneAreaSelect(saleZoneAreaId);
                    case DbTypes.SQLITE:
                        return _sqlite.SaleZoneAreaSelect(saleZoneAreaId);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        #endregion

        #endregion

        #region SaleZoneAreaObjectBE (the zone objects of the area)

        #region SaleZoneAreaObjectBE DataBase Selection
        /// <summary>
        /// Inserts a new SaleZoneAreaObjectBE into the database log of the current workPlace
        /// </summary>
        /// <param name="saleZoneAreaObject"> SaleZoneAreaObjectBE object to be inserted</param>
        /// <returns> keyId of the SaleZoneAreaObjectBE inserted, if the field is auto increment</returns>
        public int SaleZoneAreaObjectInsert(SaleZoneAreaObjectBE saleZoneAreaObject)
        {
            try
            {
                // Zone objects belong to an area. No check that the referenced area exists is made
                // in this class.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SaleZoneAreaObjectInsert(saleZoneAreaObject);
                    case DbTypes.SQLITE:
                        return _sqlite.SaleZoneAreaObjectInsert(saleZoneAreaObject);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Update a SaleZoneAreaObjectBE into the database log of the current workPlace
        /// </summary>
        /// <param name="saleZoneAreaObject"> SaleZoneAreaObjectBE object to be update</param>
        /// <returns> keyId of the SaleZoneAreaObjectBE updated</returns>
        public int SaleZoneAreaObjectUpdate(SaleZoneAreaObjectBE saleZoneAreaObject)
        {
            try
            {
                // The update is forwarded unchanged. The returned value comes from the engine
                // layer.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SaleZoneAreaObjectUpdate(saleZoneAreaObject);
                    case DbTypes.SQLITE:
                        return _sqlite.SaleZoneAreaObjectUpdate(saleZoneAreaObject);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Delete from the database the SaleZoneAreaObjectBE
        /// </summary>
        /// <param name="saleZoneAreaObject"> SaleZoneAreaObjectBE object to be deleted</param>
        /// <returns> keyId of the SaleZoneAreaObjectBE</returns>
        public int SaleZoneAreaObjectDelete(SaleZoneAreaObjectBE saleZoneAreaObject)
        {
            try
            {
                // Removes one object. SaleZoneAreaObjectDeleteOrClear below works on the whole
                // table instead.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SaleZoneAreaObjectDelete(saleZoneAreaObject);
                    case DbTypes.SQLITE:
                        return _sqlite.SaleZoneAreaObjectDelete(saleZoneAreaObject);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Gets a object from the database
        /// </summary>
        /// <param name="saleZoneAreaObjectId"> to select SaleZoneAreaObjectBE</param>
        /// <returns> SaleZoneAreaObjectBE</returns>
        public SaleZoneAreaObjectBE SaleZoneAreaObjectSelect(int saleZoneAreaObjectId)
        {
            try
            {
                // The id is forwarded unchanged. The result for a missing object is decided by the
                // engine layer.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SaleZoneAreaObjectSelect(saleZoneAreaObjectId);
                    case DbTypes.SQLITE:
                        return _sqlite.SaleZoneAreaObjectSelect(saleZoneAreaObjectId);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Delete or clears all records from table SaleZoneAreaObjectBE
        /// </summary>
        /// <returns> amount of deleted records</returns>
        public int SaleZoneAreaObjectDeleteOrClear()
        {
            try
            {
                // This call takes no filter, so it acts on every record of the table in the chosen
                // engine, not on one zone or area. The count returned is the one the engine layer
                // reports.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SaleZoneAreaObjectDeleteOrClear();
                    case DbTypes.SQLITE:
                        return _sqlite.SaleZoneAreaObjectDeleteOrClear();
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        #endregion

        #endregion

        #region SaleZoneAreaObjectConfigBE

        #region SaleZoneAreaObjectConfigBE DataBase Selection
        /// <summary>
        /// Inserts a new SaleZoneAreaObjectConfigBE into the database log of the current workPlace
        /// </summary>
        /// <param name="saleZoneAreaObjectConfig"> SaleZoneAreaObjectConfigBE object to be inserted</param>
        /// <returns> keyId of the SaleZoneAreaObjectConfigBE inserted, if the field is auto increment</returns>
        public int SaleZoneAreaObjectConfigInsert(SaleZoneAreaObjectConfigBE saleZoneAreaObjectConfig)
        {
            try
            {
                // Configuration rows for zone objects. The returned key comes unchanged from the
                // engine layer.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SaleZoneAreaObjectConfigInsert(saleZoneAreaObjectConfig);
                    case DbTypes.SQLITE:
                        return _sqlite.SaleZoneAreaObjectConfigInsert(saleZoneAreaObjectConfig);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Update a SaleZoneAreaObjectConfigBE into the database log of the current workPlace
        /// </summary>
        /// <param name="saleZoneAreaObjectConfig"> SaleZoneAreaObjectConfigBE object to be update</param>
        /// <returns> keyId of the SaleZoneAreaObjectConfigBE updated</returns>
        public int SaleZoneAreaObjectConfigUpdate(SaleZoneAreaObjectConfigBE saleZoneAreaObjectConfig)
        {
            try
            {
                // The update is forwarded unchanged. Nothing here compares it with the current
                // stored row.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SaleZoneAreaObjectConfigUpdate(saleZoneAreaObjectConfig);
                    case DbTypes.SQLITE:
                        return _sqlite.SaleZoneAreaObjectConfigUpdate(saleZoneAreaObjectConfig);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Delete from the database the SaleZoneAreaObjectConfigBE
        /// </summary>
        /// <param name="saleZoneAreaObjectConfig"> SaleZoneAreaObjectConfigBE object to be deleted</param>
        /// <returns> keyId of the SaleZoneAreaObjectConfigBE</returns>
        public int SaleZoneAreaObjectConfigDelete(SaleZoneAreaObjectConfigBE saleZoneAreaObjectConfig)
        {
            try
            {
                // The delete is forwarded unchanged. The object the configuration belongs to is
                // not touched here.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SaleZoneAreaObjectConfigDelete(saleZoneAreaObjectConfig);
                    case DbTypes.SQLITE:
                        return _sqlite.SaleZoneAreaObjectConfigDelete(saleZoneAreaObjectConfig);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Gets a object from the database
        /// </summary>
        /// <param name="saleZoneAreaObjectConfigId"> to select SaleZoneAreaObjectConfigBE</param>
        /// <returns> SaleZoneAreaObjectConfigBE</returns>
        public SaleZoneAreaObjectConfigBE SaleZoneAreaObjectConfigSelect(int saleZoneAreaObjectConfigId)
        {
            try
            {
                // The id is forwarded unchanged. The result for a missing row is decided by the
                // engine layer.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SaleZoneAreaObjectConfigSelect(saleZoneAreaObjectConfigId);
                    case DbTypes.SQLITE:
                        return _sqlite.SaleZoneAreaObjectConfigSelect(saleZoneAreaObjectConfigId);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        #endregion

        #endregion

        #region ItemGroupBE

        #region ItemGroupBE DataBase Selection
        /// <summary>
        /// Inserts a new ItemGroupBE into the database log of the current workPlace
        /// </summary>
        /// <param name="itemGroup"> ItemGroupBE object to be inserted</param>
        /// <returns> ID of the ItemGroupBE inserted</returns>
        public int ItemGroupInsert(ItemGroupBE itemGroup)
        {
            try
            {
                // The cases 3 to 5 in this region carry no comment, but they behave like those
                // elsewhere. Each throws NotImplementedException.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ItemGroupInsert(itemGroup);
                    case DbTypes.SQLITE:
                        return _sqlite.ItemGroupInsert(itemGroup);
                    case DbTypes.SQLSERVER:
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Update a ItemGroupBE into the database log of the current workPlace
        /// </summary>
        /// <param name="itemGroup"> ItemGroupBE object to be update</param>
        /// <returns> ID of the ItemGroupBE updated</returns>
        public int ItemGroupUpdate(ItemGroupBE itemGroup)
        {
            try
            {
                // The update is forwarded unchanged, including any change of parent group.
                // CheckIfItemGroupIsPossible is the separate test a caller can run before a move.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ItemGroupUpdate(itemGroup);
                    case DbTypes.SQLITE:
                        return _sqlite.ItemGroupUpdate(itemGroup);
                    case DbTypes.SQLSERVER:
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Delete from the database the ItemGroupBE
        /// </summary>
        /// <param name="itemGroup"> ItemGroupBE object to be deleted</param>
        /// <returns> ID of the ItemGroupBE</returns>
        public int ItemGroupDelete(ItemGroupBE itemGroup)
        {
            try
            {
                // Nothing here calls CanDeleteItemGroup first. A caller that must keep groups with
                // children from being deleted runs that check before this one.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ItemGroupDelete(itemGroup);
                    case DbTypes.SQLITE:
                        return _sqlite.ItemGroupDelete(itemGroup);
                    case DbTypes.SQLSERVER:
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Gets a object from the database
        /// </summary>
        /// <param name="itemGroupId"> to select ItemGroupBE</param>
        /// <returns> ItemGroupBE</returns>
        public ItemGroupBE ItemGroupSelect(int itemGroupId)
        {
            try
            {
                // The id is forwarded unchanged. The result for a missing group is decided by the
                // engine layer.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ItemGroupSelect(itemGroupId);
                    case DbTypes.SQLITE:
                        return _sqlite.ItemGroupSelect(itemGroupId);
                    case DbTypes.SQLSERVER:
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Creates a List with all ItemGroupBE objects of the database
        /// </summary>
        /// <return>
        /// ItemGroupBE List.
        /// </return>
        public List<ItemGroupBE> GetAllItemsGroup()
        {
            try
            {
                // Returns a typed List of every item group. GetItemsGroupsArrayList below returns
                // them in an untyped ArrayList.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetAllItemsGroup();
                    case DbTypes.SQLITE:
                        return _sqlite.GetAllItemsGroup();
                    case DbTypes.SQLSERVER:
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Creates a ArrayList with ItemGroupBE objects of the database
        /// </summary>
        /// <return>
        /// ItemGroupBE ArrayList.
        /// </return>
        public ArrayList GetItemsGroupsArrayList()
        {
            try
            {
                // ArrayList is untyped, so each element has to be cast by the caller.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetItemsGroupsArrayList();
                    case DbTypes.SQLITE:
                        return _sqlite.GetItemsGroupsArrayList();
                    case DbTypes.SQLSERVER:
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Creates and returns a DataTable of the items group list
        /// </summary>
        /// <param name="parentGroup">parentGroup id</param>
        /// <return>
        /// System.Data.DataTable
        /// </return>
        public DataTable GetItemsGroupsTreeList(int parentGroup)
        {
            try
            {
                // parentGroup selects which level of the group tree is listed. Which id stands for
                // the top of the tree is decided by the engine layer.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetItemsGroupsTreeList(parentGroup);
                    case DbTypes.SQLITE:
                        return _sqlite.GetItemsGroupsTreeList(parentGroup);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Gets a sugested next ItemGroup Id
        /// </summary>
        /// <return>
        /// next (incremental) item group id (int)
        /// </return>
        public int GetItemsGroupsNextSugestedId()
        {
            try
            {
                // The id is only computed and returned; this method writes nothing. It is the
                // caller who passes it to ItemGroupInsert.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetItemsGroupsNextSugestedId();
                    case DbTypes.SQLITE:
                        return _sqlite.GetItemsGroupsNextSugestedId();
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Check if is possible to move a itemGroup to other
        /// </summary>
        /// <param name="originalGroup">originalGroup id</param>
        /// <param name="destinationGroup">destinationGroup id</param>
        /// <return>
        /// true or false (bool)
        /// </return>
        public bool CheckIfItemGroupIsPossible(int originalGroup, int destinationGroup)
        {
            try
            {
                // Argument order matters. The first is the group being moved and the second the
                // target, and both engine layers receive them in that order.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.CheckIfItemGroupIsPossible(originalGroup, destinationGroup);
                    case DbTypes.SQLITE:
                        return _sqlite.CheckIfItemGroupIsPossible(originalGroup, destinationGroup);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Check if the item group is possible to delete, because if have sons can not be deleted
        /// </summary>
        /// <param name="itemGroup">itemGroup id</param>
        /// <return>
        /// true or false (bool)
        /// </return>
        public bool CanDeleteItemGroup(int itemGroup)
        {
            try
            {
                // Per the summary, a group that has child groups cannot be deleted. True means the
                // engine layer found the group deletable.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.CanDeleteItemGroup(itemGroup);
                    case DbTypes.SQLITE:
                        return _sqlite.CanDeleteItemGroup(itemGroup);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Gets a dataTable of all ItemGroup and a column with the products ( Items ) count
        /// </summary>
        /// <return>
        /// DataTable (of ItemGroup with a column Products with the count of Items (for Statistics)
        /// </return>
        public DataTable GetDataTableOfAllGroupsWithProducts()
        {
            try
            {
                // The result holds every item group plus a Products column with the count of items
                // in each, used for statistics. That column is built by the engine layer.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetDataTableOfAllGroupsWithProducts();
                    case DbTypes.SQLITE:
                        return _sqlite.GetDataTableOfAllGroupsWithProducts();
                    case DbTypes.SQLSERVER:
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        #endregion

        #endregion

        #region ItemBE

        #region ItemBE DataBase Selection
        /// <summary>
        /// Inserts a new ItemBE into the database log of the current workPlace
        /// </summary>
        /// <param name="item"> ItemBE object to be inserted</param>
        /// <returns> ID of the ItemBE inserted</returns>
        public int ItemInsert(ItemBE item)
        {
            try
            {
                // The returned ID comes unchanged from the engine layer. The key id of the item is
                // a string, set separately from this int.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ItemInsert(item);
                    case DbTypes.SQLITE:
                        return _sqlite.ItemInsert(item);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Update a ItemBE into the database log of the current workPlace
        /// </summary>
        /// <param name="item"> ItemBE object to be update</param>
        /// <returns> ID of the ItemBE updated</returns>
        public int ItemUpdate(ItemBE item)
        {
            try
            {
                // The update is forwarded unchanged. Nothing here checks that the item's group
                // exists.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ItemUpdate(item);
                    case DbTypes.SQLITE:
                        return _sqlite.ItemUpdate(item);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Delete from the database the ItemBE
        /// </summary>
        /// <param name="item"> ItemBE object to be deleted</param>
        /// <returns> ID of the ItemBE</returns>
        public int ItemDelete(ItemBE item)
        {
            try
            {
                // The delete is forwarded unchanged. Nothing here touches sale zone objects that
                // may point at the item.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ItemDelete(item);
                    case DbTypes.SQLITE:
                        return _sqlite.ItemDelete(item);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Gets a object from the database
        /// </summary>
        /// <param name="itemId"> to select ItemBE</param>
        /// <returns> ItemBE</returns>
        public ItemBE ItemSelect(int itemId)
        {
            try
            {
                // This overload looks an item up by its int id. The string overload below looks it
                // up by key id or barcode.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ItemSelect(itemId);
                    case DbTypes.SQLITE:
                        return _sqlite.ItemSelect(itemId);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Gets a object from the database
        /// </summary>
        /// <param name="itemKeyId"> to select ItemBE</param>
        /// <param name="isBarcode"> is or no a barcode</param>
        /// <returns> ItemBE</returns>
        public ItemBE ItemSelect(string itemKeyId, bool isBarcode)
        {
            try
            {
                // isBarcode tells the engine layer whether itemKeyId holds a barcode or a key id.
                // The string is passed unchanged, so no trimming or padding happens here.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ItemSelect(itemKeyId, isBarcode);
                    case DbTypes.SQLITE:
                        return _sqlite.ItemSelect(itemKeyId, isBarcode);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Gets a sugested next KeyId
        /// </summary>
        /// <return>
        /// next item KeyId (string)
        /// </return>
        public string GetNewSugestedKeyId()
        {
            try
            {
                // The suggested key is a string, unlike the int ids of the other tables. It needs
                // parsing before any numeric comparison.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetNewSugestedKeyId();
                    case DbTypes.SQLITE:
                        return _sqlite.GetNewSugestedKeyId();
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Creates a List with all Items of the database
        /// </summary>
        /// <return>
        /// ItemBE List.
        /// </return>
        public List<ItemBE> GetAllItems()
        {
            try
            {
                // Every item comes back in one list held in memory, so cost grows with the size of
                // the table.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetAllItems();
                    case DbTypes.SQLITE:
                        return _sqlite.GetAllItems();
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Gets a List of ItemBE of the database matching the search criteria
        /// </summary>
        /// <param name="searchCriteria">the criteria for the search</param>
        /// <return>
        /// ItemBE List.
        /// </return>
        public List<ItemBE> GetItemsSearchList(string searchCriteria)
        {
            try
            {
                // searchCriteria goes to the engine layer untouched. How it is matched, and what
                // an empty string returns, are decided there.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetItemsSearchList(searchCriteria);
                    case DbTypes.SQLITE:
                        return _sqlite.GetItemsSearchList(searchCriteria);
                    case DbTypes.SQLSERVER:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.POSTGRES:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    case DbTypes.ORACLE:	/* Not yet implemented */
                        throw (new NotImplementedException());
                    default:
                        throw (new Exception("DbUniversal not Initialized"));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        #endregion

        #endregion
	}
}
