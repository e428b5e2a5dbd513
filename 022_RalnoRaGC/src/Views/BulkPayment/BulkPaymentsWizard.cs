/*
 * Drives a six-step bulk payment wizard: pending documents, setup, account matching, preview,
 * processing and print options. The constructor fills BarItems and ObjectsList in the same order,
 * so index i in one list and index i in the other are the same step. The navigation overrides skip
 * the account-match step whenever the setup object reports that no matching is needed. The setup
 * object's change event enables or disables that step and inserts or removes its slide. Before the
 * preview and process slides are used, values from setup, pending documents, account matching and
 * preview are copied into their args. After processing, a print button queues every saved receipt,
 * for each chosen layout option, on a background worker.
 */
namespace RalnoRa.GC.Views.BulkPayment
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using RalnoRa.Entities;
    using RalnoRa.Framework;
    using RalnoRa.GC.Core.Presenter;
    using RalnoRa.GC.Core.Utils;
    using RalnoRa.GC.Printing;
    using RalnoRa.GC.Properties;
    using RalnoRa.GC.Views.Wizard;
    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;
    using RalnoRa.Utils.Printing;

    /// <summary>
    /// This class represents the Bulk Payments Wizard
    /// </summary>
    public class BulkPaymentsWizard : WizardManager
    {
        /// <summary>
        /// Every lookup below finds objects, bar items and slides by comparing their KeyId with
        /// these constants, so each constant must match the key of the bar item its object is built
        /// from.
        /// </summary>
        private const string _documentKeyId = "BulkPaymentPendingDocuments";
        private const string _setupKeyId = "BulkPaymentSetup";
        private const string _accountMatchKeyId = "BulkPaymentAccountMatch";
        private const string _previewKeyId = "BulkPaymentPreview";
        private const string _processKeyId = "BulkPaymentProcess";
        private const string _printKeyId = "print_options";

        /// <summary>
        /// Held directly so the process step can read the preview's ReceiptDocuments without
        /// searching ObjectsList.
        /// </summary>
        private BulkPaymentPreviewObject preview;

        /// <summary>
        /// Recipient choices from the e-mail prompt in PrintReceipts, read later by every queued
        /// PrintReceiptDocument action; it is null until the first print.
        /// </summary>
        private List<MessageMultipleOption> results;
        /// <summary>
        /// Cached so that when account matching is turned back on, the same slide instance is
        /// reinserted instead of a new one being created.
        /// </summary>
        private IWizardSlide _accountMatchSlide;
        /// <summary>
        /// Created on the first load of the print slide and reused on later loads.
        /// </summary>
        private Button _printButton;
        private LayoutPresenter _layoutPresenter = new LayoutPresenter();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="BulkPaymentsWizard"/> class
        /// </summary>
        public BulkPaymentsWizard()
        {
            this.BarItems.Add(new WizardBarItem(BulkPaymentsWizard._documentKeyId, Language.Translate(41119), null));
            this.BarItems.Add(new WizardBarItem(BulkPaymentsWizard._setupKeyId, Language.Translate(41120), null));
            this.BarItems.Add(new WizardBarItem(BulkPaymentsWizard._accountMatchKeyId, Language.Translate(41121), null));
            this.BarItems.Add(new WizardBarItem(BulkPaymentsWizard._previewKeyId, Language.Translate(41122), null));
            this.BarItems.Add(new WizardBarItem(BulkPaymentsWizard._processKeyId, Language.Translate(41123), null));
            this.BarItems.Add(new WizardBarItem(BulkPaymentsWizard._printKeyId, Language.Translate(41124), null));

            // The objects are added in BarItems order, which keeps the lists parallel;
            // RequestPreviousSlide indexes BarItems with a position computed from ObjectsList.
            var setup = new BulkPaymentSetupObject(this.BarItems[1]);
            this.preview = new BulkPaymentPreviewObject(this.BarItems[3]);
            this.ObjectsList.Add(new BulkPaymentPendingDocumentsObject(this.BarItems[0]));
            this.ObjectsList.Add(setup);
            this.ObjectsList.Add(new BulkPaymentAccountMatchObject(this.BarItems[2]));
            this.ObjectsList.Add(this.preview);
            this.ObjectsList.Add(new BulkPaymentProcessObject(this.BarItems[4], this));
            // The print step starts with a single layout option aimed at the receipt document
            // layout path.
            this.ObjectsList.Add(new PrintingOptionsWizardObject(this.BarItems[5])
            {
                Args = new PrintLayoutOptsRequestEventArgs(RalnoRa.GC.Core.Utils.Extensions.GetLayoutPath(typeof(ReceiptDocument)))
                {
                    PrintLayoutOpts = new List<PrintLayoutOpt>(1)
                        { new PrintLayoutOpt(1, null, null, true, false, false, null) }
                }
            });

            // Subscribed before the dialog is shown so that changes made on the setup slide can
            // switch the account-match step on or off.
            setup.AccountMatchChangedEvent += new EventHandler(this.setup_AccountMatchChangedEvent);

            this.ShowDialog(Language.Translate(41125), 800, 400, true, true, true);
        }

        /// <summary>
        /// Move to the previous slide
        /// </summary>
        public override void RequestPreviousSlide()
        {
            // Example: on the preview (index 3), previousIndex is 2, the account-match step; if
            // setup needs no matching, it drops to 1, so the user lands on setup.
            int previousIndex = this.ObjectsList.FindIndex(x => x.KeyId == this.Slide.KeyId) - 1;
            if (this.BarItems[previousIndex].KeyId == BulkPaymentsWizard._accountMatchKeyId)
            {
                BulkPaymentSetupObject setup = (BulkPaymentSetupObject)this.ObjectsList.FirstOrDefault(x => x.KeyId == BulkPaymentsWizard._setupKeyId);

                if (!setup.needsAccountMatching())
                {
                    --previousIndex;
                }
            }

            this.BarItemRequestPreviousSlide(previousIndex);
        }

        /// <summary>
        /// Go to the previous slide acording to the index specified
        /// </summary>
        /// <param name="index">Slide number to go</param>
        public override void BarItemRequestPreviousSlide(int index)
        {
            // The branch depends on the slide being left, not on the target. Backing out of the
            // first (documents) slide falls to default and does nothing. The second argument is
            // false only when the target is index 0.
            switch (this.Slide.KeyId)
            {
                case BulkPaymentsWizard._setupKeyId:
                case BulkPaymentsWizard._accountMatchKeyId:
                case BulkPaymentsWizard._previewKeyId:
                case BulkPaymentsWizard._processKeyId:
                    {
                        this.PreviousSlide(index, index != 0, true, false, this.BarItems[index].KeyId);
                        break;
                    }
                // From the print options slide, the user may only go back to the process slide;
                // any other target is ignored. The Count check keeps too large an index from
                // reaching BarItems.
                case BulkPaymentsWizard._printKeyId:
                    {
                        if (BarItems.Count > index && BarItems[index].KeyId == BulkPaymentsWizard._processKeyId)
                            this.PreviousSlide(index,false, true, true, this.BarItems[index].KeyId);
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Move to the next slide
        /// </summary>
        public override void RequestNextSlide()
        {
            // From setup, the target is chosen by key rather than by position. Example: setup is
            // index 1; without matching the wizard jumps to the preview at index 3, skipping index
            // 2.
            if (this.Slide.KeyId == BulkPaymentsWizard._setupKeyId)
            {
                BulkPaymentSetupObject setup = (BulkPaymentSetupObject)this.ObjectsList.FirstOrDefault(x => x.KeyId == BulkPaymentsWizard._setupKeyId);

                if (setup.needsAccountMatching())
                {
                    this.BarItemRequestNextSlide(this.ObjectsList.FindIndex(x => x.KeyId == BulkPaymentsWizard._accountMatchKeyId));
                }
                else
                {
                    this.BarItemRequestNextSlide(this.ObjectsList.FindIndex(x => x.KeyId == BulkPaymentsWizard._previewKeyId));
                }
            }
            else
            {
                // Every other slide advances by one position, for example from pending documents
                // (0) to setup (1).
                this.BarItemRequestNextSlide(this.ObjectsList.FindIndex(x => x.KeyId == this.Slide.KeyId) + 1);
            }
        }

        /// <summary>
        /// Go to the next slide acording to the index specified
        /// </summary>
        /// <param name="index">Slide number to go</param>
        public override void BarItemRequestNextSlide(int index)
        {
            // The preview's args are rebuilt from the current setup on every entry, so setup
            // changes made after an earlier visit are picked up. They are set before
            // base.BarItemRequestNextSlide moves to the slide.
            switch (this.ObjectsList[index].KeyId)
            {
                case BulkPaymentsWizard._previewKeyId:
                    {
                        BulkPaymentSetupObject setup = (BulkPaymentSetupObject)this.ObjectsList.FirstOrDefault(x => x.KeyId == BulkPaymentsWizard._setupKeyId);
                        BulkPaymentPreviewArgs args = new BulkPaymentPreviewArgs();

                        args.CreateDate = setup.CreateDate;
                        args.DocumentType = setup.SelectedDocType;
                        args.PaymentType = setup.SelectedPaymentType;
                        args.Series = setup.SelectedSeries;

                        BulkPaymentPreviewObject slide = (BulkPaymentPreviewObject)this.ObjectsList[index];
                        slide.SetArgs(args);

                        BulkPaymentPendingDocumentsObject docuemnts = (BulkPaymentPendingDocumentsObject)this.ObjectsList.FirstOrDefault(x => x.KeyId == BulkPaymentsWizard._documentKeyId);
                        slide.SetDetails(docuemnts.ReceiptDocuments);
                        break;
                    }

                default:
                    {
                        break;
                    }
            }

            base.BarItemRequestNextSlide(index);
        }

        /// <summary>
        /// What happens when the slide is Loaded
        /// </summary>
        public override void SlideLoaded()
        {
            switch (this.Slide.KeyId)
            {
                case BulkPaymentsWizard._accountMatchKeyId:
                    {
                        // Collects the distinct entity keys of the details the pending documents
                        // slide returned. Example: details for entities A, A and B give the list
                        // [A, B].
                        HashSet<string> entityKeys = new HashSet<string>();

                        foreach (ReceiptDocumentDetail detail in ((IEnumerable<ReceiptDocumentDetail>)this.SlidesList.FirstOrDefault(x => x.KeyId == BulkPaymentsWizard._documentKeyId).Result))
                        {
                            if (!entityKeys.Contains(detail.EntityKeyId))
                            {
                                entityKeys.Add(detail.EntityKeyId);
                            }
                        }

                        var accountMatch = (BulkPaymentAccountMatchObject)this.ObjectsList.FirstOrDefault(x => x.KeyId == BulkPaymentsWizard._accountMatchKeyId);

                        accountMatch.SetEntityKeys(entityKeys.ToList());
                        // The account-match step also receives the payment mechanism of the
                        // payment type currently selected in setup.
                        accountMatch.SetPaymentTypeMechanishm(((BulkPaymentSetupObject)this.ObjectsList.FirstOrDefault(x => x.KeyId == BulkPaymentsWizard._setupKeyId)).SelectedPaymentType.PaymentMechanism);
                        break;
                    }
                case BulkPaymentsWizard._processKeyId:
                    {
                        var setup = (BulkPaymentSetupObject)this.ObjectsList.FirstOrDefault(x => x.KeyId == BulkPaymentsWizard._setupKeyId);

                        var args = new BulkPaymentProcessArgs();

                        // Matching data is only passed when the account-match bar item is enabled,
                        // the same flag setup_AccountMatchChangedEvent keeps in step with
                        // needsAccountMatching; otherwise args.AccountMatching keeps its default.
                        if (this.BarItems.FirstOrDefault(x => x.KeyId == BulkPaymentsWizard._accountMatchKeyId).IsEnabled)
                        {
                            args.AccountMatching = ((BulkPaymentAccountMatchObject)this.ObjectsList.FirstOrDefault(x => x.KeyId == BulkPaymentsWizard._accountMatchKeyId)).AccountMatching;
                        }
                        args.CreateDate = setup.CreateDate;
                        args.DocumentType = setup.SelectedDocType;
                        args.PaymentType = setup.SelectedPaymentType;
                        // The receipt details come from the pending documents step, while the
                        // documents come from the preview.
                        args.ReceiptDetails = ((BulkPaymentPendingDocumentsObject)this.ObjectsList.FirstOrDefault(x => x.KeyId == BulkPaymentsWizard._documentKeyId)).ReceiptDocuments;
                        args.Documents = this.preview.ReceiptDocuments;
                        args.Series = setup.SelectedSeries;
                        args.DebtorAccount = setup.SelectedBankAccount;

                        var processObj = (BulkPaymentProcessObject)this.ObjectsList.FirstOrDefault(x => x.KeyId == BulkPaymentsWizard._processKeyId);
                        processObj.SetArgs(args);

                        var printObj = (PrintingOptionsWizardObject)this.ObjectsList.Find(x => x.KeyId == BulkPaymentsWizard._printKeyId);
                        // Find can return null, so the print defaults from the setup's document
                        // type are only applied when the print object is present.
                        printObj?.SetPrintDefaults(setup.SelectedDocType);

                        // The panel is cleared before the process slide's extra buttons are added,
                        // so buttons from earlier slides do not remain beside them.
                        this.Slider.ExtraPanel.Children.Clear();
                        this.Slide.ExtraButtons.ForEach(x => this.Slider.ExtraPanel.Children.Add(x));
                        break;
                    }
                case BulkPaymentsWizard._printKeyId:
                    {
                        if (this.Slide is PrintingOptionsWizardSlide)
                        {
                            if (_printButton == null)
                            {
                                _printButton = new Button() { Content = Language.Translate(41126), Width = 110 };
                                this._printButton.Click += PrintReceipts;
                            }

                            // Printing is only possible once processing has saved at least one
                            // document; the same button instance is added to ExtraPanel on each
                            // load of the print slide.
                            _printButton.IsEnabled = ((BulkPaymentProcessObject)this.ObjectsList.FirstOrDefault(x => x.KeyId == BulkPaymentsWizard._processKeyId)).SavedDocuments.Count > 0 ? true : false;

                            this.ExtraPanel.Children.Add(_printButton);
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        private void PrintReceipts(object sender, EventArgs e)
        {
            // Only a print options slide whose Result is an ObservableCollection<PrintLayoutOpt>
            // leads to printing; anything else does nothing.
            if (this.Slide != null && this.Slide is PrintingOptionsWizardSlide)
            {
                object res = ((PrintingOptionsWizardSlide)this.Slide).Result;
                if (res != null && res is ObservableCollection<PrintLayoutOpt>)
                {
                    var opts = (ObservableCollection<PrintLayoutOpt>)res;
                    var worker = new BackgroundActionsWorker();

                    this.results = new List<MessageMultipleOption>();
                    // The recipient prompt appears at most once, as soon as any option sends mail.
                    // Ids 1 to 3 are matched in PrintReceiptDocument to Email1, ContactEmail and
                    // Email2, with option 1 preselected. If no option sends mail, results stays an
                    // empty list.
                    foreach (var opt in opts)
                    {
                        if (opt.SendToMail)
                        {
                            List<MessageMultipleOption> emailOptions = new List<MessageMultipleOption>();
                            emailOptions.Add(new MessageMultipleOption(1, true, Language.Translate(39413)));
                            emailOptions.Add(new MessageMultipleOption(2, false, Language.Translate(39414)));
                            emailOptions.Add(new MessageMultipleOption(3, false, Language.Translate(39415)));

                            this.results = MessageDispatcher.ShowMultipleOptionsMessage(false, Language.Translate(39416), Language.Translate(39417), emailOptions);
                            break;
                        }
                    }

                    // One action is queued per option per saved document, so 2 options and 5 saved
                    // receipts give 10 actions, all started by the single Run call.
                    foreach (var opt in opts)
                    {
                        var processObj = (BulkPaymentProcessObject)this.ObjectsList.FirstOrDefault(x => x.KeyId == BulkPaymentsWizard._processKeyId);
                        foreach (var rr in processObj.SavedDocuments)
                        {
                            worker.AddAction(this.PrintReceiptDocument, new KeyValuePair<PrintLayoutOpt, ReceiptDocument>(opt, rr), "");
                        }
                    }

                    worker.Run();
                }
            }
        }

        /// <summary>
        /// Runs once for each queued action. Any exception is caught and logged here, so it does
        /// not reach the worker.
        /// </summary>
        private void PrintReceiptDocument(KeyValuePair<PrintLayoutOpt, ReceiptDocument> info)
        {
            try
            {
                var doInfo = info.Key;
                var document = info.Value;
                var printSettings = doInfo.ToSettings(true, true, true);
                Layout layout = doInfo.Layout;

                // Layout content is filled only when missing and stored back on the option. Later
                // actions that share the same PrintLayoutOpt then find Content already set.
                if (layout.Content == null)
                {
                    _layoutPresenter.FillContent(ref layout);
                }

                doInfo.Layout = layout;

                if (doInfo.PrintToPrinter)
                {
                    PrintEngine.Print(document, doInfo.Layout, printSettings);
                }

                // Both PDF output and mailing go through EmailOrExportDocument, so an option with
                // both flags set makes only one call for each document.
                if (doInfo.PrintToPdf || doInfo.SendToMail)
                {
                    List<string> emailTo = new List<string>();
                    // Each chosen option adds the addresses from its entity field, split on ';'
                    // with empty entries dropped. Example: "p;;q" gives two recipients. The same
                    // option list applies to every document.
                    if (this.results != null && this.results.Count > 0)
                    {
                        foreach (var opt in this.results)
                        {
                            if (opt.Id == 1 && !string.IsNullOrEmpty(document.Entity.Email1))
                            {
                                emailTo.AddRange(document.Entity.Email1.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                            }
                            // Option 2 takes the entity's contact e-mail, split the same way.
                            if (opt.Id == 2 && !string.IsNullOrEmpty(document.Entity.ContactEmail))
                            {
                                emailTo.AddRange(document.Entity.ContactEmail.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                            }
                            if (opt.Id == 3 && !string.IsNullOrEmpty(document.Entity.Email2))
                            {
                                emailTo.AddRange(document.Entity.Email2.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                            }
                        }
                    }

                    // An empty recipient list is passed on as null rather than as an empty list.
                    if (emailTo != null && emailTo.Count == 0)
                    {
                        emailTo = null;
                    }

                    document.EmailOrExportDocument(doInfo, null, "tmpReceipts", emailTo, null, true, false, false, null);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Hides Previous and disables the other buttons while processing runs. UnLockAfterProcess
        /// re-enables Next, Cancel and Finish but leaves Previous collapsed, so going back is not
        /// offered after processing.
        /// </summary>
        internal void LockForProcess()
        {
            this.ButtonPrevious.Visibility = Visibility.Collapsed;
            this.ButtonNext.IsEnabled = this.ButtonCancel.IsEnabled = this.ButtonFinish.IsEnabled = false;
        }

        internal void UnLockAfterProcess()
        {
            this.ButtonNext.IsEnabled = this.ButtonCancel.IsEnabled = this.ButtonFinish.IsEnabled = true;
        }
        
        /// <summary>
        /// Keeps the account-match step in line with setup. The bar item's IsEnabled follows
        /// needsAccountMatching. When enabled, the payment mechanism is refreshed and the cached
        /// slide is created once and inserted at position 2 (after documents and setup) if it is
        /// absent. When disabled, any existing slide is removed.
        /// </summary>
        private void setup_AccountMatchChangedEvent(object sender, EventArgs e)
        {
            if (sender != null && sender is BulkPaymentSetupObject)
            {
                var accountMatch = (BulkPaymentAccountMatchObject)this.ObjectsList.FirstOrDefault(x => x.KeyId == BulkPaymentsWizard._accountMatchKeyId);

                accountMatch.BarItem.IsEnabled = ((BulkPaymentSetupObject)sender).needsAccountMatching();

                IWizardSlide slide = this.SlidesList.FirstOrDefault(x => x.KeyId == BulkPaymentsWizard._accountMatchKeyId);

                if (accountMatch.BarItem.IsEnabled)
                {
                    accountMatch.SetPaymentTypeMechanishm(((BulkPaymentSetupObject)this.ObjectsList.FirstOrDefault(x => x.KeyId == BulkPaymentsWizard._setupKeyId)).SelectedPaymentType.PaymentMechanism);

                    if (this._accountMatchSlide == null)
                    {
                        this._accountMatchSlide = accountMatch.CreateNew();
                    }

                    if (slide == null)
                    {
                        this.SlidesList.Insert(2, this._accountMatchSlide);
                    }
                }
                else if (slide != null)
                {
                    this.SlidesList.Remove(slide);
                }
            }
        }
    }
}
