/*
 * Code-behind for a dialog that edits a business account's dictionary of regular expressions. The
 * view model is built from the type argument and bound as DataContext, and it is loaded with the
 * account only after InitializeComponent. Add, Remove, OK and row double-click go to the view
 * model. The tester and Verify buttons open BusinessAccountRegexHelperView modally, with Verify
 * seeding it with the row's expression.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;


namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for BusinessAccountRegexDictionaryView.xaml
    /// </summary>
    public partial class BusinessAccountRegexDictionaryView : DevExpress.Xpf.Core.DXWindow
    {
        private BusinessAccountRegexViewModel _viewModel;

        public BusinessAccountRegexDictionaryView(int type, int businessAccount)
        {
            _viewModel = new BusinessAccountRegexViewModel(type);

            DXToolWindow tw = new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/document-import.png",
                IconPathType = UriKind.Absolute
            });

            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // the view model as soon as they are created.
            this.DataContext = _viewModel;
            InitializeComponent();
            _viewModel.initModel(businessAccount);
        }

        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            // The view model commits first because assigning DialogResult on a dialog shown with
            // ShowDialog closes the window.
            _viewModel.Ok_Click();
            this.DialogResult = true;
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btAdd_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Add_Click();
        }

        private void btRemove_Click(object sender, RoutedEventArgs e)
        {
            // The row's button carries the item's identifier in Tag, and the cast expects an int
            // there.
            ImageButton b = (ImageButton)sender;
            _viewModel.Remove_Click((int)b.Tag);
        }

        private void RegexTesterAction_Click(object sender, RoutedEventArgs e)
        {
            // This window stays disabled while the helper dialog is open and is re-enabled after
            // ShowDialog returns.
            this.IsEnabled = false;
            BusinessAccountRegexHelperView w = new BusinessAccountRegexHelperView();
            w.ShowDialog();
            this.IsEnabled = true;
        }

        private void btVerify_Click(object sender, RoutedEventArgs e)
        {
            ImageButton b = (ImageButton)sender;
            this.IsEnabled = false;
            // Here Tag must hold the row's expression as a string, which is passed to the helper
            // as its initial pattern.
            BusinessAccountRegexHelperView w = new BusinessAccountRegexHelperView(regex: (string)b.Tag);
            w.ShowDialog();
            this.IsEnabled = true;
        }

        private void ListRegexDictionary_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _viewModel.SelectedItemToEdit();
        }

    }
}
