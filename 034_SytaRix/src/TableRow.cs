/*
 * Wraps a list manager so rows are read by index as row holders, and adds an object-typed manager
 * built from a source and member.
 */
using System;
using DalnoTo;

namespace SytaRix
{
	public class TableRow<T>
	{
		private readonly ListManager<T> manager;
		private Type rowType;
		
		//Propertys.
		public ListManager<T> Manager {
			get {return manager;}
		}
		
		public RowHolder<T> this[int index] {
			// Each read builds a new holder around the manager and the item at that index, so two
			// reads of one row give different holder objects.
			get { return new RowHolder<T>(manager, manager[index]); }
		}
		
		public Type RowType {
			get { return rowType; }
			set { rowType = value; }
		}
		
		public int Count {
			get {
				return manager.Count;
			}
		}
		
		/// <summary>
		/// Internal, so only code in this assembly can create one.
		/// </summary>
		internal TableRow (ListManager<T> manager)
		{
			this.manager = manager;
		}
	}

	public class TableComponentManager : ListManager<object>
	{
		public TableComponentManager(object source, string member) : base (source, member, true)
		{}
	}
}
