using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
	/// <summary>
	/// Extends the default property list of an extendable object with one descriptor per non-null
	/// custom value, computed once when this descriptor is built, so values added later are not
	/// listed by it.
	/// </summary>
	public class ExtendableObjectCustomTypeDescriptor : CustomTypeDescriptor
	{
		private List<PropertyDescriptor> customFields = new List<PropertyDescriptor>();

		public ExtendableObjectCustomTypeDescriptor(ICustomTypeDescriptor parent, object instance)
			: base(parent)
		{
			ExtendableObject xcustomObj = (ExtendableObject)instance;
			this.customFields.AddRange(
                    CustomFieldsGenerator.GenerateCustomFields(xcustomObj)
                                         .Select(f => new CustomFieldPropertyDescriptor(f))
                                         .Cast<PropertyDescriptor>());
		}

		public override PropertyDescriptorCollection GetProperties()
		{
            var propsOrigin = base.GetProperties().Cast<PropertyDescriptor>();
			var r = new PropertyDescriptorCollection(propsOrigin.Union(customFields).ToArray());
			return r;
		}

		public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
            var props = base.GetProperties(attributes).Cast<PropertyDescriptor>();
			// The attribute filter applies only to the declared properties; custom ones are always
			// appended, and Union drops any duplicates by equality.
			var r = new PropertyDescriptorCollection(props.Union(customFields).ToArray());
            return r;
		}
	}
}
