using System;

namespace evrilix.cRM.COM
{
	public class RecordSet : IDisposable
	{
		private System.Object recordSet;
		private Finalizer finalizer;

		internal RecordSet(System.Object recordSet)
		{
			this.recordSet = recordSet;
			finalizer = new Finalizer(this.recordSet);
			ObjectRefList.Instance.Add(this);
		}

		~RecordSet()
		{
			this.Dispose();
		}

		public void Dispose()
		{
			if (finalizer != null) finalizer.Dispose();
		}
	}
}
