using System;
using System.Collections;

namespace evrilix.cRM.COM
{
	public class ListAddressInfos: IEnumerable, IDisposable
	{
		private System.Object listAddressInfos;
		private Finalizer finalizer;

		internal ListAddressInfos(System.Object listAddressInfos)
		{
			this.listAddressInfos = listAddressInfos;
			finalizer = new Finalizer(this.listAddressInfos);
			ObjectRefList.Instance.Add(this);

			#if TRACE
				System.Diagnostics.Trace.WriteLine(">>>>>>>>>>> Creating ListAddressInfos!");
			#endif
		}

		~ListAddressInfos()
		{
			this.Dispose();
		}

		public void Dispose()
		{
			#if TRACE
				System.Diagnostics.Trace.WriteLine(">>>>>>>>>>> Disposing (by Dispose) ListAddressInfos!");
			#endif
			if (finalizer != null) finalizer.Dispose();
		}

		public bool IsNull()
		{
			return (this.listAddressInfos == null);
		}
		public long Count
		{
			get
			{
				System.Object result;

				result = this.listAddressInfos.GetType().InvokeMember("Count", System.Reflection.BindingFlags.GetProperty, null, this.listAddressInfos, null);
				return long.Parse(result.ToString());
			}
		}
		public AddressInfo Item(long index)
		{
			object[] parameters = new Object[ 1];
			parameters[ 0] = index;

			System.Object result;

			result = this.listAddressInfos.GetType().InvokeMember("Item", System.Reflection.BindingFlags.InvokeMethod, null, this.listAddressInfos, parameters);
			if (result!= null)
				return new AddressInfo(result);
			else
				return null;
		}
		public AddressInfo ItemByName(string addressInfoName)
		{
			object[] parameters = new Object[ 1 ];
			parameters[ 0 ] = addressInfoName;

			System.Object result;

			result = this.listAddressInfos.GetType().InvokeMember("ItemByName", System.Reflection.BindingFlags.InvokeMethod, null, this.listAddressInfos, parameters);
			if (result!=null)
				return new AddressInfo(result);
			else
				return null;
		}
		public AddressInfo ItemByID(string addressInfoID)
		{
			object[] parameters = new Object[ 1 ];
			parameters[ 0 ] = addressInfoID;

			System.Object result;

			result = this.listAddressInfos.GetType().InvokeMember("ItemByID", System.Reflection.BindingFlags.InvokeMethod, null, this.listAddressInfos, parameters);
			if (result!=null)
				return new AddressInfo(result);
			else
				return null;
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return (IEnumerator) GetEnumerator();
		}

		private ListAddressInfosEnum GetEnumerator()
		{
			return new ListAddressInfosEnum(this);
		}
	}

	internal class ListAddressInfosEnum : IEnumerator
	{
		public ListAddressInfos _listAddressInfos;
		long _count;
		int position = 0;

		public ListAddressInfosEnum(ListAddressInfos listAddressInfos)
		{
			_listAddressInfos = listAddressInfos;
			_count = _listAddressInfos.Count;
		}

		public bool MoveNext()
		{
			position++;
			return (position <= _count);
		}

		public void Reset()
		{ position = 0; }

		object IEnumerator.Current
		{ get { return Current; } }

		private AddressInfo Current
		{
			get
			{
				try
				{
					return _listAddressInfos.Item(position);
				}
				catch (IndexOutOfRangeException)
				{
					throw new InvalidOperationException();
				}
			}
		}
	}
}
