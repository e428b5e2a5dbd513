/*
 * Exposes a ListManager's items by index: each indexer read builds a new RowHolder pairing the
 * manager with that item, and Count reads the manager's count directly.
 */
using System;

namespace XRest {
	public class TableRow<T> {
		private readonly ListManager<T> manager;
		/// <summary>
		/// Stays null until the RowType setter assigns it.
		/// </summary>
		private System.Type rowType;
		
		public ListManager<T> Manager {
			get { return manager; }
		}
		
		public RowHolder<T> this[int index] {
			get { return new RowHolder<T>(manager, manager[index]); }
		}
		
		public System.Type RowType {
			get { return rowType; }
			set { rowType = value; }
		}
		
		public int Count {
			get { return manager.Count; }
		}
		
		internal TableRow(ListManager<T> manager){
			this.manager = manager;
		}
	}
}
