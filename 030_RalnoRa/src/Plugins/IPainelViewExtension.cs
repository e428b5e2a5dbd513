/*
 * A panel contributed to a view: its id, name, title, view type and content.
 */
using System;

namespace RalnoRa.Plugins
{
    public interface IPainelViewExtension
    {
        Guid PainelId { get; set; }
        string PainelName { get; set; }
        string PainelTitle { get; set; }
        Type ViewType { get; }
        object PainelContent { get; set; }
    }
}
