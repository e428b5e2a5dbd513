/*
 * Base for entities that carry extra named values beside their declared properties, kept in a
 * case-insensitive dictionary created on first use and serialized to JSON; the attached
 * description provider turns those entries into extra properties for binding.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

using Newtonsoft.Json;
using RalnoRa.Utils;
using System.Linq;

namespace RalnoRa.Entities
{
	[TypeDescriptionProvider(typeof(ExtendableObjectTypeDescriptionProvider))]
	public abstract partial class ExtendableObject
	{
		/// <summary>
		/// Prefix of keys holding item attribute values, followed by the attribute id.
		/// </summary>
		public const string ATTRIBUTE_PREFIX = "AttributeId_";

		private Dictionary<string, object> _values;
		/// <summary>
		/// Dictionary of custom values
		/// </summary>
		[JsonProperty, Browsable(false)]
		public Dictionary<string, object> CustomValues
		{
			get
			{
				if (_values == null)
				{
					_values = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
				}
				return _values;
			}
			set
			{
				// A replacing dictionary keeps its own key comparer, so lookups stay
				// case-insensitive only if it was built that way.
				_values = value;
			}
		}

		[Browsable(false)]
		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public object this[string fieldName]
		{
			get
			{
				object val = null;

				if (_values == null)
				{
					_values = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
				}

                // A missing key leaves val null rather than throwing.
                _values.TryGetValue(fieldName, out val);
				
				return val;
			}
			set
			{
				if (_values == null)
				{
					_values = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
				}

				if (!_values.ContainsKey(fieldName))
				{
					_values.Add(fieldName, value);
				}
				else
				{
					_values[fieldName] = value;
				}
			}
		}

		/// <summary>
		/// Sets to zero all custom value ids
		/// </summary>
		public void ClearCustomValuesIds()
		{
			if(this._values!=null && this._values.Count>0)
			{
				for(int i=0;i<this._values.Keys.Count;i++)
				{
                    string s = this._values.Keys.ElementAt(i);
					// Matches keys such as "Orders.Id", whose values become a boxed Int32 0.
					if(!String.IsNullOrEmpty(s) && s.EndsWith(".Id"))
					{
						this._values[s]=0;
					}
				}
			}

		}
	}
}
