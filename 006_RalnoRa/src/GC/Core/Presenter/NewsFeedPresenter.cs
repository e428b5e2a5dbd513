using System.Collections.ObjectModel;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// The news of this terminal (Inbox rows of type news sent to IniFile.Terminal, as the POS sends them to
    /// every other terminal), most urgent first, then oldest first.
    /// </summary>
    public class NewsFeedPresenter
    {
        public ObservableCollection<InboxBE> News { get; } = new ObservableCollection<InboxBE>();

        /// <summary>Reads the news again.</summary>
        public void RefreshData()
        {
            News.Clear();
            foreach (InboxBE message in InboxBO.GetInstance().DbSelectMessages(IniFile.Terminal.ToString(), InboxBE.InboxMessageType.InboxMessageType_News) ?? new System.Collections.Generic.List<InboxBE>())
                News.Add(message);
        }
    }
}
