/*
 * Abstract base for link cell templates that passes true to the CellTemplateAttribute constructor.
 */
namespace RalnoRa.Utils
{
    public abstract class LinkCellTemplateAttribute : CellTemplateAttribute
    {
        public LinkCellTemplateAttribute() : base(true)
        {
        }
    }
}
