using System;

namespace evrilix.cRM.COM
{
	public class ViewConfig : IDisposable, System.IComparable
	{
		private System.Object viewConfig;
		private Finalizer finalizer;

		internal ViewConfig(System.Object viewConfig)
		{
			this.viewConfig = viewConfig;
			finalizer = new Finalizer(this.viewConfig);
			ObjectRefList.Instance.Add(this);

			#if TRACE
				System.Diagnostics.Trace.WriteLine(">>>>>>>>>>> Creating ViewConfig!");
			#endif
		}

		~ViewConfig()
		{
			this.Dispose();
		}

		public void Dispose()
		{
			#if TRACE
				System.Diagnostics.Trace.WriteLine(">>>>>>>>>>> Disposing (by Dispose) ViewConfig!");
			#endif
			if (finalizer != null) finalizer.Dispose();
		}

		public bool IsNull()
		{
			return (this.viewConfig == null);
		}
		
		public string DBTableName 
		{
			get 
			{
				System.Object result;
				
				result = this.viewConfig.GetType().InvokeMember("DBTableName", System.Reflection.BindingFlags.GetProperty, null, this.viewConfig, null);
				return result.ToString();
			}
		}
		
		public string FamilyName 
		{
			get 
			{
				System.Object result;
				
				result = this.viewConfig.GetType().InvokeMember("FamilyName", System.Reflection.BindingFlags.GetProperty, null, this.viewConfig, null);
				return result.ToString();
			}
		}
		
		public long FldCount 
		{
			get 
			{
				System.Object result;
				
				result = this.viewConfig.GetType().InvokeMember("FldCount", System.Reflection.BindingFlags.GetProperty, null, this.viewConfig, null);
				return long.Parse(result.ToString());
			}
		}
		
		public string Name 
		{
			get 
			{
				System.Object result;
				
				result = this.viewConfig.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, this.viewConfig, null);
				return result.ToString();
			}
		}
		
		public string PrimaryKeyFldName 
		{
			get 
			{
				System.Object result;
				
				result = this.viewConfig.GetType().InvokeMember("PrimaryKeyFldName", System.Reflection.BindingFlags.GetProperty, null, this.viewConfig, null);
				return result.ToString();
			}
		}
		
		public ListRelations Relations 
		{
			get 
			{
				System.Object result;
				
				result = this.viewConfig.GetType().InvokeMember("Relations", System.Reflection.BindingFlags.GetProperty, null, this.viewConfig, null);
				if (result!=null)
					return new ListRelations(result);
				else
					return null;
			}
		}
		
		public ListAddressInfos AddressInfos 
		{
			get 
			{
				System.Object result;
				
				result = this.viewConfig.GetType().InvokeMember("AddressInfos", System.Reflection.BindingFlags.GetProperty, null, this.viewConfig, null);
				if (result!=null)
					return new ListAddressInfos(result);
				else
					return null;
			}
		}
		
		public long SortOrderCount 
		{
			get 
			{
				System.Object result;
				
				result = this.viewConfig.GetType().InvokeMember("SortOrderCount", System.Reflection.BindingFlags.GetProperty, null, this.viewConfig, null);
				return long.Parse(result.ToString());
			}
		}
		
		public string DupeCheckCriteria 
		{
			get 
			{
				System.Object result;
				
				result = this.viewConfig.GetType().InvokeMember("DupeCheckCriteria", System.Reflection.BindingFlags.GetProperty, null, this.viewConfig, null);
				return result.ToString();
			}
		}

		public RecordSet CreateRecordSet()
		{
			System.Object result;
				
			result = this.viewConfig.GetType().InvokeMember("CreateRecordSet", System.Reflection.BindingFlags.InvokeMethod, null, this.viewConfig, null);
			if (result!=null)
				return new RecordSet(result);
			else
				return null;
		}

