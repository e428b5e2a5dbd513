/*
 * Forwards host utility calls to the wrapped application object by late binding: each method packs
 * its arguments into an object array, calls InvokeMember by name on the shared application field,
 * and converts the result, mostly through its string form.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace evrilix.cRM.COM
{
	#region Public Types

	public partial class cRMApplication:IDisposable
	{



		public string Encrypt(string input, string key)
		{
			object[] parameters = new object[] { input, key };
			object e = application.GetType().InvokeMember("Encrypt", BindingFlags.InvokeMethod, null, application, parameters);
			return e.ToString();
		}

		public void EndWaitDlg()
		{
			object e = application.GetType().InvokeMember("EndWaitDlg", BindingFlags.InvokeMethod, null, application, null);

		}

		public cRMApplication GetcRMByProcessID(UInt32 processID)
		{
			object[] parameters = new object[] { processID };
			object e = application.GetType().InvokeMember("GetcRMByProcessID", BindingFlags.InvokeMethod, null, application, parameters);
			// A non-null result is wrapped in a new cRMApplication, and null is returned as null.
			if (e != null) return new cRMApplication(e);
			else return null;
		}

		public string GetIniProfileString(string section, string property, string defaultValue, string iniFile)
		{
			object[] parameters = new object[] { section, property, defaultValue, iniFile };
			object e = application.GetType().InvokeMember("GetIniProfileString", BindingFlags.InvokeMethod, null, application, parameters);
			return e.ToString();
		}

		public string GetOptionString()
		{
			object e = application.GetType().InvokeMember("GetOptionString", BindingFlags.InvokeMethod, null, application, null);
			return e.ToString();
		}

		public UInt64 GetTickCount()
		{
			object e = application.GetType().InvokeMember("GetTickCount", BindingFlags.InvokeMethod, null, application, null);

			// Parsing the string form accepts any boxed integer type: for example, 12345 becomes
			// "12345" and then 12345UL.
			return UInt64.Parse(e.ToString());

		}

		public string GetTimeStamp()
		{

			object e = application.GetType().InvokeMember("GetTimeStamp", BindingFlags.InvokeMethod, null, application, null);

			return e.ToString();

		}

		public bool InvokeMenu(long menuID, bool synchron)
		{
			object[] parameters = new object[] { menuID, synchron };
			object e = application.GetType().InvokeMember("InvokeMenu", BindingFlags.InvokeMethod, null, application, parameters);
			// bool.Parse accepts only "True" or "False", ignoring case, which is what a boxed
			// bool's ToString yields.
			return bool.Parse(e.ToString());
		}



	}

	#endregion
}
