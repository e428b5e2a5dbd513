using System;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Sends its settings through the base constructor rather than overriding Parameters.
    /// </summary>
    public class SensitiveDataCellTemplateAttribute : CellTemplateAttribute
    {
        public SensitiveDataCellTemplateAttribute(Type dataType = null, string property = null, bool ignoreAsSensitive = false) :
            base(new SensitiveDataParameters(dataType, property, ignoreAsSensitive)) {
		}

        /// <summary>keyProperty names the property of the row that holds the key of the dataType object.</summary>
        public SensitiveDataCellTemplateAttribute(Type dataType, string property, string keyProperty) : this(dataType, property)
        {
            KeyProperty = keyProperty;
        }

        public string KeyProperty { get; }

		#region Getters / Setters

		/// <summary>
		/// Returns an empty string, not null, so the template key is empty rather than absent.
		/// </summary>
		public override string DataTemplate
		{
			get
			{
				return "";
			}
		}

		#endregion
    }
}
