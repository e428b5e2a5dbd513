namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>A view model other screens can ask to read its data again.</summary>
    public interface IRefreshableViewModel
    {
        void OnRefreshData();
    }
}
