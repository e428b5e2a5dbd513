using System;
using System.ComponentModel;

namespace evrilix.cRM.COM
{
	public class View : IDisposable, System.IComparable
	{
		private System.Object view;
		private Finalizer finalizer;

		internal View(System.Object view)
		{
			if (view==null)
			{
				throw new ArgumentNullException("View is null");
			}
			this.view = view;
			finalizer = new Finalizer(this.view);
			ObjectRefList.Instance.Add(this);

			#if TRACE
				System.Diagnostics.Trace.WriteLine(">>>>>>>>>>> Creating View!");
			#endif
		}

		~View()
		{
			this.Dispose();
		}

		public void Dispose()
		{
			#if TRACE
				System.Diagnostics.Trace.WriteLine(">>>>>>>>>>> Disposing (by Dispose) View!");
			#endif
			if (finalizer != null) finalizer.Dispose();
		}

		public bool IsNull()
		{
			return (this.view == null);
		}
		
		public ViewConfig Config 
		{
			get 
			{
				System.Object result;
				
				result = this.view.GetType().InvokeMember("Config", System.Reflection.BindingFlags.GetProperty, null, this.view, null);
				if (result!=null)
					return new ViewConfig(result);
				else
					return null;
			}
		}
		
		public RecordSet CurrentRecordSet 
		{
			get 
			{
				System.Object result;
				
				result = this.view.GetType().InvokeMember("CurrentRecordSet", System.Reflection.BindingFlags.InvokeMethod, null, this.view, null);
				if (result!=null)
					return new RecordSet(result);
				else
					return null;
			}
		}

		public RecordSet CurrentRecordSetCopy
		{
			get
			{
				System.Object result;

				result = this.view.GetType().InvokeMember("CurrentRecordSetCopy", System.Reflection.BindingFlags.InvokeMethod, null, this.view, null);
				if (result != null)
					return new RecordSet(result);
				else
					return null;
			}
		}

		public bool EditMode 
		{
			get 
			{
				System.Object result;
				
				result = this.view.GetType().InvokeMember("EditMode", System.Reflection.BindingFlags.GetProperty, null, this.view, null);
				return bool.Parse(result.ToString());
			}

			set 
			{ 
				object[] parameters = new object[ 1 ];
				parameters[ 0 ] = value;

				this.view.GetType().InvokeMember("EditMode", System.Reflection.BindingFlags.SetProperty, null, this.view, parameters);
			}
		}
		
		public bool FilterActive 
		{
			get 
			{
				System.Object result;
				
				result = this.view.GetType().InvokeMember("FilterActive", System.Reflection.BindingFlags.GetProperty, null, this.view, null);
				return bool.Parse(result.ToString());
			}
		}
		
		public long FilterRecCount 
		{
			get 
			{
				System.Object result;
				
				result = this.view.GetType().InvokeMember("FilterRecCount", System.Reflection.BindingFlags.GetProperty, null, this.view, null);
				return long.Parse(result.ToString());
			}
		}
		
		public string Name 
		{
			get 
			{
				System.Object result;
				
				result = this.view.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, this.view, null);
				return result.ToString();
			}
		}
		
		public long RecCount 
		{
			get 
			{
				System.Object result;
				
				result = this.view.GetType().InvokeMember("RecCount", System.Reflection.BindingFlags.GetProperty, null, this.view, null);
				return long.Parse(result.ToString());
			}
		}
		
		public string TagID 
		{
			get 
			{
				System.Object result;
				
				result = this.view.GetType().InvokeMember("TagID", System.Reflection.BindingFlags.GetProperty, null, this.view, null);
				return result.ToString();
			}

			set 
			{ 
				object[] parameters = new object[ 1 ];
				parameters[ 0 ] = value;

				this.view.GetType().InvokeMember("TagID", System.Reflection.BindingFlags.SetProperty, null, this.view, parameters);
			}
		}

		public int ViewMode
		{
			get
			{
				System.Object result;

				result = this.view.GetType().InvokeMember("Viewmode", System.Reflection.BindingFlags.GetProperty, null, this.view, null);
				return int.Parse(result.ToString());
			}

			set
			{
				object[] parameters = new object[1];
				parameters[0] = value;

				this.view.GetType().InvokeMember("Viewmode", System.Reflection.BindingFlags.SetProperty, null, this.view, parameters);
			}
		}

		public bool RowGUIDFilterActive
		{
			get
			{
				System.Object result;

				result = this.view.GetType().InvokeMember("RowGUIDFilterActive", System.Reflection.BindingFlags.GetProperty, null, this.view, null);
				return bool.Parse(result.ToString());
			}
		}

