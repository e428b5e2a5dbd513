/*
 * Runs a discount dialog over an existing SalesDocumentViewModel, which it uses as the
 * DataContext. The Apply button sets DialogResult to true, while Exit or Escape set it to false.
 * The caller can then read the view model's edited values. The paid amount field gets focus on
 * open and selects its whole contents whenever it gains focus.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views
{
	/// <summary>
	/// Interaction logic for SalesDocumentDiscountView.xaml
	/// </summary>
	public partial class SalesDocumentDiscountView : DevExpress.Xpf.Core.DXWindow
	{
		private SalesDocumentViewModel _viewModel;

		public SalesDocumentDiscountView(SalesDocumentViewModel viewModel)
		{
			new DXToolWindow(this, new DXToolWindowStyle()
			{
				IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/tag_price-edit.png",
				IconPathType = System.UriKind.Absolute
			});
			InitializeComponent();
			this._viewModel = viewModel;
			this.DataContext = _viewModel;

			// Focus is requested in the constructor, so the paid amount field is active when the
			// dialog appears.
			this.PaidAmountUi.Focus();

			// The shared shortcut manager sees key presses first via PreviewKeyDown, and Escape is
			// handled separately on key up.
			this.PreviewKeyDown += App.ShortcutKeyManager.KeyDownShortcut;
			this.PreviewKeyUp += SalesDocumentDiscountView_PreviewKeyUp;
		}

		private void SalesDocumentDiscountView_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Escape)
			{
				// Setting DialogResult closes a window opened with ShowDialog. WPF throws
				// InvalidOperationException if the window was opened with Show.
				this.DialogResult = false;
			}
		}

		private void btApply_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		private void btExit_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		private void PaidAmountUi_GotFocus(object sender, RoutedEventArgs e)
		{
			System.Action action = () =>
			{
				PaidAmountUi.SelectAll();
			};
			// SelectAll is queued at Render priority so it runs after the current focus and input
			// handling has finished.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Render, action);
		}
	}
}
