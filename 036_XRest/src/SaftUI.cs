/*
 * A modal, undecorated GTK dialog for exporting SAF-T files. It collects a date range, an output
 * folder, a file name, a company identifier and a format, then produces the file through the
 * exportation manager for the value of SolroMex.ClientCountryCode. The constructors set the mode
 * flags and the window height, and MyBuild builds the layout row by row by refilling and packing
 * the shared _MainHBox field. An export runs on a BackgroundWorker, and its completion handler
 * goes back to the GTK main loop to record, validate and optionally upload the file. Validation,
 * e-mail and submission rebuild the path with GetFilePath from whatever the controls show at that
 * moment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Data;
using System.Text;
using Mono.Data.Sqlite;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business.SAFT;
using RalnoRa;
using SaftExportationManager = RalnoRa.Business.Exportation.SaftExportationManager;
using Gtk;
using NLog;
using Utils = RalnoRa.Utils;
using RalnoRa.Framework;
using RalnoRa.Business.SAFT.SAFTMZ;
using XRest.Util;
using RalnoRa.Business.SAFT.SAFTAO;
using System.Text.RegularExpressions;

namespace XRest
{
    public class SaftUI : Gtk.Window
    {
        /// <summary>
        /// Used for invoicing, simplified and goods-movement exports and for the non-AO stock
        /// inventory. The height starts at the field's scaled 505 and becomes a scaled 475 for
        /// stock. Each optional checkbox row that will be shown then adds a scaled 25. For example,
        /// a full invoicing export shows both rows and ends at 505+25+25 = 555 before scaling,
        /// while stock hides both rows and stays at 475.
        /// </summary>
        public SaftUI(Gtk.Window parent, bool simplifiedSAFT, bool onlyMovementsOfGoods, List<DocumentHeaderBE> partialMovementOfGoodsList, DateTime initialDate, DateTime finalDate, bool isStock) : base(Gtk.WindowType.Toplevel)
        {
            this.Decorated = false;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.TransientFor = parent;
            this.Modal = true;
            this.WindowPosition = WindowPosition.CenterAlways;
            _saftVersion = SaftPTVersion.Version_1_04;
            _isSimplifiedSAFT = simplifiedSAFT;
            _isOnlyMovementOfGoods = onlyMovementsOfGoods;
            _partialMovementOfGoodsList = partialMovementOfGoodsList;
            _isStock = isStock;


            // The simplified flag also serves as the MZ sales flag. ExportSAFTMZ only writes a
            // file when this flag is true.
            this._isMZSales = simplifiedSAFT;
            if (_isStock)
            {
                _height = RalnoRa.Utils.ViewUtils.scaleHeight(475);
            }
            // These checks read _isStock and _isOnlyMovementOfGoods, so they must run after those
            // fields are assigned above. The same checks later decide whether the rows are packed,
            // which keeps the height in step with the content.
            _height += IsUploadXDCloudVisible() ? RalnoRa.Utils.ViewUtils.scaleHeight(25) : 0;
            _height += IsExportAccountancyMapVisible() ? RalnoRa.Utils.ViewUtils.scaleHeight(25) : 0;
            this.WidthRequest = _width;
            this.HeightRequest = _height;
            // _xconfig must be loaded before MyBuild, because AddCompanyIdLabel fills the company
            // entry from _xconfig.CompanyID.
            RalnoRa.Data.XConfigMemoryHelper mHelper = new RalnoRa.Data.XConfigMemoryHelper();
            _xconfig = mHelper.Get(RalnoRa.Utils.IniFile.ConfigID);

            MyBuild(initialDate, finalDate);
        }

        /// <summary>
        /// Used for the AO sales, purchase and inventory exports. An AO inventory also counts as
        /// stock, so every _isStock branch applies to it as well. The height is not reduced to 475
        /// here. Both dates passed to MyBuild are DateTime.Now, so GetSaftFileName uses the current
        /// year.
        /// </summary>
        public SaftUI(Gtk.Window parent, bool simplifiedSAFT, bool isAOSales, bool isAOInventory = false) : base(Gtk.WindowType.Toplevel)
        {
            this.Decorated = false;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.TransientFor = parent;
            this.Modal = true;
            this.WindowPosition = WindowPosition.CenterAlways;
            _saftVersion = SaftPTVersion.Version_1_04;
            _isSimplifiedSAFT = simplifiedSAFT;
            // This overwrites the field initializer, which derives the value from the country
            // code. With this constructor the caller's argument decides whether sales or purchases
            // are exported.
            _isAOSales = isAOSales;
            _isAOInventory = isAOInventory;
            _isStock = isAOInventory;

            _height += IsUploadXDCloudVisible() ? RalnoRa.Utils.ViewUtils.scaleHeight(25) : 0;
            _height += IsExportAccountancyMapVisible() ? RalnoRa.Utils.ViewUtils.scaleHeight(25) : 0;
            this.WidthRequest = _width;
            this.HeightRequest = _height;
            RalnoRa.Data.XConfigMemoryHelper mHelper = new RalnoRa.Data.XConfigMemoryHelper();
            _xconfig = mHelper.Get(RalnoRa.Utils.IniFile.ConfigID);

            MyBuild(DateTime.Now, DateTime.Now);
        }

        /// <summary>
        /// Builds the whole window. The order of the calls matters: _EntryFileName must exist
        /// before CreateDateRangeInputs, because the simplified start-date control appends a period
        /// to the file name.
        /// </summary>
        private void MyBuild(DateTime initialDate, DateTime finalDate)
        {
            Gtk.Fixed fixedBackground = new Gtk.Fixed();
            this.Add(fixedBackground);
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixedBackground, _width, _height);

            _MainHBox = new Gtk.HBox();

            Gtk.VBox v = new Gtk.VBox();
            v.SetSizeRequest(_width, _height);
            v.BorderWidth = (uint)RalnoRa.Utils.ViewUtils.scaleHeight(15);

            Gtk.Frame frameVersions = new Gtk.Frame(RalnoRa.Utils.Localization.Language.Translate(30887));
            SkinUtilsUI.Font.SetLabelFont((frameVersions.Children[0] as Gtk.Label), false, SkinUtilsUI.Font.FontSize.Paragraph1);

            // Active is set in the object initializer, before Changed is attached, so
            // CbSaftVersion_Changed does not run for the initial selection and _saftVersion keeps
            // the constructor's Version_1_04. For tz244 and tz258 the list has a single entry,
            // which is why index 0 is selected.
            Gtk.ComboBox cbSaftVersions = new Gtk.ComboBox(GetSaftVersions())
            {
                Active = (RalnoRa.Utils.SolroMex.ClientCountryCode == (int)RalnoRa.Utils.CountryCode.tz244 || RalnoRa.Utils.SolroMex.ClientCountryCode == (int)RalnoRa.Utils.CountryCode.tz258) ? 0 : 1
            };
            cbSaftVersions.Changed += new EventHandler(CbSaftVersion_Changed);
            cbSaftVersions.WidthRequest = RalnoRa.Utils.ViewUtils.scale(200);
            cbSaftVersions.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(45);

            Gtk.HBox hboxProgressSaft = new Gtk.HBox();
            hboxProgressSaft.PackStart(cbSaftVersions, true, false, 5);

            frameVersions.Add(hboxProgressSaft);

            v.PackStart(frameVersions, false, true, 5);


            // PrepareMainUILayout leaves its last row (the folder combo) in _MainHBox. The browse
            // button below is added to that same row before it is packed. The conservatory row
            // built there uses the _keyboardButton instance from the field initializer, because
            // the field is only replaced further down.
            PrepareMainUILayout(v);



            //output folder path

            BrowseButton = new XDctrButtonWT();
            Gdk.Pixbuf pixbuf = new Gdk.Pixbuf(Constant.PathImageControls + "internal_drive.png");
            BrowseButton.Image = pixbuf;
            BrowseButton.WidthRequest = RalnoRa.Utils.ViewUtils.scale(40);
            BrowseButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(HandleBrowsButtonClicked);
            _MainHBox.PackStart(BrowseButton, false, false, 5);
            v.PackStart(_MainHBox, false, false, 5);

            _MainHBox = new Gtk.HBox();

            Gtk.Label l = new Gtk.Label(RalnoRa.Utils.Localization.Language.Translate(30634));
            l.Xalign = 0;
            l.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);
            SkinUtilsUI.Font.SetLabelFont(l, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            _MainHBox.PackStart(l, false, false, 5);

            _EntryFileName = new Gtk.Entry(GetSaftFileName(finalDate));
            _EntryFileName.WidthRequest = RalnoRa.Utils.ViewUtils.scale(250);
            _EntryFileName.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(45);
            _MainHBox.PackStart(_EntryFileName, true, true, 5);

            // Replaces the field with a fresh button for the file-name row. The earlier instance
            // stays in the company-identifier row.
            _keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
            _keyboardButton.Clicked += delegate {
                // The entry is passed by ref, so the keyboard window works on the same field
                // object.
                new KeyboardWT(this, ref _EntryFileName, false, true);
            };
            _MainHBox.PackStart(_keyboardButton, false, false, 5);

            v.PackStart(_MainHBox, false, false, 5);


            _MainHBox = new Gtk.HBox();

            // CreateDateRangeInputs packs the label row and leaves the date-control row in
            // _MainHBox. The year combo is added to that row, and the row is packed below.
            CreateDateRangeInputs(v, initialDate, finalDate, out UserStartDate, out UserEndDate);

            // Builds the list of years in descending order from the current year back to 2012. If
            // the current year is Y, the array has Y-2012+1 slots, and slot Y-i holds year i. Slot
            // 0 is therefore Y and the last slot is 2012, so Active = 0 selects the current year.
            int[] yrs = new int[DateTime.Now.Year - 2012 + 1];
            for (int i = 2012; i <= DateTime.Now.Year; i++)
            {
                yrs[DateTime.Now.Year - i] = i;
            }
            _cbYear = new Gtk.ComboBox();

            Gtk.CellRendererText TextRenderer = new Gtk.CellRendererText();
            TextRenderer.FontDesc = Pango.FontDescription.FromString("Arial " + RalnoRa.Utils.ViewUtils.scaleHeight(12));
            TextRenderer.Alignment = Pango.Alignment.Center;
            TextRenderer.Xalign = 0.5f;
            _cbYear.PackStart(TextRenderer, true);
            _cbYear.AddAttribute(TextRenderer, "text", 0);

            Gtk.ListStore _ListStoreYear = new Gtk.ListStore(typeof(string));
            _cbYear.Model = _ListStoreYear;

            for (int i = 0; i < yrs.Length; i++)
            {
                _ListStoreYear.AppendValues(yrs[i].ToString());
            }
            _cbYear.Active = 0;

            _cbYear.WidthRequest = RalnoRa.Utils.ViewUtils.scale(200);
            _cbYear.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(45);

            // The year combo is shown only in the case where the date controls are hidden:
            // protection expired and a full invoicing export. CreateSaftManager applies the same
            // condition when it reads the combo. The combo is always created, because DisableUI
            // and InitWindow touch it.
            if (RalnoRa.Utils.SolroMex.IsActiveProtectionExpired && !_isSimplifiedSAFT && !_isOnlyMovementOfGoods && !_isStock)
                _MainHBox.PackStart(_cbYear, true, false, 5);
            v.PackStart(_MainHBox, false, false, 5);

            _MainHBox = new Gtk.HBox();
            Gtk.Label lUploadXDCloud = new Gtk.Label(RalnoRa.Utils.Localization.Language.Translate(47146));
            SkinUtilsUI.Font.SetLabelFont(lUploadXDCloud, false, SkinUtilsUI.Font.FontSize.Paragraph1);

            // The checkbox can only be ticked when the cloud service is active. It is created even
            // when its row is hidden, because the completion handlers read its Value.
            this._uploadXDCloud = new CheckBoxXD()
            {
                Sensitive = GlobalVars.IsXDCloudActive
            };
            if (IsUploadXDCloudVisible())
            {
                _MainHBox.PackStart(lUploadXDCloud, false, false, 5);
                _MainHBox.PackStart(_uploadXDCloud, false, false, 5);
                v.PackStart(_MainHBox, false, false, 5);
            }

            _MainHBox = new Gtk.HBox();
            Gtk.Label lExportAccountancyMap = new Gtk.Label("Exportar Mapa de Contabilidade");
            SkinUtilsUI.Font.SetLabelFont(lExportAccountancyMap, false, SkinUtilsUI.Font.FontSize.Paragraph1);

            // Always created, because HandleExportButtonClicked reads _exportAccountancyMap.Value
            // even when the row is not shown.
            this._exportAccountancyMap = new CheckBoxXD();
            if (IsExportAccountancyMapVisible())
            {
                _MainHBox.PackStart(lExportAccountancyMap, false, false, 5);
                _MainHBox.PackStart(_exportAccountancyMap, false, false, 5);
                v.PackStart(_MainHBox, false, false, 5);
            }

            _MainHBox = new Gtk.HBox();

            progressBar = new Gtk.ProgressBar();
            progressBar.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(25);
            _MainHBox.PackStart(progressBar, true, true, 5);

            v.PackStart(_MainHBox, false, false, 5);

            _MainHBox = new Gtk.HBox();

            DataBaseValidationButton = new XDctrButtonWT
            {
                Text = RalnoRa.Utils.Localization.Language.Translate(47057),
                HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(45)
            };

            DataBaseValidationButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(HandleSaftDataBaseValidationButtonClicked);
            // Database validation is not offered for stock or AO inventory, although the button is
            // still created for the sensitivity toggles.
            if (!this._isStock && !this._isAOInventory)
            {
                _MainHBox.PackStart(DataBaseValidationButton, false, false, 5);
            }


            SubmitSaftButton = new XDctrButtonWT
            {
                Text = RalnoRa.Utils.Localization.Language.Translate(33929),
                HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(45),
                Sensitive = false

            };

            SubmitSaftButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(HandleSubmitSaftButtonClicked);
            _MainHBox.PackStart(SubmitSaftButton, false, false, 5);

            SendEmailButton = new XDctrButtonWT();
            SendEmailButton.Text = RalnoRa.Utils.Localization.Language.Translate(44244);
            SendEmailButton.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(45);
            SendEmailButton.Sensitive = false;
            SendEmailButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(HandleSendEmailButtonClicked);
            _MainHBox.PackStart(SendEmailButton, false, false, 5);

            ExportButton = new XDctrButtonWT(ButtonType.Ok);
            ExportButton.Text = RalnoRa.Utils.Localization.Language.Translate(30313);
            ExportButton.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(45);
            ExportButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(HandleExportButtonClicked);
            // PackEnd places items from the right edge inward, so Export ends up rightmost, then
            // Cancel, then Validate.
            _MainHBox.PackEnd(ExportButton, false, false, 5);

            CancelButton = new XDctrButtonWT(ButtonType.Cancel);
            CancelButton.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(45);
            CancelButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(HandleCancelButtonClicked);
            _MainHBox.PackEnd(CancelButton, false, false, 5);

            ValidateButton = new XDctrButtonWT(ButtonType.Normal);
            // Validate is hidden for tz258 and for AO inventory. The button still exists, so
            // DisableUI and InitWindow can toggle it without null checks.
            if (RalnoRa.Utils.SolroMex.ClientCountryCode != (int)RalnoRa.Utils.CountryCode.tz258 && !_isAOInventory)
            {
                ValidateButton.Text = RalnoRa.Utils.Localization.Language.Translate(4116);
                ValidateButton.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(45);
                ValidateButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(HandleValidateButtonClicked);
                _MainHBox.PackEnd(ValidateButton, false, false, 5);
            }

            v.PackEnd(_MainHBox, false, false, 5);

            fixedBackground.Put(v, 0, 0);

            // ShowAll makes every packed widget visible, so Submit and Send Email are hidden again
            // right after. Only ActivateButtons shows them again, after a successful validation.
            this.ShowAll();

            SubmitSaftButton.Visible = false;
            SendEmailButton.Visible = false;
        }

        Gtk.ProgressBar progressBar;
        Gtk.ComboBoxEntry _ComboFilePath;
        Gtk.Entry _EntryFileName;
        XDctrButtonWT BrowseButton;
        XDctrButtonWT ExportButton;
        XDctrButtonWT CancelButton;
        XDctrButtonWT SubmitSaftButton;
        XDctrButtonWT SendEmailButton;
        XDctrButtonWT ValidateButton;
        XDctrButtonWT DataBaseValidationButton;
        private CheckBoxXD _uploadXDCloud;
        private CheckBoxXD _exportAccountancyMap;
        /// <summary>
        /// This initializer instance is the one that AddConservatoryEntry wires to the
        /// company-identifier entry, because it runs before MyBuild replaces the field.
        /// </summary>
        XDctrButtonWT _keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);

        XDctrDateCalendarWT UserStartDate;
        XDctrDateCalendarWT UserEndDate;


        Gtk.ComboBox _cbYear;
        Gtk.Label _companyIdLabel;
        Gtk.Entry _entryconservatoryNumber;
        Gtk.HBox _MainHBox;
        Gtk.RadioButton _xmlRadio;
        Gtk.RadioButton _csvRadio;
        Gtk.RadioButton _excelRadio;
        /// <summary>
        /// Holds the target path. It is set in HandleExportButtonClicked and overwritten each time
        /// GetFilePath runs. The worker completion handlers read it.
        /// </summary>
        string _fullPath;

        /// <summary>
        /// Path of the accountancy-map PDF from the last export, or empty when none was generated.
        /// The e-mail handler and the cloud upload read it.
        /// </summary>
        private string _accountancyMapFullPath;

        readonly int _width = RalnoRa.Utils.ViewUtils.scale(700);
        int _height = RalnoRa.Utils.ViewUtils.scaleHeight(505);

        readonly XConfigBE _xconfig;
        private readonly bool _isSimplifiedSAFT;
        private readonly bool _isAOSales = RalnoRa.Utils.SolroMex.ClientCountryCode == (int)RalnoRa.Utils.CountryCode.tz244;
        private SaftPTVersion _saftVersion;
        private readonly bool _isOnlyMovementOfGoods;
        private readonly List<DocumentHeaderBE> _partialMovementOfGoodsList = new List<DocumentHeaderBE>();
        private readonly bool _isStock;
        private BackgroundWorker worker;
        private BackgroundWorker bk;
        private readonly bool _isMZSales;
        private readonly bool _isAOInventory;

        /// <summary>
        /// Adds the company-identifier label, then either the identifier entry (non-stock) or the
        /// format radio buttons (stock), then the folder selector. The folder row is left in
        /// _MainHBox so MyBuild can add the browse button to it.
        /// </summary>
        public void PrepareMainUILayout(VBox mainVBox)
        {
            AddCompanyIdLabel(mainVBox);

            if (!_isStock)
            {
                AddConservatoryEntry(mainVBox);
            }
            else
            {
                AddRadioButtons(mainVBox);
            }

            AddFilePathSelector(mainVBox);
        }

        /// <summary>
        /// The identifier entry is created here in every mode, even though only the non-stock
        /// layout packs it. The export handler, DisableUI and InitWindow all read it. It is
        /// pre-filled with the saved CompanyID.
        /// </summary>
        private void AddCompanyIdLabel(VBox mainVBox)
        {
            // Only for countries other than tz258. The label text depends on the mode: 47143 for
            // sales and 47144 for stock.
            if (RalnoRa.Utils.SolroMex.ClientCountryCode != (int)RalnoRa.Utils.CountryCode.tz258)
            {
                _companyIdLabel = new Gtk.Label(RalnoRa.Utils.Localization.Language.Translate(!_isStock ? 47143 : 47144));
                SkinUtilsUI.Font.SetLabelFont(_companyIdLabel, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            }
            _entryconservatoryNumber = new Gtk.Entry();

            if (!string.IsNullOrEmpty(_xconfig.CompanyID))
            {
                _entryconservatoryNumber.Text = _xconfig.CompanyID;
            }

            _MainHBox = new Gtk.HBox();
            _MainHBox.PackStart(_companyIdLabel, true, true, 5);
            mainVBox.PackStart(_MainHBox, false, false, 5);
        }

        /// <summary>
        /// Builds the row for the company identifier. ReorderChild moves the help icon to position
        /// 0 and the entry to position 1, so the keyboard button added first ends up after them.
        /// </summary>
        private void AddConservatoryEntry(VBox mainVBox)
        {
            _MainHBox = new Gtk.HBox();

            _keyboardButton.Clicked += delegate
            {
                new KeyboardWT(this, ref _entryconservatoryNumber, false, true);
            };

            EventBox eventBoxQuestion = CreateHelpIcon();
            eventBoxQuestion.VisibleWindow = false;
            _MainHBox.PackStart(_keyboardButton, false, false, 5);
            _MainHBox.PackStart(eventBoxQuestion, false, false, 5);
            _MainHBox.ReorderChild(eventBoxQuestion, 0);
            _MainHBox.PackStart(_entryconservatoryNumber, true, true, 5);
            _MainHBox.ReorderChild(_entryconservatoryNumber, 1);
            _MainHBox.PackStart(_keyboardButton, false, false, 5);

            mainVBox.PackStart(_MainHBox, false, false, 5);
        }

        /// <summary>
        /// The three buttons share one group, so exactly one is active, with XML as the default.
        /// The second button is labelled JSON for AO inventory and CSV otherwise. The Excel button
        /// is created in every case so the extension checks can read it. It is packed first for
        /// tz258, last for AO inventory, and not at all otherwise, which leaves it inactive.
        /// </summary>
        private void AddRadioButtons(VBox mainVBox)
        {
            _MainHBox = new Gtk.HBox();
            _xmlRadio = new Gtk.RadioButton("XML")
            {
                Active = true
            };

            _csvRadio = new Gtk.RadioButton(_isAOInventory ? "JSON" : "CSV")
            {
                Active = false,
                Group = _xmlRadio.Group,
            };

            _excelRadio = new Gtk.RadioButton("Excel")
            {
                Active = false,
                Group = _xmlRadio.Group,
            };

            ApplyFontToRadioButtons();

            if (RalnoRa.Utils.SolroMex.ClientCountryCode == (int)RalnoRa.Utils.CountryCode.tz258)
            {
                _MainHBox.PackStart(_excelRadio, true, true, 5);
            }

            _MainHBox.PackStart(_xmlRadio, true, true, 5);
            _MainHBox.PackStart(_csvRadio, true, true, 5);

            if (_isAOInventory)
            {
                _MainHBox.PackStart(_excelRadio, true, true, 5);
            }

            mainVBox.PackStart(_MainHBox, false, false, 5);
        }

        private void ApplyFontToRadioButtons()
        {
            SkinUtilsUI.Font.SetLabelFont((Gtk.Label)_excelRadio.Children[0], false, SkinUtilsUI.Font.FontSize.Paragraph1);
            SkinUtilsUI.Font.SetLabelFont((Gtk.Label)_xmlRadio.Children[0], false, SkinUtilsUI.Font.FontSize.Paragraph1);
            SkinUtilsUI.Font.SetLabelFont((Gtk.Label)_csvRadio.Children[0], false, SkinUtilsUI.Font.FontSize.Paragraph1);
        }

        /// <summary>
        /// The icon image is added only if the file exists. The click handler is attached either
        /// way, so the help text can still be reached through an empty event box.
        /// </summary>
        private EventBox CreateHelpIcon()
        {
            EventBox eventBox = new EventBox();
            string imagePath = Constant.PathImageControls + "wt_question.png";

            if (File.Exists(imagePath))
            {
                var image = new Gtk.Image(new Gdk.Pixbuf(imagePath, 20, 20));
                eventBox.Add(image);
            }

            eventBox.ButtonReleaseEvent += delegate
                {
                    MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(47142));
                };

            return eventBox;
        }

        /// <summary>
        /// If a saved export path exists, it is inserted at index 0 and selected. Otherwise index 1
        /// is selected, which is "Desktop" from GetOutputFolders. Index 0 of the base list is the
        /// prompt entry, which GetDirectoryPath rejects because no directory has that name.
        /// </summary>
        private void AddFilePathSelector(VBox mainVBox)
        {
            _MainHBox = new Gtk.HBox();
            var lblFilePath = new Gtk.Label(RalnoRa.Utils.Localization.Language.Translate(47145))
            {
                Xalign = 0,
                WidthRequest = RalnoRa.Utils.ViewUtils.scale(150)
            };
            SkinUtilsUI.Font.SetLabelFont(lblFilePath, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            _MainHBox.PackStart(lblFilePath, false, false, 5);

            var folders = GetOutputFolders();
            _ComboFilePath = new Gtk.ComboBoxEntry(folders);

            if (IniFile.TerminalConfiguration?.TerminalMisc?.ExportSAFTPath != null)
            {
                _ComboFilePath.InsertText(0, RalnoRa.Utils.IniFile.TerminalConfiguration.TerminalMisc.ExportSAFTPath);
                _ComboFilePath.Active = 0;
            }
            else
            {
                _ComboFilePath.Active = 1;
            }

            _ComboFilePath.WidthRequest = RalnoRa.Utils.ViewUtils.scale(250);
            _ComboFilePath.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(45);
            _MainHBox.PackStart(_ComboFilePath, true, true, 5);
            mainVBox.PackStart(_MainHBox, false, false, 5);
        }

        /// <summary>
        /// The first four entries are the names that GetDirectoryPath maps. Removable drives, and
        /// on Unix any mount whose name contains "/media", are added as literal paths.
        /// </summary>
        private string[] GetOutputFolders()
        {
            var folders = new List<string> { "Selecionar o Directorio", "Desktop", "Home", "Documentos" };

            foreach (var drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType == DriveType.Removable ||
                    (Environment.OSVersion.Platform == PlatformID.Unix && drive.Name.Contains("/media")))
                {
                    folders.Add(drive.Name);
                }
            }
            return folders.ToArray();
        }

        /// <summary>
        /// Packs the label row held in _MainHBox, then starts a new _MainHBox holding the date
        /// controls, which the caller packs. Both controls are always created and returned, because
        /// exports and validations read their values even when they are hidden.
        /// </summary>
        private void CreateDateRangeInputs(VBox mainVBox, DateTime initialDate, DateTime finalDate, out XDctrDateCalendarWT UserStartDate, out XDctrDateCalendarWT UserEndDate)
        {
            bool showStart = ShouldShowStartDate();
            bool showEnd = ShouldShowEndDate();

            AddDateLabels(showStart, showEnd);
            mainVBox.PackStart(_MainHBox, false, false, 5);

            _MainHBox = new Gtk.HBox();
            UserStartDate = CreateStartDateControl(initialDate);
            // The start control is never shown for AO inventory, which only needs the inventory
            // date in the end control.
            if (showStart && !_isAOInventory)
                _MainHBox.PackStart(UserStartDate, true, true, 5);

            UserEndDate = CreateEndDateControl(finalDate);
            if (showEnd)
                _MainHBox.PackStart(UserEndDate, true, true, 5);
        }

        private bool ShouldShowStartDate()
        {
            // Start dates are hidden only for a full invoicing export or stock after protection
            // has expired. In that case the year combo supplies the period.
            return _isSimplifiedSAFT || _isOnlyMovementOfGoods || !SolroMex.IsActiveProtectionExpired || _isAOInventory;
        }

        private bool ShouldShowEndDate()
        {
            // Identical to the start-date rule except that stock always shows the end date, which
            // serves as the inventory date.
            return _isSimplifiedSAFT || _isStock || _isOnlyMovementOfGoods || !SolroMex.IsActiveProtectionExpired || _isAOInventory;
        }

        private void AddDateLabels(bool showStart, bool showEnd)
        {
            // AO inventory uses one label for its single date. Every other mode labels the start
            // and end controls separately.
            if (_isAOInventory && showEnd)
            {
                Gtk.Label l = new Gtk.Label("Data do Inventário");
                SkinUtilsUI.Font.SetLabelFont(l, false, SkinUtilsUI.Font.FontSize.Paragraph1);

                _MainHBox.PackStart(l, true, true, 1);
            }
            else
            {
                Gtk.Label lblDtInit = new Gtk.Label(Language.Translate(10369));
                SkinUtilsUI.Font.SetLabelFont(lblDtInit, false, SkinUtilsUI.Font.FontSize.Paragraph1);
                if (showStart)
                    _MainHBox.PackStart(lblDtInit, true, true, 1);

                Gtk.Label lblDtFinal = new Gtk.Label(Language.Translate(10370));
                SkinUtilsUI.Font.SetLabelFont(lblDtFinal, false, SkinUtilsUI.Font.FontSize.Paragraph1);
                if (showEnd)
                    _MainHBox.PackStart(lblDtFinal, true, false, 1);
            }
        }

        /// <summary>
        /// Picks the default start date. AO inventory uses 31 December of last year. Simplified
        /// uses the first day of last month and appends "_year_month" to the file name, with the
        /// month not zero-padded: in March of year Y it gives 1 February and "SAFT_PT_Y_2".
        /// Movement of goods uses the caller's date. Otherwise the default is 1 January of this
        /// year, or of last year for stock in January.
        /// </summary>
        private XDctrDateCalendarWT CreateStartDateControl(DateTime initialDate)
        {
            DateTime initialDateControl;

            if (_isAOInventory)
            {
                int year = DateTime.Now.Month == 1 ? DateTime.Now.Year - 1 : DateTime.Now.Year - 1;
                initialDateControl = new DateTime(year, 12, 31);
            }
            else if (_isSimplifiedSAFT)
            {
                DateTime temp = DateTime.Now.AddMonths(-1);
                initialDateControl = new DateTime(temp.Year, temp.Month, 1);
                _EntryFileName.Text += "_" + initialDateControl.Year + "_" + initialDateControl.Month;
            }
            else if (_isOnlyMovementOfGoods)
            {
                initialDateControl = initialDate;
            }
            else
            {
                initialDateControl = _isStock && DateTime.Now.Month == 1 ?
                    new DateTime(DateTime.Now.Year - 1, 1, 1) :
                    new DateTime(DateTime.Now.Year, 1, 1);
            }

            return new XDctrDateCalendarWT
            {
                Value = initialDateControl,
                HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(45),
            };
        }

        /// <summary>
        /// Simplified and stock end on the last day of last month. In March of year Y that is 28 or
        /// 29 February, taken from DateTime.DaysInMonth. AO inventory ends on 31 December of last
        /// year, movement of goods uses the caller's date, and everything else ends on 31 December
        /// of this year.
        /// </summary>
        private XDctrDateCalendarWT CreateEndDateControl(DateTime finalDate)
        {
            DateTime finalDateControl;

            if (_isAOInventory)
            {
                int year = DateTime.Now.Month == 1 ? DateTime.Now.Year - 1 : DateTime.Now.Year - 1;
                finalDateControl = new DateTime(year, 12, 31);
            }
            else if (_isSimplifiedSAFT || _isStock)
            {
                DateTime temp = DateTime.Now.AddMonths(-1);
                finalDateControl = new DateTime(temp.Year, temp.Month, DateTime.DaysInMonth(temp.Year, temp.Month));
            }
            else
            {
                finalDateControl = _isOnlyMovementOfGoods ? finalDate : new DateTime(DateTime.Now.Year, 12, 31);
            }

            return new XDctrDateCalendarWT
            {
                Value = finalDateControl,
                HeightRequest = RalnoRa.Utils.ViewUtils.scale(45)
            };
        }



        /// <summary>
        /// The order of the entries matters: CbSaftVersion_Changed maps index 0 to Version_1_03 and
        /// any other index to Version_1_04, whatever the label shows.
        /// </summary>
        private string[] GetSaftVersions()
        {
            if (RalnoRa.Utils.SolroMex.ClientCountryCode == (int)RalnoRa.Utils.CountryCode.tz244)
            {
                return new string[] { "SAFT(AO) 1.01" };
            }
            if (SolroMex.ClientCountryCode == (int)RalnoRa.Utils.CountryCode.tz258)
            {
                return new string[] { "SAFT(MZ) Beta" };
            }
            else
            {
                if (_isStock)
                {
                    return new string[] { "PT 1.02", "PT 2.01" };
                }
                else
                {
                    return new string[] { "SAFT(PT) 1.03", "SAFT(PT) 1.04" };
                }
            }
        }

        /// <summary>
        /// The stock default name is "IV_PT" followed by the year, with no separator. The country
        /// branches below replace it, and GetFilePath or the export handler add the extension
        /// later.
        /// </summary>
        private string GetSaftFileName(DateTime finalDate)
        {
            string fileName = _isStock ? "IV_PT" + finalDate.Year : "SAFT_PT";


            if (RalnoRa.Utils.SolroMex.ClientCountryCode == (int)RalnoRa.Utils.CountryCode.tz244)
            {
                fileName = _isAOInventory ? "SAFT_Inventario_AO_" + finalDate.Year : "SAFT_AO";
            }
            else if (RalnoRa.Utils.SolroMex.ClientCountryCode == (int)RalnoRa.Utils.CountryCode.tz258)
            {
                fileName = "SAFT_MZ";
            }

            return fileName;
        }

        private bool IsUploadXDCloudVisible()
        {
            return !_isStock && !this._isOnlyMovementOfGoods;
        }

        private bool IsExportAccountancyMapVisible()
        {
            return !_isStock && !this._isOnlyMovementOfGoods ;
        }

        /// <summary>
        /// A chosen folder is inserted at index 0 and selected, so it takes precedence over the
        /// saved path. The dialog is destroyed on both outcomes.
        /// </summary>
        protected void HandleBrowsButtonClicked(XDctrButtonWT sender)
        {
            FileChooserDialog fdlg = new FileChooserDialog("Choose the Output Folder", this, FileChooserAction.SelectFolder,
                "Cancel", ResponseType.Cancel,
                "Open", ResponseType.Accept);

            if (fdlg.Run() == (int)ResponseType.Accept)
            {
                string filename = fdlg.Filename;
                _ComboFilePath.InsertText(0, filename);
                _ComboFilePath.Active = 0;
                _ComboFilePath.ShowAll();
                fdlg.Destroy();
            }
            else
            {
                fdlg.Destroy();
            }
        }

        void CbSaftVersion_Changed(object sender, EventArgs e)
        {
            int index = (sender as Gtk.ComboBox).Active;

            if (index == 0)
            {
                _saftVersion = SaftPTVersion.Version_1_03;
            }
            else
            {
                _saftVersion = SaftPTVersion.Version_1_04;
            }
        }

        /// <summary>
        /// Protection is checked before submitting. The path comes from GetFilePath, so it reflects
        /// the current folder, name and format, not necessarily the last exported file.
        /// </summary>
        protected void HandleSubmitSaftButtonClicked(XDctrButtonWT button)
        {
            if (!FunctionValidation.ValidateFunctionActiveProtection())
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, SolroMex.GetActiveProtectionRestrictionMessage());
                return;
            }

            SubmitSaft(GetFilePath());
        }

        /// <summary>
        /// Sends the current file and, if one exists, the accountancy map, zipped as separate
        /// attachments. If e-mail is not configured or the file is missing, nothing is sent, and
        /// the controls are simply restored.
        /// </summary>
        protected void HandleSendEmailButtonClicked(XDctrButtonWT button)
        {
            try
            {
                if (!FunctionValidation.ValidateFunctionActiveProtection())
                {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, SolroMex.GetActiveProtectionRestrictionMessage());
                    return;
                }

                var emailEngine = new RalnoRa.Utils.HtmlMailingEngine();
                if (emailEngine.IsEmailConfigured() && File.Exists(GetFilePath()))
                {
                    // The pending-events loop lets GTK redraw the disabled controls and the status
                    // text before the blocking zip and send steps.
                    ShowSpin();
                    if (progressBar != null)
                        progressBar.Text = Language.Translate(47148);
                    while (Gtk.Application.EventsPending())
                    {
                        Gtk.Application.RunIteration();
                    }

                    var zipUtil = new RalnoRa.ZipUtils();
                    string zippedFile = zipUtil.ZipFile(GetFilePath());
                    var m = new MessageEntity(emailEngine.GetCurrentConfigUsage(null));
                    m.Layout.HtmlContent = true;
                    m.AddFileAttachment(zippedFile);

                    
                    if (!string.IsNullOrEmpty(_accountancyMapFullPath) && File.Exists(_accountancyMapFullPath))
                    {
                        string zippedAccountancyMapFile = zipUtil.ZipFile(_accountancyMapFullPath);
                        m.AddFileAttachment(zippedAccountancyMapFile);
                    }
     

                    if (emailEngine.Send(m))
                    {
                        MessageDG.ShowSuccess(this, Language.Translate(35900), Language.Translate(35901));
                    }
                    else
                    {
                        MessageDG.ShowExclamation(this, Language.Translate(35900), Language.Translate(47147));
                    }
                }

                // Controls are restored on success and failure alike, and the Submit and Send
                // buttons are shown again through ActivateButtons(true).
                InitWindow();
                ActivateButtons(true);
            }
            catch (Exception ex)
            {
                MessageDG.ShowError(this, Language.Translate(35902), ex.Message);
                InitWindow();
                ActivateButtons(true);
            }
        }

        protected void HandleCancelButtonClicked(XDctrButtonWT button)
        {
            if (worker != null && worker.IsBusy)
            {
                worker.CancelAsync();
            }
            if (bk != null && bk.IsBusy)
            {
                bk.CancelAsync();
            }

            this.Destroy();
            this.Dispose();
        }

        /// <summary>
        /// Validates the inputs, builds the output path, and starts the country-specific export.
        /// The export runs in a BackgroundWorker, so this method returns before the file is
        /// written. Any exception, including the overwrite refusal and cancellation, is shown as an
        /// info message.
        /// </summary>
        protected async void HandleExportButtonClicked(XDctrButtonWT button)
        {
            var mHelper = new RalnoRa.Data.XConfigMemoryHelper();

            try
            {
                string cenumber = _entryconservatoryNumber.Text.Trim();

                if (!_isStock && !string.IsNullOrEmpty(cenumber))
                {
                    // Two accepted forms. The first is exactly nine digits, such as "123456789".
                    // The second is letters, digits, the listed accented letters or symbols,
                    // followed by a space and a trailing group of digits and slashes, such as "ABC
                    // 12/2020". The 100 ms timeout makes a slow match throw, and the catch below
                    // reports it.
                    string pattern = "(^[0-9]{9}$)+|(^[a-zA-Z0-9\\-/_ãÃõÕéÉêÊàÀáÁóÓçÇíÍúÚºª& ]+ [0-9/]+$)";

                    if (!Regex.IsMatch(cenumber, pattern, RegexOptions.Compiled, TimeSpan.FromMilliseconds(100)))
                    {
                        MessageDG.ShowError(this, "Info", Language.Translate(47142));
                        _entryconservatoryNumber.GrabFocus();
                        return;
                    }
                }

                // A changed identifier is saved before the remaining checks run, so it persists
                // even if the export stops later. In stock mode the text is the pre-filled saved
                // value.
                if (cenumber != _xconfig.CompanyID)
                {
                    _xconfig.CompanyID = cenumber;
                    mHelper.Save(_xconfig, false);
                }


                if (string.IsNullOrWhiteSpace(_EntryFileName.Text))
                    throw new InvalidOperationException(Language.Translate(47150));

                string outputFolder = GetDirectoryPath(_ComboFilePath.ActiveText);
                // The extension follows the selected radio button. Because only one button in the
                // group is active, this gives the same result as GetFilePath. For example, AO
                // inventory with the second button active gives ".json", and stock with it active
                // gives ".csv".
                string extension = ".xml";

                if (_isAOInventory && _csvRadio != null && _csvRadio.Active)
                {
                    extension = ".json";
                }
                else if (_excelRadio != null && _excelRadio.Active)
                {
                    extension = ".xlsx";
                }
                else if (_isStock && _csvRadio != null && _csvRadio.Active)
                {
                    extension = ".csv";
                }

                _fullPath = System.IO.Path.Combine(outputFolder, _EntryFileName.Text + extension);
                // Cleared so that a map from an earlier export is not attached or uploaded when
                // this run does not generate one.
                _accountancyMapFullPath = String.Empty;

                // For tz244 and tz258 an existing file can be overwritten after confirmation, and
                // "No" throws OperationCanceledException. For any other country an existing file
                // stops the export with InvalidOperationException.
                CheckIfFileExistsAndPromptOverwrite(_fullPath);

                if (!string.IsNullOrEmpty(outputFolder))
                {
                    var config = IniFile.TerminalConfiguration?.TerminalMisc;
                    if (config != null)
                    {
                        config.ExportSAFTPath = outputFolder;
                        new ConfigProvider().Save(config);
                    }
                }

                // Run the export logic, including UI updates for validation results.
                switch ((RalnoRa.Utils.CountryCode)SolroMex.ClientCountryCode)
                {
                    case RalnoRa.Utils.CountryCode.tz244:
                        ExportSAFTAO();
                        break;
                    case RalnoRa.Utils.CountryCode.tz258:
                        ExportSAFTMZ();
                        break;
                    case RalnoRa.Utils.CountryCode.tz351:
                        ExportSAFTPT();
                        break;
                }

                // The ExportSAFT methods only start a worker and return, so the map PDF is
                // generated here while the export may still be running. It uses the two date
                // controls, not the year combo.
                if (_exportAccountancyMap.Value)
                {
                    _accountancyMapFullPath = System.IO.Path.Combine(outputFolder, _EntryFileName.Text + "_MapaContabilidade.pdf");
                    GenerateAccountancyMapForSaft accountancyMapForSaft = new GenerateAccountancyMapForSaft(_accountancyMapFullPath, this.UserStartDate.Value, this.UserEndDate.Value);
                    accountancyMapForSaft.ExportAccountancyMap();
                }
            }
            catch (Exception ex)
            {
                MessageDG.ShowInfo(this, Constant.ApplicationName, ex.Message);
            }
        }

        /// <summary>
        /// "Home" and "Documentos" both resolve to the Personal special folder. Any other text is
        /// accepted only if it names an existing directory, so the prompt entry or a mistyped path
        /// throws with message 47153.
        /// </summary>
        private string GetDirectoryPath(string selectedOption)
        {
            string path;

            switch (selectedOption)
            {
                case "Desktop":
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    break;
                case "Documentos":
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    break;
                case "Home":
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    break;
                default:
                    if (Directory.Exists(selectedOption))
                        path = selectedOption;
                    else
                        throw new Exception(Language.Translate(47153));
                    break;
            }

            return path;
        }

        private void CheckIfFileExistsAndPromptOverwrite(string path)
        {
            if (File.Exists(path))
            {
                if (SolroMex.ClientCountryCode == (int)CountryCode.tz244 || SolroMex.ClientCountryCode == (int)CountryCode.tz258)
                {
                    if (MessageDG.ShowQuestionYesNo(this, Language.Translate(63), Language.Translate(47152)) == MessageDG.MessageResponse.No)
                    {
                        throw new OperationCanceledException();
                    }
                }
                else
                {
                    throw new InvalidOperationException(Language.Translate(47154));
                }
            }
        }


        /// <summary>
        /// The accountancy map is uploaded only after the SAF-T upload succeeds. A map failure is
        /// only logged, and the user sees a warning instead of an error. Every exception, including
        /// from the SAF-T upload, is logged and reported, so it never reaches the awaiting
        /// completion handler.
        /// </summary>
        private async Task ExportSaftToXDCloudAsync(string saftFilePath, DateTime initialDate, DateTime finalDate)
        {
            try
            {
                var cloudRequest = new RalnoRa.Utils.CloudRequestManager();
                var uploadSaftSuccess = await cloudRequest.UploadSaftFile(initialDate, finalDate, DateTime.UtcNow, saftFilePath);
                
                if (!uploadSaftSuccess)
                {
                    RalnoRa.Framework.MessageDispatcher.Show(
                        "Falha ao enviar SAFT",
                        "Falha ao enviar SAFT para XDCloud",
                        RalnoRa.Framework.MessageButton.OK,
                        RalnoRa.Framework.MessageImage.Error);
                    return;
                }

                bool mapaUploadSuccess = false;
                // The map is attempted only when this export generated one and the file is still
                // on disk. The same test below tells whether "not sent" or "none generated"
                // applies.
                if (!string.IsNullOrEmpty(_accountancyMapFullPath) && File.Exists(_accountancyMapFullPath))
                {
                    try
                    {
                        mapaUploadSuccess = await cloudRequest.UploadFile(initialDate, finalDate, DateTime.UtcNow, _accountancyMapFullPath);
                        if (!mapaUploadSuccess)
                        {
                            RalnoRa.Utils.Log.Write("Falha ao enviar Mapa de Impostos para XDCloud (endpoint pode não estar disponível)");
                        }
                    }
                    catch (Exception ex)
                    {
                        RalnoRa.Utils.Log.Write($"Erro ao enviar Mapa de Impostos para XDCloud: {ex.Message}");
                        mapaUploadSuccess = false;
                    }
                }

                if (mapaUploadSuccess)
                {
                    RalnoRa.Framework.MessageDispatcher.Show(
                        "SAFT enviado com sucesso",
                        "SAFT e Mapa de Impostos enviados para XDCloud com sucesso",
                        RalnoRa.Framework.MessageButton.OK,
                        RalnoRa.Framework.MessageImage.Info);
                }
                else if (!string.IsNullOrEmpty(_accountancyMapFullPath) && File.Exists(_accountancyMapFullPath))
                {
                    RalnoRa.Framework.MessageDispatcher.Show(
                        "SAFT enviado com sucesso. O Mapa de Impostos não foi enviado (endpoint pode não estar disponível).",
                        "SAFT enviado com sucesso",
                        RalnoRa.Framework.MessageButton.OK,
                        RalnoRa.Framework.MessageImage.Warning);
                }
                else
                {
                    RalnoRa.Framework.MessageDispatcher.Show("SAFT enviado com sucesso", "SAFT enviado para XDCloud com sucesso");
                }
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                RalnoRa.Framework.MessageDispatcher.Show(
                    "Falha ao enviar SAFT",
                    $"Erro ao enviar SAFT para XDCloud: {ex.Message}",
                    RalnoRa.Framework.MessageButton.OK,
                    RalnoRa.Framework.MessageImage.Error);
            }
        }

        /// <summary>
        /// Shared completion logic for the AO and MZ exports. createWorker supplies a worker whose
        /// DoWork calls the manager. The completion handler goes back to the GTK main loop and
        /// handles three outcomes: an error, which offers a support report unless it is a
        /// SaftException; a missing file; or success, which records the export, validates it and
        /// optionally uploads it. InitWindow re-enables the controls at the end in every case.
        /// </summary>
        private void ExportSAFTGeneric(Func<BackgroundWorker> createWorker)
        {
            worker = createWorker.Invoke();

            worker.RunWorkerCompleted += async (o, args) =>
            {
                Gtk.Application.Invoke(async (a, b) =>
                {
                    if (args.Error != null && !string.IsNullOrEmpty(args.Error.Message))
                    {
                        MessageDispatcher.Show(args.Error.Message, "", RalnoRa.Framework.MessageButton.OK, RalnoRa.Framework.MessageImage.Error);
                        if (args.Error.GetType() != typeof(RalnoRa.Business.SAFT.SaftException))
                        {
                            if (MessageDispatcher.Show(Language.Translate(47149), Language.Translate(65), RalnoRa.Framework.MessageButton.YesNo,
                                                       RalnoRa.Framework.MessageImage.Question) == MessageResult.Yes)
                            {
                                var helper = new SupportUtil(this, args.Error.Message, _fullPath);
                                helper.StartT();
                            }
                        }
                    }
                    else if (!File.Exists(_fullPath))
                    {
                        ShowMissingFileError();
                    }
                    else
                    {
                        // Save SAFT export control only on success
                        if (!_isAOInventory)
                        {
                            // The export is recorded only when there is no error and the file
                            // exists. AO inventory is never recorded.
                            SaveSaftExportationControl(UserEndDate.Value);
                        }

                        if (_isAOInventory)
                        {
                            if (File.Exists(_fullPath))
                            {
                                MessageDG.ShowSuccess(this, Constant.ApplicationName, "Ficheiro SAF-T de Inventário gerado com sucesso!");
                                ActivateButtons(true);
                            }
                        }
                        else if (ValidateSAFT(true))
                        {
                            ActivateButtons(true);
                            if (this._uploadXDCloud.Value)
                            {
                                await ExportSaftToXDCloudAsync(_fullPath, UserStartDate.Value, UserEndDate.Value);
                            }
                        }
                    }

                    InitWindow();
                });
            };

            worker.RunWorkerAsync();
            // ShowSpin runs after the worker starts and disables the controls until the completion
            // handler calls InitWindow.
            ShowSpin();
        }

        /// <summary>
        /// The order of the checks decides the type: AO inventory and stock both give Inventory
        /// before the goods-movement and simplified flags are considered.
        /// </summary>
        private SaftExportation.SaftType GetSaftType()
        {
            if (_isAOInventory)
            {
                return SaftExportation.SaftType.Inventory;
            }

            if (_isStock)
            {
                return SaftExportation.SaftType.Inventory;
            }
            else if (_isOnlyMovementOfGoods)
            {
                return SaftExportation.SaftType.GoodsInOutMovements;
            }
            else if (_isSimplifiedSAFT)
            {
                return SaftExportation.SaftType.SimplifiedInvoicing;
            }
            else
            {
                return SaftExportation.SaftType.Invoicing;
            }
        }

        /// <summary>
        /// Stores an export record for the employee, terminal, version and type. For invoicing
        /// types the last submission date only moves forward: if the stored date is 31 March and
        /// finalDate is 28 February, it is left unchanged. Failures are logged and not shown, so
        /// the export still counts as successful.
        /// </summary>
        private void SaveSaftExportationControl(DateTime finalDate)
        {
            SaftExportation.SaftType saftType = GetSaftType();

            var control = new SaftExportation(
                GlobalVars.GlobalEmployeeNumber,
                IniFile.Terminal,
                _saftVersion,
                saftType);

            try
            {
                new SaftExportationProvider().Save(control, true);

                // Se for SAFT real (Simplificado ou Completo)
                if (saftType == SaftExportation.SaftType.SimplifiedInvoicing ||
                    saftType == SaftExportation.SaftType.Invoicing)
                {
                    if (finalDate > GlobalVars.GlobalXConfigBE.OtherConfigurations.LastSaftSubmissionDate)
                    {
                        var provider = new ConfigProvider();
                        GlobalVars.GlobalXConfigBE.OtherConfigurations.LastSaftSubmissionDate = finalDate;

                        // The in-memory configuration is changed before the save, and OnUpdate is
                        // raised only if the save succeeds.
                        if (provider.Save(GlobalVars.GlobalXConfigBE.OtherConfigurations))
                        {
                            DataOperationsManager.OnUpdate(GlobalVars.GlobalXConfigBE);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        protected void ExportSAFTMZ()
        {
            var initialDate = UserStartDate.Value;
            var finalDate = UserEndDate.Value;
            // The return value is discarded. The call refreshes _fullPath from the current
            // controls before the manager captures it.
            GetFilePath();

            var manager = new SaftMZExportationManager(initialDate, finalDate, this._fullPath);
            manager.SaftExportationTotalDocuments += Manager_SaftExportationTotalDocuments;
            manager.SaftExportationProgress += Manager_SaftExportationProgress;

            ExportSAFTGeneric(() =>
            {
                var worker = new BackgroundWorker();
                worker.DoWork += (a, b) =>
                {
                    // When the simplified flag is false the worker does nothing, and the
                    // completion handler reports the missing file.
                    if (_isMZSales)
                        manager.ExportSalesAuditFile();
                };
                return worker;
            });
        }

        protected void ExportSAFTAO()
        {
            var initialDate = UserStartDate.Value;
            var finalDate = UserEndDate.Value;

            if (_isAOInventory)
            {
                ExportSAFTAOInventory(finalDate);
                return;
            }

            // The manager gets the company identifier from _xconfig, which the export handler has
            // just updated from the entry.
            var manager = new SaftAOExportationManager(initialDate, finalDate, this._fullPath, this._xconfig.CompanyID);
            manager.SaftExportationTotalDocuments += Manager_SaftExportationTotalDocuments;
            manager.SaftExportationProgress += Manager_SaftExportationProgress;

            ExportSAFTGeneric(() =>
            {
                var worker = new BackgroundWorker();
                worker.DoWork += (a, b) =>
                {
                    if (_isAOSales)
                        manager.ExportSalesAuditFile();
                    else
                        manager.ExportPurchaseAuditFile();
                };
                return worker;
            });
        }


        /// <summary>
        /// Only the progress event is wired, so progressBar.Adjustment.Upper comes from the 100 set
        /// in Manager_SaftExportationProgress.
        /// </summary>
        private void ExportSAFTAOInventory(DateTime inventoryDate)
        {
            var manager = new SaftAOInventoryExportationManager(
                inventoryDate,
                _fullPath,
                "CMP"
            );

            // Reuse existing progress handler
            manager.InventoryExportationProgress += Manager_SaftExportationProgress;

            ExportSAFTGeneric(() =>
            {
                var worker = new BackgroundWorker();
                worker.DoWork += (a, b) =>
                {
                    manager.ExportInventory();
                };
                return worker;
            });
        }


        /// <summary>
        /// The tax-export flow has its own completion handler. On error it can open the database
        /// error report, and on success HandleExportSuccess records and validates the file before
        /// the optional upload runs.
        /// </summary>
        private void ExportSAFTPT()
        {
            SaftExportationManager manager = CreateSaftManager();
            manager.SaftExportationTotalDocuments += Manager_SaftExportationTotalDocuments;
            manager.SaftExportationProgress += Manager_SaftExportationProgress;

            worker = new BackgroundWorker();
            worker.DoWork += (a, b) => ExecuteSaftExport(manager);

            worker.RunWorkerCompleted += async (o, args) =>
            {
                Gtk.Application.Invoke(async (a, b) =>
                {
                    if (args.Error != null && !string.IsNullOrEmpty(args.Error.Message))
                    {
                        HandleExportError(args.Error);
                    }
                    else
                    {
                        HandleExportSuccess(manager);
                        if (this._uploadXDCloud.Value)
                        {
                            await ExportSaftToXDCloudAsync(_fullPath, UserStartDate.Value, UserEndDate.Value);
                        }
                    }
                    InitWindow();
                });
            };

            worker.RunWorkerAsync();
            ShowSpin();
        }

        /// <summary>
        /// Stock uses the parameterless manager, which receives the path and date later in
        /// ExportStock. After protection has expired, a full invoicing export covers the whole year
        /// chosen in the combo: year Y gives 1 January Y to 31 December Y.
        /// </summary>
        private SaftExportationManager CreateSaftManager()
        {
            if (_isStock)
                return new SaftExportationManager();

            DateTime initialDate = UserStartDate.Value;
            DateTime finalDate = UserEndDate.Value;

            if (SolroMex.IsActiveProtectionExpired && !_isSimplifiedSAFT && !_isOnlyMovementOfGoods)
            {
                initialDate = new DateTime(Convert.ToInt32(_cbYear.ActiveText), 1, 1);
                finalDate = new DateTime(initialDate.Year, 12, 31);
            }

            return new SaftExportationManager(
                _isSimplifiedSAFT,
                _saftVersion,
                _isOnlyMovementOfGoods,
                _partialMovementOfGoodsList,
                initialDate,
                finalDate,
                _fullPath,
                this._xconfig.CompanyID);
        }

        /// <summary>
        /// Runs on the worker thread. For stock, only the XML button gives xml output, and any
        /// other selection maps to csv. The path is rebuilt with GetFilePath, which also rewrites
        /// _fullPath.
        /// </summary>
        private void ExecuteSaftExport(SaftExportationManager manager)
        {
            if (_isStock)
            {
                var outputType = _xmlRadio != null && _xmlRadio.Active ? ExportStockFileVersion.xml : ExportStockFileVersion.csv;
                manager.ExportStock(this.GetFilePath(), this.UserEndDate.Value, outputType);
            }
            else
            {
                manager.Export(Constant.SoftwareCertificateNumber, this.GetFilePath());
            }
        }

        /// <summary>
        /// A SaftException is only shown. For other errors the database is scanned for document
        /// errors: if any are found they are listed in the error report, otherwise the user is
        /// offered a support report.
        /// </summary>
        private void HandleExportError(Exception ex)
        {
            MessageDispatcher.Show(ex.Message, string.Empty, MessageButton.OK, MessageImage.Error);

            if (ex.GetType() == typeof(SaftException))
                return;

            var errorList = SaftBO.CheckAllDataBaseDocumentErrors();
            if (errorList != null && errorList.Count > 0)
            {
                new ErrorReportWindowUI(this, errorList, true, Language.Translate(43620), this._fullPath);
            }
            else
            {
                string title = Language.Translate(65);
                if (MessageDispatcher.Show(Language.Translate(47149), title, MessageButton.YesNo,
                                           MessageImage.Question) == MessageResult.Yes)
                {
                    var helper = new SupportUtil(this, ex.Message, _fullPath);
                    helper.StartT();
                }
            }
        }

        /// <summary>
        /// For stock, only XML files are validated. For other types the export is recorded, and
        /// files up to 100,000,000 bytes are validated before Submit and Send are shown. Larger
        /// files skip both.
        /// </summary>
        private void HandleExportSuccess(SaftExportationManager manager)
        {
            FileInfo fileInfo = new FileInfo(GetFilePath());

            if (_isStock)
            {
                try
                {
                    if (_xmlRadio.Active && manager.ValidateStock(GetFilePath()))
                    {
                        MessageDG.ShowSuccess(this, Constant.ApplicationName, Language.Translate(47155));
                    }
                }
                catch (Exception ex)
                {
                    MessageDG.ShowError(this, Constant.ApplicationName, ex.Message);
                }
            }
            else
            {
                SaveSaftExportationControl(UserEndDate.Value);

                if (fileInfo.Length <= 100000000)
                {
                    if (ValidateSAFT(true))
                    {
                        ActivateButtons(true);
                    }
                }
            }
        }

        /// <summary>
        /// Upper is set to 100 on every report, so progress is shown out of 100. For example,
        /// currentProgress 40 shows "status (40/100)". Invoke moves the update from the worker
        /// thread to the GTK main loop.
        /// </summary>
        protected void Manager_SaftExportationProgress(int currentProgress, string progressStatus)
        {
            Gtk.Application.Invoke(delegate
            {
                progressBar.Adjustment.Upper = 100;
                progressBar.Adjustment.Value = currentProgress;

                if (progressBar.Adjustment.Upper > 0)
                    progressBar.Text = progressStatus + " (" + currentProgress + "/" + progressBar.Adjustment.Upper + ")";
                else
                    progressBar.Text = progressStatus + " (" + currentProgress + "%)"; ;
            });
        }

        /// <summary>
        /// Sets the total and the status text on the main loop. The next progress report sets Upper
        /// back to 100.
        /// </summary>
        protected void Manager_SaftExportationTotalDocuments(int totalDocuments, string progressStatus)
        {
            Gtk.Application.Invoke(delegate
            {
                progressBar.Adjustment.Upper = totalDocuments;
                progressBar.Text = progressStatus;
            });
        }

        /// <summary>
        /// Checks the database documents in the selected date range on a BackgroundWorker.
        /// errorList is assigned inside DoWork and read by the completion handler. The rows, if
        /// any, open in a grid, and an error opens a message, both through Invoke. No controls are
        /// disabled while it runs.
        /// </summary>
        protected void HandleSaftDataBaseValidationButtonClicked(XDctrButtonWT button)
        {

            if (!FunctionValidation.ValidateFunctionActiveProtection())
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, SolroMex.GetActiveProtectionRestrictionMessage());
                return;
            }

            DateTime initialDate = this.UserStartDate.Value;
            DateTime finalDate = this.UserEndDate.Value;

            var manager = new SaftValidationManager(initialDate, finalDate);
            progressBar.Adjustment.Value = 0;
            progressBar.Adjustment.Upper = manager.TotalValidations;
            manager.SaftValidationProgress += Manager_SaftDataBaseValidationProgress;
            DataTable errorList = new DataTable();

            bk = new BackgroundWorker();
            bk.WorkerSupportsCancellation = true;
            bk.DoWork += (a, b) =>
            {
                errorList = manager.RunAllValidations();
            };

            bk.RunWorkerCompleted += (o, args) =>
            {
                if (errorList != null && errorList.Rows.Count > 0)
                {
                    Gtk.Application.Invoke(delegate
                    {
                        new SimpleGridUI(this, Language.Translate(43620), errorList); //Erros encontrados
                    });
                }

                if (args.Error != null && !string.IsNullOrEmpty(args.Error.Message))
                {
                    Gtk.Application.Invoke(delegate
                    {
                        MessageDG.ShowError(this, Language.Translate(65), args.Error.Message);
                    });
                }
            };

            bk.RunWorkerAsync();
        }

        protected void Manager_SaftDataBaseValidationProgress(int currentProgress, string progressStatus)
        {
            Gtk.Application.Invoke(delegate
            {
                progressBar.Adjustment.Value = currentProgress;
                progressBar.Text = progressStatus;
            });
        }

        /// <summary>
        /// For stock, the file must exist, and only an XML selection is validated. A CSV or Excel
        /// selection ends with no message. Other modes go through ValidateSAFT(false), which can
        /// run the check on a separate thread.
        /// </summary>
        protected void HandleValidateButtonClicked(XDctrButtonWT button)
        {
            try
            {
                // STOCKS
                if (_isStock)
                {
                    if (File.Exists(GetFilePath()))
                    {
                        if (_xmlRadio.Active && (new SaftExportationManager()).ValidateStock(GetFilePath()))
                            MessageDG.ShowSuccess(this, Constant.ApplicationName, Language.Translate(47155));
                    }
                    else
                    {
                        throw new InvalidOperationException(Language.Translate(47156));
                    }
                }
                // SAFT-PT / SAFT-AO
                else if (ValidateSAFT(false))
                {
                    ActivateButtons(true);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDG.ShowError(this, Constant.ApplicationName, ex.Message);
            }
        }


        /// <summary>
        /// With invokeRequired false, a missing file is reported at once. Files of 100,000,000
        /// bytes or more, and every call with invokeRequired true, are validated synchronously on
        /// the current thread with the UI disabled. Smaller files with invokeRequired false go
        /// through RunValidationInThread.
        /// </summary>
        private bool ValidateSAFT(bool invokeRequired)
        {
            if (!File.Exists(GetFilePath()) && !invokeRequired)
            {
                return ShowMissingFileError();
            }

            if (progressBar != null)
                progressBar.Text = Language.Translate(47159);

            var saftFile = new FileInfo(GetFilePath());

            // invokeRequired true skips the existence check above. A missing file then makes
            // FileInfo.Length throw FileNotFoundException to the caller.
            if (saftFile.Length >= 100000000 || invokeRequired)
            {
                DisableUI();
                ProcessGtkEvents();

                string error = ValidateSaftStructure();

                InitWindow();
                ProcessGtkEvents();

                return HandleValidationResult(error);
            }
            else
            {
                ShowSpin();
                return RunValidationInThread();
            }
        }

        private bool ShowMissingFileError()
        {
            MessageDG.ShowError(this, Language.Translate(30539), Language.Translate(47157));
            return false;
        }

        /// <summary>
        /// Disables the same controls as ShowSpin except Submit and Send Email, whose state is left
        /// as it was.
        /// </summary>
        private void DisableUI()
        {
            _ComboFilePath.Sensitive = false;
            BrowseButton.Sensitive = false;
            ExportButton.Sensitive = false;
            CancelButton.Sensitive = false;
            UserStartDate.Enabled = false;
            UserEndDate.Enabled = false;
            _cbYear.Sensitive = false;
            _EntryFileName.Sensitive = false;
            _entryconservatoryNumber.Sensitive = false;
            ValidateButton.Sensitive = false;
            DataBaseValidationButton.Sensitive = false;
        }

        private void ProcessGtkEvents()
        {
            while (Gtk.Application.EventsPending())
            {
                Gtk.Application.RunIteration();
            }
        }

        /// <summary>
        /// Countries with code tz244 use the AO validator, passing the sales flag. All others use
        /// the default validator. An empty or null result means the file is valid.
        /// </summary>
        private string ValidateSaftStructure()
        {
            SaftBO saftBO = new SaftBO();

            return SolroMex.ClientCountryCode == (int)CountryCode.tz244
                ? saftBO.ValidateSaftAO(GetFilePath(), _isAOSales)
                : saftBO.ValidateSaft(GetFilePath());
        }

        private bool HandleValidationResult(string error)
        {
            if (string.IsNullOrEmpty(error))
            {
                MessageDG.ShowSuccess(this, Constant.ApplicationName, Language.Translate(47155));
                return true;
            }

            new ErrorReportWindowUI(this, error, false, Language.Translate(43620), GetFilePath());
            return false;
        }

        /// <summary>
        /// The calling thread blocks on Join until validation ends, so success is read only after
        /// the worker thread has set it. The dialogs and InitWindow queued with Invoke run only
        /// when the main loop resumes after this method returns.
        /// </summary>
        private bool RunValidationInThread()
        {
            bool success = false;

            Thread t = new Thread(delegate (object v)
            {
                string error = ValidateSaftStructure();

                Gtk.Application.Invoke(delegate
                {
                    InitWindow();
                });

                if (string.IsNullOrEmpty(error))
                {
                    Gtk.Application.Invoke(delegate
                    {
                        MessageDG.ShowSuccess(this, Constant.ApplicationName, Language.Translate(47155));
                    });

                    success = true;
                }
                else
                {
                    Gtk.Application.Invoke(delegate
                    {
                        new ErrorReportWindowUI(this, error, false, Language.Translate(43620), GetFilePath());
                    });

                    success = false;
                }
            });

            t.Start();
            t.Join();

            while (t.IsAlive)
            {
                Thread.Sleep(50);
            }

            return success;
        }

        /// <summary>
        /// Re-enables the controls disabled by ShowSpin or DisableUI and clears the progress text.
        /// Submit and Send Email are left to ActivateButtons. Any exception is logged rather than
        /// shown.
        /// </summary>
        void InitWindow()
        {
            try
            {
                this._ComboFilePath.Sensitive = true;
                this.BrowseButton.Sensitive = true;
                this.ExportButton.Sensitive = true;
                this.CancelButton.Sensitive = true;
                this.UserStartDate.Enabled = true;
                this.UserEndDate.Enabled = true;
                this._cbYear.Sensitive = true;
                this._EntryFileName.Sensitive = true;
                this._entryconservatoryNumber.Sensitive = true;
                this.ValidateButton.Sensitive = true;
                progressBar.Text = string.Empty;
                this.DataBaseValidationButton.Sensitive = true;
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }

        void ShowSpin()
        {
            try
            {
                this._EntryFileName.Sensitive = false;
                this._ComboFilePath.Sensitive = false;
                this.BrowseButton.Sensitive = false;
                this.ExportButton.Sensitive = false;
                this.CancelButton.Sensitive = false;
                this.UserStartDate.Enabled = false;
                this.UserEndDate.Enabled = false;
                this._cbYear.Sensitive = false;
                this.ValidateButton.Sensitive = false;
                this.SubmitSaftButton.Sensitive = false;
                this.SendEmailButton.Sensitive = false;
                this._entryconservatoryNumber.Sensitive = false;
                this.DataBaseValidationButton.Sensitive = false;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Builds the path from the current folder, name and format. Later checks override earlier
        /// ones, but only one radio button in the group can be active, so for AO inventory with the
        /// second button active the result is ".json". If the folder cannot be resolved, the path
        /// and _fullPath become "", which File.Exists reports as missing.
        /// </summary>
        string GetFilePath()
        {
            string extension = ".xml";
            if (_isStock && _csvRadio != null && _csvRadio.Active)
            {
                extension = ".csv";
            }
            if (_excelRadio != null && _excelRadio.Active)
            {
                extension = ".xlsx";
            }

            if (_isAOInventory && _csvRadio != null && _csvRadio.Active)
            {
                extension = ".json";
            }

            try
            {
                string folderPath = GetDirectoryPath(_ComboFilePath.ActiveText);

                _fullPath = System.IO.Path.Combine(folderPath, _EntryFileName.Text + extension);
            }
            catch
            {
                _fullPath = "";
            }
            return _fullPath;
        }

        /// <summary>
        /// Submit is shown only when the submission settings load, the country code is tz351 and
        /// submission is active. Send Email is shown when e-mail settings exist and are configured.
        /// Passing false hides both buttons.
        /// </summary>
        void ActivateButtons(bool activate)
        {
            SAFTSubmissionConfig config = new SAFTSubmissionConfig();
            ConfigProvider configProvider = new ConfigProvider();

            if (configProvider.Get(config) && SolroMex.ClientCountryCode == (int)CountryCode.tz351 && config.Active)
            {
                this.SubmitSaftButton.Sensitive = activate;
                this.SubmitSaftButton.Visible = activate;
            }

            if (GlobalVars.GlobalXConfigBE.EmailConfigs != null)
            {
                var emailEngine = new RalnoRa.Utils.HtmlMailingEngine();
                if (emailEngine.IsEmailConfigured())
                {
                    this.SendEmailButton.Sensitive = activate;
                    this.SendEmailButton.Visible = activate;
                }
            }
        }

        /// <summary>
        /// A missing file re-enables the controls before the warning. Otherwise the status is
        /// drawn, and the file is sent for the year and month of the end date, for example "2024"
        /// and "02" from "yyyy" and "MM". The controls are always restored at the end.
        /// </summary>
        public void SubmitSaft(string fullPath)
        {
            ShowSpin();
            // On a missing file the controls disabled by ShowSpin are re-enabled before the
            // method returns.
            if (!File.Exists(fullPath))
            {
                InitWindow();
                MessageDG.ShowExclamation(this, Language.Translate(47161), Language.Translate(47160));
                return;
            }

            FileInfo file = new FileInfo(fullPath);

            if (progressBar != null)
                progressBar.Text = "A submeter " + file.Name + " ...";
            while (Gtk.Application.EventsPending())
            {
                Gtk.Application.RunIteration();
            }

            SAFTSubmissionConfig config = new SAFTSubmissionConfig();
            ConfigProvider configProvider = new ConfigProvider();
            if (configProvider.Get(config))
            {
                if (config.Active)
                {
                    string year = UserEndDate.Value.ToString("yyyy");
                    string month = UserEndDate.Value.ToString("MM");

                    if (!String.IsNullOrEmpty(config.Username) && !String.IsNullOrEmpty(config.Password))
                    {
                        AutoSendSaft autoSubmitSAFT = new AutoSendSaft(config.Username, config.Password);
                        // SaftResponse is a static event, so the handler is removed before it is
                        // added. This keeps it to one subscription even when SubmitSaft runs
                        // several times.
                        AutoSendSaft.SaftResponse -= AutoSendSaft_SaftResponse;
                        AutoSendSaft.SaftResponse += AutoSendSaft_SaftResponse;
                        autoSubmitSAFT.SendSaft(year, month, fullPath);
                    }
                    else
                    {
                        Gtk.Application.Invoke(delegate {
                            MessageDG.ShowExclamation(this, Language.Translate(47161), Language.Translate(47162));
                        });
                    }
                }
            }

            InitWindow();
            progressBar.Text = "";
            ActivateButtons(true);
        }

        /// <summary>
        /// A 200 response lists all returned messages. Any other code searches the messages for
        /// phrase 47163. The first match stops the search and shows a fixed clock-synchronisation
        /// notice instead of the messages. Without a match, all messages are shown.
        /// </summary>
        void AutoSendSaft_SaftResponse(object sender, AutoSaftResponseArgs e)
        {
            if (e.ResponseCode == 200)
            {
                StringBuilder messageString = new StringBuilder();
                foreach (string message in e.MessageList)
                {
                    messageString.AppendLine(message);
                }

                MessageDG.ShowInfo(this, Language.Translate(67), messageString.ToString());
            }
            else
            {
                StringBuilder messageString = new StringBuilder();
                bool flag = false;
                foreach (string message in e.MessageList)
                {
                    messageString.AppendLine(message);
                    if (message.Contains(Language.Translate(47163)))
                    {
                        flag = true;
                        break;
                    }
                }

                if (flag)
                {
                    MessageDG.ShowExclamation(this, Language.Translate(47161), "A AT requer que a hora do seu sistema esteja sinconizada com a hora do Observatório Astronómico de Lisboa para utilização desta funcionalidade.\nPor favor sincronize a hora do seu sistema de acordo com as instruções no site: https://oal.ul.pt/hora-legal/como-acertar/");
                }
                else
                {
                    MessageDG.ShowExclamation(this, Language.Translate(47161), messageString.ToString());
                }
            }
        }
    }
}