		public bool Activate()
		{
			System.Object result;

			result = this.view.GetType().InvokeMember("Activate", System.Reflection.BindingFlags.InvokeMethod, null, this.view, null);
			return bool.Parse(result.ToString());
		}
		public void Close()
		{
			System.Object result;

			result = this.view.GetType().InvokeMember("Close", System.Reflection.BindingFlags.InvokeMethod, null, this.view, null);
		}

		public InputForm CurrentInputForm(long mode)
		{
			object[] parameters = new Object[ 1 ];
			parameters[ 0 ] = mode;

			System.Object result;
				
			result = this.view.GetType().InvokeMember("CurrentInputForm", System.Reflection.BindingFlags.InvokeMethod, null, this.view, parameters);
			if (result!=null)
				return new InputForm(result);
			else
				return null;
		}
		public string EditMailTemplate(string template)
		{
			object[] parameters = new Object[ 1 ];
			parameters[ 0 ] = template;

			System.Object result;
				
			result = this.view.GetType().InvokeMember("EditMailTemplate", System.Reflection.BindingFlags.InvokeMethod, null, this.view, parameters);
			return result.ToString();
		}
		public string EditReportTemplate(string template)
		{
			object[] parameters = new Object[ 1 ];
			parameters[ 0 ] = template;

			System.Object result;
				
			result = this.view.GetType().InvokeMember("EditReportTemplate", System.Reflection.BindingFlags.InvokeMethod, null, this.view, parameters);
			return result.ToString();
		}
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool FreezeListView(bool mode)
		{
			object[] parameters = new Object[ 1 ];
			parameters[ 0 ] = mode;

			System.Object result;
				
			result = this.view.GetType().InvokeMember("FreezeListView", System.Reflection.BindingFlags.InvokeMethod, null, this.view, parameters);
			return bool.Parse(result.ToString());
		}
		public bool InvokeMenu(long menuID, bool synchron)
		{
			object[] parameters = new Object[ 2 ];
			parameters[ 0 ] = menuID;
			parameters[ 1 ] = synchron;

			System.Object result;
				
			result = this.view.GetType().InvokeMember("InvokeMenu", System.Reflection.BindingFlags.InvokeMethod, null, this.view, parameters);
			return bool.Parse(result.ToString());
		}
		public bool StartEditNew()
		{
			System.Object result;
				
			result = this.view.GetType().InvokeMember("StartEditNew", System.Reflection.BindingFlags.InvokeMethod, null, this.view, null);
			return bool.Parse(result.ToString());
		}
		public bool Update()
		{
			System.Object result;
				
			result = this.view.GetType().InvokeMember("Update", System.Reflection.BindingFlags.InvokeMethod, null, this.view, null);
			return bool.Parse(result.ToString());
		}
		public int CompareTo(Object obj) {
			if(obj == null) 
				return 1;

			View other = obj as View;
			if (other != null)
				return this.Name.CompareTo(other.Name);
			else
			throw new ArgumentException("Object is not a View");
		}
		public void SetViewModeToMap(long mode)
		{
			object[] parameters = new Object[ 1 ];
			parameters[ 0 ] = mode;

			System.Object result;
				
			result = this.view.GetType().InvokeMember("SetViewModeToMap", System.Reflection.BindingFlags.InvokeMethod, null, this.view, parameters);
		}

		public void SetViewModeToMap(long mode, string addressBlockID)
		{
			object[] parameters = new Object[ 2 ];
			parameters[ 0 ] = mode;
			parameters[ 1 ] = addressBlockID;

			System.Object result;
				
			result = this.view.GetType().InvokeMember("SetViewModeToMap", System.Reflection.BindingFlags.InvokeMethod, null, this.view, parameters);
		}
		public void SetViewModeToMap(long mode, string addressBlockID, int boundary)
		{
			object[] parameters = new Object[ 3 ];
			parameters[ 0 ] = mode;
			parameters[ 1 ] = addressBlockID;
			parameters[ 2 ] = boundary;

			System.Object result;
				
			result = this.view.GetType().InvokeMember("SetViewModeToMap", System.Reflection.BindingFlags.InvokeMethod, null, this.view, parameters);
		}

