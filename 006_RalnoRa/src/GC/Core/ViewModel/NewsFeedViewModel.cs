using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>The dashboard's news feed widget (022 NewsFeedView): the terminal's news, read when it opens.</summary>
    public class NewsFeedViewModel : BindableBase
    {
        public NewsFeedViewModel()
        {
            Presenter.RefreshData();
        }

        public NewsFeedPresenter Presenter { get; } = new NewsFeedPresenter();
    }
}
