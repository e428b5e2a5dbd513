using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>The item kinds the document reference screen tells apart (values of ItemType).</summary>
    public enum ItemTypeChoice
    {
        Service = ItemType.Service,
        /// <summary>A text line (no item moved, no tax).</summary>
        Space = ItemType.comment
    }

    /// <summary>A document type's default entity type; None: the type names none.</summary>
    public enum EntityTypeChoice
    {
        None = 0
    }

    /// <summary>Who a converted line's user (salesman) is: the destination document's salesman.</summary>
    public enum SalesmanDocConverterOption
    {
        MapToDocument = 0
    }
}
