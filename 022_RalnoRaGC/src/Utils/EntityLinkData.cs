using System;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// The Tag of a link cell of a grid (RequestNavigate.LinkData): the column, whose Tag holds the
    /// link attribute, and the row; extraData is handed on, inverted, to the view model it opens.
    /// </summary>
    public class EntityLinkGridData
    {
        public object Column { get; set; }

        public object Row { get; set; }

        public bool extraData;
    }

    /// <summary>
    /// The Tag of a link to one entity: its type and key (the link text when the key is null).
    /// </summary>
    public class EntityLinkValueData
    {
        public Type EntityType { get; set; }

        public object KeyIdvalue { get; set; }
    }

    /// <summary>
    /// RequestNavigate.LinkDataClick: the LinkData of the clicked text.
    /// </summary>
    public class RequestNavigateLinkDataEventArgs : EventArgs
    {
        public object LinkData { get; set; }
    }
}
