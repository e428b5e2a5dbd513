/*
 * Column attribute for the cell_extendableObject_customValue template. It carries the path, table,
 * field name and field type of one extra field in an ExtendableObjectParameters object, and its
 * alignment follows the field type.
 */
using System;

namespace RalnoRa.Utils
{
	public class ExtendableObjectCellTemplateAttribute : CellTemplateAttribute
	{
		#region Properties

		private const string _dataTemplate = "cell_extendableObject_customValue";
		private ExtendableObjectParameters _parameters = new ExtendableObjectParameters();
		private ColumnHorizontalContentAlignment _contentAlignment = ColumnHorizontalContentAlignment.Left;

		#endregion

		#region Constructors

		public ExtendableObjectCellTemplateAttribute(string path, string tableName, string fieldName, Type fieldType, Type classType)
		{
			_parameters.Path = path;
			_parameters.TableName = tableName;
			_parameters.FieldName = fieldName;
			_parameters.FieldType = fieldType;

			// fieldType must not be null. Value types such as int or decimal align right, and
			// reference types such as string stay left.
			if (fieldType.IsValueType) _contentAlignment = ColumnHorizontalContentAlignment.Right;
		}

		#endregion

		#region Getters / Setters

		public override string DataTemplate
		{
			get
			{
				return _dataTemplate;
			}
		}

		public override object Parameters
		{
			get
			{
				return _parameters;
			}
		}

		public override ColumnHorizontalContentAlignment HorizontalContentAlignment
		{
			get
			{
				return _contentAlignment;
			}
		}

		#endregion
	}
}
