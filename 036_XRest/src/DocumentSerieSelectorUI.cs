/*
 * Opens a modal, undecorated window listing the document series usable on this terminal and lets
 * the user pick one, which becomes the session-wide selected series. The constructor filters the
 * global series list and works out which series to show as current. It then either closes at once
 * when no series qualifies or builds the layout through MyBuild. LoadEvents wires Cancel, OK and
 * the window's close to handlers that all end in OnDeleteEvent, and OK first stores the picked
 * series id in GlobalVars and refreshes the item selection display.
 */
using Gdk;
using Gtk;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using Widget = Gtk.Widget;
using Window = Gtk.Window;

namespace XRest
{
	public class DocumentSerieSelectorUI : Window
	{
		private Window _parentWindow = null;
		private VBox vbox2;
		private VBox vbox3;
		private Label labelCurrentSelection;
		private Label labelSelectionDisplay;
		private HBox hbox1;
		private Fixed fixed1;
		private XDctrButtonWT buttonCancel;
		private XDctrButtonWT buttonOk;
		private XConfigDocumentsSeriesBE _docSerie = null;
		private DocumentSeriesProvider _docSerieControl = null;
		private DataGridList<XConfigDocumentsSeriesBE> grid;
		private List<XConfigDocumentsSeriesBE> _list;

		private UserProvider userProvider = new UserProvider();
		private UserBE currentUser;
		private SaleZoneAreaObjectBE currentSaleZoneAreaObject;
		/// <summary>
		/// Id of the series shown as current when the window opens; starts at 0 and is replaced in
		/// every branch of the constructor.
		/// </summary>
		private int currentDocumentSerie = 0;

		public DocumentSerieSelectorUI(Window parent, int employeeNumber, int boardNumber) : base(Gtk.WindowType.Toplevel)
		{
			_parentWindow = parent;
			_docSerieControl = new DocumentSeriesProvider();

			// Only active series matching the terminal's online or offline mode qualify; offline,
			// a series must also be in the terminal's offline list, and series kept for documents
			// of another program (integrated or by web service) are always excluded.
			_list = GlobalVars.GlobalListXConfigDocumentsSeries
				.Where(s => !s.Inactive && s.Offline == GlobalVars.IsOffline && ((GlobalVars.IsOffline ? IniFile.TerminalConfiguration.TerminalMisc.ListOfflineSeries.Contains(s.Id) : true) && s.SourceBilling != (int)Enums.DocumentSourceBilling.ExternalProgram && s.SourceBilling != (int)Enums.DocumentSourceBilling.ExternalWsProgram))
				.ToList();

			// Missing board or user records are replaced by new empty objects so the
			// DefaultSerieId checks below read 0 instead of failing on null.
			currentSaleZoneAreaObject = SaleZoneAreaObjectBO.GetInstance().DbSelect(boardNumber);
			currentUser = userProvider.Get(employeeNumber);
			if (currentSaleZoneAreaObject == null)
				currentSaleZoneAreaObject = new SaleZoneAreaObjectBE();
			if (currentUser == null)
				currentUser = new UserBE();

			// The first positive value wins, in this order: the series already chosen in the
			// session, the board's default, the user's, the terminal's, else 1. For example, with
			// no session choice, a board default of 0 and a user default of 3, the current series
			// is 3.
			if (GlobalVars.GlobalSelectedSerieId > 0)
				currentDocumentSerie = GlobalVars.GlobalSelectedSerieId;
			else if (currentSaleZoneAreaObject.DefaultSerieId > 0)
				currentDocumentSerie = currentSaleZoneAreaObject.DefaultSerieId;
			else if (currentUser.DefaultSerieId > 0)
				currentDocumentSerie = currentUser.DefaultSerieId;
			else if (IniFile.TerminalConfiguration.DefaultSerieId > 0)
				currentDocumentSerie = IniFile.TerminalConfiguration.DefaultSerieId;
			else
				currentDocumentSerie = 1;

			// With no qualifying series an error is shown and the window closes before MyBuild
			// runs, so no widget or handler is created.
			if (_list == null || _list.Count <= 0)
			{
				MessageDG.ShowError(parent, Constant.ApplicationName, Language.Translate(43530));
				OnDeleteEvent(this, null);
				Destroy();
				return;
			}

			// If no record matches, _docSerie stays null and the current-selection label is left
			// blank.
			_docSerie = _docSerieControl.Get(currentDocumentSerie);
			MyBuild();
			ShowAll();
		}

