/*
 * Presents a modal, borderless dialog listing documents whose type is flagged as global, filtered
 * by a start and an end date picked in two calendars, so the user can tick some of them and
 * confirm. LoadGlobalDocuments runs the query and maps each row into a RefereceDocumentStruct, and
 * the list view shows those objects and writes each tick back into their Signed property. Changing
 * either calendar reloads the list for the new range. On OK the ticked items are kept in the list
 * exposed by ReferenceDocumentList and the dialog responds Accept, while Cancel or closing the
 * window responds Cancel.
 */
namespace XRest;

using Gtk;
using Label = Gtk.Label;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

public class DocumentReferenceUI : Dialog
{
	/// <summary>
	/// Initial rows handed to the list view when it is built; set from the caller in one
	/// constructor and from the first query in the other.
	/// </summary>
	private List<RefereceDocumentStruct> ReferenceDocumentStructList;
	/// <summary>
	/// Read after the dialog returns Accept to get the ticked documents; before that it holds
	/// whatever the last date change loaded, or null if no date has changed yet.
	/// </summary>
	public List<RefereceDocumentStruct> ReferenceDocumentList
	{
		get
		{
			return _referenceDocumentList;
		}
	}
	XDctrListView<RefereceDocumentStruct> dataGridList;

	List<RefereceDocumentStruct> _referenceDocumentList;
	XDctrButtonWT cancelBt = null;
	XDctrButtonWT okBt = null;

	XDctrDateCalendarWT iniCalendar;
	XDctrDateCalendarWT finCalendar;

	/// <summary>
	/// Builds the controls first because the query reads both calendars, which MyBuild sets to the
	/// session date; the result then replaces the rows in the list view. When the query returns no
	/// rows the dialog is destroyed before the constructor returns.
	/// </summary>
	public DocumentReferenceUI(Gtk.Window parent)
	{
		Decorated = false;
		WindowPosition = WindowPosition.CenterAlways;
		Modal = true;
		TransientFor = parent;
		TypeHint = Gdk.WindowTypeHint.Dialog;
		MyBuild();
		ReferenceDocumentStructList = LoadGlobalDocuments(iniCalendar.Value, finCalendar.Value);
		dataGridList.ModifyList(ReferenceDocumentStructList);
		if (ReferenceDocumentStructList == null || ReferenceDocumentStructList.Count == 0)
		{
			Destroy();
		}
	}

	/// <summary>
	/// Shows a list prepared by the caller instead of querying; the database is read only once a
	/// calendar date changes, and the calendars still start at the session date whatever the
	/// supplied rows contain.
	/// </summary>
	public DocumentReferenceUI(Gtk.Window parent, List<RefereceDocumentStruct> referenceGlobalDocuments)
	{
		Decorated = false;
		WindowPosition = WindowPosition.CenterAlways;
		Modal = true;
		TransientFor = parent;
		TypeHint = Gdk.WindowTypeHint.Dialog;
		ReferenceDocumentStructList = referenceGlobalDocuments;
		MyBuild();
	}

