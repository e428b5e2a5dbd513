/*
 * Builds a Gtk dialog that creates or edits a smart-connection credential configuration, then
 * hands the edited object to OnDataEnter listeners when OK is accepted. The constructor picks or
 * creates the configuration. MyBuild then turns its credentials into a type combo, a terminal
 * combo, an optional alias entry and a masked password entry. For the XD_ORDERS type it adds a
 * print-job table for subtotal and invoice coupons, either at build time or later when the type
 * combo switches to it, and FillMobilePrintJobScreenComponents copies the stored jobs into that
 * table. On OK the widgets are validated and written back into the same configuration object, and
 * UpdatePrintJobConfiguration rebuilds the print-job dictionary from the table. Combo indexes map
 * to connection types in both directions, using a different index layout depending on whether the
 * XD orders module can be used.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities.DeviceAuth;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    /// <summary>
    /// Dialog built on CommonFormUI's OK/Cancel form; FormButtonOK_Clicked overrides the base
    /// handling of its OK button.
    /// </summary>
    public class SmartConnectNewConnectionUI : CommonFormUI
    {
        #region Events
        
        /// <summary>
        /// Callback signature for OnDataEnter; the argument is the dialog's own _credentialsConfig,
        /// which is the object given to the constructor whenever one was passed.
        /// </summary>
        public delegate void OnOkClick(RalnoRa.Entities.TorveVoSmartConnectionConfiguration credentialsConfig);
        /// <summary>
        /// Raised only after OK passes the password and terminal checks and every field has been
        /// written back; a failed check never raises it.
        /// </summary>
        public event OnOkClick OnDataEnter;
        
        #endregion
        
        #region Components
        
        /// <summary>
        /// Its index layout depends on CanUseXDOrdersModule, with four entries when the module can
        /// be used and two otherwise; GetCredentialType decodes the selected index.
        /// </summary>
        private Gtk.ComboBox _cbConnectionType;
        /// <summary>
        /// Indexes line up one to one with GlobalVars.GlobalListTerminals, so on OK the selected
        /// index is used directly to fetch the terminal Id.
        /// </summary>
        private Gtk.ComboBox _cbConnectionTerminal;
        /// <summary>
        /// Created only when the credentials have a Device; otherwise it stays null and OK does not
        /// read it.
        /// </summary>
        private Gtk.Entry _entryConnectionAlias;
        private Gtk.Entry _entryConnectionPassword;
        
        /// <summary>
        /// The print-job widgets below are created only by MyBuildPrintJobs, so they stay null
        /// until the XD_ORDERS type is shown; the GetPrintJob helpers pick the subtotal or invoice
        /// widget of each pair.
        /// </summary>
        private Gtk.ComboBox _cbInvoicePrinterSetupCurrent;
        private Gtk.Entry _entryInvoiceLayout;
        private Gtk.ComboBox _cbSubTotalPrinterSetupCurrent;
        private Gtk.Entry _entrySubTotalLayout;
        private Gtk.Viewport _printJobsViewPort;
        private Gtk.Label _labelSubTotal;
        private Gtk.Label _labelInvoice;
        private XDctrNumbersWT _txtInvoicePrintCopies;
        /// <summary>
        /// Four column headers of the print-job table, filled left to right by
        /// MyBuildPrintJobsHeaderLabels.
        /// </summary>
        private Gtk.Label[] _printJobsHeaderLabels = new Gtk.Label[4];
        /// <summary>
        /// Exists only when GlobalVars.GlobalIsBrazil; its index is cast straight to and from
        /// MobilePrintingModule.
        /// </summary>
        private Gtk.ComboBox _mobilePrintingModuleComboBox;
        private Gtk.HBox _mobilePrintingModuleHBox;
        private XDctrNumbersWT _txtSubTotalPrintCopies;
        
        /// <summary>
        /// Label and top field widths both go through ViewUtils.scale, so every labelled row lines
        /// up in two columns.
        /// </summary>
        private readonly int _commonLabelWidth = ViewUtils.scale(200);
        private readonly int _topInteractiveFieldsCommonWidth = ViewUtils.scale(200);
        
        #endregion
        
        #region Variables
        
        private Gtk.VBox _mainVBox;
        /// <summary>
        /// Set once in the constructor and then changed in place by the form; it is the object
        /// handed to OnDataEnter.
        /// </summary>
        private readonly RalnoRa.Entities.TorveVoSmartConnectionConfiguration _credentialsConfig;
        
        #endregion
        
        #region Constructors
        
        /// <summary>
        /// An existing configuration that has credentials is edited as is, while null or a
        /// configuration without credentials gets a fresh credential record. The form is
        /// initialised and built only after _credentialsConfig is settled, since MyBuild reads it
        /// throughout.
        /// </summary>
        public SmartConnectNewConnectionUI(Gtk.Window parentForm, int formWidth, int formHeight, string formName, string formTitle, RalnoRa.Entities.TorveVoSmartConnectionConfiguration credentialsConfig = null) : base(parentForm, formWidth, formHeight, formName, formTitle)
        {
            if (credentialsConfig != null && credentialsConfig.Credentials != null)
            {
                // For POS_TERMINAL credentials, and for XD_ORDERS credentials when the XD orders
                // module can't be used, the constructor stops here, before Initialize and MyBuild
                // run.
                if (credentialsConfig.Credentials.Type == RalnoRa.Entities.SmartConnectionType.POS_TERMINAL
                    || (credentialsConfig.Credentials.Type == RalnoRa.Entities.SmartConnectionType.XD_ORDERS && !FunctionValidation.CanUseXDOrdersModule()))
                {
                    return;
                }
                this._credentialsConfig = credentialsConfig;
            }
            else
            {
                // A configuration without credentials is reused rather than replaced, so any
                // print-job settings it already holds are kept.
                if (credentialsConfig == null)
                {
                    this._credentialsConfig = new RalnoRa.Entities.TorveVoSmartConnectionConfiguration();
                }
                else
                {
                    this._credentialsConfig = credentialsConfig;
                }
                
                // New credentials get a fresh GUID, start inactive and flagged as new, use the
                // local IniFile.Terminal, and default to XD_ORDERS when that module is usable,
                // else SMART_CONNECT. The expiration comes from a moment one day ahead passed
                // through ToUnix.
                this._credentialsConfig.Credentials = new RalnoRa.Entities.TorveVoCredentials
                {
                    CredentialId = Guid.NewGuid().ToString(),
                    IsNew = true,
                    Active = false,
                    Username = SolroMex.Number,
                    ExpirationDate = DateTime.MinValue.ToUnix(DateTime.Now.AddDays(1)),
                    Type = FunctionValidation.CanUseXDOrdersModule() ? RalnoRa.Entities.SmartConnectionType.XD_ORDERS : RalnoRa.Entities.SmartConnectionType.SMART_CONNECT,
                    Terminal = IniFile.Terminal,
                };
            }
            
            // Sets the form up as an OK/Cancel form; FormButtonOK_Clicked below handles its OK
            // button.
            this.Initialize(FormType.OkCancelForm, true);

            MyBuild();
        }

        #endregion

        #region Form Building

        /// <summary>
        /// Stacks one row per field into _mainVBox, each row an HBox with a fixed-width,
        /// left-aligned label followed by its input. The finished box is then added to Content and
        /// everything is shown.
        /// </summary>
        private void MyBuild()
        {
            _mainVBox = new Gtk.VBox();
            
            Gtk.HBox HBox = new Gtk.HBox();
            Gtk.Label LabelTipoConexao = new Gtk.Label(Language.Translate(114)) {
                WidthRequest = _commonLabelWidth,
                Xalign = 0,
            };
            SkinUtilsUI.Font.SetLabelFont(LabelTipoConexao, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            // The list order must stay in step with the switch below and with GetCredentialType.
            // With the module, indexes 0 to 3 decode to XD_ORDERS, POS_TERMINAL, REMOTE_MANAGER
            // and SMART_CONNECT; without it, 0 is SMART_CONNECT and 1 is REMOTE_MANAGER.
            if (FunctionValidation.CanUseXDOrdersModule())
            {
                _cbConnectionType = new Gtk.ComboBox(new string[] {
                    Language.Translate(40721),
                    Language.Translate(39518),
                    Language.Translate(40723),
                    Language.Translate(40722),
                });
            }
            else
            {
                _cbConnectionType = new Gtk.ComboBox(new string[] {
                    Language.Translate(40722),
                    Language.Translate(40723),
                });
            }
            // Maps the stored type to a combo index matching the lists above; any other type
            // leaves Active at -1, and GetCredentialType then falls to its default
            // of SMART_CONNECT.
            switch (_credentialsConfig.Credentials.Type)
            {
                case RalnoRa.Entities.SmartConnectionType.XD_ORDERS:
                    _cbConnectionType.Active = 0;
                    break;
                case RalnoRa.Entities.SmartConnectionType.POS_TERMINAL:
                    _cbConnectionType.Active = 1;
                    break;
                case RalnoRa.Entities.SmartConnectionType.SMART_CONNECT:
                    // Example: with the module, SMART_CONNECT selects index 3, the last of four
                    // entries; without it, index 0, the first of two.
                    _cbConnectionType.Active = FunctionValidation.CanUseXDOrdersModule() ? 3 : 0;
                    break;
                case RalnoRa.Entities.SmartConnectionType.REMOTE_MANAGER:
                    _cbConnectionType.Active = FunctionValidation.CanUseXDOrdersModule() ? 2 : 1;
                    break;
            }
            _cbConnectionType.WidthRequest = _topInteractiveFieldsCommonWidth;
            HBox.PackStart(LabelTipoConexao, false, false, 0);
            HBox.PackStart(_cbConnectionType, false, false, 0);
            _mainVBox.PackStart(HBox, false, false, 5);
            
            HBox = new Gtk.HBox();
            Gtk.Label LabelConnectionTerminal = new Gtk.Label(Language.Translate(4029)) {
                WidthRequest = _commonLabelWidth,
                Xalign = 0,
            };
            SkinUtilsUI.Font.SetLabelFont(LabelConnectionTerminal, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            // Starts empty so the combo can still be built when no terminal list is loaded.
            string[] terminais = new string[] { };
            if (GlobalVars.GlobalListTerminals != null)
            {
                terminais = new string[GlobalVars.GlobalListTerminals.Count];
                for (int i = 0; i < GlobalVars.GlobalListTerminals.Count; i++)
                {
                    terminais[i] = GlobalVars.GlobalListTerminals[i].Description;
                }
            }
            _cbConnectionTerminal = new Gtk.ComboBox(terminais);
            // FindIndex gives -1 when the stored terminal is not in the list, leaving nothing
            // selected so OK shows the terminal warning. A null GlobalListTerminals also gives -1.
            _cbConnectionTerminal.Active = GlobalVars.GlobalListTerminals != null ? GlobalVars.GlobalListTerminals.FindIndex(x => x.Id == _credentialsConfig.Credentials.Terminal) : -1;
            _cbConnectionTerminal.WidthRequest = _topInteractiveFieldsCommonWidth;
            HBox.PackStart(LabelConnectionTerminal, false, false, 0);
            HBox.PackStart(_cbConnectionTerminal, false, false, 0);
            _mainVBox.PackStart(HBox, false, false, 5);
            
            // The alias row appears only for credentials tied to a device.
            if (_credentialsConfig.Credentials.Device != null)
            {
                HBox = new Gtk.HBox();
                Gtk.Label LabelConnectionAlias = new Gtk.Label(Language.Translate(103)) {
                    WidthRequest = _commonLabelWidth,
                    Xalign = 0,
                };
                SkinUtilsUI.Font.SetLabelFont(LabelConnectionAlias, false, SkinUtilsUI.Font.FontSize.Paragraph1);
                _entryConnectionAlias = new Gtk.Entry { Text = _credentialsConfig.Credentials.Device.Alias, WidthRequest = _topInteractiveFieldsCommonWidth };
                // Alias is read-only for XD_ORDERS, SMART_CONNECT and POS_TERMINAL, so only other
                // types such as REMOTE_MANAGER can rename the device here; OK still copies the
                // entry text back.
                if (this._credentialsConfig.Credentials.Type == RalnoRa.Entities.SmartConnectionType.XD_ORDERS
                    || this._credentialsConfig.Credentials.Type == RalnoRa.Entities.SmartConnectionType.SMART_CONNECT
                    || this._credentialsConfig.Credentials.Type == RalnoRa.Entities.SmartConnectionType.POS_TERMINAL)
                {
                    this._entryConnectionAlias.IsEditable = false;
                }
                HBox.PackStart(LabelConnectionAlias, false, false, 0);
                HBox.PackStart(_entryConnectionAlias, false, false, 0);
                _mainVBox.PackStart(HBox, false, false, 5);
            }
            
            HBox = new Gtk.HBox();
            Gtk.Label LabelConnectionSenha = new Gtk.Label(Language.Translate(66)) {
                WidthRequest = _commonLabelWidth,
                Xalign = 0,
            };
            SkinUtilsUI.Font.SetLabelFont(LabelConnectionSenha, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            // Visibility false masks the typed password; the eye icon beside the entry toggles it.
            _entryConnectionPassword = new Gtk.Entry() { Visibility = false, Text = _credentialsConfig.Credentials.Password, WidthRequest = _topInteractiveFieldsCommonWidth, };
            Gtk.EventBox EvConnectionSenhaCaractereEye = new Gtk.EventBox() { VisibleWindow = false, };
            EvConnectionSenhaCaractereEye.Add(ResourceManagerUtil.GetImage("diverse.view_image.png"));
            EvConnectionSenhaCaractereEye.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler(EvConnectionPasswordVisibility_ButtonReleaseEvent);
            HBox.PackStart(LabelConnectionSenha, false, false, 0);
            HBox.PackStart(_entryConnectionPassword, false, false, 0);
            HBox.PackStart(EvConnectionSenhaCaractereEye, false, false, 5);
            _mainVBox.PackStart(HBox, false, false, 5);
            
            // Print-job rows are built up front only for XD_ORDERS; other types get them later, in
            // OnConnectionTypeComboBoxChanged, once XD_ORDERS is picked.
            if (this._credentialsConfig.Credentials.Type == RalnoRa.Entities.SmartConnectionType.XD_ORDERS)
            {
                this.MyBuildPrintJobs(RalnoRa.Utils.SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.DADOS_WEB));
                this.FillMobilePrintJobScreenComponents(this._credentialsConfig);
            }
            
            // Hooked only after Active was set above, so setting the initial selection does not
            // fire the handler.
            _cbConnectionType.Changed += OnConnectionTypeComboBoxChanged;

            Content.Add(_mainVBox);
            this.ShowAll();
        }

        /// <summary>
        /// Builds the print-job section the first time XD_ORDERS is chosen, and after that only
        /// shows or hides it. Its widgets and their values are therefore kept when the type is
        /// switched back and forth.
        /// </summary>
        private void OnConnectionTypeComboBoxChanged(object sender, EventArgs e)
        {
            var isXdOrdersSelected = this.GetCredentialType() == RalnoRa.Entities.SmartConnectionType.XD_ORDERS;
            // A null viewport means MyBuildPrintJobs has never run.
            if (this._printJobsViewPort == null)
            {
                if (!isXdOrdersSelected)
                {
                    return;
                }
                this.MyBuildPrintJobs(RalnoRa.Utils.SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.DADOS_WEB));
                this.FillMobilePrintJobScreenComponents(this._credentialsConfig);
                // ShowAll makes the newly packed widgets visible, since the form was already shown
                // before they existed.
                this.ShowAll();
            }
            else
            {
                this._printJobsViewPort.Visible = isXdOrdersSelected;
                // The module row exists only in Brazil; see MyBuildPrintJobs.
                if (this._mobilePrintingModuleHBox != null)
                {
                    this._mobilePrintingModuleHBox.Visible = isXdOrdersSelected;
                }
            }
        }

        /// <summary>
        /// Lays out a grid with headers in row 1, the subtotal coupon in row 2 and the invoice
        /// coupon in row 3. Columns 0 to 3 hold the label, printer setup combo, layout entry and
        /// copies field. Both callers pass the DADOS_WEB module check as setEnabledTo, so the
        /// inputs are sensitive only when that module is active.
        /// </summary>
        private void MyBuildPrintJobs(bool setEnabledTo)
        {
            Gtk.Table tablePrintJobs = new Gtk.Table(3, 3, false)
            {
                Name = "tablePrintJobs",
                RowSpacing = 6,
                ColumnSpacing = 6,
                BorderWidth = 6
            };

            // Rows start at 1, so nothing is attached to row 0 of the table.
            uint tablePrintJobsVerticalCounter = 1;

            this.MyBuildPrintJobsHeaderLabels(tablePrintJobs, tablePrintJobsVerticalCounter);

            tablePrintJobsVerticalCounter++;

            this.MyBuildPrintJobsLabel(tablePrintJobs, "_labelSubTotal", ref this._labelSubTotal, tablePrintJobsVerticalCounter, 4089);
            this.MyBuildPrintJobsPrinterSetup(tablePrintJobs, "_cbSubTotalPrinterSetupCurrent", ref this._cbSubTotalPrinterSetupCurrent, tablePrintJobsVerticalCounter, setEnabledTo);
            this.MyBuildPrintJobsLayout(tablePrintJobs, "_entrySubTotalLayout", ref this._entrySubTotalLayout, tablePrintJobsVerticalCounter, setEnabledTo);
            this.MyBuildPrintJobsCopies(tablePrintJobs, "_txtSubTotalPrintCopies", ref this._txtSubTotalPrintCopies, tablePrintJobsVerticalCounter, setEnabledTo);

            tablePrintJobsVerticalCounter++;

            this.MyBuildPrintJobsLabel(tablePrintJobs, "_labelInvoice", ref this._labelInvoice, tablePrintJobsVerticalCounter, 4090);
            this.MyBuildPrintJobsPrinterSetup(tablePrintJobs, "_cbInvoicePrinterSetupCurrent", ref this._cbInvoicePrinterSetupCurrent, tablePrintJobsVerticalCounter, setEnabledTo);
            this.MyBuildPrintJobsLayout(tablePrintJobs, "_entryInvoiceLayout", ref this._entryInvoiceLayout, tablePrintJobsVerticalCounter, setEnabledTo);
            this.MyBuildPrintJobsCopies(tablePrintJobs, "_txtInvoicePrintCopies", ref this._txtInvoicePrintCopies, tablePrintJobsVerticalCounter, setEnabledTo);

            //add everything to viewport
            this._printJobsViewPort = new Gtk.Viewport()
            {
                ShadowType = Gtk.ShadowType.None,
                BorderWidth = 0
            };
            this._printJobsViewPort.ModifyBg(Gtk.StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.BorderColorMouseOut);
            this._printJobsViewPort.Add(tablePrintJobs);

            // Outside Brazil the mobile printing module row is never created, so
            // _mobilePrintingModuleHBox and its combo stay null.
            if (!GlobalVars.GlobalIsBrazil)
            {
                this._mainVBox.PackStart(this._printJobsViewPort, false, false, 10);
                return;
            }

            // In Brazil the module row ends up above the print-job table, because both are
            // appended to the end of _mainVBox in this order.
            this.AddMobilePrintingModuleComponentsToMainVBox();

            this._mainVBox.PackStart(this._printJobsViewPort, false, false, 10);
        }

        /// <summary>
        /// Adds the mobile printing module selector row, sensitive only when DADOS_WEB is active;
        /// its starting index 0 is overwritten by SetMobilePrintingModuleConfiguration.
        /// </summary>
        private void AddMobilePrintingModuleComponentsToMainVBox()
        {
            this._mobilePrintingModuleHBox = new Gtk.HBox();
            var labelMobilePrintingModule = new Gtk.Label(Language.Translate(46746))
            {
                WidthRequest = this._commonLabelWidth,
                Xalign = 0
            };
            SkinUtilsUI.Font.SetLabelFont(labelMobilePrintingModule, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            this._mobilePrintingModuleComboBox = new Gtk.ComboBox(this.GetEnumMobilePrintingModuleDisplayNames().ToArray())
            {
                WidthRequest = this._topInteractiveFieldsCommonWidth,
                Active = 0
            };
            this._mobilePrintingModuleHBox.PackStart(labelMobilePrintingModule, false, false, 0);
            this._mobilePrintingModuleHBox.PackStart(this._mobilePrintingModuleComboBox, false, false, 0);
            this._mobilePrintingModuleHBox.Sensitive = RalnoRa.Utils.SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.DADOS_WEB);
            this._mainVBox.PackStart(this._mobilePrintingModuleHBox, false, false, 5);
            this.ShowAll();
        }

        /// <summary>
        /// Collects display names for MobilePrintingModule values 0, 1, 2 and so on, stopping at
        /// the first undefined integer, so combo index i is enum value i. Example: if values 0, 1
        /// and 2 are defined and 3 is not, three names are listed, and a value 4 after that gap
        /// would be left out.
        /// </summary>
        private List<string> GetEnumMobilePrintingModuleDisplayNames()
        {
            var printingModuleDisplayNames = new List<string>();
            for (int i = 0; Enum.IsDefined(typeof(MobilePrintingModule), i); i++)
            {
                printingModuleDisplayNames.Add(RalnoRa.Utils.EnumExtensions.GetEnumDisplayName((MobilePrintingModule)i));
            }
            return printingModuleDisplayNames;
        }

        private void MyBuildPrintJobsHeaderLabels(Gtk.Table tablePrintJobs, uint verticalPosition)
        {
            this.MyBuildPrintJobsLabel(tablePrintJobs, "_printJobsHeaderLabels[0]", ref this._printJobsHeaderLabels[0], verticalPosition, 46188);
            this.MyBuildPrintJobsLabel(tablePrintJobs, "_printJobsHeaderLabels[1]", ref this._printJobsHeaderLabels[1], verticalPosition, 46189, 1);
            this.MyBuildPrintJobsLabel(tablePrintJobs, "_printJobsHeaderLabels[2]", ref this._printJobsHeaderLabels[2], verticalPosition, 46190, 2);
            this.MyBuildPrintJobsLabel(tablePrintJobs, "_printJobsHeaderLabels[3]", ref this._printJobsHeaderLabels[3], verticalPosition, 46191, 3);
        }

        /// <summary>
        /// Creates a translated, left-aligned label and attaches it to one cell of the given row.
        /// With leftAttachPosition 0 the column attach points stay where Add put the widget, the
        /// first column; the header labels pass 1 to 3 to move into later columns.
        /// </summary>
        private void MyBuildPrintJobsLabel(Gtk.Table tablePrintJobs, string elementName, ref Gtk.Label elementObject, uint verticalPosition, int idTranslation, uint leftAttachPosition = 0)
        {
            elementObject = new Gtk.Label()
            {
                Name = elementName,
                Xalign = 0,
                LabelProp = Language.Translate(idTranslation)
            };
            tablePrintJobs.Add(elementObject);
            // The Table indexer returns the child's packing properties, which are changed after
            // Add to move the widget into its cell.
            var rightComponentConfig = (Gtk.Table.TableChild)tablePrintJobs[elementObject];
            rightComponentConfig.TopAttach = verticalPosition;
            rightComponentConfig.BottomAttach = verticalPosition + 1;
            rightComponentConfig.XOptions = Gtk.AttachOptions.Fill;
            rightComponentConfig.YOptions = Gtk.AttachOptions.Fill;

            if (leftAttachPosition > 0)
            {
                rightComponentConfig.LeftAttach = leftAttachPosition;
                rightComponentConfig.RightAttach = leftAttachPosition + 1;
            }
        }

        /// <summary>
        /// Copies field in column 3 of the row; its Text is filled from the print job's Copies and
        /// parsed back on OK.
        /// </summary>
        private void MyBuildPrintJobsCopies(Gtk.Table tablePrintJobs, string elementName, ref XDctrNumbersWT elementObject, uint verticalPosition, bool setEnabledTo)
        {
            elementObject = new XDctrNumbersWT()
            {
                WidthRequest = 40,
                Events = Gdk.EventMask.ButtonPressMask,
                Name = elementName,
                MaxCharacters = 0,
                ShowValidationsIcon = false,
                FontSize = 0,
                Desabled = false,
                AceptNull = false,
                AceptNegativeSignal = false,
                Height = 0,
                Width = 0,
                Sensitive = setEnabledTo
            };
            tablePrintJobs.Add(elementObject);
            var rightComponentConfig = (Gtk.Table.TableChild)tablePrintJobs[elementObject];
            rightComponentConfig.TopAttach = verticalPosition;
            rightComponentConfig.BottomAttach = verticalPosition + 1;
            rightComponentConfig.LeftAttach = 3;
            rightComponentConfig.RightAttach = 4;
            rightComponentConfig.XOptions = Gtk.AttachOptions.Fill;
            rightComponentConfig.YOptions = Gtk.AttachOptions.Fill;
        }

        /// <summary>
        /// Free-text layout name in column 2; its text is trimmed when read back.
        /// </summary>
        private void MyBuildPrintJobsLayout(Gtk.Table tablePrintJobs, string elementName, ref Gtk.Entry elementObject, uint verticalPosition, bool setEnabledTo)
        {
            elementObject = new Gtk.Entry()
            {
                CanFocus = true,
                Name = elementName,
                Text = "",
                IsEditable = true,
                InvisibleChar = '●',
                Sensitive = setEnabledTo
            };
            tablePrintJobs.Add(elementObject);
            var comboBoxComponentConfig = (Gtk.Table.TableChild)tablePrintJobs[elementObject];
            comboBoxComponentConfig.TopAttach = verticalPosition;
            comboBoxComponentConfig.BottomAttach = verticalPosition + 1;
            comboBoxComponentConfig.LeftAttach = 2;
            comboBoxComponentConfig.RightAttach = 3;
            comboBoxComponentConfig.XOptions = Gtk.AttachOptions.Fill;
            comboBoxComponentConfig.YOptions = Gtk.AttachOptions.Fill;
        }

        /// <summary>
        /// Printer setup choice in column 1. The combo index is cast to and from PrintJobSetup, so
        /// the three entries must stay in that enum's order.
        /// </summary>
        private void MyBuildPrintJobsPrinterSetup(Gtk.Table tablePrintJobs, string elementName, ref Gtk.ComboBox elementObject, uint verticalPosition, bool setEnabledTo)
        {
            elementObject = new Gtk.ComboBox(new string[]
            {
                Language.Translate(46131),
                Language.Translate(46132),
                Language.Translate(46133),
            })
            {
                // Placeholder selection, replaced by the stored PrintSetupCurrent in
                // SetPrintJobConfiguration.
                Active = 0,
                WidthRequest = 220,
                Name = elementName,
                Sensitive = setEnabledTo,
            };

            tablePrintJobs.Add(elementObject);
            var comboBoxComponentConfig = (Gtk.Table.TableChild)tablePrintJobs[elementObject];
            comboBoxComponentConfig.TopAttach = verticalPosition;
            comboBoxComponentConfig.BottomAttach = verticalPosition + 1;
            comboBoxComponentConfig.LeftAttach = 1;
            comboBoxComponentConfig.RightAttach = 2;
            comboBoxComponentConfig.XOptions = Gtk.AttachOptions.Fill;
            comboBoxComponentConfig.YOptions = Gtk.AttachOptions.Fill;
        }

        #endregion
        
         #region Functions
        
        /// <summary>
        /// Each click on the eye icon flips the password entry between masked and plain text.
        /// </summary>
        private void EvConnectionPasswordVisibility_ButtonReleaseEvent(object o, Gtk.ButtonReleaseEventArgs args)
        {
            if (_entryConnectionPassword.Visibility)
            {
                _entryConnectionPassword.Visibility = false;
            }
            else
            {
                _entryConnectionPassword.Visibility = true;
            }
        }

        #endregion
        
        #region Button Events

        /// <summary>
        /// Checks for a non-empty password first, then a selected terminal; each failure shows a
        /// warning and keeps the dialog open. On success it writes the terminal, type, password,
        /// alias and print jobs into _credentialsConfig, raises OnDataEnter and destroys the form.
        /// </summary>
        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            if (string.IsNullOrEmpty(_entryConnectionPassword.Text))
            {
                MessageDG.ShowExclamation(this, "", Language.Translate(10490));
                return;
            }

            if (_cbConnectionTerminal.Active < 0)
            {
                MessageDG.ShowExclamation(this, "", Language.Translate(43018));
                return;
            }
            
            // The Id is taken only while the index is inside the list; otherwise the previous
            // Terminal value is kept.
            if (GlobalVars.GlobalListTerminals != null && GlobalVars.GlobalListTerminals.Count > _cbConnectionTerminal.Active)
            {
                this._credentialsConfig.Credentials.Terminal = GlobalVars.GlobalListTerminals[_cbConnectionTerminal.Active].Id;
            }
            // Type must be written before UpdatePrintJobConfiguration, which uses it to decide
            // whether print jobs are kept.
            this._credentialsConfig.Credentials.Type = this.GetCredentialType();
            this._credentialsConfig.Credentials.Password = _entryConnectionPassword.Text;
            
            if (_credentialsConfig.Credentials.Device != null)
            {
                this._credentialsConfig.Credentials.Device.Alias = _entryConnectionAlias.Text;
            }

            this.UpdatePrintJobConfiguration(this._credentialsConfig);
                
            if (OnDataEnter != null)
            {
                OnDataEnter(this._credentialsConfig);
            }
            
            Destroy();
        }

        /// <summary>
        /// Decodes the type combo index using the same module check MyBuild used to fill the list,
        /// so index 1 means POS_TERMINAL with the module and REMOTE_MANAGER without it.
        /// </summary>
        private RalnoRa.Entities.SmartConnectionType GetCredentialType()
        {
            switch (_cbConnectionType.Active)
            {
                case 0:
                    return RalnoRa.Utils.FunctionValidation.CanUseXDOrdersModule() ? RalnoRa.Entities.SmartConnectionType.XD_ORDERS : RalnoRa.Entities.SmartConnectionType.SMART_CONNECT;
                case 1:
                    return RalnoRa.Utils.FunctionValidation.CanUseXDOrdersModule() ? RalnoRa.Entities.SmartConnectionType.POS_TERMINAL : RalnoRa.Entities.SmartConnectionType.REMOTE_MANAGER;
                case 2:
                    return RalnoRa.Entities.SmartConnectionType.REMOTE_MANAGER;
                case 3:
                    return RalnoRa.Entities.SmartConnectionType.SMART_CONNECT;
                default:
                    return RalnoRa.Entities.SmartConnectionType.SMART_CONNECT;
            }
        }

        /// <summary>
        /// Loads the stored subtotal and invoice print jobs into their rows and makes the table
        /// visible; the module combo is filled only in Brazil because it exists only there.
        /// </summary>
        private void FillMobilePrintJobScreenComponents(RalnoRa.Entities.TorveVoSmartConnectionConfiguration credentialsConfig)
        {
            this.SetPrintJobConfiguration(credentialsConfig, PrintJobDocumentType.SubTotalCoupon);
            this.SetPrintJobConfiguration(credentialsConfig, PrintJobDocumentType.InvoiceCoupon);
            this._printJobsViewPort.Visible = true;
            if (GlobalVars.GlobalIsBrazil)
            {
                this.SetMobilePrintingModuleConfiguration(credentialsConfig);
            }
        }

        /// <summary>
        /// The module choice is read from the subtotal coupon job alone, and
        /// AssembleMobileDevicePrintJobConfiguration writes the same combo value to both jobs. With
        /// no subtotal job the combo stays at index 0.
        /// </summary>
        private void SetMobilePrintingModuleConfiguration(RalnoRa.Entities.TorveVoSmartConnectionConfiguration credentialsConfig)
        {
            MobileDevicePrintJobConfiguration mobileDevicePrintJobConfiguration;
            if (!credentialsConfig.GetPrintJob().GetPrintJobs().TryGetValue(PrintJobDocumentType.SubTotalCoupon, out mobileDevicePrintJobConfiguration))
            {
                this._mobilePrintingModuleComboBox.Active = 0;
                return;
            }

            this._mobilePrintingModuleComboBox.Active = (int)mobileDevicePrintJobConfiguration.PrintingModule;
        }

        /// <summary>
        /// Fills one row from the stored job for that document type. When none exists, a default
        /// job for that type is created and added to the configuration, so the configuration holds
        /// both document types once the form is filled.
        /// </summary>
        private void SetPrintJobConfiguration(RalnoRa.Entities.TorveVoSmartConnectionConfiguration credentialsConfig, RalnoRa.Entities.DeviceAuth.PrintJobDocumentType printJobDocumentType)
        {
            MobileDevicePrintJobConfiguration mobileDevicePrintJobConfiguration;
            if (!credentialsConfig.GetPrintJob().GetPrintJobs().TryGetValue(printJobDocumentType, out mobileDevicePrintJobConfiguration))
            {
                mobileDevicePrintJobConfiguration = new MobileDevicePrintJobConfiguration(printJobDocumentType);
                credentialsConfig.PrintJob.PrintJobs.Add(mobileDevicePrintJobConfiguration.PrintDocType, mobileDevicePrintJobConfiguration);
            }

            this.GetPrintJobSetupComboBox(printJobDocumentType).Active = (int)mobileDevicePrintJobConfiguration.PrintSetupCurrent;
            this.GetPrintJobCopiesNumbersWT(printJobDocumentType).Text = mobileDevicePrintJobConfiguration.Copies.ToString();
            this.GetPrintJobLayoutEntry(printJobDocumentType).Text = mobileDevicePrintJobConfiguration.Layout;
        }

        /// <summary>
        /// Rebuilds the print-job dictionary from the screen. It is emptied first and only
        /// XD_ORDERS gets the two jobs back, so any other type is saved with no print jobs.
        /// </summary>
        private void UpdatePrintJobConfiguration(RalnoRa.Entities.TorveVoSmartConnectionConfiguration credentialsConfig)
        {
            credentialsConfig.GetPrintJob().GetPrintJobs().Clear();

            if (credentialsConfig.Credentials.Type != RalnoRa.Entities.SmartConnectionType.XD_ORDERS)
            {
                return;
            }

            credentialsConfig.PrintJob.PrintJobs.Add(PrintJobDocumentType.SubTotalCoupon, this.AssembleMobileDevicePrintJobConfiguration(PrintJobDocumentType.SubTotalCoupon));
            credentialsConfig.PrintJob.PrintJobs.Add(PrintJobDocumentType.InvoiceCoupon, this.AssembleMobileDevicePrintJobConfiguration(PrintJobDocumentType.InvoiceCoupon));
        }

        /// <summary>
        /// Example: a valid copies field showing 3 gives Copies 3, while an invalid field falls
        /// back to "1". Outside Brazil PrintingModule is enum value 0, since the module combo does
        /// not exist there.
        /// </summary>
        private MobileDevicePrintJobConfiguration AssembleMobileDevicePrintJobConfiguration(PrintJobDocumentType printJobDocumentType)
        {
            var xdctrNumbersWT = this.GetPrintJobCopiesNumbersWT(printJobDocumentType);
            return new MobileDevicePrintJobConfiguration(printJobDocumentType)
            {
                PrintSetupCurrent = (PrintJobSetup)this.GetPrintJobSetupComboBox(printJobDocumentType).Active,
                Copies = Convert.ToInt32(xdctrNumbersWT.IsValid ? xdctrNumbersWT.Text : "1"),
                Layout = this.GetPrintJobLayoutEntry(printJobDocumentType).Text.Trim(),
                PrintingModule = (MobilePrintingModule)(GlobalVars.GlobalIsBrazil ? this._mobilePrintingModuleComboBox.Active : 0),
            };
        }

        /// <summary>
        /// Maps a document type to its widget: SubTotalCoupon picks the subtotal widget and any
        /// other type the invoice one. The two helpers below follow the same rule.
        /// </summary>
        private Gtk.ComboBox GetPrintJobSetupComboBox(PrintJobDocumentType printJobDocumentType)
        {
            return printJobDocumentType == PrintJobDocumentType.SubTotalCoupon ? this._cbSubTotalPrinterSetupCurrent : this._cbInvoicePrinterSetupCurrent;
        }

        private XDctrNumbersWT GetPrintJobCopiesNumbersWT(PrintJobDocumentType printJobDocumentType)
        {
            return printJobDocumentType == PrintJobDocumentType.SubTotalCoupon ? this._txtSubTotalPrintCopies : this._txtInvoicePrintCopies;
        }

        private Gtk.Entry GetPrintJobLayoutEntry(PrintJobDocumentType printJobDocumentType)
        {
            return printJobDocumentType == PrintJobDocumentType.SubTotalCoupon ? this._entrySubTotalLayout : this._entryInvoiceLayout;
        }
        
        #endregion
    }
}
