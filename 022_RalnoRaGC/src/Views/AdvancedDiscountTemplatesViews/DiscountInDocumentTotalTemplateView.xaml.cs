using System;

namespace RalnoRa.GC.Views.AdvancedDiscountTemplatesViews
{
	/// <summary>
	/// Interaction logic for DiscountInDocumentTotalTemplateView.xaml
	/// </summary>
	public partial class DiscountInDocumentTotalTemplateView
	{
		/// <summary>
		/// No grid or search logic here; everything is handled by the XAML bindings.
		/// </summary>
		public DiscountInDocumentTotalTemplateView()
		{
			InitializeComponent();
		}
	}
}