	/// <summary>
	/// Lays out, top to bottom, the title, the two calendars, the document list and the Cancel and
	/// OK row, sized through ViewUtils from a 680 by 600 base.
	/// </summary>
	private void MyBuild()
	{
		WidthRequest = ViewUtils.scale(680);
		HeightRequest = ViewUtils.scaleHeight(600);

		Fixed fixed1 = new Fixed();
		SkinUtilsUI.Background.SetFixedBackgroundColor(fixed1, ViewUtils.scale(680), ViewUtils.scaleHeight(600));

		VBox vbox2 = new VBox();
		vbox2.BorderWidth = (uint)ViewUtils.scaleHeight(15);

		vbox2.WidthRequest = ViewUtils.scale(680);
		vbox2.HeightRequest = ViewUtils.scaleHeight(600);

		Label labelTopic = new Label(Language.Translate(14230));
		labelTopic.WidthRequest = ViewUtils.scale(495);
		labelTopic.Xalign = 0.5f;
		SkinUtilsUI.Font.SetLabelFont(labelTopic, false, SkinUtilsUI.Font.FontSize.H1);

		HBox hbox1 = new HBox();
		hbox1.PackStart(labelTopic, false, false, 5);

		vbox2.PackStart(hbox1, false, false, 5);

		HBox hbox2 = new HBox();
		iniCalendar = new XDctrDateCalendarWT();
		iniCalendar.HeightRequest = ViewUtils.scaleHeight(45);
		DateTime sessionDate = Function.GetSessionDateTime();
		iniCalendar.Value = sessionDate;
		// Each calendar reloads using both current values, so moving either end of the range
		// refreshes the list; the rows go into _referenceDocumentList as well as into the view.
		iniCalendar.DateChanged += (date) =>
		{
			_referenceDocumentList = LoadGlobalDocuments(iniCalendar.Value, finCalendar.Value);
			dataGridList.ModifyList(_referenceDocumentList);
		};

		finCalendar = new XDctrDateCalendarWT();
		finCalendar.Value = sessionDate;
		finCalendar.HeightRequest = ViewUtils.scaleHeight(45);
		finCalendar.DateChanged += (date) =>
		{
			_referenceDocumentList = LoadGlobalDocuments(iniCalendar.Value, finCalendar.Value);
			dataGridList.ModifyList(_referenceDocumentList);
		};

		hbox2.PackStart(iniCalendar, false, false, 5);
		hbox2.PackStart(finCalendar, false, false, 5);

		vbox2.PackStart(hbox2, false, false, 5);

		// Each entry reads header, bound property and alignment, separated by commas; the first
		// column has a blank header and binds the Signed tick box.
		string[] columnList = new string[]
		{
				"                      ,Signed,left",
				Language.Translate(10412) + ",DocumentIdentifier,left",
				Language.Translate(12323) + ",DocumentDescription,left",
				Language.Translate(13016) + ",CreationDateHolder,left",
				Language.Translate(14217) + ",UnloadPlaceDateHolder",
				Language.Translate(14154) + ",CarrierDescription,left"
		};

		dataGridList = new XDctrListView<RefereceDocumentStruct>(ReferenceDocumentStructList, columnList);
		// Only the first entry is true, which makes the Signed tick the one editable cell.
		dataGridList.EditableColumns = new bool[] { true, false, false, false, false, false, false };
		dataGridList.Sortable = true;
		dataGridList.FontSize = ViewUtils.scaleHeight(14);
		dataGridList.ShowLineColor = true;
		dataGridList.GrideLines = TreeViewGridLines.None;
		dataGridList.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);

		HBox hbox3 = new HBox();

		cancelBt = new XDctrButtonWT(ButtonType.Cancel);
		cancelBt.HeightRequest = 45;
		cancelBt.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(HandlerCancelBtClicked);

		okBt = new XDctrButtonWT(ButtonType.Ok);
		okBt.HeightRequest = 45;
		okBt.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(HandlerOkBtClicked);
		DeleteEvent += new Gtk.DeleteEventHandler(HandleDeleteEvent);

		hbox3.PackEnd(okBt, false, false, 5);
		hbox3.PackEnd(cancelBt, false, false, 5);

		vbox2.PackStart(dataGridList, true, true, 5);
		vbox2.PackStart(hbox3, false, false, 5);

		fixed1.Put(vbox2, 0, 0);

