/*
 * Non-generic and generic list contracts with change notification, access by position or by
 * position plus property name, searching and export to a DataTable. The generic form narrows the
 * positional indexer to T and adds predicate search.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace AlriMex {

	public interface IListModel : IEnumerable
	{
		event ListChangedEventHandler ListChanged;

		int Count { get; }

		object this[int index] { get; set; }
		object this[int index, string property] { get; set; }
		int IndexOf(object obj);

		DataTable ToDataTable(bool stringValues);
	}

	public interface IListModel<T> : IListModel, IEnumerable<T>
	{
		new T this[int index] { get; set; }
		int FindIndex(Predicate<T> match);
	}
}
