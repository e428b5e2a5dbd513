using System;

namespace evrilix.cRM.COM
{
	public class ListRelations : IDisposable
	{
		private System.Object listRelations;
		private Finalizer finalizer;

		internal ListRelations(System.Object listRelations)
		{
			this.listRelations = listRelations;
			finalizer = new Finalizer(this.listRelations);
			ObjectRefList.Instance.Add(this);
		}

		~ListRelations()
		{
			this.Dispose();
		}

		public void Dispose()
		{
			if (finalizer != null) finalizer.Dispose();
		}
	}
}
