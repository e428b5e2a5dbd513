using System;
using System.Runtime.InteropServices;

namespace evrilix.cRM.COM
{
	/// <summary>
	/// Releases the automation object of one wrapper, once: the host program can only close when
	/// every reference handed out to plug-ins is released.
	/// </summary>
	internal class Finalizer : IDisposable
	{
		private System.Object comObject;

		internal Finalizer(System.Object comObject)
		{
			this.comObject = comObject;
		}

		public void Dispose()
		{
			System.Object released = comObject;
			comObject = null;
			if (released != null && Marshal.IsComObject(released))
				Marshal.ReleaseComObject(released);
		}
	}
}
