using System;
using System.Collections.ObjectModel;
using RalnoRa.Entities;

namespace RalnoRa.Framework
{
	/// <summary>
	/// Import of one model type from a tabular source, using a config and a column mapping.
	/// </summary>
	public interface ISwiftImport
	{
		Type ModelType { get; }

		PresenterBase Presenter { get; }

		SwiftImportConfig Config { get; set; }

		SwiftImportDataSource Source { get; set; }

		/// <summary>
		/// Validates the info.
		/// </summary>
		/// <param name="entity">Entity.</param>
		FunctionResponse Validate (object entity, params object[] args);
		
		/// <summary>
		/// Gets the fields.
		/// </summary>
		/// <returns>The fields.</returns>
		System.Collections.Generic.List<ImportDataField> GetFields ();
		
		/// <summary>
		/// Gets the columns.
		/// </summary>
		/// <returns>The columns.</returns>
		ObservableCollection<Column> GetColumns ();
		
		/// <summary>
		/// Parse the specified row and isNew.
		/// </summary>
		/// <returns>The entity.</returns>
		/// <param name="tableRow">Row.</param>
		/// <param name="isNew">If set to <c>true</c> is new.</param>
		object Parse (System.Data.DataRow tableRow, out bool isNew);
	}
}
