using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace XRest
{
    /// <summary>
    /// Typed list view. Each table row mirrors the item at the same index in _list. Each column
    /// spec reads "Header,PropertyName": the part before the first comma is the header and the part
    /// after it is the property, so a header containing a comma shifts the property name.
    /// </summary>
    public class XDctrListView<T> : XDctrListView
    {
        /// <summary>
        /// Occurs when trigger change event.
        /// </summary>
        private ListViewObjectChangeEventHandler objectChange;
        private ListViewObjectEventHandler rowActivate;

        public event ListViewObjectChangeEventHandler ObjectChange
        {
            add { objectChange += value; }
            remove { objectChange -= value; }
        }

        public event ListViewObjectEventHandler RowActivate
        {
            add { rowActivate += value; }
            remove { rowActivate -= value; }
        }
        /// <summary>
        /// The columns names.
        /// </summary>
        private string[] _columns;

        /// <summary>
        /// The actual list.
        /// </summary>
        private List<T> _list;

        /// <summary>
        /// The object's properties
        /// </summary>
        private PropertyDescriptorCollection _props;

        /// <summary>
        /// Gets or sets the object list.
        /// </summary>
        /// <value>
        /// The object list.
        /// </value>
        public List<T> ObjectList
        {
            get { return _list; }
            set { _list = value; }
        }

        /// <summary>
        /// The list is held, not copied, so cell edits write straight into the caller's objects.
        /// Column indices line up with the columns array only when every named property exists on
        /// T, because ToDataTable drops unknown ones.
        /// </summary>
        public XDctrListView(List<T> docList, string[] columns)
            : base(ToDataTable(docList, columns))
        {
            _list = docList;
            _columns = columns;
            _props = TypeDescriptor.GetProperties(typeof(T));

            RowChange += new RowChangeHandler(OnRowChangeEvent);
            RowActivated += new RowActivateHandler(HandleRowActivated);
        }

        protected void HandleRowActivated(int line, Gtk.TreeViewColumn column)
        {
            if (rowActivate != null)
            {
                // line indexes _list directly. This holds because ToDataTable adds one row per
                // item, in list order.
                rowActivate(line, _list[line]);
            }
        }

        /// <summary>
        /// occures when cell's data is changed
        /// </summary>
        /// <param name="line"></param>
        /// <param name="column"></param>
        /// <param name="value"></param>
        protected void OnRowChangeEvent(int line, int column, Object value)
        {
            // The property name is trimmed, as in ToDataTable, so a space after the comma is
            // ignored.
            String colName = _columns[column].Split(',')[1].Trim();
            // Edits to read-only properties are dropped without raising ObjectChange.
            if (!_props[colName].IsReadOnly)
            {
                // Convert.ChangeType throws for text it cannot parse. Nullable target types are
                // converted through their underlying type.
                Type targetType = Nullable.GetUnderlyingType(_props[colName].PropertyType) ?? _props[colName].PropertyType;
                _props[colName].SetValue(_list[line], Convert.ChangeType(value, targetType));
                if (objectChange != null)
                {
                    objectChange(line, colName, _list[line]);
                }
            }
        }

        /// <summary>
        /// Converts a list to a datatable.
        /// </summary>
        /// <typeparam name="S">the list type.</typeparam>
        /// <param name="data">The list to convert.</param>
        /// <param name="colums">The list of columns from the data table.</param>
        /// <returns></returns>
        public static DataTable ToDataTable<S>(IList<S> data, string[] colums)
        {
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(typeof(S));

            List<PropertyDescriptor> lProps = new List<PropertyDescriptor>();
            DataTable table = new DataTable();
            String colName, propName;
            PropertyDescriptor pd;

            for (int i = 0; i < colums.Length; i++)
            {
                colName = colums[i].Split(',')[0];
                propName = colums[i].Split(',')[1].Trim();
                pd = props[propName];
                if (pd != null)
                {
                    // A property not found on S adds no column, so later table columns shift left
                    // against the spec array.
                    table.Columns.Add(colName, pd.PropertyType);
                    lProps.Add(pd);
                }
            }

            //add the LineSensitive column on the last position
            pd = props["LineSensitive"];
            // An optional LineSensitive property always goes last, typed as Boolean whatever its
            // declared type.
            if (pd != null)
            {
                table.Columns.Add("LineSensitive", typeof(Boolean));
                lProps.Add(pd);
            }

            // One buffer serves every row because Rows.Add copies the values. A null list yields a
            // table with columns and no rows.
            object[] values = new object[table.Columns.Count];
            if (data != null)
            {
                foreach (S item in data)
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        values[i] = lProps[i].GetValue(item);
                    }
                    table.Rows.Add(values);
                }
            }

            return table;
        }
        /// <summary>
        /// Converts an object to an array.
        /// </summary>
        /// <param name="data">The object to convert.</param>
        /// <param name="colums">The columns names.</param>
        /// <returns>the object's values in column order.</returns>
        public object[] ToDataRow(T data, string[] colums)
        {
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(typeof(T));
            PropertyDescriptor pd;
            string propName;
            // Unlike ToDataTable, a missing property keeps its slot as null, and no LineSensitive
            // value is added.
            object[] values = new object[colums.Length];
            for (int i = 0; i < colums.Length; i++)
            {
                propName = colums[i].Split(',')[1].Trim();
                pd = props[propName];
                if (pd != null)
                {
                    values[i] = pd.GetValue(data);
                }
            }

            return values;
        }

        public void UpdateRow(int line, T doc)
        {
            _list[line] = doc;
            base.UpdateRow(line, ToDataRow(doc, _columns));
        }

        public void ModifyList(List<T> docList)
        {
            // Replaces the held list and rebuilds the whole table from it.
            _list = docList;
            ModifyDataTable(ToDataTable(docList, _columns));
        }

        /// <summary>
        /// Writes the value without type conversion or the read-only check of OnRowChangeEvent, and
        /// raises no ObjectChange.
        /// </summary>
        public override void SetValue(int line, int column, object value)
        {
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(typeof(T));
            PropertyDescriptor pd;

            String propName = _columns[column].Split(',')[1].Trim();

            pd = props[propName];
            if (pd != null)
            {
                pd.SetValue(_list[line], value);
            }
            OnSetValue(line, column, value);
        }

        #region Delegates

        public delegate void ListViewObjectChangeEventHandler(int line, string propName, T obj);

        public delegate void ListViewObjectEventHandler(int line, T obj);
        #endregion
    }    
}