		public void SetViewModeToMap(long mode, string addressBlockID, int boundary, string field)
		{
			object[] parameters = new Object[ 4 ];
			parameters[ 0 ] = mode;
			parameters[ 1 ] = addressBlockID;
			parameters[ 2 ] = boundary;
			parameters[ 3 ] = field;

			System.Object result;
				
			result = this.view.GetType().InvokeMember("SetViewModeToMap", System.Reflection.BindingFlags.InvokeMethod, null, this.view, parameters);
		}
		public void SetViewModeToMap(long mode, string addressBlockID, int boundary, string field, long threshold)
		{
			object[] parameters = new Object[ 5 ];
			parameters[ 0 ] = mode;
			parameters[ 1 ] = addressBlockID;
			parameters[ 2 ] = boundary;
			parameters[ 3 ] = field;
			parameters[ 4 ] = threshold;

			System.Object result;
				
			result = this.view.GetType().InvokeMember("SetViewModeToMap", System.Reflection.BindingFlags.InvokeMethod, null, this.view, parameters);
		}
		public void SetViewModeToMap(long mode, string addressBlockID, int boundary, string field, long threshold, int aggregation)
		{
			object[] parameters = new Object[ 6 ];
			parameters[ 0 ] = mode;
			parameters[ 1 ] = addressBlockID;
			parameters[ 2 ] = boundary;
			parameters[ 3 ] = field;
			parameters[ 4 ] = threshold;
			parameters[ 5 ] = aggregation;

			System.Object result;
				
			result = this.view.GetType().InvokeMember("SetViewModeToMap", System.Reflection.BindingFlags.InvokeMethod, null, this.view, parameters);
		}
		public void SetViewModeToMap(long mode, string addressBlockID, int boundary, string field, long threshold, int aggregation, long colorFrom)
		{
			object[] parameters = new Object[ 7 ];
			parameters[ 0 ] = mode;
			parameters[ 1 ] = addressBlockID;
			parameters[ 2 ] = boundary;
			parameters[ 3 ] = field;
			parameters[ 4 ] = threshold;
			parameters[ 5 ] = aggregation;
			parameters[ 6 ] = colorFrom;

			System.Object result;
				
			result = this.view.GetType().InvokeMember("SetViewModeToMap", System.Reflection.BindingFlags.InvokeMethod, null, this.view, parameters);
		}
		public void SetViewModeToMap(long mode, string addressBlockID, int boundary, string field, long threshold, int aggregation, long colorFrom, uint transparencyFrom)
		{
			object[] parameters = new Object[ 8 ];
			parameters[ 0 ] = mode;
			parameters[ 1 ] = addressBlockID;
			parameters[ 2 ] = boundary;
			parameters[ 3 ] = field;
			parameters[ 4 ] = threshold;
			parameters[ 5 ] = aggregation;
			parameters[ 6 ] = colorFrom;
			parameters[ 7 ] = transparencyFrom;

			System.Object result;
				
			result = this.view.GetType().InvokeMember("SetViewModeToMap", System.Reflection.BindingFlags.InvokeMethod, null, this.view, parameters);
		}
		public void SetViewModeToMap(long mode, string addressBlockID, int boundary, string field, long threshold, int aggregation, long colorFrom, uint transparencyFrom, long colorTo)
		{
			object[] parameters = new Object[ 9 ];
			parameters[ 0 ] = mode;
			parameters[ 1 ] = addressBlockID;
			parameters[ 2 ] = boundary;
			parameters[ 3 ] = field;
			parameters[ 4 ] = threshold;
			parameters[ 5 ] = aggregation;
			parameters[ 6 ] = colorFrom;
			parameters[ 7 ] = transparencyFrom;
			parameters[ 8 ] = colorTo;

			System.Object result;
				
			result = this.view.GetType().InvokeMember("SetViewModeToMap", System.Reflection.BindingFlags.InvokeMethod, null, this.view, parameters);
		}
		public void SetViewModeToMap(long mode, string addressBlockID, int boundary, string field, long threshold, int aggregation, long colorFrom, uint transparencyFrom, long colorTo, uint transparencyTo)
		{
			object[] parameters = new Object[ 10 ];
			parameters[ 0 ] = mode;
			parameters[ 1 ] = addressBlockID;
			parameters[ 2 ] = boundary;
			parameters[ 3 ] = field;
			parameters[ 4 ] = threshold;
			parameters[ 5 ] = aggregation;
			parameters[ 6 ] = colorFrom;
			parameters[ 7 ] = transparencyFrom;
			parameters[ 8 ] = colorTo;
			parameters[ 9 ] = transparencyTo;

			System.Object result;
				
			result = this.view.GetType().InvokeMember("SetViewModeToMap", System.Reflection.BindingFlags.InvokeMethod, null, this.view, parameters);
		}
	} 
}
