/*
 * Offsets what entities that are both customer and supplier owe and are owed. For each chosen
 * entity it issues one receipt of the chosen RE type and one of the chosen PF type for the same
 * amount, logs the outcome, and can then print or email the saved receipts. The constructor
 * registers five wizard steps. RequestNextSlide and SlideLoaded then walk them in order: document
 * types and series are picked, pending documents are loaded and split per entity, and a
 * BackgroundActionsWorker runs matchAccount once per chosen entity. A manual match step is
 * inserted into the step lists only when a row's button is clicked, and removed when leaving it.
 * Most state is kept in dictionaries keyed by entity KeyId, which every later step reads, so the
 * entity step must load before processing starts.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.HtmlEngine.View;
using RalnoRa.GC.Printing;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Utils.WaitingDialog;
using RalnoRa.UI.Views.CustomControls;
using RalnoRa.Utils;
using RalnoRa.Utils.BackgroundProcess;
using RalnoRa.Utils.Engines;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Views.Wizard
{
  public class ClientSupplierMatchingAccountsWizardManager : WizardManager
  {
    /// <summary>
    /// Series chosen on the first step. matchAccount applies it to both the RE and the PF receipt.
    /// It is reset to null whenever the chooser result is rejected.
    /// </summary>
    private XConfigDocumentsSeriesBE _receiptDocumentSerie;

    /// <summary>
    /// Document type for the sales-side receipt. Its CheckingAccountFlow (1 or 2) decides
    /// _matchPositive and therefore which side's amounts get their sign flipped.
    /// </summary>
    private XConfigDocumentsTypesBE _receiptDocumentRE;

    /// <summary>
    /// Document type for the purchases-side receipt. RequestNextSlide rejects a PF type whose
    /// CheckingAccountFlow equals the RE type's.
    /// </summary>
    private XConfigDocumentsTypesBE _receiptDocumentPF;

    /// <summary>
    /// Payment type set on both receipts in matchAccount.
    /// </summary>
    private PaymentTypeBE _paymentType;

    /// <summary>
    /// Reads the tax details of each source document when BuildReceiptDetailsList turns pending
    /// documents into receipt details.
    /// </summary>
    private ReceiptTaxDetailProvider _receiptTaxDetailProvider = new ReceiptTaxDetailProvider();

    /// <summary>
    /// One presenter per receipt side, reused for every entity. matchAccount calls
    /// InitializeNewDocument on each before filling it, so only the documents copied into
    /// _receiptsToPrint outlive a single entity.
    /// </summary>
    private ReceiptDocumentPresenter _presenterRE = new ReceiptDocumentPresenter("RE");

    private ReceiptDocumentPresenter _presenterPF = new ReceiptDocumentPresenter("PF");

    /// <summary>
    /// Candidate rows for the entity step: only entities flagged both as customer and as supplier,
    /// taken from the global list when the manager is created.
    /// </summary>
    private List<Entity> _entities = (from x in GlobalVars.GlobalListEntity
                                      where x.IsCustomer && x.IsSuplier
                                      select x).ToList();

    /// <summary>
    /// Rows checked on the entity step. The processing worker, the log summary and the mail sender
    /// all iterate this list.
    /// </summary>
    private List<Entity> _selectedEntities;

    /// <summary>
    /// True when the RE type has CheckingAccountFlow 2. Sales amounts are negated when true and
    /// purchases amounts when false. A change in this value between visits forces the entity step
    /// to reload.
    /// </summary>
    private bool _matchPositive;

    /// <summary>
    /// Supplies pending documents for all entities and builds a receipt detail from each pending
    /// document body.
    /// </summary>
    private ReceiptDocumentProvider _provider = new ReceiptDocumentProvider();

    /// <summary>
    /// Automatic match amount per entity KeyId: the smaller of the sales and purchases totals.
    /// Entities with a negative total get no entry, so they can only be processed after a manual
    /// match.
    /// </summary>
    private Dictionary<string, decimal> _matchValue = new Dictionary<string, decimal>();

    /// <summary>
    /// Pending documents per entity KeyId as returned by the provider. It is null until the entity
    /// step first loads, which is what triggers that first load.
    /// </summary>
    private Dictionary<string, List<ReceiptBodyBE>> _receipts;

    /// <summary>
    /// Sales-side pending documents per entity, with signs already adjusted. Every row that
    /// survives loading has a key here and in _purchasesReceipts, even if its list is empty.
    /// </summary>
    private Dictionary<string, List<ReceiptBodyBE>> _salesReceipts = new Dictionary<string, List<ReceiptBodyBE>>();

    private Dictionary<string, List<ReceiptBodyBE>> _purchasesReceipts = new Dictionary<string, List<ReceiptBodyBE>>();

    /// <summary>
    /// Manual selections per entity KeyId, written by ManualMatchOverride. The two dictionaries
    /// always gain and lose a key together, so matchAccount checks only the sales one to choose the
    /// manual path.
    /// </summary>
    private Dictionary<string, List<ReceiptsMatchForMatchingAccountsWizardSlide.CheckableReceiptBodyBE>> _salesManualMatchReceipts = new Dictionary<string, List<ReceiptsMatchForMatchingAccountsWizardSlide.CheckableReceiptBodyBE>>();

    private Dictionary<string, List<ReceiptsMatchForMatchingAccountsWizardSlide.CheckableReceiptBodyBE>> _purchasesManualMatchReceipts = new Dictionary<string, List<ReceiptsMatchForMatchingAccountsWizardSlide.CheckableReceiptBodyBE>>();

    /// <summary>
    /// Receipts saved by matchAccount, under keys "RE" and "PF". A new instance is created each
    /// time processing starts, and printing, mailing and the layout editor read from it.
    /// </summary>
    private Dictionary<string, List<ReceiptDocument>> _receiptsToPrint;

    /// <summary>
    /// Kept so its completion handlers can be detached before a new worker replaces it; otherwise
    /// the old worker would still write a log summary.
    /// </summary>
    private BackgroundActionsWorker _worker;

    /// <summary>
    /// Captured the first time the entity step loads. The manual match handlers and row resets read
    /// its Entities list.
    /// </summary>
    private EntitiesChooserWizardSlide _entitiesChooserWizardSlide;

    /// <summary>
    /// Visual trees for the extra grid cells, built in BuildAditionalGui. They must exist before
    /// the constructor builds the columns that wrap them in DataTemplates.
    /// </summary>
    private FrameworkElementFactory _salesColumn;

    private FrameworkElementFactory _purchasesColumn;

    private FrameworkElementFactory _manualMatchHeaderColumn;

    private FrameworkElementFactory _manualMatchColumn;

    private FrameworkElementFactory _clearManualMatchHeaderColumn;

    private FrameworkElementFactory _clearManualMatchColumn;

    /// <summary>
    /// Created on the first manual match click and then reused. Each visit re-inserts them into the
    /// wizard lists, and leaving removes them again.
    /// </summary>
    private ReceiptsMatchForMatchingAccountsWizardObject _manualMacthObject;

    private ReceiptsMatchForMatchingAccountsWizardSlide _manualMacthSlide;

    private Button _manual_match_ok_Button;

    private Button _manual_match_cancel_Button;

    private Button _printButton;

    private Button _sendCustomMailButton;

    private GroupBox _htmlLayoutsPanel;

    private ComboBoxEdit _htmlLayoutsCombo;

    /// <summary>
    /// Layout used as mail subject and body. It is set from the combo, and EditHtmlLayout can
    /// replace it.
    /// </summary>
    private GenericHtmlEditorPopup.HtmlLayout _selectedHtmlLayout;

    /// <summary>
    /// Unsaved edited copy of a layout created in EditHtmlLayout. Its identity is compared with
    /// _selectedHtmlLayout to tell whether the selection is that copy.
    /// </summary>
    private GenericHtmlEditorPopup.HtmlLayout _modifiedHtmlLayout;

    private LayoutPresenter _layoutPresenter = new LayoutPresenter();

    /// <summary>
    /// The log name includes the current time, with slashes, colons and spaces replaced by dashes
    /// so the name has no separator characters.
    /// </summary>
    private TasksProcessLog _log = new TasksProcessLog("matchAccounts-" + DateTime.Now.ToString().Replace("/", "-").Replace(":", "-").Replace(" ", "-"));

    public ClientSupplierMatchingAccountsWizardManager()
    {
      // Runs first because the column definitions below reference the factories it creates.
      BuildAditionalGui();

      // Five steps in fixed order. BarItems[0] to [4] below link each wizard object to its bar
      // item, and the KeyIds are the strings the navigation switches test.
      BarItems.Add(new WizardBarItem("receipts_chooser", Language.Translate(41536), Language.Translate(41537)));
      BarItems.Add(new WizardBarItem("entities_chooser", Language.Translate(41538), Language.Translate(41539)));
      BarItems.Add(new WizardBarItem("process_viewer", Language.Translate(41540), Language.Translate(41541)));
      BarItems.Add(new WizardBarItem("log_viewer", Language.Translate(41542), Language.Translate(41543)));
      BarItems.Add(new WizardBarItem("print_options", Language.Translate(41544), Language.Translate(41545)));

      // Only series with this certification number, source billing P, online and active are
      // offered. RE and PF types are limited to CheckingAccountFlow 1 or 2, and payment types to
      // active CS types not sent to the checking account.
      ObjectsList.Add(new ReceiptChooserWizardObject(BarItems[0])
      {
        ReceiptDocumentSeries = (from sr in _presenterRE.GetDocumentSeriesList()
                                 where sr.CertificationNumber.ToString() == Constant.SoftwareCertificateNumber && sr.SourceBilling == (int)SourceBilling.P && !sr.Offline && !sr.Inactive
                                 select sr).ToList(),
        ReceiptDocumentsRE = (from x in _presenterRE.ReceiptDocuments
                              where x.CheckingAccountFlow == 1 || x.CheckingAccountFlow == 2
                              select x).ToList(),
        ReceiptDocumentsPF = (from x in _presenterPF.ReceiptDocuments
                              where x.CheckingAccountFlow == 1 || x.CheckingAccountFlow == 2
                              select x).ToList(),
        PaymentTypes = (from x in GlobalVars.GlobalListPaymentType
                        where !x.SendToCheckingAccount && !x.Inactive && x.PaymentMechanism == PaymentMechanism.CS.ToString()
                        select x).ToList()
      });

      // Extra columns read the row Tag dictionary: Sales and Purchases hold the totals written in
      // SlideLoaded, and the cell templates colour them from SalesColor and PurchasesColor.
      ObjectsList.Add(new EntitiesChooserWizardObject(BarItems[1], Language.Translate(41546))
      {
        ColumnsToShow = new Dictionary<string, int> {
          { "KeyId", 30 },
          { "Name", 0 },
          { "TypeHolder", 60 }
        },
        ColumnsToAdd = new List<GridColumn> { new GridColumn {
            FieldName = "Sales",
            Header = Language.Translate(41547),
            Binding = new Binding("Tag[Sales]") {
              Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged },
            CellTemplate = new DataTemplate { VisualTree = _salesColumn },
            Width = 30
          },
          new GridColumn {
            FieldName = "Purchases",
            Header = Language.Translate(41548),
            Binding = new Binding("Tag[Purchases]") {
              Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged },
            CellTemplate = new DataTemplate { VisualTree = _purchasesColumn },
            Width = 30
          },
          new GridColumn {
            FieldName = "ManualMatch",
            HeaderToolTip = Language.Translate(41549),
            HeaderTemplate= new DataTemplate { VisualTree = _manualMatchHeaderColumn },
            CellTemplate = new DataTemplate { VisualTree = _manualMatchColumn },
            Width = 15,
            HorizontalHeaderContentAlignment = HorizontalAlignment.Center
          },
          new GridColumn {
            FieldName = "ClearManualMatch",
            HeaderToolTip = Language.Translate(41550),
            HeaderTemplate= new DataTemplate { VisualTree = _clearManualMatchHeaderColumn },
            CellTemplate = new DataTemplate { VisualTree = _clearManualMatchColumn },
            Width = 15,
            HorizontalHeaderContentAlignment = HorizontalAlignment.Center
          }
        }
      });

      ObjectsList.Add(new TasksProcessWizardObject(BarItems[2]));

      ObjectsList.Add(new TasksProcessLogWizardObject(BarItems[3], _log, Language.Translate(41551)));

      // Print jobs are not added by the user. RequestNextSlide creates one per receipt side before
      // this step opens, so the add and close buttons are hidden.
      ObjectsList.Add(new PrintingOptionsWizardObject(BarItems[4])
      {
        Args = new PrintLayoutOptsRequestEventArgs(RalnoRa.GC.Core.Utils.Extensions.GetLayoutPath(typeof(ReceiptDocument)))
        {
          Controls = new PrintLayoutControls
          {
            ShowJobHeader = true,
            EnableAddButton = false,
            EnableCloseItemButton = false,
            HideAddButton = true,
            HideCloseItemButton = true
          }
        }
      });

      // The dialog is shown only after all five objects are registered, since the first step
      // already reads them.
      ShowDialog(Language.Translate(41552), 720, 400, true, true);
    }

    /// <summary>
    /// Builds the cell and header visual trees for the grid columns. Sales and purchases cells show
    /// the bound value right-aligned, with a background taken from the row's Tag colour entries.
    /// </summary>
    public void BuildAditionalGui()
    {
      _salesColumn = new(typeof(TextBlock));
      _salesColumn.SetValue(TextBlock.PaddingProperty, new Thickness(5));
      _salesColumn.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Right);
      _salesColumn.SetBinding(TextBlock.TextProperty, new Binding("Value") { Mode = BindingMode.OneWay });
      _salesColumn.SetBinding(TextBlock.BackgroundProperty, new Binding("RowData.Row.Tag[SalesColor]") { Mode = BindingMode.OneWay });

      _purchasesColumn = new(typeof(TextBlock));
      _purchasesColumn.SetValue(TextBlock.PaddingProperty, new Thickness(5));
      _purchasesColumn.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Right);
      _purchasesColumn.SetBinding(TextBlock.TextProperty, new Binding("Value") { Mode = BindingMode.OneWay });
      _purchasesColumn.SetBinding(TextBlock.BackgroundProperty, new Binding("RowData.Row.Tag[PurchasesColor]") { Mode = BindingMode.OneWay });

      _manualMatchHeaderColumn = new(typeof(Icon));
      _manualMatchHeaderColumn.SetValue(FrameworkElement.WidthProperty, 15d);
      _manualMatchHeaderColumn.SetValue(FrameworkElement.HeightProperty, 15d);
      _manualMatchHeaderColumn.SetValue(Icon.XamlIconProperty, "XamlIcon_Edit");

      // The row buttons get a tooltip and therefore a row Tag and IsEnabled binding. The header
      // clear button gets none, because its handler resets every row.
      _manualMatchColumn = CreateGridButton(manualMatch_Click, "XamlIcon_ReceiptDocument", Language.Translate(44109));

      _clearManualMatchHeaderColumn = CreateGridButton(clearAllManualMatch_Click, "XamlIcon_Clear");

      _clearManualMatchColumn = CreateGridButton(clearManualMatch_Click, "XamlIcon_Clear", Language.Translate(44110));
    }

    /// <summary>
    /// Returns a flat, transparent Button factory. Its Content is the icon name string, and its
    /// ContentTemplate renders an Icon whose XamlIcon is template-bound to that Content.
    /// </summary>
    private FrameworkElementFactory CreateGridButton(Action<object, RoutedEventArgs> click, string xamlIcon, string tooltip = null)
    {
      FrameworkElementFactory contentTemplate = new(typeof(Icon));
      contentTemplate.SetValue(FrameworkElement.WidthProperty, 15d);
      contentTemplate.SetValue(FrameworkElement.HeightProperty, 15d);
      contentTemplate.SetValue(Icon.XamlIconProperty, new TemplateBindingExtension(ContentControl.ContentProperty));

      FrameworkElementFactory buttonControl = new(typeof(Button));
      buttonControl.SetValue(Control.BorderBrushProperty, Brushes.Transparent);
      buttonControl.SetValue(Control.BorderThicknessProperty, new Thickness(0));
      buttonControl.SetValue(Control.BackgroundProperty, Brushes.Transparent);
      buttonControl.SetValue(Control.PaddingProperty, new Thickness(0));
      buttonControl.SetValue(ContentControl.ContentProperty, xamlIcon);
      buttonControl.SetValue(ContentControl.ContentTemplateProperty, new DataTemplate { VisualTree = contentTemplate });
      // The Action is adapted to a RoutedEventHandler through its Invoke method, so any handler
      // with the same signature can be passed.
      buttonControl.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(click.Invoke));

      // Only buttons with a tooltip are bound to the row: Tag receives the CheckableEntity that
      // the click handlers cast, and IsEnabled follows the row's IsChecked.
      if (!string.IsNullOrEmpty(tooltip))
      {
        buttonControl.SetValue(FrameworkElement.ToolTipProperty, tooltip);
        buttonControl.SetBinding(FrameworkElement.TagProperty, new Binding("RowData.Row") { Mode = BindingMode.OneWay });
        buttonControl.SetBinding(UIElement.IsEnabledProperty, new Binding("RowData.Row.IsChecked") { Mode = BindingMode.OneWay });
      }

      return buttonControl;
    }

    public override void RequestPreviousSlide()
    {
      switch (Slide.KeyId)
      {
        // Returns to the entity step, then removes the manual match bar item, object and slide.
        // manualMatch_Click inserts them again on its next use, so they must not be left in the
        // lists. The navigation panel hidden by SlideLoaded is shown again.
        case "manual_match":
          this.PreviousSlide(SlidesList.IndexOf(_entitiesChooserWizardSlide), true, true, false);
          this.BarItems.Remove(_manualMacthObject.BarItem);
          this.ObjectsList.Remove(_manualMacthObject);
          this.SlidesList.Remove(_manualMacthSlide);
          NavigationPanel.Visibility = Visibility.Visible;
          ExtraPanel.Visibility = Visibility.Collapsed;
          return;

        // From the print step, Back jumps to the log viewer instead of going to the default
        // previous step.
        case "print_options":
          IWizardObject tlvObj = ObjectsList.FirstOrDefault(x => x.KeyId == "log_viewer");
          if (tlvObj != null && tlvObj is TasksProcessLogWizardObject)
          {
            PreviousSlide(ObjectsList.IndexOf((TasksProcessLogWizardObject)tlvObj), false, true, true);
            return;
          }
          break;
      }

      base.RequestPreviousSlide();
    }

    /// <summary>
    /// Bar clicks backward work only from the entity step and, from the print step, only toward the
    /// log viewer. On every other step they are ignored.
    /// </summary>
    public override void BarItemRequestPreviousSlide(int index)
    {
      switch (Slide.KeyId)
      {
        case "entities_chooser":
          base.BarItemRequestPreviousSlide(index);
          break;

        case "print_options":
          // Guards the index before reading SlidesList, since a bar index can exceed the number of
          // created slides.
          if (SlidesList.Count > index)
          {
            if (SlidesList[index].KeyId == "log_viewer")
            {
              PreviousSlide(ObjectsList.FindIndex(x => x.KeyId == "log_viewer"), false, true, true);
            }
          }
          break;
      }
    }

    public override void RequestNextSlide()
    {
      object slideRes = null;
      object nextWizObj = null;
      switch (Slide.KeyId)
      {
        // Leaving the document type step: checks the chosen types and stores them for later steps.
        case "receipts_chooser":
          slideRes = Slide.Result;
          IWizardObject wizObj = getWizardObject("entities_chooser");
          if (slideRes != null && slideRes is ReceiptChooserWizardSlide && wizObj != null && wizObj is EntitiesChooserWizardObject)
          {
            ReceiptChooserWizardSlide slide = (ReceiptChooserWizardSlide)slideRes;
            // If the RE type's flow differs from the current mode, the entity list is reset to all
            // candidates and marked to load defaults. For example, _matchPositive starts false, so
            // choosing an RE type with flow 2 causes a reset.
            if ((slide.ReceiptDocumentRE.CheckingAccountFlow == 2) != _matchPositive)
            {
              (wizObj as EntitiesChooserWizardObject).Entities = _entities.ToList();
              nextWizObj = getWizardSlide("entities_chooser");
              if (nextWizObj != null && nextWizObj is EntitiesChooserWizardSlide)
              {
                (nextWizObj as EntitiesChooserWizardSlide).LoadDefaults = true;
              }
            }
            // One type must have flow 1 and the other flow 2. Equal flows show a message, clear
            // the stored choices and return without advancing.
            if (slide.ReceiptDocumentRE.CheckingAccountFlow == slide.ReceiptDocumentPF.CheckingAccountFlow)
            {
              MessageDispatcher.Show(Language.Translate(41553));
              _receiptDocumentSerie = null;
              _receiptDocumentRE = null;
              _receiptDocumentPF = null;
              _paymentType = null;
              return;
            }
            _receiptDocumentSerie = slide.ReceiptDocumentSerie;
            _receiptDocumentRE = slide.ReceiptDocumentRE;
            _receiptDocumentPF = slide.ReceiptDocumentPF;
            _paymentType = slide.PaymentType;
          }
          else
          {
            _receiptDocumentSerie = null;
            _receiptDocumentRE = null;
            _receiptDocumentPF = null;
            _paymentType = null;
          }
          break;

        // Leaving the entity step: checks the selection, then starts processing.
        case "entities_chooser":
          slideRes = Slide.Result;
          if (slideRes != null && slideRes is List<Entity>)
          {
            _selectedEntities = (List<Entity>)slideRes;
            if (_selectedEntities != null && _selectedEntities.Count > 0)
            {
              // Each checked entity needs either an automatic match value or a manual sales
              // selection. Rows with a negative total have no match value, so the user must match
              // them manually first.
              foreach (Entity entity in _selectedEntities)
              {
                if (!_matchValue.ContainsKey(entity.KeyId))
                {
                  if (!_salesManualMatchReceipts.ContainsKey(entity.KeyId) || _salesManualMatchReceipts[entity.KeyId] == null)
                  {
                    MessageDispatcher.Show(Language.Translate(41554), Language.Translate(41555));
                    return;
                  }
                }
              }
              nextWizObj = getWizardObject("process_viewer");
              if (nextWizObj != null && nextWizObj is TasksProcessWizardObject)
              {
                // New lists for each run, so receipts from an earlier run are not printed again.
                _receiptsToPrint = new()
                {
                  { "RE", new List<ReceiptDocument>() },
                  { "PF", new List<ReceiptDocument>() }
                };
                // Handlers are detached from the previous worker before it is replaced.
                if (_worker != null)
                {
                  _worker.WorkCompleted -= WorkCompleted;
                  _worker.WorkCanceled -= WorkCanceled;
                }
                _worker = new BackgroundActionsWorker();
                foreach (Entity entity in _selectedEntities)
                {
                  // One matchAccount action per checked entity. Each action shares the two
                  // presenters and appends to _receiptsToPrint and _log.
                  _worker.AddAction(matchAccount, entity);
                }
                _worker.WorkCompleted += WorkCompleted;
                _worker.WorkCanceled += WorkCanceled;
                TasksProcessWizardObject obj = (TasksProcessWizardObject)nextWizObj;
                obj.Workers.Clear();
                obj.Workers.Add(new KeyValuePair<string, BackgroundActionsWorker>(Language.Translate(41556), _worker));
                // Moves by explicit index and returns, so the base navigation is skipped.
                NextSlide(ObjectsList.IndexOf(obj), false, false, false);
                return;
              }
            }
            else
            {
              MessageDispatcher.Show(Language.Translate(41557), Language.Translate(41555));
              return;
            }
          }
          break;

        case "process_viewer":
          nextWizObj = ObjectsList.FirstOrDefault(x => x.KeyId == "log_viewer");
          if (nextWizObj != null && nextWizObj is TasksProcessLogWizardObject)
          {
            // The second argument is true only when at least one RE receipt was saved.
            NextSlide(ObjectsList.IndexOf((TasksProcessLogWizardObject)nextWizObj), _receiptsToPrint["RE"].Count > 0, true, false);
            return;
          }
          break;

        case "log_viewer":
          nextWizObj = ObjectsList.FirstOrDefault(x => x.KeyId == "print_options");
          if (nextWizObj != null && nextWizObj is PrintingOptionsWizardObject)
          {
            PrintingOptionsWizardObject wizardObj = (PrintingOptionsWizardObject)nextWizObj;

            // Print jobs are created only once, one per side that saved receipts. The job header
            // is the document type's KeyId, and the RE job comes first, which is the order
            // PrintReceipts and SendMailClick rely on.
            if (wizardObj.Args.PrintLayoutOpts == null)
            {
              wizardObj.Args.PrintLayoutOpts = new();
              if (_receiptsToPrint["RE"].Count > 0)
              {
                wizardObj.Args.PrintLayoutOpts.Add(new PrintLayoutOpt(1, null, null, true, false, false, null) { JobHeader = _receiptDocumentRE.KeyId });
              }
              if (_receiptsToPrint["PF"].Count > 0)
              {
                wizardObj.Args.PrintLayoutOpts.Add(new PrintLayoutOpt(1, null, null, true, false, false, null) { JobHeader = _receiptDocumentPF.KeyId });
              }
            }
          }
          break;
      }

      base.RequestNextSlide();
    }

    /// <summary>
    /// Bar clicks forward from the entity step only go to the manual match step. From the document
    /// type and log steps the default behaviour applies, and from other steps they are ignored.
    /// </summary>
    public override void BarItemRequestNextSlide(int index)
    {
      switch (Slide.KeyId)
      {
        case "entities_chooser":
          if (ObjectsList[index].KeyId == "manual_match")
          {
            base.BarItemRequestNextSlide(index);
          }
          break;

        case "receipts_chooser":
        case "log_viewer":
          base.BarItemRequestNextSlide(index);
          break;
      }
    }

    public override void SlideLoaded()
    {
      switch (Slide.KeyId)
      {
        // Preselects the first RE type with flow 2 and the first PF type with flow 1, but only
        // until a valid pair has been stored. RaisePropertyChanged makes the bound editors show
        // it.
        case "receipts_chooser":
          if (Slide != null && Slide is ReceiptChooserWizardSlide && (_receiptDocumentRE == null || _receiptDocumentPF == null))
          {
            ReceiptChooserWizardSlide slide = (ReceiptChooserWizardSlide)Slide;
            if (slide.Obj.ReceiptDocumentsRE != null)
            {
              XConfigDocumentsTypesBE doc = slide.Obj.ReceiptDocumentsRE.FirstOrDefault(x => x.CheckingAccountFlow == 2);
              if (doc != null && slide.ReceiptDocumentRE != doc)
              {
                slide.ReceiptDocumentRE = doc;
                slide.RaisePropertyChanged(nameof(slide.ReceiptDocumentRE));
              }
            }
            if (slide.Obj.ReceiptDocumentsPF != null)
            {
              XConfigDocumentsTypesBE doc = slide.Obj.ReceiptDocumentsPF.FirstOrDefault(x => x.CheckingAccountFlow == 1);
              if (doc != null && slide.ReceiptDocumentPF != doc)
              {
                slide.ReceiptDocumentPF = doc;
                slide.RaisePropertyChanged(nameof(slide.ReceiptDocumentPF));
              }
            }
          }
          break;

        case "entities_chooser":
          // Loads when the step has never loaded or when the RE flow no longer matches
          // _matchPositive. Otherwise the earlier totals and manual selections are kept.
          if (Slide != null && Slide is EntitiesChooserWizardSlide && (_receipts == null || _receiptDocumentRE.CheckingAccountFlow == 2 != _matchPositive))
          {
            // A waiting dialog covers the load and is closed by cancelling this token at the end.
            CancellationTokenSource cts = WaitingDialog.ShowWaitingDialog((string)null);
            if (_entitiesChooserWizardSlide == null)
            {
              _entitiesChooserWizardSlide = (EntitiesChooserWizardSlide)Slide;
            }
            // Match values and split lists are rebuilt from scratch, while manual selections
            // survive.
            _matchValue = new();
            _entitiesChooserWizardSlide.LoadDefaults = false;
            _matchPositive = _receiptDocumentRE.CheckingAccountFlow == 2;
            _salesReceipts = new();
            _purchasesReceipts = new();
            // One call fetches pending documents for every row still in the grid.
            _receipts = _provider.GetAllPendingDocumentsForAllEntities(_entitiesChooserWizardSlide.Entities.Select(x => x.Entity.KeyId).ToList());
            // Iterates backward because rows without both sides are removed inside the loop.
            for (int i = _entitiesChooserWizardSlide.Entities.Count - 1; i >= 0; i--)
            {
              decimal sales = 0;
              decimal purchases = 0;
              if (_receipts.ContainsKey(_entitiesChooserWizardSlide.Entities[i].Entity.KeyId))
              {
                _salesReceipts.Add(_entitiesChooserWizardSlide.Entities[i].Entity.KeyId, new());
                _purchasesReceipts.Add(_entitiesChooserWizardSlide.Entities[i].Entity.KeyId, new());
                foreach (ReceiptBodyBE receipt in _receipts[_entitiesChooserWizardSlide.Entities[i].Entity.KeyId])
                {
                  // DocumentType 0 counts as sales and 1 as purchases. Type 2 is split by
                  // InvoiceType (RE sales, PF purchases, CC by DefaultEntityType), and type 5 by
                  // DefaultEntityType 0 or 1. Any other combination is left out of both totals.
                  XConfigDocumentsTypesBE receiptType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == receipt.DocumentTypeId);
                  switch (receiptType.DocumentType)
                  {
                    case 0:
                      // Sales amounts are negated in positive mode and purchases amounts
                      // otherwise. For example, with _matchPositive true, a sales document with
                      // DueValue -50 becomes 50. The objects are changed in place, so the split
                      // lists and later receipt details see the adjusted signs.
                      if (_matchPositive)
                      {
                        FlipAmountsSign(receipt);
                      }
                      sales += receipt.DueValue;
                      _salesReceipts[_entitiesChooserWizardSlide.Entities[i].Entity.KeyId].Add(receipt);
                      break;

                    case 1:
                      if (!_matchPositive)
                      {
                        FlipAmountsSign(receipt);
                      }
                      purchases += receipt.DueValue;
                      _purchasesReceipts[_entitiesChooserWizardSlide.Entities[i].Entity.KeyId].Add(receipt);
                      break;

                    case 2:
                      if (receiptType.InvoiceType == "RE")
                      {
                        if (_matchPositive)
                        {
                          FlipAmountsSign(receipt);
                        }
                        sales += receipt.DueValue;
                        _salesReceipts[_entitiesChooserWizardSlide.Entities[i].Entity.KeyId].Add(receipt);
                      }
                      else if (receiptType.InvoiceType == "PF")
                      {
                        if (!_matchPositive)
                        {
                          FlipAmountsSign(receipt);
                        }
                        purchases += receipt.DueValue;
                        _purchasesReceipts[_entitiesChooserWizardSlide.Entities[i].Entity.KeyId].Add(receipt);
                      }
                      else if (receiptType.InvoiceType == "CC")
                      {
                        if (receiptType.DefaultEntityType == 0)
                        {
                          if (_matchPositive)
                          {
                            FlipAmountsSign(receipt);
                          }
                          sales += receipt.DueValue;
                          _salesReceipts[_entitiesChooserWizardSlide.Entities[i].Entity.KeyId].Add(receipt);
                        }
                        else if (receiptType.DefaultEntityType == 1)
                        {
                          if (!_matchPositive)
                          {
                            FlipAmountsSign(receipt);
                          }
                          purchases += receipt.DueValue;
                          _purchasesReceipts[_entitiesChooserWizardSlide.Entities[i].Entity.KeyId].Add(receipt);
                        }
                      }
                      break;

                    case 5:
                      if (receiptType.DefaultEntityType == 0)
                      {
                        if (_matchPositive)
                        {
                          FlipAmountsSign(receipt);
                        }
                        sales += receipt.DueValue;
                        _salesReceipts[_entitiesChooserWizardSlide.Entities[i].Entity.KeyId].Add(receipt);
                      }
                      else if (receiptType.DefaultEntityType == 1)
                      {
                        if (!_matchPositive)
                        {
                          FlipAmountsSign(receipt);
                        }
                        purchases += receipt.DueValue;
                        _purchasesReceipts[_entitiesChooserWizardSlide.Entities[i].Entity.KeyId].Add(receipt);
                      }
                      break;
                  }
                }
              }
              // Nothing can be offset when either side sums to zero, so the row is dropped. Rows
              // without pending documents end up here too.
              if (sales == 0 || purchases == 0)
              {
                _entitiesChooserWizardSlide.Entities.RemoveAt(i);
              }
              else
              {
                // Old colours are removed first because Tag.Add below throws on an existing key.
                if (_entitiesChooserWizardSlide.Entities[i].Tag.ContainsKey("SalesColor"))
                {
                  _entitiesChooserWizardSlide.Entities[i].Tag.Remove("SalesColor");
                }
                if (_entitiesChooserWizardSlide.Entities[i].Tag.ContainsKey("PurchasesColor"))
                {
                  _entitiesChooserWizardSlide.Entities[i].Tag.Remove("PurchasesColor");
                }

                // Display values are rounded to the currency's decimal places, away from zero:
                // with 2 places, 10.125 shows 10.13. _matchValue keeps the unrounded sum.
                _entitiesChooserWizardSlide.Entities[i].Tag["Sales"] = Math.Round(sales, GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
                _entitiesChooserWizardSlide.Entities[i].Tag["Purchases"] = Math.Round(purchases, GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);

                // A negative total unchecks the row and stores no match value.
                if (sales < 0 || purchases < 0)
                {
                  _entitiesChooserWizardSlide.Entities[i].IsChecked = false;
                }
                else if (sales == purchases)
                {
                  _matchValue.Add(_entitiesChooserWizardSlide.Entities[i].Entity.KeyId, sales);
                  _entitiesChooserWizardSlide.Entities[i].Tag.Add("SalesColor", Brushes.LightGreen);
                  _entitiesChooserWizardSlide.Entities[i].Tag.Add("PurchasesColor", Brushes.LightGreen);
                }
                else if (sales > purchases)
                {
                  _matchValue.Add(_entitiesChooserWizardSlide.Entities[i].Entity.KeyId, purchases);
                  _entitiesChooserWizardSlide.Entities[i].Tag.Add("SalesColor", Brushes.Transparent);
                  _entitiesChooserWizardSlide.Entities[i].Tag.Add("PurchasesColor", Brushes.LightGreen);
                }
                else
                {
                  _matchValue.Add(_entitiesChooserWizardSlide.Entities[i].Entity.KeyId, sales);
                  _entitiesChooserWizardSlide.Entities[i].Tag.Add("SalesColor", Brushes.LightGreen);
                  _entitiesChooserWizardSlide.Entities[i].Tag.Add("PurchasesColor", Brushes.Transparent);
                }
              }
            }
            _entitiesChooserWizardSlide.UpdateGridHeaderCheckAfterSearch = null;
            cts.Cancel();
          }
          break;

        // Builds the OK and Cancel buttons once, with widths copied from the wizard's own buttons.
        // It then hides normal navigation so the manual match step can only be left through these
        // buttons.
        case "manual_match":
          if (Slide != null && Slide is ReceiptsMatchForMatchingAccountsWizardSlide)
          {
            if (_manual_match_ok_Button == null)
            {
              _manual_match_ok_Button = new Button()
              {
                Content = Language.Translate(41558),
                Width = ButtonNext.Width
              };
              _manual_match_ok_Button.Click += ManualMatchOverride;
            }
            if (_manual_match_cancel_Button == null)
            {
              _manual_match_cancel_Button = new Button
              {
                Content = Language.Translate(41559),
                Width = ButtonCancel.Width,
                Margin = ButtonCancel.Margin
              };
              _manual_match_cancel_Button.Click += (a, b) => RequestPreviousSlide();
            }
            NavigationPanel.Visibility = Visibility.Collapsed;
            ExtraPanel.HorizontalAlignment = HorizontalAlignment.Right;
            ExtraPanel.Children.Add(_manual_match_ok_Button);
            ExtraPanel.Children.Add(_manual_match_cancel_Button);
          }
          break;

        // Adds the print and mail buttons to the extra panel and builds the HTML layout chooser on
        // first use.
        case "print_options":
          if (Slide != null && Slide is PrintingOptionsWizardSlide)
          {
            if (_printButton == null)
            {
              _printButton = new Button()
              {
                Content = Language.Translate(41560),
                Width = 110
              };
              _printButton.Click += PrintReceipts;
            }
            ExtraPanel.Children.Add(_printButton);

            if (_sendCustomMailButton == null)
            {
              _sendCustomMailButton = new()
              {
                Content = Language.Translate(41561),
                Width = 110,
                Margin = new Thickness(5, 0, 0, 0)
              };
              _sendCustomMailButton.Click += SendMailClick;
            }
            ExtraPanel.Children.Add(_sendCustomMailButton);

            if (_htmlLayoutsPanel == null)
            {
              ButtonInfo btnInfo = new() { GlyphKind = GlyphKind.Edit };
              btnInfo.Click += EditHtmlLayout;

              // Lists the stored layouts saved under the MatchingAccountHtmlEditor name, sorted by
              // name. The first one is preselected when any exist.
              _htmlLayoutsCombo = new()
              {
                DisplayMember = "Name",
                ItemsSource = new ConfigProvider().GetAll<GenericHtmlEditorPopup.HtmlLayout>(nameof(MatchingAccountHtmlEditor)).OrderBy(x => x.Name).ToList(),
                MinWidth = 300,
                IsTextEditable = false
              };
              _htmlLayoutsCombo.EditValueChanged += (a, b) =>
              {
                // A null selection is ignored, so clearing the combo keeps the previous layout.
                if (_htmlLayoutsCombo.SelectedItem != null)
                {
                  _selectedHtmlLayout = (GenericHtmlEditorPopup.HtmlLayout)_htmlLayoutsCombo.SelectedItem;
                }
              };
              _htmlLayoutsCombo.Buttons.Add(btnInfo);
              if (((List<GenericHtmlEditorPopup.HtmlLayout>)_htmlLayoutsCombo.ItemsSource).Count > 0)
              {
                _htmlLayoutsCombo.SelectedItem = ((List<GenericHtmlEditorPopup.HtmlLayout>)_htmlLayoutsCombo.ItemsSource)[0];
              }
              StackPanel htmlLayoutPanel = new() { Orientation = Orientation.Horizontal };
              htmlLayoutPanel.Children.Add(new Label()
              {
                Content = Language.Translate(41562),
                Margin = new Thickness(0, 0, 5, 0),
                VerticalContentAlignment = VerticalAlignment.Center
              });
              htmlLayoutPanel.Children.Add(_htmlLayoutsCombo);

              _htmlLayoutsPanel = new GroupBox
              {
                Header = Language.Translate(41563),
                Margin = new Thickness(10, 0, 10, 90)
              };
              _htmlLayoutsPanel.Content = htmlLayoutPanel;
            }
            PrintingOptionsWizardSlide slide = (PrintingOptionsWizardSlide)Slide;
            // The panel is assigned to the slide's extra area only when it is not already there.
            if (slide.ExtraPanel.Content != _htmlLayoutsPanel)
            {
              slide.ExtraPanel.Content = _htmlLayoutsPanel;
            }
          }
          break;
      }
    }

    /// <summary>
    /// Negates the four amount fields of one pending document in place.
    /// </summary>
    private void FlipAmountsSign(ReceiptBodyBE receipt)
    {
      receipt.Total *= -1;
      receipt.DueValue *= -1;
      receipt.TotalHoldingTaxes *= -1;
      receipt.TotalToPay *= -1;
    }

    /// <summary>
    /// Closing is always allowed except on the processing step, where the slide's CancelRequest
    /// decides and can stop the running worker.
    /// </summary>
    public override bool OnClose(bool cancelButton = false)
    {
      return Slide.KeyId != "process_viewer" || (Slide == null || !(Slide is TasksProcessWizardSlide) || ((TasksProcessWizardSlide)Slide).CancelRequest(cancelButton));
    }

    private void manualMatch_Click(object sender, RoutedEventArgs e)
    {
      // The button's Tag is the grid row, bound in CreateGridButton.
      if (sender != null && sender is Button)
      {
        Button btn = (Button)sender;
        if (btn.Tag != null && btn.Tag is EntitiesChooserWizardSlide.CheckableEntity)
        {
          if (_manualMacthObject == null)
          {
            _manualMacthObject = new(new WizardBarItem("manual_match", Language.Translate(41564), null));
          }
          if (_manualMacthSlide == null)
          {
            _manualMacthSlide = new(_manualMacthObject);
          }
          // Inserting right after the current slide makes base.RequestNextSlide below land on the
          // manual match step.
          int index = SlidesList.IndexOf(Slide) + 1;
          ObjectsList.Insert(index, _manualMacthObject);
          SlidesList.Insert(index, _manualMacthSlide);

          _manualMacthSlide.Entity = ((EntitiesChooserWizardSlide.CheckableEntity)btn.Tag).Entity;
          _manualMacthObject.BarItem.Description = Language.Translate(41565) + " " + _manualMacthSlide.Entity.KeyId + " - " + _manualMacthSlide.Entity.Name;

          BarItems.Insert(index, _manualMacthObject.BarItem);

          // When a manual selection was saved for this entity, the saved items are reused for the
          // documents it contains, keeping their checks and pay values. New items are created for
          // the rest, and LoadDefaults is turned off so the saved state is not overwritten.
          if (_salesManualMatchReceipts.ContainsKey(_manualMacthSlide.Entity.KeyId) && _salesManualMatchReceipts[_manualMacthSlide.Entity.KeyId] != null && _salesManualMatchReceipts[_manualMacthSlide.Entity.KeyId].Count > 0)
          {
            List<ReceiptsMatchForMatchingAccountsWizardSlide.CheckableReceiptBodyBE> list = new();
            foreach (ReceiptBodyBE receipt in _salesReceipts[_manualMacthSlide.Entity.KeyId])
            {
              ReceiptsMatchForMatchingAccountsWizardSlide.CheckableReceiptBodyBE item = _salesManualMatchReceipts[_manualMacthSlide.Entity.KeyId].FirstOrDefault(x => x.Receipt == receipt) is null ?
                new(receipt, _manualMacthSlide.CheckSalesListEvent, _manualMacthSlide.GetSalesRemainingEvent) :
                _salesManualMatchReceipts[_manualMacthSlide.Entity.KeyId].FirstOrDefault(x => x.Receipt == receipt);

              list.Add(item);
            }
            _manualMacthSlide.SalesReceipts = list;
            _manualMacthSlide.LoadDefaults = false;
          }
          else
          {
            // No saved selection: every sales document gets a fresh item wired to the slide's
            // sales callbacks.
            _manualMacthSlide.SalesReceipts = _salesReceipts[_manualMacthSlide.Entity.KeyId].Select(x => new ReceiptsMatchForMatchingAccountsWizardSlide.CheckableReceiptBodyBE(x, _manualMacthSlide.CheckSalesListEvent, _manualMacthSlide.GetSalesRemainingEvent)).ToList();
          }

          if (_purchasesManualMatchReceipts.ContainsKey(_manualMacthSlide.Entity.KeyId) && _purchasesManualMatchReceipts[_manualMacthSlide.Entity.KeyId] != null && _purchasesManualMatchReceipts[_manualMacthSlide.Entity.KeyId].Count > 0)
          {
            List<ReceiptsMatchForMatchingAccountsWizardSlide.CheckableReceiptBodyBE> list = new();
            foreach (ReceiptBodyBE receipt in _purchasesReceipts[_manualMacthSlide.Entity.KeyId])
            {
              ReceiptsMatchForMatchingAccountsWizardSlide.CheckableReceiptBodyBE item = _purchasesManualMatchReceipts[_manualMacthSlide.Entity.KeyId].FirstOrDefault(x => x.Receipt == receipt) is null ?
                new(receipt, _manualMacthSlide.CheckPurchasesListEvent, _manualMacthSlide.GetPurchasesRemainingEvent) :
                _purchasesManualMatchReceipts[_manualMacthSlide.Entity.KeyId].FirstOrDefault(x => x.Receipt == receipt);

              list.Add(item);
            }
            _manualMacthSlide.PurchasesReceipts = list;
            _manualMacthSlide.LoadDefaults = false;
          }
          else
          {
            _manualMacthSlide.PurchasesReceipts = _purchasesReceipts[_manualMacthSlide.Entity.KeyId].Select(x => new ReceiptsMatchForMatchingAccountsWizardSlide.CheckableReceiptBodyBE(x, _manualMacthSlide.CheckPurchasesListEvent, _manualMacthSlide.GetPurchasesRemainingEvent)).ToList();
          }

          // Uses base navigation directly, which skips the checks in this class's RequestNextSlide
          // for the entity step.
          base.RequestNextSlide();
        }
      }
    }

    /// <summary>
    /// Header button: resets the manual selection of every row in the grid.
    /// </summary>
    private void clearAllManualMatch_Click(object sender, RoutedEventArgs e)
    {
      foreach (EntitiesChooserWizardSlide.CheckableEntity entity in _entitiesChooserWizardSlide.Entities)
      {
        UpdateCheckableEntity(entity);
      }
    }

    private void clearManualMatch_Click(object sender, RoutedEventArgs e)
    {
      if (sender != null && sender is Button)
      {
        Button btn = (Button)sender;
        if (btn.Tag != null && btn.Tag is EntitiesChooserWizardSlide.CheckableEntity)
        {
          UpdateCheckableEntity((EntitiesChooserWizardSlide.CheckableEntity)btn.Tag);
        }
      }
    }

    /// <summary>
    /// Clears an entity's manual selection. Only when one existed, it recomputes both totals from
    /// the split lists and recolours the cells green for the smaller side, or both when equal. A
    /// new Tag dictionary is assigned so the grid binding refreshes.
    /// </summary>
    private void UpdateCheckableEntity(EntitiesChooserWizardSlide.CheckableEntity entity)
    {
      bool itemUpdated = false;
      if (_salesManualMatchReceipts.ContainsKey(entity.Entity.KeyId))
      {
        itemUpdated = true;
        _salesManualMatchReceipts.Remove(entity.Entity.KeyId);
      }
      if (_purchasesManualMatchReceipts.ContainsKey(entity.Entity.KeyId))
      {
        itemUpdated = true;
        _purchasesManualMatchReceipts.Remove(entity.Entity.KeyId);
      }
      if (itemUpdated)
      {
        Dictionary<string, object> tag = new();
        decimal sales = 0;
        foreach (ReceiptBodyBE receipt in _salesReceipts[entity.Entity.KeyId])
        {
          sales += receipt.DueValue;
        }
        decimal purchases = 0;
        foreach (ReceiptBodyBE receipt in _purchasesReceipts[entity.Entity.KeyId])
        {
          purchases += receipt.DueValue;
        }

        tag["Sales"] = sales;
        tag["Purchases"] = purchases;

        if (sales == purchases)
        {
          tag["SalesColor"] = Brushes.LightGreen;
          tag["PurchasesColor"] = Brushes.LightGreen;
        }
        else if (sales > purchases)
        {
          tag["SalesColor"] = Brushes.Transparent;
          tag["PurchasesColor"] = Brushes.LightGreen;
        }
        else
        {
          tag["SalesColor"] = Brushes.LightGreen;
          tag["PurchasesColor"] = Brushes.Transparent;
        }

        entity.Tag = tag;
      }
    }

    private void ManualMatchOverride(object sender, RoutedEventArgs e)
    {
      // Rejected matches stay on the step with a message, and nothing is stored.
      if (_manualMacthSlide.IsMatchValid)
      {
        if (_salesManualMatchReceipts.ContainsKey(_manualMacthSlide.Entity.KeyId))
        {
          _salesManualMatchReceipts.Remove(_manualMacthSlide.Entity.KeyId);
        }
        if (_purchasesManualMatchReceipts.ContainsKey(_manualMacthSlide.Entity.KeyId))
        {
          _purchasesManualMatchReceipts.Remove(_manualMacthSlide.Entity.KeyId);
        }

        // Only checked items are stored. An empty list still counts as a manual selection, and
        // matchAccount then neither validates nor saves that side.
        _salesManualMatchReceipts.Add(_manualMacthSlide.Entity.KeyId, _manualMacthSlide.SalesReceipts.Where(x => x.IsChecked).ToList());
        _purchasesManualMatchReceipts.Add(_manualMacthSlide.Entity.KeyId, _manualMacthSlide.PurchasesReceipts.Where(x => x.IsChecked).ToList());

        // The row is replaced by a clone at the same index so the grid shows the new Tag values;
        // the pay values chosen on the slide are shown in green.
        int index = _entitiesChooserWizardSlide.Entities.FindIndex(x => x.Entity.KeyId == _manualMacthSlide.Entity.KeyId);
        EntitiesChooserWizardSlide.CheckableEntity entity = _entitiesChooserWizardSlide.Entities[index].Clone();
        _entitiesChooserWizardSlide.Entities.RemoveAt(index);
        entity.Tag["Sales"] = _manualMacthSlide.SalesPayValue;
        entity.Tag["Purchases"] = _manualMacthSlide.PurchasesPayValue;
        entity.Tag["SalesColor"] = Brushes.LightGreen;
        entity.Tag["PurchasesColor"] = Brushes.LightGreen;
        _entitiesChooserWizardSlide.Entities.Insert(index, entity);

        // Leaves the step, which also removes the manual match step from the wizard lists.
        RequestPreviousSlide();
      }
      else
      {
        MessageBox.Show(Language.Translate(41566), Language.Translate(41555));
      }
    }

    /// <summary>
    /// Processes one entity on the worker. It fills both presenters, validates each side, saves RE
    /// then PF, and adds one log line. Validation or save exceptions are caught and turned into the
    /// error text of that side's log line.
    /// </summary>
    private void matchAccount(Entity entity)
    {
      bool salesCompleted = false;
      bool purchasesCompleted = false;
      bool salesPaymentToValidate = false;
      bool purchasesPaymentToValidate = false;
      string salesError = "";
      string purchasesError = "";

      // The entity is set as customer on both presenters, with the series and document type chosen
      // on the first step.
      _presenterRE.InitializeNewDocument();
      _presenterRE.SetType(_receiptDocumentRE.Id);
      _presenterRE.SetSeries(_receiptDocumentSerie.Id);
      _presenterRE.ReceiptManager.SetCustomer(entity, false, false);

      // Manual path: each chosen document becomes a detail whose PaidAmount is the chosen pay
      // value. Details are totalled, other values and header discount are zeroed, and the document
      // is recalculated.
      if (_salesManualMatchReceipts.ContainsKey(entity.KeyId) && _salesManualMatchReceipts[entity.KeyId] != null)
      {
        List<ReceiptBodyBE> receipts = new();
        List<decimal> amounts = new();
        foreach (ReceiptsMatchForMatchingAccountsWizardSlide.CheckableReceiptBodyBE checkableReceipt in _salesManualMatchReceipts[entity.KeyId])
        {
          salesPaymentToValidate = true;
          receipts.Add(checkableReceipt.Receipt);
          amounts.Add(checkableReceipt.PayValue);
        }

        _presenterRE.ReceiptManager.SetDocumentDetails(BuildReceiptDetailsList(_presenterRE.CurrentDocument, receipts, amounts));

        foreach (ReceiptDocumentDetail detail in _presenterRE.ReceiptManager.CurrentDocument.Details)
        {
          _presenterRE.ReceiptManager.UpdateDetailTotals(detail, false);
        }

        _presenterRE.ReceiptManager.SetOtherValues(0);
        _presenterRE.ReceiptManager.SetHeaderDiscountAmount(0);
        _presenterRE.ReceiptManager.Calculate();
      }
      else
      {
        // Automatic path: all pending sales documents become details, and the amount to pay is set
        // to the entity's match value.
        salesPaymentToValidate = true;
        _presenterRE.ReceiptManager.SetDocumentDetails(BuildReceiptDetailsList(_presenterRE.CurrentDocument, _salesReceipts[entity.KeyId]));
        _presenterRE.ReceiptManager.SetTotalAmountToPay(_matchValue[entity.KeyId]);
      }

      _presenterRE.ReceiptManager.SetPaymentType(_paymentType);

      // A side with nothing to validate counts as completed.
      try
      {
        if (!salesPaymentToValidate || _presenterRE.ReceiptManager.Validate())
        {
          salesCompleted = true;
        }
      }
      catch (Exception ex)
      {
        salesError = ex.Message;
      }

      _presenterPF.InitializeNewDocument();
      _presenterPF.SetType(_receiptDocumentPF.Id);
      _presenterPF.SetSeries(_receiptDocumentSerie.Id);
      _presenterPF.ReceiptManager.SetCustomer(entity, false, false);

      // The manual path is chosen with the sales dictionary but reads the purchases one.
      // ManualMatchOverride and UpdateCheckableEntity add and remove both keys together.
      if (_salesManualMatchReceipts.ContainsKey(entity.KeyId) && _salesManualMatchReceipts[entity.KeyId] != null)
      {
        List<ReceiptBodyBE> receipts = new();
        List<decimal> amounts = new();
        foreach (ReceiptsMatchForMatchingAccountsWizardSlide.CheckableReceiptBodyBE checkableReceipt in _purchasesManualMatchReceipts[entity.KeyId])
        {
          purchasesPaymentToValidate = true;
          receipts.Add(checkableReceipt.Receipt);
          amounts.Add(checkableReceipt.PayValue);
        }

        _presenterPF.ReceiptManager.SetDocumentDetails(BuildReceiptDetailsList(_presenterPF.CurrentDocument, receipts, amounts));

        foreach (ReceiptDocumentDetail detail in _presenterPF.ReceiptManager.CurrentDocument.Details)
        {
          _presenterPF.ReceiptManager.UpdateDetailTotals(detail, false);
        }

        _presenterPF.ReceiptManager.SetOtherValues(0);
        _presenterPF.ReceiptManager.SetHeaderDiscountAmount(0);
        _presenterPF.ReceiptManager.Calculate();
      }
      else
      {
        purchasesPaymentToValidate = true;
        _presenterPF.ReceiptManager.SetDocumentDetails(BuildReceiptDetailsList(_presenterPF.CurrentDocument, _purchasesReceipts[entity.KeyId]));
        _presenterPF.ReceiptManager.SetTotalAmountToPay(_matchValue[entity.KeyId]);
      }

      _presenterPF.ReceiptManager.SetPaymentType(_paymentType);

      try
      {
        if (!purchasesPaymentToValidate || _presenterPF.ReceiptManager.Validate())
        {
          purchasesCompleted = true;
        }
      }
      catch (Exception ex)
      {
        purchasesError = ex.Message;
      }

      // Saving requires both sides completed and equal document totals. Otherwise nothing is
      // saved.
      if (salesCompleted && purchasesCompleted && _presenterRE.ReceiptManager.CurrentDocument.TotalAmount == _presenterPF.ReceiptManager.CurrentDocument.TotalAmount)
      {
        if (salesPaymentToValidate)
        {
          try
          {
            if (_presenterRE.ReceiptManager.Save())
            {
              _receiptsToPrint["RE"].Add(_presenterRE.CurrentDocument);
            }
            else
            {
              salesCompleted = false;
              salesError = Language.Translate(41567);
            }
          }
          catch (Exception ex)
          {
            salesCompleted = false;
            salesError = ex.Message;
          }
        }

        // PF is saved only if the RE side did not fail, so a failed RE save also skips PF.
        if (purchasesPaymentToValidate && salesCompleted)
        {
          try
          {
            if (_presenterPF.ReceiptManager.Save())
            {
              _receiptsToPrint["PF"].Add(_presenterPF.CurrentDocument);
            }
            else
            {
              purchasesCompleted = false;
              purchasesError = Language.Translate(41568);
            }
          }
          catch (Exception ex)
          {
            purchasesCompleted = false;
            purchasesError = ex.Message;
          }
        }
      }

      // The status text is chosen from the two flags: full success lists both document
      // identifiers, and failures list the failing side's error text.
      if (salesCompleted && purchasesCompleted)
      {
        _log.Add(new TasksProcessLogLine(Language.Translate(41569), Language.Translate(41570), Language.Translate(41573), entity.KeyId, _presenterRE.CurrentDocument.DocumentIdentifier + " : " + _presenterPF.CurrentDocument.DocumentIdentifier));
      }
      else if (!salesCompleted && !purchasesCompleted)
      {
        _log.Add(new TasksProcessLogLine(Language.Translate(41569), Language.Translate(41570), Language.Translate(41574), entity.KeyId, salesError + " : " + purchasesError));
      }
      else if (!salesCompleted)
      {
        _log.Add(new TasksProcessLogLine(Language.Translate(41569), Language.Translate(41571), Language.Translate(41574), entity.KeyId, salesError));
      }
      else if (!purchasesCompleted)
      {
        _log.Add(new TasksProcessLogLine(Language.Translate(41569), Language.Translate(41572), Language.Translate(41574), entity.KeyId, purchasesError));
      }
      else
      {
        _log.Add(new TasksProcessLogLine(Language.Translate(41569), "???", Language.Translate(41574), entity.KeyId, salesError + " : " + purchasesError));
      }
    }

    /// <summary>
    /// Turns pending documents into details for receipt. For each one it reads the previous tax
    /// details and builds taxes from them. Each detail gets a new Guid and is linked to receipt's
    /// Guid.
    /// </summary>
    private List<ReceiptDocumentDetail> BuildReceiptDetailsList(ReceiptDocument receipt, List<ReceiptBodyBE> receipts, List<decimal> amounts = null)
    {
      List<ReceiptDocumentDetail> details = new();
      // Pay amounts are applied only when a list of the same length is passed; the automatic path
      // passes none.
      bool pValuesToPay = amounts != null && receipts.Count == amounts.Count;

      for (int i = 0; i < receipts.Count; i++)
      {
        List<ReceiptTaxDetailBE> taxDetail = _receiptTaxDetailProvider.GetDocumentTaxPreviousDetailsList(receipts[i].Number, receipts[i].SerieId, receipts[i].DocumentTypeId, receipt.TypeEntity.CheckingAccountFlow);

        List<TaxValue> taxes = _receiptTaxDetailProvider.BuildTaxesFromTaxDetail(taxDetail);
        ReceiptDocumentDetail detail = _provider.BuildDetailFromBody(receipts[i], taxes);
        detail.Guid = Guid.NewGuid();
        detail.DocumentGuid = receipt.Guid;
        // Each old tax row gets a new Guid and points to its new detail. ToList forces these
        // assignments to run.
        detail.OldTaxes = taxDetail.Select(o =>
        {
          o.Guid = Guid.NewGuid();
          o.BodyGuid = detail.Guid;
          return o;
        }).ToList();

        if (pValuesToPay)
        {
          detail.PaidAmount = amounts[i];
        }
        details.Add(detail);
      }

      return details;
    }

    private void WorkCompleted(object sender, EventArgs e)
    {
      WriteLogResume(Language.Translate(41575));
    }

    private void WorkCanceled(object sender, EventArgs e)
    {
      WriteLogResume(Language.Translate(41576));
    }

    /// <summary>
    /// Appends the summary lines to the log and writes it. Success and failure counts are made by
    /// comparing each line's Status with the translated status texts used in matchAccount.
    /// </summary>
    private void WriteLogResume(string str)
    {
      _log.LogResume.Add(Language.Translate(41577) + "\t" + _log.LogFile);
      _log.LogResume.Add("\n" + Language.Translate(41578));
      _log.LogResume.Add("\n" + Language.Translate(41579) + "\t" + _log.LogDetailed.Count(x => x.Status == Language.Translate(41573)).ToString());
      _log.LogResume.Add(Language.Translate(41580) + "\t" + _log.LogDetailed.Count(x => x.Status == Language.Translate(41574)).ToString());
      // Compares the number of log lines with the number of checked entities, which differ if the
      // run was cancelled.
      _log.LogResume.Add("\n" + Language.Translate(41581, _log.LogDetailed.Count.ToString(), _selectedEntities.Count.ToString()));
      _log.LogResume.Add(str);
      _log.WriteResume();
    }

    private void PrintReceipts(object sender, EventArgs e)
    {
      if (Slide != null && Slide is PrintingOptionsWizardSlide)
      {
        object testVar = ((PrintingOptionsWizardSlide)Slide).Result;
        if (testVar != null && testVar is ObservableCollection<PrintLayoutOpt>)
        {
          ObservableCollection<PrintLayoutOpt> printOptions = (ObservableCollection<PrintLayoutOpt>)testVar;
          // Exactly two print options are required: index 0 is applied to RE receipts and index 1
          // to PF receipts, matching the order they were created.
          if (printOptions != null && printOptions.Count == 2)
          {
            BackgroundActionsWorker worker = new();
            foreach (ReceiptDocument receipt in _receiptsToPrint["RE"])
            {
              worker.AddAction(PrintReceiptDocument, new KeyValuePair<PrintLayoutOpt, ReceiptDocument>(printOptions[0], receipt), "");
            }
            foreach (ReceiptDocument receipt in _receiptsToPrint["PF"])
            {
              worker.AddAction(PrintReceiptDocument, new KeyValuePair<PrintLayoutOpt, ReceiptDocument>(printOptions[1], receipt), "");
            }
            worker.Run();
          }
        }
      }
    }

    /// <summary>
    /// Prints one receipt and optionally exports or mails it. A layout without content is filled
    /// first and stored back in the option, so later receipts reuse it.
    /// </summary>
    private void PrintReceiptDocument(KeyValuePair<PrintLayoutOpt, ReceiptDocument> info)
    {
      try
      {
        PrintLayoutOpt printOpt = info.Key;
        ReceiptDocument receipt = info.Value;
        PrintingSetting printSetting = printOpt.ToSettings(false, true, true);
        Layout layout = printOpt.Layout;

        if (layout.Content == null)
        {
          _layoutPresenter.FillContent(ref layout);
        }
        printOpt.Layout = layout;

        if (printOpt.PrintToPrinter)
        {
          try
          {
            PrintEngine.Print(receipt, printOpt.Layout, printSetting);
          }
          catch (Exception ex)
          {
            // A printer error is shown, and the PDF or mail step below still runs.
            MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(30393), ex.Message);
          }
        }

        if (printOpt.PrintToPdf || printOpt.SendToMail)
        {
          receipt.EmailOrExportDocument(printOpt);
        }
      }
      catch (Exception ex)
      {
        Log.Write(ex);
      }
    }

    /// <summary>
    /// Opens the HTML editor with the first saved RE and PF receipts as sample data and reconciles
    /// the combo with the popup's layout list. Nothing runs while the protection check reports
    /// expiry.
    /// </summary>
    private void EditHtmlLayout(object sender, RoutedEventArgs e)
    {
      if (SolroMex.IsActiveProtectionExpired)
      {
        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(38339), SolroMex.GetActiveProtectionRestrictionMessage());
        return;
      }

      GenericHtmlEditorPopup popup = new(Language.Translate(41582), new MatchingAccountHtmlEditor() { Entity = new(), ReceiptDocumentRE = _receiptsToPrint["RE"][0], ReceiptDocumentPF = _receiptsToPrint["PF"][0] }, layout: _selectedHtmlLayout);
      _ = new DXToolWindow(popup, new() { Owner = Slider });
      bool? dialogResult = popup.Show();

      // Any result other than an explicit false counts as accepted.
      if (dialogResult != false)
      {
        int insertIndex = 0;
        _modifiedHtmlLayout = null;
        if (popup.Layouts.Contains(popup.Layout))
        {
          _selectedHtmlLayout = popup.Layout;
          // Editing a stored layout without saving it creates a copy with the same SecondId and a
          // suffixed name. The copy is placed right after the original, whose name also gets a
          // suffix.
          if (popup.Layout.Subject != popup.Subject || popup.Layout.Body != popup.Body)
          {
            _selectedHtmlLayout = _modifiedHtmlLayout = new(nameof(MatchingAccountHtmlEditor)) { SecondId = popup.Layout.SecondId, Name = popup.Layout.Name + " (" + Language.Translate(44111) + ")", Subject = popup.Subject, Body = popup.Body };
            popup.Layout.Name += Language.Translate(41583);
            insertIndex = popup.Layouts.IndexOf(popup.Layout) + 1;
          }
        }
        else
        {
          // A layout not in the list becomes a new entry with an empty SecondId, named after its
          // subject.
          _selectedHtmlLayout = _modifiedHtmlLayout = new(nameof(MatchingAccountHtmlEditor)) { SecondId = Guid.Empty, Name = popup.Subject + " (" + Language.Translate(44112) + ")", Subject = popup.Subject, Body = popup.Body };
        }
        if (!popup.Layouts.Contains(_selectedHtmlLayout))
        {
          popup.Layouts.Insert(insertIndex, _selectedHtmlLayout);
        }
        _htmlLayoutsCombo.ItemsSource = popup.Layouts;
        _htmlLayoutsCombo.SelectedItem = _selectedHtmlLayout;
      }
      else
      {
        // Cancelled: the selection is mapped onto the popup's current list. An unsaved layout with
        // an empty SecondId is re-inserted, and a stored one is found again by SecondId.
        int insertIndex = 0;
        GenericHtmlEditorPopup.HtmlLayout modifiedLayout = null;
        if (_selectedHtmlLayout != null)
        {
          if (_selectedHtmlLayout != _modifiedHtmlLayout)
          {
            if (_selectedHtmlLayout.SecondId.Equals(Guid.Empty))
            {
              modifiedLayout = _selectedHtmlLayout;
            }
            else
            {
              _selectedHtmlLayout = popup.Layouts.FirstOrDefault(x => x.SecondId == _selectedHtmlLayout.SecondId);
            }
          }
          else
          {
            // If the selection was the edited copy and a stored layout now has the same subject
            // and body, that layout is selected and the copy dropped.
            GenericHtmlEditorPopup.HtmlLayout oldModifiedLayout = popup.Layouts.FirstOrDefault(x => x.Subject == _modifiedHtmlLayout.Subject && x.Body == _modifiedHtmlLayout.Body);
            if (oldModifiedLayout != null)
            {
              _selectedHtmlLayout = oldModifiedLayout;
              _modifiedHtmlLayout = null;
            }
          }
        }
        // A surviving edited copy is re-inserted after its original, and the original's name is
        // marked again.
        if (_modifiedHtmlLayout != null)
        {
          GenericHtmlEditorPopup.HtmlLayout oldModifiedLayout = popup.Layouts.FirstOrDefault(x => x.SecondId == _modifiedHtmlLayout.SecondId);
          if (oldModifiedLayout != null)
          {
            oldModifiedLayout.Name += Language.Translate(41583);
            insertIndex = popup.Layouts.IndexOf(oldModifiedLayout) + 1;
          }
          modifiedLayout = _modifiedHtmlLayout;
        }
        // Falls back to the first layout when nothing could be matched.
        if (_selectedHtmlLayout == null && popup.Layouts.Count > 0)
        {
          _selectedHtmlLayout = popup.Layouts[0];
        }
        if (modifiedLayout != null)
        {
          popup.Layouts.Insert(insertIndex, modifiedLayout);
        }
        _htmlLayoutsCombo.ItemsSource = popup.Layouts;
        _htmlLayoutsCombo.SelectedItem = _selectedHtmlLayout;
      }
    }

    private SendMailHelper _smh;

    /// <summary>
    /// Emails each checked entity its two receipts as PDF attachments, using the chosen layout's
    /// subject and body. Nothing runs while the protection check reports expiry.
    /// </summary>
    private void SendMailClick(object sender, RoutedEventArgs e)
    {
      if (SolroMex.IsActiveProtectionExpired)
      {
        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(38339), SolroMex.GetActiveProtectionRestrictionMessage());
        return;
      }

      if (_selectedHtmlLayout == null)
      {
        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(38339), Language.Translate(41584));
        return;
      }
      if (string.IsNullOrEmpty(_selectedHtmlLayout.Subject) || string.IsNullOrEmpty(_selectedHtmlLayout.Body))
      {
        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(38339), Language.Translate(41585));
        return;
      }

      bool hasError = false;
      HtmlMailingEngine engine = null;
      // The mailing engine is created and checked only before the first send. Later clicks reuse
      // _smh with its engine, settings, subject and body.
      if (_smh == null)
      {
        try
        {
          engine = new();
          if (!engine.IsEmailConfigured())
          {
            hasError = true;
            MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(38339), Language.Translate(41586));
          }
        }
        catch (Exception)
        {
          hasError = true;
          MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(38339), Language.Translate(41587));
        }
      }

      if (!hasError && Slide != null && Slide is PrintingOptionsWizardSlide)
      {
        object testVar = ((PrintingOptionsWizardSlide)Slide).Result;

        if (testVar != null && testVar is ObservableCollection<PrintLayoutOpt>)
        {
          ObservableCollection<PrintLayoutOpt> printOptions = (ObservableCollection<PrintLayoutOpt>)testVar;

          if (printOptions != null && printOptions.Count == 2)
          {
            if (_smh == null)
            {
              EmailConfigurationUsage usage = engine.GetCurrentConfigUsage();
              List<string> ccRecipients = new();
              // Configured recipients are split on semicolons without empty parts, so
              // "first;;second" gives two copy recipients.
              if (usage.Recipients != null)
              {
                foreach (string recipients in usage.Recipients)
                {
                  if (!string.IsNullOrEmpty(recipients))
                  {
                    ccRecipients.AddRange(recipients.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                  }
                }
              }

              Layout refdsLayout = printOptions[0].Layout;
              Layout invoiceLayout = printOptions[1].Layout;

              // Layout content is loaded here, once, before the settings are cached for every
              // entity.
              if (refdsLayout.Content == null)
              {
                _layoutPresenter.FillContent(ref refdsLayout);
              }
              if (invoiceLayout.Content == null)
              {
                _layoutPresenter.FillContent(ref invoiceLayout);
              }

              _smh = new()
              {
                HtmlEngine = engine,
                FilePath = "tmpReceipts",
                ccRecipients = ccRecipients.ToArray(),
                Settings = printOptions.ToList(),
                Subject = _selectedHtmlLayout.Subject,
                Body = _selectedHtmlLayout.Body
              };

              // Exported PDFs are written to this relative folder before sending, and then
              // deleted.
              if (!System.IO.Directory.Exists(_smh.FilePath))
              {
                System.IO.Directory.CreateDirectory(_smh.FilePath);
              }
            }

            BackgroundProcess process = new()
            {
              Name = Language.Translate(41588),
              Description = Language.Translate(41589),
              ProgressDescription = Language.Translate(41590),
              MaxProgress = _selectedEntities.Count,
              AllowLog = true,
              AllowCancelation = true
            };

            process.DoWork += SendMailProcess;
            // Completion may be raised outside the UI thread, so the button is re-enabled through
            // the dispatcher. It is disabled only after Start succeeds.
            process.RunWorkerCompleted += (_, _) => Slider.Dispatcher.Invoke(() => _sendCustomMailButton.IsEnabled = true);

            BackgroundProcessManager.Register(process);
            try
            {
              process.Start();
              _sendCustomMailButton.IsEnabled = false;
            }
            catch (Exception)
            {
            }
          }
        }
      }
    }

    /// <summary>
    /// Runs on the background process, one checked entity at a time. Cancellation is checked before
    /// each entity, so the entity already being sent finishes.
    /// </summary>
    private void SendMailProcess(object sender, ProcessEventArgs e)
    {
      e.Result = null;
      BackgroundProcess process = (BackgroundProcess)sender;
      foreach (Entity entity in _selectedEntities)
      {
        process.UpdateCurrentProcessValue(_selectedEntities.IndexOf(entity));
        if (e.CancellationPending)
        {
          return;
        }

        string str = null;
        string filenameRe = null;
        string filenamePf = null;
        try
        {
          // Each entity's receipts are found by entity KeyId. An entity without a saved receipt on
          // a side makes the identifier lookup below throw, and this is reported as that entity's
          // error.
          MatchingAccountHtmlEditor model = new()
          {
            Entity = entity,
            ReceiptDocumentRE = _receiptsToPrint["RE"].FirstOrDefault(x => x.Entity.KeyId == entity.KeyId),
            ReceiptDocumentPF = _receiptsToPrint["PF"].FirstOrDefault(x => x.Entity.KeyId == entity.KeyId)
          };

          // Slashes become dashes and spaces underscores, so an identifier "RE A/12" gives
          // "RE_A-12.pdf".
          filenameRe = _smh.FilePath + System.IO.Path.DirectorySeparatorChar + model.ReceiptDocumentRE.DocumentIdentifier.Replace('/', '-').Replace(' ', '_') + ".pdf";
          filenamePf = _smh.FilePath + System.IO.Path.DirectorySeparatorChar + model.ReceiptDocumentPF.DocumentIdentifier.Replace('/', '-').Replace(' ', '_') + ".pdf";

          PrintEngine.Export(model.ReceiptDocumentRE, _smh.Settings[0].Layout, new PrintingSetting
          {
            PrintMode = PrintingMode.Report,
            LayoutName = filenameRe,
            PrinterName = _smh.Settings[0].Printer,
            CopyNumber = _smh.Settings[0].Instances,
            ChekedInstancesList = _smh.Settings[0].ChekedInstancesList
          });
          PrintEngine.Export(model.ReceiptDocumentPF, _smh.Settings[1].Layout, new PrintingSetting
          {
            PrintMode = PrintingMode.Report,
            LayoutName = filenamePf,
            PrinterName = _smh.Settings[1].Printer,
            CopyNumber = _smh.Settings[1].Instances,
            ChekedInstancesList = _smh.Settings[1].ChekedInstancesList
          });

          bool completed = false;
          // Up to three attempts. The template is processed against the model, and the result for
          // this model is sent to the entity's contact email with both PDFs.
          for (int i = 0; !completed && i < 3; i++)
          {
            completed = _smh.HtmlEngine.Send(Engine.Process(model, _smh.Body, _smh.Subject)[model], [model.Entity.ContactEmail], [filenameRe, filenamePf], _smh.ccRecipients, null);
          }
          if (!completed)
          {
            str = Language.Translate(41591);
          }

          // Deletion errors are ignored so a locked file does not hide the send result.
          try
          {
            if (!string.IsNullOrEmpty(filenameRe) && System.IO.File.Exists(filenameRe))
            {
              System.IO.File.Delete(filenameRe);
            }
            if (!string.IsNullOrEmpty(filenamePf) && System.IO.File.Exists(filenamePf))
            {
              System.IO.File.Delete(filenamePf);
            }
          }
          catch { }
        }
        catch (Exception ex)
        {
          Log.Write(ex);
          str = ex.Message;
        }

        // Each failure is shown at once with the entity's KeyId and name, and the loop goes on to
        // the next entity.
        if (!string.IsNullOrEmpty(str))
        {
          MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(41592) + "\n" + entity.KeyId + " - " + entity.Name, str);
        }
      }
    }

    /// <summary>
    /// Data model given to the HTML template engine and the layout editor. Its name is also the key
    /// under which layouts are stored and created.
    /// </summary>
    public class MatchingAccountHtmlEditor
    {
      public Entity Entity { get; set; }
      public ReceiptDocument ReceiptDocumentRE { get; set; }
      public ReceiptDocument ReceiptDocumentPF { get; set; }
    }

    /// <summary>
    /// Mail settings built on the first send and reused by every later send and by SendMailProcess:
    /// print option 0 serves RE and option 1 serves PF.
    /// </summary>
    public class SendMailHelper
    {
      public HtmlMailingEngine HtmlEngine { get; set; }
      public List<PrintLayoutOpt> Settings { get; set; }
      public string[] ccRecipients { get; set; }
      public string FilePath { get; set; }
      public string Subject { get; set; }
      public string Body { get; set; }
    }
  }
}
