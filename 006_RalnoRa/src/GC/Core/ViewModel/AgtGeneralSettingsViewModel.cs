using System;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The AGT (Angolan tax authority) settings screen: the environment the electronic invoices
    /// go to (production, or the test environment) and the test of the company's key pair. The
    /// settings are the stored AgtGeneralSettings (GlobalVars.GlobalAGTSettings, read when the
    /// screen opens if not read yet).
    /// </summary>
    public class AgtGeneralSettingsViewModel : BindableBase
    {
        private bool _isProduction;

        public event EventHandler CloseViewRequest;
        public event EventHandler<ExecuteWithWaitingDialogEventArgs> ExecuteWithWaitingDialog;

        public AgtGeneralSettingsViewModel()
        {
            GlobalVars.LoadAGTSettingsIfMissing();
            _isProduction = GlobalVars.GlobalAGTSettings.IsBaseUrl;
        }

        /// <summary>The production environment (otherwise the test one).</summary>
        public bool IsProduction
        {
            get { return _isProduction; }
            set { SetProperty(ref _isProduction, value, "IsProduction"); }
        }

        /// <summary>Stores the environment chosen, then asks the screen to close.</summary>
        public void SaveConfig()
        {
            GlobalVars.GlobalAGTSettings.IsBaseUrl = IsProduction;
            new ConfigProvider().Save(GlobalVars.GlobalAGTSettings);
            CloseViewRequest?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Tests, behind the waiting dialog, that the stored private and public keys belong
        /// together, and tells the result.
        /// </summary>
        public bool TestCommunication()
        {
            bool valid = false;
            Action test = () => valid = AgtSignatureService.TestKeyPair(GlobalVars.GlobalAGTSettings);
            if (ExecuteWithWaitingDialog != null)
                ExecuteWithWaitingDialog(this, new ExecuteWithWaitingDialogEventArgs("AGT", test));
            else
                test();
            MessageDispatcher.ViewMessage(valid ? ViewMessageImage.Information : ViewMessageImage.Error, "AGT", valid ? "OK" : Language.Translate(35858));
            return valid;
        }
    }
}
