/*
 * Routes item-complement, group-complement, cloakroom, item-composition, stock, tax-type,
 * tax-exemption, country, region and inbox operations to one of two backend objects, _mySql or
 * _sqlite, chosen on every call by the value of _dbType. Each public method has the same shape:
 * switch on _dbType, forward the arguments unchanged and, where there is a result, return what the
 * backend gives. The Oracle, Postgres and SQL Server values throw NotImplementedException, and any
 * unmatched value throws an exception saying the object is not initialized. _dbType and the two
 * backend fields are therefore shared state that must be set before any of these calls. Most
 * methods rethrow whatever they catch, but three stock reads swallow every failure and return 0 or
 * null instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class DbUniversal
    {
		#region Item_Complement

        /// <summary>
        /// Forwards the item key unchanged to the active backend's ItemComplementSelect and returns
        /// that list as is. No null or empty check is made here, so the backend alone decides what
        /// an unknown or empty key gives back.
        /// </summary>
        public List<ItemComplementBE> ItemComplementSelect(string itemComplementItemKeyId)
        {
            // The try wraps the whole switch. The NotImplementedException and the not-initialized
            // Exception raised below are therefore caught by this method's own catch and thrown
            // again, just like failures that start inside a backend.
            try
            {
                // _dbType is held as an int and each case names one of the int constants of
                // DbTypes. Supporting another store means adding a case to every method here,
                // including the ones in other files of this partial class.
                switch (_dbType)
                {
                    // Only the MySQL and SQLite cases reach a store. The returned list is the
                    // backend's own object, handed back by reference with no copy or
                    // post-processing in this layer.
                    case DbTypes.MYSQL:
                        return _mySql.ItemComplementSelect(itemComplementItemKeyId);
                    case DbTypes.SQLITE:
                        return _sqlite.ItemComplementSelect(itemComplementItemKeyId);
                    // Oracle, Postgres and SQL Server are recognised values of _dbType but have no
                    // backend here. Choosing any of them makes every call in this file throw, or,
                    // for the three stock reads further down, quietly return 0 or null.
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    // Reached for any _dbType value that matches none of the five constants. The
                    // message treats that case as the object not having been set up yet, whatever
                    // the actual value is.
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                // throw e hands the same exception object back to the caller. By C# rules this
                // restarts its stack trace at this line, so a trace shows this method rather than
                // the backend line where the failure began. Every catch of this shape in the file
                // behaves the same way.
                throw e;
            }
        }

        /// <summary>
        /// Takes both an item key and a ComplementType and forwards both. Any narrowing by
        /// complement type is done inside the backend, because this layer applies no filter to the
        /// list that comes back.
        /// </summary>
        public List<ItemComplementBE> ItemComplementSelectAll(string itemKeyId, ComplementType complementType)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        // The arguments are passed in the same order they arrive. Both backends
                        // must therefore expose an ItemComplementSelectAll with this exact
                        // parameter list for this line to compile.
                        return _mySql.ItemComplementSelectAll(itemKeyId,complementType);
                    case DbTypes.SQLITE:
                        return _sqlite.ItemComplementSelectAll(itemKeyId, complementType);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Takes no arguments, so the backend alone decides how far "all" reaches. The result has
        /// the same element type as ItemComplementSelect, so callers can handle both lists with the
        /// same code.
        /// </summary>
        public List<ItemComplementBE> GetAllItemsComplements()
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetAllItemsComplements();
                    case DbTypes.SQLITE:
                        return _sqlite.GetAllItemsComplements();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Unlike the selects above, this returns ItemBE objects rather than ItemComplementBE
        /// links. The recursive and showGroupComplements flags are only passed through. How deep
        /// recursion goes and whether group-level complements are added are decided inside the
        /// backend, not here.
        /// </summary>
        public List<ItemBE> GetAllItemComplement(ItemBE itemBE, bool recursive, ComplementType complementType, bool showGroupComplements)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        // All four arguments go to the backend in their original order. The two
                        // bool flags sit apart, so a call that swaps them still compiles and would
                        // silently change the query.
                        return _mySql.GetAllItemComplement(itemBE, recursive, complementType, showGroupComplements);
                    case DbTypes.SQLITE:
                        return _sqlite.GetAllItemComplement(itemBE, recursive, complementType, showGroupComplements);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Receives the whole ItemBE rather than a key, so the backend reads whatever fields it
        /// needs from that object. A null ItemBE is passed on without any check in this layer.
        /// </summary>
        public List<ItemBE> GetAvaiableItemComplement(ItemBE itemBE)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetAvaiableItemComplement(itemBE);
                    case DbTypes.SQLITE:
                        return _sqlite.GetAvaiableItemComplement(itemBE);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");

                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Takes the same ItemBE argument and returns the same type as GetAvaiableItemComplement,
        /// but goes to a separate backend method. The two results come from independent queries and
        /// are never merged or compared here.
        /// </summary>
        public List<ItemBE> GetAvaiableConfiguredItemsComplements(ItemBE itemBE)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetAvaiableConfiguredItemsComplements(itemBE);
                    case DbTypes.SQLITE:
                        return _sqlite.GetAvaiableConfiguredItemsComplements(itemBE);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns the backend's bool unchanged, with fromItem and toItem passed in the order
        /// received. Any exception, including the ones for unsupported store types, is rethrown
        /// rather than turned into false. A caller checking only the bool must still handle
        /// exceptions.
        /// </summary>
        public bool ItemComplementCopy(string fromItem, string toItem)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ItemComplementCopy(fromItem, toItem);
                    case DbTypes.SQLITE:
                        return _sqlite.ItemComplementCopy(fromItem, toItem);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion

        #region Item_Group_Complement

        /// <summary>
        /// Group-level counterpart of the item complement section. The ItemGroupComplementBE is
        /// forwarded whole, and the int from the backend is returned unchanged. Its meaning is set
        /// by the backend method, not by this wrapper.
        /// </summary>
        public int ItemGroupComplementInsert(ItemGroupComplementBE itemGroupComplement)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ItemGroupComplementInsert(itemGroupComplement);
                    case DbTypes.SQLITE:
                        return _sqlite.ItemGroupComplementInsert(itemGroupComplement);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Delete takes the full ItemGroupComplementBE, not an id. The caller must supply an object
        /// whose identifying fields the backend can use, because nothing is extracted or checked
        /// here.
        /// </summary>
        public int ItemGroupComplementDelete(ItemGroupComplementBE itemGroupComplement)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ItemGroupComplementDelete(itemGroupComplement);
                    case DbTypes.SQLITE:
                        return _sqlite.ItemGroupComplementDelete(itemGroupComplement);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Selects by an int group id and returns plain strings rather than entities. Which column
        /// those strings hold is defined by the backend query; this layer does not convert or
        /// filter them.
        /// </summary>
        public List<string> ItemGroupComplementSelect(int itemGroupComplementGroupId)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ItemGroupComplementSelect(itemGroupComplementGroupId);
                    case DbTypes.SQLITE:
                        return _sqlite.ItemGroupComplementSelect(itemGroupComplementGroupId);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// The parameter is an int, forwarded as a number. By contrast,
        /// GetAvaiableItemGroupComplement just below takes the ItemGroupBE object itself. The
        /// result is a list of ItemBE returned exactly as the backend built it.
        /// </summary>
        public List<ItemBE> GetAllItemGroupComplement(int itemGroupBE)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetAllItemGroupComplement(itemGroupBE);
                    case DbTypes.SQLITE:
                        return _sqlite.GetAllItemGroupComplement(itemGroupBE);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns the backend's list without any filtering of its own.
        /// GetAvaiableComplementInItemGroup below builds on this result and narrows it to a single
        /// group.
        /// </summary>
        public List<ItemBE> GetAvaiableItemGroupComplement(ItemGroupBE itemGroupBE)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetAvaiableItemGroupComplement(itemGroupBE);
                    case DbTypes.SQLITE:
                        return _sqlite.GetAvaiableItemGroupComplement(itemGroupBE);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// The only method in this file with logic of its own. It calls
        /// GetAvaiableItemGroupComplement, which still goes through the _dbType switch, and then
        /// keeps only the items whose GroupId equals the given group's Id.
        /// </summary>
        public List<ItemBE> GetAvaiableComplementInItemGroup(ItemGroupBE itemGroupBE)
        {
            List<ItemBE> items = new List<ItemBE>();
            try
            {
                // FindAll returns a new list, empty when nothing matches. Example: if the backend
                // returns items with GroupId 3, 5 and 3 and itemGroupBE.Id is 3, the result holds
                // the first and third items in their original order. If the backend returns null,
                // FindAll throws NullReferenceException. A null itemGroupBE fails in the lambda
                // only if the list has at least one item.
                items = GetAvaiableItemGroupComplement(itemGroupBE).FindAll(l => l.GroupId == itemGroupBE.Id);
                return items;
            }
            catch (Exception e)
            {
                // Failures from both the backend call and the filter reach the caller through this
                // rethrow, so this method raises exactly as the wrapper it calls does.
                throw e;
            }

        }

        /// <summary>
        /// Group counterpart of GetAvaiableConfiguredItemsComplements. It takes the ItemGroupBE
        /// object and returns the backend's list untouched, without the group-id filter applied in
        /// the method above.
        /// </summary>
        public List<ItemBE> GetAvaiableConfiguredItemsGroupComplements(ItemGroupBE itemGroupBE)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetAvaiableConfiguredItemsGroupComplements(itemGroupBE);
                    case DbTypes.SQLITE:
                        return _sqlite.GetAvaiableConfiguredItemsGroupComplements(itemGroupBE);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Copies between two int group ids and returns the backend's bool. As with
        /// ItemComplementCopy, failures throw rather than yield false, and the two ids go to the
        /// backend in the order given.
        /// </summary>
        public bool ItemGroupComplementCopy(int fromItemGroupId, int toItemGroupId)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ItemGroupComplementCopy(fromItemGroupId, toItemGroupId);
                    case DbTypes.SQLITE:
                        return _sqlite.ItemGroupComplementCopy(fromItemGroupId, toItemGroupId);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region Cloak_Room

        /// <summary>
        /// Cloakroom records use the usual insert, update, delete and select set. Insert forwards
        /// the CloakRoomBE whole and returns the backend's int as is.
        /// </summary>
        public int CloakRoomInsert(CloakRoomBE cloakroom)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.CloakRoomInsert(cloakroom);
                    case DbTypes.SQLITE:
                        return _sqlite.CloakRoomInsert(cloakroom);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns the backend's int unchanged. This layer makes no check that the record exists,
        /// so how a missing record is reported depends only on the backend's result.
        /// </summary>
        public int CloakRoomUpdate(CloakRoomBE cloakroom)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.CloakRoomUpdate(cloakroom);
                    case DbTypes.SQLITE:
                        return _sqlite.CloakRoomUpdate(cloakroom);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Delete receives the whole CloakRoomBE. Which record is removed depends on the fields the
        /// backend reads from it, not on anything chosen here.
        /// </summary>
        public int CloakRoomDelete(CloakRoomBE cloakroom)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.CloakRoomDelete(cloakroom);
                    case DbTypes.SQLITE:
                        return _sqlite.CloakRoomDelete(cloakroom);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Looks up one record by int id. Whether an unknown id yields null or an exception is
        /// decided by the backend; an exception would reach the caller through the rethrow below.
        /// </summary>
        public CloakRoomBE CloakRoomSelect(int cloakroomId)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.CloakRoomSelect(cloakroomId);
                    case DbTypes.SQLITE:
                        return _sqlite.CloakRoomSelect(cloakroomId);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Lists cloakroom records for an int card number and returns the backend's list as is. The
        /// number is not validated here, so zero or negative values are passed straight on.
        /// </summary>
        public List<CloakRoomBE> CloakRoomSelectAll(int cardNumber)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.CloakRoomSelectAll(cardNumber);
                    case DbTypes.SQLITE:
                        return _sqlite.CloakRoomSelectAll(cardNumber);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region Item_Composition

        /// <summary>
        /// Item compositions follow the same pattern. Insert forwards the ItemCompositionBE
        /// unchanged and returns whatever int the backend produces.
        /// </summary>
        public int ItemCompositionInsert(ItemCompositionBE itemComposition)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ItemCompositionInsert(itemComposition);
                    case DbTypes.SQLITE:
                        return _sqlite.ItemCompositionInsert(itemComposition);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// No diffing or merging of fields happens in this layer. The object goes to the backend
        /// exactly as the caller built it, and the backend's int comes back unchanged.
        /// </summary>
        public int ItemCompositionUpdate(ItemCompositionBE itemComposition)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ItemCompositionUpdate(itemComposition);
                    case DbTypes.SQLITE:
                        return _sqlite.ItemCompositionUpdate(itemComposition);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Removes a composition identified by the object passed in. DeleteAll below works from a
        /// string item key instead of an entity.
        /// </summary>
        public int ItemCompositionDelete(ItemCompositionBE itemComposition)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ItemCompositionDelete(itemComposition);
                    case DbTypes.SQLITE:
                        return _sqlite.ItemCompositionDelete(itemComposition);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Takes only a string item key and hands it to the backend's DeleteAll. What gets removed,
        /// and how many rows, is defined solely by that backend method. The int it returns is
        /// passed back unchanged.
        /// </summary>
        public int DeleteAll(string itemKeyId)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.DeleteAll(itemKeyId);
                    case DbTypes.SQLITE:
                        return _sqlite.DeleteAll(itemKeyId);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Needs two string keys: itemKeyId first, then itemCompositionKeyId. They reach the
        /// backend in that order, and since both are strings, swapping them still compiles while
        /// giving a different lookup.
        /// </summary>
        public ItemCompositionBE ItemCompositionSelect(string itemKeyId, string itemCompositionKeyId)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ItemCompositionSelect(itemKeyId, itemCompositionKeyId);
                    case DbTypes.SQLITE:
                        return _sqlite.ItemCompositionSelect(itemKeyId, itemCompositionKeyId);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Lists compositions for one item key. The parameterless overload just below is a separate
        /// method, and C# picks between the two by whether an argument is supplied.
        /// </summary>
        public List<ItemCompositionBE> ItemCompositionSelectAll(string itemKeyId)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ItemCompositionSelectAll(itemKeyId);
                    case DbTypes.SQLITE:
                        return _sqlite.ItemCompositionSelectAll(itemKeyId);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Overload with no arguments, routed to the backend's parameterless
        /// ItemCompositionSelectAll. Which rows it covers is decided there, not by any filter in
        /// this layer.
        /// </summary>
        public List<ItemCompositionBE> ItemCompositionSelectAll()
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ItemCompositionSelectAll();
                    case DbTypes.SQLITE:
                        return _sqlite.ItemCompositionSelectAll();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion

        #region StockMovements

        /// <summary>
        /// Stock application returns nothing, so each case calls the backend and then breaks out of
        /// the switch, after which the method ends. This overload passes a document type id,
        /// serieId and number, in that order.
        /// </summary>
        public void ApplyStock(int documentTypeId, int serieId, int number)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        _mySql.ApplyStock(documentTypeId, serieId, number);
                        // The break is required: C# forbids falling through from one non-empty
                        // case into the next, so removing it would stop the file from compiling.
                        break;
                    case DbTypes.SQLITE:
                        _sqlite.ApplyStock(documentTypeId, serieId, number);
                        break;
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Overload taking a string item key and a start date. C# chooses among the three
        /// ApplyStock overloads by the argument types at the call site, so a call with three ints
        /// can never reach this one.
        /// </summary>
        public void ApplyStock(string itemKeyId, DateTime fromDate)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        _mySql.ApplyStock(itemKeyId, fromDate);
                        break;
                    case DbTypes.SQLITE:
                        _sqlite.ApplyStock(itemKeyId, fromDate);
                        break;
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Overload taking only a date. No item or document is passed, so the backend alone sets
        /// the scope of the work. Like the other two, it returns nothing and rethrows any failure.
        /// </summary>
        public void ApplyStock(DateTime fromDate)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        _mySql.ApplyStock(fromDate);
                        break;
                    case DbTypes.SQLITE:
                        _sqlite.ApplyStock(fromDate);
                        break;
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Unlike the methods above, every failure here becomes a return value: the catch discards
        /// the exception, including the not-initialized and unsupported-store ones, and returns 0.
        /// </summary>
        public decimal GetCurrentStock(string itemKeyId)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetCurrentStock(itemKeyId);
                    case DbTypes.SQLITE:
                        return _sqlite.GetCurrentStock(itemKeyId);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception)
            {
                // Returning 0 makes a failed read look the same as an item whose stock really is
                // 0. Example: with _dbType set to the Oracle constant, the NotImplementedException
                // thrown above is caught and the caller simply receives 0.
                return 0;
            }
        }

        /// <summary>
        /// Returns a DataTable built by the backend from an end date and a warehouse id. Its
        /// columns come from the backend query; this layer does not add, rename or check any of
        /// them.
        /// </summary>
        public DataTable GetInventoryCheckList(DateTime endDate, int warehouseId)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetInventoryCheckList(endDate, warehouseId);
                    case DbTypes.SQLITE:
                        return _sqlite.GetInventoryCheckList(endDate, warehouseId);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception)
            {
                // Any exception, including the not-initialized one, yields null, and the cause is
                // dropped. Callers must check for null before reading rows.
                return null;
            }
        }

        /// <summary>
        /// Returns the document body lines that the backend associates with one item key, passed
        /// through unchanged.
        /// </summary>
        public List<DocumentBodyBE> GetBodiesStockMovements(string itemKeyId)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetBodiesStockMovements(itemKeyId);
                    case DbTypes.SQLITE:
                        return _sqlite.GetBodiesStockMovements(itemKeyId);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception)
            {
                // As in GetInventoryCheckList, every failure yields null rather than an exception.
                // A null list can come from an unsupported store, an unmatched _dbType or a
                // backend error. An empty list can only come from the backend, because this method
                // never creates one.
                return null;
            }
        }
        #endregion

        #region Tax_Type
        /// <summary>
        /// Tax types use the usual insert, update, delete and select set. Insert forwards the
        /// XConfigTaxTypeBE and returns the backend's int unchanged.
        /// </summary>
        public int XConfigTaxTypeInsert(XConfigTaxTypeBE taxType)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.XConfigTaxTypeInsert(taxType);
                    case DbTypes.SQLITE:
                        return _sqlite.XConfigTaxTypeInsert(taxType);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Takes the same entity type as insert. Which record is changed is decided by the backend
        /// from the object's fields.
        /// </summary>
        public int XConfigTaxTypeUpdate(XConfigTaxTypeBE taxType)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.XConfigTaxTypeUpdate(taxType);
                    case DbTypes.SQLITE:
                        return _sqlite.XConfigTaxTypeUpdate(taxType);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Delete takes the whole entity. Failures, including unsupported store types, are rethrown
        /// to the caller rather than reported through the int.
        /// </summary>
        public int XConfigTaxTypeDelete(XConfigTaxTypeBE taxType)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.XConfigTaxTypeDelete(taxType);
                    case DbTypes.SQLITE:
                        return _sqlite.XConfigTaxTypeDelete(taxType);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Single lookup by a string key, passed through without trimming or null checks, so key
        /// matching rules are those of the backend query.
        /// </summary>
        public XConfigTaxTypeBE XConfigTaxTypeSelect(string taxTypeKeyId)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.XConfigTaxTypeSelect(taxTypeKeyId);
                    case DbTypes.SQLITE:
                        return _sqlite.XConfigTaxTypeSelect(taxTypeKeyId);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region Tax_Exemption

        /// <summary>
        /// Tax exemptions mirror the tax type section. Insert forwards the XConfigTaxExemptionBE
        /// whole and returns the backend's int.
        /// </summary>
        public int XConfigTaxExemptionInsert(XConfigTaxExemptionBE taxExemption)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.XConfigTaxExemptionInsert(taxExemption);
                    case DbTypes.SQLITE:
                        return _sqlite.XConfigTaxExemptionInsert(taxExemption);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Update routes the whole entity to the backend. Nothing is compared with the stored
        /// record in this layer before the call.
        /// </summary>
        public int XConfigTaxExemptionUpdate(XConfigTaxExemptionBE taxExemption)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.XConfigTaxExemptionUpdate(taxExemption);
                    case DbTypes.SQLITE:
                        return _sqlite.XConfigTaxExemptionUpdate(taxExemption);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Delete also works from the entity rather than a key. Any failure comes back as a
        /// rethrown exception, as it does for insert and update.
        /// </summary>
        public int XConfigTaxExemptionDelete(XConfigTaxExemptionBE taxExemption)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.XConfigTaxExemptionDelete(taxExemption);
                    case DbTypes.SQLITE:
                        return _sqlite.XConfigTaxExemptionDelete(taxExemption);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Lookup by a string key, like XConfigTaxTypeSelect. Whether a missing key gives null or
        /// an exception depends on the backend method.
        /// </summary>
        public XConfigTaxExemptionBE XConfigTaxExemptionSelect(string taxExemptionKeyId)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.XConfigTaxExemptionSelect(taxExemptionKeyId);
                    case DbTypes.SQLITE:
                        return _sqlite.XConfigTaxExemptionSelect(taxExemptionKeyId);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion

        #region Country

        /// <summary>
        /// Country records follow the same four-method set. Insert forwards the XConfigCountryBE
        /// and returns the backend's int.
        /// </summary>
        public int XConfigCountryInsert(XConfigCountryBE country)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.XConfigCountryInsert(country);
                    case DbTypes.SQLITE:
                        return _sqlite.XConfigCountryInsert(country);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Forwards the country entity unchanged, with no validation of its fields in this layer.
        /// </summary>
        public int XConfigCountryUpdate(XConfigCountryBE country)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.XConfigCountryUpdate(country);
                    case DbTypes.SQLITE:
                        return _sqlite.XConfigCountryUpdate(country);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Removes the country described by the passed object. Any related regions are not touched
        /// by this wrapper; whatever the backend does about them happens inside its own method.
        /// </summary>
        public int XConfigCountryDelete(XConfigCountryBE country)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.XConfigCountryDelete(country);
                    case DbTypes.SQLITE:
                        return _sqlite.XConfigCountryDelete(country);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Unlike the tax lookups, a country is selected by an int id rather than a string key.
        /// </summary>
        public XConfigCountryBE XConfigCountrySelect(int countryId)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.XConfigCountrySelect(countryId);
                    case DbTypes.SQLITE:
                        return _sqlite.XConfigCountrySelect(countryId);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion

        #region Regions

        /// <summary>
        /// Region records use the same set of methods. Insert forwards the XConfigRegionBE and
        /// returns the backend's int.
        /// </summary>
        public int XConfigRegionInsert(XConfigRegionBE region)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.XConfigRegionInsert(region);
                    case DbTypes.SQLITE:
                        return _sqlite.XConfigRegionInsert(region);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Update forwards the region entity as given and returns the backend's int unchanged.
        /// </summary>
        public int XConfigRegionUpdate(XConfigRegionBE region)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.XConfigRegionUpdate(region);
                    case DbTypes.SQLITE:
                        return _sqlite.XConfigRegionUpdate(region);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Delete takes the whole region entity. Failures are rethrown rather than reported through
        /// the int result.
        /// </summary>
        public int XConfigRegionDelete(XConfigRegionBE region)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.XConfigRegionDelete(region);
                    case DbTypes.SQLITE:
                        return _sqlite.XConfigRegionDelete(region);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Needs both a string key and an int country id, passed in that order. Both take part in
        /// the backend lookup, so the same key with a different country id is a separate query.
        /// </summary>
        public XConfigRegionBE XConfigRegionSelect(string keyId, int countryId)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.XConfigRegionSelect(keyId, countryId);
                    case DbTypes.SQLITE:
                        return _sqlite.XConfigRegionSelect(keyId, countryId);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region Inbox

        /// <summary>
        /// Inbox entries have insert, update and delete here but no select. Insert forwards the
        /// InboxBE and returns the backend's int.
        /// </summary>
        public int InboxInsert(InboxBE inbox)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.InboxInsert(inbox);
                    case DbTypes.SQLITE:
                        return _sqlite.InboxInsert(inbox);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Update forwards the InboxBE unchanged. Which entry changes is decided by the backend
        /// from the object's fields.
        /// </summary>
        public int InboxUpdate(InboxBE inbox)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.InboxUpdate(inbox);
                    case DbTypes.SQLITE:
                        return _sqlite.InboxUpdate(inbox);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Delete takes the whole InboxBE and, like every other rethrowing method here, lets
        /// unsupported-store and not-initialized exceptions reach the caller.
        /// </summary>
        public int InboxDelete(InboxBE inbox)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.InboxDelete(inbox);
                    case DbTypes.SQLITE:
                        return _sqlite.InboxDelete(inbox);
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        #endregion
    }
}
