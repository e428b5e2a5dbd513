using System;

namespace evrilix.cRM.COM
{
	public class ListWebElements : IDisposable
	{
		private System.Object listWebElements;
		private Finalizer finalizer;

		internal ListWebElements(System.Object listWebElements)
		{
			this.listWebElements = listWebElements;
			finalizer = new Finalizer(this.listWebElements);
			ObjectRefList.Instance.Add(this);
		}

		~ListWebElements()
		{
			this.Dispose();
		}

		public void Dispose()
		{
			if (finalizer != null) finalizer.Dispose();
		}
	}
}
