/*
 * Builds the consent status panel for an entity. Its text and hyperlinks depend on the view
 * model's Model.EntityConsentmentStatus and on whether SolroMex reports the GDPR_Consentment_Forms
 * module as active. Setting ViewModel moves three event subscriptions from the old view model to
 * the new one, makes the new one the DataContext and rebuilds the panel; a later "Model" property
 * change rebuilds it again. Each hyperlink carries a keyword as its NavigateUri, and one shared
 * handler turns that keyword into a view-model call. The view model raises events that ask this
 * control to open dialogs: a digital archive followed by a question selector, or a window listing
 * consent responses.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.GC.Views.CustomControls;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.UserControls
{
    /// <summary>
    /// Interaction logic for EntityConsentmentUC.xaml
    /// </summary>
    public partial class EntityConsentmentUC : UserControl
    {
        EntityConsentmentUCViewModel _viewModel;

        public EntityConsentmentUCViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                // Detaching from the previous view model stops it from calling into this control
                // after it has been replaced.
                if (_viewModel != null)
                {
                    _viewModel.PropertyChanged -= _viewModel_PropertyChanged;
                    _viewModel.RequestConsentmentQuestionFileAdd -= RequestConsentmentQuestionFileAdd;
                    _viewModel.SeeEntityConsentmentResponseRequest -= _viewModel_SeeEntityConsentmentResponseRequest;
                }
                _viewModel = value;
                this.DataContext = _viewModel;
                // LoadGDPRPanel reads DataContext, so DataContext must be assigned before this
                // call.
                LoadGDPRPanel();
                // value must not be null: these subscriptions dereference it.
                _viewModel.PropertyChanged += _viewModel_PropertyChanged;
                _viewModel.RequestConsentmentQuestionFileAdd += RequestConsentmentQuestionFileAdd;
                _viewModel.SeeEntityConsentmentResponseRequest += _viewModel_SeeEntityConsentmentResponseRequest;

            }
        }

        void _viewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to "Model" rebuilds the panel; other property changes leave it as it
            // is.
            if (e.PropertyName == "Model")
            {
                LoadGDPRPanel();
            }
        }
        public EntityConsentmentUC()
        {
            InitializeComponent();
        }
        ~EntityConsentmentUC()
        {
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= _viewModel_PropertyChanged;
                _viewModel.RequestConsentmentQuestionFileAdd -= RequestConsentmentQuestionFileAdd;
                _viewModel.SeeEntityConsentmentResponseRequest -= _viewModel_SeeEntityConsentmentResponseRequest;
            }
        }

        /// <summary>
        /// Rebuilds GDPRTExtBlock from scratch. It writes translated text runs, line breaks and
        /// keyword hyperlinks according to the consent state.
        /// </summary>
        private void LoadGDPRPanel()
        {
            // With no DataContext the method returns before clearing, so whatever inlines are
            // already there stay.
            if (this.DataContext == null)
                return;

            // Reloads _viewModel from DataContext, so the panel follows whatever view model
            // DataContext holds, even one set without the ViewModel property.
            _viewModel = ((EntityConsentmentUCViewModel)this.DataContext);

            Hyperlink h = null;
            Hyperlink h1 = null;
            Hyperlink h2 = null;
            // Clearing first makes each rebuild replace the panel content instead of adding to it.
            GDPRTExtBlock.Inlines.Clear();

            // A null Model is shown as Undefined. A state value not handled by the switch below
            // leaves the panel empty.
            var state = RalnoRa.Utils.EntityConsentmentState.Undefined;
            if (_viewModel.Model != null)
                state = _viewModel.Model.EntityConsentmentStatus;

            switch (state)
            {
                // With the module active, this adds "print" and "addFile" links on one line and a
                // "digitalSignature" link on the next; without it, it adds only an "addFile" link.
                case RalnoRa.Utils.EntityConsentmentState.Undefined:
                    GDPRTExtBlock.Inlines.Add(Language.Translate(43644));
                    GDPRTExtBlock.Inlines.Add(new LineBreak());
                    GDPRTExtBlock.Inlines.Add(Language.Translate(43645) + " ");

                    if (SolroMex.IsModuleActive(License.LicenseModules.GDPR_Consentment_Forms))
                    {
                        h = new Hyperlink(new Run(Language.Translate(43646)))
                        {
                            NavigateUri =
                               new Uri("print", UriKind.RelativeOrAbsolute)
                        };
                        h.RequestNavigate += ConsenttmentHyperlinkClicked;
                        GDPRTExtBlock.Inlines.Add(h);
                        GDPRTExtBlock.Inlines.Add(" " + Language.Translate(43647) + " ");
                        h1 = new Hyperlink(new Run(Language.Translate(43648)))
                        {
                            NavigateUri =
                               new Uri("addFile", UriKind.RelativeOrAbsolute)
                        };
                        h1.RequestNavigate += ConsenttmentHyperlinkClicked;
                        GDPRTExtBlock.Inlines.Add(h1);

                        GDPRTExtBlock.Inlines.Add(new LineBreak());

                        GDPRTExtBlock.Inlines.Add(Language.Translate(43649) + " ");
                        h2 = new Hyperlink(new Run(Language.Translate(43650)))
                        {
                            NavigateUri =
                               new Uri("digitalSignature", UriKind.RelativeOrAbsolute)
                        };
                        h2.RequestNavigate += ConsenttmentHyperlinkClicked;
                        GDPRTExtBlock.Inlines.Add(h2);
                        GDPRTExtBlock.Inlines.Add(" " + Language.Translate(43651));
                    }
                    else
                    {
                        GDPRTExtBlock.Inlines.Add(Language.Translate(43652) + " ");
                        h = new Hyperlink(new Run(Language.Translate(43653)))
                        {
                            NavigateUri =
                               new Uri("addFile", UriKind.RelativeOrAbsolute)
                        };
                        h.RequestNavigate += ConsenttmentHyperlinkClicked;
                        GDPRTExtBlock.Inlines.Add(h);
                    }
                    break;
                // Agreed uses a different first line from Undefined but builds the same links
                // under the same module check.
                case RalnoRa.Utils.EntityConsentmentState.Agreed:
                    GDPRTExtBlock.Inlines.Add(Language.Translate(43654));
                    GDPRTExtBlock.Inlines.Add(new LineBreak());
                    GDPRTExtBlock.Inlines.Add(Language.Translate(43645));
                    if (SolroMex.IsModuleActive(License.LicenseModules.GDPR_Consentment_Forms))
                    {
                        h = new Hyperlink(new Run(Language.Translate(43646)))
                        {
                            NavigateUri =
                               new Uri("print", UriKind.RelativeOrAbsolute)
                        };
                        h.RequestNavigate += ConsenttmentHyperlinkClicked;
                        GDPRTExtBlock.Inlines.Add(h);
                        GDPRTExtBlock.Inlines.Add(" " + Language.Translate(43647) + " ");
                        h1 = new Hyperlink(new Run(Language.Translate(43648)))
                        {
                            NavigateUri =
                               new Uri("addFile", UriKind.RelativeOrAbsolute)
                        };
                        h1.RequestNavigate += ConsenttmentHyperlinkClicked;
                        GDPRTExtBlock.Inlines.Add(h1);

                        GDPRTExtBlock.Inlines.Add(new LineBreak());

                        GDPRTExtBlock.Inlines.Add(Language.Translate(43649) + " ");
                        h2 = new Hyperlink(new Run(Language.Translate(43650)))
                        {
                            NavigateUri =
                               new Uri("digitalSignature", UriKind.RelativeOrAbsolute)
                        };
                        h2.RequestNavigate += ConsenttmentHyperlinkClicked;
                        GDPRTExtBlock.Inlines.Add(h2);
                        GDPRTExtBlock.Inlines.Add(" " + Language.Translate(43651));
                    }
                    else
                    {
                        GDPRTExtBlock.Inlines.Add(" " + Language.Translate(43652));
                        h = new Hyperlink(new Run(Language.Translate(43653)))
                        {
                            NavigateUri =
                               new Uri("addFile", UriKind.RelativeOrAbsolute)
                        };
                        h.RequestNavigate += ConsenttmentHyperlinkClicked;
                        GDPRTExtBlock.Inlines.Add(h);
                    }
                    break;
                // Refused shows text only, with no links.
                case RalnoRa.Utils.EntityConsentmentState.Refused:
                    GDPRTExtBlock.Inlines.Add(Language.Translate(43656));
                    break;
                // Revoked offers a single "moreInfo" link, which opens ShowEntityConsentment.
                case RalnoRa.Utils.EntityConsentmentState.Revoked:
                    GDPRTExtBlock.Inlines.Add(Language.Translate(43657) + " ");
                    h = new Hyperlink(new Run(Language.Translate(43658)))
                    {
                        NavigateUri =
                            new Uri("moreInfo", UriKind.RelativeOrAbsolute)
                    };
                    h.RequestNavigate += ConsenttmentHyperlinkClicked;
                    GDPRTExtBlock.Inlines.Add(h);
                    break;
                case RalnoRa.Utils.EntityConsentmentState.Forgetness:
                    GDPRTExtBlock.Inlines.Add(Language.Translate(43659) + " ");
                    // The link that shows the forgetfulness reason appears only when the reason
                    // has non-whitespace text; otherwise fixed translated text is shown.
                    if (string.IsNullOrWhiteSpace(_viewModel.Model.ForgetfulnessReason))
                    {
                        GDPRTExtBlock.Inlines.Add(Language.Translate(43660));
                    }
                    else
                    {
                        h = new Hyperlink(new Run(Language.Translate(43661)))
                        {
                            NavigateUri =
                               new Uri("showforgetfullness", UriKind.RelativeOrAbsolute)
                        };
                        h.RequestNavigate += ConsenttmentHyperlinkClicked;
                        GDPRTExtBlock.Inlines.Add(h);
                        GDPRTExtBlock.Inlines.Add(" " + Language.Translate(43662));
                    }
                    break;
            }
        }

        private void ConsenttmentHyperlinkClicked(object sender, RequestNavigateEventArgs e)
        {
            // For these relative URIs ToString returns the keyword given when the link was built.
            // A keyword not listed here does nothing.
            switch (e.Uri.ToString())
            {
                case "print":
                    _viewModel.PrintConsentmentForm();
                    break;
                case "addFile":
                    _viewModel.AddEntityConsentmentFile();
                    break;
                case "moreInfo":
                    _viewModel.ShowEntityConsentment();
                    break;
                case "digitalSignature":
                    _viewModel.DigitalSignatureConsentment();
                    break;
                case "showforgetfullness":
                    // Shows the stored forgetfulness reason as the message body under a translated
                    // title.
                    MessageDispatcher.Show(_viewModel.Model.ForgetfulnessReason, Language.Translate(43643));
                    break;
            }
        }

        /// <summary>
        /// Runs two dialogs in order. The first is a digital archive view bound to the view model's
        /// DigitalArchiveViewModel. The second selects consent questions, and its totals are
        /// written back into e for the view model that raised the event, because the event handler
        /// returns only after the modal dialogs close.
        /// </summary>
        private void RequestConsentmentQuestionFileAdd(object sender, ConsentmentQuestionsEventArgs e)
        {
            DigitalArchiveSimpleView dig = new DigitalArchiveSimpleView() { DataContext = _viewModel.DigitalArchiveViewModel, ShowMenu = Visibility.Visible };
            GenericDialogView genericView = new GenericDialogView(dig, Language.Translate(43641), null, null, null, true) { MinHeight = 200, MinWidth = 300 };

            // A false or null dialog result ends the handler here, so e is not changed.
            if (!(genericView.ShowDialog() ?? false))
                return;

            // A fresh dictionary replaces any SelectedQuestions already on e before the question
            // dialog opens.
            e.SelectedQuestions = new Dictionary<string, int>();
            var m = new ConsentmentQuestionsViewModel(e);
            genericView = new GenericDialogView(new ConsentmentQuestionsUC(m), Language.Translate(43642),
                new Action<DevExpress.Xpf.Core.DXWindow>((a) =>
                {
                    // Quantities are summed per key: the tuples ("A",2), ("A",3) and ("B",1) give
                    // {A:5, B:1}. Handled becomes true only if at least one question is selected.
                    foreach (Tuple<string, int, string> q in m.SelectedQuestions)
                    {
                        if (!e.SelectedQuestions.ContainsKey(q.Item1))
                            e.SelectedQuestions.Add(q.Item1, 0);

                        e.SelectedQuestions[q.Item1] += q.Item2;
                        e.Handled = true;
                    }

                    // Setting DialogResult closes the modal question dialog after the totals are
                    // recorded.
                    genericView.DialogResult = true;
                }));
            genericView.MinHeight = 350;
            genericView.MinWidth = 600;
            genericView.ShowDialog();
        }


        private void _viewModel_SeeEntityConsentmentResponseRequest(object sender, EntityConsentmentResponseEventArgs e)
        {
            // Opens the responses carried by the event in their own modal window.
            RalnoRa.GC.Views.UserControls.EntityConsentmentResponseView view = new EntityConsentmentResponseView(e.Responses);
            view.ShowDialog();
        }


    }



}
