/*
 * Builds a payments query dialog around a TorleDorPaymentsViewModel. The constructor sets the view
 * model as DataContext before handing itself to the fluent window builder. The builder lays out a
 * query form and a results grid side by side, then shows the window. Widgets bind through
 * property-name strings such as "CardId", "StartDate" and "QueryCommand", so renaming a view model
 * member needs the matching string changed here.
 */
using Gtk;
using XRest.UI_Widget.Bindable;
using XRest.ViewModel;
using static RalnoRa.Utils.Localization;
using XRest.UI_Widget.Bindable.Builder;
using XRest.UI_Widget.Bindable.WidgetSettings;
using XRest.UI_Widget;
using RalnoRa.Utils;
namespace XRest.UI_Forms.TorleDor
{
	public class TorleDorPaymentsView : XDBindableWindow<TorleDorPaymentsViewModel>
	{
		public TorleDorPaymentsView(TorleDorPaymentsViewModel viewModel)
		{
			// Model
			this.DataContext = viewModel;
			// View
			int top_width = 40;
			int label_width = 15;
			int top_height = 58;
			int grid_height = 83;
			// Each Buttons…GenerateButtons and Box…GenerateBox pair closes its own group, so call
			// order sets the layout: the button row first, then the input column, then the grid
			// column, whose Width is taken from top_height.
			XDWindowBuilder<TorleDorPaymentsViewModel>.Create(this)
				.Dialog()
				.Properties(new WindowProperties { Title = Language.Translate(47189), Width = 1000, Height = 600 })
				.Buttons()
					.Exit()
					.Primary(new ButtonSettings(ButtonType.Query, "QueryCommand", 38361))
					.Execute(new ButtonSettings(ButtonType.ClearForm, "ResetCommand", 30))
				.GenerateButtons()
				.Content(new BoxSettings(ContentOrientation.Horizontal))
					.Box(new BoxSettings(ContentOrientation.Vertical) { Width = top_width })
						.WidgetPair(new LabelSettings(12271) {  Width = label_width},new EntrySettings("CardId", EntryXD.FormatType.Integer))
						.WidgetPair(new LabelSettings(41175) {  Width = label_width},new CalendarSettings("StartDate"))
						.WidgetPair(new LabelSettings(41173) {  Width = label_width},new CalendarSettings("EndDate"))
						.GenerateBox()
					.Box(new BoxSettings(ContentOrientation.Vertical) { Width = top_height })
						.Widget(new GridViewSettings("TorleDorPaymentsList", "TorleDorPaymentsSelection", "TorleDorPaymentsColumns") { Height = grid_height })
				.GenerateBox()
				.Show();
		}
	}
}
