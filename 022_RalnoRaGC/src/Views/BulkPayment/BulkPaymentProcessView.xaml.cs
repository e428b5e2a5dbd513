/*
 * Wizard slide that drives and displays the bulk payment processing step, using the process object
 * as its DataContext. It subscribes to that object's progress and completion events, starts
 * processing when the begin button is clicked, and then shows a summary text, pops up any errors
 * and reveals the details button. Navigating back is allowed only before processing starts and
 * moving on only after it completes. For transfer (TB) payments it adds an export button whose
 * enabled state is bound to CanGenerateSEPA.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RalnoRa.GC.Views.Wizard;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.Utils;
using DevExpress.Xpf.Core;
using RalnoRa.GC.Views.CustomControls;
using System.IO;
using RalnoRa.Business;
using System.Diagnostics;
using RalnoRa.GC.Utils.WaitingDialog;

namespace RalnoRa.GC.Views.BulkPayment
{
    /// <summary>
    /// Interaction logic for BulkPaymentProcessView.xaml
    /// </summary>
    public partial class BulkPaymentProcessView : UserControl, IWizardSlide
    {
        #region Membros de Instância

        private string _keyId;
        private BulkPaymentProcessObject _dataContext;

        #endregion

        #region Construtor
        public BulkPaymentProcessView(string keyId, BulkPaymentProcessObject dataContext)
        {
            _keyId = keyId;

            DataContext = _dataContext = dataContext;

            // Subscribed in the constructor, before Process can run, so these handlers are
            // included when Process forwards the worker's progress.
            _dataContext.ProgressChanged += ProgressChanged;
            _dataContext.ProcessFinished += ProcessFinished;

            InitializeComponent();
        }
        #endregion

        #region Eventos da Vista

        private void ProcessFinished(object sender, EventArgs e)
        {
            uiSeeDetails.Visibility = Visibility.Visible;

            // The status text is chosen in priority order: an unhandled exception, then
            // per-document errors, then success.
            if (_dataContext.UnhandledException)
                uiProcessText.Text = Language.Translate(41090);

            else if (_dataContext.ErrorList.Count > 0) //foram criados erros que ocorreram na geração do pagamento
            {
                uiProcessText.Text = Language.Translate(41091);
            }

            else
            {
                uiProcessText.Text = Language.Translate(41094);
            }


            // One error and several errors use different headings; with no errors no list is
            // shown.
            if (_dataContext.ErrorList.Count == 1)
            {
                MessageDispatcher.ShowMessageList<string>(Language.Translate(41096), Language.Translate(41021), _dataContext.ErrorList, MessageButton.OK, ViewMessageImage.Warning);
            }

            else if (_dataContext.ErrorList.Count > 1)
            {
                MessageDispatcher.ShowMessageList<string>(Language.Translate(41097), Language.Translate(41021), _dataContext.ErrorList, MessageButton.OK, ViewMessageImage.Warning);
            }

            // CanGenerateSEPA has no notification of its own, so it is raised here to re-evaluate
            // the export button's IsEnabled binding.
            _dataContext.RaisePropertyChanged("CanGenerateSEPA");
        }


        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // Sets the bar through the control's dispatcher, and any exception while updating
                // it is ignored.
                uiProgress.Dispatcher.Invoke(() =>
                    {
                        uiProgress.Value = e.ProgressPercentage;
                    });
            }
            catch (Exception)
            {

            }
        }

        private void uiBegin_Click(object sender, RoutedEventArgs e)
        {
            uiProcessText.Text = Language.Translate(41098);
            // Disabling the button keeps it from starting Process a second time from this slide.
            uiBegin.IsEnabled = false;
            _dataContext.Process();
        }

        private void uiSeeDetails_Click(object sender, RoutedEventArgs e)
        {
            uiDetailsScroll.Visibility = Visibility.Visible;
            // The details list is created during processing without notification, so the binding
            // is refreshed when the details are shown.
            _dataContext.RaisePropertyChanged("ProgressDetails");
        }

        #endregion

        #region IWizardSlide

        public event EventHandler RequestPreviousSlide;

        public event EventHandler RequestNextSlide;

        public event EventHandler RequestFinishWizard;

        public event EventHandler RequestNextButtonFocus;

        public string KeyId
        {
            get
            {
                return _keyId;
            }

            set
            {
                _keyId = value;
            }
        }

        public object Result
        {
            get
            {
                // Null if processing has not run yet.
                return _dataContext.SavedDocuments;
            }
        }

        public string NextButtonText
        {
            get
            {
                return null;
            }
        }

        public void SlideLoaded()
        {


        }

        public void SlideUnLoaded()
        {

        }

        public bool CanNavigatePreviousSlide()
        {
            // Going back is blocked from the moment processing starts, even after it finishes.
            return !_dataContext.IsProcessStarted;
        }

        public bool CanNavigateNextSlide()
        {
            return _dataContext.IsProcessCompleted;
        }

        public List<Button> ExtraButtons
        {
            get
            {
                // Matches the enum's name against the mechanism string; any other mechanism, or an
                // empty one, gets no extra buttons. Each read of this property builds a new
                // button.
                if (_dataContext.PaymentMechanism == PaymentMechanism.TB.ToString())
                {
                    List<Button> buttons = new List<Button>();

                    var b1 = new Button()
                    {
                        Content = Language.Translate(41099),
                        Margin = new Thickness(20, 0, 0, 0),
                        Width = 150
                    };

                    b1.SetBinding(IsEnabledProperty, new Binding()
                    {
                        Source = _dataContext,
                        Path = new PropertyPath("CanGenerateSEPA"),
                        Mode = BindingMode.OneWay,
                    });

                    b1.Click += ExportSEPAPayment;
                    buttons.Add(b1);

                    return buttons;
                }
                else
                    return new List<Button>();
            }
        }

        private void ExportSEPAPayment(object sender, RoutedEventArgs e)
        {
            _dataContext.ExportSEPAPayment();
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;
        #endregion
    }
}
