/*
 * A DevExpress window that creates its own view model as its data context. Its combo-box handlers
 * open the dropdown only when the row's authorization request has more than one entity, and flag
 * an empty selection as a warning. A static converter offers the same more-than-one test for
 * bindings.
 */
using DevExpress.Xpf.Core;
using DevExpress.XtraEditors.DXErrorProvider;
using System;
using System.Windows.Data;
using RalnoRa.GC.Utils;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
	/// <summary>
	/// Interaction logic for B2BAuthorizationsView.xaml
	/// </summary>
	public partial class B2BAuthorizationsView : DXWindow
	{
		private readonly B2BAuthorizationsViewModel _viewModel;
		public B2BAuthorizationsView()
		{
			new DXToolWindow(this, new DXToolWindowStyle());

			InitializeComponent();
			_viewModel = new B2BAuthorizationsViewModel();
			DataContext = _viewModel;
		}

		private void ComboBoxEdit_PopupOpening(object sender, DevExpress.Xpf.Editors.OpenPopupEventArgs e)
		{
			// Cancel starts as true, so any other sender, data context, or a null or single-entity
			// list keeps the popup closed. Two entities reopen it.
			e.Cancel = true;
			if (e.Source is DevExpress.Xpf.Editors.ComboBoxEdit comboBoxEdit)
			{
				if (comboBoxEdit.DataContext is B2BAuthorizationRequest authorizationRequest)
				{
					if (authorizationRequest.Entities != null && authorizationRequest.Entities.Count > 1)
					{
						e.Cancel = false;
					}
				}
			}
		}

		private void ComboBoxEdit_Validate(object sender, DevExpress.Xpf.Editors.ValidationEventArgs e)
		{
			if (e.Value == null)
			{
				e.ErrorType = ErrorType.Warning;
				e.IsValid = false;
			}
		}
		public static IValueConverter HasMoreThanOne
		{
			get { return new HasMoreThanOneConverter(); }
		}
		private class HasMoreThanOneConverter : System.Windows.Data.IValueConverter
		{
			public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				// Non-list values, including null, give false. A one-item list gives false and a
				// two-item list gives true.
				return value is System.Collections.IList && ((System.Collections.IList)value).Count > 1;
			}

			public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				return null;
			}
		}
	}
}
