using RalnoRa.GC.Views.Helpers;

namespace RalnoRa.GC.Views.POS
{
    public partial class PointOfSaleView
    {
        /// <summary>Gives the lines grid its cell editors (again after its columns are made anew).</summary>
        private void SetBinding(bool classInitialize)
        {
            SalesDetailsGridEditors.Apply(DetailsGrid, ref _taxListCombo, classInitialize);
        }
    }
}
