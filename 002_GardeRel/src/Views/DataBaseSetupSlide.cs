/*
 * Lets the user set the external database connection, as a wizard step, through bindings on the
 * shared view model. One button tests the connection under a wait cursor, and a file-chooser
 * button fills in the database path. Moving forward is allowed only once the view model reports
 * the connection as changed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Views.Wizard;
using GardeRel.ViewModel;
using RalnoRa.Utils;
using RalnoRa.GC.Core.ViewModel;

namespace GardeRel.Views
{
    /// <summary>
    /// Lógica de interacção para DataBaseSetupSlide.xaml
    /// </summary>
    public partial class DataBaseSetupSlide : UserControl, IWizardSlide
    {
        private string _keyId;
        private SageConverterViewModel _viewModel;

        public DataBaseSetupSlide(string keyId, SageConverterViewModel viewModel)
        {
            InitializeComponent();

            _keyId = keyId;

            _viewModel = viewModel;

            DataContext = _viewModel;
        }

        private void uiTestConnBt_Click(object sender, RoutedEventArgs e)
        {
			// The wait cursor covers the synchronous TestConnection call and is released by
			// Dispose once that call returns.
			WaitCursor cursor = new WaitCursor();

			_viewModel.TestConnection();

			cursor.Dispose();
        }

		private void ConnectionDBPath_DefaultButtonClick(object sender, RoutedEventArgs e)
		{
			var args = new FileChooserEventArgs(FileChooserEventArgs.FileChooserAction.Open);

			// Only the Access connection type narrows the dialog to .mdb files, with an all-files
			// fallback; other types open the chooser with no filter set here.
			if (_viewModel.ConnectionType == ExtConnType.Access) args.Filter = "Microsoft Access Database (.mdb)|*.mdb|Todos (*.*)|*.*";

			var r = RalnoRa.GC.Core.ViewModel.MainWindowViewModel.ShowFileChooserDialogWithResult(this, args);

			// A cancelled dialog leaves ConnectionDBName unchanged.
			if (r.DialogResult == RalnoRa.GC.Core.ViewModel.DialogResult.OK)
			{
				_viewModel.ConnectionDBName = r.FileName;
			}
		}

        #region IWizardSlide Members

        public event EventHandler RequestPreviousSlide;

        public event EventHandler RequestNextSlide;

        public event EventHandler RequestFinishWizard;

        public event EventHandler RequestNextButtonFocus;

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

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
            return true;
        }

        public bool CanNavigateNextSlide()
        {
            // HasConnectionChanged gates Next. When it is false, the user sees the prompt to test
            // the connection and the wizard stays on this slide.
            if (_viewModel.HasConnectionChanged())
                return true;

            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "Aviso", "Necessário testar ligação");
            return false;
        }

        #endregion
    }
}
