/*
 * Holds one row of extra field values as a dictionary from column name to value, keeping Id both
 * as a property and as the Id entry. TryParse builds a registry from parallel column and data
 * arrays, and ConvertToObjectArray flattens the values back into an array. Clone copies the
 * registry and gives the copy its own dictionary.
 */
using System;
using RalnoRa.Utils;
using System.Collections.Generic;
using System.Linq;


namespace RalnoRa.Entities
{
	[ClassTranslation(31866)]
	public class ExtraFieldsRegistry
	{
		#region Fields

		private int _id;
		private string _fieldName;
		private Dictionary<string, object> _values;
		#endregion

		private bool _isXDfree = false;
		#region Constructors

		public ExtraFieldsRegistry()
		{
		}

		#endregion


		#region Properties

		/// <summary>
		/// Id
		/// </summary>
		public int Id
		{
			get { return _id; }
			set
			{
				_id = value;
			}
		}

		/// <summary>
		/// FieldName
		/// </summary>
		public string FieldName
		{
			get { return _fieldName; }
			set
			{
				_fieldName = value;
			}
		}

		/// <summary>
		/// Dictionary of ColumnName => value
		/// </summary>
		public Dictionary<string, object> Values
		{
			get { return _values; }
			set
			{
				_values = value;
			}
		}

		/// <summary>
		/// Is Xdfree
		/// </summary>
		public bool IsXDfree
		{
			get { return _isXDfree; }
			set { _isXDfree = value; }
		}

		#endregion


		#region Methods

		/// <summary>
		/// Copies the values in the order the dictionary enumerates them; throws if Values was
		/// never set.
		/// </summary>
		public object[] ConvertToObjectArray()
		{
			int fieldsCount = _values.Count();
			object[] result = new object[fieldsCount];

			for (int i = 0; i < fieldsCount; i++)
			{
				KeyValuePair<string, object> value = _values.ElementAt(i);
				result[i] = value.Value;

			}
			return result;
		}

		/// <summary>
		/// data[0] must be a boxed int and becomes both Id and the Id entry; columns[0] is ignored,
		/// and each later data[i] is stored under columns[i]. For columns {Id, Name, Qty} and data
		/// {5, A, 3}, Values becomes Id=5, Name=A, Qty=3. A non-int first value, a missing column
		/// name, a repeated name or a later column called Id throws, and registry comes back null.
		/// </summary>
		public static void TryParse(string[] columns, object[] data, out ExtraFieldsRegistry registry)
		{
			try
			{
                ExtraFieldsRegistry efr = new ExtraFieldsRegistry { Id = (int)data[0], Values = new Dictionary<string, object> { { "Id", (int)data[0] } } };
                
                int length = data.Count();
                for (int i = 1; i < length; i++)
                {
                    efr.Values.Add(columns[i], data[i]);
                }
                registry = efr;
			}
			catch (Exception erro)
			{
				Console.WriteLine(erro);
				registry = null;
			}
		}


		/// <summary>
		/// Returns a copy of the ExtraFieldsRegistry object
		/// </summary>
		/// <returns></returns>
		public ExtraFieldsRegistry Clone()
		{
			// The new dictionary uses the same comparer, so key lookups behave alike; the value
			// objects themselves are shared with the original.
			ExtraFieldsRegistry cloneObject = (ExtraFieldsRegistry)this.MemberwiseClone();
			Dictionary<string, object> newEfr = new Dictionary<string, object>(Values.Count, Values.Comparer);
			foreach (var value in Values)
			{
				newEfr.Add(value.Key, value.Value);
			}
			cloneObject.Values = newEfr;
			return cloneObject;
		}
		#endregion
	}
}
