using System;
using System.Security.Permissions;
using System.Reflection;
using Microsoft.Win32;
using System.ComponentModel.Design;

namespace evrilix.cRM.COM
{
    /// <summary>
    /// Provides a managed wrapper for the <c>ApplicationCOMObject</c> class.
    /// </summary>
    public partial class cRMApplication: IDisposable
    {
            /// <summary>
            /// Opens a standard message box from the calling application (3rd-party plugin)
            /// </summary>
            public int DialogMessageBox(string message, string title, uint style)
            {
                // The order of this array is the host method's parameter order: InvokeMember binds
                // by position, so reordering it or changing an element's type (style stays uint)
                // can make the call fail at run time or reach a different host overload.
                Object[] args = { message, title, style };
                // The host's answer comes back late-bound as object; it is turned to text and
                // parsed, so a null answer throws NullReferenceException and a non-numeric one
                // throws FormatException instead of yielding a default.
                return int.Parse(application.GetType().InvokeMember("DialogMessageBox", BindingFlags.InvokeMethod, null, application, args).ToString());
            }

            /// <summary>
            /// Opens a standard message box from the calling application (3rd-party plugin)
            /// </summary>
            public int DialogMessageBox(string message, string title, uint style, IntPtr parentHandle)
            {
                // The handle is passed as a trailing fourth argument; the host tells this overload
                // apart from the three-argument one only by the argument count and types sent
                // here.
                Object[] args = { message, title, style, parentHandle };
                return int.Parse(application.GetType().InvokeMember("DialogMessageBox", BindingFlags.InvokeMethod, null, application, args).ToString());
            }

            /// <summary>
            /// Opens a standard message box from the calling application (3rd-party plugin)
            /// The message box includes a "do not display again" option if the autoMessageId is not empty.
            /// This allows the plugin developer to continue execution without user interaction but only the first time the plugin is executed on the client.
            /// Use DialogMessageResetAuto to start the plugin the next time and ask for consent again,
            /// or call DialogMessageBoxAuto in another plugin with the same id and different message but without the option to turn off the message.
            /// If already turned off, the string will appear in the log.
            /// </summary>
            public int DialogMessageBoxAuto(string message, string title, uint style, string autoMessageId)
            {
                // The id goes last, after the style, because arguments are matched by position.
                Object[] args = { message, title, style, autoMessageId };
                // Parsing is the same as for the plain message box, so a missing or non-numeric
                // host answer throws here rather than being reported as a button result.
                return int.Parse(application.GetType().InvokeMember("DialogMessageBoxAuto", BindingFlags.InvokeMethod, null, application, args).ToString());
            }

            /// <summary>
            /// Opens a standard message box from the calling application (3rd-party plugin)
            /// The message box includes a "do not display again" option if the autoMessageId is not empty.
            /// This allows the plugin developer to continue execution without user interaction but only the first time the plugin is executed on the client.
            /// Use DialogMessageResetAuto to start the plugin the next time and ask for consent again,
            /// or call DialogMessageBoxAuto in another plugin with the same id and different message but without the option to turn off the message.
            /// If already turned off, the string will appear in the log.
            /// </summary>
            public int DialogMessageBoxAuto(string message, string title, uint style, string autoMessageId, IntPtr parentHandle)
            {
                Object[] args = { message, title, style, autoMessageId, parentHandle };
                return int.Parse(application.GetType().InvokeMember("DialogMessageBoxAuto", BindingFlags.InvokeMethod, null, application, args).ToString());
            }

            /// <summary>
            /// Opens a standard file or change directory dialog from the calling application (3rd-party plugin)
            /// </summary>
            public string DialogSelectDir(string sTitle, bool bOpenFileDlg, string sInitialPath, long dwFlags)
            {
                // dwFlags is a 64-bit long; changing its type here changes the argument type the
                // host sees and may break late binding.
                Object[] args = { sTitle, bOpenFileDlg, sInitialPath, dwFlags };
                // ToString on the result throws NullReferenceException if the host returns null,
                // for example if a cancel is reported that way; callers get an exception, not an
                // empty string.
                return application.GetType().InvokeMember("DialogSelectDir", BindingFlags.InvokeMethod, null, application, args).ToString();
            }

