/*
 * Routes delivery, customer-address, delivery-config, Brazil fiscal-tax, SalesSat and table-column
 * requests to one of two backend objects, _mySql or _sqlite, chosen by the _dbType field shared
 * across the partial class DbUniversal. Every method has the same shape: a switch on _dbType
 * passes the arguments on unchanged and returns the backend's result. SQL Server, Postgres and
 * Oracle throw NotImplementedException, and any other value throws a plain Exception saying the
 * class is not initialized. This file never assigns _dbType, so a call only reaches data access
 * once _dbType already holds MYSQL or SQLITE. FindByCep is the one exception, with a MySQL route
 * only.
 */
using System;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Utils;
#pragma warning disable 618

namespace RalnoRa.Data
{
    public partial class DbUniversal
    {

        /// <summary>
        /// Looks up blacklist entries for one phone number by handing the string to whichever
        /// backend _dbType selects. The list comes straight from that backend, so what an empty
        /// result or no match looks like is decided there, not here.
        /// </summary>
        public System.Collections.Generic.List<DeliveryBlackListBE> DeliveryBlackListSelectAll(string phoneNumber)
        {
            try
            {
                // This dispatch rule is shared by every method below. MYSQL and SQLITE are the
                // only values that reach real data access. The three other named engines fail at
                // once with NotImplementedException, which callers can tell apart from the general
                // not-initialized Exception.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        // The backend call sits inside the try, so its exceptions flow through the
                        // same catch as the dispatch errors raised by the switch.
                        return _mySql.DeliveryBlackListSelectAll(phoneNumber);
                    case DbTypes.SQLITE:
                        return _sqlite.DeliveryBlackListSelectAll(phoneNumber);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    // Reached for any _dbType value outside the five named cases. It raises a
                    // general Exception rather than NotImplementedException, so callers that only
                    // catch NotImplementedException will not intercept it.
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }

            }
            catch (Exception ex)
            {
                // The catch adds no handling. Whatever was thrown, by the switch or by the
                // backend, goes to the caller as the same exception object. Callers must therefore
                // be ready for NotImplementedException, the plain not-initialized Exception and
                // any backend error.
                throw ex;
            }
        }

