/*
 * A CRM view: its current entity, plus flags for a reports menu, default view and hiding.
 */
using RalnoRa.Entities;

namespace RalnoRa.Framework
{
    public interface ICRMView
    {
        Entity CurrentEntity { get; set; }
        bool CreateReportsMenu { get; }
        bool IsDefaultView { get; }
        bool Hide { get; }
    }
}
