using System;

namespace evrilix.cRM.COM
{
	public class DialogForm : IDisposable
	{
		private System.Object dialogForm;
		private Finalizer finalizer;

		internal DialogForm(System.Object dialogForm)
		{
			this.dialogForm = dialogForm;
			finalizer = new Finalizer(this.dialogForm);
			ObjectRefList.Instance.Add(this);
		}

		~DialogForm()
		{
			this.Dispose();
		}

		public void Dispose()
		{
			if (finalizer != null) finalizer.Dispose();
		}
	}
}
