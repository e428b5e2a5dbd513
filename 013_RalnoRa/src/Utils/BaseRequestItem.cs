using System;

namespace RalnoRa.Utils
{
    /// <summary>
    /// One entry of a data request dialog: the screens (touch POS and back office) draw a control per
    /// entry and write the answers back into it.
    /// </summary>
    public abstract class BaseRequestItem
    {
        protected BaseRequestItem(string caption)
        {
            Id = Guid.NewGuid();
            Caption = caption;
        }

        public Guid Id { get; set; }

        public string Caption { get; set; }

        public string Tooltip { get; set; }

        /// <summary>
        /// A value of the caller's own carried with the item (e.g. the flag it stands for).
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Where the caption stands against the control.
        /// </summary>
        public LabelPosition CaptionPosition { get; set; }

        public DataRequestItemHeight ItemSize { get; set; }

        public bool IsRequired { get; set; }

        /// <summary>
        /// The concrete type of the entry, which the screens switch on.
        /// </summary>
        public Type MainType
        {
            get { return GetType(); }
        }
    }
}
