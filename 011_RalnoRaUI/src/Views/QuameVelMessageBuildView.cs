/*
 * The second import step, a modal window built from the SmsImportSettings returned by
 * QuameVelImportView and bound to QuameVelMessageBuildViewModel. The user composes the message
 * text, inserts variables and previews the result. Apply closes the window with a true result only
 * when the view model accepts the input, after which the caller reads the updated settings through
 * GetImportSettings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.UI.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.UI.Views
{
    /// <summary>
    /// Lógica interna para QuameVelMessageBuildView.xaml
    /// </summary>
    public partial class QuameVelMessageBuildView : DevExpress.Xpf.Core.DXWindow
    {
        #region [ FIELDS ]

        QuameVelMessageBuildViewModel _viewModel;

        #endregion

        public QuameVelMessageBuildView(SmsImportSettings importSettings)
        {
            DXToolWindow dx = new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/excel.png",
                IconPathType = UriKind.Absolute
            });


            InitializeComponent();
            // The incoming settings seed the view model, which exposes them again as
            // ImportSettings.
            _viewModel = new QuameVelMessageBuildViewModel(importSettings);
           
            this.DataContext = _viewModel;

            

        }


        public SmsImportSettings GetImportSettings()
        {
            // QuameVelExtendedView passes this value to SetmportSettings before processing the
            // messages.
            return _viewModel.ImportSettings;
        }



        #region [ EVENTS ]

        private void uiMessage_KeyDown(object sender, KeyEventArgs e)
        {
          
        }
        private void uiApplyBt_Click(object sender, RoutedEventArgs e)
        {

           

            // Only a successful Apply closes the window, so invalid input keeps the user in the
            // editor.
            if (_viewModel.Apply())
                
                DialogResult = true;
        }
        private void uiCancelBt_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void uiPreviewBt_Click(object sender, RoutedEventArgs e)
        {
            // The preview text is built by the view model and shown in a plain message box.
            MessageBox.Show(_viewModel.GetMessagePreview(), "Pré-Visualização de mensagem");
        }

        private void uIAddVar_EventButtonClick(object sender, RoutedEventArgs e)
        {
            _viewModel.AddVar();
        }

        private void uiVariables_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
           
            // Double-clicking the variable list does the same as the add-variable button; the view
            // model decides which variable is inserted.
            _viewModel.AddVar();
        }

        #endregion

    }
}
