using System;
using RalnoRa.Entities;

namespace RalnoRa.Framework
{
    /// <summary>
    /// A widget showing the content it is given (an image, a menu, a news feed, a web page, or a
    /// chart or report view); OnRefresh asks the dashboard to refresh it.
    /// </summary>
    public class GenericWidget : Widget
    {
        public override object Content { get; set; }

        public override IConfigExtended Configuration { get; set; }

        public override event EventHandler<EventArgs> Refresh;

        public void OnRefresh(object sender, EventArgs e)
        {
            Refresh?.Invoke(sender, e);
        }
    }
}
