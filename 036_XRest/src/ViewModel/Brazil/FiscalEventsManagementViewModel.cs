using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business.Brazil;
using RalnoRa.Business.Brazil.NFe.Base.Enum;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace XRest.ViewModel.Brazil
{
    /// <summary>
    /// The fiscal events screen: the event types the POS issues, the one chosen, and the requests the
    /// window answers (show the chosen type's form, issue the event through it).
    /// </summary>
    public class FiscalEventsManagementViewModel : BindableBase
    {
        public readonly NFeManager _nfeManager = new NFeManager();

        public List<KeyValuePair<FiscalEventType, string>> EventCollection { get; } = new[] { FiscalEventType.EventCancellation, FiscalEventType.IbsCbsDebitAcceptance }
            .Select(type => new KeyValuePair<FiscalEventType, string>(type, type.GetEnumDisplayName())).ToList();

        public KeyValuePair<FiscalEventType, string> EventSelected { get; set; }

        public ICommand<CommandParameter> AlterFiscalEventCommand { get; }

        public ICommand<CommandParameter> IssueEventCommand { get; }

        public event EventHandler<AlterFiscalEventArgs> AlterFiscalEventRequest;

        public event EventHandler IssueEventRequest;

        public FiscalEventsManagementViewModel()
        {
            // Nothing chosen (no text) is event type -1: the window then shows no form.
            AlterFiscalEventCommand = new DelegateCommand<CommandParameter>("AlterFiscalEventCommand", parameter =>
                AlterFiscalEventRequest?.Invoke(this, new AlterFiscalEventArgs { EventTypeId = EventSelected.Value == null ? (FiscalEventType)(-1) : EventSelected.Key }));
            IssueEventCommand = new DelegateCommand<CommandParameter>("IssueEventCommand", parameter => IssueEventRequest?.Invoke(this, EventArgs.Empty));
        }
    }

    public class AlterFiscalEventArgs : EventArgs
    {
        public FiscalEventType EventTypeId { get; set; }
    }
}
