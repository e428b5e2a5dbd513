/*
 * Builds a read-only view of the values held in SolroMex. The constructor formats translation
 * 36100 once, with seventeen positional values, into the License text. It also fills the client
 * name and the application version. There is no model or presenter, and every command is allowed.
 * The only menu action is an exit button that asks the host to close the view.
 */
using System;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.License;

namespace RalnoRa.GC.Core.ViewModel
{
    public class LicenseViewModel : ViewModelBase<XConfigBE>
    {

        /// ------------------------------------------------------------
        #region Fields
        private MenuGroups _menu; 
        /// <summary>
        /// Holds the fully formatted text that the constructor builds; License exposes it.
        /// </summary>
        private String _licenseXDProgram;
        private string _informationText;
        private string _version;
        #endregion

        /// ------------------------------------------------------------
        #region CTors
        public LicenseViewModel()
        {
            // Only one instance of this view may be open at a time.
            AllowMultipleInstances = false;
            String activationPeriod;
            // The comparison uses the clock at construction time, and the text is never rebuilt
            // afterwards. A protection date that lapses while the view is open still shows the
            // phrase from translation 38309.
            if (SolroMex.XDActiveProtectionDate >= DateTime.Now)
                activationPeriod = Language.Translate(38309);
            else
                activationPeriod = Language.Translate(38310);

            // Argument order must match placeholders {0} to {16} in translation 36100. The partner
            // slot uses SubPartnerName whenever SubPartnerKeyId is non-empty, and PartnerName
            // otherwise. Dates are formatted as yyyy-MM-dd regardless of culture.
            _licenseXDProgram = Language.Translate(36100,
                                                    SolroMex.XDProgram.ToString(),   //{0} XD Program
                                                    SolroMex.Number,          //{1} Licence Number
                                                    SolroMex.CreationDate.ToString("yyyy-MM-dd"),   //{2} Creation Date
                                                    SolroMex.DateWork.ToString("yyyy-MM-dd"),       //{3} App Start Date
                                                    SolroMex.ClientComercialName,   //{4} Comercial name
                                                    SolroMex.ClientFiscalName,   //{5} Fiscal name
                                                    SolroMex.ClientAddress,   //{6} Client Address
                                                    SolroMex.ClientPostalCode,   //{7} Client Postal Code
                                                    SolroMex.ClientCity,   //{8} Client City
                                                    SolroMex.ClientCountryCode.ToString(),   //{9} Client Country Code
                                                    SolroMex.ClientCountry,   //{10} Client Country
                                                    SolroMex.ClientVat,   //{11} Client VAT
                                                    SolroMex.ClientEmail,   //{12} Client Email
                                                    SolroMex.ClientPhoneNumber,   //{13} Client Phone Number
                                                    string.IsNullOrEmpty(SolroMex.SubPartnerKeyId) ? SolroMex.PartnerName : SolroMex.SubPartnerName,   //{14} Partner name
                                                    SolroMex.XDActiveProtectionDate.ToString("yyyy-MM-dd"),   //{15} Activation Period End date
                                                    activationPeriod   //{16} Activate code as expired or not
                                                    );
            // These go through the property setters rather than the fields, so change
            // notifications are raised for both.
            InformationText = SolroMex.ClientComercialName;
            Version = Constant.ApplicationVersion;
        }
        #endregion

        /// ------------------------------------------------------------
        #region Properties
        public override Entities.XConfigBE Model
        {
            // There is no entity behind this view; BaseModel forwards this null and BasePresenter
            // is null as well.
            get { return null; }

        }

        public override PresenterBase<Entities.XConfigBE> Presenter
        {
            get { return null; }

        }

        public override Type ModelType
        {
            get { return typeof(XConfigBE); }
        }

        public override string Title
        {
            get { return Language.Translate(31089); }
        }

        public override Framework.MenuGroups Menu
        {
            get
            {
                // The menu is built lazily on the first read; later reads return the same
                // instance.
                if (_menu == null)
                {
                    CreateMenu();
                }
                return _menu;
            }
        }

        #region Fields
        ///------------------------------------------------------------
        public string License
        {
            get
            {
                return _licenseXDProgram;
            }
            set
            {
                // Setting this does not raise a change notification, so bound controls keep
                // showing the old text.
                _licenseXDProgram = value;
            }
        }

        public string XDProduct
        {
            get
            {
                // Recomputed on every read with the current IniFile.Lang, so a language change
                // shows up on the next binding refresh.
                var lang = IniFile.Lang;
                var value = Converter.ProductToName(SolroMex.XDProduct, lang);
                // When the converter returns the literal "Não Valido", the property returns an
                // empty string instead.
                if(value == "Não Valido")
                {
                    return "";
                }
                return value;
            }
        }
      
        public string InformationText 
        {
            get { return _informationText; }
            set
            {
                _informationText = value;
                RaisePropertyChanged("InformationText");
            }
        }

        public string Version
        {
            get { return _version; }
            set 
            {
                _version = value;
                RaisePropertyChanged("Version");
            }
        }

        #endregion

        #endregion

        /// ------------------------------------------------------------
        #region Methods

        /// <summary>
        /// Creates and adds the custom menu items for the ViewModel instance.
        /// </summary>
        private void CreateMenu()
        {
            // The structure is MenuGroups (captioned with Title), then group "Options", then inner
            // group "optionsLicense", then one "exit" button wired to cancel. Both groups use
            // caption 36101.
            _menu = new MenuGroups();
            _menu.Caption = Title;

            MenuGroup menuItemOptions = new MenuGroup("Options", Language.Translate(36101));

            MenuGroup gpOptions = new MenuGroup("optionsLicense", Language.Translate(36101));

            gpOptions.Items.Add(CreateMenuButton("exit", Language.Translate(36102), "exit",
                                "16x16/cancel.png", "32x32/cancel.png", cancel));

            menuItemOptions.Items.Add(gpOptions);
            _menu.Items.Add(menuItemOptions);
        }

        private void cancel(CommandParameter param)
        {
            // cancel ignores its parameter and simply forwards to CloseView.
            CloseView(null);
        }

        private void CloseView(CommandParameter param)
        {
            RaiseViewClosureRequest(false);
        }

        protected override bool CanExecute(CommandParameter param)
        {
            // Every command is enabled, whatever the parameter, including null.
            return true;
        }

        public override PresenterBase BasePresenter
        {
            get { return null; }
        }

        public override object BaseModel
        {
            get { return Model; }
        }

        #endregion
    }
}
