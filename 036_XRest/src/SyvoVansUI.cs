/*
 * Shows a fixed-size dialog for listing and editing the report definitions stored for the current
 * terminal. The constructor builds the widgets, then wires their handlers, then loads the reports
 * into a grid. Reports whose Parameters contain "FCONTA" are always filtered out of that grid.
 * Picking a grid row or typing a known Id fills the form and sets currentReport. Save updates that
 * report, or inserts a new one when currentReport is null, then reloads the grid from the provider
 * and clears the form. Closing reloads the main window's report dictionary before the window is
 * destroyed.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Data.Providers;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;

namespace XRest
{
	public class SyvoVansUI : Gtk.Window
	{
		/// <summary>
		/// Scaled once in the constructor and used by MyBuild to size the window, the background
		/// and the outer box.
		/// </summary>
		private int windowWidth, windowHeight;

		private Gtk.VBox vbox2;
		private Gtk.VBox vBoxDataGridList;
		private Gtk.HBox hbox1;
		private Gtk.VBox vbox3;
		private Gtk.HBox hbox2;
		private Gtk.HBox hbox3;
		private Gtk.ComboBox cmbReportType;
		private Gtk.FileChooserButton fcbReportURI;
		private Gtk.CheckButton chkVisible;
		private Gtk.Label lblName;
		private Gtk.Label lblReport;
		private Gtk.Label lblPath;
		private Gtk.Table table2;
		private Gtk.Label lblNota;
		private Gtk.Label lblNotaDesc1;
		private Gtk.Label lblNotaDesc2;
		private EntryXD txtName;
		private EntryXD txtId;
		private XDctrButtonWT keyboardButton;
		private XDctrButtonWT btnSave;
		private XDctrButtonWT btnNew;
		private XDctrButtonWT btnDelete;
		private XDctrButtonWT btnExit;
		/// <summary>
		/// Report shown in the form; null means the next save inserts a new row instead of updating
		/// this one.
		/// </summary>
		private ReportBE currentReport;
		private Window _parentWindow;
		/// <summary>
		/// Filled only in Initialize and read by OnEntryIdChange; save and delete refresh the grid
		/// but not this list.
		/// </summary>
		List<ReportBE> _reportList;
		private DataGridList<ReportBE> _reportDataGridList;
		/// <summary>
		/// Widget that last gained focus as an Entry, TextView or FormatedEntryWT; OpenKeyboard
		/// writes its input into it.
		/// </summary>
		private object currentFocusedObject;

		/// <summary>
		/// The call order matters: Behavoir subscribes to widgets that MyBuild creates, and
		/// Initialize packs the grid into vBoxDataGridList and enables keyboard handling on
		/// controls that must already exist.
		/// </summary>
		public SyvoVansUI(Window parentWindow) : base(WindowType.Toplevel)
		{
			windowWidth = ViewUtils.scale(610);
			windowHeight = ViewUtils.scaleHeight(503);

			this.Decorated = false;
			_parentWindow = parentWindow;
			TransientFor = parentWindow;
			// Set Window Type
			TypeHint = Gdk.WindowTypeHint.Dialog;
			//Creates the UI
			MyBuild();
			//Apply events
			Behavoir();
			//Initialize
			Initialize();
		}

		private void MyBuild()
		{
			this.Title = "Config SyvoVan";
			this.WidthRequest = windowWidth;
			this.HeightRequest = windowHeight;
			this.Resizable = false;
			Fixed fixedBackground = new Fixed();
			// The background Fixed is sized to the whole window, and vbox2 is placed on it at the
			// origin with the same size, so the form sits over the painted background.
			SkinUtilsUI.Background.SetFixedBackgroundColor(fixedBackground, windowWidth, windowHeight);
			base.Add(fixedBackground);

			this.vbox2 = new Gtk.VBox(false, 6);
			this.vbox2.Name = "vbox2";
			this.vbox2.BorderWidth = ((uint)(10));
			this.vbox2.WidthRequest = windowWidth;
			this.vbox2.HeightRequest = windowHeight;

			fixedBackground.Put(vbox2, 0, 0);

			// Container child vbox2.Gtk.Box+BoxChild
			this.vBoxDataGridList = new Gtk.VBox();
			this.vBoxDataGridList.Name = "vBoxDataGridList";
			this.vbox2.PackStart(this.vBoxDataGridList, true, true, 0);

			this.hbox1 = new Gtk.HBox();
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;
			this.vbox2.PackStart(this.hbox1, false, false, 0);
			// Container child hbox1.Gtk.Box+BoxChild
			this.vbox3 = new Gtk.VBox();
			this.vbox3.Name = "vbox3";
			this.vbox3.Spacing = 6;
			this.hbox1.PackStart(this.vbox3, true, true, 0);
			// Container child vbox3.Gtk.Box+BoxChild
			this.hbox2 = new Gtk.HBox(false, 6);
			this.vbox3.PackStart(this.hbox2, false, false, 0);
			Gtk.Label lblId = new Gtk.Label();
			lblId.WidthRequest = ViewUtils.scale(70);
			lblId.Xalign = 0;
			lblId.LabelProp = "Id :";
			SkinUtilsUI.Font.SetLabelFont(lblId);
			this.hbox2.PackStart(lblId, false, false, 0);
			// Container child hbox2.Gtk.Box+BoxChild
			this.txtId = new EntryXD();
			this.txtId.HeightRequest = 32;

			// Integer format so that OnEntryIdChange can read the typed value through GetInteger.
			this.txtId.Format = EntryXD.FormatType.Integer;
			this.txtId.WidthRequest = ViewUtils.scale(100);
			this.hbox2.PackStart(this.txtId, false, false, 0);
			// Container child hbox2.Gtk.Box+BoxChild
			this.lblName = new Gtk.Label();
			lblName.WidthRequest = ViewUtils.scale(70);
			lblName.Xalign = 0;
			lblName.WidthRequest = ViewUtils.scale(80);
			lblName.LabelProp = Language.Translate(103) + ":";
			SkinUtilsUI.Font.SetLabelFont(lblName);
			this.hbox2.PackStart(this.lblName, false, false, 0);
			// Container child hbox2.Gtk.Box+BoxChild
			this.txtName = new EntryXD();
			this.txtName.HeightRequest = 32;
			this.hbox2.PackStart(this.txtName, true, true, 0);
			// Container child vbox3.Gtk.Box+BoxChild
			this.hbox3 = new Gtk.HBox(false, 6);
			this.vbox3.PackStart(this.hbox3, false, false, 0);
			// Container child hbox3.Gtk.Box+BoxChild
			this.lblReport = new Gtk.Label();
			this.lblReport.Xalign = 0;
			this.lblReport.WidthRequest = ViewUtils.scale(70);
			lblReport.Text = Language.Translate(12000) + ":";
			SkinUtilsUI.Font.SetLabelFont(lblReport);
			this.hbox3.PackStart(this.lblReport, false, false, 0);
			// Container child hbox3.Gtk.Box+BoxChild
			this.cmbReportType = Gtk.ComboBox.NewText();
			this.cmbReportType.WidthRequest = ViewUtils.scale(100);
			this.hbox3.PackStart(this.cmbReportType, false, false, 0);
			// Container child hbox3.Gtk.Box+BoxChild
			this.lblPath = new Gtk.Label();
			this.lblPath.WidthRequest = ViewUtils.scale(80);
			this.lblPath.Xalign = 0;
			this.lblPath.Text = Language.Translate(12007) + ":";
			SkinUtilsUI.Font.SetLabelFont(lblPath);
			this.hbox3.PackStart(this.lblPath, false, false, 0);
			// Container child hbox3.Gtk.Box+BoxChild
			this.fcbReportURI = new Gtk.FileChooserButton("Select a File",
				Gtk.FileChooserAction.Open);
			this.hbox3.PackStart(this.fcbReportURI, true, true, 0);
			// Container child vbox3.Gtk.Box+BoxChild
			this.chkVisible = new Gtk.CheckButton();
			this.chkVisible.Label = Language.Translate(12001);
			this.chkVisible.ModifyFg(StateType.Normal, SkinBO.GetInstance().SkinBE.SkinFontColor);
			// Checked by default, the same state that OnButtonNewClicked restores.
			this.chkVisible.Active = true;
			this.vbox3.PackStart(this.chkVisible, false, false, 0);
			// Container child vbox3.Gtk.Box+BoxChild
			this.table2 = new Gtk.Table(((uint)(3)), ((uint)(3)), false);
			this.table2.RowSpacing = ((uint)(6));
			this.table2.ColumnSpacing = ((uint)(6));
			// Container child table2.Gtk.Table+TableChild
			this.lblNota = new Gtk.Label();
			this.lblNota.LabelProp = Language.Translate(12006) + ":";
			SkinUtilsUI.Font.SetLabelFont(lblNota);
			this.table2.Add(this.lblNota);
			Gtk.Table.TableChild w23 = ((Gtk.Table.TableChild)(this.table2[this.lblNota]));
			w23.XOptions = Gtk.AttachOptions.Fill;
			w23.YOptions = Gtk.AttachOptions.Fill;
			// Container child table2.Gtk.Table+TableChild
			this.lblNotaDesc1 = new Gtk.Label();
			this.lblNotaDesc1.Xalign = 0;
			this.lblNotaDesc1.LabelProp = Language.Translate(12010);
			SkinUtilsUI.Font.SetLabelFont(lblNotaDesc1);
			this.table2.Add(this.lblNotaDesc1);
			Gtk.Table.TableChild w24 = ((Gtk.Table.TableChild)(this.table2[this.lblNotaDesc1]));
			w24.LeftAttach = ((uint)(1));
			w24.RightAttach = ((uint)(2));
			w24.XOptions = Gtk.AttachOptions.Fill;
			w24.YOptions = Gtk.AttachOptions.Fill;
			// Container child table2.Gtk.Table+TableChild
			this.lblNotaDesc2 = new Gtk.Label();
			this.lblNotaDesc2.Xalign = 0;
			this.lblNotaDesc2.LabelProp = Language.Translate(12011);
			SkinUtilsUI.Font.SetLabelFont(lblNotaDesc2);
			this.table2.Add(this.lblNotaDesc2);
			Gtk.Table.TableChild w25 = ((Gtk.Table.TableChild)(this.table2[this.lblNotaDesc2]));
			w25.TopAttach = ((uint)(1));
			w25.BottomAttach = ((uint)(2));
			w25.LeftAttach = ((uint)(1));
			w25.RightAttach = ((uint)(2));
			w25.XOptions = Gtk.AttachOptions.Fill;
			w25.YOptions = Gtk.AttachOptions.Fill;
			this.vbox3.Add(this.table2);
			// Packed from the end of vbox3 at position 3, so the note table comes after the Id,
			// report and visibility rows.
			Gtk.Box.BoxChild w26 = ((Gtk.Box.BoxChild)(this.vbox3[this.table2]));
			w26.PackType = Gtk.PackType.End;
			w26.Position = 3;
			w26.Expand = false;
			w26.Fill = false;

			Gtk.HBox tableButtons = new Gtk.HBox(false, 6);
			this.vbox2.PackEnd(tableButtons, false, false, 0);

			this.keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
			this.btnNew = new XDctrButtonWT(ButtonType.New);
			this.btnSave = new XDctrButtonWT(ButtonType.Save);
			this.btnExit = new XDctrButtonWT(ButtonType.Exit);
			this.btnDelete = new XDctrButtonWT(ButtonType.Delete);
			
			// Keyboard and New are packed from the left; Save, Exit and Delete are packed from the
			// right, so Save ends up at the far right edge.
			tableButtons.PackStart(keyboardButton, false, false, 0);
			tableButtons.PackStart(btnNew, false, false, 0);
			tableButtons.PackEnd(btnSave, false, false, 0);
			tableButtons.PackEnd(btnExit, false, false, 0);
			tableButtons.PackEnd(btnDelete, false, false, 0);
		}

		private void Behavoir()
		{
			//Add the events
			txtId.Changed += OnEntryIdChange;
			// Closing from the title bar and the Exit button both end up in OnDeleteEvent.
			DeleteEvent += OnDeleteEvent;
			btnSave.Clicked += OnButtonSaveClicked;
			btnNew.Clicked += OnButtonNewClicked;
			btnDelete.Clicked += OnButtonDeleteClicked;
			btnExit.Clicked += OnButtonExitClicked;
		}

		/// <summary>
		/// Inserts one default report that points to a file under PathDocLayout/Reports, for
		/// example ".../Reports/LISTA_CLIENTES.xdr". Its type is fixed to "SQL" and its visibility
		/// comes from chkVisible, which is still checked while Initialize runs. Each call catches
		/// and logs its own exception, so one failed insert doesn't stop the later defaults.
		/// </summary>
		private void AddReports(string name, string filename){
			try
			{
				ReportBE reportBE = new ReportBE();
				reportBE.Name = name;
				reportBE.ReportURI = Constant.PathDocLayout + System.IO.Path.DirectorySeparatorChar
					+ "Reports" + System.IO.Path.DirectorySeparatorChar + filename;
				reportBE.Visible = chkVisible.Active;
				reportBE.Parameters = "SQL";
				reportBE.TerminalId = IniFile.Terminal;
				ReportProvider provider = new ReportProvider();
				provider.Insert(reportBE);
			}catch(Exception e){Log.Write(e);}
		}

		private void Initialize()
		{
			//Set main properties
			this.Title = Language.Translate(12299);
			this.SetPosition(WindowPosition.CenterOnParent);
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			// Stays disabled until ActivateKeyboard sees a supported widget take focus.
			keyboardButton.Sensitive = false;
			keyboardButton.Clicked += OpenKeyboard;
			txtName.FocusInEvent += ActivateKeyboard;
			
			//Create Reports
			fcbReportURI.SetCurrentFolderUri(Constant.PathDocLayout + System.IO.Path.DirectorySeparatorChar + "Reports");
			FileFilter fileFilter = new FileFilter();
			fileFilter.AddPattern("*.xdr");
			fcbReportURI.Filter = fileFilter;
			
			ReportProvider reportProvider = new ReportProvider();
			// Reads every report for this terminal and drops those whose Parameters contain
			// "FCONTA"; the same filter is applied on every reload below.
			_reportList = reportProvider.GetAll(IniFile.Terminal).Where(o => !o.Parameters.Contains("FCONTA")).ToList();

			// Criar as configurações default dos reports do terminal
			if (_reportList == null || _reportList.Count == 0) {
				AddReports("Consumo de clientes", "CONSUMO_CLIENTES.xdr");
				AddReports("Lista de clientes", "LISTA_CLIENTES.xdr");
				AddReports("Lista de produtos", "LISTA_PRODUTOS.xdr");
				if(SolroMex.ClientCountryCode == 55){
					AddReports("Detalhes Delivery", "VENDAS_DELIVERY.xdr");
				}
				_reportList = reportProvider.GetAll(IniFile.Terminal).Where(o => !o.Parameters.Contains("FCONTA")).ToList();
			}

			if(_reportList == null){
				_reportList = new List<ReportBE>();
			}

			// Each column string is comma-separated: the heading, the ReportBE member to show, and
			// the alignment; the visibility column also carries a trailing 50.
			_reportDataGridList = new DataGridList<ReportBE>(_reportList, 			new string[] 
				{ 	"Id,Id,left", 
				 	Language.Translate (103) + ",Name,left",
				  	Language.Translate (12000) + ",ReportURIFileName,left",
				    Language.Translate(4039) + ",ParameterType,left",
					Language.Translate(12001) + ",VisibleString,right,50"
				});
			_reportDataGridList.WidthRequest = 550;
			_reportDataGridList.SetColumnsResizable(true);
			// Moving the grid cursor loads the selected report into the form, so a later Save
			// updates it rather than inserting.
			_reportDataGridList.TreeView.CursorChanged += new EventHandler(delegate(object sender, EventArgs args) {
				LoadReport(_reportDataGridList.GetSelectedDocument());
			});

			vBoxDataGridList.PackStart(_reportDataGridList, true, true, 0);

			cmbReportType.InsertText(0, "SQL");
			
			// Selecting the only entry ensures ActiveText is "SQL" and not null when a save copies
			// it into Parameters.
			cmbReportType.Active = 0;

			ShowAll();
		}

		private void SaveReport()
		{
			if (string.IsNullOrEmpty(txtName.Text) || string.IsNullOrEmpty(fcbReportURI.Filename))
			{
				MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(12003));
				return;
			}

			if(cmbReportType.ActiveText.Equals("FCONTA")){
				if(_reportDataGridList.DocumentList.Where(o => o.Parameters.Contains("FCONTA")).Any()){
					MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(12004));
					return;
				}
			}

			ReportProvider provider = new ReportProvider();
			ReportBE reportBE = new ReportBE();
			reportBE.Name = txtName.Text;
			reportBE.ReportURI = fcbReportURI.Filename;
			reportBE.Visible = chkVisible.Active;
			reportBE.Parameters = "";
			reportBE.Parameters += cmbReportType.ActiveText;
			reportBE.TerminalId = IniFile.Terminal;
			
			provider.Insert(reportBE);

			if(cmbReportType.ActiveText.Equals("FCONTA"))
				SyvoVansUtil.FContaEnable = true;


			List<ReportBE> listReport = provider.GetAll(IniFile.Terminal).Where(o => !o.Parameters.Contains("FCONTA")).ToList();

			_reportDataGridList.ModifyList(listReport);
		}

		/// <summary>
		/// Copies the report's Id, name, file and visibility into the form and remembers it as
		/// currentReport; cmbReportType is left as it is. Setting txtId.Text raises
		/// OnEntryIdChange, which finds the same report by Id.
		/// </summary>
		private void LoadReport(ReportBE rep)
		{
			currentReport = rep;
			txtId.Text = currentReport.Id.ToString();
			txtName.Text = currentReport.Name;
			fcbReportURI.SetFilename(currentReport.ReportURI);
			chkVisible.Active = currentReport.Visible;
		}

		#region protected methods

		/// <summary>
		/// SingleOrDefault returns null when no Id matches and throws InvalidOperationException if
		/// two entries share the Id. A match loads that report. No match clears the form through
		/// the New button, which also sets currentReport to null.
		/// </summary>
		protected void OnEntryIdChange(object sender, EventArgs e)
		{
			ReportBE rep = _reportList.SingleOrDefault(x => x.Id == txtId.GetInteger());

			if (rep != null)
			{
				LoadReport(rep);
			}
			else
			{
				btnNew.Click();
			}
		}

		/// <summary>
		/// The main window's report dictionary is reloaded before the dialog is destroyed, so the
		/// main window picks up changes made here. args isn't read, which lets Exit pass null.
		/// </summary>
		protected void OnDeleteEvent(object o, DeleteEventArgs args)
		{
			MainWindow.LoadGlobalDicReports();
			Destroy();
		}

		/// <summary>
		/// Resets the form to its starting state, with an empty Id, name and file, Visible checked
		/// and the "SQL" type. Because currentReport becomes null, the next save inserts a new
		/// report.
		/// </summary>
		protected void OnButtonNewClicked(XDctrButtonWT sender)
		{
			currentReport = null;
			txtId.Text = "";
			txtName.Text = "";
			fcbReportURI.SetUri("");
			chkVisible.Active = true;
			cmbReportType.Active = 0;
		}

		protected void OnButtonDeleteClicked(XDctrButtonWT sender)
		{
			// A SelectedRow below zero means no grid row is selected, so nothing is deleted.
			if (_reportDataGridList.SelectedRow < 0)
			{
				MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(12005));
				return;
			}
		
			ReportProvider provider = new ReportProvider();
			// Deletes the selected row's report, reloads the grid with the FCONTA filter, then
			// clears the form so currentReport doesn't point at the removed report.
			provider.Delete(_reportDataGridList.GetSelectedDocument());
			_reportDataGridList.ModifyList(provider.GetAll(IniFile.Terminal).Where(o => !o.Parameters.Contains("FCONTA")).ToList());
			btnNew.Click();
		}

		protected void OnButtonSaveClicked(XDctrButtonWT sender)
		{
			// The name is checked before the file, so when both are empty only the name message is
			// shown.
			if (string.IsNullOrEmpty(txtName.Text))
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(43962));
				return;
			}

			if (string.IsNullOrEmpty(fcbReportURI.Filename))
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(43961));
				return;
			}

			ReportProvider provider = new ReportProvider();

			if (currentReport != null)
			{
				// The form values are written to a clone, so currentReport itself keeps its old
				// values, and Parameters is replaced by the combo text instead of being appended
				// to.
				ReportBE reportUpdate = currentReport.Clone();
				reportUpdate.Name = txtName.Text;
				reportUpdate.ReportURI = fcbReportURI.Filename;
				reportUpdate.Visible = chkVisible.Active;
				reportUpdate.Parameters = cmbReportType.ActiveText;
				reportUpdate.TerminalId = IniFile.Terminal;
				provider.Update(reportUpdate);
			}
			else
			{
				ReportBE reportNew = new ReportBE();
				reportNew.Name = txtName.Text;
				reportNew.ReportURI = fcbReportURI.Filename;
				reportNew.Visible = chkVisible.Active;
				reportNew.Parameters = cmbReportType.ActiveText;
				reportNew.TerminalId = IniFile.Terminal;
				provider.Insert(reportNew);
			}

			// After either branch the grid is rebuilt from the provider, so an inserted report
			// shows with its stored Id; the form is then cleared.
			_reportDataGridList.ModifyList(provider.GetAll(IniFile.Terminal).Where(o => !o.Parameters.Contains("FCONTA")).ToList());

			btnNew.Click();
		}

		protected void OnButtonExitClicked(XDctrButtonWT o)
		{
			// Reuses the close path, so Exit also reloads the main window's reports before
			// destroying.
			OnDeleteEvent(this, null);
		}

		/// <summary>
		/// The button is disabled first and only re-enabled when the sender's exact runtime type is
		/// Entry, TextView or FormatedEntryWT and it has focus. The comparison uses GetType(), so
		/// subclasses of these types match none of the branches.
		/// </summary>
		protected void ActivateKeyboard(object sender, FocusInEventArgs args)
		{
			keyboardButton.Sensitive = false;
			
			if(sender.GetType() == typeof(Entry) && (sender as Entry).IsFocus){
				currentFocusedObject = sender;
				keyboardButton.Sensitive = true;
			}
			
			if(sender.GetType() == typeof(TextView) && (sender as TextView).IsFocus){
				currentFocusedObject = sender;
				keyboardButton.Sensitive = true;
			}
			
			if(sender.GetType() == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus){
				currentFocusedObject = sender;
				keyboardButton.Sensitive = true;
			}
		}

		/// <summary>
		/// An Entry named "XDctrNumbersEntry" gets a numeric keyboard whose Run result is cast to
		/// decimal and written back as text. Any other Entry is passed by ref to KeyboardWT. A
		/// TextView gets a KeyboardWT that is made modal.
		/// </summary>
		protected void OpenKeyboard(XDctrButtonWT sender)
		{
			if(currentFocusedObject != null){
				
				if(currentFocusedObject.GetType() == typeof(Entry)){
					Entry entry = currentFocusedObject as Entry;
					if(entry.Name.ToString().Equals("XDctrNumbersEntry")){
						XDctrNumericKeyboardWT keyboardNumeric = new XDctrNumericKeyboardWT(this, "", false, "");
						decimal input = (decimal) keyboardNumeric.Run();
						entry.Text = input.ToString();
					}else{
						Entry ent = currentFocusedObject as Entry;
						KeyboardWT keyboard = new KeyboardWT(this, ref ent, false, true);
						this.ShowAll();
					}
				}
				else if(currentFocusedObject.GetType() == typeof(TextView)){
					TextView textView = currentFocusedObject as TextView;
					KeyboardWT keyboard = new KeyboardWT(this, ref textView, false, true);
					keyboard.Modal = true;
				}
			}
		}

		#endregion protected methods
	}
}
