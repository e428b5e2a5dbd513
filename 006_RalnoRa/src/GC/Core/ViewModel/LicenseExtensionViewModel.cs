/*
 * Checks a 64-bit code that the user enters and acts on the result. When CodeVerificationManager
 * accepts the code, it saves the code, shows a confirmation, starts the launcher executable and
 * shuts the application down. When the code is rejected, it shows a warning and leaves the
 * application running.
 */
using System;
using System.Diagnostics;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.License;

namespace RalnoRa.GC.Core.ViewModel
{
    public class LicenseExtensionViewModel : BindableBase
    {
        ///------------------------------------------------------------
        #region Fields

        private Int64 _executionCode;

        #endregion

        ///------------------------------------------------------------
        #region Properties

        public Int64 ExecutionCode
        {
            get
            {
                return _executionCode;
            }
            set
            {
                _executionCode = value;
                // Raising the change notification lets bound controls pick up a code that was set
                // from code rather than typed.
                RaisePropertyChanged("ExecutionCode");
            }
        }

        #endregion

        ///-----------------------------------------------------------
        #region Methods

        public void ValidateResponseAndExecute()
        {
            // One manager instance both verifies and saves the same _executionCode value, so Save
            // only runs for a code that has just passed Verify.
            CodeVerificationManager codeManager = new CodeVerificationManager();

            if (codeManager.Verify(_executionCode))
            {
                codeManager.Save(_executionCode);

                MessageDispatcher.Show(Language.Translate(39407), "XD");
                try
                {
                    System.Diagnostics.ProcessStartInfo st = new System.Diagnostics.ProcessStartInfo();
                    st.FileName = "RalnoRa.GC.Launcher.exe";
                    // Arguments starts empty, so the launcher gets no switches when the default
                    // file names are in use; with IniFile "other.ini" it receives "
                    // /IniFile=other.ini", leading space included.
                    if(Constant.IniFile != "xd.ini")
                    {
                        st.Arguments += " /IniFile=" + Constant.IniFile;
                    }
                    if (Constant.LicFile != "xd.lic")
                    {
                        st.Arguments += " /LicFile=" + Constant.LicFile;
                    }
                    Process.Start(st);
                }
                catch { }
                // The empty catch above means the shutdown runs whether or not the launcher
                // process could be started.
                Shutdown.Now();
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "XD", Language.Translate(39408));
            }

        }
        #endregion
    }
}