		public RecordSet CreateRecordSet(string initialFilter)
		{
			object[] parameters = new Object[ 1 ];
			parameters[ 0 ] = initialFilter;

			System.Object result;
				
			result = this.viewConfig.GetType().InvokeMember("CreateRecordSet", System.Reflection.BindingFlags.InvokeMethod, null, this.viewConfig, parameters);
			if (result!=null)
				return new RecordSet(result);
			else
				return null;
		}
		public ListCodeDefinitions CodeDefinitions(string fieldName)
		{
			object[] parameters = new Object[ 1 ];
			parameters[ 0 ] = fieldName;

			System.Object result;
				
			result = this.viewConfig.GetType().InvokeMember("CodeDefinitions", System.Reflection.BindingFlags.InvokeMethod, null, this.viewConfig, parameters);
			if (result!=null)
				return new ListCodeDefinitions(result);
			else
				return null;
		}
		public long FldDec(long index)
		{
			object[] parameters = new Object[ 1 ];
			parameters[ 0 ] = index;

			System.Object result;
				
			result = this.viewConfig.GetType().InvokeMember("FldDec", System.Reflection.BindingFlags.InvokeMethod, null, this.viewConfig, parameters);
			return long.Parse(result.ToString());
		}
		public bool FldExists(string name)
		{
			object[] parameters = new Object[ 1 ];
			parameters[ 0 ] = name;

			System.Object result;
				
			result = this.viewConfig.GetType().InvokeMember("FldExists", System.Reflection.BindingFlags.InvokeMethod, null, this.viewConfig, parameters);
			return bool.Parse(result.ToString());
		}
		public string FldName(long index)
		{
			object[] parameters = new Object[ 1 ];
			parameters[ 0 ] = index;

			System.Object result;
				
			result = this.viewConfig.GetType().InvokeMember("FldName", System.Reflection.BindingFlags.InvokeMethod, null, this.viewConfig, parameters);
			return result.ToString();
		}
		public string FldAlias(long index)
		{
			object[] parameters = new Object[ 1 ];
			parameters[ 0 ] = index;

			System.Object result;
				
			result = this.viewConfig.GetType().InvokeMember("FldAlias", System.Reflection.BindingFlags.InvokeMethod, null, this.viewConfig, parameters);
			return result.ToString();
		}
		public string FldAliasByName(string name)
		{
			object[] parameters = new Object[ 1 ];
			parameters[ 0 ] = name;

			System.Object result;
				
			result = this.viewConfig.GetType().InvokeMember("FldAliasByName", System.Reflection.BindingFlags.InvokeMethod, null, this.viewConfig, parameters);
			return result.ToString();
		}
		public bool FldGDPRActive(long index)
		{
			object[] parameters = new Object[ 1 ];
			parameters[ 0 ] = index;

			System.Object result;
				
			result = this.viewConfig.GetType().InvokeMember("FldGDPRActive", System.Reflection.BindingFlags.InvokeMethod, null, this.viewConfig, parameters);
			return bool.Parse(result.ToString());
		}
		public long FldLen(long index)
		{
			object[] parameters = new Object[ 1 ];
			parameters[ 0 ] = index;

			System.Object result;
				
			result = this.viewConfig.GetType().InvokeMember("FldLen", System.Reflection.BindingFlags.InvokeMethod, null, this.viewConfig, parameters);
			return long.Parse(result.ToString());
		}
		public bool FldReadOnly(long index)
		{
			object[] parameters = new Object[ 1 ];
			parameters[ 0 ] = index;

			System.Object result;
				
			result = this.viewConfig.GetType().InvokeMember("FldReadOnly", System.Reflection.BindingFlags.InvokeMethod, null, this.viewConfig, parameters);
			return bool.Parse(result.ToString());
		}
		public long FldType(long index)
		{
			object[] parameters = new Object[ 1 ];
			parameters[ 0 ] = index;

			System.Object result;
				
			result = this.viewConfig.GetType().InvokeMember("FldType", System.Reflection.BindingFlags.InvokeMethod, null, this.viewConfig, parameters);
			return long.Parse(result.ToString());
		}
		public long FldTypePhys(long index)
		{
			object[] parameters = new Object[ 1 ];
			parameters[ 0 ] = index;

			System.Object result;
				
			result = this.viewConfig.GetType().InvokeMember("FldTypePhys", System.Reflection.BindingFlags.InvokeMethod, null, this.viewConfig, parameters);
			return long.Parse(result.ToString());
		}
		public string SortOrderName(long index)
		{
			object[] parameters = new Object[ 1 ];
			parameters[ 0 ] = index;

			System.Object result;
				
			result = this.viewConfig.GetType().InvokeMember("SortOrderName", System.Reflection.BindingFlags.InvokeMethod, null, this.viewConfig, parameters);
			return result.ToString();
		}
		public string FldTypePhysNative(long index)
		{
			object[] parameters = new Object[ 1 ];
			parameters[ 0 ] = index;

			System.Object result;
				
			result = this.viewConfig.GetType().InvokeMember("FldTypePhysNative", System.Reflection.BindingFlags.InvokeMethod, null, this.viewConfig, parameters);
			return result.ToString();
		}
		public int CompareTo(Object obj) {
			if(obj == null) 
				return 1;

			ViewConfig other = obj as ViewConfig;
			if (other != null)
				return this.Name.CompareTo(other.Name);
			else
			throw new ArgumentException("Object is not a ViewConfig");
		}
	} 
}
