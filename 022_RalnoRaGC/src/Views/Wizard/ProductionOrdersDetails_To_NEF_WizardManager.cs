/*
 * Builds purchase documents from production order detail lines through a six-step wizard, then
 * saves, logs and prints them. The constructor merges the lines into one entry per item and
 * attribute, and the chooser and summary steps narrow that set to checked items per supplier.
 * Confirming the summary groups the items by supplier and queues one background worker per
 * supplier that generates and then saves that supplier's document. All generation and saving goes
 * through the single SalesManager of _docPresenter, so each document must be saved right after it
 * is generated, before the next one starts. Printing runs last, from the print options step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Printing;
using RalnoRa.GC.Reports;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Views.Wizard;

public class ProductionOrdersDetails_To_NEF_WizardManager : WizardManager
{
	/// <summary>
	/// The log name gets the current time with slashes, colons and spaces turned into dashes, so
	/// the name carries no separators or colons.
	/// </summary>
	private TasksProcessLog _log = new TasksProcessLog("generateNEFforPO-" + DateTime.Now.ToString().Replace("/", "-").Replace(":", "-").Replace(" ", "-"));

	private XConfigDocumentsSeriesBE _documentSerie;

	private XConfigDocumentsTypesBE _documentType;

	/// <summary>
	/// Built on a cloned database, and its one SalesManager is reused for every supplier document.
	/// </summary>
	private Core.Presenter.SalesDocumentPresenter _docPresenter = new Core.Presenter.SalesDocumentPresenter(Db.CurrentDatabase.Clone(), RalnoRa.Entities.EDocumentType.NormalDocument, new DocumentNature());

	/// <summary>
	/// Keyed by ItemExtraInfo.GetId, so detail lines with the same item and attribute share one
	/// entry.
	/// </summary>
	private Dictionary<string, ItemExtraInfo> _itemsExtraInfo = new Dictionary<string, ItemExtraInfo>();

	/// <summary>
	/// Maps a supplier key id to the items ordered from it, and is filled when the summary is
	/// confirmed.
	/// </summary>
	private Dictionary<string, SupplierItems> _dic = new Dictionary<string, SupplierItems>();

	/// <summary>
	/// A snapshot of _dic values with one entry per supplier document, read by the workers, the log
	/// summary and printing.
	/// </summary>
	private List<SupplierItems> _documents = new List<SupplierItems>();

	private SendMailHelper _smh;

	private Button _printButton;

	private Button _sendCustomMailButton;

	private GroupBox _htmlLayoutsPanel;

	private ComboBoxEdit _htmlLayoutsCombo;

	private Layout _selectedHtmlLayout;

	private Layout _modifiedHtmlLayout;

	private Core.Presenter.LayoutPresenter _layoutPresenter = new Core.Presenter.LayoutPresenter();

	public ProductionOrdersDetails_To_NEF_WizardManager(List<ProductionOrderDetailData> lines)
	{
		// Must run first, because the chooser object below receives _itemsExtraInfo.
		GetExtraInfo(lines);
		// The keys drive the switches in the slide handlers, and each object added below takes the
		// bar item at the same index.
		base.BarItems.Add(new WizardBarItem("settings_chooser", Language.Translate(41593), Language.Translate(41594)));
		base.BarItems.Add(new WizardBarItem("details_chooser", Language.Translate(41595), Language.Translate(41596)));
		base.BarItems.Add(new WizardBarItem("summary_confirm", Language.Translate(41597), Language.Translate(41598)));
		base.BarItems.Add(new WizardBarItem("process_viewer", Language.Translate(41599), Language.Translate(41600)));
		base.BarItems.Add(new WizardBarItem("log_viewer", Language.Translate(41601), Language.Translate(41602)));
		base.BarItems.Add(new WizardBarItem("print_options", Language.Translate(41603), Language.Translate(41604)));
		base.ObjectsList.Add(new ProductionOrdersDetailsToNEFsettingsWizardObject(base.BarItems[0])
		{
			DocumentSeries = _docPresenter.GetDocumentsSeriesListForNew(),
			DocumentTypes = _docPresenter.GetDocumentsTypesList("NEF")
		});
		base.ObjectsList.Add(new DetailsBySupplierChooserWizardObject(base.BarItems[1], _itemsExtraInfo));
		base.ObjectsList.Add(new DetailsBySupplierSummaryWizardObject(base.BarItems[2]));
		base.ObjectsList.Add(new TasksProcessWizardObject(base.BarItems[3]));
		base.ObjectsList.Add(new TasksProcessLogWizardObject(base.BarItems[4], _log, Language.Translate(41605)));
		base.ObjectsList.Add(new PrintingOptionsWizardObject(base.BarItems[5])
		{
			Args = new PrintLayoutOptsRequestEventArgs(RalnoRa.GC.Core.Utils.Extensions.GetLayoutPath(typeof(PurchaseDocument)))
			{
				Controls = new PrintLayoutControls
				{
					ShowJobHeader = false,
					EnableAddButton = false,
					EnableCloseItemButton = false,
					HideAddButton = true,
					HideCloseItemButton = true
				}
			}
		});
		ShowDialog(Language.Translate(41606), 720, 400, true, true, true);
	}

	/// <summary>
	/// Two lines for item A1 with attribute RED and quantities 3 and 5 give one entry with
	/// TotalQuantity 8 and two references. Stock values come from the first line only. Destination
	/// guids stay empty until GenerateNEF.
	/// </summary>
	private void GetExtraInfo(List<ProductionOrderDetailData> lines)
	{
		foreach (ProductionOrderDetailData l in lines)
		{
			string id = ItemExtraInfo.GetId(l.ItemKeyId, l.AttributeCode);
			if (_itemsExtraInfo.ContainsKey(id))
			{
				// The += goes through the TotalQuantity setter, so the shortfalls are recomputed
				// against the stock values already stored.
				_itemsExtraInfo[id].TotalQuantity += l.TotalDetailQuantity;
				_itemsExtraInfo[id].References.Add(new DocumentReferenceBE(l.ProductionOrderGuid, l.Guid, l.TotalDetailQuantity, Guid.Empty, Guid.Empty, DocumentRelationType.RelatedDocument));
			}
			else
			{
				// TotalQuantity is the last member set in the initializer, so its setter computes
				// the shortfalls after the three stock inputs are in place.
				_itemsExtraInfo.Add(id, new ItemExtraInfo
				{
					KeyId = l.ItemKeyId,
					Description = l.ItemDescription,
					AttributeCode = l.AttributeCode,
					References = new List<DocumentReferenceBE>
					{
						new DocumentReferenceBE(l.ProductionOrderGuid, l.Guid, l.TotalDetailQuantity, Guid.Empty, Guid.Empty, DocumentRelationType.RelatedDocument)
					},
					MaterialsWarehouseId = l.MaterialsWarehouseId,
					StockQuantity = l.ActualStock,
					StockMinimumQuantity = l.MinimumStock,
					RestockQuantity = l.RestockStock,
					TotalQuantity = l.TotalDetailQuantity
				});
			}
		}
	}

	/// <summary>
	/// Only the chooser and summary steps use the base back behaviour. From print options the
	/// wizard goes back only when the target is the log step, and every other step ignores back.
	/// </summary>
	public override void BarItemRequestPreviousSlide(int index)
	{
		switch (base.Slide.KeyId)
		{
		case "details_chooser":
		case "summary_confirm":
			break;
		case "print_options":
			if (base.ObjectsList != null && base.ObjectsList.Count >= index && base.ObjectsList[index] is TasksProcessLogWizardObject)
			{
				PreviousSlide(index, back: false, completed: true, validate: true);
			}
			return;
		default:
			return;
		}
		base.BarItemRequestPreviousSlide(index);
	}

	public override void BarItemRequestNextSlide(int index)
	{
		switch (base.Slide.KeyId)
		{
		case "settings_chooser":
			// Passes the quantity mode on to the chooser and keeps the series and type that
			// GenerateNEF needs.
			if (base.Slide.Result != null && base.Slide.Result is ProductionOrdersDetailsToNEFsettingsWizardObject && base.ObjectsList != null && base.ObjectsList.Count >= index && base.ObjectsList[index] is DetailsBySupplierChooserWizardObject)
			{
				ProductionOrdersDetailsToNEFsettingsWizardObject productionOrdersDetailsToNEFsettingsWizardObject = (ProductionOrdersDetailsToNEFsettingsWizardObject)base.Slide.Result;
				((DetailsBySupplierChooserWizardObject)base.ObjectsList[index]).QuantityCalc = productionOrdersDetailsToNEFsettingsWizardObject.QuantityCalc;
				_documentSerie = productionOrdersDetailsToNEFsettingsWizardObject.DocumentSerie;
				_documentType = productionOrdersDetailsToNEFsettingsWizardObject.DocumentType;
			}
			break;
		case "details_chooser":
			if (base.Slide.Result != null && base.Slide.Result is List<DetailsBySupplierChooserWizardSlide.CheckableItemSupplier> && base.ObjectsList != null && base.ObjectsList.Count >= index && base.ObjectsList[index] is DetailsBySupplierSummaryWizardObject)
			{
				((DetailsBySupplierSummaryWizardObject)base.ObjectsList[index]).Lines = ((IEnumerable<DetailsBySupplierChooserWizardSlide.CheckableItemSupplier>)base.Slide.Result).Where((DetailsBySupplierChooserWizardSlide.CheckableItemSupplier x) => x.IsChecked).ToList();
			}
			break;
		case "summary_confirm":
			if (base.Slide.Result != null && base.Slide.Result is List<DetailsBySupplierChooserWizardSlide.CheckableItemSupplier> && base.ObjectsList != null && base.ObjectsList.Count >= index && base.ObjectsList[index] is TasksProcessWizardObject)
			{
				TasksProcessWizardObject tasksProcessWizardObject = (TasksProcessWizardObject)base.ObjectsList[index];
				foreach (DetailsBySupplierChooserWizardSlide.CheckableItemSupplier item in (List<DetailsBySupplierChooserWizardSlide.CheckableItemSupplier>)base.Slide.Result)
				{
					// The chosen quantity is written onto the shared ItemExtraInfo entry, and that
					// same instance is then added to the supplier's group.
					_itemsExtraInfo[item.ItemId].Quantity = item.Quantity;
					if (_dic.ContainsKey(item.Supplier.KeyId))
					{
						_dic[item.Supplier.KeyId].Items.Add(_itemsExtraInfo[item.ItemId]);
					}
					else
					{
						_dic.Add(item.Supplier.KeyId, new SupplierItems
						{
							SupplierKeyId = item.Supplier.KeyId,
							Items = new List<ItemExtraInfo> { _itemsExtraInfo[item.ItemId] }
						});
					}
				}
				_documents = _dic.Values.ToList();
				// Each worker generates and then saves one supplier's document. Only the last
				// worker is hooked to ProcessFinished, so the completion summary is written once,
				// while every worker reports cancellation.
				for (int num = 0; num <= _documents.Count - 1; num++)
				{
					BackgroundActionsWorker backgroundActionsWorker = new BackgroundActionsWorker();
					backgroundActionsWorker.AddAction(GenerateNEF, _documents[num], Language.Translate(41607));
					backgroundActionsWorker.AddAction(SaveNEF, _documents[num], Language.Translate(41608));
					backgroundActionsWorker.WorkCanceled += ProcessCanceled;
					if (num == _documents.Count - 1)
					{
						backgroundActionsWorker.WorkCompleted += ProcessFinished;
					}
					tasksProcessWizardObject.Workers.Add(new KeyValuePair<string, BackgroundActionsWorker>(Language.Translate(41609), backgroundActionsWorker));
				}
				// Returns without calling the base, because NextSlide already moves the wizard.
				NextSlide(index, back: false, async: false, validate: false);
			}
			return;
		case "process_viewer":
			if (base.ObjectsList != null && base.ObjectsList.Count >= index && base.ObjectsList[index] is TasksProcessLogWizardObject)
			{
				// The second argument is true only when at least one supplier got a generated
				// document.
				NextSlide(index, _documents.Count((SupplierItems x) => x.Document != null) > 0, async: true, validate: false);
			}
			return;
		case "log_viewer":
			if (base.ObjectsList != null && base.ObjectsList.Count >= index && base.ObjectsList[index] is PrintingOptionsWizardObject)
			{
				PrintingOptionsWizardObject printingOptionsWizardObject = (PrintingOptionsWizardObject)base.ObjectsList[index];
				// The default options are created only on the first pass, so later visits keep the
				// user's choices. A single print-to-printer option is added only when some
				// document exists.
				if (printingOptionsWizardObject.Args.PrintLayoutOpts == null)
				{
					printingOptionsWizardObject.Args.PrintLayoutOpts = new List<PrintLayoutOpt>();
					if (_documents.Count((SupplierItems x) => x.Document != null) > 0)
					{
						printingOptionsWizardObject.Args.PrintLayoutOpts.Add(new PrintLayoutOpt(1, null, null, printToPrinter: true, printToPdf: false, savePrinterSettingChanges: false));
					}
				}
			}
			break;
		default:
			return;
		}
		base.BarItemRequestNextSlide(index);
	}

	public override void SlideLoaded()
	{
		switch (base.Slide.KeyId)
		{
		case "details_chooser":
			if (base.Slide is DetailsBySupplierChooserWizardSlide detailsBySupplierChooserWizardSlide)
			{
				// The chooser's error panel, when it has one, is shown in the wizard's extra
				// panel.
				System.Windows.FrameworkElement errorPanel = detailsBySupplierChooserWizardSlide.ErrorPanel;
				if (errorPanel != null)
				{
					ExtraPanel.Children.Add(errorPanel);
				}
			}
			break;
		case "print_options":
		{
			if (base.Slide == null || !(base.Slide is PrintingOptionsWizardSlide))
			{
				break;
			}
			// The button and its Click handler are created once, and the same button is added
			// again on each load.
			if (_printButton == null)
			{
				_printButton = new Button
				{
					Content = Language.Translate(41610),
					Width = 110.0
				};
				_printButton.Click += PrintDocuments;
			}
			ExtraPanel.Children.Add(_printButton);
			break;
		}
		}
	}

	public override bool OnClose(bool cancelButton = false)
	{
		// Closing is always allowed.
		return true;
	}

	/// <summary>
	/// Runs in a worker. It initialises the shared manager with the chosen type and series,
	/// requires a PurchaseDocument, sets the supplier from the global entity list and adds one
	/// detail per item. Any failed step breaks out and leaves document.Document null, which makes
	/// SaveNEF skip it. A failure logs the exception message, or an empty string when no exception
	/// was thrown.
	/// </summary>
	private void GenerateNEF(SupplierItems document)
	{
		bool flag = true;
		string text = "";
		try
		{
			SalesDocumentManager salesManager = _docPresenter.SalesManager;
			salesManager.Init(_documentType.Id, _documentSerie.Id);
			if (!(salesManager.CurrentDocument is PurchaseDocument))
			{
				flag = false;
			}
			else
			{
				Entity entity = GlobalVars.GlobalListEntity.FirstOrDefault((Entity x) => x.KeyId == document.SupplierKeyId);
				if (entity == null || !salesManager.SetEntity(entity, false))
				{
					flag = false;
				}
				else
				{
					// The supplier's contact email is copied even if a later item fails.
					document.SupplierContactEmail = entity.ContactEmail;
					SalesDocumentDetailManager detailManager = salesManager.DetailManager;
					foreach (ItemExtraInfo item in document.Items)
					{
						// Each item starts a fresh detail before its item and quantity are set.
						detailManager.Init(true, true);
						if (!detailManager.SetItem(GlobalVars.GlobalListItemBE.FirstOrDefault((ItemBE x) => x.KeyId == item.KeyId), true, true, false, false, true, item.AttributeCode, true))
						{
							flag = false;
							break;
						}
						if (!detailManager.SetQuantity(item.Quantity, true, true))
						{
							flag = false;
							break;
						}
						foreach (DocumentReferenceBE reference in item.References)
						{
							// Each reference taken from a production order line now points at the
							// new document and detail, and is attached to both of them.
							reference.DestinationDocumentGuid = salesManager.CurrentDocument.Guid;
							reference.DestinationBodyGuid = detailManager.CurrentDetail.Guid;
							detailManager.CurrentDetail.DetailReferences.Add(reference);
							salesManager.CurrentDocument.DocumentReferences.Add(reference);
						}
					}
					if (flag)
					{
						document.Document = (PurchaseDocument)salesManager.CurrentDocument;
					}
				}
			}
		}
		catch (Exception ex)
		{
			flag = false;
			text = ex.Message;
		}
		if (flag)
		{
			// On success the log lists the ids of the supplier's items.
			_log.Add(new TasksProcessLogLine(Language.Translate(41611), Language.Translate(41612), Language.Translate(41613), document.SupplierKeyId, string.Join(", ", document.Items.Select((ItemExtraInfo x) => x.Id))));
		}
		else
		{
			_log.Add(new TasksProcessLogLine(Language.Translate(41611), Language.Translate(41612), Language.Translate(41614), document.SupplierKeyId, text));
		}
	}

	private void SaveNEF(SupplierItems document)
	{
		SalesDocumentManager salesManager = _docPresenter.SalesManager;
		// Saves only when this supplier's document is still the manager's current one. A failed
		// GenerateNEF leaves Document null, so nothing stale gets saved.
		if (document.Document != salesManager.CurrentDocument)
		{
			return;
		}
		bool flag = true;
		string text = "";
		try
		{
			// Totals are calculated before validation, and Save is reached only when Validate
			// passes.
			salesManager.Calculate();
			if (!salesManager.Validate() || !salesManager.Save())
			{
				flag = false;
			}
		}
		catch (Exception ex)
		{
			flag = false;
			text = ex.Message;
		}
		if (flag)
		{
			_log.Add(new TasksProcessLogLine(Language.Translate(41611), Language.Translate(41615), Language.Translate(41613), document.SupplierKeyId, document.Document.DocumentIdentifier));
		}
		else
		{
			// The failure line carries no supplier key.
			_log.Add(new TasksProcessLogLine(Language.Translate(41611), Language.Translate(41615), Language.Translate(41614), "", text));
		}
	}

	private void ProcessFinished(object sender, EventArgs e)
	{
		WriteLogResume("\n" + Language.Translate(41616));
	}

	private void ProcessCanceled(object sender, EventArgs e)
	{
		WriteLogResume("\n" + Language.Translate(41617));
	}

	/// <summary>
	/// Adds the log file path, the count of successful saves, the count of failed lines and the
	/// count of lines whose operation matches translation 44196 against the number of supplier
	/// documents, then writes the summary.
	/// </summary>
	private void WriteLogResume(string str)
	{
		_log.LogResume.Add(Language.Translate(41618) + "\t" + _log.LogFile);
		_log.LogResume.Add("\n" + Language.Translate(41619) + "\n\t");
		_log.LogResume.Add(Language.Translate(41620) + "\t" + _log.LogDetailed.Count((TasksProcessLogLine x) => x.Operation == Language.Translate(41615) && x.Status == Language.Translate(41613)));
		_log.LogResume.Add(Language.Translate(41620) + "\t" + _log.LogDetailed.Count((TasksProcessLogLine x) => x.Status == Language.Translate(41614)));
		_log.LogResume.Add("\n" + Language.Translate(41621, _log.LogDetailed.Count((TasksProcessLogLine x) => x.Operation == Language.Translate(44196)).ToString(), _documents.Count.ToString()));
		_log.LogResume.Add(str);
		_log.WriteResume();
	}

	private void PrintDocuments(object sender, EventArgs e)
	{
		// Runs only when the print slide's result is an option collection holding exactly one
		// option.
		if (base.Slide == null || !(base.Slide is PrintingOptionsWizardSlide) || ((PrintingOptionsWizardSlide)base.Slide).Result == null || !(((PrintingOptionsWizardSlide)base.Slide).Result is System.Collections.ObjectModel.ObservableCollection<PrintLayoutOpt>))
		{
			return;
		}
		System.Collections.ObjectModel.ObservableCollection<PrintLayoutOpt> observableCollection = (System.Collections.ObjectModel.ObservableCollection<PrintLayoutOpt>)((PrintingOptionsWizardSlide)base.Slide).Result;
		if (observableCollection == null || observableCollection.Count != 1)
		{
			return;
		}
		BackgroundActionsWorker backgroundActionsWorker = new BackgroundActionsWorker();
		// One background action per supplier document, all sharing that single option.
		foreach (PurchaseDocument document in _documents.Select((SupplierItems x) => x.Document))
		{
			backgroundActionsWorker.AddAction(PrintDocument, new KeyValuePair<PrintLayoutOpt, PurchaseDocument>(observableCollection[0], document), "");
		}
		backgroundActionsWorker.Run();
	}

	/// <summary>
	/// Loads the layout content when it is missing and stores the layout back on the shared option,
	/// so later actions reuse it. It then prints, exports or mails as the option asks. Exceptions
	/// go to Log.Write and are not rethrown.
	/// </summary>
	private void PrintDocument(KeyValuePair<PrintLayoutOpt, PurchaseDocument> info)
	{
		try
		{
			PrintLayoutOpt key = info.Key;
			Document value = info.Value;
			PrintingSetting opts = key.ToSettings(false, true, true);
			Layout layout = key.Layout;
			if (layout.Content == null)
			{
				_layoutPresenter.FillContent(ref layout);
			}
			key.Layout = layout;
			if (key.PrintToPrinter)
			{
				PrintEngine.Print(value, key.Layout, opts);
			}
			if (key.PrintToPdf || key.SendToMail)
			{
				RalnoRa.GC.Core.Utils.Extensions.EmailOrExportDocument(value, key, null, null, null, null, buildHtml: true, modifyHtml: false, alsoPrintPdf: false, null);
			}
		}
		catch (Exception ex)
		{
			Log.Write(ex);
		}
	}

	/// <summary>
	/// The stock setters only store their inputs, and the getters return shortfalls that
	/// SetTotalQuantity computes. Setting stock after TotalQuantity therefore leaves the shortfalls
	/// stale.
	/// </summary>
	public class ItemExtraInfo
	{
		private decimal _totalQuantity;

		private decimal _actualStock;

		private decimal _stockQuantityMissing;

		private decimal _minimumStock;

		private decimal _stockMinimumQuantityMissing;

		private decimal _restockStock;

		private decimal _restockQuantityMissing;

		public string Id => GetId(KeyId, AttributeCode);

		public string KeyId { get; set; }

		public string Description { get; set; }

		public string AttributeCode { get; set; }

		public List<DocumentReferenceBE> References { get; set; }

		public int MaterialsWarehouseId { get; set; }

		public decimal Quantity { get; set; }

		public decimal TotalQuantity
		{
			get
			{
				return _totalQuantity;
			}
			set
			{
				SetTotalQuantity(value);
			}
		}

		public decimal StockQuantity
		{
			get
			{
				return _stockQuantityMissing;
			}
			set
			{
				_actualStock = value;
			}
		}

		public decimal StockMinimumQuantity
		{
			get
			{
				return _stockMinimumQuantityMissing;
			}
			set
			{
				_minimumStock = value;
			}
		}

		public decimal RestockQuantity
		{
			get
			{
				return _restockQuantityMissing;
			}
			set
			{
				_restockStock = value;
			}
		}

		/// <summary>
		/// Keys "A1" and "RED" give "{A1} RED".
		/// </summary>
		public static string GetId(string keyId, string attributeCode)
		{
			return "{" + keyId + "} " + attributeCode;
		}

		/// <summary>
		/// Example: total 10, stock 4, minimum 3 and restock 6 give shortfalls of 6, 9 and 12. The
		/// minimum and restock figures are built on the unclamped shortfall, so total 2 with stock
		/// 5 and minimum 1 gives -3 and -2, and both clamp to 0.
		/// </summary>
		private void SetTotalQuantity(decimal totalQuantity)
		{
			_totalQuantity = totalQuantity;
			_stockQuantityMissing = _totalQuantity - _actualStock;
			_stockMinimumQuantityMissing = _stockQuantityMissing + _minimumStock;
			_restockQuantityMissing = _stockQuantityMissing + _restockStock;
			if (_stockQuantityMissing < 0m)
			{
				_stockQuantityMissing = 0m;
			}
			if (_stockMinimumQuantityMissing < 0m)
			{
				_stockMinimumQuantityMissing = 0m;
			}
			if (_restockQuantityMissing < 0m)
			{
				_restockQuantityMissing = 0m;
			}
		}
	}

	/// <summary>
	/// Document stays null until GenerateNEF succeeds for this supplier.
	/// </summary>
	public class SupplierItems
	{
		public string SupplierKeyId { get; set; }

		public string SupplierContactEmail { get; set; }

		public List<ItemExtraInfo> Items { get; set; }

		public PurchaseDocument Document { get; set; }
	}

	public class SendMailHelper
	{
		public HtmlMailingEngine HtmlEngine { get; set; }

		public PrintLayoutOpt Settings { get; set; }

		public string[] ccRecipients { get; set; }

		public string FilePath { get; set; }

		public string Subject { get; set; }

		public string Body { get; set; }
	}
}
