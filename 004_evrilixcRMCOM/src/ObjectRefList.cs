using System;
using System.Collections.Generic;

namespace evrilix.cRM.COM
{
	/// <summary>
	/// The wrappers handed out (views, forms, lists), held weakly so that they can still be
	/// collected, and disposed together when the application wrapper is disposed.
	/// </summary>
	internal class ObjectRefList
	{
		private static readonly ObjectRefList instance = new ObjectRefList();
		private readonly List<WeakReference> references = new List<WeakReference>();

		public static ObjectRefList Instance
		{
			get { return instance; }
		}

		public void Add(IDisposable wrapper)
		{
			lock (references)
			{
				references.RemoveAll(r => !r.IsAlive);
				references.Add(new WeakReference(wrapper));
			}
		}

		public void DisposeAll()
		{
			List<WeakReference> disposed;
			lock (references)
			{
				disposed = new List<WeakReference>(references);
				references.Clear();
			}
			foreach (WeakReference reference in disposed)
			{
				IDisposable wrapper = reference.Target as IDisposable;
				if (wrapper != null) wrapper.Dispose();
			}
		}
	}
}
