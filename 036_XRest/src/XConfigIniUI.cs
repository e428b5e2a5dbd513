/*
 * A borderless GTK settings window that shows the values held in IniFile, lets the user edit them,
 * and writes them back on confirm. The constructor builds the widget tree, fills the language,
 * database, log-mode and startup-function combos, and then loads the current IniFile values into
 * the widgets. Confirming copies every widget back into IniFile and saves it. If any
 * connection-related value changed, it shows a notice and calls SAIR. It also reloads the active
 * Language when the language code changed, and finally closes the window. Focus handlers on the
 * text entries remember the last focused editor in currentFocusedObject, and the keyboard button
 * uses that editor to open an on-screen keyboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Utils;
using RalnoRa.Entities;
using System.IO.Ports;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class XConfigIniUI : Gtk.Window
	{
		private VBox vbox3;
		private ScrolledWindow ScroolBarLarge;
		private VBox vbox4;
		private Label labelTerminal;
		private HBox hbox23;
		private Label labelTerminalNumber;
		private XDctrNumbersWT txtTerminalId;
		private Label labelLanguage;
		private HBox hbox8;
		private Label labelSystemLanguage;
		private ComboBox cmbSystemLang;
		private Label labelDatabase;
		private HBox hbox9;
		private Label labelDatabaseType;
		private ComboBox cmbDatabaseType;
		private HBox hbox10;
		private Label labelDatabaseServer;
		private Entry txtDbServer;
		private HBox hbox11;
		private Label labelDatabasePort;
		private Entry txtDbPort;
		private HBox hbox12;
		private Label labelDatabaseName;
		private Entry txtDbName;
		private HBox hbox13;
		private Label labelDatabaseUser;
		private Entry txtDbUser;
		private HBox hbox14;
		private Label labelDatabasePassword;
		private Entry txtDbPassword;
		private HBox hbox15;
		private Label labelDatabaseExtra;
		private Entry txtDbExtraOptions;
		private Label labelErrorControl;
		private HBox hbox17;
		private Label labelErrorLogMode;
		private ComboBox cmbLogMode;
		private HBox hbox18;
		private Label labelErrorMaxSize;
		private XDctrNumbersWT txtLogSize;
		private Label labelScreen;
		private CheckButton chkMousePointer;
		private CheckButton chkAutoScale;
		private HBox hbox1;
		private Label labelWidth;
		private XDctrNumbersWT txtScaleWidth;
		private Label labelHeight;
		private XDctrNumbersWT txtScaleHeight;
		private Label labelOtherOptions;
		private CheckButton chkMultipleInstance;
		private CheckButton chkShowIndicators;
		private CheckButton chkIgnoreMySqlVersionCheck;
		private HBox hbox22;
		private XDctrButtonWT keyboardButton;
		private Fixed fixed4;
		private XDctrButtonWT button857;
		private XDctrButtonWT buttonClose;
		private XDctrEntryComboBox cmbStartupFunction;
		private Entry txtStartupParameter;
		/// <summary>
		/// Startup functions loaded from the XML file, re-sorted in FillCombos by the text shown
		/// for the client country; its Count also places the saved startup name in
		/// LoadConfigLayout.
		/// </summary>
		private List<XmlComboBoxBE> commandList;
		private Window parentForm;
		/// <summary>
		/// Language code captured at construction, before any save, so the confirm handler can tell
		/// whether the user switched language and the active Language must be rebuilt.
		/// </summary>
		private String _entranceLanguage;
		/// <summary>
		/// Maps each IniFileLanguageCode to its row in cmbSystemLang, for example "EN" -&gt; 0 if
		/// that language is listed first. Loading looks rows up by code, and saving looks codes up
		/// by row.
		/// </summary>
		private Dictionary<string, int> _comboIndexes = new Dictionary<string, int>();
		/// <summary>
		/// Last editor that gained focus, set by ActivateKeyboard and read by OpenKeyboard. It
		/// stays null until an Entry, TextView or FormatedEntryWT is focused, so the keyboard
		/// button does nothing before then.
		/// </summary>
		private object currentFocusedObject;

		/// <summary>
		/// The call order matters: MyBuild creates every widget, FillCombos needs those widgets,
		/// and LoadConfigLayout needs both the language index map and commandList that FillCombos
		/// produces.
		/// </summary>
		public XConfigIniUI(Window parent) : base(Gtk.WindowType.Toplevel)
		{
			parentForm = parent;
			this.TransientFor = parent;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			this.MyBuild();

			// Read before any change so a later save can be compared with the language that was
			// active when the window opened.
			_entranceLanguage = IniFile.Lang;
			this.DeleteEvent += OnDeleteEvent;
			FillCombos();
			LoadConfigLayout();
			// Disabled until ActivateKeyboard sees a focused editor, so OpenKeyboard is not
			// reachable without a target.
			keyboardButton.Sensitive = false;
			keyboardButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OpenKeyboard);
			// The numeric fields are wrapped controls, so the handler is attached to their inner
			// CurrentEntry rather than to the wrapper itself.
			txtTerminalId.CurrentEntry.FocusInEvent += ActivateKeyboard;
			txtDbServer.FocusInEvent += ActivateKeyboard;
			txtDbPort.FocusInEvent += ActivateKeyboard;
			txtDbName.FocusInEvent += ActivateKeyboard;
			txtDbUser.FocusInEvent += ActivateKeyboard;
			txtDbPassword.FocusInEvent += ActivateKeyboard;
			txtDbExtraOptions.FocusInEvent += ActivateKeyboard;
			txtLogSize.CurrentEntry.FocusInEvent += ActivateKeyboard;
			txtScaleWidth.CurrentEntry.FocusInEvent += ActivateKeyboard;
			txtScaleHeight.CurrentEntry.FocusInEvent += ActivateKeyboard;
			txtStartupParameter.FocusInEvent += ActivateKeyboard;

			// CheckCombos already ran in LoadConfigLayout; running it again once the window is
			// realized reapplies the server, port and user visibility for the selected database
			// type after the window is shown.
			this.Realized += new EventHandler(OnWindowRealized);
		}

		/// <summary>
		/// Only delegates to CheckCombos, so visibility follows cmbDatabaseType once the window
		/// exists on screen.
		/// </summary>
		private void OnWindowRealized(object sender, EventArgs e)
		{
			CheckCombos();
		}

		/// <summary>
		/// Builds the whole widget tree in code. The scrolled vbox4 holds one section heading
		/// followed by label/field rows, and vbox3 stacks that scroll area above the button row.
		/// Everything sits inside a background Fixed that carries the skin colour.
		/// </summary>
		private void MyBuild()
		{
			Name = "XRest.XConfigIniDG";
			Title = Language.Translate(4033);
			// This replaces the Dialog hint set in the constructor just before MyBuild is called,
			// so Utility is the hint in effect.
			TypeHint = Gdk.WindowTypeHint.Utility;
			WindowPosition = Gtk.WindowPosition.CenterOnParent;
			BorderWidth = ((uint)(6));
			Resizable = false;
			AllowGrow = false;
			// With no decorations there is no title-bar close button, so the Close and OK buttons
			// are the visible ways to leave the window.
			Decorated = false;
			vbox3 = new VBox();
			vbox3.Name = "vbox3";
			vbox3.Spacing = 6;
			ScroolBarLarge = new ScrolledWindow();
			ScroolBarLarge.CanFocus = true;
			ScroolBarLarge.Name = "ScroolBarLarge";
			ScroolBarLarge.ShadowType = Gtk.ShadowType.In;
			Viewport w1 = new Viewport();
			w1.ShadowType = Gtk.ShadowType.None;
			vbox4 = new VBox();
			vbox4.Name = "vbox4";
			vbox4.Spacing = 6;
			labelTerminal = new Label();
			labelTerminal.Name = "labelTerminal";
			labelTerminal.Xalign = 0F;
			labelTerminal.LabelProp = ("<b>" + Language.Translate(4034)) + "</b>";
			labelTerminal.UseMarkup = true;
			labelTerminal.UseUnderline = true;
			vbox4.Add(labelTerminal);
			// Each child is added, then its BoxChild packing properties are fetched to set
			// position, expand and fill. Rows keep their natural height and labels a fixed
			// 150-pixel width so the fields line up in a column.
			Box.BoxChild w2 = ((Box.BoxChild)(vbox4[labelTerminal]));
			w2.Position = 0;
			w2.Expand = false;
			w2.Fill = false;
			hbox23 = new HBox();
			hbox23.Name = "hbox23";
			hbox23.Spacing = 6;
			labelTerminalNumber = new Label();
			labelTerminalNumber.WidthRequest = 150;
			labelTerminalNumber.Name = "labelTerminalNumber";
			labelTerminalNumber.Xalign = 0F;
			labelTerminalNumber.LabelProp = Language.Translate(4035);
			hbox23.Add(labelTerminalNumber);
			Box.BoxChild w3 = ((Box.BoxChild)(hbox23[labelTerminalNumber]));
			w3.Position = 0;
			w3.Expand = false;
			w3.Fill = false;
			this.txtTerminalId = new XDctrNumbersWT();
			this.txtTerminalId.Events = Gdk.EventMask.ButtonPressMask;
			this.txtTerminalId.Name = "txtTerminalId";
			this.txtTerminalId.MaxCharacters = 0;
			this.txtTerminalId.ShowValidationsIcon = false;
			this.txtTerminalId.FontSize = 0;
			this.txtTerminalId.Desabled = false;
			this.txtTerminalId.AceptNull = false;
			this.txtTerminalId.AceptNegativeSignal = false;
			this.txtTerminalId.Height = 0;
			this.txtTerminalId.Width = 0;
			hbox23.Add(this.txtTerminalId);
			Box.BoxChild w4 = ((Box.BoxChild)(hbox23[this.txtTerminalId]));
			w4.Position = 1;
			vbox4.Add(hbox23);
			Box.BoxChild w5 = ((Box.BoxChild)(vbox4[hbox23]));
			w5.Position = 1;
			w5.Expand = false;
			w5.Fill = false;
			labelLanguage = new Label();
			labelLanguage.Name = "labelLanguage";
			labelLanguage.Xalign = 0F;
			labelLanguage.LabelProp = ("<b>" + Language.Translate(4036)) + "</b>";
			labelLanguage.UseMarkup = true;
			labelLanguage.UseUnderline = true;
			vbox4.Add(labelLanguage);
			Box.BoxChild w6 = ((Box.BoxChild)(vbox4[labelLanguage]));
			w6.Position = 2;
			w6.Expand = false;
			w6.Fill = false;
			hbox8 = new HBox();
			hbox8.Name = "hbox8";
			hbox8.Spacing = 6;
			labelSystemLanguage = new Label();
			labelSystemLanguage.WidthRequest = 150;
			labelSystemLanguage.Name = "labelSystemLanguage";
			labelSystemLanguage.Xalign = 0F;
			labelSystemLanguage.LabelProp = Language.Translate(4037);
			hbox8.Add(labelSystemLanguage);
			Box.BoxChild w7 = ((Box.BoxChild)(hbox8[labelSystemLanguage]));
			w7.Position = 0;
			w7.Expand = false;
			w7.Fill = false;
			cmbSystemLang = Gtk.ComboBox.NewText();
			cmbSystemLang.Name = "cmbSystemLang";
			hbox8.Add(cmbSystemLang);
			Box.BoxChild w8 = ((Box.BoxChild)(hbox8[cmbSystemLang]));
			w8.Position = 1;
			vbox4.Add(hbox8);
			Box.BoxChild w9 = ((Box.BoxChild)(vbox4[hbox8]));
			w9.Position = 3;
			w9.Expand = false;
			w9.Fill = false;
			labelDatabase = new Label();
			labelDatabase.Name = "labelDatabase";
			labelDatabase.Xalign = 0F;
			labelDatabase.LabelProp = ("<b>" + Language.Translate(4038)) + "</b>";
			labelDatabase.UseMarkup = true;
			labelDatabase.UseUnderline = true;
			vbox4.Add(labelDatabase);
			Box.BoxChild w10 = ((Box.BoxChild)(vbox4[labelDatabase]));
			w10.Position = 4;
			w10.Expand = false;
			w10.Fill = false;
			hbox9 = new HBox();
			hbox9.Name = "hbox9";
			hbox9.Spacing = 6;
			labelDatabaseType = new Label();
			labelDatabaseType.WidthRequest = 150;
			labelDatabaseType.Name = "labelDatabaseType";
			labelDatabaseType.Xalign = 0F;
			labelDatabaseType.LabelProp = Language.Translate(4039);
			hbox9.Add(labelDatabaseType);
			Box.BoxChild w11 = ((Box.BoxChild)(hbox9[labelDatabaseType]));
			w11.Position = 0;
			w11.Expand = false;
			w11.Fill = false;
			cmbDatabaseType = Gtk.ComboBox.NewText();
			cmbDatabaseType.Name = "cmbDatabaseType";
			// Selecting a different database type immediately reruns CheckCombos to show or hide
			// the server-specific rows.
			cmbDatabaseType.Changed += new System.EventHandler(this.OnCmbDatabaseTypeChanged);
			hbox9.Add(cmbDatabaseType);
			Box.BoxChild w12 = ((Box.BoxChild)(hbox9[cmbDatabaseType]));
			w12.Position = 1;
			vbox4.Add(hbox9);
			Box.BoxChild w13 = ((Box.BoxChild)(vbox4[hbox9]));
			w13.Position = 5;
			w13.Expand = false;
			w13.Fill = false;
			hbox10 = new HBox();
			hbox10.Name = "hbox10";
			hbox10.Spacing = 6;
			labelDatabaseServer = new Label();
			labelDatabaseServer.WidthRequest = 150;
			labelDatabaseServer.Name = "labelDatabaseServer";
			labelDatabaseServer.Xalign = 0F;
			labelDatabaseServer.LabelProp = Language.Translate(4040);
			hbox10.Add(labelDatabaseServer);
			Box.BoxChild w14 = ((Box.BoxChild)(hbox10[labelDatabaseServer]));
			w14.Position = 0;
			w14.Expand = false;
			w14.Fill = false;
			txtDbServer = new Entry();
			txtDbServer.CanFocus = true;
			txtDbServer.Name = "txtDbServer";
			txtDbServer.IsEditable = true;
			// The invisible character only shows when Visibility is false, which in this window is
			// set for the password entry alone.
			txtDbServer.InvisibleChar = '\x25CF';
			hbox10.Add(txtDbServer);
			Box.BoxChild w15 = ((Box.BoxChild)(hbox10[txtDbServer]));
			w15.Position = 1;
			vbox4.Add(hbox10);
			Box.BoxChild w16 = ((Box.BoxChild)(vbox4[hbox10]));
			w16.Position = 6;
			w16.Expand = false;
			w16.Fill = false;
			hbox11 = new HBox();
			hbox11.Name = "hbox11";
			hbox11.Spacing = 6;
			labelDatabasePort = new Label();
			labelDatabasePort.WidthRequest = 150;
			labelDatabasePort.Name = "labelDatabasePort";
			labelDatabasePort.Xalign = 0F;
			labelDatabasePort.LabelProp = Language.Translate(4041);
			hbox11.Add(labelDatabasePort);
			Box.BoxChild w17 = ((Box.BoxChild)(hbox11[labelDatabasePort]));
			w17.Position = 0;
			w17.Expand = false;
			w17.Fill = false;
			txtDbPort = new Entry();
			txtDbPort.CanFocus = true;
			txtDbPort.Name = "txtDbPort";
			txtDbPort.IsEditable = true;
			txtDbPort.InvisibleChar = '\x25CF';
			txtDbPort.Xalign = 1F;
			hbox11.Add(txtDbPort);
			Box.BoxChild w18 = ((Box.BoxChild)(hbox11[txtDbPort]));
			w18.Position = 1;
			vbox4.Add(hbox11);
			Box.BoxChild w19 = ((Box.BoxChild)(vbox4[hbox11]));
			w19.Position = 7;
			w19.Expand = false;
			w19.Fill = false;
			hbox12 = new HBox();
			hbox12.Name = "hbox12";
			hbox12.Spacing = 6;
			labelDatabaseName = new Label();
			labelDatabaseName.WidthRequest = 150;
			labelDatabaseName.Name = "labelDatabaseName";
			labelDatabaseName.Xalign = 0F;
			labelDatabaseName.LabelProp = Language.Translate(4042);
			hbox12.Add(labelDatabaseName);
			Box.BoxChild w20 = ((Box.BoxChild)(hbox12[labelDatabaseName]));
			w20.Position = 0;
			w20.Expand = false;
			w20.Fill = false;
			txtDbName = new Entry();
			txtDbName.CanFocus = true;
			txtDbName.Name = "txtDbName";
			txtDbName.IsEditable = true;
			txtDbName.InvisibleChar = '\x25CF';
			hbox12.Add(txtDbName);
			Box.BoxChild w21 = ((Box.BoxChild)(hbox12[txtDbName]));
			w21.Position = 1;
			vbox4.Add(hbox12);
			Box.BoxChild w22 = ((Box.BoxChild)(vbox4[hbox12]));
			w22.Position = 8;
			w22.Expand = false;
			w22.Fill = false;
			hbox13 = new HBox();
			hbox13.Name = "hbox13";
			hbox13.Spacing = 6;
			labelDatabaseUser = new Label();
			labelDatabaseUser.WidthRequest = 150;
			labelDatabaseUser.Name = "labelDatabaseUser";
			labelDatabaseUser.Xalign = 0F;
			labelDatabaseUser.LabelProp = Language.Translate(4043);
			hbox13.Add(labelDatabaseUser);
			Box.BoxChild w23 = ((Box.BoxChild)(hbox13[labelDatabaseUser]));
			w23.Position = 0;
			w23.Expand = false;
			w23.Fill = false;
			txtDbUser = new Entry();
			txtDbUser.CanFocus = true;
			txtDbUser.Name = "txtDbUser";
			txtDbUser.IsEditable = true;
			txtDbUser.InvisibleChar = '\x25CF';
			hbox13.Add(txtDbUser);
			Box.BoxChild w24 = ((Box.BoxChild)(hbox13[txtDbUser]));
			w24.Position = 1;
			vbox4.Add(hbox13);
			Box.BoxChild w25 = ((Box.BoxChild)(vbox4[hbox13]));
			w25.Position = 9;
			w25.Expand = false;
			w25.Fill = false;
			hbox14 = new HBox();
			hbox14.Name = "hbox14";
			hbox14.Spacing = 6;
			labelDatabasePassword = new Label();
			labelDatabasePassword.WidthRequest = 150;
			labelDatabasePassword.Name = "labelDatabasePassword";
			labelDatabasePassword.Xalign = 0F;
			labelDatabasePassword.LabelProp = Language.Translate(10477);
			hbox14.Add(labelDatabasePassword);
			Box.BoxChild w26 = ((Box.BoxChild)(hbox14[labelDatabasePassword]));
			w26.Position = 0;
			w26.Expand = false;
			w26.Fill = false;
			txtDbPassword = new Entry();
			txtDbPassword.CanFocus = true;
			txtDbPassword.Name = "txtDbPassword";
			txtDbPassword.IsEditable = true;
			// Masks the password with the bullet character; the text itself is still read and
			// saved unchanged.
			txtDbPassword.Visibility = false;
			txtDbPassword.InvisibleChar = '\x25CF';
			hbox14.Add(txtDbPassword);
			Box.BoxChild w27 = ((Box.BoxChild)(hbox14[txtDbPassword]));
			w27.Position = 1;
			vbox4.Add(hbox14);
			Box.BoxChild w28 = ((Box.BoxChild)(vbox4[hbox14]));
			w28.Position = 10;
			w28.Expand = false;
			w28.Fill = false;
			hbox15 = new HBox();
			hbox15.Name = "hbox15";
			hbox15.Spacing = 6;
			labelDatabaseExtra = new Label();
			labelDatabaseExtra.WidthRequest = 150;
			labelDatabaseExtra.Name = "labelDatabaseExtra";
			labelDatabaseExtra.Xalign = 0F;
			labelDatabaseExtra.LabelProp = Language.Translate(4044);
			hbox15.Add(labelDatabaseExtra);
			Box.BoxChild w29 = ((Box.BoxChild)(hbox15[labelDatabaseExtra]));
			w29.Position = 0;
			w29.Expand = false;
			w29.Fill = false;
			txtDbExtraOptions = new Entry();
			txtDbExtraOptions.CanFocus = true;
			txtDbExtraOptions.Name = "txtDbExtraOptions";
			txtDbExtraOptions.IsEditable = true;
			txtDbExtraOptions.InvisibleChar = '\x25CF';
			hbox15.Add(txtDbExtraOptions);
			Box.BoxChild w30 = ((Box.BoxChild)(hbox15[txtDbExtraOptions]));
			w30.Position = 1;
			vbox4.Add(hbox15);
			Box.BoxChild w31 = ((Box.BoxChild)(vbox4[hbox15]));
			w31.Position = 11;
			w31.Expand = false;
			w31.Fill = false;
			labelErrorControl = new Label();
			labelErrorControl.Name = "labelErrorControl";
			labelErrorControl.Xalign = 0F;
			labelErrorControl.LabelProp = ("<b>" + Language.Translate(4046)) + "</b>";
			labelErrorControl.UseMarkup = true;
			labelErrorControl.UseUnderline = true;
			vbox4.Add(labelErrorControl);
			Box.BoxChild w32 = ((Box.BoxChild)(vbox4[labelErrorControl]));
			w32.Position = 13;
			w32.Expand = false;
			w32.Fill = false;
			hbox17 = new HBox();
			hbox17.Name = "hbox17";
			hbox17.Spacing = 6;
			labelErrorLogMode = new Label();
			labelErrorLogMode.WidthRequest = 150;
			labelErrorLogMode.Name = "labelErrorLogMode";
			labelErrorLogMode.Xalign = 0F;
			labelErrorLogMode.LabelProp = Language.Translate(4047);
			hbox17.Add(labelErrorLogMode);
			Box.BoxChild w33 = ((Box.BoxChild)(hbox17[labelErrorLogMode]));
			w33.Position = 0;
			w33.Expand = false;
			w33.Fill = false;
			cmbLogMode = Gtk.ComboBox.NewText();
			cmbLogMode.Name = "cmbLogMode";
			hbox17.Add(cmbLogMode);
			Box.BoxChild w34 = ((Box.BoxChild)(hbox17[cmbLogMode]));
			w34.Position = 1;
			vbox4.Add(hbox17);
			Box.BoxChild w35 = ((Box.BoxChild)(vbox4[hbox17]));
			w35.Position = 14;
			w35.Expand = false;
			w35.Fill = false;
			hbox18 = new HBox();
			hbox18.Name = "hbox18";
			hbox18.Spacing = 6;
			labelErrorMaxSize = new Label();
			labelErrorMaxSize.WidthRequest = 150;
			labelErrorMaxSize.Name = "labelErrorMaxSize";
			labelErrorMaxSize.Xalign = 0F;
			labelErrorMaxSize.LabelProp = Language.Translate(4048);
			hbox18.Add(labelErrorMaxSize);
			Box.BoxChild w36 = ((Box.BoxChild)(hbox18[labelErrorMaxSize]));
			w36.Position = 0;
			w36.Expand = false;
			w36.Fill = false;
			this.txtLogSize = new XDctrNumbersWT();
			this.txtLogSize.Events = Gdk.EventMask.ButtonPressMask;
			this.txtLogSize.Name = "txtLogSize";
			this.txtLogSize.MaxCharacters = 0;
			this.txtLogSize.ShowValidationsIcon = false;
			this.txtLogSize.FontSize = 0;
			this.txtLogSize.Desabled = false;
			this.txtLogSize.AceptNull = false;
			this.txtLogSize.AceptNegativeSignal = false;
			this.txtLogSize.Height = 0;
			this.txtLogSize.Width = 0;
			hbox18.Add(this.txtLogSize);
			Box.BoxChild w37 = ((Box.BoxChild)(hbox18[this.txtLogSize]));
			w37.Position = 1;
			vbox4.Add(hbox18);
			Box.BoxChild w38 = ((Box.BoxChild)(vbox4[hbox18]));
			w38.Position = 15;
			w38.Expand = false;
			w38.Fill = false;
			labelScreen = new Label();
			labelScreen.Name = "labelScreen";
			labelScreen.Xalign = 0F;
			labelScreen.LabelProp = ("<b>" + Language.Translate(4051)) + "</b>";
			labelScreen.UseMarkup = true;
			labelScreen.UseUnderline = true;
			vbox4.Add(labelScreen);
			Box.BoxChild w39 = ((Box.BoxChild)(vbox4[labelScreen]));
			w39.Position = 18;
			w39.Expand = false;
			w39.Fill = false;
			chkMousePointer = new CheckButton();
			chkMousePointer.CanFocus = true;
			chkMousePointer.Name = "chkMousePointer";
			chkMousePointer.Label = Language.Translate(4053);
			chkMousePointer.DrawIndicator = true;
			chkMousePointer.UseUnderline = true;
			vbox4.Add(chkMousePointer);
			Box.BoxChild w40 = ((Box.BoxChild)(vbox4[chkMousePointer]));
			w40.Position = 20;
			w40.Expand = false;
			w40.Fill = false;
			chkAutoScale = new CheckButton();
			chkAutoScale.CanFocus = true;
			chkAutoScale.Name = "chkAutoScale";
			chkAutoScale.Label = Language.Translate(4054);
			chkAutoScale.DrawIndicator = true;
			chkAutoScale.UseUnderline = true;
			vbox4.Add(chkAutoScale);
			Box.BoxChild w41 = ((Box.BoxChild)(vbox4[chkAutoScale]));
			w41.Position = 21;
			w41.Expand = false;
			w41.Fill = false;
			hbox1 = new HBox();
			hbox1.Name = "hbox1";
			hbox1.Spacing = 6;
			labelWidth = new Label();
			labelWidth.Name = "labelWidth";
			labelWidth.LabelProp = Language.Translate(4055);
			hbox1.Add(labelWidth);
			Box.BoxChild w42 = ((Box.BoxChild)(hbox1[labelWidth]));
			w42.Position = 0;
			w42.Expand = false;
			w42.Fill = false;
			this.txtScaleWidth = new XDctrNumbersWT();
			this.txtScaleWidth.Events = Gdk.EventMask.ButtonPressMask;
			this.txtScaleWidth.Name = "txtScaleWidth";
			this.txtScaleWidth.MaxCharacters = 0;
			this.txtScaleWidth.ShowValidationsIcon = false;
			this.txtScaleWidth.FontSize = 0;
			this.txtScaleWidth.Desabled = false;
			this.txtScaleWidth.AceptNull = false;
			this.txtScaleWidth.AceptNegativeSignal = false;
			this.txtScaleWidth.Height = 0;
			this.txtScaleWidth.Width = 0;
			hbox1.Add(this.txtScaleWidth);
			Box.BoxChild w43 = ((Box.BoxChild)(hbox1[this.txtScaleWidth]));
			w43.Position = 1;
			labelHeight = new Label();
			labelHeight.Name = "labelHeight";
			labelHeight.LabelProp = Language.Translate(4056);
			hbox1.Add(labelHeight);
			Box.BoxChild w44 = ((Box.BoxChild)(hbox1[labelHeight]));
			w44.Position = 2;
			w44.Expand = false;
			w44.Fill = false;
			this.txtScaleHeight = new XDctrNumbersWT();
			this.txtScaleHeight.Events = Gdk.EventMask.ButtonPressMask;
			this.txtScaleHeight.Name = "txtScaleHeight";
			this.txtScaleHeight.MaxCharacters = 0;
			this.txtScaleHeight.ShowValidationsIcon = false;
			this.txtScaleHeight.FontSize = 0;
			this.txtScaleHeight.Desabled = false;
			this.txtScaleHeight.AceptNull = false;
			this.txtScaleHeight.AceptNegativeSignal = false;
			this.txtScaleHeight.Height = 0;
			this.txtScaleHeight.Width = 0;
			hbox1.Add(this.txtScaleHeight);
			Box.BoxChild w45 = ((Box.BoxChild)(hbox1[this.txtScaleHeight]));
			w45.Position = 3;
			vbox4.Add(hbox1);
			Box.BoxChild w46 = ((Box.BoxChild)(vbox4[hbox1]));
			w46.Position = 22;
			w46.Expand = false;
			w46.Fill = false;
			labelOtherOptions = new Label();
			labelOtherOptions.Name = "labelOtherOptions";
			labelOtherOptions.Xalign = 0F;
			labelOtherOptions.LabelProp = ("<b>" + Language.Translate(4057)) + "</b>";
			labelOtherOptions.UseMarkup = true;
			labelOtherOptions.UseUnderline = true;
			vbox4.Add(labelOtherOptions);
			Box.BoxChild w47 = ((Box.BoxChild)(vbox4[labelOtherOptions]));
			w47.Position = 23;
			w47.Expand = false;
			w47.Fill = false;
			// The viewport is what lets the tall vbox4 scroll inside ScroolBarLarge once the
			// window's fixed height is smaller than the content.
			w1.Add(vbox4);

			// These packing settings refer to the option check buttons by field. Those check
			// buttons are assigned further down, where they are packed with PackStart.
			Box.BoxChild w53 = ((Box.BoxChild)(vbox4[this.chkShowIndicators]));
			w53.Position = 25;
			w53.Expand = false;
			w53.Fill = false;
			Box.BoxChild w55 = ((Box.BoxChild)(vbox4[this.chkIgnoreMySqlVersionCheck]));
			w55.Expand = false;
			w55.Position = 25;
			w55.Fill = false;
			
			this.ScroolBarLarge.Add(w1);
			this.vbox3.PackStart(this.ScroolBarLarge, true, true, 0);
			Box.BoxChild w56 = ((Box.BoxChild)(vbox3[this.ScroolBarLarge]));
			w56.Position = 0;
			
			// Startup function row: an editable combo of function names plus a free-text parameter
			// entry. The entry alone expands to take the remaining width.
			var hboxStarup = new HBox(false, 5);
			hboxStarup.PackStart(new Label(Language.Translate(2109) + ":"), false, false, 0);
			cmbStartupFunction = new XDctrEntryComboBox(new string[] { "" });
			cmbStartupFunction.WidthRequest = 130;
			hboxStarup.PackStart(cmbStartupFunction, false, false, 0);
			hboxStarup.PackStart(new Label(Language.Translate(2115) + ":"), false, false, 0);
			txtStartupParameter = new Entry();
			txtStartupParameter.WidthRequest = 80;
			hboxStarup.PackStart(txtStartupParameter, true, true, 0);
			vbox4.PackStart(hboxStarup, false, true, 0);
			
			
			// These check buttons, like the startup row, are packed with PackStart after vbox4 is
			// already in the viewport. They therefore follow the rows that were placed with
			// explicit positions.
			chkMultipleInstance = new CheckButton();
			chkMultipleInstance.CanFocus = true;
			chkMultipleInstance.Name = "chkMultipleInstance";
			chkMultipleInstance.Label = Language.Translate(4058);
			chkMultipleInstance.DrawIndicator = true;
			chkMultipleInstance.UseUnderline = true;
			vbox4.PackStart(chkMultipleInstance, false, false, 0);
			
			chkShowIndicators = new CheckButton();
			chkShowIndicators.CanFocus = true;
			chkShowIndicators.Name = "chkShowIndicators";
			chkShowIndicators.Label = Language.Translate(4059);
			chkShowIndicators.DrawIndicator = true;
			chkShowIndicators.UseUnderline = true;
			vbox4.PackStart(chkShowIndicators, false, false, 0);
			
			chkIgnoreMySqlVersionCheck = new CheckButton();
			chkIgnoreMySqlVersionCheck.CanFocus = true;
			chkIgnoreMySqlVersionCheck.Name = "chkIgnoreMySqlVersionCheck";
			chkIgnoreMySqlVersionCheck.Label = Language.Translate(38125);
			chkIgnoreMySqlVersionCheck.DrawIndicator = true;
			chkIgnoreMySqlVersionCheck.UseUnderline = true;
			vbox4.PackStart(chkIgnoreMySqlVersionCheck, false, false, 0);

			hbox22 = new HBox();
			hbox22.Name = "hbox22";
			hbox22.Spacing = 6;
			// Starts disabled in the constructor and becomes clickable only when ActivateKeyboard
			// records a focused editor.
			keyboardButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Keyboard);
			keyboardButton.CanFocus = true;
			keyboardButton.Name = "keyboardButton";
			hbox22.Add(keyboardButton);
			Box.BoxChild w111 = ((Box.BoxChild)(hbox22[keyboardButton]));
			w111.Position = 0;
			w111.Expand = false;
			w111.Fill = false;
			fixed4 = new Fixed();
			fixed4.Name = "fixed4";
			fixed4.HasWindow = false;
			hbox22.Add(fixed4);
			Box.BoxChild w112 = ((Box.BoxChild)(hbox22[fixed4]));
			w112.Position = 1;
			// The OK-type button; its click handler saves every field to IniFile.
			button857 = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Ok);
			button857.HeightRequest = 40;
			button857.CanFocus = true;
			button857.Name = "button857";
			hbox22.Add(button857);
			Box.BoxChild w113 = ((Box.BoxChild)(hbox22[button857]));
			// Packing from the end places the OK and Close buttons at the right edge, and the
			// empty Fixed between them and the keyboard button fills the gap.
			w113.PackType = Gtk.PackType.End;
			w113.Position = 2;
			w113.Expand = false;
			w113.Fill = false;
			buttonClose = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Close);
			buttonClose.HeightRequest = 40;
			buttonClose.CanFocus = true;
			buttonClose.Name = "buttonClose";
			hbox22.Add(buttonClose);
			Box.BoxChild w114 = ((Box.BoxChild)(hbox22[buttonClose]));
			w114.PackType = Gtk.PackType.End;
			w114.Position = 3;
			w114.Expand = false;
			w114.Fill = false;
			this.vbox3.Add(hbox22);
			Box.BoxChild w115 = ((Box.BoxChild)(vbox3[hbox22]));
			w115.Position = 1;
			w115.Expand = false;
			w115.Fill = false;
			this.WidthRequest = 450;
			// Only the height goes through ViewUtils.scaleHeight; the 450-pixel width stays fixed,
			// and the inner box is kept 30 pixels narrower and shorter, which leaves room for the
			// 10-pixel offset below.
			this.HeightRequest = (int)ViewUtils.scaleHeight(768);
			this.vbox3.WidthRequest = 420;
			this.vbox3.HeightRequest = (int)ViewUtils.scaleHeight(730);

			// The Fixed is the window's only child, so the background colour covers the full
			// scaled size and vbox3 is placed on top of it at (10,10).
			Fixed backgroundContainer = new Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(backgroundContainer, 450, (int)ViewUtils.scaleHeight(768));
			Add(backgroundContainer);
			backgroundContainer.Put(vbox3, 10, 10);

			this.chkAutoScale.Toggled += new EventHandler(this.OnChkAutoScaleToggled);
			this.buttonClose.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonCloseClicked);
			this.button857.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButton857Clicked);
		}

		/// <summary>
		/// Handler for cmbDatabaseType.Changed; row 0 shows the server-specific fields and every
		/// other row hides them.
		/// </summary>
		protected void OnCmbDatabaseTypeChanged(object sender, EventArgs e)
		{
			CheckCombos();
		}

		/// <summary>
		/// Fills the language combo in the order of AvailableLanguages while recording each code's
		/// row. A duplicate IniFileLanguageCode makes Dictionary.Add throw.
		/// </summary>
		private void FillCombos()
		{
			for (int i = 0; i < LanguageSetup.CurrentPackage.AvailableLanguages.Count; i++)
			{
				_comboIndexes.Add(LanguageSetup.CurrentPackage.AvailableLanguages[i].IniFileLanguageCode, i);
				cmbSystemLang.AppendText(LanguageSetup.CurrentPackage.AvailableLanguages[i].UniqueDisplayName);
			}
			// Row order matters: LoadConfigLayout and the save handler map DbType 1 to row 0 and
			// DbType 2 to row 1 by adding or subtracting one.
			cmbDatabaseType.AppendText("MySql");
			cmbDatabaseType.AppendText("SQLite");
			// Row 0 is saved as "FULL" and row 1 as "NORMAL", so these two entries must stay in
			// this order.
			cmbLogMode.AppendText(Language.Translate(4060));
			cmbLogMode.AppendText(Language.Translate(4061));

			//Gera lista de funções
			commandList = XmlComboBoxBO.GetInstance().LoadXml("POS_COMBO_BOX_FUNCTION_BUTTON.xml");

			XRest.Util.MefUtils.AppendMefFunctionsToList(commandList);

			// With no function list, the startup combo keeps only the items it was constructed
			// with.
			if (commandList == null)
				return;

			// The client country code picks which text field both sorts the list and is shown.
			// Codes 55 and 351 use Content, 34 uses ContentES, and any other code uses ContentEN.
			// commandList is replaced by the sorted copy, so its order matches the combo rows.
			switch (SolroMex.ClientCountryCode)
			{
				case 55:
				case 351:
					commandList = commandList.OrderBy(o => o.Content).ToList();
					foreach (XmlComboBoxBE item in commandList)
					{
						cmbStartupFunction.AppendText(item.Content);
					}
					break;
				case 34:
					commandList = commandList.OrderBy(o => o.ContentES).ToList();
					foreach (XmlComboBoxBE item in commandList)
					{
						cmbStartupFunction.AppendText(item.ContentES);
					}
					break;
				default:
					commandList = commandList.OrderBy(o => o.ContentEN).ToList();
					foreach (XmlComboBoxBE item in commandList)
					{
						cmbStartupFunction.AppendText(item.ContentEN);
					}
					break;
			}
		}

		/// <summary>
		/// Only row 0 (MySql) needs server, port, user and the MySQL version-check option. Any
		/// other row, including -1 when nothing is selected, hides them; the database name,
		/// password and extra options stay visible.
		/// </summary>
		private void CheckCombos()
		{
			switch (cmbDatabaseType.Active)
			{
				case 0:
					labelDatabaseServer.Visible = true;
					txtDbServer.Visible = true;
					labelDatabasePort.Visible = true;
					txtDbPort.Visible = true;
					labelDatabaseUser.Visible = true;
					txtDbUser.Visible = true;
					chkIgnoreMySqlVersionCheck.Visible = true;
					break;
				default:
					labelDatabaseServer.Visible = false;
					txtDbServer.Visible = false;
					labelDatabasePort.Visible = false;
					txtDbPort.Visible = false;
					labelDatabaseUser.Visible = false;
					txtDbUser.Visible = false;
					chkIgnoreMySqlVersionCheck.Visible = false;
					break;
			}
		}

		/// <summary>
		/// Closes the window and queues, through Application.Invoke on the GTK main loop, the
		/// clearing of two MainWindow labels. It is also called directly with null args by both
		/// buttons, which is harmless because args is not read.
		/// </summary>
		private void OnDeleteEvent(object o, DeleteEventArgs args)
		{
			Gtk.Application.Invoke(delegate {
				MainWindow.labelPrintSystemTick.LabelProp = "";
				MainWindow.labelX64Tick.LabelProp = "";
			});

			this.Destroy();
		}

		/// <summary>
		/// Copies IniFile into the widgets, converting text flags such as "ON"/"OFF" and "FULL" to
		/// check states and combo rows. It finishes by syncing the database-dependent visibility.
		/// </summary>
		public void LoadConfigLayout()
		{
			txtTerminalId.Text = IniFile.Terminal.ToString();
			// The stored code is trimmed and upper-cased before the lookup, so " en" finds the
			// "EN" row. A code with no matching row makes the dictionary indexer throw.
			cmbSystemLang.Active = _comboIndexes[IniFile.Lang.Trim().ToUpper()];
			// DbType is stored one-based: 1 selects row 0 (MySql) and 2 selects row 1 (SQLite).
			cmbDatabaseType.Active = IniFile.DbType - 1;
			txtDbServer.Text = IniFile.DbServer;
			txtDbPort.Text = IniFile.DbPort.ToString();
			txtDbName.Text = IniFile.DbName;
			txtDbUser.Text = IniFile.DbUser;
			txtDbPassword.Text = IniFile.DbPassword;
			txtDbExtraOptions.Text = IniFile.DbExtraOptions;
			// The saved startup function name is appended as an extra row, even if it already
			// appears in the list, so whatever is stored can be shown.
			cmbStartupFunction.AppendText(IniFile.StartupFunctionName);
			txtStartupParameter.Text = IniFile.StartupFunctionParameter;
			// Count + 1 skips the Count function names plus one leading row. With 20 functions it
			// selects row 21, which is where the appended name lands when the combo starts with
			// the single empty entry it was built with.
			cmbStartupFunction.Active = commandList.Count + 1;

			// Any log mode other than "FULL", in any case, shows as the second row and is saved
			// back as "NORMAL".
			if (IniFile.LogMode.ToString().Trim().ToUpper() == "FULL")
				cmbLogMode.Active = 0;
			else
				cmbLogMode.Active = 1;

			txtLogSize.Text = IniFile.LogSize.ToString();

			if (IniFile.MouseCursor.Trim().ToUpper() == "ON")
				chkMousePointer.Active = true;
			else
				chkMousePointer.Active = false;

			if (IniFile.MultipleInstance.Trim().ToUpper() == "ON")
				chkMultipleInstance.Active = true;
			else
				chkMultipleInstance.Active = false;

			chkShowIndicators.Active = IniFile.VisualIndicators;
			chkIgnoreMySqlVersionCheck.Active = IniFile.IgnoreMySQLVersionCheck;
			
			chkAutoScale.Active = IniFile.AutoScale;
			txtScaleWidth.Text = IniFile.ScaleWidth.ToString();
			txtScaleHeight.Text = IniFile.ScaleHeight.ToString();
			// The width and height fields stay editable only when automatic scaling is off, the
			// same rule OnChkAutoScaleToggled applies.
			txtScaleWidth.Sensitive = !IniFile.AutoScale;
			txtScaleHeight.Sensitive = !IniFile.AutoScale;

			// Run last because setting cmbDatabaseType.Active above may already have fired the
			// Changed handler, and this guarantees the final state matches the loaded type.
			CheckCombos();
		}

		/// <summary>
		/// Writes every widget back into IniFile and saves it. A non-numeric terminal, port, log
		/// size or scale text makes Convert.ToInt32 throw, which the catch logs and reports; the
		/// window stays open. Properties assigned before the throw keep their new values in
		/// IniFile, but Save is not reached.
		/// </summary>
		protected void OnButton857Clicked(XDctrButtonWT sender)
		{
			// Snapshot of the connection-related values before editing, compared after Save to
			// decide whether a restart notice and SAIR are required.
			var keyTerminal = IniFile.Terminal;
			var keyDbType = IniFile.DbType;
			var keyDbServer = IniFile.DbServer;
			var keyDbPort = IniFile.DbPort;
			var keyDbUser = IniFile.DbUser;
			var keyDbPassword = IniFile.DbPassword;
			var keyDbDriver = IniFile.DbDriver;
			var keyDbName = IniFile.DbName;

			try
			{
				// Reverse lookup of the selected row in the code map. If no row is selected,
				// FirstOrDefault returns a default pair whose Key is null, so "EN" is stored.
				IniFile.Lang = _comboIndexes.FirstOrDefault((KeyValuePair<string, int> index) => index.Value == cmbSystemLang.Active).Key ?? "EN";

				// Empty fields fall back to defaults: terminal 1, port 0 and log size 1024.
				if (txtTerminalId.Text.Trim() == "")
					IniFile.Terminal = 1;
				else
					IniFile.Terminal = Convert.ToInt32(txtTerminalId.Text.Trim());

				// Inverse of the load mapping: row 0 saves DbType 1 and row 1 saves DbType 2.
				IniFile.DbType = cmbDatabaseType.Active + 1;
				IniFile.DbServer = txtDbServer.Text.Trim();
				if (txtDbPort.Text.Trim() != "")
					IniFile.DbPort = Convert.ToInt32(txtDbPort.Text.Trim());
				else
					IniFile.DbPort = 0;
				IniFile.DbName = txtDbName.Text.Trim();
				IniFile.DbUser = txtDbUser.Text.Trim();
				// The password and extra options are saved untrimmed, unlike the other text
				// fields, so leading or trailing spaces are kept.
				IniFile.DbPassword = txtDbPassword.Text;
				IniFile.DbExtraOptions = txtDbExtraOptions.Text;
				if (cmbLogMode.Active == 0)
					IniFile.LogMode = "FULL";
				else
					IniFile.LogMode = "NORMAL";

				if (txtLogSize.Text.Trim() == "")
					IniFile.LogSize = 1024;
				else
					IniFile.LogSize = Convert.ToInt32(txtLogSize.Text.Trim());

				// Takes whatever text the editable combo shows, so a typed name not in the list is
				// saved as-is.
				IniFile.StartupFunctionName = cmbStartupFunction.ActiveText;
				IniFile.StartupFunctionParameter = txtStartupParameter.Text;

				if (chkMousePointer.Active)
					IniFile.MouseCursor = "ON";
				else
					IniFile.MouseCursor = "OFF";

				if (chkMultipleInstance.Active)
					IniFile.MultipleInstance = "ON";
				else
					IniFile.MultipleInstance = "OFF";

				// Always reset to false here, whatever was stored before.
				IniFile.PrintSpooler = false;

				IniFile.VisualIndicators = chkShowIndicators.Active;
				IniFile.IgnoreMySQLVersionCheck = chkIgnoreMySqlVersionCheck.Active;

				IniFile.AutoScale = chkAutoScale.Active;
				// The branch tests the values already in IniFile, not the text boxes. With auto
				// scaling off and a stored width or height of 0, 1024x768 is written. Otherwise
				// the box texts are parsed, and an empty or non-numeric box throws into the catch.
				if (IniFile.AutoScale == false && (IniFile.ScaleWidth == 0 || IniFile.ScaleHeight == 0))
				{
					IniFile.ScaleWidth = 1024;
					IniFile.ScaleHeight = 768;
				}
				else
				{
					IniFile.ScaleWidth = Convert.ToInt32(txtScaleWidth.Text);
					IniFile.ScaleHeight = Convert.ToInt32(txtScaleHeight.Text);
				}

				// Screen mode is derived, not chosen: with a 1920x1080 default screen, a scale of
				// exactly 1920x1080 saves "FULLSCREEN" and anything else, such as 1024x768, saves
				// "NORMAL".
				if (IniFile.ScaleWidth == Gdk.Screen.Default.Width && IniFile.ScaleHeight == Gdk.Screen.Default.Height)
				{
					IniFile.ScreenMode = "FULLSCREEN";
				}
				else
				{
					IniFile.ScreenMode = "NORMAL";
				}

				

				// Saving happens before the change checks, so the new values are already persisted
				// when SAIR is called.
				IniFile.Save();

				//Caso uma dessas variáveis tenha mudado, deve ser fechado o programa
				if (IniFile.Terminal != keyTerminal || IniFile.DbType != keyDbType || IniFile.DbServer != keyDbServer ||
					IniFile.DbPort != keyDbPort || IniFile.DbUser != keyDbUser || IniFile.DbPassword != keyDbPassword ||
					IniFile.DbName != keyDbName || IniFile.DbDriver != keyDbDriver)
				{
					// Rebuilding Language first makes the restart notice (text 14128) appear in
					// the newly selected language.
					if (_entranceLanguage != IniFile.Lang)
						RalnoRa.Utils.Localization.Language = new Languages(IniFile.Lang);
					MessageDG.ShowExclamation(this, RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(14128));
					ItemsSelectionWT.GetInstance().SAIR();
				}

				// Runs whenever the language changed, including after the restart branch if SAIR
				// returns, and shows the language-change notice.
				if (_entranceLanguage != IniFile.Lang)
				{
					RalnoRa.Utils.Localization.Language = new Languages(IniFile.Lang);
					MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(4137));
				}

				// Closes through the same path as the Close button, which also clears the two
				// MainWindow labels.
				this.OnDeleteEvent(this, null);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				MessageDG.ShowError(Constant.ApplicationName, Language.Translate(4062));
			}

		}

		/// <summary>
		/// Leaves without writing anything to IniFile; values edited in the widgets are discarded
		/// with the window.
		/// </summary>
		protected void OnButtonCloseClicked(XDctrButtonWT sender)
		{
			OnDeleteEvent(this, null);
		}

		/// <summary>
		/// Turning auto scaling off fills in 1024x768 as an editable starting point. Turning it on
		/// fills in the current screen size, for example 1366x768, and locks both fields.
		/// </summary>
		protected void OnChkAutoScaleToggled(object sender, EventArgs e)
		{
			if (chkAutoScale.Active == false)
			{
				txtScaleWidth.Text = Convert.ToString(1024);
				txtScaleHeight.Text = Convert.ToString(768);

			}
			else
			{
				txtScaleWidth.Text = Convert.ToString(this.Screen.Width);
				txtScaleHeight.Text = Convert.ToString(this.Screen.Height);
			}
			txtScaleWidth.Sensitive = !chkAutoScale.Active;
			txtScaleHeight.Sensitive = !chkAutoScale.Active;
		}
		/// <summary>
		/// Runs on focus-in of each entry. It first disables the keyboard button, then re-enables
		/// it and records the sender only when the sender's exact type is Entry, TextView or
		/// FormatedEntryWT and it holds focus.
		/// </summary>
		protected void ActivateKeyboard(object sender, Gtk.FocusInEventArgs args)
		{
			keyboardButton.Sensitive = false;
			// GetType() equality matches the exact type only, so a subclass of Entry does not
			// enable the keyboard.
			if (sender.GetType() == typeof(Gtk.Entry))
			{
				if ((sender as Gtk.Entry).IsFocus)
				{
					currentFocusedObject = sender;
					keyboardButton.Sensitive = true;
				}
			}
			if (sender.GetType() == typeof(Gtk.TextView))
			{
				if ((sender as Gtk.TextView).IsFocus)
				{
					currentFocusedObject = sender;
					keyboardButton.Sensitive = true;
				}
			}
			if (sender.GetType() == typeof(FormatedEntryWT))
			{
				if ((sender as FormatedEntryWT).IsFocus)
				{
					currentFocusedObject = sender;
					keyboardButton.Sensitive = true;
				}
			}
		}
		/// <summary>
		/// Opens a keyboard for the editor recorded by ActivateKeyboard: a numeric keypad for
		/// entries named "XDctrNumbersEntry", and the full KeyboardWT for other entries and text
		/// views. A recorded FormatedEntryWT matches neither exact-type branch, so nothing opens
		/// for it.
		/// </summary>
		protected void OpenKeyboard(XDctrButtonWT sender)
		{
			if (currentFocusedObject != null)
			{
				if (currentFocusedObject.GetType() == typeof(Gtk.Entry))
				{
					Gtk.Entry currentFocusedEntry = currentFocusedObject as Gtk.Entry;

					// The name check distinguishes the inner entries of the numeric controls from
					// plain entries such as the database server field.
					if (currentFocusedEntry.Name.ToString().Equals("XDctrNumbersEntry"))
					{
						XDctrNumericKeyboardWT numKeyboard = new XDctrNumericKeyboardWT(this, "", false, "");
						// The keypad's Run result is cast to decimal and written back as text,
						// replacing the entry's previous content.
						decimal number = (decimal)numKeyboard.Run();
						currentFocusedEntry.Text = number.ToString();
					}
					else
					{
						Gtk.Entry editor = currentFocusedObject as Gtk.Entry;
						KeyboardWT keyboardForm = new KeyboardWT(this, ref editor, false, true);
						// The full keyboard receives the entry by ref to edit it. ShowAll then
						// re-shows this window's children, including any server-specific rows that
						// CheckCombos had hidden.
						this.ShowAll();
					}
				}
				if (currentFocusedObject.GetType() == typeof(Gtk.TextView))
				{
					Gtk.TextView editor = currentFocusedObject as Gtk.TextView;
					KeyboardWT keyboardForm = new KeyboardWT(this, ref editor, false, true);
					// Only this TextView path marks the keyboard window as modal; the Entry path
					// above does not.
					keyboardForm.Modal = true;
				}
			}
		}
	}
}
