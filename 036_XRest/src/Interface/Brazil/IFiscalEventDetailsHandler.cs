using Gtk;
using RalnoRa.Entities;

namespace XRest.Interface.Brazil
{
    /// <summary>
    /// The detail form of one fiscal event type: it builds its widgets, checks what was typed and
    /// issues the event.
    /// </summary>
    public interface IFiscalEventDetailsHandler
    {
        void Build(VBox container);

        FunctionResponse Validate();

        FunctionResponse IssueEvent();
    }
}