            /// <summary>
            /// Opens a standard file dialog from the calling application. If the files have already been selected manually,
            /// the files will be copied to your specified destination folder.
            /// </summary>
            public string DialogSelectFile(string sTitle, bool bOpenFileDlg, string sInitialPath, string sFileFilter, long dwFlags)
            {
                // The filter sits between the initial path and the flags, unlike the folder
                // picker, so the two argument lists must not be copied into each other.
                Object[] args = { sTitle, bOpenFileDlg, sInitialPath, sFileFilter, dwFlags };
                return application.GetType().InvokeMember("DialogSelectFile", BindingFlags.InvokeMethod, null, application, args).ToString();
            }


            /// <summary>
            /// This method lets users select one or more of the predefined strings and hands the selected value(s) back to the calling application.
            /// Values are returned to plugins / scripts in the special list format, each one starting with <tt> <c> @LISTSEP@ </c> </tt> <br/>
            /// </summary>
            /// <param name="message">This string is displayed at the top of the Select String dialog </param>
            /// <param name="choices">A string defining the available choices (use this format : "first::second∙third::fourth"-> mind the separators "::" and "∙")</param>
            /// <param name="sortChoices">The available choices will be sorted in ascending order if the value 1 is passed.</param>
            /// <param name="allowMultiSelect">Multiple selections are possible if the value 1 is passed.</param>
            /// <param name="allowFilter">If the value 1 is passed the filter function will be turned on.</param>
            /// <param name="profileKey">You can save the user's select string outcome for later use. The option to remember the settings will appear.
            /// Pass any text as profile key - if the setting is used again the key is used to easily determine the custom setting
            /// (which choices the user picked from the matrix).
            /// </param>
            public string DialogSelectString(string message, string choices, System.Int32 sortChoices, bool allowMultiSelect, bool allowFilter, string profileKey)
            {
                // sortChoices is sent as an Int32 while the two switches that follow are sent as
                // bool; the host receives these exact types, so making them all the same type
                // changes what it is handed.
                Object[] args = { message, choices, sortChoices, allowMultiSelect, allowFilter, profileKey };
                // The selection is returned raw in the list format described above; splitting it
                // on the separator is left to the caller. A null answer from the host throws here.
                return application.GetType().InvokeMember("DialogSelectString", BindingFlags.InvokeMethod, null, application, args).ToString();
            }


            /// <summary>
            /// This method lets users select one or more of the predefined strings and hands the selected value(s) back to the calling application.
            /// Values are returned to plugins / scripts in the special list format, each one starting with <tt> <c> @LISTSEP@ </c> </tt> <br/>
            /// </summary>
            /// <param name="message">This string is displayed at the top of the Select String dialog </param>
            /// <param name="choices">A string defining the available choices (use this format : "first::second∙third::fourth"-> mind the separators "::" and "∙")</param>
            /// <param name="sortChoices">The available choices will be sorted in ascending order if the value 1 is passed.</param>
            /// <param name="allowMultiSelect">Multiple selections are possible if the value 1 is passed.</param>
            /// <param name="allowFilter">If the value 1 is passed the filter function will be turned on.</param>
            /// <param name="profileKey">You can save the user's select string outcome for later use. The option to remember the settings will appear.
            /// Pass any text as profile key - if the setting is used again the key is used to easily determine the custom setting
            /// (which choices the user picked from the matrix).
            /// </param>
            /// <param name="parentHandle">Specify a parent handle if the dialog should not be modal (for example for asynchronome execution).</param>
            public string DialogSelectString(string message, string choices, System.Int32 sortChoices, bool allowMultiSelect, bool allowFilter, string profileKey, IntPtr parentHandle)
            {
                // The parent handle is appended after the profile key; every earlier position must
                // stay as in the six-argument overload.
                Object[] args = { message, choices, sortChoices, allowMultiSelect, allowFilter, profileKey, parentHandle };
                return application.GetType().InvokeMember("DialogSelectString", BindingFlags.InvokeMethod, null, application, args).ToString();
            }
    }
}
