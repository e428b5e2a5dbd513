using System;
using System.ComponentModel;
using System.Diagnostics;

namespace evrilix.cRM.COM
{
	public class AddressInfo: IDisposable
	{
		private System.Object addressInfo;
		private Finalizer finalizer;

		internal AddressInfo(System.Object addressInfo)
		{
			this.addressInfo = addressInfo;
			finalizer = new Finalizer(this.addressInfo);
			ObjectRefList.Instance.Add(this);

			#if TRACE
				System.Diagnostics.Trace.WriteLine(">>>>>>>>>>> Creating AddressInfo!");
			#endif
		}

		~AddressInfo()
		{
			this.Dispose();
		}

		public void Dispose()
		{
			#if TRACE
				System.Diagnostics.Trace.WriteLine(">>>>>>>>>>> Disposing (by Dispose) AddressInfo!");
			#endif
			if (finalizer != null) finalizer.Dispose();
		}

		public bool IsNull()
		{
			return (this.addressInfo == null);
		}
		public string ID 
		{ 
			get 
			{ 
				System.Object result;
				
				result = this.addressInfo.GetType().InvokeMember("ID", System.Reflection.BindingFlags.GetProperty, null, this.addressInfo, null);
				return result.ToString();
			}
		}
		public string Name 
		{ 
			get 
			{ 
				System.Object result;
				
				result = this.addressInfo.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, this.addressInfo, null);
				return result.ToString();
			}
		}
		public string FldStreet 
		{ 
			get 
			{ 
				System.Object result;
				
				result = this.addressInfo.GetType().InvokeMember("FldStreet", System.Reflection.BindingFlags.GetProperty, null, this.addressInfo, null);
				return result.ToString();
			}
		}
		public string FldHousenumber 
		{ 
			get 
			{ 
				System.Object result;
				
				result = this.addressInfo.GetType().InvokeMember("FldHousenumber", System.Reflection.BindingFlags.GetProperty, null, this.addressInfo, null);
				return result.ToString();
			}
		}
		public string FldCity 
		{ 
			get 
			{ 
				System.Object result;
				
				result = this.addressInfo.GetType().InvokeMember("FldCity", System.Reflection.BindingFlags.GetProperty, null, this.addressInfo, null);
				return result.ToString();
			}
		}
		public string FldZip 
		{ 
			get 
			{ 
				System.Object result;
				
				result = this.addressInfo.GetType().InvokeMember("FldZip", System.Reflection.BindingFlags.GetProperty, null, this.addressInfo, null);
				return result.ToString();
			}
		}
		public string FldCountry 
		{ 
			get 
			{ 
				System.Object result;
				
				result = this.addressInfo.GetType().InvokeMember("FldCountry", System.Reflection.BindingFlags.GetProperty, null, this.addressInfo, null);
				return result.ToString();
			}
		}
		
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public string FldFederalState
		{
			get
			{
				System.Object result;

				result = this.addressInfo.GetType().InvokeMember("FldFederalState", System.Reflection.BindingFlags.GetProperty, null, this.addressInfo, null);
				return result.ToString();
			}
		}
		
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public string FldAdministrativeDistrict
		{
			get
			{
				System.Object result;

				result = this.addressInfo.GetType().InvokeMember("FldAdministrativeDistrict", System.Reflection.BindingFlags.GetProperty, null, this.addressInfo, null);
				return result.ToString();
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public string FldCounty
		{
			get
			{
				System.Object result;

				result = this.addressInfo.GetType().InvokeMember("FldCounty", System.Reflection.BindingFlags.GetProperty, null, this.addressInfo, null);
				return result.ToString();
			}
		}
	}
}
