/*
 * Static helpers that copy and reshape collections of DocumentBodyBE entities and turn object
 * lists into DataTables. The hashtable helpers key entities by Id and unwrap them back into lists,
 * and the copy helpers build new entity instances through the entities' own Clone methods. The
 * ToDataTable overloads create one column per public property through TypeDescriptor. The
 * column-map overload instead walks dotted paths through reflected properties and ExtendableObject
 * custom values. It first resolves and caches PropertyInfo per path prefix, then fills one row per
 * item from that cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using RalnoRa.Entities;

namespace XRest
{
    public class Collections
    {

		/// <summary>
		/// Only entries whose value is a DocumentBodyBE are carried over, each replaced by its
		/// Clone() result under the same key. Entries of any other value type are dropped without
		/// notice.
		/// </summary>
		public static Hashtable CloneHashtable(Hashtable input)
		{
			Hashtable newHashtable = new Hashtable();

			foreach (DictionaryEntry entry in input)
			{
				if (entry.Value is DocumentBodyBE)
				{
					newHashtable.Add(entry.Key, ((DocumentBodyBE)entry.Value).Clone());
				}
			}

			return newHashtable;
		}

	
        /// <summary>
        /// The result is the newline count plus one: "a\nb" gives 2, "" gives 1, and a trailing
        /// newline adds an empty last line. Only '\n' is counted, so "\r\n" counts once and a lone
        /// '\r' not at all.
        /// </summary>
        public static int CountStringNewLines(string s)
        {
            int newLines = 0;
            foreach (char ch in s)
            {
                if (ch == '\n')
                {
                    newLines++;
                }
            }
            return newLines + 1;
        }


		/// <summary>
		/// Each entity is keyed by its Id. Hashtable.Add throws on a repeated key, so every Id in
		/// the list must be distinct.
		/// </summary>
		public static Hashtable ConvertProductListToHashtable(List<DocumentBodyBE> list)
		{
			Hashtable h = new Hashtable();

			foreach (DocumentBodyBE item in list)
			{
				int key = item.Id;
				h.Add(key, item);
			}

			return h;
		}

		/// <summary>
		/// Enumeration follows the hashtable's internal bucket order, not the order the items were
		/// added. Each value is cast to DocumentBodyBE.
		/// </summary>
		public static List<DocumentBodyBE> ConvertHashtableToProductList(Hashtable list)
		{
			List<DocumentBodyBE> L = new List<DocumentBodyBE>();

			foreach (var item in list)
			{
				L.Add((DocumentBodyBE)((DictionaryEntry)item).Value);
			}

			return L;
		}


		/// <summary>
		/// Convert List to data table in .NET
		/// http://stackoverflow.com/questions/2036000/convert-list-to-data-table-in-net
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="data"></param>
		/// <returns></returns>
		public static DataTable ToDataTable<T>(IList<T> data)
        {
            // Columns follow T's property descriptors in descriptor order. The values array is
            // reused for every row because Rows.Add copies the values into a new DataRow.
            PropertyDescriptorCollection props =
                TypeDescriptor.GetProperties(typeof(T));
            DataTable table = new DataTable();
            for (int i = 0; i < props.Count; i++)
            {
                PropertyDescriptor prop = props[i];
                table.Columns.Add(prop.Name, prop.PropertyType);
            }
            object[] values = new object[props.Count];
            foreach (T item in data)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = props[i].GetValue(item);
                }
                table.Rows.Add(values);
            }
            return table;
        }

        public static DataTable ToDataTable(Type dataType, IList data)
        {
            // Same as the generic overload, except the property set comes from a runtime Type.
            // Items are read with those descriptors, so each item is expected to be of dataType.
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(dataType);
            DataTable table = new DataTable();
            for (int i = 0; i < props.Count; i++)
            {
                PropertyDescriptor prop = props[i];
                table.Columns.Add(prop.Name, prop.PropertyType);
            }
            object[] values = new object[props.Count];
            foreach (object item in data)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = props[i].GetValue(item);
                }
                table.Rows.Add(values);
            }
            return table;
        }

        /// <summary>
        /// Each key in columns is a dotted path such as "A.B.C" read from every item, and its value
        /// is the column type. The first loop resolves property chains into propDictionary, keyed
        /// by path prefix. The second loop walks each item along those paths and falls back to
        /// ExtendableObject custom values where no property exists.
        /// </summary>
        public static DataTable ToDataTable(Type dataType, IList data, Dictionary<string, Type> columns)
        {
            DataTable table = new DataTable();
            // Maps each intermediate path prefix to the type found there. The "" entry lets a
            // single-segment column with no matching property fall back to the item's own custom
            // values at the final lookup.
            var customValuesProps = new Dictionary<string, Type>() { { "", dataType } };
            var propDictionary = new Dictionary<string, PropertyInfo>();
            foreach (var col in columns)
            {
                var colPath = col.Key.Split('.');
                // An empty first segment skips resolution entirely, but the column is still
                // created below.
                if (colPath.Length > 0 && !string.IsNullOrEmpty(colPath[0]))
                {
                    PropertyInfo prop = null;

                    var propPath = colPath[0];
                    if (propDictionary.ContainsKey(propPath))
                    {
                        prop = propDictionary[propPath];
                    }
                    else
                    {
                        // A top-level property is recorded in customValuesProps only when deeper
                        // segments follow, since its type is then needed to decide on custom-value
                        // lookup.
                        prop = dataType.GetProperty(colPath[0]);
                        if (prop != null)
                        {
                            propDictionary.Add(propPath, prop);
                            if (colPath.Length > 1)
                            {
                                customValuesProps.Add(propPath, prop.PropertyType);
                            }
                        }
                    }

                    // This is a multilevel accessor
                    for (int i = 1; i < colPath.Length - 1; i++)
                    {
                        // Handles middle segments, all but the first and last. Empty segments are
                        // skipped without extending propPath.
                        if (!string.IsNullOrEmpty(colPath[i]))
                        {
                            propPath = propPath + "." + colPath[i];
                            if (propDictionary.ContainsKey(propPath))
                            {
                                prop = propDictionary[propPath];
                            }
                            else
                            {
                                // Once a segment fails to resolve, the loop stops and deeper
                                // prefixes stay unregistered. The row pass then has to rely on
                                // custom values for them.
                                if (prop != null)
                                {
                                    prop = prop.PropertyType.GetProperty(colPath[i]);
                                }
                                if (prop == null)
                                {
                                    break;
                                }
                                propDictionary.Add(propPath, prop);
                                customValuesProps.Add(propPath, prop.PropertyType);
                            }
                        }
                    }

                    // This is a single-level accessor
                    if (colPath.Length > 1)
                    {
                        // The last segment is resolved against the previous property's type and
                        // stored under the full path. That key equals the column name whenever no
                        // segment was empty, which the lookup at the end of the row pass depends
                        // on.
                        var colName = colPath[colPath.Length - 1];
                        if (!string.IsNullOrEmpty(colName))
                        {
                            propPath = propPath + "." + colName;
                            if (propDictionary.ContainsKey(propPath))
                            {
                                prop = propDictionary[propPath];
                            }
                            else if(prop != null)
                            {
                                prop = prop.PropertyType.GetProperty(colName);
                                if (prop != null)
                                {
                                    propDictionary.Add(propPath, prop);
                                }
                            }
                        }
                    }
                }
                // Every requested column is added whether or not its path resolved. Unresolved
                // cells stay DBNull unless custom values fill them.
                table.Columns.Add(col.Key, col.Value);
            }

            foreach (var item in data)
            {
                var row = table.NewRow();

                // Caches objects reached per path prefix for this item only. For example, "C.Name"
                // and "C.Id" both reuse one read of C.
                var entityDict = new Dictionary<string, object>();

                foreach (DataColumn col in table.Columns)
                {
                    var obj = item;
                    var colPath = col.ColumnName.Split('.');

                    var objPath = colPath[0];
                    string prevPath = string.Empty;

                    // First
                    if (colPath.Length > 1)
                    { 
                        // The first segment is taken from the cache, from a reflected property, or
                        // from the item's custom values when dataType derives from
                        // ExtendableObject. Otherwise obj becomes null and the cell stays empty.
                        if (entityDict.ContainsKey(objPath))
                        {
                            obj = entityDict[objPath];
                        }
                        else if (propDictionary.ContainsKey(objPath))
                        {
                            obj = propDictionary[objPath].GetValue(obj, null);
                            entityDict.Add(objPath, obj);
                        }
                        else if (typeof(ExtendableObject).IsAssignableFrom(dataType))
                        {
                            var ce = (ExtendableObject)obj;
                            if (ce.CustomValues.ContainsKey(objPath))
                            {
                                obj = ce[objPath];
                            }
                            else
                            {
                                obj = null;
                            }
                            entityDict.Add(objPath, obj);
                        }
                        else
                        {
                            obj = null;
                        }
                    }

                    // In the middle
                    for (int i = 1; i < colPath.Length - 1; i++)
                    {
                        // A null link anywhere in the chain ends the walk and leaves the cell
                        // empty.
                        if (obj == null)
                        {
                            break;
                        }
                        prevPath = objPath;
                        objPath = objPath + "." + colPath[i];

                        if (entityDict.ContainsKey(objPath))
                        {
                            obj = entityDict[objPath];
                            if (obj == null)
                            {
                                break;
                            }
                            continue;
                        }

                        if (propDictionary.ContainsKey(objPath))
                        {
                            obj = propDictionary[objPath].GetValue(obj, null);
                            entityDict.Add(objPath, obj);
                        }
                        else if (customValuesProps.ContainsKey(prevPath))
                        {
                            if (typeof(ExtendableObject).IsAssignableFrom(customValuesProps[prevPath]))
                            {
                                var ce = (ExtendableObject)obj;
                                if (ce.CustomValues.ContainsKey(colPath[i]))
                                {
                                    obj = ce[colPath[i]];
                                    entityDict.Add(objPath, obj);
                                    continue;
                                }
                                else
                                {
                                    obj = null;
                                    entityDict.Add(objPath, obj);
                                    break;
                                }
                            }
                            else
                            {
                                obj = null;
                            }
                        }
                        else if (typeof(ExtendableObject).IsAssignableFrom(obj.GetType()))
                        {
                            obj = null;
                        }
                        else
                        {
                            obj = null;
                        }
                    }

                    // prevPath becomes the parent of the last segment for the final lookup. For
                    // "A.B.C" that is "A.B", and for "A.B" it is "A".
                    if (colPath.Length > 1)
                    {
                        prevPath = objPath;
                    }

                    if (obj != null)
                    {
                        // propDictionary is keyed by the full path, which here is the column name,
                        // so a resolved leaf property is read directly from the parent object.
                        if (propDictionary.ContainsKey(col.ColumnName))
                        {
                            row[col.ColumnName] = propDictionary[col.ColumnName].GetValue(obj, null);
                        }
                        else if (customValuesProps.ContainsKey(prevPath))
                        {
                            if (typeof(ExtendableObject).IsAssignableFrom(customValuesProps[prevPath]))
                            {
                                var innerKey = colPath[colPath.Length - 1];
                                var ce = (ExtendableObject)obj;
                                if (ce.CustomValues.ContainsKey(innerKey))
                                {
                                    row[col.ColumnName] = ce[innerKey];
                                    entityDict[col.ColumnName] = ce[innerKey];
                                }
                            }
                        }
                        else if (typeof(ExtendableObject).IsAssignableFrom(obj.GetType()))
                        {
                            var innerKey = colPath[colPath.Length - 1];
                            var ce = (ExtendableObject)obj;
                            if (ce.CustomValues.ContainsKey(innerKey))
                            {
                                row[col.ColumnName] = ce[innerKey];
                            }
                        }
                    }
                }
                // A row is added for every item, even when all of its cells stayed empty.
                table.Rows.Add(row);
            }

            return table;
        }

        /// <summary>
        /// Columns follow the order of the given names. Calling with only a list binds to the
        /// one-argument overload, so the all-properties branch runs only when null is passed
        /// explicitly.
        /// </summary>
        public static DataTable ToDataTable<T>(IList<T> data, params string[] propertyName)
		{
			PropertyDescriptorCollection props =
				TypeDescriptor.GetProperties(typeof(T));
			List<PropertyDescriptor> propList = new List<PropertyDescriptor>();
			DataTable table = new DataTable();

			if (propertyName != null)
			{
				for (int i = 0; i < propertyName.Length; i++)
				{
					// The descriptor is looked up by name, so each name must match a property of T
					// exactly.
					propList.Add(props[propertyName[i]]);
					table.Columns.Add(props[propertyName[i]].Name, props[propertyName[i]].PropertyType);
				}
			}
			else
			{
				for (int i = 0; i < props.Count; i++)
				{
					propList.Add(props[i]);
					table.Columns.Add(props[i].Name, props[i].PropertyType);
				}
			}

			object[] values = new object[propList.Count];

			foreach (T item in data)
			{
				for (int i = 0; i < values.Length; i++)
				{
					values[i] = propList[i].GetValue(item);
				}
				table.Rows.Add(values);
			}
			return table;
		}

		/// <summary>
		/// Each element's Clone() result gets its ChildrenMenu replaced by CloneChildrenMenu(), and
		/// the list order is kept.
		/// </summary>
		public static List<DocumentBodyBE> DeepDocumentBodyBECopy(List<DocumentBodyBE> listToCopy)
		{
			List<DocumentBodyBE> finalList = new List<DocumentBodyBE>();

			foreach (DocumentBodyBE dbe in listToCopy)
			{
				DocumentBodyBE newDBE = dbe.Clone();
				newDBE.ChildrenMenu = dbe.CloneChildrenMenu();

				finalList.Add(newDBE);
			}

			return finalList;
		}
	}
}
