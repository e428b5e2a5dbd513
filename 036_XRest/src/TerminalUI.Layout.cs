/*
 * Builds the whole widget tree of the terminal configuration window and then shows it. The window
 * is a modal, undecorated window sized from a 1024x768 base. Under a Fixed with a skin background,
 * a scrolled area holds two columns. The left column stacks three notebooks: general terminal
 * data, cash closing rules and a serial device. The right column holds the printer grids, an
 * external application path and a two-column set of option expanders. A bottom bar holds the
 * keyboard, close and save buttons. License modules, program type, country code and the electronic
 * invoice flag decide which rows are packed, and event handlers are wired only after the window is
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Gdk;
using Gtk;
using FontDescription = Pango.FontDescription;
using RalnoRa.Business;
using RalnoRa.Business.SAFT;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Constant = RalnoRa.Utils.Constant;
using Function = XRest.Function;

namespace XRest {
  public partial class TerminalUI : Gtk.Window {
    /// <summary>
    /// Fills the fields that the rest of the partial class reads and writes, so it has to run
    /// before any code that loads or saves values through those widgets. It reads
    /// _onlineCashierAccounts while building the business account row, so that collection must
    /// already be set: a null there makes the Select call throw before the window exists. Static
    /// state (license modules, program type, country code, machine lists) is read once here. Rows
    /// that depend on it are not rebuilt if that state changes later.
    /// </summary>
    protected virtual void MyBuild() {
      // The window is modal, fixed in size and has no title bar. Its size comes from
      // ViewUtils.scale for width and scaleHeight for height, applied to a 1024x768 base. The
      // Fixed background and vbox2 below are given the same scaled size, so all three stay aligned
      // on any screen the scaling targets.
      Name = "XRest.TerminalUI";
      Title = Language.Translate(4063);
      Modal = true;
      Resizable = false;
      AllowGrow = false;
      Decorated = false;
      WidthRequest = ViewUtils.scale(1024);
      HeightRequest = ViewUtils.scaleHeight(768);

      // The Fixed is the window's only child. The skin background is painted on it at the full
      // scaled size, and vbox2 is placed at 0,0 on top of it. Because every other widget lives
      // under this Fixed, the single Child.ShowAll near the end of the method reaches the whole
      // tree.
      fix = new Gtk.Fixed();
      SkinUtilsUI.Background.SetFixedBackgroundColor(
        fix,
        ViewUtils.scale(1024),
        ViewUtils.scaleHeight(768)
      );

      vbox2 = new Gtk.VBox(false, 3);
      vbox2.Name = "vbox2";
      vbox2.WidthRequest = ViewUtils.scale(1024);
      vbox2.HeightRequest = ViewUtils.scaleHeight(768);
      // A 15 pixel border keeps all content, including the bottom button bar packed later, away
      // from the window edge.
      vbox2.BorderWidth = 15;
      fix.Put(vbox2, 0, 0);
      Add(fix);

      // The scrolled area is packed to expand and fill. It takes all of vbox2's height except the
      // bottom button bar, which is packed at the end with no expansion. The horizontal scrollbar
      // appears only when the two columns are wider than the window. Its content is attached only
      // at the end of the build, after hbox1 is complete.
      ScroolBarLarge = new Gtk.ScrolledWindow();
      ScroolBarLarge.CanFocus = true;
      ScroolBarLarge.Name = "ScroolBarLarge";
      ScroolBarLarge.ShadowType = Gtk.ShadowType.In;
      ScroolBarLarge.HscrollbarPolicy = Gtk.PolicyType.Automatic;
      vbox2.PackStart(ScroolBarLarge, true, true, 0u);

      // hbox1 cannot scroll on its own, so it goes through this Viewport, which has no shadow,
      // before being added to the ScrolledWindow. Both Add calls happen after the column contents
      // are finished.
      Gtk.Viewport viewPort = new Gtk.Viewport();
      viewPort.ShadowType = Gtk.ShadowType.None;

      // Two-column row of the scrolled area. vbox7 holds the left notebooks at its natural width,
      // and vbox8 holds the printer and option notebooks and takes the remaining width.
      hbox1 = new Gtk.HBox();
      hbox1.Name = "hbox1";
      hbox1.Spacing = 6;

      vbox7 = new Gtk.VBox();
      vbox7.Name = "vbox7";
      vbox7.Spacing = 6;

      // Notebook for the general terminal tab. WidthRequest 100 is only a minimum, and the tab
      // grows to the width of the rows inside vbox5.
      notebook1 = new NotebookXD();
      notebook1.Name = "notebook1";
      notebook1.WidthRequest = 100;

      // Content of the general tab. Data rows are added top-down with PackStart, while a group of
      // configuration buttons is added with PackEnd, so those buttons collect at the bottom of the
      // tab whatever the number of rows above them.
      vbox5 = new Gtk.VBox();
      vbox5.Name = "vbox5";
      vbox5.Spacing = 2;
      vbox5.BorderWidth = 6;

      hbox2 = new Gtk.HBox();
      hbox2.Name = "hbox2";
      hbox2.Spacing = 6;

      // Most rows in this tab follow the same pattern: an HBox with a label at position 0 and an
      // input at position 1. Box.Add packs with expanding defaults, so each label's BoxChild is
      // fetched afterwards to turn Expand and Fill off. The label then keeps its requested width
      // and the input takes the remaining space. Width requests of 120 or 135 line the inputs up
      // in one column.
      lblTerminalId = new Gtk.Label();
      lblTerminalId.WidthRequest = 120;
      lblTerminalId.Name = "lblTerminalId";
      lblTerminalId.Xalign = 0F;
      lblTerminalId.LabelProp = Language.Translate(4065);
      hbox2.Add(lblTerminalId);
      Gtk.Box.BoxChild w101 = (Gtk.Box.BoxChild)hbox2[lblTerminalId];
      w101.Position = 0;
      w101.Expand = false;
      w101.Fill = false;

      // Terminal number chosen by the user, limited to 1..9999999, stepping by 1, or by 10 per
      // page, numeric only, starting at 1. Several click handlers below read
      // txtTerminalId.ValueAsInt when the button is pressed, not when the window is built. For
      // example, spinning to 7 and then pressing the license or price table button loads terminal
      // 7.
      txtTerminalId =
        new Gtk.SpinButton(1, 9999999, 1);
      txtTerminalId.CanFocus = true;
      txtTerminalId.Name = "txtTerminalId";
      txtTerminalId.Adjustment.PageIncrement = 10;
      txtTerminalId.ClimbRate = 1;
      txtTerminalId.Numeric = true;
      txtTerminalId.Value = 1;
      hbox2.Add(txtTerminalId);
      Gtk.Box.BoxChild w102 = (Gtk.Box.BoxChild)hbox2[txtTerminalId];
      w102.Position = 1;
      w102.Expand = false;
      w102.Fill = false;
      vbox5.PackStart(hbox2, true, true, 0u);

      hbox3 = new Gtk.HBox();
      hbox3.Name = "hbox3";
      hbox3.Spacing = 6;

      // Label
      lblDescription = new Gtk.Label();
      lblDescription.Name = "lblDescription";
      lblDescription.LabelProp = Language.Translate(4066);
      hbox3.Add(lblDescription);
      Gtk.Box.BoxChild w104 = (Gtk.Box.BoxChild)hbox3[lblDescription];
      w104.Position = 0;
      w104.Expand = false;
      w104.Fill = false;

      // Text Box
      txtDescription = new XDctrTextWT();
      // The description box is the only text box in this tab with a non-zero MaxCharacters (15).
      // The numeric boxes below all leave it at 0. The Events mask, sizes and validation flags
      // follow the same setup repeated for every XDctr input in this method.
      txtDescription.WidthRequest = 2;
      txtDescription.Events = ((Gdk.EventMask)(256));
      txtDescription.Name = "txtDescription";
      txtDescription.MaxCharacters = 15;
      txtDescription.ShowValidationsIcon = false;
      txtDescription.Desabled = false;
      txtDescription.AceptNull = false;
      txtDescription.FontSize = 0;
      txtDescription.Height = 0;
      txtDescription.Width = 0;
      hbox3.Add(txtDescription);
      Gtk.Box.BoxChild w105 = (Gtk.Box.BoxChild)hbox3[txtDescription];
      w105.Position = 1;
      vbox5.PackStart(hbox3, true, true, 0u);

      // Warehouse row. The combo is created empty with NewText, and nothing in this method appends
      // to it, so its entries come from outside this method. The repeated WidthRequest 0 and
      // HeightRequest 0 leave its size to the box packing.
      hboxWarehouse = new Gtk.HBox();
      hboxWarehouse.Name = "hboxWarehouse";
      hboxWarehouse.Spacing = 6;

      // Label
      lbWarehouse = new Gtk.Label();
      lbWarehouse.WidthRequest = 135;
      lbWarehouse.Name = "lbWarehouse";
      lbWarehouse.Xalign = 0F;
      lbWarehouse.LabelProp = Language.Translate(15083); // Armazém de saída
      hboxWarehouse.Add(lbWarehouse);
      Gtk.Box.BoxChild w114 = (Gtk.Box.BoxChild)hboxWarehouse[lbWarehouse];
      w114.Position = 0;
      w114.Expand = false;
      w114.Fill = false;

      // Combo Box
      cmbWarehouse = Gtk.ComboBox.NewText();
      cmbWarehouse.WidthRequest = 0;
      cmbWarehouse.Name = "cmbWarehouse";
      cmbWarehouse.HeightRequest = 0;
      cmbWarehouse.WidthRequest = 0;
      hboxWarehouse.Add(cmbWarehouse);
      Gtk.Box.BoxChild w115 = (Gtk.Box.BoxChild)hboxWarehouse[cmbWarehouse];
      w115.Position = 1;
      vbox5.PackStart(hboxWarehouse, true, true, 0u);

      // Terminal series row. The combo gets four entries in a fixed order: a translated first
      // entry followed by three literal names that are not translated. Active 0 preselects the
      // translated entry. Any code that reads cbTerminalSeries.Active sees an index from 0 to 3 in
      // that same order, so inserting or reordering entries shifts what each index means.
      hboxTerminalSeries = new Gtk.HBox();
      hboxTerminalSeries.Spacing = 6;
      hboxTerminalSeries.Name = "hboxTerminalSeries";
      lblTerminalSeries = new Gtk.Label(Language.Translate(20493)) { Xalign = 0, WidthRequest = 135 };
      var terminalVersions = new[] { Language.Translate(14412), "XDRest/NordeMex", "XDPos/XDSpa", "XDGC" };
      cbTerminalSeries = new Gtk.ComboBox(terminalVersions) { Active = 0 };
      hboxTerminalSeries.PackStart(lblTerminalSeries, false, false, 0);
      hboxTerminalSeries.PackStart(cbTerminalSeries, true, true, 0);
      vbox5.PackStart(hboxTerminalSeries, true, true, 0u);

      // This row changes with GlobalVars.IsElectronicInvoiceAOConfigured. The same flag picks the
      // label text and the input widget, so label and input always match.
      hbox15 = new Gtk.HBox();
      hbox15.Name = "hbox15";
      hbox15.Spacing = 6;

      // Label
      lblSaleZone = new Gtk.Label();
      lblSaleZone.WidthRequest = 135;
      lblSaleZone.Name = "lblSaleZone";
      lblSaleZone.Xalign = 0F;
      lblSaleZone.LabelProp = GlobalVars.IsElectronicInvoiceAOConfigured
        ? Language.Translate(47420) // Estabelecimento
        : Language.Translate(6012); // Código do extracto
      hbox15.Add(lblSaleZone);
      Gtk.Box.BoxChild w120 = (Gtk.Box.BoxChild)hbox15[lblSaleZone];
      w120.Position = 0;
      w120.Expand = false;
      w120.Fill = false;

      // Text number Box
      if (!GlobalVars.IsElectronicInvoiceAOConfigured) {
        txtSaleZone = new XDctrNumbersWT();
        txtSaleZone.WidthRequest = 0;
        txtSaleZone.Events = ((Gdk.EventMask)(256));
        txtSaleZone.Name = "txtSaleZone";
        txtSaleZone.MaxCharacters = 0;
        txtSaleZone.ShowValidationsIcon = false;
        txtSaleZone.FontSize = 0;
        txtSaleZone.Desabled = false;
        txtSaleZone.AceptNull = false;
        txtSaleZone.AceptNegativeSignal = false;
        txtSaleZone.Height = 0;
        txtSaleZone.Width = 0;
        hbox15.Add(txtSaleZone);
        Gtk.Box.BoxChild w121 = (Gtk.Box.BoxChild)hbox15[txtSaleZone];
        w121.Position = 1;
      } else {
        txtEstablishmentFE = new Entry();
        txtEstablishmentFE.WidthRequest = 0;
        txtEstablishmentFE.Events = ((Gdk.EventMask)(256));
        txtEstablishmentFE.Name = "txtEstablishmentFE";
        hbox15.Add(txtEstablishmentFE);
      }

      vbox5.PackStart(hbox15, true, true, 0u);

      hbox21 = new Gtk.HBox();
      hbox21.Name = "hbox21";
      hbox21.Spacing = 6;

      // Label
      lblBar = new Gtk.Label();
      lblBar.WidthRequest = 135;
      lblBar.Name = "lblBar";
      lblBar.Xalign = 0F;
      lblBar.LabelProp = Language.Translate(39589);
      hbox21.Add(lblBar);
      Gtk.Box.BoxChild w130 = (Gtk.Box.BoxChild)hbox21[lblBar];
      w130.Position = 0;
      w130.Expand = false;
      w130.Fill = false;

      // Text number Box
      txtBar = new XDctrNumbersWT();
      txtBar.WidthRequest = 0;
      txtBar.Events = ((Gdk.EventMask)(256));
      txtBar.Name = "txtBar";
      txtBar.MaxCharacters = 0;
      txtBar.ShowValidationsIcon = false;
      txtBar.FontSize = 0;
      txtBar.Desabled = false;
      txtBar.AceptNull = false;
      txtBar.AceptNegativeSignal = false;
      txtBar.Height = 0;
      txtBar.Width = 0;
      hbox21.Add(txtBar);
      Gtk.Box.BoxChild w131 = (Gtk.Box.BoxChild)hbox21[txtBar];
      w131.Position = 1;
      vbox5.PackStart(hbox21, true, true, 0u);

      hbox7 = new Gtk.HBox();
      hbox7.Name = "hbox7";
      hbox7.Spacing = 6;

      // Label
      lblDefaultWaiterId = new Gtk.Label();
      lblDefaultWaiterId.WidthRequest = 135;
      lblDefaultWaiterId.Name = "lblDefaultWaiterId";
      lblDefaultWaiterId.Xalign = 0F;
      lblDefaultWaiterId.LabelProp = Language.Translate(4067);
      hbox7.Add(lblDefaultWaiterId);
      Gtk.Box.BoxChild w136 = (Gtk.Box.BoxChild)hbox7[lblDefaultWaiterId];
      w136.Position = 0;
      w136.Expand = false;
      w136.Fill = false;

      // Text number Box
      txtDefaultWaiterId = new XDctrNumbersWT();
      txtDefaultWaiterId.WidthRequest = 0;
      txtDefaultWaiterId.Events = ((Gdk.EventMask)(256));
      txtDefaultWaiterId.Name = "txtDefaultWaiterId";
      txtDefaultWaiterId.MaxCharacters = 0;
      txtDefaultWaiterId.ShowValidationsIcon = false;
      txtDefaultWaiterId.FontSize = 0;
      txtDefaultWaiterId.Desabled = false;
      txtDefaultWaiterId.AceptNull = false;
      txtDefaultWaiterId.AceptNegativeSignal = false;
      txtDefaultWaiterId.Height = 0;
      txtDefaultWaiterId.Width = 0;
      hbox7.Add(txtDefaultWaiterId);
      Gtk.Box.BoxChild w137 = (Gtk.Box.BoxChild)hbox7[txtDefaultWaiterId];
      w137.Position = 1;
      vbox5.PackStart(hbox7, true, true, 0u);

      hbox9 = new Gtk.HBox();
      hbox9.Name = "hbox9";
      hbox9.Spacing = 6;

      // Label
      labelDefaultObjectId = new Gtk.Label();
      labelDefaultObjectId.WidthRequest = 135;
      labelDefaultObjectId.Name = "labelDefaultObjectId";
      labelDefaultObjectId.Xalign = 0F;
      labelDefaultObjectId.LabelProp = Language.Translate(4068);
      hbox9.Add(labelDefaultObjectId);
      Gtk.Box.BoxChild w142 = (Gtk.Box.BoxChild)hbox9[labelDefaultObjectId];
      w142.Position = 0;
      w142.Expand = false;
      w142.Fill = false;

      // Text number Box
      txtDefaultObjectId = new XDctrNumbersWT();
      txtDefaultObjectId.Events = ((Gdk.EventMask)(256));
      txtDefaultObjectId.Name = "txtDefaultObjectId";
      txtDefaultObjectId.MaxCharacters = 0;
      txtDefaultObjectId.ShowValidationsIcon = false;
      txtDefaultObjectId.FontSize = 0;
      txtDefaultObjectId.Desabled = false;
      txtDefaultObjectId.AceptNull = false;
      txtDefaultObjectId.AceptNegativeSignal = false;
      txtDefaultObjectId.Height = 0;
      txtDefaultObjectId.Width = 0;
      hbox9.Add(txtDefaultObjectId);
      Gtk.Box.BoxChild w143 = (Gtk.Box.BoxChild)hbox9[txtDefaultObjectId];
      w143.Position = 1;
      vbox5.PackStart(hbox9, true, true, 0u);

      hbox13 = new Gtk.HBox();
      hbox13.Name = "hbox13";
      hbox13.Spacing = 6;

      // Label
      labelDefaultDocumentId = new Gtk.Label();
      labelDefaultDocumentId.WidthRequest = 135;
      labelDefaultDocumentId.Name = "labelDefaultDocumentId";
      labelDefaultDocumentId.Xalign = 0F;
      labelDefaultDocumentId.LabelProp = Language.Translate(4069);
      hbox13.Add(labelDefaultDocumentId);
      Gtk.Box.BoxChild w144 = (Gtk.Box.BoxChild)hbox13[labelDefaultDocumentId];
      w144.Position = 0;
      w144.Expand = false;
      w144.Fill = false;

      // Combo Box
      cmbDefaultDocument = Gtk.ComboBox.NewText();
      cmbDefaultDocument.Name = "cmbDefaultDocument";
      hbox13.Add(cmbDefaultDocument);
      Gtk.Box.BoxChild w145 = (Gtk.Box.BoxChild)hbox13[cmbDefaultDocument];
      w145.Position = 1;
      vbox5.PackStart(hbox13, true, true, 0u);

      hbox11 = new Gtk.HBox();
      hbox11.Name = "hbox11";
      hbox11.Spacing = 6;

      // Label
      labelDefaultSerieId = new Gtk.Label();
      labelDefaultSerieId.WidthRequest = 135;
      labelDefaultSerieId.Name = "labelDefaultSerieId";
      labelDefaultSerieId.Xalign = 0F;
      // The translated text is passed through string.Format with no arguments, so it is still
      // parsed as a format string. A literal brace has to be written doubled, and a placeholder
      // such as {0} throws FormatException while the window is being built.
      labelDefaultSerieId.LabelProp =
        string.Format(Language.Translate(4071)); //"Número da Série por defeito:";
      hbox11.Add(labelDefaultSerieId);
      Gtk.Box.BoxChild w146 = (Gtk.Box.BoxChild)hbox11[labelDefaultSerieId];
      w146.Position = 0;
      w146.Expand = false;
      w146.Fill = false;

      // Combo Box
      cmbDefaultSerie = Gtk.ComboBox.NewText();
      cmbDefaultSerie.Name = "cmbDefaultSerie";
      hbox11.Add(cmbDefaultSerie);
      Gtk.Box.BoxChild w147 = (Gtk.Box.BoxChild)hbox11[cmbDefaultSerie];
      w147.Position = 1;
      vbox5.PackStart(hbox11, true, true, 0u);

      // Online account row. Only the combo is kept as a field, so the box and label are locals.
      // The combo gets one entry per item of _onlineCashierAccounts, in list order, using each
      // Name. An empty collection gives an empty combo with nothing selected.
      var hboxDefaultBusinessAccount = new Gtk.HBox();
      hboxDefaultBusinessAccount.Name = "hboxDefaultBusinessAccount";
      hboxDefaultBusinessAccount.Spacing = 6;

      var labelDefaultBusinessAccount = new Gtk.Label();
      labelDefaultBusinessAccount.WidthRequest = 135;
      labelDefaultBusinessAccount.Name = "labelDefaultBusinessAccount";
      labelDefaultBusinessAccount.Xalign = 0F;
      labelDefaultBusinessAccount.LabelProp = Language.Translate(46105);//Conta online
      hboxDefaultBusinessAccount.Add(labelDefaultBusinessAccount);
      Gtk.Box.BoxChild rew = (Gtk.Box.BoxChild)hboxDefaultBusinessAccount[labelDefaultBusinessAccount];
      rew.Position = 0;
      rew.Expand = false;
      rew.Fill = false;

      // Combo Box
      cmbDefaultBusinessAccount = new Gtk.ComboBox(_onlineCashierAccounts.Select(x => x.Name).ToArray());
      cmbDefaultBusinessAccount.Name = "cmbDefaultBusinessAccount";
      hboxDefaultBusinessAccount.Add(cmbDefaultBusinessAccount);
      Gtk.Box.BoxChild ret = (Gtk.Box.BoxChild)hboxDefaultBusinessAccount[cmbDefaultBusinessAccount];
      ret.Position = 1;
      vbox5.PackStart(hboxDefaultBusinessAccount, true, true, 0u);

      // Currency row. Unlike the Add plus BoxChild rows, it uses PackStart directly: the label is
      // packed without expansion and the combo with expansion, which gives the same
      // label-then-input result in fewer lines. The combo starts empty.
      hbox111 = new Gtk.HBox();
      hbox111.Name = "hbox111";
      hbox111.Spacing = 6;

      labelDefaultCurrencyId = new Gtk.Label();
      labelDefaultCurrencyId.WidthRequest = 135;
      labelDefaultCurrencyId.Name = "labelDefaultCurrencyId";
      labelDefaultCurrencyId.Xalign = 0F;
      labelDefaultCurrencyId.LabelProp = Language.Translate(14001); //Moeda por defeito:
      hbox111.PackStart(labelDefaultCurrencyId, false, false, 0);

      cmbDefaultCurrency = Gtk.ComboBox.NewText();
      cmbDefaultCurrency.Name = "cmbDefaultCurrency";
      hbox111.PackStart(cmbDefaultCurrency, true, true, 0);

      vbox5.PackStart(hbox111, true, true, 0);

      hbox12 = new Gtk.HBox();
      hbox12.Name = "hbox12";
      hbox12.Spacing = 6;

      // Label
      labelInitialPage = new Gtk.Label();
      labelInitialPage.WidthRequest = 135;
      labelInitialPage.Name = "labelInitialPage";
      labelInitialPage.Xalign = 0F;
      labelInitialPage.LabelProp = Language.Translate(4072);
      hbox12.Add(labelInitialPage);
      Gtk.Box.BoxChild w151 = (Gtk.Box.BoxChild)hbox12[labelInitialPage];
      w151.Position = 0;
      w151.Expand = false;
      w151.Fill = false;

      // Text number Box
      txtInitialPage = new XDctrNumbersWT();
      txtInitialPage.Events = ((Gdk.EventMask)(256));
      txtInitialPage.Name = "txtInitialPage";
      txtInitialPage.MaxCharacters = 0;
      txtInitialPage.ShowValidationsIcon = false;
      txtInitialPage.FontSize = 0;
      txtInitialPage.Desabled = false;
      txtInitialPage.AceptNull = false;
      txtInitialPage.AceptNegativeSignal = false;
      txtInitialPage.Height = 0;
      txtInitialPage.Width = 0;
      hbox12.Add(txtInitialPage);
      Gtk.Box.BoxChild w152 = (Gtk.Box.BoxChild)hbox12[txtInitialPage];
      w152.Position = 1;
      vbox5.PackStart(hbox12, true, true, 0u);

      // Start-with-tables row. The check button is the box's only child, so setting Position 1
      // leaves it first. OnChkStartWithTablesActivated is attached at the end of the method, after
      // Show.
      var hbox_startWithTables = new Gtk.HBox { Spacing = 6 };
      chkStartWithTables = new Gtk.CheckButton {
          CanFocus = true,
          Name = "chkStartWithTables",
          Label = Language.Translate(14235), // Iniciar na página das mesas
          DrawIndicator = true,
          UseUnderline = true
      };
      hbox_startWithTables.Add(chkStartWithTables);
      var w148 = (Gtk.Box.BoxChild)hbox_startWithTables[chkStartWithTables];
      w148.Position = 1;
      vbox5.PackStart(hbox_startWithTables, true, true, 0u);

      // The FAMIX row pairs a check button, given the same 135 width as the labels, with a numeric
      // box limited to 10 characters. Both are set to expand, so they share any extra width.
      // OnChkUseFamixInitialGroupIdClicked is attached after Show, so nothing set during
      // construction reaches it.
      hboxFamixInitialGroupId = new Gtk.HBox { Spacing = 6 };
      chkUseFamixInitialGroupId = new Gtk.CheckButton {
        CanFocus = true,
        Name = "chkUseFamixInitialGroupId",
        Label = Language.Translate(43258), // Grupo FAMIX inicial
        DrawIndicator = true,
        UseUnderline = true,
        WidthRequest = 135
      };
      hboxFamixInitialGroupId.Add(chkUseFamixInitialGroupId);
      var w149 = (Gtk.Box.BoxChild) hboxFamixInitialGroupId[chkUseFamixInitialGroupId];
      w149.Position = 1;
      w149.Expand = true;
      w149.Fill = true;
      txtFamixInitialGroupId = new XDctrNumbersWT {
        Name = "txtFamixInitialGroupId",
        MaxCharacters = 10,
        ShowValidationsIcon = false,
        FontSize = 0,
        Desabled = false,
        AceptNull = false,
        AceptNegativeSignal = false,
        WidthRequest = 30
      };
      hboxFamixInitialGroupId.Add(txtFamixInitialGroupId);
      var w150 = (Gtk.Box.BoxChild) hboxFamixInitialGroupId[txtFamixInitialGroupId];
      w150.Position = 2;
      w150.Expand = true;
      w150.Expand = true;
      vbox5.PackStart(hboxFamixInitialGroupId, true, true, 0u);

      // Table display row. A short label is followed by two radio buttons that form one group, so
      // exactly one of them is selected at a time.
      hbox16 = new Gtk.HBox();
      hbox16.Name = "hbox16";
      hbox16.Spacing = 6;

      // Label
      labelTables = new Gtk.Label();
      labelTables.WidthRequest = 59;
      labelTables.Name = "labelTables";
      labelTables.Xalign = 0F;
      labelTables.LabelProp = Language.Translate(4073);
      hbox16.Add(labelTables);
      Gtk.Box.BoxChild w153 = (Gtk.Box.BoxChild)hbox16[labelTables];
      w153.Position = 0;
      w153.Expand = false;
      w153.Fill = false;

      // Radio button
      rdbtnBoardTypeSimple = new Gtk.RadioButton(Language.Translate(4074));
      rdbtnBoardTypeSimple.CanFocus = true;
      rdbtnBoardTypeSimple.Name = "rdbtnBoardTypeSimple";
      rdbtnBoardTypeSimple.DrawIndicator = true;
      rdbtnBoardTypeSimple.UseUnderline = true;
      // An SList built from IntPtr.Zero is an empty group list, which starts a new radio group
      // with this button. The image radio then takes this button's Group, joining the same group.
      // GTK makes the first button of a new group active, so the simple option is selected until
      // other code changes it.
      rdbtnBoardTypeSimple.Group = new GLib.SList(System.IntPtr.Zero);
      hbox16.Add(rdbtnBoardTypeSimple);
      Gtk.Box.BoxChild w213 = (Gtk.Box.BoxChild)hbox16[rdbtnBoardTypeSimple];
      w213.Position = 1;

      // Radio button image
      rdbtnBoardTypeImage = new Gtk.RadioButton(Language.Translate(4075));
      rdbtnBoardTypeImage.CanFocus = true;
      rdbtnBoardTypeImage.Name = "rdbtnBoardTypeImage";
      rdbtnBoardTypeImage.DrawIndicator = true;
      rdbtnBoardTypeImage.UseUnderline = true;
      rdbtnBoardTypeImage.Group = rdbtnBoardTypeSimple.Group;
      hbox16.Add(rdbtnBoardTypeImage);
      Gtk.Box.BoxChild w154 = (Gtk.Box.BoxChild)hbox16[rdbtnBoardTypeImage];
      w154.Position = 2;
      // Packed with 5 pixels of padding, unlike the 0 used for neighbouring rows, which sets the
      // radio row slightly apart.
      vbox5.PackStart(hbox16, true, true, 5u);

      // Auto table refresh row. The check button is packed without expansion, so it stays at its
      // natural width on the left of the row.
      var hbox_autoTableRefresh = new Gtk.HBox();
      cbkAutoTableRefresh = new Gtk.CheckButton() {
          Label = Language.Translate(14234)
      };
      hbox_autoTableRefresh.PackStart(cbkAutoTableRefresh, false, false, 0);
      vbox5.PackStart(hbox_autoTableRefresh, true, true, 0);

      //Backup
      hbox17 = new Gtk.HBox();
      lbBackup = new Gtk.Label();
      lbBackup.Text = Language.Translate(15024);
      lbBackup.Xalign = 0;
      hbox17.PackStart(lbBackup);
      txBackup = new XDctrNumbersWT();
      txBackup.WidthRequest = ViewUtils.scale(50);
      txBackup.AceptNull = false;
      txBackup.AceptNegativeSignal = false;
      hbox17.PackStart(txBackup);
      vbox5.PackStart(hbox17, true, true, 0);

      // This row is added only when the integrated payment machine module is licensed and the
      // protection has not expired. When it is left out, cbCashMachine and btCashMachine are not
      // assigned in this method.
      if (SolroMex.IsModuleActive(LicenseModules.Terminal_IntegratedPaymentMachine) && !SolroMex.IsActiveProtectionExpired) {
        var machineHBox = new Gtk.HBox();
        var machineLabel = new Gtk.Label(Language.Translate(46090));
        machineLabel.Xalign = 0;
        // One combo entry is made per machine, at the same index, from each DriverDescription. For
        // example, two machines described as A and B give entries [A, B], so combo index 1 is
        // machine 1. With a null or empty list, the combo instead holds a single translated text
        // in parentheses.
        if (CashMachine.AllMachines != null && CashMachine.AllMachines.Count > 0) {
          var entries = new string[CashMachine.AllMachines.Count];
          for (var i = 0; i < CashMachine.AllMachines.Count; i++) {
            entries[i] = CashMachine.AllMachines[i].DriverDescription;
          }
          cbCashMachine = new Gtk.ComboBox(entries);
        } else {
          cbCashMachine = new Gtk.ComboBox(new[] {"(" + Language.Translate(35397) + ")"});
        }
        // The first entry is always selected. The config button is disabled when machine 0 has no
        // ShowConfigOperation. With the placeholder list, the Count check stops the condition
        // before it indexes AllMachines, so the button stays sensitive. This check runs once here,
        // and selecting another entry later does not re-run it in this method.
        cbCashMachine.Active = 0;
        btCashMachine = new XDctrButtonWT(ButtonType.ConfigOperation, 40, 35);
        if (CashMachine.AllMachines != null && CashMachine.AllMachines.Count > 0 && CashMachine.AllMachines[cbCashMachine.Active].ShowConfigOperation == null) {
          btCashMachine.Sensitive = false;
        }
        machineHBox.PackStart(machineLabel, false, false, 0);
        machineHBox.PackStart(cbCashMachine, false, false, 5);
        machineHBox.PackStart(btCashMachine, false, false, 0);
        vbox5.PackStart(machineHBox, true, true, 5);
      }

      // The TPA machine row uses the same license, protection and fill rules as the cash machine
      // row, with its own machine list. Here the label is centred with 40 pixels of padding. The
      // row is wrapped in an Alignment with zero scale, so it keeps its natural width centred in
      // the tab instead of stretching across it.
      if (SolroMex.IsModuleActive(LicenseModules.Terminal_IntegratedPaymentMachineTpa) && !SolroMex.IsActiveProtectionExpired) {
        var tpaMachineHbox = new Gtk.HBox();
        var tpaLabel = new Gtk.Label(Language.Translate(47379));
        tpaLabel.Xalign = 0.5f;
        if (TpaMachine.AllMachines != null && TpaMachine.AllMachines.Count > 0) {
          var entriesTpa = new string[TpaMachine.AllMachines.Count];
          for (var i = 0; i < TpaMachine.AllMachines.Count; i++) {
            entriesTpa[i] = TpaMachine.AllMachines[i].DriverDescription;
          }
          cbTpaMachine = new Gtk.ComboBox(entriesTpa);
        } else {
          cbTpaMachine = new Gtk.ComboBox(new[] {"(" + Language.Translate(35397) + ")"});
        }
        cbTpaMachine.Active = 0;
        btTpaMachine = new XDctrButtonWT(ButtonType.ConfigOperation, 40, 35);
        // As for the cash machine, the TPA config button is disabled only when a real machine at
        // index 0 has no ShowConfigOperation. The placeholder case keeps it enabled.
        if (TpaMachine.AllMachines != null && TpaMachine.AllMachines.Count > 0 && TpaMachine.AllMachines[cbTpaMachine.Active].ShowConfigOperation == null) {
          btTpaMachine.Sensitive = false;
        }
        tpaMachineHbox.PackStart(tpaLabel, false, false, 40);
        tpaMachineHbox.PackStart(cbTpaMachine, false, false, 5);
        tpaMachineHbox.PackStart(btTpaMachine, false, false, 0);
        var tpaMachineAlignment = new Gtk.Alignment(.5f, .5f, 0f, 0f);
        tpaMachineAlignment.Add(tpaMachineHbox);
        vbox5.PackStart(tpaMachineAlignment, true, true, 5);
      }

      // The document defaults button starts the group packed with PackEnd. Each later PackEnd
      // child goes above the previous one. Tracing the calls gives this order from the bottom edge
      // upward: document defaults, email, language, entity observations, warehouse, license.
      var docTypeHbox = new Gtk.HBox();
      btnDocDefaults = new XDctrButtonWT(ButtonType.Toolbar_IconOriginal);
      btnDocDefaults.Text = Language.Translate(45801);
      docTypeHbox.PackStart(btnDocDefaults, true, true, 5);
      vbox5.PackEnd(docTypeHbox, true, true, 0);

      var emailconfigHbox = new Gtk.HBox();
      btnEmailConfiguration = new XDctrButtonWT(ButtonType.Toolbar_EmailConfig);
      btnEmailConfiguration.Text = Language.Translate(14325);
      emailconfigHbox.PackStart(btnEmailConfiguration, true, true, 5);
      vbox5.PackEnd(emailconfigHbox, true, true, 0);
      // An invisible 1 pixel EventBox with 3 pixels of padding on each side, used as a gap of
      // about 7 pixels between the rows above and the next button. The same variable is reused for
      // two more separators below with 5 pixels of padding.
      var separator = new Gtk.EventBox() { HeightRequest = 1, VisibleWindow = false };
      vbox5.PackStart(separator, false, false, 3);
      var dropboxHbox = new Gtk.HBox();
      // The button text here is a fixed literal and is not passed through Language.Translate like
      // its neighbours. The click handler is attached after Show.
      btnDropboxConfig = new XDctrButtonWT(ButtonType.Toolbar_DropboxConfig) { Text = "Dropbox" };
      dropboxHbox.PackStart(btnDropboxConfig, true, true, 5);
      vbox5.PackStart(dropboxHbox, true, true, 0);

      var mobileDevicesHbox = new Gtk.HBox();
      btnMobileDevicesConfig = new XDctrButtonWT(ButtonType.Toolbar_MobileDevicesConfig) { Text = Language.Translate(39361) };
      mobileDevicesHbox.PackStart(btnMobileDevicesConfig, true, true, 5);
      vbox5.PackStart(mobileDevicesHbox, true, true, 0);

      // The button and its box are always created, and BtnSiTefConfig_Clicked is attached to it
      // after Show. The row is packed only when the protection check passes and the country code
      // is 55. Outside that case the button is never added to the window and so is never shown.
      var sitefHbox = new Gtk.HBox();
      var sitefButton = new XDctrButtonWT(ButtonType.Toolbar_IconOriginal) { Text = "SiTef", };
      sitefHbox.PackStart(sitefButton, true, true, 5);
      if (FunctionValidation.ValidateFunctionActiveProtection() && SolroMex.ClientCountryCode == 55) // só permite configurar sitef no Brasil
        vbox5.PackStart(sitefHbox, true, true, 0);

      // Second screen row. It is built in all cases but packed only when
      // ValidateFunctionActiveProtection returns true, the same gate used for the Dallas key,
      // price table and printer rows below.
      var secondScreenHbox = new Gtk.HBox();
      btnSecondScreenConfig = new XDctrButtonWT(ButtonType.Toolbar_SecondScreenConfig) { Text = Language.Translate(20495) };
      secondScreenHbox.PackStart(btnSecondScreenConfig, true, true, 5);
      if (FunctionValidation.ValidateFunctionActiveProtection())
        vbox5.PackStart(secondScreenHbox, true, true, 0);

      // Each tuple is button text, whether the entry is enabled, and the action to run. The list
      // is built once. The click lambdas below capture it, so entries added later in this method
      // would still appear in the choice dialog.
      var onlineIntegrations = new List<Tuple<string, bool, System.Action>>();

      // In a demo build these integrations are enabled only while a debugger is attached. In any
      // other build they are always enabled. For example, a demo run without a debugger gives five
      // disabled entries, while the first entry, fixed to true, stays enabled.
      var iFoodIntegration = SolroMex.IsDemo ? Debugger.IsAttached : true;

      if (SolroMex.ClientCountryCode == 55) {
        onlineIntegrations.Add(new Tuple<string, bool, System.Action>("IcBox\n(Bina)", true, OnBtnIcBoxConfigClicked));
        onlineIntegrations.Add(new Tuple<string, bool, System.Action>("IFOOD", iFoodIntegration, OnBtnIFoodConfigClicked));
        onlineIntegrations.Add(new Tuple<string, bool, System.Action>("PediZap", iFoodIntegration, OnBtnPediZapConfigClicked));
        onlineIntegrations.Add(new Tuple<string, bool, System.Action>("AnotaAi", iFoodIntegration, OnBtnAnotaAiConfigClicked));
        onlineIntegrations.Add(new Tuple<string, bool, System.Action>("Keeta", iFoodIntegration, OnBtnKeetaConfigClicked));
        onlineIntegrations.Add(new Tuple<string, bool, System.Action>("99Food", iFoodIntegration, OnBtnNinetyNineFoodConfigClicked));
      }

      // No button is created when the list is empty. With one entry, the button takes that entry's
      // text and enabled state and runs its action directly. With more entries, the button opens
      // ShowChoiceUI, which receives the whole list with each entry's enabled flag.
      if (onlineIntegrations.Count > 0) {
        var integrationButton = new XDctrButtonWT(ButtonType.Toolbar_IconOriginal);
        if (onlineIntegrations.Count == 1) {
          integrationButton.Text = onlineIntegrations[0].Item1;
          integrationButton.Sensitive = onlineIntegrations[0].Item2;
          integrationButton.Clicked += _ => onlineIntegrations[0].Item3();
        } else {
          // This text is a literal and is not translated. The same string is used as the button
          // text and, through the lambda, as the title of the choice dialog.
          var integrationButtonText = "Integrações Online";
          integrationButton.Text = integrationButtonText;
          integrationButton.Clicked += _ => new ShowChoiceUI(this, integrationButtonText, onlineIntegrations);
        }
        var integrationHbox = new Gtk.HBox();
        integrationHbox.PackStart(integrationButton, true, true, 5);
        vbox5.PackStart(integrationHbox, true, true, 0);
      }

      var customerItemWeightsHbox = new Gtk.HBox();
      btnCustomerItemWeight = new XDctrButtonWT(ButtonType.Toolbar_IconOriginal) { Text = Language.Translate(40335) };
      customerItemWeightsHbox.PackStart(btnCustomerItemWeight, true, true, 5);
      
      // Dallas key button. The handler first loads the terminal whose number is shown in
      // txtTerminalId at click time. The TerminalBE created first is replaced by the provider's
      // result. If Get throws, the message goes to the console, an info dialog is shown and the
      // handler stops. If Get returns null, nothing opens.
      var dallasKeyHbox = new Gtk.HBox();
      btnDallasConfig = new XDctrButtonWT(ButtonType.Toolbar_SmartCardConfig);
      btnDallasConfig.Text = Language.Translate(40334);
      btnDallasConfig.Clicked += button => {
        TerminalBE terminal = new TerminalBE();
        try {
          terminal = _terminalProvider.Get(txtTerminalId.ValueAsInt);
        } catch (Exception ex) {
          Console.WriteLine("Error loading terminal:" + ex.Message);
          MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(5012));
          return;
        }
        if (terminal != null)
          new DallasKeyConfigUI(this, terminal);
      };
      dallasKeyHbox.PackStart(btnDallasConfig, true, true, 5);
      if (FunctionValidation.ValidateFunctionActiveProtection())
        vbox5.PackStart(dallasKeyHbox, true, true, 0);

      separator = new Gtk.EventBox() { HeightRequest = 1, VisibleWindow = false };
      vbox5.PackStart(separator, false, false, 5);

      var priceListPriorityHbox = new Gtk.HBox();
      btnPriceTablePriorities = new XDctrButtonWT(ButtonType.Toolbar_PriceTablePriorities) {
        Text = Language.Translate(40327)
      };

      // Opens the price table priority editor for the terminal loaded at click time, using the
      // same load and failure handling as the Dallas key button. The editor works on copies, and
      // changes reach the terminal only when the dialog closes with Ok.
      btnPriceTablePriorities.Clicked += a => {
        TerminalBE terminal = new TerminalBE();
        try {
          terminal = _terminalProvider.Get(txtTerminalId.ValueAsInt);
        } catch (Exception ex) {
          Console.WriteLine("Error loading terminal:" + ex.Message);
          MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(5012));
          return;
        }
        if (terminal != null) {
          // Each priority is cloned into priorityList, which the manager edits. Cancelling
          // therefore leaves terminal.TerminalMisc untouched. The manager also receives the
          // session date from GlobalVars.GlobalXConfigBE.
          var priorityList = new List<PriceTablePriorities>();
          foreach (var item in terminal.TerminalMisc.PriceTablePrioritiesList) {
            priorityList.Add(item.Clone());
          }

          var priorityManager = new PriceTablePrioritiesManager(priorityList, Function.GetSessionDateTime(GlobalVars.GlobalXConfigBE));
          var priceTablePriorityUI = new ItemPriceTablePriorityUI(this, priorityManager);
          // Runs when the editor window is destroyed. Any response other than Ok simply drops
          // priorityList, and nothing is saved.
          priceTablePriorityUI.Destroyed += (object i, EventArgs b) => {
            if (priceTablePriorityUI.Response == MessageDG.MessageResponse.Ok) {
              // On Ok, the terminal's list and the shared IniFile.TerminalConfiguration list are
              // both cleared and then refilled. Each item gets a separate clone for each list, so
              // the two lists never share instances. For example, two edited priorities produce
              // four new objects, two per list.
              terminal.TerminalMisc.PriceTablePrioritiesList.Clear();
              IniFile.TerminalConfiguration.TerminalMisc.PriceTablePrioritiesList.Clear();

              foreach (var item in priorityList) {
                terminal.TerminalMisc.PriceTablePrioritiesList.Add(item.Clone());
                IniFile.TerminalConfiguration.TerminalMisc.PriceTablePrioritiesList.Add(item.Clone());
              }

              // The updated terminal is saved through the provider with false as the second
              // argument and is then passed to DataOperationsManager.OnUpdate. The IniFile copy
              // was already updated in memory above.
              _terminalProvider.Save(terminal, false);
              DataOperationsManager.OnUpdate(terminal);
            }
          };
          priceTablePriorityUI.ShowAll();
        }
      };
      priceListPriorityHbox.PackStart(btnPriceTablePriorities, true, true, 5);
      if (FunctionValidation.ValidateFunctionActiveProtection())
        vbox5.PackStart(priceListPriorityHbox, true, true, 0);

      var xPrintersHbox = new Gtk.HBox();
      btnXPrinters = new XDctrButtonWT(ButtonType.Toolbar_XPrinters) { Text = Language.Translate(4134) };
      // XPrinters is read when the button is clicked, so the dialog receives whatever that field
      // holds at that moment, not its value at build time.
      btnXPrinters.Clicked += a => {
        var ui = new TerminalXPrintersUI(this, XPrinters);
        ui.ShowAll();
      };
      xPrintersHbox.PackStart(btnXPrinters, true, true, 5);
      if (FunctionValidation.ValidateFunctionActiveProtection())
        vbox5.PackStart(xPrintersHbox, true, true, 0);

      separator = new Gtk.EventBox() { HeightRequest = 1, VisibleWindow = false };
      vbox5.PackStart(separator, false, false, 5);



      var langConfigHbox = new Gtk.HBox();
      btnLangConfigButton = new XDctrButtonWT(ButtonType.Toolbar_TranslationConfig);
      btnLangConfigButton.Text = Language.Translate(14314);
      // The spin button's double value is cast to int. Because the spin is numeric with step 1,
      // the cast keeps the displayed terminal number. The dialog is created fresh on each click.
      btnLangConfigButton.Clicked += a => new TranslateConfigUI(this, (int)txtTerminalId.Value);
      langConfigHbox.PackStart(btnLangConfigButton, true, true, 5);
      vbox5.PackEnd(langConfigHbox, true, true, 0);

      var entityObsConfigHbox = new Gtk.HBox();
      btnEntityObsConfig = new XDctrButtonWT(ButtonType.Toolbar_TranslationConfig);
      btnEntityObsConfig.Text = Language.Translate(20334);
      btnEntityObsConfig.Clicked += a => new EntityObsConfigUI(this);
      entityObsConfigHbox.PackStart(btnEntityObsConfig, true, true, 5);
      vbox5.PackEnd(entityObsConfigHbox, true, true, 0);

      var warehouseConfigHbox = new Gtk.HBox();
      btnWarehouseConfig = new XDctrButtonWT(ButtonType.Toolbar_WarehouseConfig);
      btnWarehouseConfig.Text = Language.Translate(20523);
      // GetCurrentWarehouseId is called on each click, so the warehouse dialog opens for the
      // selection current at that moment.
      btnWarehouseConfig.Clicked += a => new WarehouseUI(this, GetCurrentWarehouseId());
      warehouseConfigHbox.PackStart(btnWarehouseConfig, true, true, 5);
      vbox5.PackEnd(warehouseConfigHbox, true, true, 0);

      hboxLicense = new Gtk.HBox();
      btnLicense = new XDctrButtonWT(ButtonType.Toolbar_LicenseManager);
      btnLicense.Text = Language.Translate(1077); //Licença
      // License button, with the same load-on-click pattern as the Dallas key: a provider
      // exception shows an info dialog and stops, and a null terminal opens nothing.
      btnLicense.Clicked += a => {
        TerminalBE terminal = new TerminalBE();
        try {
          terminal = _terminalProvider.Get(txtTerminalId.ValueAsInt);
        } catch (Exception ex) {
          Console.WriteLine("Error loading terminal:" + ex.Message);
          MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(5012));
          return;
        }
        if (terminal != null)
          new LicenseUI(this, terminal);        
      };
      hboxLicense.PackStart(btnLicense, true, true, 5);
      vbox5.PackEnd(hboxLicense, true, true, 0);

      // The general tab becomes the first notebook in the left column. Its BoxChild is set to
      // neither expand nor fill, so the notebook keeps its natural height and the two notebooks
      // below follow directly under it.
      notebook1.AddNewTab(Language.Translate(4064), null, vbox5);
      vbox7.Add(notebook1);
      Gtk.Box.BoxChild w129 = (Gtk.Box.BoxChild)vbox7[notebook1];
      w129.Position = 0;
      w129.Expand = false;
      w129.Fill = false;

      // Second left notebook: cash closing options, made of a blind-close check, an attempts
      // count, a cashier block check, a hide-opening check and an error margin.
      notebook2 = new NotebookXD();
      notebook2.Name = "notebook2";
      vbox4 = new Gtk.VBox();
      vbox4.Name = "vbox4";
      vbox4.Spacing = 2;
      vbox4.BorderWidth = 6;

      hboxFC = new Gtk.HBox();
      hboxFC.Name = "hboxFC";
      hboxFC.Spacing = 6;

      // Check button
      ckBlind = new Gtk.CheckButton();
      ckBlind.CanFocus = true;
      ckBlind.Name = "ckBlind";
      ckBlind.Label = Language.Translate(12301);
      ckBlind.DrawIndicator = true;
      ckBlind.UseUnderline = true;
      hboxFC.Add(ckBlind);
      Gtk.Box.BoxChild w155 = (Gtk.Box.BoxChild)hboxFC[ckBlind];
      w155.Position = 0;
      vbox4.Add(hboxFC);
      Gtk.Box.BoxChild w156 = (Gtk.Box.BoxChild)vbox4[hboxFC];
      w156.Position = 0;
      w156.Expand = false;
      w156.Fill = false;

      // Hbox 22
      hbox22 = new Gtk.HBox();
      hbox22.Name = "hbox22";
      hbox22.Spacing = 6;

      // Label
      lbTries = new Gtk.Label();
      lbTries.WidthRequest = 120;
      lbTries.Name = "lbTries";
      lbTries.Xalign = 0F;
      lbTries.Text = Language.Translate(12302);
      hbox22.Add(lbTries);
      Gtk.Box.BoxChild w157 = (Gtk.Box.BoxChild)hbox22[lbTries];
      w157.Position = 0;
      w157.Expand = false;
      w157.Fill = false;

      // Text number Box
      entryTries = new XDctrNumbersWT();
      entryTries.WidthRequest = 0;
      entryTries.Events = ((Gdk.EventMask)(256));
      entryTries.Name = "entryTries";
      entryTries.MaxCharacters = 0;
      entryTries.ShowValidationsIcon = false;
      entryTries.FontSize = 0;
      entryTries.Desabled = false;
      entryTries.AceptNull = false;
      entryTries.AceptNegativeSignal = false;
      entryTries.Height = 0;
      entryTries.Width = 0;
      hbox22.Add(entryTries);
      Gtk.Box.BoxChild w158 = (Gtk.Box.BoxChild)hbox22[entryTries];
      w158.Position = 1;
      vbox4.Add(hbox22);
      Gtk.Box.BoxChild w159 = (Gtk.Box.BoxChild)vbox4[hbox22];
      w159.Position = 1;
      w159.Expand = false;
      w159.Fill = false;

      // Check button
      ckBlockCashier = new Gtk.CheckButton();
      ckBlockCashier.CanFocus = true;
      ckBlockCashier.Name = "ckBlockCashier";
      ckBlockCashier.Label = Language.Translate(12303);
      ckBlockCashier.DrawIndicator = true;
      ckBlockCashier.UseUnderline = true;
      vbox4.Add(ckBlockCashier);
      Gtk.Box.BoxChild w160 = (Gtk.Box.BoxChild)vbox4[ckBlockCashier];
      w160.Position = 2;
      w160.Expand = false;
      w160.Fill = false;

      chkHideCashOpening = new Gtk.CheckButton();
      chkHideCashOpening.CanFocus = true;
      chkHideCashOpening.Name = "chkHideCashOpening";
      chkHideCashOpening.Label = Language.Translate(20450);

      chkHideCashOpening.DrawIndicator = true;
      chkHideCashOpening.UseUnderline = true;
      vbox4.Add(chkHideCashOpening);
      Gtk.Box.BoxChild w165 = (Gtk.Box.BoxChild)vbox4[chkHideCashOpening];
      w165.Position = 3;
      w165.Expand = false;
      w165.Fill = false;

      // Hbox
      hbox23 = new Gtk.HBox();
      hbox23.Name = "hbox23";
      hbox23.Spacing = 6;

      // Label
      lbErrorMarge = new Gtk.Label();
      lbErrorMarge.WidthRequest = 120;
      lbErrorMarge.Name = "lbErrorMarge";
      lbErrorMarge.Xalign = 0F;
      lbErrorMarge.Text = Language.Translate(12304);
      hbox23.Add(lbErrorMarge);
      Gtk.Box.BoxChild w161 = (Gtk.Box.BoxChild)hbox23[lbErrorMarge];
      w161.Position = 0;
      w161.Expand = false;
      w161.Fill = false;

      // Text number Box
      entryMargin = new XDctrNumbersWT();
      entryMargin.WidthRequest = 0;
      entryMargin.Events = ((Gdk.EventMask)(256));
      entryMargin.Name = "entryMargin";
      entryMargin.MaxCharacters = 0;
      entryMargin.ShowValidationsIcon = false;
      entryMargin.FontSize = 0;
      entryMargin.Desabled = false;
      entryMargin.AceptNull = false;
      entryMargin.AceptNegativeSignal = false;
      entryMargin.Height = 0;
      entryMargin.Width = 0;
      hbox23.Add(entryMargin);
      Gtk.Box.BoxChild w162 = (Gtk.Box.BoxChild)hbox23[entryMargin];
      w162.Position = 1;
      vbox4.Add(hbox23);
      Gtk.Box.BoxChild w163 = (Gtk.Box.BoxChild)vbox4[hbox23];
      // Setting Position 3 moves the margin row in front of chkHideCashOpening, which had been
      // placed at 3 earlier. The final order in vbox4 is blind check, attempts, block cashier,
      // margin, hide opening.
      w163.Position = 3;
      w163.Expand = false;
      w163.Fill = false;
      notebook2.AddNewTab(Language.Translate(14385), null, vbox4);
      vbox7.Add(notebook2);
      Gtk.Box.BoxChild w164 = (Gtk.Box.BoxChild)vbox7[notebook2];
      w164.Position = 1;
      w164.Expand = false;
      w164.Fill = false;

      // Third left notebook: a device check button followed by a group of settings for that
      // device.
      notebook3 = new NotebookXD();
      notebook3.Name = "notebook3";
      vbox6 = new Gtk.VBox();
      vbox6.Name = "vbox6";
      vbox6.Spacing = 2;
      vbox6.BorderWidth = 6;

      // Check button
      chkX64 = new Gtk.CheckButton();
      chkX64.CanFocus = true;
      chkX64.Name = "chkX64";
      chkX64.Label = Language.Translate(4077);
      chkX64.DrawIndicator = true;
      chkX64.UseUnderline = true;
      vbox6.Add(chkX64);
      Gtk.Box.BoxChild w167 = (Gtk.Box.BoxChild)vbox6[chkX64];
      w167.Position = 0;
      w167.Expand = false;
      w167.Fill = false;

      // Container child vbox6.Gtk.Box+BoxChild
      vbox3 = new Gtk.VBox();
      vbox3.Name = "vbox3";
      vbox3.Spacing = 6;

      // Container child vbox3.Gtk.Box+BoxChild
      X64Controls = new Gtk.VBox();
      X64Controls.Sensitive = false;
      X64Controls.Name = "X64Controls";
      X64Controls.Spacing = 6;

      // Container child X64Controls.Gtk.Box+BoxChild
      hbox19 = new Gtk.HBox();
      hbox19.Name = "hbox19";
      hbox19.Spacing = 6;

      // Container child hbox19.Gtk.Box+BoxChild
      labelX64Lic = new Gtk.Label();
      labelX64Lic.WidthRequest = 60;
      labelX64Lic.Name = "labelX64Lic";
      labelX64Lic.Xalign = 0F;
      labelX64Lic.LabelProp = Language.Translate(4078);
      hbox19.Add(labelX64Lic);
      Gtk.Box.BoxChild w170 = (Gtk.Box.BoxChild)hbox19[labelX64Lic];
      w170.Position = 0;
      w170.Expand = false;
      w170.Fill = false;

      // Container child hbox19.Gtk.Box+BoxChild
      entryX64Lic = new XDctrTextWT();
      entryX64Lic.Events = ((Gdk.EventMask)(256));
      entryX64Lic.Name = "entryX64Lic";
      entryX64Lic.MaxCharacters = 0;
      entryX64Lic.Text = "";
      entryX64Lic.ShowValidationsIcon = false;
      entryX64Lic.Desabled = false;
      entryX64Lic.AceptNull = false;
      entryX64Lic.FontSize = 0;
      entryX64Lic.Height = 0;
      entryX64Lic.Width = 0;
      hbox19.Add(entryX64Lic);
      Gtk.Box.BoxChild w171 = (Gtk.Box.BoxChild)hbox19[entryX64Lic];
      w171.Position = 1;
      X64Controls.Add(hbox19);
      Gtk.Box.BoxChild w172 = (Gtk.Box.BoxChild)X64Controls[hbox19];
      w172.Position = 0;
      w172.Expand = false;
      w172.Fill = false;

      // Container child X64Controls.Gtk.Box+BoxChild
      hbox24 = new Gtk.HBox();
      hbox24.Name = "hbox24";
      hbox24.Spacing = 6;

      // Container child hbox24.Gtk.Box+BoxChild
      labelX64Port = new Gtk.Label();
      labelX64Port.WidthRequest = 60;
      labelX64Port.Name = "labelX64Port";
      labelX64Port.Xalign = 0F;
      labelX64Port.LabelProp = Language.Translate(4079);
      hbox24.Add(labelX64Port);
      Gtk.Box.BoxChild w174 = (Gtk.Box.BoxChild)hbox24[labelX64Port];
      w174.Position = 0;
      w174.Expand = false;
      w174.Fill = false;

      // Container child hbox24.Gtk.Box+BoxChild
      cmbX64Port = Gtk.ComboBoxEntry.NewText();
      cmbX64Port.Name = "cmbX64Port";
      hbox24.Add(cmbX64Port);
      Gtk.Box.BoxChild w175 = (Gtk.Box.BoxChild)hbox24[cmbX64Port];
      w175.Position = 1;
      w175.Expand = false;
      w175.Fill = false;
      X64Controls.Add(hbox24);
      Gtk.Box.BoxChild w176 = (Gtk.Box.BoxChild)X64Controls[hbox24];
      w176.Position = 1;
      w176.Expand = false;
      w176.Fill = false;

      // Container child X64Controls.Gtk.Box+BoxChild
      hbox25 = new Gtk.HBox();
      hbox25.Name = "hbox25";
      hbox25.Spacing = 6;

      // Container child hbox25.Gtk.Box+BoxChild
      lblX64Speed = new Gtk.Label();
      lblX64Speed.WidthRequest = 60;
      lblX64Speed.Name = "lblX64Speed";
      lblX64Speed.Xalign = 0F;
      lblX64Speed.LabelProp = Language.Translate(4080);
      hbox25.Add(lblX64Speed);
      Gtk.Box.BoxChild w177 = (Gtk.Box.BoxChild)hbox25[lblX64Speed];
      w177.Position = 0;
      w177.Expand = false;
      w177.Fill = false;

      // Container child hbox25.Gtk.Box+BoxChild
      cmbX64Speed = Gtk.ComboBox.NewText();
      cmbX64Speed.Name = "cmbX64Speed";
      hbox25.Add(cmbX64Speed);
      Gtk.Box.BoxChild w178 = (Gtk.Box.BoxChild)hbox25[cmbX64Speed];
      w178.Position = 1;
      X64Controls.Add(hbox25);
      Gtk.Box.BoxChild w179 = (Gtk.Box.BoxChild)X64Controls[hbox25];
      w179.Position = 2;
      w179.Expand = false;
      w179.Fill = false;

      // Container child X64Controls.Gtk.Box+BoxChild
      hbox26 = new Gtk.HBox();
      hbox26.Name = "hbox26";
      hbox26.Spacing = 6;

      // Container child hbox26.Gtk.Box+BoxChild
      fixed1 = new Gtk.Fixed();
      fixed1.WidthRequest = 60;
      fixed1.Name = "fixed1";
      fixed1.HasWindow = false;
      hbox26.Add(fixed1);
      Gtk.Box.BoxChild w180 = (Gtk.Box.BoxChild)hbox26[fixed1];
      w180.Position = 0;
      w180.Expand = false;
      w180.Fill = false;

      // Container child hbox26.Gtk.Box+BoxChild
      buttonX64Advanced = new XDctrButtonWT();
      buttonX64Advanced.Name = "buttonX64Advanced";
      buttonX64Advanced.Text = Language.Translate(4081);
      hbox26.Add(buttonX64Advanced);
      Gtk.Box.BoxChild w181 = (Gtk.Box.BoxChild)hbox26[buttonX64Advanced];
      w181.Position = 1;
      X64Controls.Add(hbox26);
      Gtk.Box.BoxChild w182 = (Gtk.Box.BoxChild)X64Controls[hbox26];
      w182.Position = 3;
      w182.Expand = false;
      w182.Fill = false;
      vbox3.Add(X64Controls);
      Gtk.Box.BoxChild w183 = (Gtk.Box.BoxChild)vbox3[X64Controls];
      w183.PackType = ((Gtk.PackType)(1));
      w183.Position = 0;
      w183.Expand = false;
      w183.Fill = false;
      vbox6.Add(vbox3);
      Gtk.Box.BoxChild w184 = (Gtk.Box.BoxChild)vbox6[vbox3];
      w184.Position = 1;
      w184.Expand = false;
      w184.Fill = false;
      notebook3.AddNewTab(Language.Translate(1012), null, vbox6);
      vbox7.Add(notebook3);
      Gtk.Box.BoxChild w185 = (Gtk.Box.BoxChild)vbox7[notebook3];
      w185.Position = 2;
      w185.Expand = false;
      w185.Fill = false;
      hbox1.Add(vbox7);
      Gtk.Box.BoxChild w186 = (Gtk.Box.BoxChild)hbox1[vbox7];
      w186.Position = 0;
      w186.Expand = false;
      w186.Fill = false;

      // Container child hbox1.Gtk.Box+BoxChild
      vbox8 = new Gtk.VBox();
      vbox8.Name = "vbox8";
      vbox8.Spacing = 6;

      // Container child vbox8.Gtk.Box+BoxChild
      notebook4 = new NotebookXD();
      notebook4.Name = "notebook4";

      // Container child notebook4.Gtk.Notebook+NotebookChild
      table4 = new Gtk.Table(8, 7, false);
      table4.Name = "table4";
      table4.RowSpacing = ((uint)(6));
      table4.ColumnSpacing = ((uint)(6));
      table4.BorderWidth = ((uint)(6));

      // Container child table4.Gtk.Table+TableChild
      cmbDisplayDriver = Gtk.ComboBox.NewText();
      cmbDisplayDriver.WidthRequest = 130;
      cmbDisplayDriver.Name = "cmbDisplayDriver";
      table4.Add(cmbDisplayDriver);
      Gtk.Table.TableChild w187 = ((Gtk.Table.TableChild)(table4[cmbDisplayDriver]));
      w187.TopAttach = ((uint)(5));
      w187.BottomAttach = ((uint)(6));
      w187.LeftAttach = ((uint)(2));
      w187.RightAttach = ((uint)(3));
      w187.XOptions = ((Gtk.AttachOptions)(4));
      w187.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      cmbDrawerDriver = Gtk.ComboBox.NewText();
      cmbDrawerDriver.WidthRequest = 130;
      cmbDrawerDriver.Name = "cmbDrawerDriver";
      table4.Add(cmbDrawerDriver);
      Gtk.Table.TableChild w188 = ((Gtk.Table.TableChild)(table4[cmbDrawerDriver]));
      w188.TopAttach = ((uint)(4));
      w188.BottomAttach = ((uint)(5));
      w188.LeftAttach = ((uint)(2));
      w188.RightAttach = ((uint)(3));
      w188.XOptions = ((Gtk.AttachOptions)(4));
      w188.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      cmbOtherDriver = Gtk.ComboBox.NewText();
      cmbOtherDriver.WidthRequest = 130;
      cmbOtherDriver.Name = "cmbOtherDriver";
      table4.Add(cmbOtherDriver);
      Gtk.Table.TableChild w189 = ((Gtk.Table.TableChild)(table4[cmbOtherDriver]));
      w189.TopAttach = ((uint)(3));
      w189.BottomAttach = ((uint)(4));
      w189.LeftAttach = ((uint)(2));
      w189.RightAttach = ((uint)(3));
      w189.XOptions = ((Gtk.AttachOptions)(4));
      w189.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      cmbOtherPort = Gtk.ComboBoxEntry.NewText();
      cmbOtherPort.WidthRequest = 150;
      cmbOtherPort.Name = "cmbOtherPort";
      table4.Add(cmbOtherPort);
      Gtk.Table.TableChild w190 = ((Gtk.Table.TableChild)(table4[cmbOtherPort]));
      w190.TopAttach = ((uint)(3));
      w190.BottomAttach = ((uint)(4));
      w190.LeftAttach = ((uint)(3));
      w190.RightAttach = ((uint)(4));
      w190.XOptions = ((Gtk.AttachOptions)(4));
      w190.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      cmbScannerPort = Gtk.ComboBoxEntry.NewText();
      cmbScannerPort.WidthRequest = 150;
      cmbScannerPort.Name = "cmbScannerPort";
      table4.Add(cmbScannerPort);
      Gtk.Table.TableChild w191 = ((Gtk.Table.TableChild)(table4[cmbScannerPort]));
      w191.TopAttach = ((uint)(7));
      w191.BottomAttach = ((uint)(8));
      w191.LeftAttach = ((uint)(3));
      w191.RightAttach = ((uint)(4));
      w191.XOptions = ((Gtk.AttachOptions)(4));
      w191.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      cmbVideoPort = Gtk.ComboBoxEntry.NewText();
      cmbVideoPort.WidthRequest = 150;
      cmbVideoPort.Name = "cmbVideoPort";
      table4.Add(cmbVideoPort);
      Gtk.Table.TableChild w192 = ((Gtk.Table.TableChild)(table4[cmbVideoPort]));
      w192.TopAttach = ((uint)(8));
      w192.BottomAttach = ((uint)(9));
      w192.LeftAttach = ((uint)(3));
      w192.RightAttach = ((uint)(4));
      w192.XOptions = ((Gtk.AttachOptions)(4));
      w192.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      cmbSubTotalDriver = Gtk.ComboBox.NewText();
      cmbSubTotalDriver.WidthRequest = 130;
      cmbSubTotalDriver.Name = "cmbSubTotalDriver";
      table4.Add(cmbSubTotalDriver);
      Gtk.Table.TableChild w193 = ((Gtk.Table.TableChild)(table4[cmbSubTotalDriver]));
      w193.TopAttach = ((uint)(1));
      w193.BottomAttach = ((uint)(2));
      w193.LeftAttach = ((uint)(2));
      w193.RightAttach = ((uint)(3));
      w193.XOptions = ((Gtk.AttachOptions)(4));
      w193.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      cmbSubTotalPort = Gtk.ComboBoxEntry.NewText();
      cmbSubTotalPort.WidthRequest = 150;
      cmbSubTotalPort.Name = "cmbSubTotalPort";
      table4.Add(cmbSubTotalPort);
      Gtk.Table.TableChild w194 = ((Gtk.Table.TableChild)(table4[cmbSubTotalPort]));
      w194.TopAttach = ((uint)(1));
      w194.BottomAttach = ((uint)(2));
      w194.LeftAttach = ((uint)(3));
      w194.RightAttach = ((uint)(4));
      w194.XOptions = ((Gtk.AttachOptions)(4));
      w194.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      cmbTotalDriver = Gtk.ComboBox.NewText();
      cmbTotalDriver.WidthRequest = 130;
      cmbTotalDriver.Name = "cmbTotalDriver";
      table4.Add(cmbTotalDriver);
      Gtk.Table.TableChild w195 = ((Gtk.Table.TableChild)(table4[cmbTotalDriver]));
      w195.TopAttach = ((uint)(2));
      w195.BottomAttach = ((uint)(3));
      w195.LeftAttach = ((uint)(2));
      w195.RightAttach = ((uint)(3));
      w195.XOptions = ((Gtk.AttachOptions)(4));
      w195.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      cmbTotalPort = Gtk.ComboBoxEntry.NewText();
      cmbTotalPort.WidthRequest = 150;
      cmbTotalPort.Name = "cmbTotalPort";
      table4.Add(cmbTotalPort);
      Gtk.Table.TableChild w196 = ((Gtk.Table.TableChild)(table4[cmbTotalPort]));
      w196.TopAttach = ((uint)(2));
      w196.BottomAttach = ((uint)(3));
      w196.LeftAttach = ((uint)(3));
      w196.RightAttach = ((uint)(4));
      w196.XOptions = ((Gtk.AttachOptions)(4));
      w196.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      cmbTradeBalanceDriver = Gtk.ComboBox.NewText();
      cmbTradeBalanceDriver.WidthRequest = 130;
      cmbTradeBalanceDriver.Name = "cmbTradeBalanceDriver";
      // The trade balance driver, its port combo and its label are all insensitive when the
      // protection has expired. The row is still shown and only cannot be used.
      cmbTradeBalanceDriver.Sensitive = !SolroMex.IsActiveProtectionExpired;
      table4.Add(cmbTradeBalanceDriver);
      Gtk.Table.TableChild w197 = ((Gtk.Table.TableChild)(table4[cmbTradeBalanceDriver]));
      w197.TopAttach = ((uint)(6));
      w197.BottomAttach = ((uint)(7));
      w197.LeftAttach = ((uint)(2));
      w197.RightAttach = ((uint)(3));
      w197.XOptions = ((Gtk.AttachOptions)(4));
      w197.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      entryOtherTerminal = new XDctrNumbersWT();
      entryOtherTerminal.WidthRequest = 50;
      entryOtherTerminal.Events = ((Gdk.EventMask)(256));
      entryOtherTerminal.Name = "entryOtherTerminal";
      entryOtherTerminal.MaxCharacters = 0;
      entryOtherTerminal.ShowValidationsIcon = false;
      entryOtherTerminal.FontSize = 0;
      entryOtherTerminal.Desabled = false;
      entryOtherTerminal.AceptNull = false;
      entryOtherTerminal.AceptNegativeSignal = false;
      entryOtherTerminal.Height = 0;
      entryOtherTerminal.Width = 0;
      table4.Add(entryOtherTerminal);
      Gtk.Table.TableChild w198 = ((Gtk.Table.TableChild)(table4[entryOtherTerminal]));
      w198.TopAttach = ((uint)(3));
      w198.BottomAttach = ((uint)(4));
      w198.LeftAttach = ((uint)(1));
      w198.RightAttach = ((uint)(2));
      w198.XOptions = ((Gtk.AttachOptions)(4));
      w198.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      entrySubTotalTerminal = new XDctrNumbersWT();
      entrySubTotalTerminal.WidthRequest = 50;
      entrySubTotalTerminal.Events = ((Gdk.EventMask)(256));
      entrySubTotalTerminal.Name = "entrySubTotalTerminal";
      entrySubTotalTerminal.MaxCharacters = 0;
      entrySubTotalTerminal.ShowValidationsIcon = false;
      entrySubTotalTerminal.FontSize = 0;
      entrySubTotalTerminal.Desabled = false;
      entrySubTotalTerminal.AceptNull = false;
      entrySubTotalTerminal.AceptNegativeSignal = false;
      entrySubTotalTerminal.Height = 0;
      entrySubTotalTerminal.Width = 0;
      table4.Add(entrySubTotalTerminal);
      Gtk.Table.TableChild w199 = ((Gtk.Table.TableChild)(table4[entrySubTotalTerminal]));
      w199.TopAttach = ((uint)(1));
      w199.BottomAttach = ((uint)(2));
      w199.LeftAttach = ((uint)(1));
      w199.RightAttach = ((uint)(2));
      w199.XOptions = ((Gtk.AttachOptions)(4));
      w199.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      entryTotalTerminal = new XDctrNumbersWT();
      entryTotalTerminal.WidthRequest = 50;
      entryTotalTerminal.Events = ((Gdk.EventMask)(256));
      entryTotalTerminal.Name = "entryTotalTerminal";
      entryTotalTerminal.MaxCharacters = 0;
      entryTotalTerminal.ShowValidationsIcon = false;
      entryTotalTerminal.FontSize = 0;
      entryTotalTerminal.Desabled = false;
      entryTotalTerminal.AceptNull = false;
      entryTotalTerminal.AceptNegativeSignal = false;
      entryTotalTerminal.Height = 0;
      entryTotalTerminal.Width = 0;
      table4.Add(entryTotalTerminal);
      Gtk.Table.TableChild w200 = ((Gtk.Table.TableChild)(table4[entryTotalTerminal]));
      w200.TopAttach = ((uint)(2));
      w200.BottomAttach = ((uint)(3));
      w200.LeftAttach = ((uint)(1));
      w200.RightAttach = ((uint)(2));
      w200.XOptions = ((Gtk.AttachOptions)(4));
      w200.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      fixed10 = new Gtk.Fixed();
      fixed10.WidthRequest = 50;
      fixed10.Name = "fixed10";
      fixed10.HasWindow = false;

      // Container child fixed10.Gtk.Fixed+FixedChild
      btDisplayAdd = new XDctrButtonWT((RalnoRa.Utils.ButtonType)9);
      btDisplayAdd.Name = "btDisplayAdd";
      btDisplayAdd.HeightRequest = ViewUtils.scaleHeight(35);
      btDisplayAdd.Text = Language.Translate(4110);
      fixed10.Add(btDisplayAdd);
      table4.Add(fixed10);
      Gtk.Table.TableChild w202 = ((Gtk.Table.TableChild)(table4[fixed10]));
      w202.TopAttach = ((uint)(5));
      w202.BottomAttach = ((uint)(6));
      w202.LeftAttach = ((uint)(4));
      w202.RightAttach = ((uint)(5));
      w202.XOptions = ((Gtk.AttachOptions)(4));
      w202.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      fixed11 = new Gtk.Fixed();
      fixed11.WidthRequest = 50;
      fixed11.Name = "fixed11";
      fixed11.HasWindow = false;
      table4.Add(fixed11);
      Gtk.Table.TableChild w204 = ((Gtk.Table.TableChild)(table4[fixed11]));
      w204.TopAttach = ((uint)(6));
      w204.BottomAttach = ((uint)(7));
      w204.LeftAttach = ((uint)(4));
      w204.RightAttach = ((uint)(5));
      w204.XOptions = ((Gtk.AttachOptions)(4));
      w204.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      fixed13 = new Gtk.Fixed();
      fixed13.WidthRequest = 50;
      fixed13.Name = "fixed13";
      fixed13.HasWindow = false;

      // Container child fixed13.Gtk.Fixed+FixedChild
      Gtk.Alignment imageAlignment = new Gtk.Alignment(.5f, .5f, 0, 0);
      Gtk.HBox imageHBox = new Gtk.HBox { Spacing = 2 };
      Gtk.Image imageForButton = new Gtk.Image();
      imageHBox.Add(imageForButton);
      Gtk.Label labelForButton = new Gtk.Label();
      imageHBox.Add(labelForButton);
      imageAlignment.Add(imageHBox);
      Gtk.Fixed.FixedChild w205 = ((Gtk.Fixed.FixedChild)(fixed13[btDisplayAdd]));
      w205.X = 1;
      table4.Add(fixed13);
      Gtk.Table.TableChild w206 = ((Gtk.Table.TableChild)(table4[fixed13]));
      w206.TopAttach = ((uint)(5));
      w206.BottomAttach = ((uint)(6));
      w206.LeftAttach = ((uint)(5));
      w206.RightAttach = ((uint)(6));
      w206.XOptions = ((Gtk.AttachOptions)(4));
      w206.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      fixed14 = new Gtk.Fixed();
      fixed14.WidthRequest = 50;
      fixed14.Name = "fixed14";
      fixed14.HasWindow = false;
      table4.Add(fixed14);
      Gtk.Table.TableChild w208 = ((Gtk.Table.TableChild)(table4[fixed14]));
      w208.TopAttach = ((uint)(6));
      w208.BottomAttach = ((uint)(7));
      w208.LeftAttach = ((uint)(5));
      w208.RightAttach = ((uint)(6));
      w208.XOptions = ((Gtk.AttachOptions)(4));
      w208.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      fixed15 = new Gtk.Fixed();
      fixed15.WidthRequest = 50;
      fixed15.Name = "fixed15";
      fixed15.HasWindow = false;

      // Container child fixed15.Gtk.Fixed+FixedChild
      buttonExtraPrinters = new XDctrButtonWT((RalnoRa.Utils.ButtonType)9);
      buttonExtraPrinters.HeightRequest = ViewUtils.scaleHeight(35);
      buttonExtraPrinters.Sensitive = false;
      buttonExtraPrinters.Name = "buttonExtraPrinters";
      buttonExtraPrinters.Text = Language.Translate(40409); //"Marcar impresoras";
      fixed15.Add(buttonExtraPrinters);
      table4.Add(fixed15);
      Gtk.Table.TableChild w210 = ((Gtk.Table.TableChild)(table4[fixed15]));
      w210.TopAttach = ((uint)(4));
      w210.BottomAttach = ((uint)(5));
      w210.LeftAttach = ((uint)(4));
      w210.RightAttach = ((uint)(5));
      w210.XOptions = ((Gtk.AttachOptions)(4));
      w210.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      fixed16 = new Gtk.Fixed();
      fixed16.WidthRequest = 50;
      fixed16.Name = "fixed16";
      fixed16.HasWindow = false;

      // Container child fixed16.Gtk.Fixed+FixedChild
      Gtk.Alignment imageAlignment1 = new Gtk.Alignment(.5f, .5f, 0, 0);
      Gtk.HBox imageHBox1 = new Gtk.HBox { Spacing = 2 };
      Gtk.Image imageForButton1 = new Gtk.Image();
      imageHBox1.Add(imageForButton1);
      Gtk.Label labelForButton1 = new Gtk.Label();
      imageHBox1.Add(labelForButton1);
      imageAlignment1.Add(imageHBox1);
      Gtk.Fixed.FixedChild w209 = ((Gtk.Fixed.FixedChild)(fixed16[buttonExtraPrinters]));
      w209.X = 1;
      table4.Add(fixed16);
      Gtk.Table.TableChild w212 = ((Gtk.Table.TableChild)(table4[fixed16]));
      w212.TopAttach = ((uint)(4));
      w212.BottomAttach = ((uint)(5));
      w212.LeftAttach = ((uint)(5));
      w212.RightAttach = ((uint)(6));
      w212.XOptions = ((Gtk.AttachOptions)(4));
      w212.YOptions = ((Gtk.AttachOptions)(4));

      // Empty 50 pixel Fixed placeholders fill cells that have no input. By row and column these
      // are (4,1), (5,1), (6,1), (7,1), (7,2) and (7,4), plus fixed11 at (6,4) and fixed14 at
      // (6,5) above. They keep the grid's cells sized where a row has fewer inputs.
      fixed3 = new Gtk.Fixed();
      fixed3.WidthRequest = 50;
      fixed3.Name = "fixed3";
      fixed3.HasWindow = false;
      table4.Add(fixed3);
      Gtk.Table.TableChild w214 = ((Gtk.Table.TableChild)(table4[fixed3]));
      w214.TopAttach = ((uint)(4));
      w214.BottomAttach = ((uint)(5));
      w214.LeftAttach = ((uint)(1));
      w214.RightAttach = ((uint)(2));
      w214.XOptions = ((Gtk.AttachOptions)(4));
      w214.YOptions = ((Gtk.AttachOptions)(4));

      fixed4 = new Gtk.Fixed();
      fixed4.WidthRequest = 50;
      fixed4.Name = "fixed4";
      fixed4.HasWindow = false;
      table4.Add(fixed4);
      Gtk.Table.TableChild w215 = ((Gtk.Table.TableChild)(table4[fixed4]));
      w215.TopAttach = ((uint)(5));
      w215.BottomAttach = ((uint)(6));
      w215.LeftAttach = ((uint)(1));
      w215.RightAttach = ((uint)(2));
      w215.XOptions = ((Gtk.AttachOptions)(4));
      w215.YOptions = ((Gtk.AttachOptions)(4));

      fixed5 = new Gtk.Fixed();
      fixed5.WidthRequest = 50;
      fixed5.Name = "fixed5";
      fixed5.HasWindow = false;
      table4.Add(fixed5);
      Gtk.Table.TableChild w216 = ((Gtk.Table.TableChild)(table4[fixed5]));
      w216.TopAttach = ((uint)(6));
      w216.BottomAttach = ((uint)(7));
      w216.LeftAttach = ((uint)(1));
      w216.RightAttach = ((uint)(2));
      w216.XOptions = ((Gtk.AttachOptions)(4));
      w216.YOptions = ((Gtk.AttachOptions)(4));

      fixed6 = new Gtk.Fixed();
      fixed6.WidthRequest = 50;
      fixed6.Name = "fixed6";
      fixed6.HasWindow = false;
      table4.Add(fixed6);
      Gtk.Table.TableChild w217 = ((Gtk.Table.TableChild)(table4[fixed6]));
      w217.TopAttach = ((uint)(7));
      w217.BottomAttach = ((uint)(8));
      w217.LeftAttach = ((uint)(1));
      w217.RightAttach = ((uint)(2));
      w217.XOptions = ((Gtk.AttachOptions)(4));
      w217.YOptions = ((Gtk.AttachOptions)(4));

      fixed7 = new Gtk.Fixed();
      fixed7.WidthRequest = 50;
      fixed7.Name = "fixed7";
      fixed7.HasWindow = false;
      table4.Add(fixed7);
      Gtk.Table.TableChild w218 = ((Gtk.Table.TableChild)(table4[fixed7]));
      w218.TopAttach = ((uint)(7));
      w218.BottomAttach = ((uint)(8));
      w218.LeftAttach = ((uint)(2));
      w218.RightAttach = ((uint)(3));
      w218.XOptions = ((Gtk.AttachOptions)(4));
      w218.YOptions = ((Gtk.AttachOptions)(4));

      fixed9 = new Gtk.Fixed();
      fixed9.WidthRequest = 50;
      fixed9.Name = "fixed9";
      fixed9.HasWindow = false;
      table4.Add(fixed9);
      Gtk.Table.TableChild w219 = ((Gtk.Table.TableChild)(table4[fixed9]));
      w219.TopAttach = ((uint)(7));
      w219.BottomAttach = ((uint)(8));
      w219.LeftAttach = ((uint)(4));
      w219.RightAttach = ((uint)(5));
      w219.XOptions = ((Gtk.AttachOptions)(4));
      w219.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      hbox30 = new Gtk.HBox();
      hbox30.Name = "hbox30";
      hbox30.Spacing = 2;
      cmbTradeBalancePort = Gtk.ComboBoxEntry.NewText();
      cmbTradeBalancePort.WidthRequest = 150;
      cmbTradeBalancePort.Name = "cmbTradeBalancePort";
      cmbTradeBalancePort.Sensitive = !SolroMex.IsActiveProtectionExpired;
      hbox30.Add(cmbTradeBalancePort);
      Gtk.Box.BoxChild w220 = ((Gtk.Box.BoxChild)(hbox30[cmbTradeBalancePort]));
      w220.Position = 0;
      w220.Expand = false;
      w220.Fill = false;
      table4.Add(hbox30);
      Gtk.Table.TableChild w221 = ((Gtk.Table.TableChild)(table4[hbox30]));
      w221.TopAttach = ((uint)(6));
      w221.BottomAttach = ((uint)(7));
      w221.LeftAttach = ((uint)(3));
      w221.RightAttach = ((uint)(4));
      w221.XOptions = ((Gtk.AttachOptions)(4));
      w221.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      hbox31 = new Gtk.HBox();
      hbox31.Name = "hbox31";
      hbox31.Spacing = 2;

      // Container child hbox31.Gtk.Box+BoxChild
      cmbDisplayPort = Gtk.ComboBoxEntry.NewText();
      cmbDisplayPort.WidthRequest = 150;
      cmbDisplayPort.Name = "cmbDisplayPort";
      hbox31.Add(cmbDisplayPort);
      Gtk.Box.BoxChild w222 = ((Gtk.Box.BoxChild)(hbox31[cmbDisplayPort]));
      w222.Position = 0;
      w222.Expand = false;
      w222.Fill = false;
      table4.Add(hbox31);
      Gtk.Table.TableChild w223 = ((Gtk.Table.TableChild)(table4[hbox31]));
      w223.TopAttach = ((uint)(5));
      w223.BottomAttach = ((uint)(6));
      w223.LeftAttach = ((uint)(3));
      w223.RightAttach = ((uint)(4));
      w223.XOptions = ((Gtk.AttachOptions)(4));
      w223.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      hbox32 = new Gtk.HBox();
      hbox32.Name = "hbox32";
      hbox32.Spacing = 2;

      // Container child hbox32.Gtk.Box+BoxChild
      cmbDrawerPort = Gtk.ComboBoxEntry.NewText();
      cmbDrawerPort.WidthRequest = 150;
      cmbDrawerPort.Name = "cmbDrawerPort";
      hbox32.Add(cmbDrawerPort);
      Gtk.Box.BoxChild w224 = ((Gtk.Box.BoxChild)(hbox32[cmbDrawerPort]));
      w224.Position = 0;
      w224.Expand = false;
      w224.Fill = false;
      table4.Add(hbox32);
      Gtk.Table.TableChild w225 = ((Gtk.Table.TableChild)(table4[hbox32]));
      w225.TopAttach = ((uint)(4));
      w225.BottomAttach = ((uint)(5));
      w225.LeftAttach = ((uint)(3));
      w225.RightAttach = ((uint)(4));
      w225.XOptions = ((Gtk.AttachOptions)(4));
      w225.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      labelCloses = new Gtk.Label();
      labelCloses.Name = "labelCloses";
      labelCloses.Xalign = 0F;
      labelCloses.LabelProp = Language.Translate(4091); //"Fechos";
      table4.Add(labelCloses);
      Gtk.Table.TableChild w226 = ((Gtk.Table.TableChild)(table4[labelCloses]));
      w226.TopAttach = ((uint)(3));
      w226.BottomAttach = ((uint)(4));
      w226.XOptions = ((Gtk.AttachOptions)(4));
      w226.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      labelDisplay = new Gtk.Label();
      labelDisplay.Name = "labelDisplay";
      labelDisplay.Xalign = 0F;
      labelDisplay.LabelProp = Language.Translate(4093); //"Visor";
      table4.Add(labelDisplay);
      Gtk.Table.TableChild w227 = ((Gtk.Table.TableChild)(table4[labelDisplay]));
      w227.TopAttach = ((uint)(5));
      w227.BottomAttach = ((uint)(6));
      w227.XOptions = ((Gtk.AttachOptions)(4));
      w227.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      labelDrawer = new Gtk.Label();
      labelDrawer.Name = "labelDrawer";
      labelDrawer.Xalign = 0F;
      labelDrawer.LabelProp = Language.Translate(4092); //"Gaveta";
      table4.Add(labelDrawer);
      Gtk.Table.TableChild w228 = ((Gtk.Table.TableChild)(table4[labelDrawer]));
      w228.TopAttach = ((uint)(4));
      w228.BottomAttach = ((uint)(5));
      w228.XOptions = ((Gtk.AttachOptions)(4));
      w228.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      labelDriver = new Gtk.Label();
      labelDriver.WidthRequest = 130;
      labelDriver.Name = "labelDriver";
      labelDriver.LabelProp = Language.Translate(4084); //"Driver";
      table4.Add(labelDriver);
      Gtk.Table.TableChild w229 = ((Gtk.Table.TableChild)(table4[labelDriver]));
      w229.LeftAttach = ((uint)(2));
      w229.RightAttach = ((uint)(3));
      w229.XOptions = ((Gtk.AttachOptions)(4));
      w229.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      labelPort = new Gtk.Label();
      labelPort.WidthRequest = 50;
      labelPort.Name = "labelPort";
      labelPort.LabelProp = Language.Translate(4085); //"Porta";
      table4.Add(labelPort);
      Gtk.Table.TableChild w230 = ((Gtk.Table.TableChild)(table4[labelPort]));
      w230.LeftAttach = ((uint)(3));
      w230.RightAttach = ((uint)(4));
      w230.XOptions = ((Gtk.AttachOptions)(4));
      w230.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      labelPrintingCopies = new Gtk.Label();
      labelPrintingCopies.WidthRequest = 75;
      labelPrintingCopies.Name = "labelPrintingCopies";
      labelPrintingCopies.LabelProp = Language.Translate(4087); //"Cópias";
      table4.Add(labelPrintingCopies);
      Gtk.Table.TableChild w231 = ((Gtk.Table.TableChild)(table4[labelPrintingCopies]));
      w231.LeftAttach = ((uint)(5));
      w231.RightAttach = ((uint)(6));
      w231.XOptions = ((Gtk.AttachOptions)(4));
      w231.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      labelReports = new Gtk.Label();
      labelReports.WidthRequest = 150;
      labelReports.Name = "labelReports";
      labelReports.LabelProp = Language.Translate(4086); //"Relatórios";
      table4.Add(labelReports);
      Gtk.Table.TableChild w232 = ((Gtk.Table.TableChild)(table4[labelReports]));
      w232.LeftAttach = ((uint)(4));
      w232.RightAttach = ((uint)(5));
      w232.XOptions = ((Gtk.AttachOptions)(4));
      w232.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      labelSubtotals = new Gtk.Label();
      labelSubtotals.Name = "labelSubtotals";
      labelSubtotals.Xalign = 0F;
      labelSubtotals.LabelProp = Language.Translate(4089); //"Subtotais";
      table4.Add(labelSubtotals);
      Gtk.Table.TableChild w233 = ((Gtk.Table.TableChild)(table4[labelSubtotals]));
      w233.TopAttach = ((uint)(1));
      w233.BottomAttach = ((uint)(2));
      w233.XOptions = ((Gtk.AttachOptions)(4));
      w233.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      labelTerminalPrinter = new Gtk.Label();
      labelTerminalPrinter.WidthRequest = 70;
      labelTerminalPrinter.Name = "labelTerminalPrinter";
      labelTerminalPrinter.LabelProp = Language.Translate(4083); //"Impressora";
      table4.Add(labelTerminalPrinter);
      Gtk.Table.TableChild w234 = ((Gtk.Table.TableChild)(table4[labelTerminalPrinter]));
      w234.LeftAttach = ((uint)(1));
      w234.RightAttach = ((uint)(2));
      w234.XOptions = ((Gtk.AttachOptions)(4));
      w234.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      labelTotals = new Gtk.Label();
      labelTotals.Name = "labelTotals";
      labelTotals.Xalign = 0F;
      labelTotals.LabelProp = Language.Translate(4090); //"Totais";
      table4.Add(labelTotals);
      Gtk.Table.TableChild w235 = ((Gtk.Table.TableChild)(table4[labelTotals]));
      w235.TopAttach = ((uint)(2));
      w235.BottomAttach = ((uint)(3));
      w235.XOptions = ((Gtk.AttachOptions)(4));
      w235.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      labelTradeBalance = new Gtk.Label();
      labelTradeBalance.Name = "labelTradeBalance";
      labelTradeBalance.Xalign = 0F;
      labelTradeBalance.LabelProp = Language.Translate(4094); //"Trade Balance";
      labelTradeBalance.Sensitive = !SolroMex.IsActiveProtectionExpired;
      table4.Add(labelTradeBalance);
      Gtk.Table.TableChild w236 = ((Gtk.Table.TableChild)(table4[labelTradeBalance]));
      w236.TopAttach = ((uint)(6));
      w236.BottomAttach = ((uint)(7));
      w236.XOptions = ((Gtk.AttachOptions)(4));
      w236.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      labelTradeBalance1 = new Gtk.Label();
      labelTradeBalance1.Name = "labelTradeBalance1";
      labelTradeBalance1.Xalign = 0F;
      // The scanner label is a literal passed through string.Format with no arguments, so it
      // appears untranslated.
      labelTradeBalance1.LabelProp = string.Format("Scanner");
      table4.Add(labelTradeBalance1);
      Gtk.Table.TableChild w237 = ((Gtk.Table.TableChild)(table4[labelTradeBalance1]));
      w237.TopAttach = ((uint)(7));
      w237.BottomAttach = ((uint)(8));
      w237.XOptions = ((Gtk.AttachOptions)(4));
      w237.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      labelVideo = new Gtk.Label();
      labelVideo.Name = "labelVideo";
      labelVideo.Xalign = 0F;
      labelVideo.LabelProp = Language.Translate(14232);
      table4.Add(labelVideo);
      Gtk.Table.TableChild w238 = ((Gtk.Table.TableChild)(table4[labelVideo]));
      w238.TopAttach = ((uint)(8));
      w238.BottomAttach = ((uint)(9));
      w238.XOptions = ((Gtk.AttachOptions)(4));
      w238.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      txtOtherMap = new Gtk.Entry();
      txtOtherMap.CanFocus = true;
      txtOtherMap.Name = "txtOtherMap";
      // Each report map entry starts with a constant from Constant for its row: DOKDayClose for
      // closes, DOKSubtotal for subtotals and DOKInvoice for totals. The entries stay editable, so
      // the prefilled value can be replaced.
      txtOtherMap.Text = Constant.DOKDayClose;
      txtOtherMap.IsEditable = true;
      txtOtherMap.InvisibleChar = '●';
      table4.Add(txtOtherMap);
      Gtk.Table.TableChild w239 = ((Gtk.Table.TableChild)(table4[txtOtherMap]));
      w239.TopAttach = ((uint)(3));
      w239.BottomAttach = ((uint)(4));
      w239.LeftAttach = ((uint)(4));
      w239.RightAttach = ((uint)(5));
      w239.XOptions = ((Gtk.AttachOptions)(4));
      w239.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      txtOtherPrintCopies = new XDctrNumbersWT();
      txtOtherPrintCopies.WidthRequest = 40;
      txtOtherPrintCopies.Events = ((Gdk.EventMask)(256));
      txtOtherPrintCopies.Name = "txtOtherPrintCopies";
      txtOtherPrintCopies.MaxCharacters = 0;
      txtOtherPrintCopies.ShowValidationsIcon = false;
      txtOtherPrintCopies.FontSize = 0;
      txtOtherPrintCopies.Desabled = false;
      txtOtherPrintCopies.AceptNull = false;
      txtOtherPrintCopies.AceptNegativeSignal = false;
      txtOtherPrintCopies.Height = 0;
      txtOtherPrintCopies.Width = 0;
      table4.Add(txtOtherPrintCopies);
      Gtk.Table.TableChild w240 = ((Gtk.Table.TableChild)(table4[txtOtherPrintCopies]));
      w240.TopAttach = ((uint)(3));
      w240.BottomAttach = ((uint)(4));
      w240.LeftAttach = ((uint)(5));
      w240.RightAttach = ((uint)(6));
      w240.XOptions = ((Gtk.AttachOptions)(4));
      w240.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      buttonTestPrinterOther = new XDctrButtonWT(ButtonType.Toolbar_TestPrinter);
      buttonTestPrinterOther.HeightRequest = ViewUtils.scaleHeight(30);
      buttonTestPrinterOther.Text = Language.Translate(30301);
      // Tests the closes printer with the printer code that PrinterFixedBO returns for the current
      // terminal and index 3. It passes the current driver selection, the printer terminal entry
      // and the port combo, all read at click time. The subtotal and total buttons below use
      // indexes 1 and 2 with their own row's widgets.
      buttonTestPrinterOther.Clicked += a => {
        TestPrinter(PrinterFixedBO.GetInstance().GetPrinterCode(txtTerminalId.ValueAsInt, 3), cmbOtherDriver, entryOtherTerminal.CurrentEntry, cmbOtherPort);
      };
      table4.Add(buttonTestPrinterOther);
      Gtk.Table.TableChild w241 = ((Gtk.Table.TableChild)(table4[buttonTestPrinterOther]));
      w241.TopAttach = ((uint)(3));
      w241.BottomAttach = ((uint)(4));
      w241.LeftAttach = ((uint)(7));
      w241.RightAttach = ((uint)(8));
      w241.XOptions = ((Gtk.AttachOptions)(4));
      w241.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      txtSubTotalMap = new Gtk.Entry();
      txtSubTotalMap.CanFocus = true;
      txtSubTotalMap.Name = "txtSubTotalMap";
      txtSubTotalMap.Text = Constant.DOKSubtotal;
      txtSubTotalMap.IsEditable = true;
      txtSubTotalMap.InvisibleChar = '●';
      table4.Add(txtSubTotalMap);
      Gtk.Table.TableChild w242 = ((Gtk.Table.TableChild)(table4[txtSubTotalMap]));
      w242.TopAttach = ((uint)(1));
      w242.BottomAttach = ((uint)(2));
      w242.LeftAttach = ((uint)(4));
      w242.RightAttach = ((uint)(5));
      w242.XOptions = ((Gtk.AttachOptions)(4));
      w242.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      txtSubTotalPrintCopies = new XDctrNumbersWT();
      txtSubTotalPrintCopies.WidthRequest = 40;
      txtSubTotalPrintCopies.Events = ((Gdk.EventMask)(256));
      txtSubTotalPrintCopies.Name = "txtSubTotalPrintCopies";
      txtSubTotalPrintCopies.MaxCharacters = 0;
      txtSubTotalPrintCopies.ShowValidationsIcon = false;
      txtSubTotalPrintCopies.FontSize = 0;
      txtSubTotalPrintCopies.Desabled = false;
      txtSubTotalPrintCopies.AceptNull = false;
      txtSubTotalPrintCopies.AceptNegativeSignal = false;
      txtSubTotalPrintCopies.Height = 0;
      txtSubTotalPrintCopies.Width = 0;
      table4.Add(txtSubTotalPrintCopies);
      Gtk.Table.TableChild w243 = ((Gtk.Table.TableChild)(table4[txtSubTotalPrintCopies]));
      w243.TopAttach = ((uint)(1));
      w243.BottomAttach = ((uint)(2));
      w243.LeftAttach = ((uint)(5));
      w243.RightAttach = ((uint)(6));
      w243.XOptions = ((Gtk.AttachOptions)(4));
      w243.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      buttonTestPrinterSubTotal = new XDctrButtonWT(ButtonType.Toolbar_TestPrinter);
      buttonTestPrinterSubTotal.HeightRequest = ViewUtils.scaleHeight(30);
      buttonTestPrinterSubTotal.Text = Language.Translate(30301);
      buttonTestPrinterSubTotal.Clicked += a => TestPrinter(PrinterFixedBO.GetInstance().GetPrinterCode(txtTerminalId.ValueAsInt, 1), cmbSubTotalDriver, entrySubTotalTerminal.CurrentEntry, cmbSubTotalPort);
      table4.Add(buttonTestPrinterSubTotal);
      Gtk.Table.TableChild w244 = ((Gtk.Table.TableChild)(table4[buttonTestPrinterSubTotal]));
      w244.TopAttach = ((uint)(1));
      w244.BottomAttach = ((uint)(2));
      w244.LeftAttach = ((uint)(7));
      w244.RightAttach = ((uint)(8));
      w244.XOptions = ((Gtk.AttachOptions)(4));
      w244.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      txtTotalMap = new Gtk.Entry();
      txtTotalMap.CanFocus = true;
      txtTotalMap.Name = "txtTotalMap";
      txtTotalMap.Text = Constant.DOKInvoice;
      txtTotalMap.IsEditable = true;
      txtTotalMap.InvisibleChar = '●';
      table4.Add(txtTotalMap);
      Gtk.Table.TableChild w245 = ((Gtk.Table.TableChild)(table4[txtTotalMap]));
      w245.TopAttach = ((uint)(2));
      w245.BottomAttach = ((uint)(3));
      w245.LeftAttach = ((uint)(4));
      w245.RightAttach = ((uint)(5));
      w245.XOptions = ((Gtk.AttachOptions)(4));
      w245.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      txtTotalPrintCopies = new XDctrNumbersWT();
      txtTotalPrintCopies.WidthRequest = 40;
      txtTotalPrintCopies.Events = ((Gdk.EventMask)(256));
      txtTotalPrintCopies.Name = "txtTotalPrintCopies";
      txtTotalPrintCopies.MaxCharacters = 0;
      txtTotalPrintCopies.ShowValidationsIcon = false;
      txtTotalPrintCopies.FontSize = 0;
      txtTotalPrintCopies.Desabled = false;
      txtTotalPrintCopies.AceptNull = false;
      txtTotalPrintCopies.AceptNegativeSignal = false;
      txtTotalPrintCopies.Height = 0;
      txtTotalPrintCopies.Width = 0;
      table4.Add(txtTotalPrintCopies);
      Gtk.Table.TableChild w246 = ((Gtk.Table.TableChild)(table4[txtTotalPrintCopies]));
      w246.TopAttach = ((uint)(2));
      w246.BottomAttach = ((uint)(3));
      w246.LeftAttach = ((uint)(5));
      w246.RightAttach = ((uint)(6));
      w246.XOptions = ((Gtk.AttachOptions)(4));
      w246.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      buttonTestPrinterTotal = new XDctrButtonWT(ButtonType.Toolbar_TestPrinter);
      buttonTestPrinterTotal.HeightRequest = ViewUtils.scaleHeight(30);
      buttonTestPrinterTotal.Text = Language.Translate(30301);
      buttonTestPrinterTotal.Clicked += a => TestPrinter(PrinterFixedBO.GetInstance().GetPrinterCode(txtTerminalId.ValueAsInt, 2), cmbTotalDriver, entryTotalTerminal.CurrentEntry, cmbTotalPort);
      table4.Add(buttonTestPrinterTotal);
      Gtk.Table.TableChild w247 = ((Gtk.Table.TableChild)(table4[buttonTestPrinterTotal]));
      w247.TopAttach = ((uint)(2));
      w247.BottomAttach = ((uint)(3));
      w247.LeftAttach = ((uint)(7));
      w247.RightAttach = ((uint)(8));
      w247.XOptions = ((Gtk.AttachOptions)(4));
      w247.YOptions = ((Gtk.AttachOptions)(4));

      // The table is placed in a Viewport with a skin colour and then in a ScrolledWindow that
      // scrolls only horizontally. A wide grid therefore scrolls sideways inside the tab instead
      // of widening the right column.
      Gtk.Viewport terminalPrintersViewport = new Gtk.Viewport();
      terminalPrintersViewport.ShadowType = Gtk.ShadowType.None;
      terminalPrintersViewport.BorderWidth = 0;
      terminalPrintersViewport.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.BorderColorMouseOut);
      terminalPrintersViewport.Add(table4);

      Gtk.ScrolledWindow terminalPrintersScrollNav = new Gtk.ScrolledWindow();
      terminalPrintersScrollNav.BorderWidth = 0;
      terminalPrintersScrollNav.HscrollbarPolicy = Gtk.PolicyType.Automatic;
      terminalPrintersScrollNav.VscrollbarPolicy = Gtk.PolicyType.Never;
      terminalPrintersScrollNav.ShadowType = Gtk.ShadowType.None;
      terminalPrintersScrollNav.Name = "ScroolBarLarge";
      terminalPrintersScrollNav.Add(terminalPrintersViewport);
      notebook4.AddNewTab(Language.Translate(4082), null, terminalPrintersScrollNav);

      // Grid of the delivery printers tab, with fewer columns than the terminal grid. Row 0 holds
      // the headers, and rows 1 and 2 are subtotals and totals. Columns are 1 printer terminal, 2
      // driver, 3 port, 4 report map, 5 copies and 6 test button.
      Gtk.Table tableDeliveryPrinters = new Gtk.Table(3, 4, false);
      tableDeliveryPrinters.Name = "tableDeliveryPrinters";
      tableDeliveryPrinters.RowSpacing = ((uint)(6));
      tableDeliveryPrinters.ColumnSpacing = ((uint)(6));
      tableDeliveryPrinters.BorderWidth = ((uint)(6));

      Gtk.Label labelDeliveryTerminalPrinter = new Gtk.Label();
      labelDeliveryTerminalPrinter.WidthRequest = 70;
      labelDeliveryTerminalPrinter.Name = "labelDeliveryTerminalPrinter";
      labelDeliveryTerminalPrinter.LabelProp = Language.Translate(4083); //"Impressora";
      tableDeliveryPrinters.Add(labelDeliveryTerminalPrinter);
      Gtk.Table.TableChild w255 = ((Gtk.Table.TableChild)(tableDeliveryPrinters[labelDeliveryTerminalPrinter]));
      w255.LeftAttach = ((uint)(1));
      w255.RightAttach = ((uint)(2));
      w255.XOptions = ((Gtk.AttachOptions)(4));
      w255.YOptions = ((Gtk.AttachOptions)(4));

      Gtk.Label labelDeliveryDriver = new Gtk.Label();
      labelDeliveryDriver.WidthRequest = 130;
      labelDeliveryDriver.Name = "labelDeliveryDriver";
      labelDeliveryDriver.LabelProp = Language.Translate(4084); //"Driver";
      tableDeliveryPrinters.Add(labelDeliveryDriver);
      Gtk.Table.TableChild w256 = ((Gtk.Table.TableChild)(tableDeliveryPrinters[labelDeliveryDriver]));
      w256.LeftAttach = ((uint)(2));
      w256.RightAttach = ((uint)(3));
      w256.XOptions = ((Gtk.AttachOptions)(4));
      w256.YOptions = ((Gtk.AttachOptions)(4));

      Gtk.Label labelDeliveryPort = new Gtk.Label();
      labelDeliveryPort.WidthRequest = 50;
      labelDeliveryPort.Name = "labelDeliveryPort";
      labelDeliveryPort.LabelProp = Language.Translate(4085); //"Porta";
      tableDeliveryPrinters.Add(labelDeliveryPort);
      Gtk.Table.TableChild w257 = ((Gtk.Table.TableChild)(tableDeliveryPrinters[labelDeliveryPort]));
      w257.LeftAttach = ((uint)(3));
      w257.RightAttach = ((uint)(4));
      w257.XOptions = ((Gtk.AttachOptions)(4));
      w257.YOptions = ((Gtk.AttachOptions)(4));

      Gtk.Label labelDeliveryReports = new Gtk.Label();
      labelDeliveryReports.WidthRequest = 150;
      labelDeliveryReports.Name = "labelDeliveryReports";
      labelDeliveryReports.LabelProp = Language.Translate(4086); //"Relatórios";
      tableDeliveryPrinters.Add(labelDeliveryReports);
      Gtk.Table.TableChild w258 = ((Gtk.Table.TableChild)(tableDeliveryPrinters[labelDeliveryReports]));
      w258.LeftAttach = ((uint)(4));
      w258.RightAttach = ((uint)(5));
      w258.XOptions = ((Gtk.AttachOptions)(4));
      w258.YOptions = ((Gtk.AttachOptions)(4));

      Gtk.Label labelDeliveryPrintingCopies = new Gtk.Label();
      labelDeliveryPrintingCopies.WidthRequest = 75;
      labelDeliveryPrintingCopies.Name = "labelDeliveryPrintingCopies";
      labelDeliveryPrintingCopies.LabelProp = Language.Translate(4087); //"Cópias";
      tableDeliveryPrinters.Add(labelDeliveryPrintingCopies);
      Gtk.Table.TableChild w259 = ((Gtk.Table.TableChild)(tableDeliveryPrinters[labelDeliveryPrintingCopies]));
      w259.LeftAttach = ((uint)(5));
      w259.RightAttach = ((uint)(6));
      w259.XOptions = ((Gtk.AttachOptions)(4));
      w259.YOptions = ((Gtk.AttachOptions)(4));

      Gtk.Label labelDeliverySubtotals = new Gtk.Label();
      labelDeliverySubtotals.Name = "labelDeliverySubtotals";
      labelDeliverySubtotals.Xalign = 0F;
      labelDeliverySubtotals.LabelProp = Language.Translate(4089); //"Subtotais";
      tableDeliveryPrinters.Add(labelDeliverySubtotals);
      Gtk.Table.TableChild w260 = ((Gtk.Table.TableChild)(tableDeliveryPrinters[labelDeliverySubtotals]));
      w260.TopAttach = ((uint)(1));
      w260.BottomAttach = ((uint)(2));
      w260.XOptions = ((Gtk.AttachOptions)(4));
      w260.YOptions = ((Gtk.AttachOptions)(4));

      Gtk.Label labelDeliveryTotals = new Gtk.Label();
      labelDeliveryTotals.Name = "labelDeliveryTotals";
      labelDeliveryTotals.Xalign = 0F;
      labelDeliveryTotals.LabelProp = Language.Translate(4090); //"Totais";
      tableDeliveryPrinters.Add(labelDeliveryTotals);
      Gtk.Table.TableChild w261 = ((Gtk.Table.TableChild)(tableDeliveryPrinters[labelDeliveryTotals]));
      w261.TopAttach = ((uint)(2));
      w261.BottomAttach = ((uint)(3));
      w261.XOptions = ((Gtk.AttachOptions)(4));
      w261.YOptions = ((Gtk.AttachOptions)(4));

      // The tooltip and the click message show the same text: translated text 46670 with
      // translated text 4128 inserted into its format placeholder. The click shows it in an info
      // dialog titled with translated text 12229.
      XDctrButtonWT infoButton = new XDctrButtonWT();
      infoButton.Text = "i";
      infoButton.WidthRequest = 20;
      infoButton.HeightRequest = 20;
      infoButton.TooltipText = string.Format(Language.Translate(46670), Language.Translate(4128));
      infoButton.Clicked += a =>
      {
        MessageDG.ShowInfo(
          this,
          Language.Translate(12229),
          string.Format(Language.Translate(46670), Language.Translate(4128))
      );
      };

      var infoButtonHbox = new Gtk.HBox();
      infoButtonHbox.PackStart(infoButton, false, false, 0);
      // Added without attach values, so the info button's box takes the default cell at row 0,
      // column 0, which would otherwise be the empty top-left corner of the header row.
      tableDeliveryPrinters.Add(infoButtonHbox);
      var infoBtnChild = (Gtk.Table.TableChild)tableDeliveryPrinters[infoButtonHbox];
      infoBtnChild.XOptions = (Gtk.AttachOptions)4;
      infoBtnChild.YOptions = (Gtk.AttachOptions)4;


      entryDeliverySubTotalTerminal = new XDctrNumbersWT();
      entryDeliverySubTotalTerminal.WidthRequest = 40;
      entryDeliverySubTotalTerminal.Events = ((Gdk.EventMask)(256));
      entryDeliverySubTotalTerminal.Name = "entryDeliverySubTotalTerminal";
      entryDeliverySubTotalTerminal.MaxCharacters = 0;
      entryDeliverySubTotalTerminal.ShowValidationsIcon = false;
      entryDeliverySubTotalTerminal.FontSize = 0;
      entryDeliverySubTotalTerminal.Desabled = false;
      entryDeliverySubTotalTerminal.AceptNull = false;
      entryDeliverySubTotalTerminal.AceptNegativeSignal = false;
      entryDeliverySubTotalTerminal.Height = 0;
      entryDeliverySubTotalTerminal.Width = 0;
      tableDeliveryPrinters.Add(entryDeliverySubTotalTerminal);
      Gtk.Table.TableChild w265 = ((Gtk.Table.TableChild)(tableDeliveryPrinters[entryDeliverySubTotalTerminal]));
      w265.TopAttach = ((uint)(1));
      w265.BottomAttach = ((uint)(2));
      w265.LeftAttach = ((uint)(1));
      w265.RightAttach = ((uint)(2));
      w265.XOptions = ((Gtk.AttachOptions)(4));
      w265.YOptions = ((Gtk.AttachOptions)(4));

      cmbDeliverySubTotalDriver = Gtk.ComboBox.NewText();
      cmbDeliverySubTotalDriver.WidthRequest = 130;
      cmbDeliverySubTotalDriver.Name = "cmbDeliverySubTotalDisplayDriver";
      tableDeliveryPrinters.Add(cmbDeliverySubTotalDriver);
      Gtk.Table.TableChild w266 = ((Gtk.Table.TableChild)(tableDeliveryPrinters[cmbDeliverySubTotalDriver]));
      w266.TopAttach = ((uint)(1));
      w266.BottomAttach = ((uint)(2));
      w266.LeftAttach = ((uint)(2));
      w266.RightAttach = ((uint)(3));
      w266.XOptions = ((Gtk.AttachOptions)(4));
      w266.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      cmbDeliverySubTotalPort = Gtk.ComboBoxEntry.NewText();
      cmbDeliverySubTotalPort.WidthRequest = 150;
      cmbDeliverySubTotalPort.Name = "cmbDeliverySubTotalPort";
      tableDeliveryPrinters.Add(cmbDeliverySubTotalPort);
      Gtk.Table.TableChild w267 = ((Gtk.Table.TableChild)(tableDeliveryPrinters[cmbDeliverySubTotalPort]));
      w267.TopAttach = ((uint)(1));
      w267.BottomAttach = ((uint)(2));
      w267.LeftAttach = ((uint)(3));
      w267.RightAttach = ((uint)(4));
      w267.XOptions = ((Gtk.AttachOptions)(4));
      w267.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      entryDeliverySubTotalMap = new Gtk.Entry();
      entryDeliverySubTotalMap.CanFocus = true;
      entryDeliverySubTotalMap.Name = "entryDeliverySubTotalMap";
      entryDeliverySubTotalMap.Text = Constant.DOKSubtotal;
      entryDeliverySubTotalMap.IsEditable = true;
      entryDeliverySubTotalMap.InvisibleChar = '●';
      tableDeliveryPrinters.Add(entryDeliverySubTotalMap);
      Gtk.Table.TableChild w268 = ((Gtk.Table.TableChild)(tableDeliveryPrinters[entryDeliverySubTotalMap]));
      w268.TopAttach = ((uint)(1));
      w268.BottomAttach = ((uint)(2));
      w268.LeftAttach = ((uint)(4));
      w268.RightAttach = ((uint)(5));
      w268.XOptions = ((Gtk.AttachOptions)(4));
      w268.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      entryDeliverySubTotalQuantityCopies = new XDctrNumbersWT();
      entryDeliverySubTotalQuantityCopies.WidthRequest = 40;
      entryDeliverySubTotalQuantityCopies.Events = ((Gdk.EventMask)(256));
      entryDeliverySubTotalQuantityCopies.Name = "entryDeliverySubTotalPrintCopies";
      entryDeliverySubTotalQuantityCopies.MaxCharacters = 0;
      entryDeliverySubTotalQuantityCopies.ShowValidationsIcon = false;
      entryDeliverySubTotalQuantityCopies.FontSize = 0;
      entryDeliverySubTotalQuantityCopies.Desabled = false;
      entryDeliverySubTotalQuantityCopies.AceptNull = false;
      entryDeliverySubTotalQuantityCopies.AceptNegativeSignal = false;
      entryDeliverySubTotalQuantityCopies.Height = 0;
      entryDeliverySubTotalQuantityCopies.Width = 0;
      tableDeliveryPrinters.Add(entryDeliverySubTotalQuantityCopies);
      Gtk.Table.TableChild w269 = ((Gtk.Table.TableChild)(tableDeliveryPrinters[entryDeliverySubTotalQuantityCopies]));
      w269.TopAttach = ((uint)(1));
      w269.BottomAttach = ((uint)(2));
      w269.LeftAttach = ((uint)(5));
      w269.RightAttach = ((uint)(6));
      w269.XOptions = ((Gtk.AttachOptions)(4));
      w269.YOptions = ((Gtk.AttachOptions)(4));

      buttonTestDeliveryPrinterSubTotal = new XDctrButtonWT(ButtonType.Toolbar_TestPrinter);
      buttonTestDeliveryPrinterSubTotal.HeightRequest = ViewUtils.scaleHeight(30);
      buttonTestDeliveryPrinterSubTotal.Text = Language.Translate(30301);
      // The delivery subtotal test reads the delivery row's driver, terminal entry and port at
      // click time, and asks PrinterFixedBO for the code at index 2.
      buttonTestDeliveryPrinterSubTotal.Clicked += a => TestPrinter(PrinterFixedBO.GetInstance().GetPrinterCode(txtTerminalId.ValueAsInt, 2), cmbDeliverySubTotalDriver, entryDeliverySubTotalTerminal.CurrentEntry, cmbDeliverySubTotalPort);
      tableDeliveryPrinters.Add(buttonTestDeliveryPrinterSubTotal);
      Gtk.Table.TableChild w271 = ((Gtk.Table.TableChild)(tableDeliveryPrinters[buttonTestDeliveryPrinterSubTotal]));
      w271.TopAttach = ((uint)(1));
      w271.BottomAttach = ((uint)(2));
      w271.LeftAttach = ((uint)(6));
      w271.RightAttach = ((uint)(7));
      w271.XOptions = ((Gtk.AttachOptions)(4));
      w271.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      entryDeliveryTotalTerminal = new XDctrNumbersWT();
      entryDeliveryTotalTerminal.WidthRequest = 40;
      entryDeliveryTotalTerminal.Events = ((Gdk.EventMask)(256));
      entryDeliveryTotalTerminal.Name = "entryDeliveryTotalTerminal";
      entryDeliveryTotalTerminal.MaxCharacters = 0;
      entryDeliveryTotalTerminal.ShowValidationsIcon = false;
      entryDeliveryTotalTerminal.FontSize = 0;
      entryDeliveryTotalTerminal.Desabled = false;
      entryDeliveryTotalTerminal.AceptNull = false;
      entryDeliveryTotalTerminal.AceptNegativeSignal = false;
      entryDeliveryTotalTerminal.Height = 0;
      entryDeliveryTotalTerminal.Width = 0;
      tableDeliveryPrinters.Add(entryDeliveryTotalTerminal);
      Gtk.Table.TableChild w272 = ((Gtk.Table.TableChild)(tableDeliveryPrinters[entryDeliveryTotalTerminal]));
      w272.TopAttach = ((uint)(2));
      w272.BottomAttach = ((uint)(3));
      w272.LeftAttach = ((uint)(1));
      w272.RightAttach = ((uint)(2));
      w272.XOptions = ((Gtk.AttachOptions)(4));
      w272.YOptions = ((Gtk.AttachOptions)(4));


      cmbDeliveryTotalDriver = Gtk.ComboBox.NewText();
      cmbDeliveryTotalDriver.WidthRequest = 130;
      cmbDeliveryTotalDriver.Name = "cmbDeliveryTotalDisplayDriver";
      tableDeliveryPrinters.Add(cmbDeliveryTotalDriver);
      Gtk.Table.TableChild w273 = ((Gtk.Table.TableChild)(tableDeliveryPrinters[cmbDeliveryTotalDriver]));
      w273.TopAttach = ((uint)(2));
      w273.BottomAttach = ((uint)(3));
      w273.LeftAttach = ((uint)(2));
      w273.RightAttach = ((uint)(3));
      w273.XOptions = ((Gtk.AttachOptions)(4));
      w273.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      cmbDeliveryTotalPort = Gtk.ComboBoxEntry.NewText();
      cmbDeliveryTotalPort.WidthRequest = 150;
      cmbDeliveryTotalPort.Name = "cmbDeliveryTotalPort";
      tableDeliveryPrinters.Add(cmbDeliveryTotalPort);
      Gtk.Table.TableChild w274 = ((Gtk.Table.TableChild)(tableDeliveryPrinters[cmbDeliveryTotalPort]));
      w274.TopAttach = ((uint)(2));
      w274.BottomAttach = ((uint)(3));
      w274.LeftAttach = ((uint)(3));
      w274.RightAttach = ((uint)(4));
      w274.XOptions = ((Gtk.AttachOptions)(4));
      w274.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      entryDeliveryTotalMap = new Gtk.Entry();
      entryDeliveryTotalMap.CanFocus = true;
      entryDeliveryTotalMap.Name = "entryDeliveryTotalMap";
      entryDeliveryTotalMap.Text = Constant.DOKSubtotal;
      entryDeliveryTotalMap.IsEditable = true;
      entryDeliveryTotalMap.InvisibleChar = '●';
      tableDeliveryPrinters.Add(entryDeliveryTotalMap);
      Gtk.Table.TableChild w275 = ((Gtk.Table.TableChild)(tableDeliveryPrinters[entryDeliveryTotalMap]));
      w275.TopAttach = ((uint)(2));
      w275.BottomAttach = ((uint)(3));
      w275.LeftAttach = ((uint)(4));
      w275.RightAttach = ((uint)(5));
      w275.XOptions = ((Gtk.AttachOptions)(4));
      w275.YOptions = ((Gtk.AttachOptions)(4));

      // Container child table4.Gtk.Table+TableChild
      entryDeliveryTotalQuantityCopies = new XDctrNumbersWT();
      entryDeliveryTotalQuantityCopies.WidthRequest = 40;
      entryDeliveryTotalQuantityCopies.Events = ((Gdk.EventMask)(256));
      entryDeliveryTotalQuantityCopies.Name = "entryDeliveryTotalPrintCopies";
      entryDeliveryTotalQuantityCopies.MaxCharacters = 0;
      entryDeliveryTotalQuantityCopies.ShowValidationsIcon = false;
      entryDeliveryTotalQuantityCopies.FontSize = 0;
      entryDeliveryTotalQuantityCopies.Desabled = false;
      entryDeliveryTotalQuantityCopies.AceptNull = false;
      entryDeliveryTotalQuantityCopies.AceptNegativeSignal = false;
      entryDeliveryTotalQuantityCopies.Height = 0;
      entryDeliveryTotalQuantityCopies.Width = 0;
      tableDeliveryPrinters.Add(entryDeliveryTotalQuantityCopies);
      Gtk.Table.TableChild w276 =
          ((Gtk.Table.TableChild)(tableDeliveryPrinters[entryDeliveryTotalQuantityCopies]));
      w276.TopAttach = ((uint)(2));
      w276.BottomAttach = ((uint)(3));
      w276.LeftAttach = ((uint)(5));
      w276.RightAttach = ((uint)(6));
      w276.XOptions = ((Gtk.AttachOptions)(4));
      w276.YOptions = ((Gtk.AttachOptions)(4));

      buttonTestDeliveryPrinterTotal = new XDctrButtonWT(ButtonType.Toolbar_TestPrinter);
      buttonTestDeliveryPrinterTotal.HeightRequest = ViewUtils.scaleHeight(30);
      buttonTestDeliveryPrinterTotal.Text = Language.Translate(30301);
      // The delivery total test follows the same pattern with the delivery total row's widgets,
      // also with index 2.
      buttonTestDeliveryPrinterTotal.Clicked += a => TestPrinter(PrinterFixedBO.GetInstance().GetPrinterCode(txtTerminalId.ValueAsInt, 2), cmbDeliveryTotalDriver, entryDeliveryTotalTerminal.CurrentEntry, cmbDeliveryTotalPort);
      tableDeliveryPrinters.Add(buttonTestDeliveryPrinterTotal);
      Gtk.Table.TableChild w278 = ((Gtk.Table.TableChild)(tableDeliveryPrinters[buttonTestDeliveryPrinterTotal]));
      w278.TopAttach = ((uint)(2));
      w278.BottomAttach = ((uint)(3));
      w278.LeftAttach = ((uint)(6));
      w278.RightAttach = ((uint)(7));
      w278.XOptions = ((Gtk.AttachOptions)(4));
      w278.YOptions = ((Gtk.AttachOptions)(4));

      // The delivery grid uses the same skin-coloured viewport and horizontal-only scrolling as
      // the terminal grid. Both grids end up as the two tabs of notebook4.
      Gtk.Viewport deliveryTerminalPrintersViewport = new Gtk.Viewport();
      deliveryTerminalPrintersViewport.ShadowType = Gtk.ShadowType.None;
      deliveryTerminalPrintersViewport.BorderWidth = 0;
      deliveryTerminalPrintersViewport.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.BorderColorMouseOut);
      deliveryTerminalPrintersViewport.Add(tableDeliveryPrinters);

      Gtk.ScrolledWindow deliveryTerminalPrintersScrollNav = new Gtk.ScrolledWindow();
      deliveryTerminalPrintersScrollNav.BorderWidth = 0;
      deliveryTerminalPrintersScrollNav.HscrollbarPolicy = Gtk.PolicyType.Automatic;
      deliveryTerminalPrintersScrollNav.VscrollbarPolicy = Gtk.PolicyType.Never;
      deliveryTerminalPrintersScrollNav.ShadowType = Gtk.ShadowType.None;
      deliveryTerminalPrintersScrollNav.Name = "ScroolBarLarge";
      deliveryTerminalPrintersScrollNav.Add(deliveryTerminalPrintersViewport);
      notebook4.AddNewTab(Language.Translate(46671), null, deliveryTerminalPrintersScrollNav);
      // notebook4 heads the right column. It is set to fill but not expand, so it gets its
      // requested height.
      vbox8.Add(notebook4);
      Gtk.Box.BoxChild w280 = ((Gtk.Box.BoxChild)(vbox8[notebook4]));
      w280.Position = 0;
      w280.Expand = false;
      w280.Fill = true;

      // Second right notebook: a single row with an application path entry and a button.
      // OnButtonExternalApplicationClicked is attached to the button after Show.
      notebook5 = new NotebookXD();
      notebook5.Name = "notebook5";
      vbox36 = new Gtk.VBox();
      vbox36.Name = "Vbox36";
      vbox36.Spacing = 0;
      vbox36.BorderWidth = ((uint)(0));

      // Container child hbox37.Gtk.Box+BoxChild
      hbox37 = new Gtk.HBox();
      hbox37.Name = "hbox37";
      hbox37.Spacing = 6;
      hbox37.BorderWidth = ((uint)(3));

      // Container child hbox37.Gtk.Box+BoxChild
      labelPathEXE = new Gtk.Label();
      labelPathEXE.WidthRequest = 50;
      labelPathEXE.Name = "labelPathEXE";
      labelPathEXE.Xalign = 0F;
      labelPathEXE.LabelProp = Language.Translate(4096); //"Aplicação:";
      hbox37.Add(labelPathEXE);
      Gtk.Box.BoxChild w282 = ((Gtk.Box.BoxChild)(hbox37[labelPathEXE]));
      w282.Position = 0;
      w282.Expand = false;
      w282.Fill = false;

      // Container child hbox37.Gtk.Box+BoxChild
      txtExternalApplication = new Gtk.Entry();
      txtExternalApplication.CanFocus = true;
      txtExternalApplication.Name = "txtExternalApplication";
      txtExternalApplication.IsEditable = true;
      txtExternalApplication.InvisibleChar = '●';
      hbox37.Add(txtExternalApplication);
      Gtk.Box.BoxChild w283 = ((Gtk.Box.BoxChild)(hbox37[txtExternalApplication]));
      w283.Position = 1;

      // Container child hbox37.Gtk.Box+BoxChild
      buttonExternalApplication = new XDctrButtonWT((RalnoRa.Utils.ButtonType)11);
      buttonExternalApplication.Name = "buttonExternalApplication";
      buttonExternalApplication.Text = "";
      hbox37.Add(buttonExternalApplication);
      Gtk.Box.BoxChild w284 = ((Gtk.Box.BoxChild)(hbox37[buttonExternalApplication]));
      w284.Position = 2;
      w284.Expand = false;
      w284.Fill = false;
      vbox36.Add(hbox37);
      Gtk.Box.BoxChild w285 = ((Gtk.Box.BoxChild)(vbox36[hbox37]));
      w285.Position = 1;

      notebook5.AddNewTab(Language.Translate(4095), null, vbox36);

      vbox8.Add(notebook5);
      Gtk.Box.BoxChild w286 = ((Gtk.Box.BoxChild)(vbox8[notebook5]));
      w286.Position = 1;
      w286.Expand = false;
      w286.Fill = false;

      // Container child vbox8.Gtk.Box+BoxChild
      Gtk.VBox vboxAllConfiguration = new Gtk.VBox();
      // Every expander gets a bold label font, underline mnemonics and starts expanded, so all
      // options are visible when the window opens.
      Gtk.Expander inputOptionsExpander = new Gtk.Expander(Language.Translate(20504));
      inputOptionsExpander.LabelWidget.ModifyFont(FontDescription.FromString("Sans Bold 10"));
      inputOptionsExpander.UseUnderline = true;
      inputOptionsExpander.Expanded = true;
      Gtk.VBox inputOptionsExpanderContent = new Gtk.VBox();
      inputOptionsExpanderContent.BorderWidth = 10;
      inputOptionsExpander.Add(inputOptionsExpanderContent);
      // Check button
      chkDirectBarcode = new Gtk.CheckButton();
      chkDirectBarcode.CanFocus = true;
      chkDirectBarcode.Name = "chkDirectBarcode";
      chkDirectBarcode.Label = Language.Translate(4099);
      chkDirectBarcode.DrawIndicator = true;
      chkDirectBarcode.UseUnderline = true;
      chkDirectBarcode.BorderWidth = 3;
      // This handler is attached during construction, unlike most handlers, which are attached
      // after Show. Any Active change made to chkDirectBarcode from this point on reaches
      // HandleChkDirectBarcodehandleToggled.
      chkDirectBarcode.Toggled += HandleChkDirectBarcodehandleToggled;
      inputOptionsExpanderContent.PackStart(chkDirectBarcode, false, false, 0);

      // Check button
      chkAltBarcode = new Gtk.CheckButton();
      chkAltBarcode.CanFocus = true;
      chkAltBarcode.Name = "chkAltBarcode";
      chkAltBarcode.Label = Language.Translate(10015);
      chkAltBarcode.DrawIndicator = true;
      chkAltBarcode.UseUnderline = true;
      chkAltBarcode.BorderWidth = 3;
      inputOptionsExpanderContent.PackStart(chkAltBarcode, false, false, 0);

      // Check button
      chkHideBCInput = new Gtk.CheckButton();
      chkHideBCInput.CanFocus = true;
      chkHideBCInput.Name = "chkHideBCInput";
      chkHideBCInput.Label = Language.Translate(14327);
      chkHideBCInput.DrawIndicator = true;
      chkHideBCInput.UseUnderline = true;
      chkHideBCInput.BorderWidth = 3;
      inputOptionsExpanderContent.PackStart(chkHideBCInput, false, false, 0);

      // Check button
      chkReadNumberOnly = new Gtk.CheckButton();
      chkReadNumberOnly.CanFocus = true;
      chkReadNumberOnly.Name = "chkReadNumberOnly";
      chkReadNumberOnly.Label = Language.Translate(14326);
      chkReadNumberOnly.DrawIndicator = true;
      chkReadNumberOnly.UseUnderline = true;
      chkReadNumberOnly.BorderWidth = 3;
      inputOptionsExpanderContent.PackStart(chkReadNumberOnly, false, false, 0);

      // Check button
      chkOnlyKeyboard = new Gtk.CheckButton();
      chkOnlyKeyboard.CanFocus = true;
      chkOnlyKeyboard.Name = "chkOnlyKeyboard";
      chkOnlyKeyboard.Label = Language.Translate(4100);
      chkOnlyKeyboard.DrawIndicator = true;
      chkOnlyKeyboard.UseUnderline = true;
      chkOnlyKeyboard.BorderWidth = 3;
      inputOptionsExpanderContent.PackStart(chkOnlyKeyboard, false, false, 0);

      chkAutoShowVirtualKeyboard = new CheckButton() {
        CanFocus = true,
        Name = "chkAutoShowVirtualKeyboard",
        Label = Language.Translate(39837),
        DrawIndicator = true,
        UseUnderline = true,
        BorderWidth = 3
      };
      inputOptionsExpanderContent.PackStart(chkAutoShowVirtualKeyboard, false, false, 0);

      vboxAllConfiguration.PackStart(inputOptionsExpander, false, false, 3);
      Gtk.Expander ordersExpander = new Gtk.Expander(Language.Translate(20505));
      ordersExpander.LabelWidget.ModifyFont(FontDescription.FromString("Sans Bold 10"));
      ordersExpander.UseUnderline = true;
      ordersExpander.Expanded = true;
      Gtk.VBox ordersExpanderContent = new Gtk.VBox();
      ordersExpanderContent.BorderWidth = 10;
      ordersExpander.Add(ordersExpanderContent);
      // Check button
      chkOnlinePrint = new Gtk.CheckButton();
      chkOnlinePrint.CanFocus = true;
      chkOnlinePrint.Name = "chkOnlinePrint";
      chkOnlinePrint.Label = Language.Translate(4098);
      chkOnlinePrint.DrawIndicator = true;
      chkOnlinePrint.UseUnderline = true;
      chkOnlinePrint.BorderWidth = 3;
      ordersExpanderContent.PackStart(chkOnlinePrint, false, false, 0);

      // Check button
      chkShowFacObs = new Gtk.CheckButton();
      chkShowFacObs.CanFocus = true;
      chkShowFacObs.Name = "chkShowFacObs";
      chkShowFacObs.Label = Language.Translate(12314);
      chkShowFacObs.DrawIndicator = true;
      chkShowFacObs.UseUnderline = true;
      chkShowFacObs.BorderWidth = 3;
      ordersExpanderContent.PackStart(chkShowFacObs, false, false, 0);

      // Check button
      chkAutoRecalculateDocument = new Gtk.CheckButton();
      chkAutoRecalculateDocument.CanFocus = true;
      chkAutoRecalculateDocument.Name = "chkAutoRecalculateDocument";
      chkAutoRecalculateDocument.Label = Language.Translate(14545);
      chkAutoRecalculateDocument.DrawIndicator = true;
      chkAutoRecalculateDocument.UseUnderline = true;
      chkAutoRecalculateDocument.BorderWidth = 3;
      ordersExpanderContent.PackStart(chkAutoRecalculateDocument, false, false, 0);

      // Check button
      chkReasonsCancellation = new Gtk.CheckButton();
      chkReasonsCancellation.CanFocus = true;
      chkReasonsCancellation.Name = "chkReasonsCancellation";
      chkReasonsCancellation.Label = Language.Translate(12286);
      chkReasonsCancellation.DrawIndicator = true;
      chkReasonsCancellation.UseUnderline = true;
      chkReasonsCancellation.BorderWidth = 3;
      ordersExpanderContent.PackStart(chkReasonsCancellation, false, false, 0);

      // Check button
      chkShowCustomerBoard = new Gtk.CheckButton();
      chkShowCustomerBoard.CanFocus = true;
      chkShowCustomerBoard.Name = "chkShowCustomerBoard";
      chkShowCustomerBoard.Label = Language.Translate(12294); // Mostrar quadro de cliente
      chkShowCustomerBoard.DrawIndicator = true;
      chkShowCustomerBoard.UseUnderline = true;
      chkShowCustomerBoard.BorderWidth = 3;
      ordersExpanderContent.PackStart(chkShowCustomerBoard, false, false, 0);

      // Check button
      chkCheckDocumentReference = new Gtk.CheckButton();
      chkCheckDocumentReference.CanFocus = true;
      chkCheckDocumentReference.Name = "chkCheckDocumentReference";
      // The label goes through string.Format with no arguments, so the same brace rule as the
      // default series label applies to this translated text.
      chkCheckDocumentReference.Label = string.Format(Language.Translate(14228));
      chkCheckDocumentReference.DrawIndicator = true;
      chkCheckDocumentReference.UseUnderline = true;
      chkCheckDocumentReference.BorderWidth = 3;
      ordersExpanderContent.PackStart(chkCheckDocumentReference, false, false, 0);

      // Check button
      chkPriceIncome = new Gtk.CheckButton();
      chkPriceIncome.CanFocus = true;
      chkPriceIncome.Name = "chkPriceIncome";
      chkPriceIncome.Label = Language.Translate(13556);
      chkPriceIncome.DrawIndicator = true;
      chkPriceIncome.UseUnderline = true;
      chkPriceIncome.BorderWidth = 3;
      ordersExpanderContent.PackStart(chkPriceIncome, false, false, 0);

      // Check button
      chkRequestVatOnAccount = new Gtk.CheckButton();
      chkRequestVatOnAccount.CanFocus = true;
      chkRequestVatOnAccount.Name = "chkRequestVatOnAccount";
      chkRequestVatOnAccount.Label = Language.Translate(14215);
      chkRequestVatOnAccount.DrawIndicator = true;
      chkRequestVatOnAccount.UseUnderline = true;
      chkRequestVatOnAccount.BorderWidth = 3;
      ordersExpanderContent.PackStart(chkRequestVatOnAccount, false, false, 0);

      // Check button
      chkPrintOrdeOnCloseAccount = new Gtk.CheckButton();
      chkPrintOrdeOnCloseAccount.CanFocus = true;
      chkPrintOrdeOnCloseAccount.Name = "chkPrintOrdeOnCloseAccount";
      chkPrintOrdeOnCloseAccount.Label = Language.Translate(40131);
      chkPrintOrdeOnCloseAccount.DrawIndicator = true;
      chkPrintOrdeOnCloseAccount.UseUnderline = true;
      chkPrintOrdeOnCloseAccount.BorderWidth = 3;
      ordersExpanderContent.PackStart(chkPrintOrdeOnCloseAccount, false, false, 0);

      chkAssignToMenu = new Gtk.CheckButton();
      chkAssignToMenu.CanFocus = true;
      chkAssignToMenu.Name = "chkAssignToMenu";
      chkAssignToMenu.Label = Language.Translate(40309);
      chkAssignToMenu.DrawIndicator = true;
      chkAssignToMenu.UseUnderline = true;
      chkAssignToMenu.BorderWidth = 3;
      // The Toggled handler is attached whatever the program, but the check button is packed only
      // when the program is not Pos. In Pos it exists and can be changed by code, but the user
      // never sees it.
      chkAssignToMenu.Toggled += ChkAssignToMenu_Toggled;
      // Adicionar em Menu no Pontua e Disco
      if (SolroMex.XDProgram != XDProg.Pos) {
        ordersExpanderContent.PackStart(chkAssignToMenu, false, false, 0);
      }

      vboxAllConfiguration.PackStart(ordersExpander, false, false, 3);
      Gtk.VBox panel3v = new Gtk.VBox();
      panel3v.BorderWidth = 10;
      Gtk.Expander panel3Expander = new Gtk.Expander(Language.Translate(20501));
      panel3Expander.LabelWidget.ModifyFont(FontDescription.FromString("Sans Bold 10"));
      panel3Expander.UseUnderline = true;
      panel3Expander.Expanded = true;
      panel3Expander.Add(panel3v);
      // Grid display options. The text size, cell height and pizza font size boxes each ask for a
      // scaled width of 30 and sit after their labels in non-expanding HBoxes.
      chkShowLineDiscount = new Gtk.CheckButton(Language.Translate(20500));
      panel3v.PackStart(chkShowLineDiscount, false, false, 3);
      chkHideGridControls = new Gtk.CheckButton(Language.Translate(38314));
      panel3v.PackStart(chkHideGridControls, false, false, 3);
      chkKeepTableArrowOrders = new Gtk.CheckButton(Language.Translate(39843));
      // As with chkAssignToMenu, the handler is attached in every program while the check button
      // is packed only outside Pos.
      chkKeepTableArrowOrders.Toggled += ChkKeepTableArrowOrders_Toggled;
      // Adicionar em Menu no Pontua e Disco
      if (SolroMex.XDProgram != XDProg.Pos) {
        panel3v.PackStart(chkKeepTableArrowOrders, false, false, 3);
      }
      Gtk.HBox box_grid_size = new Gtk.HBox();
      labelGridTextSize = new Gtk.Label(Language.Translate(20116));
      labelGridTextSize.Xalign = 0f;
      box_grid_size.PackStart(labelGridTextSize, false, false, 3);

      entryGridTextSize = new XDctrNumbersWT();
      entryGridTextSize.WidthRequest = ViewUtils.scale(30);
      box_grid_size.PackStart(entryGridTextSize, false, false, 3);

      labelGridCellHeigh = new Gtk.Label(Language.Translate(20117));
      labelGridCellHeigh.Xalign = 0f;
      box_grid_size.PackStart(labelGridCellHeigh, false, false, 3);

      entryGridCellHeight = new XDctrNumbersWT();
      entryGridCellHeight.WidthRequest = ViewUtils.scale(30);
      box_grid_size.PackStart(entryGridCellHeight, false, false, 3);

      panel3v.PackStart(box_grid_size, false, false, 3);

      Gtk.HBox box_font_pizza_grid = new Gtk.HBox();
      labelFontSizePizzaItems = new Gtk.Label(Language.Translate(20456));
      labelFontSizePizzaItems.Xalign = 0f;
      box_font_pizza_grid.PackStart(labelFontSizePizzaItems, false, false, 3);

      entryFontSizePizzaItems = new XDctrNumbersWT();
      entryFontSizePizzaItems.WidthRequest = ViewUtils.scale(30);
      box_font_pizza_grid.PackStart(entryFontSizePizzaItems, false, false, 3);

      panel3v.PackStart(box_font_pizza_grid, false, false, 3);
      vboxAllConfiguration.PackStart(panel3Expander, false, false, 0);
      Gtk.VBox vboxRightConfiguration = new Gtk.VBox();
      Gtk.VBox panel4v = new Gtk.VBox();
      Gtk.Expander panel4 = new Gtk.Expander(Language.Translate(20506));
      panel4.LabelWidget.ModifyFont(FontDescription.FromString("Sans Bold 10"));
      panel4.UseUnderline = true;
      panel4.Expanded = true;
      panel4v.BorderWidth = 10;
      panel4.Add(panel4v);
      // Screen options. These check buttons are packed without expansion and rely on GTK's default
      // indicator, unlike the left column options, which set it explicitly along with a 3 pixel
      // border.
      chkCloseMessages = new Gtk.CheckButton();
      chkCloseMessages.CanFocus = true;
      chkCloseMessages.Name = "chkCloseMessages";
      chkCloseMessages.Label = Language.Translate(4343);
      panel4v.PackStart(chkCloseMessages, false, false, 0);
      chkShowLastSaleInformation = new Gtk.CheckButton();
      chkShowLastSaleInformation.CanFocus = true;
      chkShowLastSaleInformation.Name = "chkShowLastSaleInformation";
      chkShowLastSaleInformation.Label = Language.Translate(20143);
      panel4v.PackStart(chkShowLastSaleInformation, false, false, 0);
      chkSoundOnMessages = new Gtk.CheckButton();
      chkSoundOnMessages.CanFocus = true;
      chkSoundOnMessages.Name = "chkSoundOnMessages";
      chkSoundOnMessages.Label = Language.Translate(20453);
      panel4v.PackStart(chkSoundOnMessages, false, false, 0);
      chkCustomerSelectionConfirmation = new Gtk.CheckButton();
      chkCustomerSelectionConfirmation.CanFocus = true;
      chkCustomerSelectionConfirmation.Name = "chkCustomerSelectionConfirmation";
      chkCustomerSelectionConfirmation.Label = Language.Translate(20492);
      panel4v.PackStart(chkCustomerSelectionConfirmation, false, false, 0);
      chkFamixShowGroupItemsOnly = new Gtk.CheckButton();
      chkFamixShowGroupItemsOnly.CanFocus = true;
      chkFamixShowGroupItemsOnly.Name = "chkFamixShowGroupItemsOnly";
      chkFamixShowGroupItemsOnly.Label = Language.Translate(20489);
      panel4v.PackStart(chkFamixShowGroupItemsOnly, false, false, 0);
      chkShowPriceInItemsButtons = new Gtk.CheckButton();
      chkShowPriceInItemsButtons.CanFocus = true;
      chkShowPriceInItemsButtons.Name = "chkShowPriceInItemsButtons";
      chkShowPriceInItemsButtons.Label = Language.Translate(39176);
      panel4v.PackStart(chkShowPriceInItemsButtons, false, false, 0);
      chkUseShortDescription = new Gtk.CheckButton();
      chkUseShortDescription.CanFocus = true;
      chkUseShortDescription.Name = "chkShowPriceInItemsButtons";
      chkUseShortDescription.Label = Language.Translate(39177);
      panel4v.PackStart(chkUseShortDescription, false, false, 0);
      chkFamixShowNavigationBar = new Gtk.CheckButton();
      // The navigation bar and multi-level bar options exclude each other, but both can be off.
      // This lambda refers to chkFamixShowMultiLevelBar before that field is created. That works
      // because the lambda runs only on a toggle, after construction. Turning navigation on sets
      // multi-level off, and the multi-level handler then sees Active false and changes nothing,
      // so the two handlers do not loop.
      chkFamixShowNavigationBar.Toggled += (a, b) => {
        if (chkFamixShowNavigationBar.Active)
          chkFamixShowMultiLevelBar.Active = false;
      };
      chkFamixShowNavigationBar.CanFocus = true;
      chkFamixShowNavigationBar.Name = "chkFamixShowNavigationBar";
      chkFamixShowNavigationBar.Label = Language.Translate(39840) + " " + Language.Translate(39841);
      panel4v.PackStart(chkFamixShowNavigationBar, false, false, 0);
      chkFamixShowMultiLevelBar = new Gtk.CheckButton();
      chkFamixShowMultiLevelBar.Toggled += (a, b) => {
        if (chkFamixShowMultiLevelBar.Active)
          chkFamixShowNavigationBar.Active = false;
      };
      chkFamixShowMultiLevelBar.CanFocus = true;
      chkFamixShowMultiLevelBar.Name = "chkFamixShowMultiLevelBar";
      chkFamixShowMultiLevelBar.Label = Language.Translate(39840) + " " + Language.Translate(39842);
      panel4v.PackStart(chkFamixShowMultiLevelBar, false, false, 0);
      chkFamixSortItemsByName = new Gtk.CheckButton();
      chkFamixSortItemsByName.CanFocus = true;
      chkFamixSortItemsByName.Name = "chkFamixSortItemsByName";
      chkFamixSortItemsByName.Label = Language.Translate(39834);
      panel4v.PackStart(chkFamixSortItemsByName, false, false, 0);
      chkFamixSortItemGroupsByName = new Gtk.CheckButton();
      chkFamixSortItemGroupsByName.CanFocus = true;
      chkFamixSortItemGroupsByName.Name = "chkFamixSortItemGroupsByName";
      chkFamixSortItemGroupsByName.Label = Language.Translate(39236);
      panel4v.PackStart(chkFamixSortItemGroupsByName, false, false, 0);
      chkDocumentSortMode = new Gtk.CheckButton();
      chkDocumentSortMode.CanFocus = true;
      chkDocumentSortMode.Name = "chkDocumentSortMode";
      chkDocumentSortMode.Label = Language.Translate(14174);
      panel4v.PackStart(chkDocumentSortMode, false, false, 0);
      vboxRightConfiguration.PackStart(panel4, false, false, 3);
      Gtk.VBox panel5v = new Gtk.VBox();
      Gtk.Expander panel5 = new Gtk.Expander(Language.Translate(20507));
      panel5.LabelWidget.ModifyFont(FontDescription.FromString("Sans Bold 10"));
      panel5.UseUnderline = true;
      panel5.Expanded = true;
      panel5v.BorderWidth = 10;
      panel5.Add(panel5v);
      // Outside Disco, the unlimited tables option goes in the tables panel with one label. In
      // Disco it is built later in the bar panel with a different label. Either way, the field
      // refers to the widget actually on screen.
      if (SolroMex.XDProgram != XDProg.Disco) {
        chkUnlimitedNumberTables = new Gtk.CheckButton();
        chkUnlimitedNumberTables.CanFocus = true;
        chkUnlimitedNumberTables.Name = "chkUnlimitedNumberTables";
        chkUnlimitedNumberTables.Label = Language.Translate(20525);
        panel5v.PackStart(chkUnlimitedNumberTables, false, false, 0);
      }

      chkSaveCustomerOnTables = new Gtk.CheckButton();
      chkSaveCustomerOnTables.CanFocus = true;
      chkSaveCustomerOnTables.Name = "chkSaveCustomerOnTables";
      chkSaveCustomerOnTables.Label = Language.Translate(20302);
      panel5v.PackStart(chkSaveCustomerOnTables, false, false, 0);
      // In Pos, save-customer-on-tables starts checked. The tables panel is not added in Pos, so
      // the option stays checked without being visible.
      if (SolroMex.XDProgram == XDProg.Pos) {
        chkSaveCustomerOnTables.Active = true;
      }

      chkTransfersSendCustomer = new Gtk.CheckButton();
      chkTransfersSendCustomer.CanFocus = true;
      chkTransfersSendCustomer.Name = "chkTransfersSendCustomer";
      chkTransfersSendCustomer.Label = Language.Translate(40083);
      // In Pos the two transfer options are not packed and start checked. Outside Pos they are
      // shown and start unchecked.
      if (SolroMex.XDProgram != XDProg.Pos) {
        panel5v.PackStart(chkTransfersSendCustomer, false, false, 0);
      } else {
        chkTransfersSendCustomer.Active = true;
      }

      chkPartialTransfersSendCustomer = new Gtk.CheckButton();
      chkPartialTransfersSendCustomer.CanFocus = true;
      chkPartialTransfersSendCustomer.Name = "chkPartialTransfersSendCustomer";
      chkPartialTransfersSendCustomer.Label = Language.Translate(40082);
      if (SolroMex.XDProgram != XDProg.Pos) {
        panel5v.PackStart(chkPartialTransfersSendCustomer, false, false, 0);
      } else {
        chkPartialTransfersSendCustomer.Active = true;
      }

      chknTransferGuideMustBePrinted = new Gtk.CheckButton();
      chknTransferGuideMustBePrinted.CanFocus = true;
      chknTransferGuideMustBePrinted.Name = "chknTransferGuideMustBePrinted";
      chknTransferGuideMustBePrinted.Label = Language.Translate(46728);
      panel5v.PackStart(chknTransferGuideMustBePrinted, false, false, 0);

      // Check button chkGraficTableSelection
      chkGraficTableSelection = new Gtk.CheckButton();
      chkGraficTableSelection.CanFocus = true;
      chkGraficTableSelection.Name = "chkGraficTableSelection";
      chkGraficTableSelection.Label = Language.Translate(20452);
      panel5v.PackStart(chkGraficTableSelection, false, false, 0);

      // Check button
      chkShowTableTime = new Gtk.CheckButton();
      chkShowTableTime.CanFocus = true;
      chkShowTableTime.Name = "chkShowFacObs";
      chkShowTableTime.Label = Language.Translate(14213);
      panel5v.PackStart(chkShowTableTime, false, false, 0);

      // Check button
      chkAskNumberPersons = new Gtk.CheckButton();
      chkAskNumberPersons.CanFocus = true;
      chkAskNumberPersons.Name = "chkOrdersById";
      chkAskNumberPersons.Label = Language.Translate(13562);
      panel5v.PackStart(chkAskNumberPersons, false, false, 0);

      // Check button
      chkSubtotalMaintainsBoard = new Gtk.CheckButton();
      chkSubtotalMaintainsBoard.CanFocus = true;
      chkSubtotalMaintainsBoard.Name = "chkSubtotalMaintainsBoard";
      chkSubtotalMaintainsBoard.Label = Language.Translate(20315); //Maintains board after subtotal
      panel5v.PackStart(chkSubtotalMaintainsBoard, false, false, 0);

      chkNameTableWithCustomer = new Gtk.CheckButton();
      chkNameTableWithCustomer.CanFocus = true;
      chkNameTableWithCustomer.Name = "chkNameTableWithCustomer";
      // For the PT, BR and AO language settings in the Spa program, these two check buttons get
      // fixed Portuguese text instead of the translated text. Every other combination uses
      // Language.Translate.
      if (IniFile.Lang == "PT" || IniFile.Lang == "BR" || IniFile.Lang == "AO") {
          if (SolroMex.XDProgram == XDProg.Spa) {
              chkNameTableWithCustomer.Label = "Nomear cadeira com nome de cliente";
          } else {
              chkNameTableWithCustomer.Label = Language.Translate(20488);
          }
      } else {
          chkNameTableWithCustomer.Label = Language.Translate(20488);
      }

      panel5v.PackStart(chkNameTableWithCustomer, false, false, 0);

      chkShowUserOnBoards = new Gtk.CheckButton();
      chkShowUserOnBoards.CanFocus = true;
      chkShowUserOnBoards.Name = "chkShowUserOnBoards";
      if (IniFile.Lang == "PT" || IniFile.Lang == "BR" || IniFile.Lang == "AO") {
          if (SolroMex.XDProgram == XDProg.Spa) {
              chkShowUserOnBoards.Label = "Mostrar empregado inicial";
          } else {
              chkShowUserOnBoards.Label = Language.Translate(38403);
          }
      } else {
          chkShowUserOnBoards.Label = Language.Translate(38403);
      }

      panel5v.PackStart(chkShowUserOnBoards, false, false, 0);

      chkAlwaysAskAlternativeTable = new Gtk.CheckButton();
      chkAlwaysAskAlternativeTable.CanFocus = true;
      chkAlwaysAskAlternativeTable.Name = "chkAllwaysAskAlternativeTable";
      chkAlwaysAskAlternativeTable.Label = Language.Translate(38445);
      panel5v.PackStart(chkAlwaysAskAlternativeTable, false, false, 0);

      // Mostrar o botão "Recalcular" quando o documento for transferido
      chkRecalculateOnTransfer = new Gtk.CheckButton();
      chkRecalculateOnTransfer.CanFocus = true;
      chkRecalculateOnTransfer.Name = "chkRecalculateOnTransfer";
      chkRecalculateOnTransfer.Label = Language.Translate(20312);
      panel5v.PackStart(chkRecalculateOnTransfer, false, false, 0);

      // The whole tables panel is left out in Pos. Its check buttons still exist as fields with
      // the Active values set above.
      if (SolroMex.XDProgram != XDProg.Pos) {
        vboxRightConfiguration.PackStart(panel5, false, false, 3);
      }

      Gtk.VBox panel6v = new Gtk.VBox();
      Gtk.Expander panel6 = new Gtk.Expander(Language.Translate(20508));
      panel6.LabelWidget.ModifyFont(FontDescription.FromString("Sans Bold 10"));
      panel6.UseUnderline = true;
      panel6.Expanded = true;
      panel6v.BorderWidth = 10;
      panel6.Add(panel6v);

      // In Disco, any child named chkUnlimitedNumberTables is removed from the tables panel before
      // the field is replaced with a new check button in the bar panel. The field then refers only
      // to the button that is shown.
      if (SolroMex.XDProgram == XDProg.Disco) {
        // verificando se unlimited number tables já vai dar erro um pouco abaixo
        var childrenWidgets = panel5v.Children.ToList();
        if (childrenWidgets.Any(x => x.Name == "chkUnlimitedNumberTables")) {
          panel5v.Remove(chkUnlimitedNumberTables);
        }
        chkUnlimitedNumberTables = new Gtk.CheckButton();
        chkUnlimitedNumberTables.CanFocus = true;
        chkUnlimitedNumberTables.Name = "chkUnlimitedNumberTables";
        chkUnlimitedNumberTables.Label = Language.Translate(12112);
        panel6v.PackStart(chkUnlimitedNumberTables, false, false, 0);
      }

      // The card system check button is always created, but where it goes depends on the program.
      // The delay row built next always goes with it.
      chkCardSystem = new Gtk.CheckButton();
      chkCardSystem.CanFocus = true;
      chkCardSystem.Name = "chkCardSystem";
      var hbox_cardsystemDelay = new Gtk.HBox();
      chkCardSystemDelay = new Gtk.CheckButton();
      chkCardSystemDelay.CanFocus = true;
      chkCardSystemDelay.Name = "chkCardSystemDelay";
      chkCardSystemDelay.Label = Language.Translate(45700);
      hbox_cardsystemDelay.PackStart(chkCardSystemDelay, false, false, 0);
      txtCardSystemDelay = new XDctrNumbersWT();
      txtCardSystemDelay.CanFocus = true;
      txtCardSystemDelay.Name = "txtCardSystemDelay";
      txtCardSystemDelay.Width = 30;
      txtCardSystemDelay.FormatationType = XDctrNumbersWT.FormatType.PositiveNumbers;
      txtCardSystemDelay.Sensitive = false;
      hbox_cardsystemDelay.PackStart(txtCardSystemDelay, false, false, 5);
      // The delay box starts insensitive and follows the delay check button on every click, so a
      // delay can be typed only while the option is ticked.
      chkCardSystemDelay.Clicked += (a, b) => {
        txtCardSystemDelay.Sensitive = chkCardSystemDelay.Active;
      };

      // In Pontua the card option and its delay row go in the orders expander, with the same
      // indicator and border as the other orders options. Otherwise they go in the bar panel,
      // which is packed only in Disco. For example, in Pos neither is shown.
      if (SolroMex.XDProgram == XDProg.Pontua) {
        chkCardSystem.DrawIndicator = true;
        chkCardSystem.UseUnderline = true;
        chkCardSystem.BorderWidth = 3;
        chkCardSystem.Label = Language.Translate(39865); //Usar Cartões
        ordersExpanderContent.PackStart(chkCardSystem, false, false, 0);
        ordersExpanderContent.PackStart(hbox_cardsystemDelay, false, false, 0);
      } else {
        chkCardSystem.Label = Language.Translate(14057);
        panel6v.PackStart(chkCardSystem, false, false, 0);
        panel6v.PackStart(hbox_cardsystemDelay, false, false, 0);
      }

      chkShowConsumption = new Gtk.CheckButton();
      chkShowConsumption.CanFocus = true;
      chkShowConsumption.Name = "chkShowConsumption";
      chkShowConsumption.Label = Language.Translate(15067);
      panel6v.PackStart(chkShowConsumption, false, false, 0);
      chkRequestBarNumber = new Gtk.CheckButton();
      chkRequestBarNumber.CanFocus = true;
      chkRequestBarNumber.Name = "chkRequestBarNumber";
      chkRequestBarNumber.Label = Language.Translate(12111);
      panel6v.PackStart(chkRequestBarNumber, false, false, 0);
      // Só funciona no Disco
      if (SolroMex.XDProgram == XDProg.Disco) {
        vboxRightConfiguration.PackStart(panel6, false, false, 3);
      }
      // General options, always added at the bottom of the right column. Unlike the other
      // expanders, it does not set UseUnderline.
      Gtk.Expander panel7 = new Gtk.Expander(Language.Translate(20509));
      panel7.LabelWidget.ModifyFont(FontDescription.FromString("Sans Bold 10"));

      panel7.Expanded = true;

      var panel7v = new Gtk.VBox();
      panel7v.BorderWidth = 10;

      chkOnlineVat = new CheckButton {
        CanFocus = true,
        Name = "chkOnlineVat",
        Label = Language.Translate(13557)
      };
      panel7v.PackStart(chkOnlineVat, false, false, 0);

      chkButtonLongPress = new Gtk.CheckButton
      {
        CanFocus = true,
        Name = "chkButtonLongPress",
        Label = Language.Translate(38656) //Na grelha da mesa, ao pressionar e manter o botão os números de lugares sobem
      };
      panel7v.PackStart(chkButtonLongPress, false, false, 0);

      panel7.Add(panel7v);
      vboxRightConfiguration.PackStart(panel7, false, false, 3);

      // The two option columns sit side by side without expanding, so each keeps its natural
      // width.
      Gtk.HBox hboxa = new Gtk.HBox();
      hboxa.PackStart(vboxAllConfiguration, false, false, 0);
      hboxa.PackStart(vboxRightConfiguration, false, false, 0);

      // The options notebook is added to vbox8 under the printer and application notebooks.
      var configurationNotebook = new NotebookXD();
      configurationNotebook.AddNewTab(Language.Translate(4097), null, hboxa);

      vbox8.Add(configurationNotebook);
      Gtk.Box.BoxChild w306 = ((Gtk.Box.BoxChild)(vbox8[notebook6]));
      w306.Position = 2;
      w306.Expand = false;
      w306.Fill = false;
      // The right column expands and fills, so it takes any width the window has beyond the left
      // column.
      hbox1.Add(vbox8);
      Gtk.Box.BoxChild w307 = ((Gtk.Box.BoxChild)(hbox1[vbox8]));
      w307.Position = 2;
      w307.Expand = true;
      w307.Fill = true;
      // The finished columns are attached to the viewport and the scrolled area only now, after
      // every child row is in place.
      viewPort.Add(hbox1);
      ScroolBarLarge.Add(viewPort);

      // Bottom bar. The keyboard button is packed at the start. Save is packed at the end first
      // and so sits at the far right, with close to its left.
      hbox38 = new Gtk.HBox(false, 6);
      hbox38.Name = "hbox38";

      keyboardButton = new XDctrButtonWT((RalnoRa.Utils.ButtonType)8);
      hbox38.PackStart(keyboardButton, false, false, 0);

      buttonSave = new XDctrButtonWT((RalnoRa.Utils.ButtonType)3);
      buttonSave.Name = "buttonSave";
      hbox38.PackEnd(buttonSave, false, false, 0);

      buttonClose = new XDctrButtonWT((RalnoRa.Utils.ButtonType)6);
      buttonClose.Name = "buttonClose";
      hbox38.PackEnd(buttonClose, false, false, 0);
      // Packed at the end of vbox2 without expansion, so the bar stays below the scrolled area at
      // its natural height.
      vbox2.PackEnd(hbox38, false, false, 0);
      // Shows every widget under the Fixed. Rows that were built but never packed stay hidden
      // because they are not in the tree.
      if (Child != null) {
        Child.ShowAll();
      }

      buttonExtraPrinters.Sensitive = false;

      // The window is shown before these handlers are attached, so Active or value changes made
      // during construction do not run them. Later changes, from the user or from code, do.
      Show();
      chkStartWithTables.Activated += OnChkStartWithTablesActivated;
      chkUseFamixInitialGroupId.Clicked += OnChkUseFamixInitialGroupIdClicked;
      chkX64.Toggled += OnChkX64Toggled;
      buttonX64Advanced.Clicked += OnButtonX64AdvancedClicked;
      buttonExternalApplication.Clicked += OnButtonExternalApplicationClicked;
      buttonClose.Clicked += OnButtonCloseClicked;
      buttonSave.Clicked += OnButtonSaveClicked;
      // These buttons use XDctrButtonWT's own click delegate type. The SiTef button and the
      // customer item weight button get handlers here even when their rows were not packed.
      btnEmailConfiguration.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(HandleButtonEmailConfigurationClicked);
      btnDocDefaults.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(DocDefaultsClicked);
      btnDropboxConfig.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(BtnDropboxConfig_Clicked);
      btnMobileDevicesConfig.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(BtnMobileDevicesConfig_Clicked);
      sitefButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(BtnSiTefConfig_Clicked);
      btnSecondScreenConfig.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(BtnSecondScreenConfig_Clicked);
      btnCustomerItemWeight.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(BtnCustomerItemWeight_Clicked);
      // For country codes 55 and 351, the online print option stays visible but cannot be changed.
      // Its state can still be set by code.
      if (SolroMex.ClientCountryCode == 55 || SolroMex.ClientCountryCode == 351) // online foi desactivado no brasil e em portugal
        chkOnlinePrint.Sensitive = false;
    }
  }
}
