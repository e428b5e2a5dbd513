/*
 * Carries a property name in an ObjectDisplayPropertyParameters object and reports no data
 * template. Parameters stays null when the name is null or empty.
 */
using System;

namespace RalnoRa.Utils
{
    public class ObjectDisplayPropertyCellTemplateAttribute : CellTemplateAttribute
    {
		#region Constructors

		public ObjectDisplayPropertyCellTemplateAttribute(string propName)
		{
			if (!String.IsNullOrEmpty(propName)) _parameters = new ObjectDisplayPropertyParameters(propName);
		}

		#endregion

		#region Properties

		private ObjectDisplayPropertyParameters _parameters;

		#endregion

		#region Getters / Setters

		public override string DataTemplate
		{
			get
			{
				return null;
			}
		}

		public override object Parameters
		{
			get
			{
				return _parameters;
			}
		}

		#endregion

    }
}
