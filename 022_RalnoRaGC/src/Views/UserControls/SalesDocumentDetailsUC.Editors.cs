using RalnoRa.GC.Views.Helpers;

namespace RalnoRa.GC.Views.UserControls
{
	public partial class SalesDocumentDetailsUC
	{
		/// <summary>Gives the lines grid its cell editors.</summary>
		private void SetBinding(bool classInitialize)
		{
			SalesDetailsGridEditors.Apply(DetailsGrid, ref _taxListCombo, classInitialize);
		}
	}
}
