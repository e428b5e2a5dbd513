/*
 * Provides a GTK OK/Cancel window for reading and editing the delivery settings, which are kept in
 * two stores: a delivery configuration row with id 1 (through DeliveryProvider) and an
 * extra-settings object (through ConfigProvider). The constructor prepares the region list, builds
 * the widgets, fills them from both stores and then shows the window, and that order matters
 * because each step uses what the previous one created. OK runs validation, copies widget values
 * into a new row entity and into the shared extraConfig, writes both stores and refreshes the
 * global delivery state. Two combo boxes are backed by lists whose indexes match the combo
 * positions, with a placeholder entry at index 0.
 */
using System;
using Gtk;
using FontDescription = Pango.FontDescription;
using System.Linq;
using System.Collections.Generic;

using RalnoRa;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

using XRest.UI_Forms;

namespace XRest
{
    /// <summary>
    /// Window for the delivery settings; it lays out the editors, loads current values, and on OK
    /// persists them and closes itself.
    /// </summary>
    public class DeliveryConfigUI : CommonFormUI
    {
        /// <summary>
        /// Shared by LoadFields, the two SMS text buttons and FillEntity; SMS texts typed through
        /// the buttons stay only in this object until Save writes it.
        /// </summary>
        DeliveryExtraConfig extraConfig = new DeliveryExtraConfig();

        /// <summary>
        /// Plain text editors for the default city, the fractioned-item name, the promotional text
        /// and the order alert time in minutes.
        /// </summary>
        Entry entryDefaultCity;
        Entry entryFractionadText;
        TextView tvwPromoText;
        Entry entryOrderAlertTime;
        /// <summary>
        /// Four start/end pairs, each saved as one "start;end" string in BanCep1 to BanCep4;
        /// ValidadeFields requires both halves of a pair or neither.
        /// </summary>
        Entry entryBlockedCep1Ini;
        Entry entryBlockedCep1Fim;
        Entry entryBlockedCep2Ini;
        Entry entryBlockedCep2Fim;
        Entry entryBlockedCep3Ini;
        Entry entryBlockedCep3Fim;
        Entry entryBlockedCep4Ini;
        Entry entryBlockedCep4Fim;
        /// <summary>
        /// Both radios share one group, so exactly one is active; the first saves PriceRules 0 and
        /// the second saves 1.
        /// </summary>
        RadioButton rbMaxValue;
        RadioButton rbMedValue;
        CheckButton chkShowPrice;
        CheckButton chkBlockIfInBlackList;
        CheckButton chkBlockEmpIfInDelivery;
        CheckButton chkFindBtCep;
        /// <summary>
        /// Each check button maps one-to-one to a boolean in DeliveryConfigBE or in extraConfig;
        /// see FillEntity and LoadFields for the mapping.
        /// </summary>
        CheckButton chkShowSubMenuItens;
        CheckButton chkDefaultPizzaMode;
        CheckButton chkAllowMultiSelection;
        CheckButton chkSendCustomerSms;
        CheckButton chkSendEmployeeSms;
        CheckButton chkLineTotalInsteadItemPrice;
        CheckButton chkOnlyShowPendingOrders;
        CheckButton chkForceUseDeliveryRegion;

        /// <summary>
        /// Open a text editor for the customer and employee SMS texts; each is enabled only while
        /// its matching check button is active.
        /// </summary>
        XDctrButtonWT customerTextButton;
        XDctrButtonWT employeeTextButton;
        /// <summary>
        /// Combo positions line up with _addressTypeList, and cbDefaultDeliveryRegion positions
        /// line up with listDeliveryRegion, so a combo index is used directly as a list index.
        /// </summary>
        ComboBoxXD cbAddressType;
        ComboBoxXD cbDefaultDeliveryRegion;
        XDctrButtonWT btAddDeliveryRegion;
        Gtk.HBox hboxDefaultDeliveryRegion;

        Gtk.VBox vbox2;
        /// <summary>
        /// Index 0 is a placeholder with Id -1 inserted by SetAddressTypeList, and the following
        /// entries come from AddressTypeProvider in the order it returns them.
        /// </summary>
        List<AddressType> _addressTypeList = new List<AddressType>();
        /// <summary>
        /// Index 0 is a blank region with Id 0, followed by GlobalVars.GlobalListDeliveryRegion; it
        /// is rebuilt in the same shape after a region is added.
        /// </summary>
        List<DeliveryRegionBE> listDeliveryRegion = new List<DeliveryRegionBE>();

        /// <summary>
        /// Passes the window size 884x675, a form key and the translated title to the base form.
        /// </summary>
        public DeliveryConfigUI(Window parent) : base(parent, 884, 675, "XRest.DeliveryConfigUI", Language.Translate(41992))
        {
            // Sets up the base form with OK and Cancel buttons before any widget is packed into
            // Content or ContentButtons.
            base.Initialize(CommonFormUI.FormType.OkCancelForm, true);

            // Must be filled before Build, because AddComponents creates the region combo from
            // this list's descriptions; the blank first entry lets "no default region" be chosen
            // and saved as Id 0.
            listDeliveryRegion = new()
            {
                new DeliveryRegionBE { Id = 0, Description = String.Empty }
            };
            listDeliveryRegion.AddRange(GlobalVars.GlobalListDeliveryRegion);

            // Build creates the widgets that LoadFields writes to, so the two calls cannot be
            // swapped.
            Build();
            LoadFields();
            ShowAll();

            // Closing the window by its frame destroys it through OnDeleteEvent, the same path
            // Save uses after a successful save.
            DeleteEvent += OnDeleteEvent;
        }

        #region Components
        /// <summary>
        /// Loads the address types first because AddComponents fills cbAddressType from
        /// _addressTypeList.
        /// </summary>
        private void Build()
        {
            SetAddressTypeList();
            AddComponents();
        }

        /// <summary>
        /// Replaces _addressTypeList with the provider's list plus a translated placeholder at
        /// index 0, so combo index 0 means "no address type" and maps to Id -1 in FillEntity.
        /// </summary>
        void SetAddressTypeList()
        {
            _addressTypeList = new AddressTypeProvider().GetAll();
            _addressTypeList.Insert(0, new AddressType { Id = -1, Description = Language.Translate(12333) });
        }

