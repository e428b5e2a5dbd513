/*
 * Code-behind for the step that runs the import and reports its progress. The begin button locks
 * the wizard's previous and finish buttons and starts the view model's import. The view model then
 * raises general and detail progress events, which are passed to the UI thread and shown in two
 * progress bars. Finally it raises ImportCompleted, which re-enables finish and picks a result
 * text from the cancel flag and the error count. _isImporting and _isCanceled are shared between
 * these handlers and the navigation checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using RalnoRa.Framework;
using RalnoRa.GC.Views;
using RalnoRa.GC.Views.Wizard;
using RalnoRa.Utils;
using GardeRel.Utils;
using GardeRel.ViewModel;
using GardeRel.Wizard;

namespace GardeRel.Views
{
    /// <summary>
    /// Interaction logic for ImportSlide.xaml
    /// </summary>
    public partial class ImportSlide : UserControl, IWizardSlide
    {
        #region Fields

        /// <summary>
        /// Set once cancellation is confirmed; ImportCompleted reads it to choose the interrupted
        /// message over the success or error texts.
        /// </summary>
        bool _isCanceled;
        /// <summary>
        /// True from the begin click until ImportCompleted. While it is true, the cancel button
        /// acts and going back is refused.
        /// </summary>
        bool _isImporting;
        private string _keyId;
        private SageConverterViewModel _viewModel;
        private CytaRioWizardManager _manager;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ImportSlide(string keyId, SageConverterViewModel viewModel, CytaRioWizardManager manager)
        {
            
            InitializeComponent();
            _keyId = keyId;
            _viewModel = viewModel;
            _manager = manager;
            DataContext = viewModel;

            // The handlers are attached in the constructor, so they are in place before
            // uiBegin_Click can start an import.
            _viewModel.GeneralProgressChanged += _viewModel_ProgressChanged;
            _viewModel.ImportCompleted += _viewModel_ImportCompleted;
            _viewModel.DetailProgressChanged += _viewModel_DetailProgressChanged;
                                        
            
        }

        #endregion

        #region Events

        /// <summary>
        /// Handle begin button click
        /// </summary>
        private void uiBegin_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before BeginImport, so a cancel click or a back request during the
            // run already sees the import as active.
            _isImporting = true;           
            uiGeneralProgress.Value = 0;
            uiImportText.Text = "A importar, por favor aguarde...";
            uiBegin.Visibility = Visibility.Collapsed;
            uiCancel.Visibility = Visibility.Visible;
            // Both buttons stay disabled until ImportCompleted, which turns finish back on but not
            // previous.
            _manager.IsButtonPreviousEnabled = false;
            _manager.IsButtonFinishEnabled = false;    
            _viewModel.BeginImport();
        }

        /// <summary>
        /// Handle cancel button click
        /// </summary>
        private void uiCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel acts only during an import and only once. After a confirmed cancel,
            // _isCanceled blocks repeat requests and the button is also disabled.
            if (!_isCanceled && _isImporting)
            {
                // No is passed as the default answer of the confirmation dialog.
                MessageResult result = MessageDispatcher.Show("Confirma interromper a importação?", "Aviso", MessageButton.YesNo, MessageImage.Question, MessageResult.No);

                if (result == MessageResult.Yes)
                {
                    _isCanceled = true;
                    uiCancel.IsEnabled = false;
                    // Texts and buttons are not changed here; ImportCompleted does that and shows
                    // the interrupted message because _isCanceled is now true.
                    _viewModel.CancelImport();
                }
            }
        }

        /// <summary>
        /// Handle see errors button click
        /// </summary>
        private void uiSeeErrors_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The error list is written to a fixed file name under Constant.PathLog, replacing
                // an earlier log, and then opened through the shell. A failure in either step ends
                // in a warning and not an exception.
                System.IO.File.WriteAllLines(Constant.PathLog + "ConversorSage.txt", _viewModel.ErrorList);
                System.Diagnostics.Process.Start(Constant.PathLog + "ConversorSage.txt");
            }
            catch (Exception ex)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "Aviso", "Ocorrreu um error ao abrir o Log de erros: " + ex.Message);
            }

        }              

        private void uiSeeDetails_Click(object sender, RoutedEventArgs e)
        {
            uiDetailsScroll.Visibility = Visibility.Visible;
            // The property change is raised so bindings on ImportDetails read it again now that
            // the panel is visible.
            _viewModel.RaisePropertyChanged("ImportDetails");
        }

        /// <summary>
        /// Handle import completed
        /// </summary>
        private void _viewModel_ImportCompleted(object sender, EventArgs e)
        {
            _isImporting = false;
            _manager.IsButtonFinishEnabled = true;
            uiCancel.Visibility = Visibility.Collapsed;
            uiSeeDetails.Visibility = Visibility.Visible;

            // Example: when canceled, the text is the interrupted message whatever the errors,
            // with the errors button shown only if any exist. When not canceled, 3 errors give the
            // completed-with-errors text and the button, and 0 errors give the success text.
            if (_isCanceled)
            {
                uiImportText.Text = "A importação foi interrompida";
                if (_viewModel.ErrorList.Count > 0)
                {
                    uiErrors.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (_viewModel.ErrorList.Count > 0)
                {
                    uiImportText.Text = "A importação foi concluida com erros";
                    uiErrors.Visibility = Visibility.Visible;
                }
                else                
                {                    
                    uiImportText.Text = "A importação foi bem-sucedida";                    
                }
            }
        }

        /// <summary>
        /// Handle progress changed
        /// </summary>
        private void _viewModel_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // Invoke waits until the UI thread has set the bar, so general progress values are
                // applied in the order they are reported.
                uiGeneralProgress.Dispatcher.Invoke(() => uiGeneralProgress.Value = e.ProgressPercentage);
            }
            catch (Exception ex)
            {

            }
        }

        private void _viewModel_DetailProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {

                // Detail progress uses BeginInvoke, which queues the update without waiting, so
                // the raising thread is not held up by frequent detail reports.
                uiDetailProgress.Dispatcher.BeginInvoke(new Action(() => uiDetailProgress.Value = e.ProgressPercentage));

            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region IWizardSlide Membros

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
            get { return null; }
        }

        public string NextButtonText
        {
            get { return null; }
        }

        public List<Button> ExtraButtons
        {
            get { return null; }
        }

        public void SlideLoaded()
        {

        }

        public void SlideUnLoaded()
        {

        }

        public bool CanNavigatePreviousSlide()
        {
            // Going back is refused while an import runs and allowed again once ImportCompleted
            // clears the flag.
            if (_isImporting)
            {
                return false;
            }
            
            return true;
        }

        public bool CanNavigateNextSlide()
        {
            // Always false: this is the last step, and it ends through the finish button that
            // ImportCompleted enables.
            return false;
        }

        #endregion

        #region IView Membros

        public event EventHandler<RalnoRa.Framework.ViewClosedEventArgs> ViewClosed;


        #endregion

    }
}
