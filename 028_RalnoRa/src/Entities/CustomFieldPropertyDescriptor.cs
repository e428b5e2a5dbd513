/*
 * Exposes one entry of an extendable object's custom value dictionary as a component-model
 * property, so binding and grids can read and write it like a declared property; values go through
 * the object's string indexer keyed by the field's name.
 */
using System;
using System.ComponentModel;

namespace RalnoRa.Entities
{
	internal class CustomFieldPropertyDescriptor : PropertyDescriptor
	{
		public CustomField CustomField
		{
			get;
			private set;
		}

		public CustomFieldPropertyDescriptor(CustomField customField)
			: base(customField.Name, new Attribute[] { })
		{
			this.CustomField = customField;
		}

		public CustomFieldPropertyDescriptor(CustomField customField, Attribute[] fieldAttributes)
			: base(customField.Name, fieldAttributes)
		{
			this.CustomField = customField;
		}

		public override bool CanResetValue(object component)
		{
			return false;
		}

		public override Type ComponentType
		{
			get { return typeof(ExtendableObject); }
		}

		public override object GetValue(object component)
		{
			if (component == null)
			{
				return null;
			}
			ExtendableObject eObj = (ExtendableObject)component;
			// A missing or null entry yields the type's default for value types, e.g. an Int32
			// field with no stored value reads as 0, while reference types read as null.
			var r = (eObj[this.CustomField.Name]) ?? ((this.CustomField.DataType.IsValueType) ? Activator.CreateInstance(this.CustomField.DataType) : null);
			return r;
		}

		public override bool IsReadOnly
		{
			get { return false; }
		}

		public override Type PropertyType
		{
			get { return this.CustomField.DataType; }
		}

		public override void ResetValue(object component)
		{
		}

		public override void SetValue(object component, object value)
		{
			ExtendableObject xco=(ExtendableObject)component;
			xco[this.CustomField.Name] = value;
		}

		public override bool ShouldSerializeValue(object component)
		{
			return false;
		}
	}
}
