/*
 * Shows a modal, undecorated dialog where the operator picks an active sales document type from a
 * grid and applies it to the current sale. The constructor loads the active sales types and
 * resolves the board's area object and the employee's user, using empty entities when they are
 * missing. It then asks the document controller for the type and series already in effect, and
 * builds and shows the window only when a type is found. On OK, the chosen type and a configured
 * series are written to global state and the sales display is refreshed. A customer dialog may
 * open before the window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Gtk;

namespace XRest
{
	public class DocumentTypeSelectorUI : Gtk.Window
	{
		/// <summary>
		/// Kept only to make the dialog transient for this window in MyBuild.
		/// </summary>
		Gtk.Window _parentWindow;


		private Gtk.VBox vbox2;
		private Gtk.VBox vbox3;
		private Gtk.Label labelCurrentSelection;
		private Gtk.Label labelSelectionDisplay;
		private Gtk.HBox hbox1;
		private Gtk.Fixed fixed1;
		private XDctrButtonWT buttonCancel;
		private XDctrButtonWT buttonOk;

		/// <summary>
		/// _docType and _docSerie start as the type and series currently in effect, which the
		/// header label shows; OK replaces _docType with the grid selection.
		/// </summary>
		DocumentTypeProvider _docTypeControl;
		XConfigDocumentsTypesBE _docType;
		XConfigDocumentsSeriesBE _docSerie;
		DocumentSeriesProvider _docSerieControl;

		//this widget is used to list the document types
		DataGridList<RalnoRa.Entities.XConfigDocumentsTypesBE> gridDoctypes;

		//this list is to hold the gui's list of document types
		List<RalnoRa.Entities.XConfigDocumentsTypesBE> _list;

		UserProvider userProvider = new UserProvider();
		RalnoRa.Entities.UserBE currentUser;
		RalnoRa.Entities.SaleZoneAreaObjectBE currentSaleZoneAreaObject;

		public DocumentTypeSelectorUI(Gtk.Window parent, int employeeNumber, int boardNumber)
			: base(Gtk.WindowType.Toplevel)
		{
			_parentWindow = parent;

			_docTypeControl = new DocumentTypeProvider();
			_docSerieControl = new DocumentSeriesProvider();

			// Inactive types are dropped here, so the grid never lists them; the list is loaded
			// once and not refreshed while the window is open.
			_list = _docTypeControl.GetAllSalesDocuments().Where(o => o.Inactive == false).ToList();

			currentSaleZoneAreaObject = RalnoRa.Business.SaleZoneAreaObjectBO.GetInstance().DbSelect(boardNumber);
			currentUser = userProvider.Get(employeeNumber);

			// Missing entities are swapped for empty ones so the controller call below always gets
			// non-null arguments.
			if (currentSaleZoneAreaObject == null)
			{
				currentSaleZoneAreaObject = new SaleZoneAreaObjectBE();
			}
			if (currentUser == null)
			{
				currentUser = new UserBE();
			}

			// Fills _docType and _docSerie through out parameters; either may come back null.
			ItemsSelectionWT.GetInstance().documentController.GetDocumentTypeAndSerieObjectsToApply(currentSaleZoneAreaObject, currentUser, out _docType, out _docSerie);


			if (_docType == null)
			{
				// This fallback takes the last entry of GetAll, which is not filtered to sales or
				// active types as _list is.
				var docTypeBE = _docTypeControl.GetAll().LastOrDefault();

				if (docTypeBE == null)
				{
					MessageDG.ShowError(this, "", Language.Translate(43558));
					// The window is destroyed before anything is built; _docType is still null, so
					// the check below skips MyBuild.
					OnDeleteEvent(this, null);
				}
				else
				{
					_docType = docTypeBE;
				}
			}

			if (_docType != null)
			{


				MyBuild();

				this.ShowAll();

			}
		}

		void MyBuild()
		{
			this.vbox2 = new Gtk.VBox();
			this.vbox2.Name = "vbox2";
			this.vbox2.Spacing = 6;
			// Container child vbox2.Gtk.Box+BoxChild

			this.vbox3 = new Gtk.VBox();
			this.vbox3.Name = "vbox3";
			this.vbox3.Spacing = 6;
			// Container child vbox3.Gtk.Box+BoxChild

			this.labelCurrentSelection = new Gtk.Label();
			this.labelCurrentSelection.Name = "labelCurrentSelection";
			this.labelCurrentSelection.LabelProp = Language.Translate(4354);
			this.vbox3.Add(this.labelCurrentSelection);
			Gtk.Box.BoxChild w1 = ((Gtk.Box.BoxChild)(this.vbox3[this.labelCurrentSelection]));
			SkinUtilsUI.Font.SetLabelFont(this.labelCurrentSelection, true, SkinUtilsUI.Font.FontSize.H1);
			w1.Position = 0;
			w1.Expand = false;
			w1.Fill = false;
			// Container child vbox3.Gtk.Box+BoxChild

			this.labelSelectionDisplay = new Gtk.Label();
			this.labelSelectionDisplay.Name = "labelSelectionDisplay";
			this.labelSelectionDisplay.UseMarkup = true;
			// The null-conditional keeps a missing series from throwing: with no series, KeyId
			// "FT" and Description "Invoice", the label reads "<b> / (FT)Invoice</b>".
			this.labelSelectionDisplay.LabelProp = "<b>" + _docSerie?.Id + " / (" + _docType.KeyId + ")" + _docType.Description + "</b>";
			this.vbox3.Add(this.labelSelectionDisplay);
			Gtk.Box.BoxChild w2 = ((Gtk.Box.BoxChild)(this.vbox3[this.labelSelectionDisplay]));
			SkinUtilsUI.Font.SetLabelFont(this.labelSelectionDisplay, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			w2.Position = 1;
			w2.Expand = false;
			w2.Fill = false;
			this.vbox2.Add(this.vbox3);

			Gtk.Box.BoxChild w3 = ((Gtk.Box.BoxChild)(this.vbox2[this.vbox3]));
			w3.Position = 0;
			w3.Expand = false;
			w3.Fill = false;
			// Container child vbox2.Gtk.Box+BoxChild

			//Field list
			string[] FieldList = new string[2];
			// Each column spec joins a translated header, the entity property to show and its
			// alignment with commas, in the form DataGridList is given.
			FieldList[0] = Language.Translate(4294) + ",KeyId,left";
			FieldList[1] = Language.Translate(4295) + ",Description,left";

			this.gridDoctypes = new DataGridList<RalnoRa.Entities.XConfigDocumentsTypesBE>(_list, FieldList);
			// The grid is the only child packed with Expand and Fill, so it takes the vertical
			// space left over by the label block and the button row.
			this.gridDoctypes.SetSizeRequest(310, 355);
			this.gridDoctypes.SetDataGridLines(Gtk.TreeViewGridLines.Both);
			this.gridDoctypes.SetTextMargin(25);
			this.gridDoctypes.BorderWidth = 15;
			this.vbox2.Add(this.gridDoctypes);
			Gtk.Box.BoxChild w4 = ((Gtk.Box.BoxChild)(this.vbox2[this.gridDoctypes]));
			w4.Position = 1;
			w4.Expand = true;
			w4.Fill = true;
			// Container child vbox2.Gtk.Box+BoxChild

			this.hbox1 = new Gtk.HBox();
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;
			// Container child hbox1.Gtk.Box+BoxChild

			this.fixed1 = new Gtk.Fixed();
			this.fixed1.Name = "fixed1";
			this.fixed1.HasWindow = false;
			// Added with the Box default packing, this empty spacer expands to fill the row and
			// pushes the two buttons to the right edge.
			this.hbox1.Add(this.fixed1);
			Gtk.Box.BoxChild w5 = ((Gtk.Box.BoxChild)(this.hbox1[this.fixed1]));
			w5.Position = 0;
			// Container child hbox1.Gtk.Box+BoxChild

			this.buttonCancel = new XDctrButtonWT(ButtonType.Cancel);
			this.buttonCancel.WidthRequest = 120;
			this.buttonCancel.HeightRequest = 45;

			this.buttonCancel.CanFocus = true;
			this.buttonCancel.Name = "buttonCancel";
			this.hbox1.PackStart(this.buttonCancel, false, false, 2);
			Gtk.Box.BoxChild w6 = ((Gtk.Box.BoxChild)(this.hbox1[this.buttonCancel]));
			w6.Position = 1;
			w6.Expand = false;
			w6.Fill = false;
			// Container child hbox1.Gtk.Box+BoxChild

			this.buttonOk = new XDctrButtonWT(ButtonType.Ok);
			this.buttonOk.WidthRequest = 120;
			this.buttonOk.HeightRequest = 45;

			this.buttonOk.CanFocus = true;
			this.buttonOk.Name = "buttonOk";
			this.hbox1.PackStart(this.buttonOk, false, false, 2);
			Gtk.Box.BoxChild w7 = ((Gtk.Box.BoxChild)(this.hbox1[this.buttonOk]));
			w7.Position = 2;
			w7.Expand = false;
			w7.Fill = false;
			this.vbox2.Add(this.hbox1);
			Gtk.Box.BoxChild w8 = ((Gtk.Box.BoxChild)(this.vbox2[this.hbox1]));
			w8.Position = 2;
			w8.Expand = false;
			w8.Fill = false;

			Gtk.Fixed background = new Gtk.Fixed();

			// The background uses the same 350x520 size as the window request, and the content is
			// placed 10 pixels in from its corner.
			SkinUtilsUI.Background.SetFixedBackgroundColor(background, 350, 520);
			background.Put(this.vbox2, 10, 10);


			this.Add(background);

			this.WindowPosition = Gtk.WindowPosition.Center;
			this.BorderWidth = ((uint)(3));
			this.Decorated = false;
			this.WidthRequest = 350;
			this.HeightRequest = 520;
			this.Modal = true;
			this.TransientFor = _parentWindow;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			this.Title = Language.Translate(4353);

			// Handlers are attached only after the buttons exist, since LoadEvents dereferences
			// them.
			this.LoadEvents();

			this.ShowAll();
		}

		void LoadEvents()
		{
			this.DeleteEvent += new DeleteEventHandler(this.OnDeleteEvent);
			buttonCancel.Clicked += OnButtonCancelClicked;
			buttonOk.Clicked += OnButtonOkClicked;
		}


		protected void OnButtonCancelClicked(object sender)
		{
			OnDeleteEvent(this, null);
		}

		/// <summary>
		/// This is the single close path, shared by the window's delete event, Cancel and every
		/// exit from OK.
		/// </summary>
		protected void OnDeleteEvent(object o, DeleteEventArgs args)
		{
			this.Destroy();
			this.Dispose();
		}


		protected void OnButtonOkClicked(object sender)
		{

			try
			{
				// A failed lookup counts as no selection, so both blocks below are skipped and the
				// window just closes.
				_docType = this.gridDoctypes.GetSelectedDocument();
			}
			catch (Exception)
			{
				_docType = null;
			}

			if (_docType != null)
			{
				//#XQS-3663 - Verificar se o tipo de documento é de factura, caso seja, executar a seleção do tipo de documento, caso contrário cancelar e voltar a advertir o utilizador para os documentos permitidos
				if (FunctionValidation.IsSaleDocument(_docType.InvoiceType) == false)
				{
					MessageDG.ShowExclamation(null, "", Language.Translate(20257)); //SELECIONADO TIPO DE DOCUMENTO NÃO PERMITIDO. TENTE NOVAMENTE.
					return;
				}

				GlobalVars.GlobalSelectedDocumentTypeId = _docType.Id;

				// The series changes only when the terminal configuration has an entry for this
				// type with a nonzero SerieId; otherwise the previous global series is kept.
				if (IniFile.TerminalConfiguration.DicDocDefaultsConfig.ContainsKey(_docType.Id) && IniFile.TerminalConfiguration.DicDocDefaultsConfig[_docType.Id].SerieId != 0)
				{
					GlobalVars.GlobalSelectedSerieId = IniFile.TerminalConfiguration.DicDocDefaultsConfig[_docType.Id].SerieId;
				}

				// Refreshes the sales screen's type and series display from the globals set above.
				ItemsSelectionWT.GetInstance().SetDisplayTypeSerie(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, null);
			}

			if (_docType != null)
			{
				//Se é NC/ND ou se é documento que abre no fornecedor, sempre o cliente
				if (_docType.InvoiceType == "NC" || _docType.InvoiceType == "ND" || _docType.IsShipmentDocument())
				{
					CustomerDataUIResolver.Create(ItemsSelectionWT.GetInstance().mainWindow);
				}
				else
				{
					//#XQS-3652 - Se o valor limite para identificação do cliente for sempre direct(0) prossegue para qualquer tipo de documento
					if (_docType.FullInfoLimit <= 0 || _docType.NifLimit <= 0)
					{
						// A customer counts as already chosen when the entity list exists and the
						// customer key is neither "0" nor empty. In that case the window closes
						// without asking again; otherwise the chooser opens and the window closes
						// afterwards.
						if (GlobalVars.GlobalListEntity != null && GlobalVars.GlobalCustomer.KeyId != "0" && GlobalVars.GlobalCustomer.KeyId != "")
						{
							//Sai da janela
							OnDeleteEvent(this, null);
							return;
						}
						else
						{
							//Abre a janela para seleção do cliente
							new CustomerChooserUI("Teste", ItemsSelectionWT.GetInstance().mainWindow, true, DialogFlags.Modal);
						}
					}
				}
			}

			//Sai da janela
			OnDeleteEvent(this, null);
		}
	}
}
