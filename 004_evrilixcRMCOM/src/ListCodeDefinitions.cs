using System;

namespace evrilix.cRM.COM
{
	public class ListCodeDefinitions : IDisposable
	{
		private System.Object listCodeDefinitions;
		private Finalizer finalizer;

		internal ListCodeDefinitions(System.Object listCodeDefinitions)
		{
			this.listCodeDefinitions = listCodeDefinitions;
			finalizer = new Finalizer(this.listCodeDefinitions);
			ObjectRefList.Instance.Add(this);
		}

		~ListCodeDefinitions()
		{
			this.Dispose();
		}

		public void Dispose()
		{
			if (finalizer != null) finalizer.Dispose();
		}
	}
}