        /// <summary>
        /// Insert, update and delete all take the whole CustomerAddressBE and return the backend's
        /// int unchanged. This layer does not interpret that number, so what it counts or
        /// identifies is set by each backend implementation.
        /// </summary>
        public int CustomerAddressInsert(CustomerAddressBE entity)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.CustomerAddressInsert(entity);
                    case DbTypes.SQLITE:
                        return _sqlite.CustomerAddressInsert(entity);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Same dispatch as CustomerAddressInsert: the entity goes to the selected backend
        /// untouched, and its int result comes back without any check in this layer.
        /// </summary>
        public int CustomerAddressUpdate(CustomerAddressBE entity)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.CustomerAddressUpdate(entity);
                    case DbTypes.SQLITE:
                        return _sqlite.CustomerAddressUpdate(entity);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletion receives the full entity rather than an id, so which of its fields identify the
        /// row to remove is decided by the backend.
        /// </summary>
        public int CustomerAddressDelete(CustomerAddressBE entity)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.CustomerAddressDelete(entity);
                    case DbTypes.SQLITE:
                        return _sqlite.CustomerAddressDelete(entity);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Fetches one address by integer id. What comes back for an id that matches no row is
        /// determined by the backend, since this method returns its result directly.
        /// </summary>
        public CustomerAddressBE CustomerAddressSelect(int entityId)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.CustomerAddressSelect(entityId);
                    case DbTypes.SQLITE:
                        return _sqlite.CustomerAddressSelect(entityId);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The WHERE string is passed to the backend exactly as given. This method neither builds
        /// nor checks it, so its expected form is defined by the _mySql and _sqlite
        /// implementations.
        /// </summary>
        public System.Collections.Generic.List<CustomerAddressBE> CustomerAddressSelectAll(string WHERE)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.CustomerAddressSelectAll(WHERE);
                    case DbTypes.SQLITE:
                        return _sqlite.CustomerAddressSelectAll(WHERE);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Unlike the other methods, this one has only a MySQL route: any other _dbType, SQLite
        /// included, falls into default and gets the not-initialized exception. The four ref
        /// strings let the backend write its values straight into the caller's variables, while the
        /// int result is returned exactly as the backend gives it.
        /// </summary>
        public int FindByCep(int CEP, ref string tipo, ref string logradouro, ref string bairro, ref string cidade)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.FindByCep(CEP, ref tipo, ref logradouro, ref bairro, ref cidade);
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Delivery configuration follows the same insert, update and select-by-id pattern as
        /// customer addresses, with the backend's int result passed back untouched.
        /// </summary>
        public int DeliveryConfigInsert(DeliveryConfigBE entity)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.DeliveryConfigInsert(entity);
                    case DbTypes.SQLITE:
                        return _sqlite.DeliveryConfigInsert(entity);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// The entity is handed over whole; deciding which stored configuration it updates is left
        /// to the backend.
        /// </summary>
        public int DeliveryConfigUpdate(DeliveryConfigBE entity)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.DeliveryConfigUpdate(entity);
                    case DbTypes.SQLITE:
                        return _sqlite.DeliveryConfigUpdate(entity);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the DeliveryConfigBE that the chosen backend builds for entityId. Nothing is
        /// cached here, so each call reaches the backend again.
        /// </summary>
        public DeliveryConfigBE DeliveryConfigSelect(int entityId)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.DeliveryConfigSelect(entityId);
                    case DbTypes.SQLITE:
                        return _sqlite.DeliveryConfigSelect(entityId);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Returns the list of Brazil fiscal tax entries matching strWhere. The filter text is
        /// passed through exactly as given, with the same backend-defined form as the other where
        /// strings in this file.
        /// </summary>
        public System.Collections.Generic.List<FiscalTaxesBrazilBE> FiscalTaxesBrazilSelect(string strWhere)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.FiscalTaxesBrazilSelect(strWhere);
                    case DbTypes.SQLITE:
                        return _sqlite.FiscalTaxesBrazilSelect(strWhere);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fetches a single fiscal tax record using both a position and a where criterion. How
        /// position picks among the rows matched by whereCriteria is left to the backend, since
        /// this method only forwards both values.
        /// </summary>
        public FiscalTaxesBrazilBE FiscalTaxesBrazilGet(int position, string whereCriteria)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.FiscalTaxesBrazilGet(position, whereCriteria);
                    case DbTypes.SQLITE:
                        return _sqlite.FiscalTaxesBrazilGet(position, whereCriteria);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The choice between inserting and updating is made inside the backend, not here. This
        /// wrapper only routes the entity and returns the backend's int.
        /// </summary>
        public int InsertOrUpdateSalesSat(SalesSatBE entity)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.InsertOrUpdateSalesSat(entity);
                    case DbTypes.SQLITE:
                        return _sqlite.InsertOrUpdateSalesSat(entity);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        
        /// <summary>
        /// Lists SalesSat records filtered by strWhere, the read counterpart of
        /// InsertOrUpdateSalesSat, with the filter passed on unchanged.
        /// </summary>
        public System.Collections.Generic.List<SalesSatBE> SelectListSalesSat(string strWhere)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SelectListSalesSat(strWhere);
                    case DbTypes.SQLITE:
                        return _sqlite.SelectListSalesSat(strWhere);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Returns the column names the backend reports for tableName as a list of strings. Their
        /// order, and what happens for a table that does not exist, are decided by the backend
        /// implementation.
        /// </summary>
        public System.Collections.Generic.List<string> GetTableColumns(string tableName)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetTableColumns(tableName);
                    case DbTypes.SQLITE:
                        return _sqlite.GetTableColumns(tableName);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }

            }
            catch (Exception ex)
            {
                // As elsewhere in this file, the catch passes the same exception object to the
                // caller, so backend failures surface unchanged.
                throw ex;
            }
        }

    }

    
}