		// The content goes into the dialog's own VBox, the content area of a Gtk.Dialog.
		VBox.Add(fixed1);
		ShowAll();
	}

	/// <summary>
	/// Returns documents of global types created between iniDate and finDate inclusive, plus those
	/// whose load or unload place date is on or after iniDate. Dates are compared by day through
	/// date(), so the time of day is ignored. Any exception is logged and yields an empty list, and
	/// a null table also yields an empty list, so the result is never null.
	/// </summary>
	public static List<RefereceDocumentStruct> LoadGlobalDocuments(DateTime iniDate, DateTime finDate)
	{
		List<RefereceDocumentStruct> list = new List<RefereceDocumentStruct>();
		try
		{
			string sql = @"SELECT xconfigdocumentstypes.KeyId AS KeyId,
						       xconfigdocumentstypes.Description AS DocumentDescription,
						       documentsheaders.CreationDate AS CreationDate,
						       documentsheaders.DocumentTypeId AS DocumentTypeId,
						       documentsheaders.SerieId AS SerieId,
						       documentsheaders.Number AS Number,
						       documentsheaders.CarrierDescription AS CarrierDescription,
						       documentsheaders.Obs AS Obs,
							   documentsheaders.UnloadPlaceDate as UnloadPlaceDate
						  FROM documentsheaders
						       LEFT JOIN xconfigdocumentstypes
						              ON xconfigdocumentstypes.Id = documentsheaders.DocumentTypeId
						 WHERE ( date( documentsheaders.CreationDate ) >= date( '<<INIDATE>>' )  
						           AND
						           date( documentsheaders.CreationDate ) <= date( '<<FINDATE>>' )  
						           AND
						       xconfigdocumentstypes.GlobalDocument = 1 )  
						       OR
						       ( ( date( documentsheaders.LoadPlaceDate ) >= date( '<<INIDATE>>' )  
						               OR
						           date( documentsheaders.UnloadPlaceDate ) >= date( '<<INIDATE>>' )  )  
						           AND
						       xconfigdocumentstypes.GlobalDocument = 1 );";
			// Both placeholders receive the date as yyyy-MM-dd, which drops the time part before
			// the query compares days.
			sql = sql.Replace("<<INIDATE>>", iniDate.ToString("yyyy-MM-dd"));
			sql = sql.Replace("<<FINDATE>>", finDate.ToString("yyyy-MM-dd"));

			DataTable results = RalnoRa.Data.Db.CurrentDatabase.GetDataTable(sql);

			if (results != null)
			{
				RefereceDocumentStruct rds;
				for (int i = 0; i < results.Rows.Count; i++)
				{
					// Columns that are NULL leave the property at its default: 0 for the numbers,
					// null for the strings and the minimum DateTime for the dates.
					rds = new RefereceDocumentStruct();
					if (!results.Rows[i].IsNull("DocumentDescription"))
					{
						rds.DocumentDescription = results.Rows[i]["DocumentDescription"].ToString();
					}
					if (!results.Rows[i].IsNull("CreationDate"))
					{
						rds.CreationDate = Convert.ToDateTime(results.Rows[i]["CreationDate"].ToString());
					}
					if (!results.Rows[i].IsNull("DocumentTypeId"))
					{
						rds.DocumentTypeId = Convert.ToInt32(results.Rows[i]["DocumentTypeId"].ToString());
					}
					if (!results.Rows[i].IsNull("SerieId"))
					{
						rds.SerieId = Convert.ToInt32(results.Rows[i]["SerieId"].ToString());
					}
					if (!results.Rows[i].IsNull("Number"))
					{
						rds.Number = Convert.ToInt32(results.Rows[i]["Number"].ToString());
					}
					if (!results.Rows[i].IsNull("CarrierDescription"))
					{
						rds.CarrierDescription = results.Rows[i]["CarrierDescription"].ToString();
					}
					if (!results.Rows[i].IsNull("Obs"))
					{
						rds.Obs = results.Rows[i]["Obs"].ToString();
					}
					// SerieId and Number are read above, so the identifier can combine them: KeyId
					// FT, serie 2 and number 15 give FT 2/15. A row without KeyId keeps
					// DocumentIdentifier null.
					if (!results.Rows[i].IsNull("KeyId"))
					{
						rds.KeyId = results.Rows[i]["KeyId"].ToString();
						rds.DocumentIdentifier = results.Rows[i]["KeyId"].ToString() + " " + rds.SerieId.ToString() + "/" + rds.Number.ToString();
					}
					if (!results.Rows[i].IsNull("UnloadPlaceDate"))
					{
						rds.UnloadPlaceDate = Convert.ToDateTime(results.Rows[i]["UnloadPlaceDate"].ToString());
					}
					list.Add(rds);
				}
			}
			return list;
		}
		catch (Exception ex)
		{
			Log.Write(ex);
			return new List<RefereceDocumentStruct>();
		}
	}

	/// <summary>
	/// Closes with a Cancel response; the window close and the Cancel button both end here, the
	/// button passing null arguments, which this method does not read.
	/// </summary>
	protected void HandleDeleteEvent(object o, DeleteEventArgs args)
	{
		Respond(ResponseType.Cancel);
		Destroy();
		Dispose();
	}

	protected void HandlerCancelBtClicked(XDctrButtonWT button)
	{
		HandleDeleteEvent(null, null);
	}

	/// <summary>
	/// Keeps only the ticked rows from the view's current objects. With none ticked it shows a
	/// message and leaves the dialog open; otherwise the caller gets Accept and can read the
	/// selection through ReferenceDocumentList.
	/// </summary>
	protected void HandlerOkBtClicked(XDctrButtonWT button)
	{
		_referenceDocumentList = dataGridList.ObjectList.Where(d => d.Signed).ToList();

		if (_referenceDocumentList.Count <= 0)
		{
			MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(14231));
			return;
		}

		this.Respond(ResponseType.Accept);
		this.Destroy();
	}
	/// <summary>
	/// One row of the list; Signed holds the user's tick and the other properties come from the
	/// query.
	/// </summary>
	public class RefereceDocumentStruct
	{
		public bool Signed { get; set; }
		public string DocumentIdentifier { get; set; }
		public string DocumentDescription { get; set; }
		public DateTime CreationDate { get; set; }
		/// <summary>
		/// Text form of the date for its grid column, which binds this property rather than the
		/// DateTime; UnloadPlaceDateHolder below works the same way.
		/// </summary>
		public string CreationDateHolder { get { return CreationDate.ToString("yyyy-MM-dd"); } }
		public DateTime UnloadPlaceDate { get; set; }
		public string UnloadPlaceDateHolder { get { return UnloadPlaceDate.ToString("yyyy-MM-dd"); } }
		public string CarrierDescription { get; set; }
		public int DocumentTypeId { get; set; }
		public int SerieId { get; set; }
		public int Number { get; set; }
		public string KeyId { get; set; }
		public string Obs { get; set; }
	}
}
