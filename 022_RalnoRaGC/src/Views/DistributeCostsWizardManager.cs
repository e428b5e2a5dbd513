/*
 * Runs a wizard that spreads an extra cost over sales document lines and writes the new costs to
 * the database. Depending on the starting option, the user first picks a mode, then picks
 * documents and edits each document's share, or works directly on the detail lines passed in the
 * event arguments. Leaving the headers or details slide saves the settings and queues one
 * background action per line, plus a final rebuild of item cost prices. All of these actions run
 * inside one transaction on a cloned database. A shared status flag lets the first failure roll
 * back and skip the rest, and the log viewer closes the flow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Views.Wizard;

namespace RalnoRa.GC.Views
{
    public class DistributeCostsWizardManager : WizardManager
    {
        private ConfigProvider _configProvider;
        private DistributeCostsSettings _settings;
        private DistributeCostsWizardOption _wizardOption;
        /// <summary>
        /// Both providers are replaced by instances bound to the cloned database each time a run
        /// starts, so the background actions write inside that run's transaction.
        /// </summary>
        private SalesDocumentProvider _sdProvider;
        private ItemStockProvider _iStockProvider;

        /// <summary>
        /// Cloned database of the current run; it holds the open transaction that the background
        /// actions, the commit and the cancel handler all act on.
        /// </summary>
        private DbUniversal _dbContext;

        /// <summary>
        /// Keys that name the slides; the navigation overrides and getWizardObject identify each
        /// step by these strings.
        /// </summary>
        private const string _selectOption = "SelectOption";
        private const string _selectDocuments = "SelectDocuments";
        private const string _distributeByHeaders = "DistributeByDocuments";
        private const string _distributeByDetails = "DistributeByDetails";
        
        /// <summary>
        /// The OK and Cancel buttons of the details slide are created on first use and reused each
        /// time that slide loads.
        /// </summary>
        private System.Windows.Controls.Button _details_ok_Button;
        private System.Windows.Controls.Button _details_cancel_Button;

        private DistributeCostsEventArgs _args;

        /// <summary>
        /// Headers chosen on the select documents slide; each one is reloaded with its body lines
        /// before the headers slide opens.
        /// </summary>
        private ObservableCollection<DocumentHeaderBE> _selectedDocHeaders;

        /// <summary>
        /// Set to true when a run starts and to false by the first failing action; every later
        /// action and the commit check it and do nothing once it is false.
        /// </summary>
        private bool _processStatus = false;
        /// <summary>
        /// Copied from the slide when a run starts, so the completion handler knows whether the
        /// item list must be refreshed.
        /// </summary>
        private bool _updateItemPrice = false;

        /// <summary>
        /// Only the latest worker keeps this manager's completion and cancel handlers; they are
        /// removed from the previous worker before a new one is built.
        /// </summary>
        private BackgroundActionsWorker _worker;
        private TasksProcessLog _log;

        public DistributeCostsWizardManager(DistributeCostsWizardOption wizardOption, DistributeCostsEventArgs args) 
        {
            _configProvider = new ConfigProvider();
            _sdProvider = new SalesDocumentProvider();
            _iStockProvider = new ItemStockProvider();
            // Slashes, colons and spaces in the current time become hyphens, so the log name
            // contains none of them.
            _log = new TasksProcessLog("DistributeCostsWizardManager-" + DateTime.Now.ToString().Replace("/", "-").Replace(":", "-").Replace(" ", "-"));

            _wizardOption = wizardOption;
            _args = args;
            _settings = new DistributeCostsSettings();
            // Loads the stored settings into the same object that every slide receives; it is
            // saved back before each run.
            _configProvider.Get(_settings);

            // Each wizard object takes the bar item at ucount, so ObjectsList and BarItems stay
            // aligned by index; dcsoo_OptionChangedEvent relies on this. For
            // SelectFromDocumentBevor the order is option, documents, headers, details, process
            // and log, at indices 0 to 5.
            var ucount = 0;

            // Only this option lets the user choose the mode on a first slide.
            if (wizardOption == DistributeCostsWizardOption.SelectFromDocumentBevor)
            {
                BarItems.Add(new WizardBarItem(_selectOption, Language.Translate(40412), null));

                var selOption = new DistributeCostsSelectOptionObject(BarItems[ucount++]);
                selOption.OptionChangedEvent += new EventHandler(dcsoo_OptionChangedEvent);
                ObjectsList.Add(selOption);
            }
            
            // Document selection and per-document distribution exist only when documents are
            // picked, either by the user or from the start.
            if (wizardOption == DistributeCostsWizardOption.SelectFromDocumentBevor || wizardOption == DistributeCostsWizardOption.SelectFromAllDocumentsBefore)
            {
                BarItems.Add(new WizardBarItem(_selectDocuments, Language.Translate(40413), null));
                BarItems.Add(new WizardBarItem(_distributeByHeaders, Language.Translate(40414), null));

                var selDoc = new DistributeCostsSelectDocumentsObject(BarItems[ucount++]);
                selDoc.OriginDocumentGuid = _args.OrginDocumentGuid;
                ObjectsList.Add(selDoc);

                var dbcHeaders = new DistributeCostsHeadersObject(BarItems[ucount++]);
                dbcHeaders.OpenSlideDetails += new EventHandler(dcho_OpenSlideDetails);
                ObjectsList.Add(dbcHeaders);
            }

            // The details, process and log steps exist for every option and always come last, in
            // this order.
            BarItems.Add(new WizardBarItem(_distributeByDetails, Language.Translate(40415), null));
            BarItems.Add(new WizardBarItem("process_viewer", Language.Translate(40416), Language.Translate(40417)));
            BarItems.Add(new WizardBarItem("log_viewer", Language.Translate(40418), Language.Translate(40419)));

            var dcDetails = new DistributeCostsDetailsObject(BarItems[ucount++]);
            ObjectsList.Add(dcDetails);
            ObjectsList.Add(new TasksProcessWizardObject(BarItems[ucount++]));
            ObjectsList.Add(new TasksProcessLogWizardObject(BarItems[ucount++], _log, null));

            // Started from one document, the wizard goes straight to its detail lines, so the
            // details object is filled here with the passed lines and the shipment cost.
            if (wizardOption == DistributeCostsWizardOption.SelectFromDocument)
            {
                dcDetails.SelectedOption = DistributeCostsWizardOption.SelectFromDocument;
                dcDetails.AllDetails = _args.Details;
                dcDetails.TotalCost = _args.TotalShipmentCost;
                dcDetails.DistributeCostsSettings = _settings;
            }
            
            // The dialog opens only after every bar item and object has been registered.
            ShowDialog(Language.Translate(40420), 800, 600, true, true, true);
        }

        /// <summary>
        /// Going back is handled only from the select documents, headers and details slides; on any
        /// other slide the request does nothing.
        /// </summary>
        public override void BarItemRequestPreviousSlide(int index)
        {
            var slideKeyId = Slide.KeyId;

            if(slideKeyId == _selectDocuments || slideKeyId == _distributeByHeaders)
            {
                base.BarItemRequestPreviousSlide(index);
            }
            else if(slideKeyId == _distributeByDetails)
            {
                // The details slide hides the standard navigation when opened from the headers
                // slide; it is shown again and the details slide is dropped from the list, so the
                // slide is rebuilt the next time it opens.
                NavigationPanel.Visibility = Visibility.Visible;
                SlidesList.Remove(getWizardSlide(_distributeByDetails));
                base.BarItemRequestPreviousSlide(index);
            }
        }

        /// <summary>
        /// Each slide prepares the next one before moving on. The headers and details slides start
        /// the background run instead of moving forward normally.
        /// </summary>
        public override void BarItemRequestNextSlide(int index)
        {
            var slideKeyId = Slide.KeyId;

            if (slideKeyId == _selectOption)
            {
                // Choosing SelectFromDocumentBevor on the option slide keeps the default next
                // slide.
                if ((DistributeCostsWizardOption)Slide.Result != DistributeCostsWizardOption.SelectFromDocumentBevor)
                {
                    var selOption = (DistributeCostsSelectOptionObject)getWizardObject(_selectOption);

                    if (selOption != null && _wizardOption != selOption.SelectOption)
                    {
                        _wizardOption = selOption.SelectOption;

                        // Slides built for the old choice are removed from the end back to the
                        // current slide, so the new path starts fresh.
                        for (int i = SlidesList.Count - 1; i > SlidesList.IndexOf(Slide); i--)
                            SlidesList.RemoveAt(i);

                        verifyVisualBarItems();

                        // The target index is redirected: to document selection, or straight to
                        // the details slide filled with the lines from the arguments.
                        if (_wizardOption == DistributeCostsWizardOption.SelectFromAllDocumentsBefore)
                        {
                            var selDoc = (DistributeCostsSelectDocumentsObject)getWizardObject(_selectDocuments);
                            index = ObjectsList.IndexOf(selDoc);
                        }
                        else
                        {
                            var dcDetails = (DistributeCostsDetailsObject)getWizardObject(_distributeByDetails);
                            dcDetails.SelectedOption = _wizardOption;
                            dcDetails.AllDetails = _args.Details;
                            dcDetails.TotalCost = _args.TotalShipmentCost;
                            dcDetails.DistributeCostsSettings = _settings;
                            index = ObjectsList.IndexOf(dcDetails);
                        }
                    }
                }

                base.BarItemRequestNextSlide(index);
            }
            else if (slideKeyId == _selectDocuments)
            {
                // With no selection result, the headers slide keeps its earlier data.
                if(Slide.Result != null)
                {
                    _selectedDocHeaders = (ObservableCollection<DocumentHeaderBE>)Slide.Result;

                    var dcHeaders = (DistributeCostsHeadersObject)getWizardObject(_distributeByHeaders);
                    
                    // AllDocuments is cleared before the headers change, so the slide never pairs
                    // the new headers with documents built for the old ones.
                    dcHeaders.AllDocuments = null;
                    dcHeaders.AllHeaders = _selectedDocHeaders;
                    dcHeaders.TotalCost = _args.TotalDocumentCost;

                    if (dcHeaders.AllHeaders != null)
                    {
                        var document = new DistributeCostsDocument();
                        var bodyDocuments = new List<DocumentBodyBE>();
                        dcHeaders.AllDocuments = new ObservableCollection<DistributeCostsDocument>();

                        var documents = new ObservableCollection<DistributeCostsDocument>();

                        foreach (var documentHeader in dcHeaders.AllHeaders)
                        {
                            // Each header's body lines are read and combined with the header into
                            // a DistributeCostsDocument; headers that cannot be built are left
                            // out.
                            bodyDocuments = _sdProvider.GetAllDocumentBodyOf(documentHeader.DocumentTypeId, documentHeader.SerieId, documentHeader.Number, "DocumentsBodys");
                            document = (DistributeCostsDocument)_sdProvider.BuildFromOldEntities<DistributeCostsDocument>(documentHeader, bodyDocuments, true, false);
                            
                            if(document != null)
                                documents.Add(document);
                        }

                        dcHeaders.AllDocuments = documents;
                    }

                    dcHeaders.DistributeCostsSettings = _settings;
                }

                base.BarItemRequestNextSlide(index);
            }
            else if (slideKeyId == _distributeByHeaders)
            {
                // Settings are saved before the run, so a failed run still keeps the user's
                // choices.
                _configProvider.Save(_settings);

                var dcHeaders = (DistributeCostsHeadersObject)getWizardObject(_distributeByHeaders);

                if (_worker != null)
                {
                    _worker.WorkCompleted -= WorkCompleted;
                    _worker.WorkCanceled -= WorkCanceled;
                }

                _worker = new BackgroundActionsWorker();
                // The flag must be true before actions are queued, because each action checks it
                // when it runs.
                _processStatus = true;

                // All writes go through a clone of the current database in one transaction, which
                // UpdateExtraCosts, RebuildLastAndAverageItemCostPrice or WorkCanceled later roll
                // back, or the completion handler commits.
                _dbContext = Db.CurrentDatabase.Clone();
                _sdProvider = new SalesDocumentProvider(_dbContext);
                _iStockProvider = new ItemStockProvider(_dbContext);
                _iStockProvider.RebuildLastAndAverageCostPriceCompleted += new EventHandler<MultiBackgroundActionsErrorsEventArgs>(_iStockProvider_RebuildLastAndAverageCostPriceCompleted);
                _dbContext.StartTransaction();

                // The set keeps each item key once; for example, three lines of items A, A and B
                // give the rebuild the list A, B.
                var itemsKeyId = new HashSet<string>();

                foreach (var document in dcHeaders.AllDocuments)
                {
                    foreach(var detail in document.Details)
                    {
                        if (!itemsKeyId.Contains(detail.ItemKeyId))
                            itemsKeyId.Add(detail.ItemKeyId);

                        // One action per detail line. The cost price rebuild is queued after all
                        // of them, so it works on the updated costs.
                        _worker.AddAction<SalesDocumentDetail>(UpdateExtraCosts, detail);
                    }
                }

                _updateItemPrice = dcHeaders.UpdateItemPrice;
                _worker.AddAction<Tuple<List<string>, bool>>(RebuildLastAndAverageItemCostPrice, new Tuple<List<string>, bool>(itemsKeyId.ToList(), _updateItemPrice));

                _worker.WorkCompleted += WorkCompleted;
                _worker.WorkCanceled += WorkCanceled;

                // Any earlier worker is cleared from the process viewer before this run is shown
                // there.
                var procView = (TasksProcessWizardObject)getWizardObject("process_viewer");
                procView.Workers.Clear();
                procView.Workers.Add(new KeyValuePair<string,BackgroundActionsWorker>(Language.Translate(40421), _worker));

                NextSlide(ObjectsList.IndexOf(procView));
            }
            else if(slideKeyId == _distributeByDetails)
            {
                _configProvider.Save(_settings);

                var dcDetails = (DistributeCostsDetailsObject)getWizardObject(_distributeByDetails);

                if (_worker != null)
                {
                    _worker.WorkCompleted -= WorkCompleted;
                    _worker.WorkCanceled -= WorkCanceled;
                }

                _worker = new BackgroundActionsWorker();
                _processStatus = true;

                _dbContext = Db.CurrentDatabase.Clone();
                _sdProvider = new SalesDocumentProvider(_dbContext);
                _iStockProvider = new ItemStockProvider(_dbContext);
                _iStockProvider.RebuildLastAndAverageCostPriceCompleted += new EventHandler<MultiBackgroundActionsErrorsEventArgs>(_iStockProvider_RebuildLastAndAverageCostPriceCompleted);
                _dbContext.StartTransaction();

                var itemsKeyId = new HashSet<string>();

                // The same run as for headers, but built from the lines edited on the details
                // slide.
                foreach (var detail in dcDetails.AllDetails)
                {
                    if (!itemsKeyId.Contains(detail.ItemKeyId))
                        itemsKeyId.Add(detail.ItemKeyId);

                    _worker.AddAction<SalesDocumentDetail>(UpdateExtraCosts, detail);
                }

                _updateItemPrice = dcDetails.UpdateItemPrice;
                _worker.AddAction<Tuple<List<string>, bool>>(RebuildLastAndAverageItemCostPrice, new Tuple<List<string>, bool>(itemsKeyId.ToList(), _updateItemPrice));

                _worker.WorkCompleted += WorkCompleted;
                _worker.WorkCanceled += WorkCanceled;

                var procView = (TasksProcessWizardObject)getWizardObject("process_viewer");
                procView.Workers.Clear();
                procView.Workers.Add(new KeyValuePair<string, BackgroundActionsWorker>(Language.Translate(40422), _worker));

                NextSlide(ObjectsList.IndexOf(procView));
            }
        }

        /// <summary>
        /// Runs when the cost price rebuild finishes. Commit, item list refresh and the move to the
        /// log viewer must happen on the UI thread, so a call from another thread is passed to the
        /// dispatcher.
        /// </summary>
        private void _iStockProvider_RebuildLastAndAverageCostPriceCompleted(object sender, MultiBackgroundActionsErrorsEventArgs e)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                CommitTransaction(_dbContext);

                if (_updateItemPrice)
                    DataOperationsManager.OnRefreshEntityList(typeof(ItemBE));

                NextSlide(ObjectsList.IndexOf(getWizardObject("log_viewer")), false, true);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
                {
                    CommitTransaction(_dbContext);

                    if (_updateItemPrice)
                        DataOperationsManager.OnRefreshEntityList(typeof(ItemBE));

                    NextSlide(ObjectsList.IndexOf(getWizardObject("log_viewer")), false, true);
                });
            }
        }

        /// <summary>
        /// Adds controls to the extra panel for the slide that has just loaded.
        /// </summary>
        public override void SlideLoaded()
        {
            var slideKeyId = Slide.KeyId;

            if (slideKeyId == _selectDocuments)
            {
                var dcSelectDocs = (DistributeCostsSelectDocuments)Slide;
                // The select documents slide supplies its own error display through the resource
                // named Errors.
                ExtraPanel.Children.Add((System.Windows.UIElement)dcSelectDocs.FindResource("Errors"));
            }
            else if (slideKeyId == _distributeByDetails)
            {
                // Only when the details slide edits one document from the headers slide does it
                // swap the navigation for OK, which applies the edit, and Cancel, which goes back.
                if (Slide != null && Slide is DistributeCostsDetails && _wizardOption == DistributeCostsWizardOption.SelectFromAllDocumentsBefore)
                {
                    if (_details_ok_Button == null)
                    {
                        _details_ok_Button = new System.Windows.Controls.Button() { Content = Language.Translate(40423), Width = ButtonNext.Width };
                        _details_ok_Button.Click += ApplyNewExtraCostsDetails;
                    }

                    if (_details_cancel_Button == null)
                    {
                        _details_cancel_Button = new System.Windows.Controls.Button() { Content = Language.Translate(40424), Width = ButtonCancel.Width, Margin = ButtonCancel.Margin };
                        _details_cancel_Button.Click += (s, d) => { RequestPreviousSlide(); };
                    }

                    NavigationPanel.Visibility = Visibility.Hidden;
                    ExtraPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    ExtraPanel.Children.Add(_details_ok_Button);
                    ExtraPanel.Children.Add(_details_cancel_Button);
                }
            }
        }

        /// <summary>
        /// Enables or disables the two bar items that follow the option item, which are document
        /// selection and headers because of the index alignment set up in the constructor. Any
        /// other option leaves them unchanged.
        /// </summary>
        private void dcsoo_OptionChangedEvent(object sender, EventArgs e)
        {
            var dcsoo = (DistributeCostsSelectOptionObject)sender;
            var index = ObjectsList.IndexOf(dcsoo);

            if (dcsoo.SelectOption == DistributeCostsWizardOption.SelectFromAllDocumentsBefore)
            {
                BarItems[index + 1].IsEnabled = true;
                BarItems[index + 2].IsEnabled = true;
                verifyVisualBarItems();
            }
            else if (dcsoo.SelectOption == DistributeCostsWizardOption.SelectFromDocument)
            {
                BarItems[index + 1].IsEnabled = false;
                BarItems[index + 2].IsEnabled = false;
                verifyVisualBarItems();
            }
        }

        /// <summary>
        /// Opens the details slide for the document selected on the headers slide.
        /// </summary>
        private void dcho_OpenSlideDetails(object sender, EventArgs e)
        {
            var dcsoo = (DistributeCostsSelectOptionObject)getWizardObject(_selectOption);
            
            // The option object exists only for SelectFromDocumentBevor; otherwise the current
            // option stays.
            if(dcsoo != null)
                _wizardOption = dcsoo.SelectOption;

            var dcHeaders = (DistributeCostsHeadersObject)getWizardObject(_distributeByHeaders);
            var dcDetails = (DistributeCostsDetailsObject)getWizardObject(_distributeByDetails);

            dcDetails.SelectedOption = _wizardOption;
            // The slide gets clones of the document's lines, so its edits leave the document
            // untouched until OK applies them.
            dcDetails.AllDetails = new ObservableCollection<SalesDocumentDetail>(((ItemTransactionDocument)dcHeaders.SelectedDocument).Details.Select(x => x.Clone()));

            dcDetails.TotalCost = dcHeaders.SelectedDocument.ExtraCost;
            dcDetails.DistributeCostsSettings = _settings;

            NextSlide(ObjectsList.IndexOf(dcDetails));
        }

        /// <summary>
        /// OK handler of the details slide: writes the edited lines back to the selected document
        /// and returns to the headers slide.
        /// </summary>
        private void ApplyNewExtraCostsDetails(object sender, RoutedEventArgs e)
        {
            var dcDetails = (DistributeCostsDetailsObject)getWizardObject(_distributeByDetails);
            var dcHeaders = (DistributeCostsHeadersObject)getWizardObject(_distributeByHeaders);

            ((ItemTransactionDocument)dcHeaders.SelectedDocument).Details.Clear();
            ((ItemTransactionDocument)dcHeaders.SelectedDocument).Details = dcDetails.AllDetails;
            // The document's extra cost becomes the sum over its lines; for example, lines with
            // 2.50 and 7.50 give 10.00.
            dcHeaders.SelectedDocument.ExtraCost = dcDetails.AllDetails.Sum(x => x.ExtraCost);
            // Raised so the headers slide shows the changed document.
            dcHeaders.RaisePropertyChanged("SelectedDocument");

            RequestPreviousSlide();
            NavigationPanel.Visibility = Visibility.Visible;
        }

        #region background actions

        /// <summary>
        /// Runs on the worker for one line. Once a line fails, the transaction is rolled back and
        /// the cleared flag makes every later action and the commit do nothing.
        /// </summary>
        private void UpdateExtraCosts(SalesDocumentDetail obj)
        {
            if (_processStatus)
            {
                try
                {
                    _sdProvider.UpdateExtraCost(_args.OrginDocumentGuid, obj);
                    _log.Add(new TasksProcessLogLine(Language.Translate(40420), Language.Translate(40425), Language.Translate(40426), obj.ItemKeyId, null));
                }
                catch (Exception ex)
                {
                    _log.Add(new TasksProcessLogLine(Language.Translate(40420), Language.Translate(40425), Language.Translate(40427), obj.ItemKeyId, ex.Message));

                    _processStatus = false;
                    _dbContext.RollbackTransaction();
                }
            }
        }

        /// <summary>
        /// Rebuilds last and average cost prices for the collected item keys, passing the
        /// update-price flag. A failure rolls back the transaction as UpdateExtraCosts does.
        /// </summary>
        private void RebuildLastAndAverageItemCostPrice(Tuple<List<string>, bool> obj)
        {
            if (_processStatus)
            {
                try
                {
                    _iStockProvider.RebuildLastAndAverageCostPrice(obj);
                    _log.Add(new TasksProcessLogLine(Language.Translate(40428), Language.Translate(40429), Language.Translate(40426), "", null));
                }
                catch (Exception ex)
                {
                    _log.Add(new TasksProcessLogLine(Language.Translate(40428), Language.Translate(40429), Language.Translate(40427), "", ex.Message));

                    _processStatus = false;
                    _dbContext.RollbackTransaction();
                }
            }
        }

        /// <summary>
        /// Commits only if no action failed. A commit error is caught and its message goes into the
        /// log line; an empty message selects the success text.
        /// </summary>
        private void CommitTransaction(DbUniversal obj)
        {
            if (_processStatus)
            {
                var message = "";

                try
                {
                    obj.CommitTransaction();
                }
                catch (Exception ex)
                {
                    message = ex.Message;
                }

                _log.Add(new TasksProcessLogLine(Language.Translate(40420), Language.Translate(40430), string.IsNullOrEmpty(message) ? Language.Translate(40426) : Language.Translate(40427), message, null));
            }
        }

        #endregion

        #region working

        /// <summary>
        /// On success the move to the log viewer comes from the rebuild completion handler. Here it
        /// happens only after a failure, when that path is skipped.
        /// </summary>
        private void WorkCompleted(object sender, EventArgs e)
        {
            WriteLogResume("\n" + Language.Translate(40431));

            if (!_processStatus)
                NextSlide(ObjectsList.IndexOf(getWizardObject("log_viewer")), false, true);
        }

        /// <summary>
        /// Canceling discards every write of the run by rolling back the open transaction.
        /// </summary>
        private void WorkCanceled(object sender, EventArgs e)
        {
            if (_dbContext != null)
                _dbContext.RollbackTransaction();

            WriteLogResume("\n" + Language.Translate(40432) + "\t" + Language.Translate(40433));
        }

        /// <summary>
        /// Writes the summary: the log file path, a line whose text depends on the wizard option
        /// and on whether any line failed, then the caller's text.
        /// </summary>
        private void WriteLogResume(string str)
        {
            _log.LogResume.Add(Language.Translate(40435) + "\t" + _log.LogFile);

            var message = "";

            // True when no detailed line carries the status text that the catch blocks record;
            // then text 40436 is used, otherwise text 40437.
            var withErrors = _log.LogDetailed.Count(x => x.Status == Language.Translate(40427)) == 0;

            if (_wizardOption == DistributeCostsWizardOption.SelectFromAllDocumentsBefore)
                message = "\n" + Language.Translate(40420);
            else
                message = "\n" + Language.Translate(40434);

            if (withErrors)
                _log.LogResume.Add(message + " " + Language.Translate(40436));
            else
                _log.LogResume.Add(message + " " + Language.Translate(40437));

            _log.LogResume.Add(str);

            _log.WriteResume();
        }

        #endregion
    }
}
