using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace DalnoTo
{
	/// <summary>
	/// Binds a list of objects to a table: each public property of the item type that is no
	/// indexer is a column (in the order the type lists them), each item a row. Values written through a row go to the
	/// object and are announced by ContentChanged, so the table redraws that row.
	/// </summary>
	public class ListManager<T>
	{
		private readonly IList list;
		private readonly ColumnCollection columns;
		private readonly TableRow<T> rows;

		public event ListChangedEventHandler ContentChanged;

		/// <summary>
		/// source is the list, or the object whose property named member is the list. With
		/// itemTypeFromSource the columns come from the type the list holds, else from T.
		/// </summary>
		public ListManager(object source, string member, bool itemTypeFromSource)
		{
			if (!string.IsNullOrEmpty(member))
				source = source.GetType().GetProperty(member).GetValue(source, null);
			list = (IList)source;

			Type itemType = typeof(T);
			if (itemTypeFromSource)
				itemType = ItemTypeOf(list);
			columns = new ColumnCollection(this, itemType);
			rows = new TableRow<T>(this);
		}

		public int Count
		{
			get { return list.Count; }
		}

		public T this[int index]
		{
			get { return (T)list[index]; }
		}

		public TableRow<T> Rows
		{
			get { return rows; }
		}

		public ColumnCollection Columns
		{
			get { return columns; }
		}

		private static Type ItemTypeOf(IList list)
		{
			foreach (Type listInterface in list.GetType().GetInterfaces())
			{
				if (listInterface.IsGenericType && listInterface.GetGenericTypeDefinition() == typeof(IList<>)
					&& listInterface.GetGenericArguments()[0] != typeof(object))
					return listInterface.GetGenericArguments()[0];
			}
			return list.Count > 0 && list[0] != null ? list[0].GetType() : typeof(object);
		}

		private void OnItemChanged(object row)
		{
			if (ContentChanged != null)
				ContentChanged(this, new ListChangedEventArgs(ListChangedType.ItemChanged, list.IndexOf(row)));
		}

		/// <summary>
		/// The columns of a ListManager: the item type's properties (indexers are none), by index or by name.
		/// </summary>
		public class ColumnCollection
		{
			private readonly ListManager<T> manager;
			private readonly PropertyInfo[] properties;
			private readonly List<ColumnHolder> holders = new List<ColumnHolder>();
			private readonly Dictionary<string, ColumnHolder> byName = new Dictionary<string, ColumnHolder>();

			internal ColumnCollection(ListManager<T> manager, Type itemType)
			{
				this.manager = manager;
				properties = Array.FindAll(itemType.GetProperties(), p => p.GetIndexParameters().Length == 0);
				for (int i = 0; i < properties.Length; i++)
				{
					ColumnHolder holder = new ColumnHolder();
					holder.index = i;
					holder.name = properties[i].Name;
					holder.type = properties[i].PropertyType;
					holder.caption = properties[i].Name;
					holders.Add(holder);
					byName[holder.name] = holder;
				}
			}

			public int Count
			{
				get { return holders.Count; }
			}

			public ColumnHolder this[int index]
			{
				get { return holders[index]; }
			}

			public ColumnHolder this[string name]
			{
				get { return byName[name]; }
			}

			/// <summary>
			/// The value of one column of a row's object.
			/// </summary>
			public object DevolveLinha(object row, int index)
			{
				return properties[index].GetValue(row, null);
			}

			/// <summary>
			/// Writes one column of a row's object and announces the changed row.
			/// </summary>
			public void AddValueLinha(object row, int index, object value)
			{
				properties[index].SetValue(row, value, null);
				manager.OnItemChanged(row);
			}

			/// <summary>
			/// The values of every column of a row's object.
			/// </summary>
			public object[] DevolveTodasAsLInhas(object row)
			{
				object[] values = new object[properties.Length];
				for (int i = 0; i < properties.Length; i++)
					values[i] = properties[i].GetValue(row, null);
				return values;
			}
		}
	}
}