		private void MyBuild()
		{
			vbox2 = new VBox();
			vbox2.Name = "vbox2";
			vbox2.Spacing = 6;
			vbox3 = new VBox();
			vbox3.Name = "vbox3";
			vbox3.Spacing = 6;

			labelCurrentSelection = new Label();
			labelCurrentSelection.Name = "labelCurrentSelection";
			labelCurrentSelection.LabelProp = Language.Translate(4354);
			vbox3.Add(labelCurrentSelection);
			// Each child's packing record is fetched after Add to set its position and whether it
			// expands or fills; the same pattern repeats for every box child below.
			Box.BoxChild w1 = ((Box.BoxChild)(vbox3[labelCurrentSelection]));
			SkinUtilsUI.Font.SetLabelFont(labelCurrentSelection, true, SkinUtilsUI.Font.FontSize.H1);
			w1.Position = 0;
			w1.Expand = false;
			w1.Fill = false;

			labelSelectionDisplay = new Label();
			labelSelectionDisplay.Name = "labelSelectionDisplay";
			labelSelectionDisplay.UseMarkup = true;
			// Markup is enabled so the id and description appear in bold, joined as id, a dash,
			// then the description.
			labelSelectionDisplay.LabelProp = _docSerie == null ? string.Empty : "<b>" + _docSerie.Id.ToString() + " - " + _docSerie.Description + "</b>";
			vbox3.Add(labelSelectionDisplay);
			Box.BoxChild w2 = ((Box.BoxChild)(vbox3[labelSelectionDisplay]));
			SkinUtilsUI.Font.SetLabelFont(labelSelectionDisplay, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			w2.Position = 1;
			w2.Expand = false;
			w2.Fill = false;

			vbox2.Add(vbox3);
			Box.BoxChild w3 = ((Box.BoxChild)(vbox2[vbox3]));
			w3.Position = 0;
			w3.Expand = false;
			w3.Fill = false;

			// Columns follow the header, property, alignment form, showing the series Id
			// right-aligned and its Description left-aligned.
			string[] columnsArray = new string[] { Language.Translate(4294) + ",Id,right", Language.Translate(4295) + ",Description,left" };
			grid = new DataGridList<XConfigDocumentsSeriesBE>(_list, columnsArray);
			grid.SetSizeRequest(310, 355);
			grid.SetDataGridLines(Gtk.TreeViewGridLines.Both);
			grid.SetTextMargin(25);
			grid.BorderWidth = 15;
			vbox2.Add(grid);
			Box.BoxChild w4 = ((Box.BoxChild)(vbox2[grid]));
			w4.Position = 1;
			w4.Expand = true;
			w4.Fill = true;

			hbox1 = new HBox();
			hbox1.Name = "hbox1";
			hbox1.Spacing = 6;

			// An empty Fixed is packed first in the button row, ahead of Cancel and OK.
			fixed1 = new Fixed();
			fixed1.Name = "fixed1";
			fixed1.HasWindow = false;
			hbox1.Add(fixed1);
			((Box.BoxChild)(hbox1[fixed1])).Position = 0;

			buttonCancel = new XDctrButtonWT(ButtonType.Cancel);
			buttonCancel.WidthRequest = 120;
			buttonCancel.HeightRequest = 45;
			buttonCancel.CanFocus = true;
			buttonCancel.Name = "buttonCancel";
			hbox1.PackStart(buttonCancel, false, false, 2);
			Box.BoxChild w6 = ((Box.BoxChild)(hbox1[(Widget)buttonCancel]));
			w6.Position = 1;
			w6.Expand = false;
			w6.Fill = false;

			buttonOk = new XDctrButtonWT(ButtonType.Ok);
			buttonOk.WidthRequest = 120;
			buttonOk.HeightRequest = 45;
			buttonOk.CanFocus = true;
			buttonOk.Name = "buttonOk";
			hbox1.PackStart(buttonOk, false, false, 2);
			Box.BoxChild w7 = ((Box.BoxChild)(hbox1[buttonOk]));
			w7.Position = 2;
			w7.Expand = false;
			w7.Fill = false;

			vbox2.Add(hbox1);
			Box.BoxChild w8 = ((Box.BoxChild)(vbox2[hbox1]));
			w8.Position = 2;
			w8.Expand = false;
			w8.Fill = false;

			// The whole layout sits 10 pixels in on a 350 by 520 background, the same size the
			// window requests.
			Fixed fixedVbox2 = new Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(fixedVbox2, 350, 520);
			fixedVbox2.Put(vbox2, 10, 10);

			Add(fixedVbox2);

			WindowPosition = WindowPosition.CenterAlways;
			BorderWidth = 3;
			Decorated = false;
			WidthRequest = 350;
			HeightRequest = 520;
			Modal = true;
			TransientFor = _parentWindow;
			TypeHint = Gdk.WindowTypeHint.Dialog;
			Title = Language.Translate(43536);

			LoadEvents();
			Translate();

			ShowAll();
		}

		private void LoadEvents()
		{
			DeleteEvent += new DeleteEventHandler(OnDeleteEvent);
			buttonCancel.Clicked += OnButtonCancelClicked;
			buttonOk.Clicked += OnButtonOkClicked;
		}

		private void Translate()
		{
			// The language code is upper-cased and trimmed before the check, so pt or PT with
			// spaces both return early, and then the title set in MyBuild stays.
			if (IniFile.Lang.ToUpper().Trim() == "PT")
				return;

			Title = Language.Translate(4353);
			labelCurrentSelection.Text = Language.Translate(4354);
		}

		protected void OnButtonCancelClicked(object sender)
		{
			OnDeleteEvent(this, null);
		}

		/// <summary>
		/// Every way out of the window ends here, closing it without touching the selected series
		/// unless OK stored one first.
		/// </summary>
		protected void OnDeleteEvent(object o, DeleteEventArgs args)
		{
			Destroy();
			Dispose();
		}

		/// <summary>
		/// A failed or empty grid selection leaves the global series unchanged, yet the window
		/// still closes.
		/// </summary>
		protected void OnButtonOkClicked(object sender)
		{
			try
			{
				_docSerie = grid.GetSelectedDocument();
			}
			catch (System.Exception)
			{
				_docSerie = null;
			}

			if (_docSerie != null)
			{
				// The constructor checks this id first on the next opening, so the choice carries
				// over for as long as GlobalVars keeps it.
				GlobalVars.GlobalSelectedSerieId = _docSerie.Id;
				ItemsSelectionWT.GetInstance().SetDisplayTypeSerie(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber);
			}

			OnDeleteEvent(this, null);
		}
	}
}
