/*
 * Contracts for an indexed list model that raises ListChanged, reads or writes items by index or
 * by index and property name, and exports to a DataTable; the generic form adds typed indexing and
 * predicate search.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace DiscoCardVerification
{
    public interface IListModel<T> : IListModel, IEnumerable<T>
    {
        new T this[int index] { get; set; }

        int FindIndex(Predicate<T> match);
    }

    public interface IListModel : IEnumerable
    {
        event ListChangedEventHandler ListChanged;

        int Count { get; }
        object this[int index] { get; set; }
        object this[int index, string property] { get; set; }
        int IndexOf(object obj);
        DataTable ToDataTable(bool stringValues);
    }
}
