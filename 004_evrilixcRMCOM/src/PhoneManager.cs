using System;

namespace evrilix.cRM.COM
{
	public class PhoneManager : IDisposable
	{
		private System.Object phoneManager;
		private Finalizer finalizer;

		internal PhoneManager(System.Object phoneManager)
		{
			this.phoneManager = phoneManager;
			finalizer = new Finalizer(this.phoneManager);
			ObjectRefList.Instance.Add(this);
		}

		~PhoneManager()
		{
			this.Dispose();
		}

		public void Dispose()
		{
			if (finalizer != null) finalizer.Dispose();
		}
	}
}
