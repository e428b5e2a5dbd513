using System;

namespace evrilix.cRM.COM
{
	public class InputForm : IDisposable
	{
		private System.Object inputForm;
		private Finalizer finalizer;

		internal InputForm(System.Object inputForm)
		{
			this.inputForm = inputForm;
			finalizer = new Finalizer(this.inputForm);
			ObjectRefList.Instance.Add(this);

			#if TRACE
				System.Diagnostics.Trace.WriteLine(">>>>>>>>>>> Creating InputForm!");
			#endif
		}

		~InputForm()
		{
			this.Dispose();
		}

		public void Dispose()
		{
			#if TRACE
				System.Diagnostics.Trace.WriteLine(">>>>>>>>>>> Disposing (by Dispose) InputForm!");
			#endif
			if (finalizer != null) finalizer.Dispose();
		}
		public ListContainers Containers 
		{
			get 
			{
				System.Object result;
				
				result = this.inputForm.GetType().InvokeMember("Containers", System.Reflection.BindingFlags.InvokeMethod, null, this.inputForm, null);
				if (result!=null)
					return new ListContainers(result);
				else
					return null;
			}
    }
		public ListWebElements WebElements
		{
            get
            {
                System.Object result;

                result = this.inputForm.GetType().InvokeMember("WebElements", System.Reflection.BindingFlags.InvokeMethod, null, this.inputForm, null);
                if (result != null)
                    return new ListWebElements(result);
                else
                    return null;
            }
        }

		public bool IsNull()
		{
			return (this.inputForm == null);
		}
		public bool ConvertToLatestVersion()
		{
			System.Object result;
				
			result = this.inputForm.GetType().InvokeMember("ConvertToLatestVersion", System.Reflection.BindingFlags.InvokeMethod, null, this.inputForm, null);
			return bool.Parse(result.ToString());
		}
		public string GetContentsByName(string name)
		{
			object[] parameters = new Object[ 1 ];
			parameters[ 0 ] = name;

			System.Object result;
				
			result = this.inputForm.GetType().InvokeMember("GetContentsByName", System.Reflection.BindingFlags.InvokeMethod, null, this.inputForm, parameters);
			return result.ToString();
		}

		public object GetContentsValueByName(string fieldName)
		{
			object[] parameters = new Object[ 1 ];
			parameters[ 0 ] = fieldName;

			System.Object result;
				
			result = this.inputForm.GetType().InvokeMember("GetContentsValueByName", System.Reflection.BindingFlags.InvokeMethod, null, this.inputForm, parameters);
			return result;
		}

		public bool SetContentsByName(string name, string contents)
		{
			object[] parameters = new Object[ 2 ];
			parameters[ 0 ] = name;
			parameters[ 1 ] = contents;

			System.Object result;
				
			result = this.inputForm.GetType().InvokeMember("SetContentsByName", System.Reflection.BindingFlags.InvokeMethod, null, this.inputForm, parameters);
			return bool.Parse(result.ToString());
		}

		public bool SetContentsValueByName(string fieldName, string formula)
		{
			object[] parameters = new Object[ 2 ];
			parameters[ 0 ] = fieldName;
			parameters[ 1 ] = formula;

			System.Object result;
				
			result = this.inputForm.GetType().InvokeMember("SetContentsValueByName", System.Reflection.BindingFlags.InvokeMethod, null, this.inputForm, parameters);
			return bool.Parse(result.ToString());
		}
		public bool SetFocusToField(string fieldName, long selectText)
		{
			object[] parameters = new Object[ 2 ];
			parameters[ 0 ] = fieldName;
			parameters[ 1 ] = selectText;

			System.Object result;
				
			result = this.inputForm.GetType().InvokeMember("SetFocusToField", System.Reflection.BindingFlags.InvokeMethod, null, this.inputForm, parameters);
			return bool.Parse(result.ToString());
		}
		public bool ShowField(string fieldName)
		{
			object[] parameters = new Object[ 1 ];
			parameters[ 0 ] = fieldName;

			System.Object result;
				
			result = this.inputForm.GetType().InvokeMember("ShowField", System.Reflection.BindingFlags.InvokeMethod, null, this.inputForm, parameters);
			return bool.Parse(result.ToString());
		}
		public void UpdateAllContainers()
		{
			System.Object result;
				
			result = this.inputForm.GetType().InvokeMember("UpdateAllContainers", System.Reflection.BindingFlags.InvokeMethod, null, this.inputForm, null);
		}
		public bool ActivateCardPage(string cardPageTitle)
		{
			object[] parameters = new Object[ 1 ];
			parameters[ 0 ] = cardPageTitle;

			System.Object result;
				
			result = this.inputForm.GetType().InvokeMember("ActivateCardPage", System.Reflection.BindingFlags.InvokeMethod, null, this.inputForm, parameters);
			return bool.Parse(result.ToString());
		}
		public bool InvokeContextMenu(string cardPageTitle, long nMenuID)
		{
			object[] parameters = new Object[ 2 ];
			parameters[ 0 ] = cardPageTitle;
			parameters[ 1 ] = nMenuID;

			System.Object result;
				
			result = this.inputForm.GetType().InvokeMember("InvokeContextMenu", System.Reflection.BindingFlags.InvokeMethod, null, this.inputForm, parameters);
			return bool.Parse(result.ToString());
		}
		public bool Save()
		{
			System.Object result;
				
			result = this.inputForm.GetType().InvokeMember("Save", System.Reflection.BindingFlags.InvokeMethod, null, this.inputForm, null);
			return bool.Parse(result.ToString());
		}
	} 
}
