using System.Collections.Generic;

namespace DalnoTo
{
	/// <summary>
	/// One row of a ListManager, caching the cell values read from its object by column index.
	/// </summary>
	public class RowHolder<T>
	{
		private readonly ListManager<T> manager;
		private readonly T rowObject;
		
		/// <summary>
		/// itemValues é um Dicionário com os valores de cada linha
		/// O inteiro representa o index dator, o object é o value do dator
		/// Valera principalmente quando é dado um novo dator à Linha
		/// </summary>
		private readonly Dictionary<int, object> values = new Dictionary<int, object>();

		// Constructor
		internal RowHolder(ListManager<T> manager, T rowObject)
		{
			this.manager = manager;
			this.rowObject = rowObject;
		}

		// Get the manager of the row
		public ListManager<T> Manager
		{
			get { return manager; }
		}

		// Devolve o value de uma linha pelo index
		// index -> index da hierarquia de Dator (name, endereco, telefone)
		// value -> value que conterá
		public object this[int index] {
			get
			{

				// A cell is read from the manager only on first access; later reads return the
				// cached value even if the object changed elsewhere.
				if (!values.ContainsKey(index)) {
					values[index] = manager.Columns.DevolveLinha(rowObject, index);
				}
				
				return values[index];
			}
			set
			{
				// The cache and the underlying object are written together so later reads agree
				// with the object.
				values[index] = value;
				manager.Columns.AddValueLinha(rowObject, index, value);
			}
		}

		// Devolve o value de uma linha pelo nome
		// index -> index da hierarquia de Dator (name, endereco, telefone)
		// value -> value que conterá
		public object this[string name] {
			// Resolves the name to its column index so name and index access share one cache.
			get {
				// Get the index in the position where the name is
				int index = manager.Columns[name].index;

				// Verify if there is no dator, to create one
				if (!values.ContainsKey(index)) {
					
					values[index] = this.manager.Columns.DevolveLinha(rowObject, index);
					
				}
				
				return values[index];
			}
			set {
				// Get the index in the position where the name is
				int index = manager.Columns[name].index;
				this.values[index] = value;
				this.manager.Columns.AddValueLinha(rowObject, index, value);
			}
		}

		// Get the Value of the Item
		public T Value
		{
			get { return rowObject; }
		}


		// Converte as o número de Datores que existe dentro do item numa array de objects
		public object[] ToArray()
		{
			// Reads every column fresh from the object, bypassing the cache.
			return manager.Columns.DevolveTodasAsLInhas (this.rowObject);
		}
	}
}
