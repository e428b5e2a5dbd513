/*
 * Exposes the host program's automation object through typed properties, reading each property by
 * name with reflection at the moment it is read. Numeric values are converted through their text
 * form, and object values are wrapped in DialogForm or PhoneManager. Dispose first calls
 * DisposeAll on the shared ObjectRefList, then disposes the Finalizer built around the same
 * object.
 */
namespace evrilix.cRM.COM {
    using System;
    
    
    public partial class cRMApplication : IDisposable
    {
        
        /// <summary>
        /// Held untyped, so a wrong or absent member name surfaces only when the property using it
        /// is read, not at construction.
        /// </summary>
        private object application;
        private Finalizer finalizer;
        
        /// <summary>
        /// Wraps the automation object that the host program hands to its plug-ins.
        /// </summary>
        public cRMApplication(object application)
        {
            this.application = application;
            finalizer = new Finalizer(this.application);
        }
        
        /// <summary>
        /// Releases the views, forms and lists handed out, then the automation object itself.
        /// </summary>
        public void Dispose()
        {
            ObjectRefList.Instance.DisposeAll();
            if (finalizer != null) finalizer.Dispose();
        }
        
        public string DBServerName
        {
            get
            {
                // The result is turned into text with ToString, so a null return from the host
                // throws here instead of yielding null.
                return application.GetType().InvokeMember("DBServerName", System.Reflection.BindingFlags.GetProperty, null, application, null).ToString();
            }
        }
        
        public DialogForm DialogForm
        {
            get
            {
                object value = application.GetType().InvokeMember("DialogForm", System.Reflection.BindingFlags.GetProperty, null, application, null);
                // A null from the host is passed on as null; otherwise every read builds a new
                // wrapper, so two reads return distinct DialogForm instances.
                if ((value == null))
                {
                    return null;
                }
                else
                {
                    return new DialogForm(value);
                }
            }
        }
        
        public long Edition
        {
            get
            {
                object value = application.GetType().InvokeMember("Edition", System.Reflection.BindingFlags.GetProperty, null, application, null);
                // Parsing the text form means a value of 3 becomes "3" and then 3, while text such
                // as "1.5" throws FormatException.
                return long.Parse(value.ToString());
            }
        }
        
        public long FileVersion
        {
            get
            {
                object value = application.GetType().InvokeMember("FileVersion", System.Reflection.BindingFlags.GetProperty, null, application, null);
                return long.Parse(value.ToString());
            }
        }
        
        public long MainWindowHandle
        {
            get
            {
                object value = application.GetType().InvokeMember("MainWindowHandle", System.Reflection.BindingFlags.GetProperty, null, application, null);
                return long.Parse(value.ToString());
            }
        }
        
        public PhoneManager PhoneManager
        {
            get
            {
                // The member is looked up under this lowercase spelling, unlike the other names
                // here.
                object value = application.GetType().InvokeMember("phonemanager", System.Reflection.BindingFlags.GetProperty, null, application, null);
                if ((value == null))
                {
                    return null;
                }
                else
                {
                    return new PhoneManager(value);
                }
            }
        }
        
        public uint ProcessID
        {
            get
            {
                object value = application.GetType().InvokeMember("ProcessID", System.Reflection.BindingFlags.GetProperty, null, application, null);
                // uint.Parse rejects negative text: "-1" throws OverflowException.
                return uint.Parse(value.ToString());
            }
        }
        
        public long ProductVersion
        {
            get
            {
                object value = application.GetType().InvokeMember("ProductVersion", System.Reflection.BindingFlags.GetProperty, null, application, null);
                return long.Parse(value.ToString());
            }
        }
    }
}
