using System;

namespace evrilix.cRM.COM
{
	public class ListContainers : IDisposable
	{
		private System.Object listContainers;
		private Finalizer finalizer;

		internal ListContainers(System.Object listContainers)
		{
			this.listContainers = listContainers;
			finalizer = new Finalizer(this.listContainers);
			ObjectRefList.Instance.Add(this);
		}

		~ListContainers()
		{
			this.Dispose();
		}

		public void Dispose()
		{
			if (finalizer != null) finalizer.Dispose();
		}
	}
}