        /// <summary>
        /// Builds two columns inside hbox1: a left column (vboxMain) with the text fields, the four
        /// blocked ranges and the address type, and a right column (vbox2) with the price-rule
        /// frame, the check buttons and the default region row. A shortcut button goes into the
        /// base form's ContentButtons. Every label and editor gets a scaled size request and the
        /// same font.
        /// </summary>
        void AddComponents()
        {
            Gtk.VBox vboxMain = new Gtk.VBox();

            vbox2 = new Gtk.VBox();

            Gtk.HBox hbox1 = new Gtk.HBox();

            Gtk.HBox hbox6 = new Gtk.HBox();
            // Each row is a fixed-width label followed by its editor; the label is 200 scaled
            // units wide so the editors line up in one column.
            Gtk.Label lblTextDefaultCity = GetNewLabel(Language.Translate(20459), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblTextDefaultCity.SetSizeRequest(ViewUtils.scale(200), ViewUtils.scaleHeight(40));
            lblTextDefaultCity.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox6.PackStart(lblTextDefaultCity, false, false, 3);

            entryDefaultCity = new Gtk.Entry();
            entryDefaultCity.SetSizeRequest(ViewUtils.scale(220), ViewUtils.scaleHeight(40));
            hbox6.PackStart(entryDefaultCity, false, false, 3);

            Gtk.HBox hbox7 = new Gtk.HBox();
            Gtk.Label lblTextFraction = GetNewLabel(Language.Translate(20460), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblTextFraction.SetSizeRequest(ViewUtils.scale(200), ViewUtils.scaleHeight(40));
            lblTextFraction.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox7.PackStart(lblTextFraction, false, false, 3);

            entryFractionadText = new Gtk.Entry();
            entryFractionadText.SetSizeRequest(ViewUtils.scale(220), ViewUtils.scaleHeight(40));
            hbox7.PackStart(entryFractionadText, false, false, 3);

            Gtk.HBox hbox8 = new Gtk.HBox();
            Gtk.Label lblTextPromotionalText = GetNewLabel(Language.Translate(20461), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblTextPromotionalText.SetSizeRequest(ViewUtils.scale(200), ViewUtils.scaleHeight(40));
            lblTextPromotionalText.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox8.PackStart(lblTextPromotionalText, false, false, 3);

            tvwPromoText = new Gtk.TextView();
            tvwPromoText.SetSizeRequest(ViewUtils.scale(220), ViewUtils.scaleHeight(140));
            tvwPromoText.WrapMode = Gtk.WrapMode.Word;
            hbox8.PackStart(tvwPromoText, false, false, 3);

            Gtk.HBox hbox10 = new HBox();
            Gtk.Label lblAlertTime = GetNewLabel(Language.Translate(20462), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblAlertTime.SetSizeRequest(ViewUtils.scale(200), ViewUtils.scaleHeight(40));
            lblAlertTime.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox10.PackStart(lblAlertTime, false, false, 3);

            entryOrderAlertTime = new Gtk.Entry();
            entryOrderAlertTime.SetSizeRequest(ViewUtils.scale(50), ViewUtils.scaleHeight(40));
            hbox10.PackStart(entryOrderAlertTime, false, false, 3);

            // Unit label after the alert-time entry; the entry must hold a whole number, since
            // FillEntity converts it with Convert.ToInt32.
            Gtk.Label lblMinutes = GetNewLabel(Language.Translate(15052).ToLower(), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblMinutes.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox10.PackStart(lblMinutes, false, false, 3);

            // The four blocked-range rows are built alike: the same translated caption, a start
            // entry, a short separator label (text 10389) and an end entry.
            Gtk.HBox hbox3 = new Gtk.HBox();
            Gtk.Label lblTextCepControl1 = GetNewLabel(Language.Translate(20463), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblTextCepControl1.SetSizeRequest(ViewUtils.scale(200), ViewUtils.scaleHeight(40));
            lblTextCepControl1.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox3.PackStart(lblTextCepControl1, false, false, 3);

            entryBlockedCep1Ini = new Gtk.Entry();
            entryBlockedCep1Ini.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(40));
            hbox3.PackStart(entryBlockedCep1Ini, false, false, 3);

            Gtk.Label lblTextCepControl1End = GetNewLabel(Language.Translate(10389), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblTextCepControl1End.SetSizeRequest(ViewUtils.scale(30), ViewUtils.scaleHeight(35));
            lblTextCepControl1End.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox3.PackStart(lblTextCepControl1End, false, false, 3);

            entryBlockedCep1Fim = new Gtk.Entry();
            entryBlockedCep1Fim.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(40));
            hbox3.PackStart(entryBlockedCep1Fim, false, false, 3);

            Gtk.HBox hbox4 = new Gtk.HBox();
            Gtk.Label lblTextCepControl2 = GetNewLabel(Language.Translate(20463), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblTextCepControl2.SetSizeRequest(ViewUtils.scale(200), ViewUtils.scaleHeight(40));
            lblTextCepControl2.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox4.PackStart(lblTextCepControl2, false, false, 3);

            entryBlockedCep2Ini = new Gtk.Entry();
            entryBlockedCep2Ini.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(40));
            hbox4.PackStart(entryBlockedCep2Ini, false, false, 3);

            Gtk.Label lblTextCepControl2End = GetNewLabel(Language.Translate(10389), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblTextCepControl2End.SetSizeRequest(ViewUtils.scale(30), ViewUtils.scaleHeight(35));
            lblTextCepControl2End.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox4.PackStart(lblTextCepControl2End, false, false, 3);

            entryBlockedCep2Fim = new Gtk.Entry();
            entryBlockedCep2Fim.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(40));
            hbox4.PackStart(entryBlockedCep2Fim, false, false, 3);

            Gtk.HBox hbox5 = new Gtk.HBox();
            Gtk.Label lblTextCepControl3 = GetNewLabel(Language.Translate(20463), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblTextCepControl3.SetSizeRequest(ViewUtils.scale(200), ViewUtils.scaleHeight(40));
            lblTextCepControl3.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox5.PackStart(lblTextCepControl3, false, false, 3);

            entryBlockedCep3Ini = new Gtk.Entry();
            entryBlockedCep3Ini.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(40));
            hbox5.PackStart(entryBlockedCep3Ini, false, false, 3);

            Gtk.Label lblTextCepControl3End = GetNewLabel(Language.Translate(10389), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblTextCepControl3End.SetSizeRequest(ViewUtils.scale(30), ViewUtils.scaleHeight(35));
            lblTextCepControl3End.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox5.PackStart(lblTextCepControl3End, false, false, 3);

            entryBlockedCep3Fim = new Gtk.Entry();

            entryBlockedCep3Fim.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(40));

            hbox5.PackStart(entryBlockedCep3Fim, false, false, 3);

            Gtk.HBox hbox13 = new Gtk.HBox();
            Gtk.Label lblTextCepControl4 = GetNewLabel(Language.Translate(20463), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblTextCepControl4.SetSizeRequest(ViewUtils.scale(200), ViewUtils.scaleHeight(40));
            lblTextCepControl4.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox13.PackStart(lblTextCepControl4, false, false, 3);

            entryBlockedCep4Ini = new Gtk.Entry();
            entryBlockedCep4Ini.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(40));
            hbox13.PackStart(entryBlockedCep4Ini, false, false, 3);

            Gtk.Label lblTextCepControl4End= GetNewLabel(Language.Translate(10389), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblTextCepControl4End.SetSizeRequest(ViewUtils.scale(30), ViewUtils.scaleHeight(35));
            lblTextCepControl4End.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox13.PackStart(lblTextCepControl4End, false, false, 3);

            entryBlockedCep4Fim = new Gtk.Entry();
            entryBlockedCep4Fim.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(40));
            hbox13.PackStart(entryBlockedCep4Fim, false, false, 3);

            Gtk.HBox hbox9 = new Gtk.HBox();
            Gtk.Label lblTextAddressType = GetNewLabel(Language.Translate(33264), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblTextAddressType.SetSizeRequest(ViewUtils.scale(200), ViewUtils.scaleHeight(40));
            lblTextAddressType.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox9.PackStart(lblTextAddressType, false, false, 3);

            // Items are the descriptions in list order, so Active equals an index into
            // _addressTypeList; it starts on the placeholder until LoadFields selects the saved
            // type.
            cbAddressType = new ComboBoxXD(_addressTypeList.Select(x => x.Description).ToArray());
            cbAddressType.SetSizeRequest(ViewUtils.scale(220), ViewUtils.scaleHeight(40));
            cbAddressType.Active = 0;
            cbAddressType.HasEntry = false;
            hbox9.PackStart(cbAddressType, false, false, 3);

            Gtk.VBox vbox3 = new Gtk.VBox();
            Gtk.HBox hbox11 = new Gtk.HBox();
            // Starts a new radio group (null group); the visible caption is the separate label
            // next to it, so the radio itself has empty text.
            rbMaxValue = new Gtk.RadioButton((Gtk.RadioButton)null, "");
            rbMaxValue.SetSizeRequest(ViewUtils.scale(35), ViewUtils.scaleHeight(25));
            rbMaxValue.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox11.PackStart(rbMaxValue, false, false, 3);
            Gtk.Label lblTextBestPriceRule = GetNewLabel(Language.Translate(20464), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblTextBestPriceRule.SetSizeRequest(ViewUtils.scale(200), ViewUtils.scaleHeight(25));
            lblTextBestPriceRule.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox11.PackStart(lblTextBestPriceRule, false, false, 3);
            vbox3.PackStart(hbox11, false, false, 3);

            Gtk.HBox hbox12 = new Gtk.HBox();
            // Joins rbMaxValue's group, making the two choices mutually exclusive.
            rbMedValue = new Gtk.RadioButton(rbMaxValue, "");
            rbMedValue.SetSizeRequest(ViewUtils.scale(35), ViewUtils.scaleHeight(25));
            rbMedValue.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox12.PackStart(rbMedValue, false, false, 3);
            Gtk.Label lblTextMaxPrice = GetNewLabel(Language.Translate(20465), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblTextMaxPrice.SetSizeRequest(ViewUtils.scale(200), ViewUtils.scaleHeight(25));
            lblTextMaxPrice.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox12.PackStart(lblTextMaxPrice, false, false, 3);
            vbox3.PackStart(hbox12, false, false, 3);

            // Frame around the two price-rule radios, titled with padding spaces on both sides.
            Frame frame = GetNewFrame("  " + Language.Translate(40663) + "  ", SkinUtilsUI.Font.FontSize.H2);
            frame.Add(vbox3);
            frame.ShowAll();

            Gtk.HBox hbox14 = new Gtk.HBox();
            chkShowPrice = new Gtk.CheckButton();
            chkShowPrice.SetSizeRequest(ViewUtils.scale(35), ViewUtils.scaleHeight(35));
            chkShowPrice.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox14.PackStart(chkShowPrice, false, false, 3);
            Gtk.Label lblShowPrice = GetNewLabel(Language.Translate(20466), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblShowPrice.SetSizeRequest(ViewUtils.scale(200), ViewUtils.scaleHeight(35));
            lblShowPrice.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox14.PackStart(lblShowPrice, false, false, 3);

            Gtk.HBox hbox15 = new Gtk.HBox();
            chkBlockIfInBlackList = new Gtk.CheckButton();
            chkBlockIfInBlackList.SetSizeRequest(ViewUtils.scale(35), ViewUtils.scaleHeight(35));
            chkBlockIfInBlackList.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox15.PackStart(chkBlockIfInBlackList, false, false, 3);
            Gtk.Label lblBlockIfInBlackList = GetNewLabel(Language.Translate(20467), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblBlockIfInBlackList.SetSizeRequest(ViewUtils.scale(250), ViewUtils.scaleHeight(35));
            lblBlockIfInBlackList.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox15.PackStart(lblBlockIfInBlackList, false, false, 3);

            Gtk.HBox hbox16 = new Gtk.HBox();
            chkBlockEmpIfInDelivery = new Gtk.CheckButton();
            chkBlockEmpIfInDelivery.SetSizeRequest(ViewUtils.scale(35), ViewUtils.scaleHeight(35));
            chkBlockEmpIfInDelivery.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox16.PackStart(chkBlockEmpIfInDelivery, false, false, 3);
            Gtk.Label lblBlockEmpIfInDelivery = GetNewLabel(Language.Translate(20468), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblBlockEmpIfInDelivery.SetSizeRequest(ViewUtils.scale(250), ViewUtils.scaleHeight(35));
            lblBlockEmpIfInDelivery.ModifyFont(FontDescription.FromString("Sans 11"));
            lblBlockEmpIfInDelivery.Wrap = true;
            hbox16.PackStart(lblBlockEmpIfInDelivery, false, false, 3);

            Gtk.HBox hbox17 = new Gtk.HBox();
            chkFindBtCep = new Gtk.CheckButton();
            chkFindBtCep.SetSizeRequest(ViewUtils.scale(35), ViewUtils.scaleHeight(35));
            chkFindBtCep.ModifyFont(FontDescription.FromString("Sans 11"));
            Gtk.Label lblFindBtCep = GetNewLabel(Language.Translate(20469), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblFindBtCep.SetSizeRequest(ViewUtils.scale(200), ViewUtils.scaleHeight(35));
            lblFindBtCep.ModifyFont(FontDescription.FromString("Sans 11"));
            // The check button and its label are packed only when GlobalIsBrazil is set; otherwise
            // hbox17 is added empty, but chkFindBtCep still exists, is loaded and is saved, so its
            // stored value is kept unchanged.
            if (GlobalVars.GlobalIsBrazil)
            {
                hbox17.PackStart(chkFindBtCep, false, false, 3);
                hbox17.PackStart(lblFindBtCep, false, false, 3);
            }

            Gtk.HBox hboxSubmenu = new Gtk.HBox();
            chkShowSubMenuItens = new Gtk.CheckButton();
            chkShowSubMenuItens.SetSizeRequest(ViewUtils.scale(35), ViewUtils.scaleHeight(25));
            chkShowSubMenuItens.ModifyFont(FontDescription.FromString("Sans 11"));
            hboxSubmenu.PackStart(chkShowSubMenuItens, false, false, 3);
            Gtk.Label lblShowSubmenu = GetNewLabel(Language.Translate(20470), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblShowSubmenu.SetSizeRequest(ViewUtils.scale(250), ViewUtils.scaleHeight(25));
            lblShowSubmenu.ModifyFont(FontDescription.FromString("Sans 11"));
            hboxSubmenu.PackStart(lblShowSubmenu, false, false, 3);

            Gtk.HBox hbox18 = new Gtk.HBox();
            chkDefaultPizzaMode = new Gtk.CheckButton();
            chkDefaultPizzaMode.SetSizeRequest(ViewUtils.scale(35), ViewUtils.scaleHeight(25));
            chkDefaultPizzaMode.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox18.PackStart(chkDefaultPizzaMode, false, false, 3);
            Gtk.Label lblDefaultPizzaMode = GetNewLabel(Language.Translate(20471), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblDefaultPizzaMode.SetSizeRequest(ViewUtils.scale(250), ViewUtils.scaleHeight(25));
            lblDefaultPizzaMode.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox18.PackStart(lblDefaultPizzaMode, false, false, 3);

            Gtk.HBox hbox19 = new Gtk.HBox();
            chkAllowMultiSelection = new Gtk.CheckButton();
            chkAllowMultiSelection.SetSizeRequest(ViewUtils.scale(35), ViewUtils.scaleHeight(25));
            chkAllowMultiSelection.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox19.PackStart(chkAllowMultiSelection, false, false, 3);
            Gtk.Label lblAllowMultiSelection = GetNewLabel(Language.Translate(40664), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblAllowMultiSelection.SetSizeRequest(ViewUtils.scale(250), ViewUtils.scaleHeight(25));
            lblAllowMultiSelection.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox19.PackStart(lblAllowMultiSelection, false, false, 3);

            Gtk.HBox hbox20 = new Gtk.HBox();
            chkSendCustomerSms = new Gtk.CheckButton();
            chkSendCustomerSms.SetSizeRequest(ViewUtils.scale(35), ViewUtils.scaleHeight(25));
            chkSendCustomerSms.ModifyFont(FontDescription.FromString("Sans 11"));
            // This handler refers to customerTextButton, which is created a few lines below; it
            // works because Toggled fires only after Build has finished, at the earliest when
            // LoadFields sets Active.
            chkSendCustomerSms.Toggled += delegate
            {
                customerTextButton.Sensitive = chkSendCustomerSms.Active;
            };
            hbox20.PackStart(chkSendCustomerSms, false, false, 3);
            Gtk.Label lblSendCustomerSms = GetNewLabel(Language.Translate(42518), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblSendCustomerSms.SetSizeRequest(ViewUtils.scale(250), ViewUtils.scaleHeight(25));
            lblSendCustomerSms.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox20.PackStart(lblSendCustomerSms, true, true, 3);

            // Icon-only button that opens the customer SMS text editor; LoadFields sets whether it
            // starts enabled.
            customerTextButton = new XDctrButtonWT(ButtonType.CardsIcon_TakeAway_55_55);
            customerTextButton.HeightRequest = ViewUtils.scaleHeight(35);
            customerTextButton.Text = "";
            customerTextButton.Clicked += CustomerTextButton_Clicked;
            hbox20.PackStart(customerTextButton, false, false, 3);

            Gtk.HBox hbox25 = new Gtk.HBox();
            chkSendEmployeeSms = new Gtk.CheckButton();
            chkSendEmployeeSms.SetSizeRequest(ViewUtils.scale(35), ViewUtils.scaleHeight(25));
            chkSendEmployeeSms.ModifyFont(FontDescription.FromString("Sans 11"));
            chkSendEmployeeSms.Toggled += delegate
            {
                employeeTextButton.Sensitive = chkSendEmployeeSms.Active;
            };
            hbox25.PackStart(chkSendEmployeeSms, false, false, 3);
            Gtk.Label lblSendEmployeeMan = GetNewLabel(Language.Translate(42519), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblSendEmployeeMan.SetSizeRequest(ViewUtils.scale(250), ViewUtils.scaleHeight(25));
            lblSendEmployeeMan.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox25.PackStart(lblSendEmployeeMan, true, true, 3);

            employeeTextButton = new XDctrButtonWT(ButtonType.CardsIcon_TakeAway_55_55);
            employeeTextButton.HeightRequest = ViewUtils.scaleHeight(35);
            employeeTextButton.Text = "";
            employeeTextButton.Clicked += EmployeeTextButton_Clicked;
            hbox25.PackStart(employeeTextButton, false, false, 3);

            Gtk.HBox hbox26 = new Gtk.HBox();
            chkLineTotalInsteadItemPrice = new Gtk.CheckButton();
            chkLineTotalInsteadItemPrice.SetSizeRequest(ViewUtils.scale(35), ViewUtils.scaleHeight(25));
            chkLineTotalInsteadItemPrice.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox26.PackStart(chkLineTotalInsteadItemPrice, false, false, 3);
            Gtk.Label lblLineTotalInsteadItemPrice = GetNewLabel(Language.Translate(41991), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblLineTotalInsteadItemPrice.SetSizeRequest(ViewUtils.scale(350), ViewUtils.scaleHeight(25));
            lblLineTotalInsteadItemPrice.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox26.PackStart(lblLineTotalInsteadItemPrice, false, false, 3);

            Gtk.HBox hbox27 = new Gtk.HBox();
            chkOnlyShowPendingOrders = new Gtk.CheckButton();
            chkOnlyShowPendingOrders.SetSizeRequest(ViewUtils.scale(35), ViewUtils.scaleHeight(25));
            chkOnlyShowPendingOrders.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox27.PackStart(chkOnlyShowPendingOrders, false, false, 3);
            Gtk.Label lblLOnlyShowPendingOrders = GetNewLabel(Language.Translate(46414), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblLOnlyShowPendingOrders.SetSizeRequest(ViewUtils.scale(350), ViewUtils.scaleHeight(25));
            lblLOnlyShowPendingOrders.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox27.PackStart(lblLOnlyShowPendingOrders, false, false, 3);

            Gtk.HBox hbox28 = new Gtk.HBox();
            chkForceUseDeliveryRegion = new Gtk.CheckButton();
            chkForceUseDeliveryRegion.SetSizeRequest(ViewUtils.scale(35), ViewUtils.scaleHeight(25));
            chkForceUseDeliveryRegion.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox28.PackStart(chkForceUseDeliveryRegion, false, false, 3);
            Gtk.Label lblForceUseDeliveryRegion = GetNewLabel(Language.Translate(46590), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblForceUseDeliveryRegion.SetSizeRequest(ViewUtils.scale(350), ViewUtils.scaleHeight(25));
            lblForceUseDeliveryRegion.ModifyFont(FontDescription.FromString("Sans 11"));
            hbox28.PackStart(lblForceUseDeliveryRegion, false, false, 3);

            // Kept in a field, unlike the other rows, but in the shown code it is only packed into
            // vbox2.
            hboxDefaultDeliveryRegion = new Gtk.HBox();
            Gtk.Label lblDefaultDeliveryRegion = GetNewLabel(Language.Translate(46591), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lblDefaultDeliveryRegion.SetSizeRequest(ViewUtils.scale(160), ViewUtils.scaleHeight(25));
            lblDefaultDeliveryRegion.ModifyFont(FontDescription.FromString("Sans 11"));
            hboxDefaultDeliveryRegion.PackStart(lblDefaultDeliveryRegion, false, false, 3);

            // No initial Active is set here, so it can stay at -1 when no configuration row
            // exists; FillEntity saves that case as region Id 0.
            cbDefaultDeliveryRegion = new ComboBoxXD(listDeliveryRegion.Select(x => x.Description).ToArray());
            cbDefaultDeliveryRegion.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(30));
            cbDefaultDeliveryRegion.HasEntry = false;
            hboxDefaultDeliveryRegion.PackStart(cbDefaultDeliveryRegion, true, true, 3);

            btAddDeliveryRegion = new XDctrButtonWT(ButtonType.Add);
            btAddDeliveryRegion.HeightRequest = ViewUtils.scaleHeight(25);
            btAddDeliveryRegion.Text = "";
            btAddDeliveryRegion.Clicked += OnbtAddDeliveryRegionClicked;
            hboxDefaultDeliveryRegion.PackStart(btAddDeliveryRegion, false, false, 3);

            // Add Component
            vboxMain.PackStart(hbox6, false, false, 3);
            vboxMain.PackStart(hbox7, false, false, 3);
            vboxMain.PackStart(hbox8, false, false, 3);
            vboxMain.PackStart(hbox10, false, false, 3);
            vboxMain.PackStart(hbox3, false, false, 3);
            vboxMain.PackStart(hbox4, false, false, 3);
            vboxMain.PackStart(hbox5, false, false, 3);
            vboxMain.PackStart(hbox13, false, false, 3);
            vboxMain.PackStart(hbox9, false, false, 3);

            // The left and right columns sit side by side without expanding.
            hbox1.PackStart(vboxMain, false, false, 3);
            hbox1.PackStart(vbox2, false, false, 3);

            // Right column order: price-rule frame first, then the check-button rows, then the
            // default region row at the bottom.
            vbox2.PackStart(frame, false, false, 1);
            vbox2.PackStart(hbox14, false, false, 1);
            vbox2.PackStart(hbox15, false, false, 1);
            vbox2.PackStart(hbox16, false, false, 1);
            vbox2.PackStart(hbox17, false, false, 1);
            vbox2.PackStart(hboxSubmenu, false, false, 1);
            vbox2.PackStart(hbox18, false, false, 1);
            vbox2.PackStart(hbox19, false, false, 1);
            // The two SMS rows are shown only when ClientCountryCode is 351; elsewhere their
            // widgets are still created, loaded and saved, so hidden values are kept as stored.
            if (SolroMex.ClientCountryCode == 351)
            {
                vbox2.PackStart(hbox20, false, false, 1);
                vbox2.PackStart(hbox25, false, false, 1);
            }
            vbox2.PackStart(hbox26, false, false, 1);
            vbox2.PackStart(hbox27, false, false, 1);
            vbox2.PackStart(hbox28, false, false, 1);
            vbox2.PackStart(hboxDefaultDeliveryRegion, false, false, 1);

            // Only hbox1 expands to fill the base form's content area.
            Content.PackStart(hbox1, true, true, 5);

            // Extra button in the base form's button bar that opens the shortcut configuration.
            var keyboardShortcut = new XDctrButtonWT(ButtonType.Universal_85_65);
            keyboardShortcut.Text = Language.Translate(1070);
            keyboardShortcut.Clicked += KeyboardShortcut_Clicked;
            ContentButtons.PackStart(keyboardShortcut, false, false, 5);
        }

        /// <summary>
        /// Opens a modal text editor seeded with the current customer SMS text and copies its text
        /// back into extraConfig however the dialog was closed; the value is persisted only if OK
        /// later reaches Save.
        /// </summary>
        private void CustomerTextButton_Clicked(XDctrButtonWT button)
        {
            TextInputUI view = new TextInputUI

            {
                Text = extraConfig.CustomerSMSText
            };
            view.Run();

            // Overwrites the in-memory text only; a later Cancel leaves the stored value as it
            // was, because nothing else writes extraConfig.
            extraConfig.CustomerSMSText = view.Text;
        }

        /// <summary>
        /// Same flow as the customer button but for the employee SMS text.
        /// </summary>
        private void EmployeeTextButton_Clicked(XDctrButtonWT button)
        {
            TextInputUI view = new TextInputUI
            {
                Text = extraConfig.EmployeeSMSText
            };
            view.Run();

            extraConfig.EmployeeSMSText = view.Text;
        }

        /// <summary>
        /// Creates the shortcut window with this form as its parent; no reference is kept here.
        /// </summary>
        private void KeyboardShortcut_Clicked(XDctrButtonWT button)
        {
            new DeliveryShortcutConfigUI(this);
        }

        /// <summary>
        /// Used both as the DeleteEvent handler and directly by Save with null arguments, so it
        /// must not read args.
        /// </summary>
        protected void OnDeleteEvent(object o, DeleteEventArgs args)
        {
            this.Destroy();
        }

        #endregion

        #region Button Action
        /// <summary>
        /// OK only starts Save; when validation fails or an error is logged, the window stays open.
        /// </summary>
        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            Save();
        }

        /// <summary>
        /// Validates, writes the delivery row, writes extraConfig, reloads the global copy, clears
        /// DeliveryHelper's cached values and closes the window, in that order. The delivery row is
        /// written before extraConfig, so an exception from a later step leaves the row already
        /// written while the window stays open. Any exception is only logged with its message.
        /// </summary>
        private void Save()
        {
            try
            {
                // On failed validation nothing is saved and no message is shown; the empty half of
                // a blocked range simply receives focus.
                if (ValidadeFields())
                {
                    // FillEntity also copies the SMS, line-total and pending-orders check buttons
                    // into extraConfig, so it must run before provider.Save(extraConfig).
                    DeliveryConfigBE deliveryConfig = FillEntity();
                    DeliveryProvider deliveryProvider = new DeliveryProvider();

                    // Only row 1 is used: if it does not exist yet the new entity is inserted,
                    // otherwise its Id is forced to 1 and the row is updated in place.
                    if (deliveryProvider.DeliveryConfigSelect(1) == null)
                    {
                        deliveryProvider.DeliveryConfigInsert(deliveryConfig);
                    }
                    else
                    {
                        deliveryConfig.Id = 1;
                        deliveryProvider.DeliveryConfigUpdate(deliveryConfig);
                    }

                    // Stores the extra settings, including any SMS texts edited through the text
                    // buttons during this session.
                    ConfigProvider provider = new ConfigProvider();
                    provider.Save(extraConfig);

                    // Re-reads row 1 from the store instead of reusing the in-memory entity, so
                    // the global copy holds exactly what was saved.
                    GlobalVars.GlobalDeliveryConfig = deliveryProvider.DeliveryConfigSelect(1);

                    // Clears DeliveryHelper's cached variables so code using the helper does not
                    // keep the previous settings.
                    DeliveryHelper.Get().ClearVariables();

                    // Closes the window only after every step above succeeded.
                    OnDeleteEvent(this, null);
                }
            }
            catch (Exception ex)
            {
                // Errors such as a non-numeric alert time (Convert.ToInt32 throws) end up here:
                // the message is logged, nothing else is saved and the window stays open.
                Log.Write(ex.Message);
            }
        }

        /// <summary>
        /// Checks each of the four blocked ranges in order and stops at the first pair where
        /// exactly one half is filled, focusing the empty half and returning false. A pair that is
        /// fully empty or fully filled passes. Example: start "1000" and end "" on range 2 focuses
        /// entryBlockedCep2Fim; ranges 3 and 4 are not checked until that is fixed.
        /// </summary>
        private bool ValidadeFields()
        {
            // Start filled but end empty: focus the end entry.
            if (!string.IsNullOrEmpty(entryBlockedCep1Ini.Text) && string.IsNullOrEmpty(entryBlockedCep1Fim.Text))
            {
                entryBlockedCep1Fim.GrabFocus();
                return false;
            }
            if (string.IsNullOrEmpty(entryBlockedCep1Ini.Text) && !string.IsNullOrEmpty(entryBlockedCep1Fim.Text))
            {
                entryBlockedCep1Ini.GrabFocus();
                return false;
            }

            if (!string.IsNullOrEmpty(entryBlockedCep2Ini.Text) && string.IsNullOrEmpty(entryBlockedCep2Fim.Text))
            {
                entryBlockedCep2Fim.GrabFocus();
                return false;
            }
            if (string.IsNullOrEmpty(entryBlockedCep2Ini.Text) && !string.IsNullOrEmpty(entryBlockedCep2Fim.Text))
            {
                entryBlockedCep2Ini.GrabFocus();
                return false;
            }

            if (!string.IsNullOrEmpty(entryBlockedCep3Ini.Text) && string.IsNullOrEmpty(entryBlockedCep3Fim.Text))
            {
                entryBlockedCep3Fim.GrabFocus();
                return false;
            }
            if (string.IsNullOrEmpty(entryBlockedCep3Ini.Text) && !string.IsNullOrEmpty(entryBlockedCep3Fim.Text))
            {
                entryBlockedCep3Ini.GrabFocus();
                return false;
            }

            if (!string.IsNullOrEmpty(entryBlockedCep4Ini.Text) && string.IsNullOrEmpty(entryBlockedCep4Fim.Text))
            {
                entryBlockedCep4Fim.GrabFocus();
                return false;
            }
            if (string.IsNullOrEmpty(entryBlockedCep4Ini.Text) && !string.IsNullOrEmpty(entryBlockedCep4Fim.Text))
            {
                entryBlockedCep4Ini.GrabFocus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a new DeliveryConfigBE from the widgets and, as a side effect, copies four check
        /// buttons into the shared extraConfig. The entity is new every time, so properties not set
        /// here (such as a BanCep slot left empty) keep the type's default values rather than the
        /// previously stored ones. Save sets Id when updating.
        /// </summary>
        private DeliveryConfigBE FillEntity()
        {
            DeliveryConfigBE deliveryConfig = new DeliveryConfigBE();

            deliveryConfig.City = entryDefaultCity.Text;
            deliveryConfig.FractionatedName = entryFractionadText.Text;
            deliveryConfig.PromotionText = tvwPromoText.Buffer.Text;
            deliveryConfig.IsShowPrice = chkShowPrice.Active;
            deliveryConfig.IsBlockBlackList = chkBlockIfInBlackList.Active;
            deliveryConfig.IsShowDeliveryMan = chkBlockEmpIfInDelivery.Active;
            deliveryConfig.IsFindByCep = chkFindBtCep.Active;
            deliveryConfig.IsShowSubitemsMenu = chkShowSubMenuItens.Active;
            deliveryConfig.IsDefaultPizzaMode = chkDefaultPizzaMode.Active;
            deliveryConfig.AllowMultiSelection = chkAllowMultiSelection.Active;
            // Force-use-region belongs to the row entity, while the line-total and pending-orders
            // flags below go to extraConfig.
            deliveryConfig.ForceUseDeliveryRegion = chkForceUseDeliveryRegion.Active;

            // Maps the combo index straight into _addressTypeList. Example: provider returns one
            // type with Id 3, so the list is [placeholder(-1), type(3)]; Active 1 saves 3, Active
            // 0 saves -1, and no selection (-1) also saves -1.
            deliveryConfig.IdAddressType = cbAddressType.Active != -1 ? _addressTypeList.ElementAtOrDefault(cbAddressType.Active).Id : -1;
            // Same index mapping for regions: with globals [A(Id 5), B(Id 7)] the list is
            // [blank(0), A, B], so Active 2 saves 7, while Active 0 or no selection saves 0.
            deliveryConfig.DefaultDeliveryRegion = cbDefaultDeliveryRegion.Active != -1 ? listDeliveryRegion.ElementAtOrDefault(cbDefaultDeliveryRegion.Active).Id : 0;

            // Empty text means 0 minutes; any other text must parse as an integer, for example
            // "15" gives 15.
            if (!string.IsNullOrEmpty(entryOrderAlertTime.Text))
            {
                deliveryConfig.AlertTime = Convert.ToInt32(entryOrderAlertTime.Text);
            }
            else
            {
                deliveryConfig.AlertTime = 0;
            }

            // First radio active saves 0, otherwise 1; LoadFields applies the same mapping in
            // reverse.
            if (rbMaxValue.Active)
            {
                deliveryConfig.PriceRules = 0;
            }
            else
            {
                deliveryConfig.PriceRules = 1;
            }

            // A range is stored only when both halves are filled, joined with ';'. Example: "1000"
            // and "1999" become "1000;1999", which LoadFields splits back into the two entries.
            if (!string.IsNullOrEmpty(entryBlockedCep1Ini.Text) && !string.IsNullOrEmpty(entryBlockedCep1Fim.Text))
            {
                deliveryConfig.BanCep1 = entryBlockedCep1Ini.Text + ";" + entryBlockedCep1Fim.Text;
            }

            if (!string.IsNullOrEmpty(entryBlockedCep2Ini.Text) && !string.IsNullOrEmpty(entryBlockedCep2Fim.Text))
            {
                deliveryConfig.BanCep2 = entryBlockedCep2Ini.Text + ";" + entryBlockedCep2Fim.Text;
            }

            if (!string.IsNullOrEmpty(entryBlockedCep3Ini.Text) && !string.IsNullOrEmpty(entryBlockedCep3Fim.Text))
            {
                deliveryConfig.BanCep3 = entryBlockedCep3Ini.Text + ";" + entryBlockedCep3Fim.Text;
            }
            if (!string.IsNullOrEmpty(entryBlockedCep4Ini.Text) && !string.IsNullOrEmpty(entryBlockedCep4Fim.Text))
            {
                deliveryConfig.BanCep4 = entryBlockedCep4Ini.Text + ";" + entryBlockedCep4Fim.Text;
            }

            // These four settings live in extraConfig rather than in the row; the SMS flags are
            // copied even when their rows are hidden, using whatever LoadFields put there.
            extraConfig.SendCustomerSMS = chkSendCustomerSms.Active;
            extraConfig.SendEmployeeSMS = chkSendEmployeeSms.Active;
            extraConfig.LineTotalInsteadItemPrice = chkLineTotalInsteadItemPrice.Active;
            extraConfig.OnlyShowPendingOrdersInGrid = chkOnlyShowPendingOrders.Active;

            return deliveryConfig;
        }

        /// <summary>
        /// Fills the widgets from both stores. The extraConfig part always runs, even when no
        /// delivery row exists, so those check buttons are loaded independently of the row. If row
        /// 1 is missing, the row-backed widgets keep their build-time defaults.
        /// </summary>
        private void LoadFields()
        {
            DeliveryProvider deliveryProvider = new DeliveryProvider();
            // Row 1 is the only delivery configuration row this form reads or writes.
            DeliveryConfigBE deliveryConfig = deliveryProvider.DeliveryConfigSelect(1);

            ConfigProvider configProvider = new ConfigProvider();
            // Passes the shared extraConfig to ConfigProvider.Get; the lines below then read their
            // values from that same object.
            configProvider.Get(extraConfig);

            // Sensitivity is set directly because setting Active to a value the button already has
            // (for example false on a fresh check button) does not raise Toggled, so the handlers
            // from AddComponents would not run.
            customerTextButton.Sensitive = extraConfig.SendCustomerSMS;
            employeeTextButton.Sensitive = extraConfig.SendEmployeeSMS;
            chkSendEmployeeSms.Active = extraConfig.SendEmployeeSMS;
            chkSendCustomerSms.Active = extraConfig.SendCustomerSMS;
            chkLineTotalInsteadItemPrice.Active = extraConfig.LineTotalInsteadItemPrice;
            chkOnlyShowPendingOrders.Active = extraConfig.OnlyShowPendingOrdersInGrid;
            

            // Without a stored row, the text entries stay empty, the radios keep their default,
            // the address type stays on the placeholder and the region combo keeps its initial
            // state.
            if (deliveryConfig != null)
            {
                entryDefaultCity.Text = deliveryConfig.City;
                entryFractionadText.Text = deliveryConfig.FractionatedName;
                tvwPromoText.Buffer.Text = deliveryConfig.PromotionText;
                chkShowPrice.Active = deliveryConfig.IsShowPrice;
                chkBlockIfInBlackList.Active = deliveryConfig.IsBlockBlackList;
                chkBlockEmpIfInDelivery.Active = deliveryConfig.IsShowDeliveryMan;
                chkFindBtCep.Active = deliveryConfig.IsFindByCep;
                chkShowSubMenuItens.Active = deliveryConfig.IsShowSubitemsMenu;
                chkDefaultPizzaMode.Active = deliveryConfig.IsDefaultPizzaMode;
                chkAllowMultiSelection.Active = deliveryConfig.AllowMultiSelection;
                chkForceUseDeliveryRegion.Active = deliveryConfig.ForceUseDeliveryRegion;

                // Shows the alert time as a plain integer, for example 15 as "15" and 0 as "0".
                entryOrderAlertTime.Text = deliveryConfig.AlertTime.ToString("0");

                // Both lookups turn a stored Id back into a combo position, falling back to index
                // 0 when the Id is not found.
                SelectAddressType(deliveryConfig.IdAddressType);
                SelectDefaultDeliveryRegion(deliveryConfig.DefaultDeliveryRegion);
                
                // Stored 0 selects the first radio; any other value selects the second.
                if (deliveryConfig.PriceRules == 0)
                {
                    rbMaxValue.Active = true;
                }
                else
                {
                    rbMedValue.Active = true;
                }

                // Each stored range is split on ';' into its start and end entries, the reverse of
                // FillEntity.
                if (!string.IsNullOrEmpty(deliveryConfig.BanCep1))
                {
                    string[] arr = deliveryConfig.BanCep1.Split(';');
                    entryBlockedCep1Ini.Text = arr[0];
                    entryBlockedCep1Fim.Text = arr[1];
                }
                if (!string.IsNullOrEmpty(deliveryConfig.BanCep2))
                {
                    string[] arr = deliveryConfig.BanCep2.Split(';');
                    entryBlockedCep2Ini.Text = arr[0];
                    entryBlockedCep2Fim.Text = arr[1];
                }
                if (!string.IsNullOrEmpty(deliveryConfig.BanCep3))
                {
                    string[] arr = deliveryConfig.BanCep3.Split(';');
                    entryBlockedCep3Ini.Text = arr[0];
                    entryBlockedCep3Fim.Text = arr[1];
                }
                if (!string.IsNullOrEmpty(deliveryConfig.BanCep4))
                {
                    string[] arr = deliveryConfig.BanCep4.Split(';');
                    entryBlockedCep4Ini.Text = arr[0];
                    entryBlockedCep4Fim.Text = arr[1];
                }
            }
        }

        /// <summary>
        /// Finds the list entry with the saved Id and selects its position. Example: with
        /// [placeholder(-1), type(3), type(8)], Id 8 selects index 2, and an unknown Id selects the
        /// placeholder.
        /// </summary>
        private void SelectAddressType(int idAddressType)
        {
            var addrType = _addressTypeList.FirstOrDefault(x => x.Id == idAddressType);
            // Because the placeholder holds Id -1, a saved -1 also lands on index 0.
            cbAddressType.Active = addrType != null ? _addressTypeList.IndexOf(addrType) : 0;
        }

        /// <summary>
        /// Looks the Id up in the global region list, then takes that object's position in
        /// listDeliveryRegion, which is shifted by one because of the leading blank entry. Example:
        /// globals [A(Id 5), B(Id 7)] and Id 7 give index 2. Id 0 or an unknown Id selects the
        /// blank entry.
        /// </summary>
        private void SelectDefaultDeliveryRegion(int defaultDeliveryRegion)
        {
            var deliveryRegion = GlobalVars.GlobalListDeliveryRegion.FirstOrDefault(x => x.Id == defaultDeliveryRegion);
            // IndexOf finds the global entry here because listDeliveryRegion was filled with
            // AddRange from the same global list.
            cbDefaultDeliveryRegion.Active = deliveryRegion != null ? listDeliveryRegion.IndexOf(deliveryRegion) : 0;
        }

        /// <summary>
        /// Opens the region editor as a modal dialog and, when it returns ResponseType.Close,
        /// rebuilds the region list and the combo items from the current GlobalListDeliveryRegion.
        /// </summary>
        private void OnbtAddDeliveryRegionClicked(XDctrButtonWT button)
        {
            var deliveryRegion = new DeliveryRegionUI(string.Empty, this, DialogFlags.DestroyWithParent);

            // Any other response leaves the list and the combo unchanged.
            if (deliveryRegion.Run() == (int)ResponseType.Close)
            {
                // Rebuilt in the same shape as in the constructor, with a blank Id 0 first, so the
                // index mapping used by FillEntity and SelectDefaultDeliveryRegion still holds.
                listDeliveryRegion = new()
                {
                    new DeliveryRegionBE { Id = 0, Description = String.Empty }
                };
                listDeliveryRegion.AddRange(GlobalVars.GlobalListDeliveryRegion);

                // Replaces the combo items with the new descriptions so their positions match the
                // rebuilt list.
                cbDefaultDeliveryRegion.ModifyList(listDeliveryRegion.Select(x => x.Description).ToArray());
                cbDefaultDeliveryRegion.ShowAll();
            }
        }

        #endregion
    }
}
