using System;
using Gtk;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel;

namespace DalnoTo
{
	/// <summary>
	/// Signature for handlers told that a grid cell has received focus.
	/// </summary>
	public delegate void CellFocusReceivedHandler (object sender, CellFocusReceivedArgs args);
	
	/// <summary>
	/// Kind of value a grid column holds; the data model behind the grid is exposed through
	/// IListModel.
	/// </summary>
	public enum DataGridColumnType
	{
		Text,
		TextAutocomplete,
		Float
	}

	#region IListModel
	///<summary>
	/// Base Interface to model data for DataGridView.
	///</summary>
	public interface IListModel : System.Collections.IEnumerable {
		///<summary>
		///Occurs when list is changed.
		///</summary>
		event ListChangedEventHandler ListChanged;

		///<summary>
		///Items counter.
		///</summary>
		int Count { get; }

		///<summary>
		///Item access by index.
		///</summary>
		object this[int index] { get; set; }

		///<summary>
		///Item property access by index.
		///</summary>
		object this[int index, string property] { get; set; }

		///<summary>
		///Search by object.
		///</summary>
		///<param name="obj">Object.</param>
		int IndexOf(object obj);

		///<summary>
		///Gets a DataTable object.
		///</summary>
		///<param name="stringValues">If all row values must be conversed into string.</param>
		DataTable ToDataTable(bool stringValues);
	}
	#endregion
	#region IListModel
	///<summary>
	///IListModel&lt;T&gt;.
	///</summary>
	public interface IListModel<T> : IListModel, IEnumerable<T> {
		///<summary>
		///Generic item access by index.
		///</summary>
		new T this[int index] { get; set; }

		///<summary>
		///Generic item search by a lambda.
		///</summary>
		///<param name="match">Lambda expression to find a item.</param>
		int FindIndex(Predicate<T> match);
	}
	#endregion
}
