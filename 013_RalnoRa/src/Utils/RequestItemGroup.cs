using System.Collections.Generic;

namespace RalnoRa.Utils
{
    /// <summary>
    /// A framed group of request entries, laid out vertically or horizontally; with AllowGroupActivation
    /// its header carries a check box that switches the whole group on or off (IsGroupActive).
    /// </summary>
    public class RequestItemGroup : BaseRequestItem
    {
        public RequestItemGroup(string caption = "") : base(caption)
        {
            Content = new List<BaseRequestItem>();
            Orientation = ItemGroupOrientation.Vertical;
            IsGroupActive = true;
        }

        public List<BaseRequestItem> Content { get; set; }

        public ItemGroupOrientation Orientation { get; set; }

        public bool AllowGroupActivation { get; set; }

        public bool IsGroupActive { get; set; }
    }
}
