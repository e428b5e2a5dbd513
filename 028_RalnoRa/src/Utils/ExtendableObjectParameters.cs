/*
 * Plain holder describing one extra field for an extendable-object cell. Path, TableName,
 * FieldName and FieldType start null. The attribute constructor sets all four but leaves
 * FormatType at its enum default until something assigns it.
 */
namespace RalnoRa.Utils {

    public class ExtendableObjectParameters {

		#region Properties

		private string _path = null;
		private string _tableName = null;
		private string _fieldName = null;
		private System.Type _fieldType = null;

		#endregion

		#region Getters/Setters

		/// <summary>How the field's text is shown in the grid (plain, e-mail, web address).</summary>
		public ExtraFieldFormatType FormatType { get; set; }

		public string Path
		{
			get
			{
				return _path;
			}
			set
			{
				_path = value;
			}
		}

		public string TableName
		{
			get
			{
				return _tableName;
			}
			set
			{
				_tableName = value;
			}
		}

		public string FieldName
		{
			get
			{
				return _fieldName;
			}
			set
			{
				_fieldName = value;
			}
		}

		public System.Type FieldType
		{
			get
			{
				return _fieldType;
			}
			set
			{
				_fieldType = value;
			}
		}

		#endregion

	}
}
