/*
 * Shows a modal dialog for reprinting sales documents, chosen by document type, series and a
 * single number or an inclusive number range. The constructor fills both combos from filtered
 * provider lists, preselects them from global or terminal defaults, and puts the highest stored
 * number for that pair into the number fields. The print handler looks each number up in the
 * active, then canceled, then manual header tables, and prints it through a report-based path or
 * through XCPrintSystem, with optional e-invoicing upload and notifications. A filter window opens
 * a search grid, and choosing a row writes its number, series and type back into the main fields.
 * Static helpers reprint the terminal's latest document and a zero-total coupon copy, raising
 * MainWindow.SEGVIA_FLAG while printing and lowering it afterwards, also in their catch blocks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Task = System.Threading.Tasks.Task;

namespace XRest
{
	/// <summary>
	/// Undecorated modal window that holds the reprint form and owns two child windows it builds on
	/// demand: the filter window and the result grid window.
	/// </summary>
	public class SecondInvoicePrintDG : Gtk.Window
	{
		private Fixed _MainFixed;
		private XDctrButtonWT _ExitButton;
		private XDctrButtonWT _PrintButton;
		private XDctrButtonWT _LastInvoices;
		private XDctrButtonWT KeybButton;
		private XDctrButtonWT _KeyboardButton;
		private XDctrNumbersWT _InvoiceNumberEntry;
		private XDctrNumbersWT _InvoiceNumberEntryLast;
		private ComboBox _InvoiceSerieCombo;
		private ComboBox _InvoiceDocTypeEntry;
		private XDctrListFilter<DocumentHeaderBE> _GrigViewInvoice;
		/// <summary>
		/// Rows returned by the last filtered search; the grid window is built on this list.
		/// </summary>
		private List<DocumentHeaderBE> _tmpList;
		/// <summary>
		/// Header currently being printed; the print loop reassigns it for each number in the
		/// range.
		/// </summary>
		private DocumentHeaderBE _Doc = new DocumentHeaderBE();
		private DocumentHeaderBO _DocControler = new DocumentHeaderBO();
		/// <summary>
		/// Series shown in _InvoiceSerieCombo, in the same order, so a combo index is also an index
		/// into this list.
		/// </summary>
		private List<XConfigDocumentsSeriesBE> seriesBElist;
		private Window FindWind;
		private Gtk.Window FilterWindow;
		private int _formWidth = 420;
		private int _formHeight = 300;
		XDctrDateCalendarWT ctrInicialDate;
		XDctrDateCalendarWT ctrFinalDate;
		EntryXD ctrEmployeeNumbre;
		EntryXD ctrTabelNumber;
		EntryXD ctrTerminalNumber;
		EntryXD ctrSerieId;
		/// <summary>
		/// Entry that last received focus in the filter window; it stays set after focus leaves,
		/// and the keyboard dialog uses it for its title and target.
		/// </summary>
		EntryXD tmpEntry;
		XDctrCheckBox ctrShowDeleted;
		XDctrCheckBox ctrShowHandmade;
		DateTime _inicialDate;
		DateTime _finalDate;
		string[] _series;
		string[] _documentsTypes;
		/// <summary>
		/// Filter switches set by HandleSerchButtonClicked and read by GetListAplyingFilters to add
		/// the optional WHERE clauses.
		/// </summary>
		bool _byEmployee;
		bool _byTabel;
		bool _byTerminal;
		bool _showDeleted;
		bool _showHandmade;
		/// <summary>
		/// Decides which number field receives on-screen keyboard input: true targets the
		/// last-number field, false the first-number field.
		/// </summary>
		private bool _intervalLimitHasFocus = false;
		private DocumentTypeProvider _documentTypeProvider;
		/// <summary>
		/// Document types shown in _InvoiceDocTypeEntry, in the same order, so a combo index is
		/// also an index into this list.
		/// </summary>
		private List<XConfigDocumentsTypesBE> _documentTypeList;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="Mainpartent">Main parent window.</param>
		public SecondInvoicePrintDG(Window Mainpartent)
			: base(WindowType.Toplevel)
		{

			_documentTypeProvider = new DocumentTypeProvider();

			// Types whose InvoiceType is "CM" or "RE" are left out, so they can neither be
			// selected nor printed here; the print handler rejects documents whose type is not in
			// this list.
			_documentTypeList = _documentTypeProvider.GetXDOnlyTypes()
												     .Where(o => o.InvoiceType != "CM" && o.InvoiceType != "RE")
													 .ToList();

			// With no usable type the dialog reports an error and is destroyed before any widget
			// is built; callers still receive the destroyed instance.
			if (_documentTypeList == null || _documentTypeList.Count <= 0)
			{
				MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(38557));
				Destroy();

				return;
			}

			// The window is modal and transient for the caller, so the main window gets no input
			// until this dialog closes.
			Decorated = false;
			this.Modal = true;
			this.TransientFor = Mainpartent;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			this.WindowPosition = Gtk.WindowPosition.Center;

			_MainFixed = new Fixed();
			_MainFixed.WidthRequest = _formWidth;
			_MainFixed.HeightRequest = _formHeight;

			VBox vbox = new VBox();
			vbox.Spacing = 6;
			vbox.BorderWidth = 15;
			vbox.WidthRequest = _formWidth;
			vbox.HeightRequest = _formHeight;
			WidthRequest = _formWidth;
			HeightRequest = _formHeight;

			// The fixed container holds the whole form; the vbox is placed into it at the end of
			// the constructor, after all rows are packed.
			SkinUtilsUI.Background.SetFixedBackgroundColor(_MainFixed, _formWidth, _formHeight);

			Add(_MainFixed);

			// A positive global selection wins over the terminal default. For example, a global
			// series 0 and a terminal default 2 gives 2.
			int defaultSerieId = GlobalVars.GlobalSelectedSerieId <= 0 ? IniFile.TerminalConfiguration.DefaultSerieId : GlobalVars.GlobalSelectedSerieId;
			int defaultDocumentId = GlobalVars.GlobalSelectedDocumentTypeId <= 0 ? IniFile.TerminalConfiguration.DefaultDocumentTypeId : GlobalVars.GlobalSelectedDocumentTypeId;

			// If both sources are still not positive, the first configured series or type is used
			// instead.
			if (defaultSerieId <= 0 && GlobalVars.GlobalListXConfigDocumentsSeries != null)
			{
				defaultSerieId = GlobalVars.GlobalListXConfigDocumentsSeries[0].Id;
			}

			if (defaultDocumentId <= 0 && GlobalVars.GlobalListXConfigDocumentsTypes != null)
			{
				defaultDocumentId = GlobalVars.GlobalListXConfigDocumentsTypes[0].Id;
			}

			// This number belongs to the default ids. Once the combos are selected further down,
			// the change handler replaces it with the number for the pair actually shown.
			int lastDocumentNumber = GetLastDocumentNumber(defaultSerieId, defaultDocumentId);
			int indexDocType = 0;
			int indexSerie = 0;

			Label labelFrame = new Label(Language.Translate(10551));
			SkinUtilsUI.Font.SetLabelFont(labelFrame, false, SkinUtilsUI.Font.FontSize.H1);
			vbox.PackStart(labelFrame, false, true, 6);

			HBox hboxDocType = new HBox();

			Label labelDocType = new Label(Language.Translate(4039) + " :");
			labelDocType.Xalign = 0;
			labelDocType.WidthRequest = 60;
			labelDocType.ModifyFont(Pango.FontDescription.FromString("Arial 14"));
			labelDocType.ModifyText(StateType.Normal, new Gdk.Color(0, 0, 0));
			labelDocType.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
			hboxDocType.PackStart(labelDocType, false, false, 6);

			// Each entry reads "KeyId - Description", for example "FT - Invoice"; the position of
			// an entry matches its position in _documentTypeList.
			_documentsTypes = _documentTypeList.Select(d => d.KeyId + " - " + d.Description).ToArray();
			_InvoiceDocTypeEntry = new ComboBox( _documentsTypes );
			_InvoiceDocTypeEntry.Name = Language.Translate(10412);
			_InvoiceDocTypeEntry.WidthRequest = 200;
			_InvoiceDocTypeEntry.HeightRequest = 30;

			hboxDocType.PackStart(_InvoiceDocTypeEntry, false, false, 6 );
			vbox.PackStart(hboxDocType, false, false, 6);

			// Row 2 : Invoice serie and last document
			HBox hboxDocSerie = new HBox();

			Label labelDocSerie = new Label(Language.Translate(10449) + " :");
			labelDocSerie.Xalign = 0;
			labelDocSerie.WidthRequest = 60;
			labelDocSerie.ModifyFont(Pango.FontDescription.FromString("Arial 14"));
			labelDocSerie.ModifyText(StateType.Normal, new Gdk.Color(0, 0, 0));
			labelDocSerie.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));

			hboxDocSerie.PackStart(labelDocSerie, false, false, 6);

			// Series whose SourceBilling equals SourceBilling.Z are excluded; each entry reads "Id
			// - Description".
			seriesBElist = new DocumentSeriesProvider().GetAll().Where(s => s.SourceBilling != (int)SourceBilling.Z).ToList();//We dont want the non sale documents
			_series = seriesBElist.Select(s => s.Id.ToString() + " - " + s.Description.ToString()).ToArray();
			_InvoiceSerieCombo = new ComboBox(_series);

			_InvoiceSerieCombo.Name = Language.Translate(10449);
			_InvoiceSerieCombo.WidthRequest = 200;
			_InvoiceSerieCombo.HeightRequest = 30;

			hboxDocSerie.PackStart(_InvoiceSerieCombo, false, false, 6);
			vbox.PackStart(hboxDocSerie, false, false, 6);

			// Row 4 : Invoice number
			HBox hboxNewInvoiceCopy = new HBox();

			Label labelDocumentNumber = new Label(Language.Translate(102) + " :");
			labelDocumentNumber.Xalign = 0;
			labelDocumentNumber.WidthRequest = 60;
			labelDocumentNumber.ModifyFont(Pango.FontDescription.FromString("Arial 14"));
			labelDocumentNumber.ModifyText(StateType.Normal, new Gdk.Color(0, 0, 0));
			labelDocumentNumber.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
			hboxNewInvoiceCopy.PackStart(labelDocumentNumber, false, false, 6);

			// The first number field opens with the last stored number, so pressing Print right
			// away reprints the latest document of the selected pair.
			_InvoiceNumberEntry = new XDctrNumbersWT();
			_InvoiceNumberEntry.SetName = Language.Translate(1101);
			_InvoiceNumberEntry.Width = 120;
			_InvoiceNumberEntry.Height = 30;
			_InvoiceNumberEntry.Text = (lastDocumentNumber).ToString();
			_InvoiceNumberEntry.FormatationType = XDctrNumbersWT.FormatType.PositiveNumbers;
			hboxNewInvoiceCopy.PackStart(_InvoiceNumberEntry, false, false, 6);

			Label labelDocumentNumberTo = new Label(Language.Translate(14015));//ate
			labelDocumentNumberTo.WidthRequest = 20;
			labelDocumentNumberTo.Xalign = 0;
			labelDocumentNumberTo.ModifyFont(Pango.FontDescription.FromString("Bold Arial 9"));
			labelDocumentNumberTo.ModifyText(StateType.Normal, new Gdk.Color(255, 255, 255));
			labelDocumentNumberTo.ModifyFg(StateType.Normal, new Gdk.Color(255, 255, 255));
			hboxNewInvoiceCopy.PackStart(labelDocumentNumberTo, false, false, 6);

			// Upper bound of the range. It opens equal to the first number, which makes a
			// single-document print.
			_InvoiceNumberEntryLast = new XDctrNumbersWT();
			_InvoiceNumberEntryLast.SetName = Language.Translate(1101);
			_InvoiceNumberEntryLast.Width = 120;
			_InvoiceNumberEntryLast.Height = 30;
			_InvoiceNumberEntryLast.Text = (lastDocumentNumber).ToString();
			_InvoiceNumberEntryLast.FormatationType = XDctrNumbersWT.FormatType.PositiveNumbers;
			// Starts insensitive; typing in the first field or using the keyboard for it makes it
			// editable.
			_InvoiceNumberEntryLast.Sensitive = false;
			_InvoiceNumberEntryLast.HideAll();
			hboxNewInvoiceCopy.PackStart(_InvoiceNumberEntryLast, false, false, 6);
			vbox.PackStart(hboxNewInvoiceCopy, false, false, 6);

			// Row 3: Botões OKAY / Exit
			HBox hboxButtons = new HBox();

			_KeyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
			_KeyboardButton.HeightRequest = 30;
			// CanFocus false keeps keyboard focus on the number field while this button is
			// pressed, so the focus handlers below keep their state.
			_KeyboardButton.CanFocus = false;
			_KeyboardButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(KeybordButtonClicked);
			hboxButtons.PackStart(_KeyboardButton, false, false, 6);

			_ExitButton = new XDctrButtonWT(ButtonType.Exit);
			_ExitButton.WidthRequest = 100;
			_ExitButton.HeightRequest = 45;
			_ExitButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(Handle_ExitButtonClicked);

			_PrintButton = new XDctrButtonWT(ButtonType.Print);
			_PrintButton.WidthRequest = 125;
			_PrintButton.HeightRequest = 45;
			_PrintButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(Handle_PrintButtonClicked);

			_LastInvoices = new XDctrButtonWT(ButtonType.DocumentFind);
			_LastInvoices.HeightRequest = 45;
			_LastInvoices.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(Handle_LastInvoicesClicked);

			// An expanding empty Fixed pushes the remaining buttons to the right side of the row.
			hboxButtons.PackStart(new Fixed(), true, false, 6);
			hboxButtons.PackStart(_LastInvoices, false, false, 6);
			hboxButtons.PackStart(_ExitButton, false, false, 6);
			hboxButtons.PackStart(_PrintButton, false, false, 6);
			vbox.PackEnd(hboxButtons, false, false, 6);

			SkinUtilsUI.Font.SetLabelsFont(new Label[] { labelDocType, labelDocumentNumber, labelDocSerie }, true, SkinUtilsUI.Font.FontSize.Paragraph1);

			// Any edit of the first number copies it into the last field. For example, typing 45
			// sets both fields to 45, a one-document range, and sends further keyboard input to
			// the last field.
			_InvoiceNumberEntry.XDctrTextChange += delegate {
				_InvoiceNumberEntryLast.Text = _InvoiceNumberEntry.Text;
				_intervalLimitHasFocus = true;
				_InvoiceNumberEntryLast.Sensitive = true;
			};

			// Focusing the first field sends on-screen keyboard input back to it.
			_InvoiceNumberEntry.FocusChildSet += delegate {
				_intervalLimitHasFocus = false;
			};

			// Focusing the last field sends on-screen keyboard input to it.
			_InvoiceNumberEntryLast.FocusChildSet += delegate {
				_intervalLimitHasFocus = true;
			};

			// FindIndex returns -1 when the wanted id is not in the filtered list; the check below
			// then falls back to the first entry.
			if ( GlobalVars.GlobalSelectedSerieId > 0 )
			{
				indexSerie = seriesBElist.FindIndex(o => o.Id == GlobalVars.GlobalSelectedSerieId);
			}
			else
			{
				indexSerie = seriesBElist.FindIndex(o => o.Id == IniFile.TerminalConfiguration.DefaultSerieId);
			}

			if (indexSerie < 0){
				indexSerie=0;
			}

			_InvoiceSerieCombo.Active = indexSerie;

			if (_InvoiceSerieCombo.Active < 0)
			{
				_InvoiceSerieCombo.Active = 0;
			}

			// Change handlers are attached after the series index is set, so that assignment does
			// not query the database. The document type assignment below does fire them and
			// refreshes both number fields.
			_InvoiceDocTypeEntry.Changed += OnComboDocumentTypeChange;
			_InvoiceSerieCombo.Changed += OnComboDocumentTypeChange;

			// Same fallback order as for the series: the global selection first, then the terminal
			// default, then the first entry.
			if ( GlobalVars.GlobalSelectedDocumentTypeId > 0 )
			{
				indexDocType = _documentTypeList.FindIndex(o => o.Id == GlobalVars.GlobalSelectedDocumentTypeId);
			}
			else
			{
				indexDocType = _documentTypeList.FindIndex(o => o.Id == IniFile.TerminalConfiguration.DefaultDocumentTypeId);
			}

			_InvoiceDocTypeEntry.Active = indexDocType;

			if (_InvoiceDocTypeEntry.Active < 0)
			{
				_InvoiceDocTypeEntry.Active = 0;
			}

			// The vbox is put at the origin of the fixed container, which was sized to _formWidth
			// by _formHeight above.
			_MainFixed.Put(vbox, 0, 0);

			ShowAll();
		}

		/// <summary>
		/// Runs when either combo changes: it reads the highest stored number for the selected
		/// series and type and writes it to both number fields. Both combos must have a valid
		/// active index, because they index seriesBElist and _documentTypeList directly.
		/// </summary>
		protected void OnComboDocumentTypeChange(object sender, EventArgs e){
			int lastDocumentNumber = GetLastDocumentNumber(seriesBElist[_InvoiceSerieCombo.Active].Id, _documentTypeList[_InvoiceDocTypeEntry.Active].Id);

			_InvoiceNumberEntry.Text = lastDocumentNumber.ToString();
			_InvoiceNumberEntryLast.Text = lastDocumentNumber.ToString();
		}

		/// <summary>
		/// Returns the highest document number stored for this terminal, series and type. The SQL
		/// uses ifnull(max(number),0), so a pair with no documents gives 0. For example, numbers 1
		/// to 57 stored gives 57.
		/// </summary>
		int GetLastDocumentNumber(int serie, int docTypeId)
		{
			int lastDocNumberInCombo;
			try
			{
				// Terminal, series and type are integer values concatenated into the query text.
				DataRow lastDocumentQuery = Db.CurrentDatabase.GetDataRow(
			" Select  ifnull(max(number),0) as Number  from documentsheaders  where      Terminal = " + IniFile.Terminal +
			" and      SerieId = " + serie +
			" and      DocumentTypeId = " + docTypeId + ";");

				// A missing row or a DBNull value also gives 0, so callers never receive a
				// negative or null result.
				if (lastDocumentQuery != null && lastDocumentQuery[0] != DBNull.Value)
					lastDocNumberInCombo = Convert.ToInt32(lastDocumentQuery[0]);
				else lastDocNumberInCombo = 0;

			}
			catch (Exception ex)
			{
				// On a database failure the error is logged and shown with the currently selected
				// series and type descriptions, and 0 is returned.
				Log.Write(ex);
				MessageDG.ShowError(this,
									Constant.ApplicationName,
									Language.Translate(14358) + " " + seriesBElist[_InvoiceSerieCombo.Active].Description + " " + Language.Translate(14359) + " " + _documentTypeList[_InvoiceDocTypeEntry.Active].Description);
				lastDocNumberInCombo = 0;
			}

			return lastDocNumberInCombo;
		}

		/// <summary>
		/// Opens the numeric keyboard. On OK the value goes to the last field when
		/// _intervalLimitHasFocus is set; otherwise it goes to the first field and is also copied
		/// into the last field, which keeps the range at one document.
		/// </summary>
		private void KeybordButtonClicked(object sender)
		{
			MacEmployeeKeyboardWT mkb = new MacEmployeeKeyboardWT(this, Language.Translate(382), 0);
			// Each field is cleared before the new value is assigned, so the final text is exactly
			// the typed value.
			mkb.OnOKClickedEvent += delegate (double Value) {
				if (_intervalLimitHasFocus)
				{
					_InvoiceNumberEntryLast.Text = "";
					_InvoiceNumberEntryLast.Text = Value.ToString();
				}
				else {
					_InvoiceNumberEntry.Text = "";
					_InvoiceNumberEntry.Text = Value.ToString();
					_InvoiceNumberEntryLast.Sensitive = true;
					_InvoiceNumberEntryLast.Text = "";
					_InvoiceNumberEntryLast.Text = Value.ToString();
				}

			};
			mkb.ShowAll();
		}

		/// <summary>
		/// The Last invoices button opens the filter window first; the result grid is built only
		/// when its search button is pressed.
		/// </summary>
		protected void Handle_LastInvoicesClicked(object sender)
		{
			BuildFilterWondow();
		}

		/// <summary>
		/// Prints every number from the first field to the last, inclusive, for the selected series
		/// and type. A missing number is reported and skipped, a failing one shows an error, and
		/// the loop goes on to the next number.
		/// </summary>
		protected void Handle_PrintButtonClicked(object sender)
		{
			// The loop below pumps Gtk events between documents, so a second click can arrive
			// during printing. Disabling the button and checking Sensitive here stops a nested
			// run, and the finally block enables it again.
			if (!_PrintButton.Sensitive)
			{
				return;
			}
			_PrintButton.Sensitive = false;

			try
			{
				bool isCanceled = false;
				// The flag is raised again for each document and lowered after it, on success, on
				// error and on early return.
				MainWindow.SEGVIA_FLAG = true;

				string TBL_BODY = "";
				string TBL_HEAD = "";

				// An empty or non-numeric field throws here. The try block has only a finally, so
				// the button is enabled again and the exception leaves the handler.
				int initialNumber = Convert.ToInt32(_InvoiceNumberEntry.Text);
				int finalNumber = Convert.ToInt32(_InvoiceNumberEntryLast.Text);

				// These variables hold the Id values of the selected series and type, not combo
				// indexes.
				int indexSerie = seriesBElist[_InvoiceSerieCombo.Active].Id;
				int indexDocType = _documentTypeList[_InvoiceDocTypeEntry.Active].Id;
				bool isInterval = false;
				// A range is accepted only when 0 < first <= last. For example, 10 to 8 is
				// rejected, 5 to 5 prints one document and 5 to 8 prints four.
				if (finalNumber < initialNumber || initialNumber <= 0)
				{
					MessageDG.ShowExclamation(this,
							  Constant.ApplicationName,
							  Language.Translate(14360));
					MainWindow.SEGVIA_FLAG = false;
					return;
				}
				// For a range no confirmation is asked per document, and the window stays open
				// until the last number has been handled.
				if (finalNumber != initialNumber)
				{
					isInterval = true;
				}
				// Counts the documents printed since the last pause, for the throttle at the end
				// of each iteration.
				int documentsSinceDelay = 0;
				// The digital archive manager gets a clone of the current database connection; it
				// is used inside the e-invoicing background task.
				DigitalArchiveManager digitalArchiveManager = new DigitalArchiveManager((Db.CurrentDatabase).Clone());

				DocumentHeaderProvider documentManager = new DocumentHeaderProvider();
				// initialNumber is reused as the current number inside the loop; finalNumber stays
				// fixed as the upper bound.
				for (int i = initialNumber; i <= finalNumber; i++)
				{
					documentsSinceDelay++;
					isCanceled = false;
					MainWindow.SEGVIA_FLAG = true;
					initialNumber = i;
					// Lookup order is the active headers table first, then the canceled table,
					// then the manual table; TBL_HEAD and TBL_BODY follow the table where the
					// document was found and are passed to the printers.
					_Doc = documentManager.Get(initialNumber, indexSerie, indexDocType, "DocumentsHeaders");
					TBL_BODY = "DocumentsBodys";
					TBL_HEAD = "DocumentsHeaders";
					// Only a document found in the canceled table sets isCanceled, which changes
					// the confirmation text and is passed to PrintFunctionFCONTA.
					if (_Doc == null)
					{
						_Doc = documentManager.Get(initialNumber, indexSerie, indexDocType, "DocHeadersCanceled");
						if (_Doc != null)
						{
							isCanceled = true;
							TBL_BODY = "DocBodysCanceled";
							TBL_HEAD = "DocHeadersCanceled";
						}
					}

					if (_Doc == null)
					{
						_Doc = documentManager.Get(initialNumber, indexSerie, indexDocType, "DocHeadersManual");
						if (_Doc != null)
						{
							TBL_BODY = "DocBodysManual";
							TBL_HEAD = "DocHeadersManual";
						}
					}

					if (_Doc != null)
					{
						string text = "";
						// The confirmation text is built only for a single document; a range
						// prints without asking. The number is formatted "00", so 7 shows as "07"
						// and 123 as "123".
						if (!isInterval)
						{
							if (isCanceled)
							{
								text =
									Language.Translate(10478) + _Doc.Number.ToString("00") + " ?" + "\n" +
									Language.Translate(10449) + ": " + _Doc.SerieId + "\n" +
									Language.Translate(10151) + ": " + _Doc.CreationDate.ToString("yyyy-MM-dd") + "\n" +
									Language.Translate(10202) + ": " + _Doc.PaidAmount.ToString("0.00");
							}
							else
							{
								text =
									Language.Translate(10479) + _Doc.Number.ToString("00") + " ?" + "\n" +
									Language.Translate(10449) + ": " + _Doc.SerieId + "\n" +
									Language.Translate(10151) + ": " + _Doc.CreationDate.ToString("yyyy-MM-dd") + "\n" +
									Language.Translate(10202) + ": " + _Doc.PaidAmount.ToString("0.00");
							}
						}

						// A null Obs is replaced by an empty string before the document is passed
						// to the printers.
						if (_Doc.Obs == null)
						{
							_Doc.Obs = "";
						}

						// For a range the || short-circuits and the question is never shown; for a
						// single document only a Yes answer prints.
						if (isInterval || MessageDG.ShowQuestionYesNo(this,
								 Constant.ApplicationName,
								 text) == MessageDG.MessageResponse.Yes)
						{
							try
							{
								// The series is reloaded by the document's own SerieId, which can
								// differ from the combo selection only in that the value comes
								// from the stored header.
								XConfigDocumentsSeriesBE xconfigDocumentSerie = new DocumentSeriesProvider().Get(_Doc.SerieId);

								string documentTitle = Language.Translate(10551);
								// A deleted header gets a different title; the title is used only
								// by the XCPrintSystem path below.
								if (_Doc.Deleted)
								{
									documentTitle = Language.Translate(5040);
								}

								// The payment type entity is attached to the header so the
								// printers can read it from the header.
								_Doc.PaymentTypeEntity = new PaymentTypeProvider().Get(_Doc.PaymentType);

								// The document's type must be in the filtered type list; otherwise
								// the exception is caught below, an error is shown and the loop
								// continues.
								var currentDocumentTypeObject = _documentTypeList.FirstOrDefault(o => o.Id == _Doc.DocumentTypeId);
								if (currentDocumentTypeObject == null )
								{
									throw new Exception(Language.Translate(5014));
								}

								_Doc.DocumentTypeDescriptionHolder = currentDocumentTypeObject.Description;
								_Doc.DocumentKeyId = currentDocumentTypeObject.KeyId;
								_Doc.InvoiceType = currentDocumentTypeObject.InvoiceType;
								// Relations are first built from references of kind Document or
								// Voucher. When there are none, the older relations provider is
								// asked for the document's number, series and type.
								List<DocumentReferenceBE> referenceList = new DocumentReferenceProvider().GetAllForDocument(
									_Doc.Guid,
									new List<DocumentRelationType>() { DocumentRelationType.Document, DocumentRelationType.Voucher }
								);

								if (referenceList != null && referenceList.Count > 0)
								{
									_Doc.RelationDocumentsList = new List<DocumentsRelationsBE>();

									foreach (DocumentReferenceBE reference in referenceList)
									{
										var relation = new DocumentsRelationsBE()
										{
											RelatedDocumentTypeId = reference.OriginDocIdentifier.TypeEntity.Id,
											RelatedSerieId = reference.OriginDocIdentifier.Series,
											RelatedNumber = reference.OriginDocIdentifier.Number,
											RelatedKeyId = reference.OriginDocIdentifier.TypeEntity.KeyId,
											RelatedCreationDate = reference.OriginDocIdentifier.CreationDate,

											DocumentTypeId = reference.DestinationDocIdentifier.TypeEntity.Id,
											SerieId = reference.DestinationDocIdentifier.Series,
											Number = reference.DestinationDocIdentifier.Number
										};

										// Duplicate origins are dropped by related type, series
										// and number. For example, two references to origin type
										// 1, series 2, number 45 produce one relation.
										if (!_Doc.RelationDocumentsList.Exists(x => x.RelatedDocumentTypeId == relation.RelatedDocumentTypeId &&
																					x.RelatedSerieId == relation.RelatedSerieId &&
																					x.RelatedNumber == relation.RelatedNumber))
										{
											_Doc.RelationDocumentsList.Add(relation);
										}
									}
								}
								else
								{
									_Doc.RelationDocumentsList = new DocumentsRelationsProvider().GetAllForDocument(_Doc.Number, _Doc.SerieId, _Doc.DocumentTypeId);
								}

								// Payment details are loaded by number, series and type and
								// attached before either print path runs.
								_Doc.InvoicePaymentDetailsList =
								DocumentHeaderBO.GetInstance().SelectInvoicePaymentDetailsHeaderList(_Doc.Number, _Doc.SerieId, _Doc.DocumentTypeId);

								// Check if the print is by Jasper or Crystal (Default)
								if (currentDocumentTypeObject.PrintSystemType == 1)
								{
									// The second-model choice exists only when the SAFTImport
									// module is active and the series has SourceBilling 5;
									// answering No selects the second model, which also skips the
									// e-invoicing block below.
									bool selectModelo2 = false;
									if (SolroMex.IsModuleActive(LicenseModules.SAFTImport) && xconfigDocumentSerie.SourceBilling == 5)
									{

										if (MessageDG.ShowQuestionYesNo(this,
																		Language.Translate(40104),
																		Language.Translate(40174)) == MessageDG.MessageResponse.No)
										{
											selectModelo2 = true;
										}

										else
										{
											selectModelo2 = false;
										}
									}

									try
									{
										// Reports are keyed "FCONTA,<KeyId>,<terminal>", for
										// example "FCONTA,FT,3". A missing key shows an
										// information message and prints nothing, and the
										// e-invoicing block can still run.
										if (GlobalVars.GlobalDicReportsBE.ContainsKey("FCONTA," + currentDocumentTypeObject.KeyId + "," + IniFile.Terminal.ToString()))
										{
											SyvoVansUtil.Print(GlobalVars.GlobalDicReportsBE["FCONTA," + currentDocumentTypeObject.KeyId + "," + IniFile.Terminal.ToString()],
																_Doc,
																new SalesDocumentProvider().GetAllDocumentBodyOf(_Doc.DocumentTypeId, _Doc.SerieId, _Doc.Number, TBL_BODY),
																currentDocumentTypeObject,
																xconfigDocumentSerie,
																!isInterval,
																null,
																selectModelo2,
																null,
																false,
																false);
										}

										else
										{
											// Print failures in this path are only logged, so the
											// loop carries on and the window closes as if printing
											// had succeeded.
											MessageDG.ShowInfo(this, Language.Translate(818), Language.Translate(42464));
										}

									}
									catch (Exception exc)
									{
										Log.Write(exc);
									}

									// E-invoicing runs for SAFTImport series with SourceBilling 5
									// when the first model was chosen. It uploads the PDF once,
									// then sends an e-mail or SMS and archives the file according
									// to configuration.
									if (SolroMex.IsModuleActive(LicenseModules.SAFTImport) && xconfigDocumentSerie.SourceBilling == 5 && selectModelo2 == false)
									{
										bool eInvoicingNewUpload = false;
										SalesDocumentProvider documentProvider = new SalesDocumentProvider();
										var extraInfo = new SalesDocumentExtraInfo();

										try
										{
											// A document without a stored download URL has not
											// been uploaded yet, so a new upload is flagged; a
											// failed read leaves the flag false and is only
											// logged.
											extraInfo = documentProvider.GetExtraInfo(_Doc.Guid);

											if (string.IsNullOrWhiteSpace(extraInfo.DownloadUrl))
											{
												eInvoicingNewUpload = true;
											}
										}
										catch (Exception ex)
										{
											Log.Write(ex);
										}

										// The customer must exist in GlobalDictionaryEntities
										// under the header's EntityKeyId; a missing key throws and
										// is caught by the per-document handler below.
										var customer = GlobalVars.GlobalDictionaryEntities[_Doc.EntityKeyId];

										// The waiting message is shown and pending events are
										// processed so it is drawn before the UI thread blocks on
										// the task.
										ItemsSelectionWT.GetInstance().ShowMessage(Language.Translate(40172));
										while (Gtk.Application.EventsPending())
										{
											Gtk.Application.RunIteration();
										}

										// The work runs on a thread-pool task, but the UI thread
										// waits for it right after, so the steps still happen one
										// document at a time.
										var eInvoicingTask = Task.Factory.StartNew(() =>
										{
											// Expected printed PDF path, for example
											// "<bin>/documents/FT-1-45-original.pdf" for KeyId FT,
											// series 1 and number 45.
											string filePath = Constant.GlobalApplicationBinaryFolder + System.IO.Path.DirectorySeparatorChar + "documents" + System.IO.Path.DirectorySeparatorChar + currentDocumentTypeObject.KeyId + "-" + _Doc.SerieId + "-" + _Doc.Number + "-original.pdf";
											EInvoicingManager einvoicingManager = new EInvoicingManager();

											if (eInvoicingNewUpload)
											{
												try
												{
													// Polls every 100 ms until the utility reports the
													// printed file as ready before it is uploaded.
													while (!RalnoRa.Utils.Utils.IsFileReady(filePath))
													{
														Thread.Sleep(100);
													}

													// The upload returns a URL that is shortened and
													// saved as the document's DownloadUrl in the header
													// extra data; a failure is logged and shown, and the
													// notifications below still run.
													string url = einvoicingManager.VerifyAndUploadDocumentToCloud(
															GlobalVars.GlobalXConfigBE.DatabaseIdentifier.ToString(),
															_Doc.Guid.ToString(),
															filePath);
													url = XDUrlShortnerServiceManager.GetShortURL(url);

													try
													{
														extraInfo = documentProvider.GetExtraInfo(_Doc.Guid);
														extraInfo.DownloadUrl = url;
														documentProvider.InsertOrUpdateHeaderExtraData(_Doc.Guid, extraInfo);
													}
													catch (Exception ex)
													{
														Log.Write(ex);
													}
												}
												catch (Exception ex)
												{
													Log.Write(ex);

													MessageDG.ShowExclamation(
														this,
														Language.Translate(40104),
														Language.Translate(40140) + "." + Language.Translate(40141) + "."
													);
												}
											}

											// Extra info is read again so the e-mail and SMS use
											// the URL saved above, or the URL stored earlier when
											// no upload was needed.
											extraInfo = documentProvider.GetExtraInfo(_Doc.Guid);

											// A false result and an exception both lead to the
											// same e-mail failure message.
											if (GlobalVars.GlobalEInvoicingConfig.SendEmail)
											{
												try
												{
													if (!einvoicingManager.SendEmailViaMailing(customer, _Doc, extraInfo.DownloadUrl))
													{
														MessageDG.ShowExclamation(this, Language.Translate(40104), Language.Translate(40139));
													}
												}
												catch (Exception ex)
												{
													Log.Write(ex);

													MessageDG.ShowExclamation(this, Language.Translate(40104), Language.Translate(40139));
												}
											}

											// SMS sending has no local try block, so an exception
											// here faults the task.
											if (GlobalVars.GlobalEInvoicingConfig.SendSMS)
											{
												if (!einvoicingManager.SendSMS(customer, _Doc, extraInfo.DownloadUrl))
												{
													MessageDG.ShowExclamation(this, Language.Translate(40104), Language.Translate(40154));
												}
											}

											// Archiving happens only for a new upload and only
											// when the DigitalArchiveSaveEInvoicingDocuments flag
											// is set. The downloaded file is named
											// "<KeyId>-<seriesId>-<Number>.pdf", for example
											// "FT-1-45.pdf", and is saved under the customer's
											// EInvoicing folder.
											if (GlobalVars.GlobalXConfigBE.OtherConfigurations.AdvancedFlags.HasFlag(AdvancedFlags.DigitalArchiveSaveEInvoicingDocuments) && eInvoicingNewUpload)
											{
												string fileName = currentDocumentTypeObject.KeyId + "-" + xconfigDocumentSerie.Id.ToString() + "-" + _Doc.Number + ".pdf";
												string path = einvoicingManager.DownloadDocumentUntraced(extraInfo.DownloadUrl, fileName);

												DigitalArchiveDirectory folder = digitalArchiveManager.GetFolder<Entity>($"Entidades/{customer.KeyId}/Documents/EInvoicing", customer.KeyId);
												digitalArchiveManager.SaveDocument(path, folder, true);

												try
												{
													// The local download is deleted after archiving, and
													// a failed delete is ignored.
													File.Delete(path);
												}
												catch { }
											}
										});

										// Blocks until the task ends; an exception left unhandled
										// in the task is rethrown here as an AggregateException
										// and reaches the per-document catch.
										Task.WaitAll(eInvoicingTask);

										// The waiting message is removed after the task has
										// finished.
										ItemsSelectionWT.GetInstance().DialogDestroy();
									}
								}
								else
								{
									// Non-report path: it needs the sale zone object of the header
									// and the currently logged employee for the printout.
									SaleZoneAreaObjectBE saleZoneAreaObject = SaleZoneAreaObjectBO.GetInstance().DbSelect(_Doc.SaleZoneAreaObjectId);
									UserBE tmpUser = MainWindow.GetUserOnGlobalListEmployee(GlobalVars.GlobalEmployeeNumber);

									// A pending coupon offer prints the zero-total offer copy
									// instead of the normal document and clears the global flag,
									// so the offer is printed only once. PrintCouponOffer changes
									// the totals on _Doc.
									if (GlobalVars.GlobalCouponOffer)
									{
										PrintCouponOffer(_Doc, MainWindow.GetUserOnGlobalListEmployee(GlobalVars.GlobalEmployeeNumber));
										GlobalVars.GlobalCouponOffer = false;
									}
									else
									{
										// The amount argument is PaidAmount plus Change; for
										// example 20.00 paid with 3.50 change passes 23.50.
										XCPrintSystem.PrintFunctionFCONTA(IniFile.Terminal,
														_Doc,
														null,
														_Doc.PaidAmount + _Doc.Change,
														_Doc.Change,
														TBL_BODY,
														documentTitle,
														isCanceled,
														TBL_HEAD,
														xconfigDocumentSerie,
														currentDocumentTypeObject,
														saleZoneAreaObject,
														tmpUser,
														GlobalVars.GlobalListEntity.Find(x => x.KeyId == _Doc.EntityKeyId),
														null,
														null,
														true);
									}

									// Voucher documents, with InvoiceType "VCH", also print the
									// voucher itself after the document.
									if (_Doc.InvoiceType.Equals("VCH"))
									{
										XCPrintSystem.PrintVoucher(new VoucherProvider().Get(_Doc.DocumentTypeId, _Doc.SerieId, _Doc.Number),
																saleZoneAreaObject,
																tmpUser);
									}
								}

								// A single document closes the window after printing; a range
								// closes it only after the last number, so a failure on the last
								// number leaves it open.
								MainWindow.SEGVIA_FLAG = false;
								if (isInterval)
								{
									if (finalNumber == i)
									{
										this.Destroy();
										this.Dispose();
									}
								}
								else
								{
									this.Destroy();
									this.Dispose();
								}
							}
							catch (Exception exp)
							{
								// Any failure while preparing or printing one document shows a
								// generic error, is logged, and the loop moves on to the next
								// number.
								MainWindow.SEGVIA_FLAG = false;
								MessageDG.ShowError(
									this,
									Constant.ApplicationName,
									Language.Translate(2011)
								);
								Log.Write(exp);
							}
						}
						MainWindow.SEGVIA_FLAG = false;
					}
					else
					{
						// A number found in none of the three tables is reported and skipped.
						MessageDG.ShowExclamation(
							this,
							Constant.ApplicationName,
							Language.Translate(14361)
							);
					}
					// Throttle: when the counter exceeds IniFile.SecondInvoiceDocuments, the loop
					// sleeps IniFile.SecondInvoiceDelay and resets the counter. With a setting of
					// 3 the pause comes after every fourth document. Pending Gtk events are then
					// processed so the UI stays responsive between documents.
					if (i <= finalNumber && !(documentsSinceDelay <= IniFile.SecondInvoiceDocuments))
					{
						documentsSinceDelay = 0;
						Thread.Sleep(IniFile.SecondInvoiceDelay);
					}

					while (Gtk.Application.EventsPending()) Gtk.Application.RunIteration();
				}
				MainWindow.SEGVIA_FLAG = false;
			}
			finally
			{
				// Always runs, so the Print button is enabled again after validation errors,
				// exceptions or a finished run.
				_PrintButton.Sensitive = true;
			}
		}

		/// <summary>
		/// Closing the dialog destroys and disposes it; any open child window is transient for it.
		/// </summary>
		protected void Handle_ExitButtonClicked(object sender)
		{
			this.Destroy();
			this.Dispose();
		}

		/// <summary>
		/// Builds the result grid window from the current filter fields. It must run while the
		/// filter window's entries still exist, because GetListAplyingFilters reads their text.
		/// </summary>
		private void BuildSearchWindow()
		{
			FindWind = new Gtk.Window(WindowType.Toplevel);
			FindWind.Modal = true;
			FindWind.TransientFor = this;
			FindWind.TypeHint = Gdk.WindowTypeHint.Dialog;
			FindWind.WindowPosition = Gtk.WindowPosition.Center;
			FindWind.Decorated = false;
			FindWind.SetSizeRequest(800, 600);
			// ScreenMode is compared trimmed and upper-cased, so " fullscreen" also switches to
			// full screen.
			if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN")
			{
				FindWind.Fullscreen();
			}

			VBox vbox = new VBox();
			vbox.BorderWidth = 10;
			vbox.SetSizeRequest(800, 600);

			Fixed mainForm = new Fixed();

			SkinUtilsUI.Background.SetFixedBackgroundColor(mainForm, 800, 600);

			// The query errors return an empty list, and the grid is then shown with no rows.
			_tmpList = GetListAplyingFilters();

			// An empty customer name is replaced by a VAT label and the VAT number, so the name
			// column is never blank.
			for (int i = 0; i < _tmpList.Count; i++)
			{
				if (_tmpList[i].EntityDescription == "")
				{
					_tmpList[i].EntityDescription = Language.Translate(20002) + ":" + _tmpList[i].EntityVat;
				}
			}

			// Each column string is comma-separated: header text, DocumentHeaderBE property and
			// alignment; the PaidAmount column adds two more values, 100 and N2.
			_GrigViewInvoice = new XDctrListFilter<DocumentHeaderBE>(
				this,
				_tmpList,
				new string[] {
					",DocumentIdentifier,left",
					Language.Translate(10412) + ",DocumentKeyId,left",
					Language.Translate(1004) + ",SerieId,right",
					Language.Translate(8655) + ",Number,right",
					Language.Translate(4073) + ",SaleZoneAreaObjectId,right",
					Language.Translate(10325) + ",CreationUserId,right",
					Language.Translate(10151) + ",CreationDateDate,left",
					Language.Translate(10152) + ",CreationDateHour,left",
					Language.Translate(8657) + ",PaidAmount,right,100,N2",
					Language.Translate(20002) + ",EntityVat,left",
					Language.Translate(4235) + ",EntityDescription,left"
				}

			);

			_GrigViewInvoice.DataGridList.SetSortableAndReordenable(true, true);
			_GrigViewInvoice.DataGridList.SetColumnsResizable(true);

			// The first row is preselected, so pressing OK without a choice still takes the first
			// document.
			if (_tmpList.Count > 0)
			{
				_GrigViewInvoice.DataGridList.SelectedRow = 0;
			}
			// Activating a row works like pressing OK.
			_GrigViewInvoice.DataGridList.RowActivated += OnDataGridRowActivated;

			vbox.PackStart(_GrigViewInvoice, true, true, 5);

			XDctrButtonWT cancelButton = new XDctrButtonWT(ButtonType.Exit);
			cancelButton.HeightRequest = 45;
			// Cancel only destroys the grid window and leaves the main fields unchanged.
			cancelButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(delegate (XDctrButtonWT sender)
															   {
																   FindWind.Destroy();
															   });

			XDctrButtonWT okButton = new XDctrButtonWT(ButtonType.Accept);
			okButton.HeightRequest = 45;
			okButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(FinderOkButtonCliked);

			HBox hboxButtons = new HBox();
			hboxButtons.PackEnd(okButton, false, false, 5);
			hboxButtons.PackEnd(cancelButton, false, false, 5);
			vbox.PackEnd(hboxButtons, false, true, 5);


			mainForm.Put(vbox, 0, 0);
			FindWind.Add(mainForm);
			FindWind.ShowAll();
		}

		protected void OnDataGridRowActivated(object o, RowActivatedArgs args)
		{
			FinderOkButtonCliked(null);
		}

		/// <summary>
		/// Copies the chosen document's number, series and type into the main fields, using the
		/// selected row or else the first row, and then closes the grid window.
		/// </summary>
		protected void FinderOkButtonCliked(object sender)
		{
			if (_GrigViewInvoice != null)
			{
				// The combo handlers are detached first, because they would overwrite the copied
				// number with the last stored number when Active changes.
				_InvoiceDocTypeEntry.Changed -= OnComboDocumentTypeChange;
				_InvoiceSerieCombo.Changed -= OnComboDocumentTypeChange;

				// FindIndex gives -1 when the document's series or type is not in the filtered
				// lists, and that value is assigned to Active as it stands.
				if (_GrigViewInvoice.DataGridList.SelectedRow >= 0)
				{
					_InvoiceNumberEntry.Text = _GrigViewInvoice.DataGridList.GetSelectedDocument().Number.ToString();
					_InvoiceSerieCombo.Active = seriesBElist.FindIndex(o => o.Id == _GrigViewInvoice.DataGridList.GetSelectedDocument().SerieId);
					_InvoiceDocTypeEntry.Active = _documentTypeList.FindIndex(
						o => o.Id == _GrigViewInvoice.DataGridList.GetSelectedDocument().DocumentTypeId
					);
				}
				else if (_GrigViewInvoice.DataGridList.RowsCount > 0)
				{
					_InvoiceNumberEntry.Text = _GrigViewInvoice.DataGridList.GetDocumentFromIndex(0).Number.ToString();
					_InvoiceSerieCombo.Active = seriesBElist.FindIndex(o => o.Id == _GrigViewInvoice.DataGridList.GetDocumentFromIndex(0).SerieId);
					_InvoiceDocTypeEntry.Active = _documentTypeList.FindIndex(
						o => o.Id == _GrigViewInvoice.DataGridList.GetDocumentFromIndex(0).DocumentTypeId
					);
				}

				// The handlers are attached again so later manual combo changes refresh the number
				// fields.
				_InvoiceDocTypeEntry.Changed += OnComboDocumentTypeChange;
				_InvoiceSerieCombo.Changed += OnComboDocumentTypeChange;
			}
			// The grid window is closed in every case, even when no grid exists.
			FindWind.Destroy();
			FindWind.Dispose();
		}

		/// <summary>
		/// Builds the modal filter form: date range, employee, table, terminal and series entries,
		/// the deleted and manual checkboxes, and a keyboard, a search and an exit button.
		/// </summary>
		private void BuildFilterWondow()
		{
			// These locals hide the class fields of the same name and hold scaled sizes for this
			// window only.
			int _formHeight = ViewUtils.scaleHeight(400);
			int _formWidth = ViewUtils.scale(350);

			FilterWindow = new Window(WindowType.Toplevel);
			FilterWindow.Title = Language.Translate(10381);
			FilterWindow.Modal = true;
			FilterWindow.Decorated = false;
			FilterWindow.TransientFor = this;
			FilterWindow.TypeHint = Gdk.WindowTypeHint.Dialog;
			FilterWindow.WindowPosition = Gtk.WindowPosition.Center;
			FilterWindow.WidthRequest = _formWidth;
			FilterWindow.HeightRequest = _formHeight;

			Fixed main = new Fixed();
			FilterWindow.Add(main);
			SkinUtilsUI.Background.SetFixedBackgroundColor(main, _formWidth, _formHeight);

			VBox vbox = new VBox(false, 6);
			vbox.BorderWidth = 15;
			vbox.WidthRequest = _formWidth;
			vbox.HeightRequest = _formHeight;
			main.Put(vbox, 0, 0);

			HBox hboxInicialData = new HBox(false, 3);
			Label labelInicialData = new Label(Language.Translate(10369));
			labelInicialData.Xalign = 0f;
			hboxInicialData.PackStart(labelInicialData, true, true, 0);
			labelInicialData.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));

			// Both date pickers open on the current day, which by default searches only today's
			// documents.
			ctrInicialDate = new XDctrDateCalendarWT();
			ctrInicialDate.Value = DateTime.Now;
			ctrInicialDate.CalendarSize = XDctrDateCalendarWT.CalendarSizes.Normal;
			hboxInicialData.PackStart(ctrInicialDate, false, false, 0);

			vbox.PackStart(hboxInicialData, false, false, 0);

			HBox hboxFinalDate = new HBox(false, 3);
			Label labelFinalDate = new Label(Language.Translate(10370));
			labelFinalDate.Xalign = 0f;
			hboxFinalDate.PackStart(labelFinalDate, true, true, 0);
			labelFinalDate.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));

			ctrFinalDate = new XDctrDateCalendarWT();
			ctrFinalDate.Value = System.DateTime.Now;
			ctrFinalDate.CalendarSize = XDctrDateCalendarWT.CalendarSizes.Normal;
			hboxFinalDate.PackStart(ctrFinalDate, false, false, 0);

			vbox.PackStart(hboxFinalDate, false, false, 0);

			HBox hboxEmployeeNumber = new HBox(false, 3);
			Label labelEmployeeNumber = new Label(Language.Translate(10382));
			labelEmployeeNumber.Xalign = 0f;
			hboxEmployeeNumber.PackStart(labelEmployeeNumber, true, true, 0);
			labelEmployeeNumber.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));

			ctrEmployeeNumbre = new EntryXD();
			// The Name strings are matched literally in onOkKeyboardClick, so renaming an entry
			// here needs the same change there. A text of "0" means that filter is off.
			ctrEmployeeNumbre.Name = "Número do Empregado";
			ctrEmployeeNumbre.Text = "0";
			ctrEmployeeNumbre.WidthRequest = ViewUtils.scale(150);
			ctrEmployeeNumbre.HeightRequest = ViewUtils.scaleHeight(27);
			ctrEmployeeNumbre.Format = EntryXD.FormatType.Integer;
			ctrEmployeeNumbre.FocusInEvent += new Gtk.FocusInEventHandler(OnFocusIn);
			ctrEmployeeNumbre.FocusOutEvent += new Gtk.FocusOutEventHandler(OnFousOut);
			hboxEmployeeNumber.PackStart(ctrEmployeeNumbre, false, false, 0);

			vbox.PackStart(hboxEmployeeNumber, false, false, 0);

			HBox hboxTabelNumber = new HBox(false, 3);
			Label labelTabelNumber = new Label(Language.Translate(10383));
			labelTabelNumber.Xalign = 0f;
			hboxTabelNumber.PackStart(labelTabelNumber, true, true, 0);
			labelTabelNumber.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
			ctrTabelNumber = new EntryXD();
			ctrTabelNumber.Name = "Número da Mesa";
			ctrTabelNumber.Text = "0";
			ctrTabelNumber.WidthRequest = ViewUtils.scale(150);
			ctrTabelNumber.HeightRequest = ViewUtils.scaleHeight(27);
			ctrTabelNumber.Format = EntryXD.FormatType.Integer;
			ctrTabelNumber.FocusInEvent += new Gtk.FocusInEventHandler(OnFocusIn);
			ctrTabelNumber.FocusOutEvent += new Gtk.FocusOutEventHandler(OnFousOut);

			hboxTabelNumber.PackStart(ctrTabelNumber, false, false, 0);

			vbox.PackStart(hboxTabelNumber, false, false, 0);

			HBox hboxTerminalNumber = new HBox(false, 3);
			Label labelTerminalNumber = new Label(Language.Translate(10384));
			labelTerminalNumber.Xalign = 0f;
			hboxTerminalNumber.PackStart(labelTerminalNumber, true, true, 0);
			labelTerminalNumber.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
			ctrTerminalNumber = new EntryXD();
			ctrTerminalNumber.Name = "Número do Terminal";
			ctrTerminalNumber.Text = "0";
			ctrTerminalNumber.WidthRequest = ViewUtils.scale(150);
			ctrTerminalNumber.HeightRequest = ViewUtils.scaleHeight(27);
			ctrTerminalNumber.Format = EntryXD.FormatType.Integer;
			ctrTerminalNumber.FocusInEvent += new Gtk.FocusInEventHandler(OnFocusIn);
			ctrTerminalNumber.FocusOutEvent += new Gtk.FocusOutEventHandler(OnFousOut);
			hboxTerminalNumber.PackStart(ctrTerminalNumber, false, false, 0);

			vbox.PackStart(hboxTerminalNumber, false, false, 0);

			HBox hboxDocSerie = new HBox(false, 3);
			Label labelDocSerie = new Label(Language.Translate(10385));
			labelDocSerie.Xalign = 0f;
			hboxDocSerie.PackStart(labelDocSerie, true, true, 0);
			labelDocSerie.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
			ctrSerieId = new EntryXD();
			ctrSerieId.Name = "Serie do Documento";
			// The series entry opens with the terminal's default series, and the search always
			// filters by series.
			ctrSerieId.Text = IniFile.TerminalConfiguration.DefaultSerieId.ToString();
			ctrSerieId.WidthRequest = ViewUtils.scale(150);
			ctrSerieId.HeightRequest = ViewUtils.scaleHeight(27);
			ctrSerieId.Format = EntryXD.FormatType.Integer;
			ctrSerieId.FocusInEvent += new Gtk.FocusInEventHandler(OnFocusIn);
			ctrSerieId.FocusOutEvent += new Gtk.FocusOutEventHandler(OnFousOut);
			hboxDocSerie.PackStart(ctrSerieId, false, false, 0);

			vbox.PackStart(hboxDocSerie, false, false, 0);

			HBox hboxDeleted = new HBox(false, 3);
			Label labelDeleted = new Label(Language.Translate(10386));
			labelDeleted.Xalign = 0f;
			hboxDeleted.PackStart(labelDeleted, true, true, 0);
			labelDeleted.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
			ctrShowDeleted = new XDctrCheckBox();
			ctrShowDeleted.Value = false;

			ctrShowDeleted.HeightRequest = ViewUtils.scaleHeight(27);
			// The two checkboxes are kept mutually exclusive by their change handlers, because the
			// query reads only one table.
			ctrShowDeleted.ValueChange += new XDctrCheckBox.ValueChangeEvent(OnDeleteValueChange);
			hboxDeleted.PackStart(ctrShowDeleted, false, false, 0);

			vbox.PackStart(hboxDeleted, false, false, 0);

			HBox hboxHandMade = new HBox(false, 3);
			Label labelHandMade = new Label(Language.Translate(10387));
			labelHandMade.Xalign = 0f;
			hboxHandMade.PackStart(labelHandMade, true, true, 0);
			labelHandMade.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
			ctrShowHandmade = new XDctrCheckBox();
			ctrShowHandmade.Value = false;
			ctrShowHandmade.HeightRequest = ViewUtils.scaleHeight(27);
			ctrShowHandmade.ValueChange += new XDctrCheckBox.ValueChangeEvent(OnHandMadeValueChange);
			hboxHandMade.PackStart(ctrShowHandmade, false, false, 0);

			vbox.PackStart(hboxHandMade, false, false, 0);

			Fixed spacer = new Fixed();
			vbox.PackStart(spacer);

			HBox hButtons = new HBox();
			vbox.PackStart(hButtons, false, true, 5);

			KeybButton = new XDctrButtonWT(ButtonType.Keyboard);
			// Starts disabled and is enabled only while a filter entry has focus. CanFocus false
			// keeps focus on that entry when the button is clicked.
			KeybButton.CanFocus = false;
			KeybButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnKeyboardButtonCliked);
			KeybButton.Sensitive = false;
			hButtons.PackStart(KeybButton, false, false, 5);

			// This image button runs the search.
			XDctrButtonWT okButton = new XDctrButtonWT();
			okButton.Image = new Gdk.Pixbuf(Constant.PathImageControls + "find.png", 40, 40);
			okButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(HandleSerchButtonClicked);
			hButtons.PackStart(okButton, false, false, 5);

			EventBox eb = new EventBox();
			eb.SetSizeRequest(40, 40);
			eb.VisibleWindow = false;
			hButtons.PackStart(eb, true, true, 5);

			XDctrButtonWT cancelButton = new XDctrButtonWT(ButtonType.Exit);
			hButtons.PackStart(cancelButton, false, false, 5);
			cancelButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(delegate (XDctrButtonWT sender)
			{
				FilterWindow.Destroy();
				FilterWindow.Dispose();
			});
			// The listed labels get the paragraph font on top of the black foreground set above.
			SkinUtilsUI.Font.SetLabelsFont(new Label[] { labelInicialData, labelTerminalNumber, labelTabelNumber, labelFinalDate, labelEmployeeNumber, labelDocSerie, labelHandMade, labelDeleted }, true, SkinUtilsUI.Font.FontSize.Paragraph1);

			FilterWindow.ShowAll();
		}

		/// <summary>
		/// Leaving any filter entry disables the keyboard button; tmpEntry keeps the last entry.
		/// </summary>
		protected void OnFousOut(object o, FocusOutEventArgs args)
		{
			KeybButton.Sensitive = false;
		}
		/// <summary>
		/// Remembers which entry has focus so the keyboard dialog knows its title and which field
		/// to fill.
		/// </summary>
		protected void OnFocusIn(object o, FocusInEventArgs args)
		{
			tmpEntry = o as EntryXD;
			KeybButton.Sensitive = true;
		}

		protected void OnKeyboardButtonCliked(object sender)
		{

			// The keyboard is parented to the filter window and titled with the focused entry's
			// Name.
			MacEmployeeKeyboardWT mkb = new MacEmployeeKeyboardWT(FilterWindow, tmpEntry.Name, 0);
			mkb.OnOKClickedEvent += new MacEmployeeKeyboardWT.OnOKClicked(onOkKeyboardClick);
			mkb.ShowAll();
		}

		/// <summary>
		/// Routes the keyboard value by tmpEntry.Name to the matching field, clearing it first and
		/// then inserting the text; an unknown name changes nothing.
		/// </summary>
		protected void onOkKeyboardClick(double Value)
		{
			if (tmpEntry.Name == "Número do Terminal")
			{
				ctrTerminalNumber.Text = "";
				ctrTerminalNumber.InsertText(Value.ToString());
			}

			if (tmpEntry.Name == "Número do Empregado")
			{
				ctrEmployeeNumbre.Text = "";
				ctrEmployeeNumbre.InsertText(Value.ToString());
			}

			if (tmpEntry.Name == "Número da Mesa")
			{
				ctrTabelNumber.Text = "";
				ctrTabelNumber.InsertText(Value.ToString());
			}

			if (tmpEntry.Name == "Serie do Documento")
			{
				ctrSerieId.Text = "";
				ctrSerieId.InsertText(Value.ToString());
			}
		}

		/// <summary>
		/// Checking deleted unchecks manual, so only one alternate table is ever chosen.
		/// </summary>
		protected void OnDeleteValueChange(bool NewValue)
		{
			if (ctrShowHandmade.Value)
			{
				ctrShowHandmade.Value = false;
			}
		}

		/// <summary>
		/// Checking manual unchecks deleted, for the same reason.
		/// </summary>
		protected void OnHandMadeValueChange(bool NewValue)
		{
			if (ctrShowDeleted.Value)
			{
				ctrShowDeleted.Value = false;
			}
		}

		/// <summary>
		/// Copies the filter inputs into fields, opens the grid window, then closes the filter
		/// window. That order matters because the grid query reads the filter entries.
		/// </summary>
		protected void HandleSerchButtonClicked(object sender)
		{
			_byEmployee = false;
			_byTabel = false;
			_byTerminal = false;

			_inicialDate = ctrInicialDate.Value;
			_finalDate = ctrFinalDate.Value;

			// A filter turns on only for non-empty text other than "0"; for example "0" or ""
			// means no filter, and "12" filters on 12.
			if (ctrEmployeeNumbre.Text != "0" && ctrEmployeeNumbre.Text.Length > 0)
			{
				_byEmployee = true;
			}
			if (ctrTabelNumber.Text != "0" && ctrTabelNumber.Text.Length > 0)
			{
				_byTabel = true;
			}
			if (ctrTerminalNumber.Text != "0" && ctrTerminalNumber.Text.Length > 0)
			{
				_byTerminal = true;
			}
			// The checkbox values pick the source table in GetListAplyingFilters.
			_showDeleted = ctrShowDeleted.Value;
			_showHandmade = ctrShowHandmade.Value;
			BuildSearchWindow();
			FilterWindow.Destroy();
			FilterWindow.Dispose();
		}

		/// <summary>
		/// Turns entry text into an integer literal for SQL, for example "12" gives "12", and "abc"
		/// or "" gives "0", so only digits reach the query.
		/// </summary>
		private static string ToSqlInteger(string text)
		{
			int value;
			return int.TryParse(text, out value) ? value.ToString(System.Globalization.CultureInfo.InvariantCulture) : "0";
		}

		/// <summary>
		/// Runs the search query and maps each row to a DocumentHeaderBE. Any failure is written to
		/// the console and log and returns an empty list.
		/// </summary>
		private List<DocumentHeaderBE> GetListAplyingFilters()
		{
			try
			{
				string tableName;


				// Dates are compared as yyyy-MM-dd strings through date(), with both ends
				// inclusive, so equal start and end dates return that whole day.
				string SDate = _inicialDate.ToString("yyyy-MM-dd");
				string FDate = _finalDate.ToString("yyyy-MM-dd");
				string sterminalNumber = ToSqlInteger(ctrTerminalNumber.Text);
				string sTabelNumber = ToSqlInteger(ctrTabelNumber.Text);
				string sEmployeeNumber = ToSqlInteger(ctrEmployeeNumbre.Text);
				string sSeriesId = ToSqlInteger(ctrSerieId.Text);

				// Deleted takes precedence over manual; with neither checked, the active headers
				// table is searched.
				if (_showDeleted)
				{
					tableName = "DocHeadersCanceled";
				}
				else if (_showHandmade)
				{
					tableName = "DocHeadersManual";
				}
				else
				{
					tableName = "DocumentsHeaders";
				}

				// The join limits results to document types with DocumentType 0, and the series
				// filter is always applied.
				string sqlQuery = @"
SELECT * FROM " + tableName + @" AS DB
    LEFT JOIN XConfigDocumentsTypes ON  DB.DocumentTypeId = XConfigDocumentsTypes.Id
WHERE date(DB.CreationDate) >= '" + SDate + @"' AND date(DB.CreationDate) <= '" + FDate + @"'
    AND XConfigDocumentsTypes.DocumentType = 0
    AND DB.SerieId = " + sSeriesId;

				// Each optional filter is appended only when its switch was set by the search
				// handler.
				if (_byTerminal)
				{
					sqlQuery += "       AND        DB.Terminal = " + sterminalNumber + " ";
				}
				if (_byTabel)
				{
					sqlQuery += "       AND        DB.SaleZoneAreaObjectId = " + sTabelNumber + " ";
				}
				if (_byEmployee)
				{
					sqlQuery += "       AND        DB.CreationUserId = " + sEmployeeNumber + " ";
				}



				// Rows come back ordered by header Id.
				sqlQuery += " ORDER BY DB.Id;";


				// A null table yields an empty list through the check below.
				DataTable dataTable = Db.CurrentDatabase.GetDataTable(sqlQuery);

				List<DocumentHeaderBE> listDocHeader = new List<DocumentHeaderBE>();

				if (dataTable != null)
				{
					for (int i = 0; i < dataTable.Rows.Count; i++)
					{
						DocumentHeaderBE docHeader = new DocumentHeaderBE();

						DataRow dataRow = dataTable.Rows[i];

						docHeader.Id = Convert.ToInt32(dataRow["Terminal"]);
						// Every column is read only when it is not DBNull, so missing values keep
						// the DocumentHeaderBE defaults.
						if (!dataRow.IsNull("Terminal"))
						{
							docHeader.Terminal = Convert.ToInt32(dataRow["Terminal"].ToString());
						}
						if (!dataRow.IsNull("Session"))
						{
							docHeader.Session = Convert.ToInt32(dataRow["Session"].ToString());
						}
						if (!dataRow.IsNull("Shift"))
						{
							docHeader.Shift = Convert.ToInt32(dataRow["Shift"].ToString());
						}
						if (!dataRow.IsNull("SaleZoneAreaObjectId"))
						{
							docHeader.SaleZoneAreaObjectId = Convert.ToInt32(dataRow["SaleZoneAreaObjectId"].ToString());
						}
						if (!dataRow.IsNull("SerieId"))
						{
							docHeader.SerieId = Convert.ToInt32(dataRow["SerieId"].ToString());
						}
						if (!dataRow.IsNull("Number"))
						{
							docHeader.Number = Convert.ToInt32(dataRow["Number"].ToString());
						}
						if (!dataRow.IsNull("OsDate"))
						{
							docHeader.OsDate = Convert.ToDateTime(dataRow["OsDate"].ToString());
						}
						if (!dataRow.IsNull("CreationDate"))
						{
							docHeader.CreationDate = Convert.ToDateTime(dataRow["CreationDate"].ToString());
						}
						if (!dataRow.IsNull("CreationUserId"))
						{
							docHeader.CreationUserId = Convert.ToInt32(dataRow["CreationUserId"].ToString());
						}
						if (!dataRow.IsNull("CloseUserId"))
						{
							docHeader.CloseUserId = Convert.ToInt32(dataRow["CloseUserId"].ToString());
						}
						if (!dataRow.IsNull("CloseDate"))
						{
							docHeader.CloseDate = Convert.ToDateTime(dataRow["CloseDate"].ToString());
						}

						if (!dataRow.IsNull("EntityKeyId"))
						{
							docHeader.EntityKeyId = dataRow["EntityKeyId"].ToString();
						}
						if (!dataRow.IsNull("EntityDescription"))
						{
							docHeader.EntityDescription = dataRow["EntityDescription"].ToString();
						}
						if (!dataRow.IsNull("EntityAddress"))
						{
							docHeader.EntityAddress = dataRow["EntityAddress"].ToString();
						}
						if (!dataRow.IsNull("EntityPostalCode"))
						{
							docHeader.EntityPostalCode = dataRow["EntityPostalCode"].ToString();
						}
						if (!dataRow.IsNull("EntityCity"))
						{
							docHeader.EntityCity = dataRow["EntityCity"].ToString();
						}
						if (!dataRow.IsNull("EntityState"))
						{
							docHeader.EntityState = dataRow["EntityState"].ToString();
						}
						if (!dataRow.IsNull("EntityVat"))
						{
							docHeader.EntityVat = dataRow["EntityVat"].ToString();
						}

						if (!dataRow.IsNull("CurrencyId"))
						{
							docHeader.CurrencyId = Convert.ToInt32(dataRow["CurrencyId"].ToString());
						}
						if (!dataRow.IsNull("CurrencyRate"))
						{
							// Decimal columns are read as text and parsed with
							// StringUtils.StringToDecimal rather than cast.
							docHeader.CurrencyRate = StringUtils.StringToDecimal(dataRow["CurrencyRate"].ToString());
						}
						if (!dataRow.IsNull("Discount"))
						{
							docHeader.Discount = dataRow["Discount"].ToString();
						}
						if (!dataRow.IsNull("DiscountValue"))
						{
							docHeader.DiscountValue = StringUtils.StringToDecimal(dataRow["DiscountValue"].ToString());
						}
						if (!dataRow.IsNull("RoundValue"))
						{
							docHeader.RoundValue = StringUtils.StringToDecimal(dataRow["RoundValue"].ToString());
						}
						if (!dataRow.IsNull("TotalIncome"))
						{
							docHeader.TotalIncome = StringUtils.StringToDecimal(dataRow["TotalIncome"].ToString());
						}
						if (!dataRow.IsNull("TotalTaxes"))
						{
							docHeader.TotalTaxes = StringUtils.StringToDecimal(dataRow["TotalTaxes"].ToString());
						}
						if (!dataRow.IsNull("TotalDiscounts"))
						{
							docHeader.TotalDiscounts = StringUtils.StringToDecimal(dataRow["TotalDiscounts"].ToString());
						}
						if (!dataRow.IsNull("Total"))
						{
							docHeader.Total = StringUtils.StringToDecimal(dataRow["Total"].ToString());
						}
						if (!dataRow.IsNull("PaymentType"))
						{
							docHeader.PaymentType = Convert.ToInt32(dataRow["PaymentType"].ToString());
						}
						if (!dataRow.IsNull("DocumentCopy"))
						{
							// Boolean flags go through DbUtil.GetBoolean.
							docHeader.DocumentCopy = DbUtil.GetBoolean(dataRow["DocumentCopy"]);
						}
						if (!dataRow.IsNull("Deleted"))
						{
							docHeader.Deleted = DbUtil.GetBoolean(dataRow["Deleted"]);
						}
						if (!dataRow.IsNull("TotalCustomers"))
						{
							docHeader.TotalCustomers = Convert.ToInt32(dataRow["TotalCustomers"].ToString());
						}
						if (!dataRow.IsNull("SignatureHashPT"))
						{
							docHeader.SignatureHashPT = dataRow["SignatureHashPT"].ToString();
						}
						if (!dataRow.IsNull("SignatureVersionPT"))
						{
							docHeader.SignatureVersionPT = Convert.ToInt32(dataRow["SignatureVersionPT"].ToString());
						}
						if (!dataRow.IsNull("SignatureStampPT"))
						{
							docHeader.SignatureStampPT = dataRow["SignatureStampPT"].ToString();
						}
						if (!dataRow.IsNull("NumDocCX"))
						{
							docHeader.NumDocCX = Convert.ToInt32(dataRow["NumDocCX"].ToString());
						}
						if (!dataRow.IsNull("SubTotalReference"))
						{
							docHeader.SubTotalReference = dataRow["SubTotalReference"].ToString();
						}
						if (!dataRow.IsNull("DocReference"))
						{
							docHeader.DocReference = dataRow["DocReference"].ToString();
						}

						if (!dataRow.IsNull("DocumentTypeId"))
						{
							docHeader.DocumentTypeId = Convert.ToInt32(dataRow["DocumentTypeId"].ToString());
						}

						// KeyId comes from the joined XConfigDocumentsTypes row and fills the
						// grid's document key column.
						if (!dataRow.IsNull("KeyId"))
						{
							docHeader.DocumentKeyId = dataRow["KeyId"].ToString();
						}
						if (!dataRow.IsNull("PaidAmount"))
						{
							docHeader.PaidAmount = StringUtils.StringToDecimal(dataRow["PaidAmount"].ToString());
						}

						listDocHeader.Add(docHeader);

					}
					return listDocHeader;
				}
				return listDocHeader;
			}

			catch (Exception ex) { Console.WriteLine(ex); Log.Write(ex); return new List<DocumentHeaderBE>(); }
		}

		/// <summary>
		/// Reprints the highest-Id header stored for this terminal in the active headers table. It
		/// needs no dialog instance; errors are logged and the print flag is lowered.
		/// </summary>
		public static void PrintLastTerminalInvoice(Window mainWindow)
		{
			try
			{
				// The subquery finds the largest Id for this terminal, and the outer query returns
				// that row only if it belongs to the same terminal.
				string sqlGetLastDocId =
				"SELECT Id " +
				"  FROM DocumentsHeaders" +
				"  WHERE Id = ( " +
				"            SELECT Max( Id )" +
				"              FROM Documentsheaders" +
				"             WHERE Terminal = " + IniFile.Terminal.ToString() + " " +
				"        ) " +
				"       " +
				"AND " +
				"       " +
				"Terminal = " + IniFile.Terminal.ToString() + ";";

				// With no row returned, nothing is printed and the method ends quietly.
				DataRow lastDocHeadersIdResultSet = Db.CurrentDatabase.GetDataRow(sqlGetLastDocId);

				DocumentHeaderBE documentHeader = new DocumentHeaderBE();
				if (lastDocHeadersIdResultSet != null)
				{
					int docHeadersId;
					// If the Id does not parse, documentHeader stays a new empty instance and the
					// steps below run on it.
					if (Int32.TryParse(lastDocHeadersIdResultSet[0].ToString(), out docHeadersId))
					{
						documentHeader = new DocumentHeaderProvider().Get(docHeadersId, "DocumentsHeaders");
					}

					// The standard title is used; this path never marks the copy as canceled.
					string documentTitle = Language.Translate(10551);
					documentHeader.PaymentTypeEntity = new PaymentTypeProvider().Get(documentHeader.PaymentType);
					var currentDocumentTypeObject = new DocumentTypeProvider().Get(documentHeader.DocumentTypeId);

					if (currentDocumentTypeObject == null)
					{
						throw new Exception("Tipo de Documento Inválido !");
					}
					documentHeader.DocumentTypeDescriptionHolder = currentDocumentTypeObject.Description;
					documentHeader.DocumentKeyId = currentDocumentTypeObject.KeyId;
					documentHeader.InvoiceType = currentDocumentTypeObject.InvoiceType;
					XConfigDocumentsSeriesBE documentSerieObj = new DocumentSeriesProvider().Get(documentHeader.SerieId);

					List<DocumentReferenceBE> referenceList = new DocumentReferenceProvider().GetAllForDocument(
						documentHeader.Guid,
						new List<DocumentRelationType>() { DocumentRelationType.Document, DocumentRelationType.Voucher }
					);

					if (referenceList != null && referenceList.Count > 0)
					{
						documentHeader.RelationDocumentsList = new List<DocumentsRelationsBE>();

						foreach (DocumentReferenceBE reference in referenceList)
						{
							var relation = new DocumentsRelationsBE();

							// Unlike the dialog's print loop, this loop tolerates a missing origin
							// or destination identifier and leaves those relation fields at their
							// defaults.
							if (reference.OriginDocIdentifier != null)
							{
								relation.RelatedDocumentTypeId = reference.OriginDocIdentifier.TypeEntity.Id;
								relation.RelatedSerieId = reference.OriginDocIdentifier.Series;
								relation.RelatedNumber = reference.OriginDocIdentifier.Number;
								relation.RelatedKeyId = reference.OriginDocIdentifier.TypeEntity.KeyId;
								relation.RelatedCreationDate = reference.OriginDocIdentifier.CreationDate;
							}

							if (reference.DestinationDocIdentifier != null)
							{
								relation.DocumentTypeId = reference.DestinationDocIdentifier.TypeEntity.Id;
								relation.SerieId = reference.DestinationDocIdentifier.Series;
								relation.Number = reference.DestinationDocIdentifier.Number;
							}

							// Relations are de-duplicated by related type, series and number, the
							// same rule as in the print loop.
							if (!documentHeader.RelationDocumentsList.Exists(x => x.RelatedDocumentTypeId == relation.RelatedDocumentTypeId &&
																					x.RelatedSerieId == relation.RelatedSerieId &&
																					x.RelatedNumber == relation.RelatedNumber))
							{
								documentHeader.RelationDocumentsList.Add(relation);
							}
						}
					}
					else
					{
						// With no references, relations come from the older relations provider.
						documentHeader.RelationDocumentsList = new DocumentsRelationsProvider().GetAllForDocument(
							documentHeader.Number,
							documentHeader.SerieId,
							documentHeader.DocumentTypeId
						);
					}

					// The flag is raised for the whole print, on both paths.
					MainWindow.SEGVIA_FLAG = true;
					// Check if the print is by Jasper or Crystal (Default)
					if (currentDocumentTypeObject.PrintSystemType == 1)
					{
						try
						{
							ReportBE reportObject = new ReportBE();
							// The report is looked up by name "FCONTA,<KeyId>" among visible
							// reports for this terminal. When several match, the last one is used,
							// and none means no print.
							var filteredList = new RalnoRa.Data.Providers.ReportProvider().GetAll(IniFile.Terminal).Where(o => o.Name.Equals("FCONTA," + currentDocumentTypeObject.KeyId) && o.Visible);
							if (filteredList != null)
							{
								reportObject = filteredList.LastOrDefault();
							}
							if (reportObject != null)
							{
								SyvoVansUtil.Print(
									reportObject,
									documentHeader,
									new SalesDocumentProvider().GetAllDocumentBodyOf(
										documentHeader.DocumentTypeId,
										documentHeader.SerieId,
										documentHeader.Number,
										"DocumentsBodys"
									),
									currentDocumentTypeObject,
									documentSerieObj,
									false,
									null,
									false
								);
							}
						}
						catch (Exception ex)
						{
							Log.Write(ex);
						}
					}
					else
					{
						// Non-report path, using the active headers and bodies tables and the
						// current employee.
						SaleZoneAreaObjectBE saleZoneAreaObjectObject = SaleZoneAreaObjectBO.GetInstance().DbSelect(documentHeader.SaleZoneAreaObjectId);
						UserBE tmpUser = MainWindow.GetUserOnGlobalListEmployee(GlobalVars.GlobalEmployeeNumber);
						// The amount passed is Total plus Change, unlike the dialog loop, which
						// passes PaidAmount plus Change.
						XCPrintSystem.PrintFunctionFCONTA(IniFile.Terminal,
											documentHeader,
											null,
											documentHeader.Total + documentHeader.Change,
											documentHeader.Change,
											"DocumentsBodys",
											documentTitle,
											false,
											"DocumentsHeaders",
											documentSerieObj,
											currentDocumentTypeObject,
											saleZoneAreaObjectObject,
											tmpUser,
											GlobalVars.GlobalListEntity.Find(x => x.KeyId == documentHeader.EntityKeyId),
											null,
											null,
											false);

						// Voucher documents also print their voucher.
						if (documentHeader.InvoiceType.Equals("VCH"))
						{
							XCPrintSystem.PrintVoucher(new VoucherProvider().Get(documentHeader.DocumentTypeId, documentHeader.SerieId, documentHeader.Number), saleZoneAreaObjectObject, tmpUser);
						}
					}
					// Lowered after either print path, and again in the catch below.
					MainWindow.SEGVIA_FLAG = false;
				}
			}
			catch (Exception ex)
			{
				// Failures are logged and written to the console only; no message is shown.
				MainWindow.SEGVIA_FLAG = false;
				Log.Write(ex);
				Console.WriteLine(ex);
			}
		}

		/// <summary>
		/// Prints an offer copy of the given header with the title "OFFER". It zeroes the header's
		/// Total, TotalIncome and TotalTaxes, so the caller's object is changed.
		/// </summary>
		public static void PrintCouponOffer(DocumentHeaderBE documentHeader, UserBE user)
		{
			try
			{
				// A null header shows a message and prints nothing.
				if (documentHeader == null)
				{
					MessageDG.ShowExclamation(
						null,
						Constant.ApplicationName,
						Language.Translate(2043)
					);

					return;
				}

				string documentTitle = "OFFER";

				documentHeader.PaymentTypeEntity = new PaymentTypeProvider().Get(documentHeader.PaymentType);

				var currentDocumentTypeObject = new DocumentTypeProvider().Get(documentHeader.DocumentTypeId);

				if (currentDocumentTypeObject == null)
				{
					throw new Exception(Language.Translate(5014));
				}

				documentHeader.DocumentTypeDescriptionHolder = currentDocumentTypeObject.Description;
				documentHeader.DocumentKeyId = currentDocumentTypeObject.KeyId;
				documentHeader.InvoiceType = currentDocumentTypeObject.InvoiceType;
				XConfigDocumentsSeriesBE documentSerieObj = new DocumentSeriesProvider().Get(documentHeader.SerieId);

				DocumentReferenceProvider documentReferenceProvider = new DocumentReferenceProvider();
				// References are read with no relation-type filter, unlike the other two print
				// routines.
				List<DocumentReferenceBE> references = documentReferenceProvider.GetAllForDocument(documentHeader.Guid);

				if (references != null && references.Count > 0)
				{
					documentHeader.RelationDocumentsList = new List<DocumentsRelationsBE>();

					foreach (DocumentReferenceBE reference in references)
					{
						var relation = new DocumentsRelationsBE()
						{
							RelatedDocumentTypeId = reference.OriginDocIdentifier.TypeEntity.Id,
							RelatedSerieId = reference.OriginDocIdentifier.Series,
							RelatedNumber = reference.OriginDocIdentifier.Number,
							RelatedKeyId = reference.OriginDocIdentifier.TypeEntity.KeyId,
							RelatedCreationDate = reference.OriginDocIdentifier.CreationDate,

							DocumentTypeId = reference.DestinationDocIdentifier.TypeEntity.Id,
							SerieId = reference.DestinationDocIdentifier.Series,
							Number = reference.DestinationDocIdentifier.Number
						};

						if (!documentHeader.RelationDocumentsList.Exists(x => x.RelatedDocumentTypeId == relation.RelatedDocumentTypeId &&
																			  x.RelatedSerieId == relation.RelatedSerieId &&
																			  x.RelatedNumber == relation.RelatedNumber))
						{
							documentHeader.RelationDocumentsList.Add(relation);
						}
					}
				}
				else
				{
					documentHeader.RelationDocumentsList = new DocumentsRelationsProvider().GetAllForDocument(documentHeader.Number, documentHeader.SerieId, documentHeader.DocumentTypeId);
				}

				// The totals are zeroed before printing, so the non-report path passes just Change
				// as its amount: 0 plus 3.50 gives 3.50.
				documentHeader.Total = 0;
				documentHeader.TotalIncome = 0;
				documentHeader.TotalTaxes = 0;

				// The flag is raised for the print and lowered afterwards and in the catch.
				MainWindow.SEGVIA_FLAG = true;
				// Check if the print is by Jasper or Crystal (Default)
				if (currentDocumentTypeObject.PrintSystemType == 1)
				{
					// Uses the same report lookup rule as PrintLastTerminalInvoice: the last
					// visible "FCONTA,<KeyId>" report for this terminal.
					try
					{
						ReportBE reportObject = new ReportBE();
						var filteredList = new RalnoRa.Data.Providers.ReportProvider().GetAll(IniFile.Terminal).Where(o => o.Name.Equals("FCONTA," + currentDocumentTypeObject.KeyId) && o.Visible);
						if (filteredList != null)
						{
							reportObject = filteredList.LastOrDefault();
						}
						if (reportObject != null)
						{
							SyvoVansUtil.Print(
								reportObject,
								documentHeader,
								new SalesDocumentProvider().GetAllDocumentBodyOf(
									documentHeader.DocumentTypeId,
									documentHeader.SerieId,
									documentHeader.Number,
									"DocumentsBodys"
								),
								currentDocumentTypeObject,
								documentSerieObj,
								false,
								null,
								false
							);
						}
					}
					catch (Exception ex)
					{
						Log.Write(ex);
					}
				}
				else
				{
					// Prints with the user passed in rather than looking up the current employee.
					SaleZoneAreaObjectBE saleZoneAreaObjectObject = SaleZoneAreaObjectBO.GetInstance().DbSelect(documentHeader.SaleZoneAreaObjectId);
					XCPrintSystem.PrintFunctionFCONTA(IniFile.Terminal,
										documentHeader,
										null,
										documentHeader.Total + documentHeader.Change,
										documentHeader.Change,
										"DocumentsBodys",
										documentTitle,
										false,
										"DocumentsHeaders",
										documentSerieObj,
										currentDocumentTypeObject,
										saleZoneAreaObjectObject,
										user,
										GlobalVars.GlobalListEntity.Find(x => x.KeyId == documentHeader.EntityKeyId),
										null,
										null,
										false);

					// Voucher documents also print their voucher.
					if (documentHeader.InvoiceType.Equals("VCH"))
					{
						XCPrintSystem.PrintVoucher(new VoucherProvider().Get(documentHeader.DocumentTypeId, documentHeader.SerieId, documentHeader.Number), saleZoneAreaObjectObject, user);
					}
				}
				MainWindow.SEGVIA_FLAG = false;
			}
			catch (Exception ex)
			{
				// Errors are logged and written to the console, and the print flag is lowered.
				MainWindow.SEGVIA_FLAG = false;
				Log.Write(ex);
				Console.WriteLine(ex);
			}
		}
	}
}
