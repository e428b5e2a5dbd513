/*
 * A TypeConverter for enums that shows and accepts the display names from
 * EnumDisplayNameAttribute, falling back to member names.
 */
namespace RalnoRa.Utils
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;
	using System.Linq;

	public class EnumTypeConverter : EnumConverter
	{
		IEnumerable<EnumMapper> _mappings;

		public EnumTypeConverter(Type enumType)
			: base(enumType)
		{
			try
			{
				// Select is deferred, so GetDisplayName runs again on every ConvertFrom lookup.
				// The catch covers Enum.GetValues, which throws for a non-enum type.
				_mappings = Enum.GetValues(enumType).Cast<object>().Select(enumValue => new EnumMapper(enumValue, GetDisplayName(enumValue)));
			}
			catch
			{ }
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value != null)
			{
				Type t = value.GetType();

				if (t.IsEnum)
					return GetDisplayName(value);
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
			{
				// The match ignores case under the given culture and takes the first mapping
				// found. Text with no match goes to the base converter.
				EnumMapper mapping = _mappings.FirstOrDefault(m => string.Compare(m.Description, (string)value, true, culture) == 0);
				if (mapping != null)
				{
					return mapping.Enum;
				}
			}

			return base.ConvertFrom(context, culture, value);
		}

		/// <summary>
		/// The attribute's text wins; a value without the attribute returns its member name, such
		/// as Red. Any exception gives an empty string.
		/// </summary>
		public string GetDisplayName(object enumValue)
		{
			try
			{
				EnumDisplayNameAttribute attribute = EnumExtensions.GetMemberAttribute<EnumDisplayNameAttribute>(EnumType, enumValue);
				if (attribute != null)
				{
					return attribute.DisplayName;
				}

				return Enum.GetName(EnumType, enumValue);
			}
			catch
			{
				return string.Empty;
			}
		}
		/// <summary>
		/// Returns display strings rather than enum values, in the base converter's order.
		/// </summary>
		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			StandardValuesCollection values = base.GetStandardValues(context);

			List<string> names = new List<string>();
			foreach (var value in values)
			{
				names.Add(GetDisplayName(value));
			}
			
			return new StandardValuesCollection(names);
			
		}
		
	}

	public class EnumMapper
	{
		public EnumMapper(object enumValue, string enumDescription)
		{
			Enum = enumValue;
			Description = enumDescription;
		}

		public object Enum { get; private set; }
		public string Description { get; private set; }
	}
}
