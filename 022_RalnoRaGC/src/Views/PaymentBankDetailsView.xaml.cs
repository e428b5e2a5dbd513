/*
 * Runs a dialog for editing a payment's bank details, bound to the view model passed to the
 * constructor. Before the view is built, the payment detail gets a digital archive pair if it has
 * none. That pair is an empty in-memory directory when no image GUID is set or loading fails, and
 * otherwise the stored directory with its files. On close, the archive control's selected
 * directory and file list are copied back into the payment detail. OK sets DialogResult only after
 * the view model validates, while Cancel and Escape close with false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for PaymentBankDetailsView.xaml
    /// </summary>
    public partial class PaymentBankDetailsView // class just for xaml
    {
        #region [ Private Vars. ]

        private readonly PaymentBankDetailsViewModel _viewModel;

        #endregion

        #region [ Public prop. ]

        /// <summary>
        /// When true, Cancel resets the payment amount to zero before closing.
        /// </summary>
        public bool MandatoryValue { get; set; }

        #endregion

        #region [ Constructors. ]

        public PaymentBankDetailsView(PaymentBankDetailsViewModel viewModel)
        {
            new DXToolWindow(this, new DXToolWindowStyle { Minimize = false, Maximize = false, Topmost = false });

            // An archive pair already on the payment detail is kept, so reopening the dialog does
            // not reload it.
            if (viewModel.PaymentBankDetail.DigitalArchive == null)
            {
                if (viewModel.PaymentBankDetail.ImageGuid.Equals(Guid.Empty))
                    viewModel.PaymentBankDetail.DigitalArchive =
                        new Tuple<DigitalArchiveDirectory, List<DigitalArchive>>(new DigitalArchiveDirectory { Id = -2, Path = "dummie", Caption = "payment", InMemory = true }, new List<DigitalArchive>());
                else
                {

                    // A failure in either provider call falls back to the same empty in-memory
                    // directory, so the dialog still opens.
                    try
                    {
                        DigitalArchiveDirectory digitalArchiveDirectory = new DigitalArchiveDirectoryProvider().Get(viewModel.PaymentBankDetail.ImageGuid);
                        List<DigitalArchive> digitalArchives = new DigitalArchiveProvider().GetFolderListDigitalArchive(digitalArchiveDirectory.Path);

                        viewModel.PaymentBankDetail.DigitalArchive = new Tuple<DigitalArchiveDirectory, List<DigitalArchive>>(digitalArchiveDirectory, digitalArchives);
                    }
                    catch
                    {
                        viewModel.PaymentBankDetail.DigitalArchive =
                            new Tuple<DigitalArchiveDirectory, List<DigitalArchive>>(new DigitalArchiveDirectory { Id = -2, Path = "dummie", Caption = "payment", InMemory = true }, new List<DigitalArchive>());
                    }
                }
            }

            _viewModel = viewModel;
            // DataContext is assigned before InitializeComponent, so the XAML bindings see the
            // view model when they are first created.
            DataContext = _viewModel;

            InitializeComponent();

            // Check payments start with focus in the check box with its caret at position 0. Other
            // payments start in the transference box.
            if (_viewModel.IsCheck)
            {
                checkBox.Focus();
                checkBox.Select(0, 0);
            }
            else
            {
                Keyboard.Focus(tranferenceBox);
            }
            Closing += PaymentBankDetailsView_Closing;
        }

        private void PaymentBankDetailsView_Closing(object sender, CancelEventArgs e)
        {
            if (PaymentDigitalArchive.DataContext is DigitalArchiveViewModel viewModel)
            {
                // An empty or null list leaves the pair that was set in the constructor unchanged.
                if (viewModel.DigitalArchiveList != null && viewModel.DigitalArchiveList.Count > 0)
                {
                    _viewModel.PaymentBankDetail.DigitalArchive = new Tuple<DigitalArchiveDirectory, List<DigitalArchive>>(viewModel.SelectedDigitalArchiveDirectory, viewModel.DigitalArchiveList);
                }
            }
        }

        #endregion

        #region [ Events ]

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            FunctionResponse fr = _viewModel.Validate();

            if (fr.Success)
                DialogResult = true;
            else
            {
                // On a failed validation the dialog stays open and shows the view model's error
                // text under a translated caption.
                MessageDispatcher.Show(fr.GetErrorMessage(), RalnoRa.Utils.Localization.Language.Translate(31581));
            }
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (MandatoryValue) _viewModel.PaymentBankDetail.Amount = 0;

            DialogResult = false;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                DialogResult = false;
            }
            // Return only moves focus to the next control. Alt+F10 arrives as Key.System with F10
            // held, and it runs the same path as the OK button.
            if (e.Key == Key.Return)
            {
                Utils.Utils.FocusNext();
            }
            else if (e.Key == Key.System && Keyboard.IsKeyDown(Key.F10))
            {
                Ok_Click(sender, e);
            }
        }

        #endregion
    }
}
