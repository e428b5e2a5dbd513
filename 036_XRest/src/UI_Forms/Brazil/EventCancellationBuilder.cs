/*
 * Builds the input form for cancelling an earlier fiscal event and turns its values into a
 * cancellation request for the view model's NFe manager. Build must run first, because it creates
 * the entries and the event combo that Validate and IssueEvent later read. The caller is expected
 * to call Validate and only go on to IssueEvent when it succeeds, since IssueEvent parses the
 * sequential number without checking it. The manager's response is returned unchanged to the
 * caller.
 */
using Gtk;
using static XRest.SkinUtilsUI;
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business.Brazil.NFe.Base.Enum;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest.Interface.Brazil;

namespace XRest.UI_Forms.Brazil
{
    /// <summary>
    /// Handler for one fiscal event type, created through the factory and driven by the details
    /// view that hosts it.
    /// </summary>
    public class EventCancellationBuilder : IFiscalEventDetailsHandler
    {
        private const int DefaultLabelWidth = 120;
        private const Font.FontSize DefaultLabelFontSize = Font.FontSize.Paragraph1;
        private const int DefaultFontSize = 9;

        private ViewModel.Brazil.FiscalEventsManagementViewModel _viewModel;

        /// <summary>
        /// These widgets are assigned only in Build and are read by Validate and IssueEvent, so
        /// those methods need Build to have run on this instance.
        /// </summary>
        private EntryXD _accessKeyEntry;
        private EntryXD _sequentialNumberEntry;
        private EntryXD _receiptNumberEntry;
        private ComboBoxXD _eventToCancelComboBox;

        public EventCancellationBuilder(ViewModel.Brazil.FiscalEventsManagementViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public void Build(VBox container)
        {
            //access key

            var accessKeyLabel = new Label("Chave de Acesso")
            {
                Xalign = 0, WidthRequest = ViewUtils.scale(DefaultLabelWidth)
            };

            accessKeyLabel.SetLabelFont(fontSize: DefaultLabelFontSize);

            _accessKeyEntry = new EntryXD()
            {
                WidthRequest = ViewUtils.scale(400),
                HeightRequest = ViewUtils.scale(30),
                Format = EntryXD.FormatType.Text,
                FontSize = ViewUtils.scale(DefaultFontSize)
            };

            var accessKeyLine = new HBox();

            accessKeyLine.PackStart(accessKeyLabel, false, false, 0);
            accessKeyLine.PackStart(_accessKeyEntry, false, false, 5);

            //sequential number

            var sequentialNumberLabel = new Label("N. Seq. Evento")
            {
                Xalign = 0, WidthRequest = ViewUtils.scale(DefaultLabelWidth)
            };

            sequentialNumberLabel.SetLabelFont(fontSize: DefaultLabelFontSize);

            _sequentialNumberEntry = new EntryXD()
            {
                WidthRequest = ViewUtils.scale(200),
                HeightRequest = ViewUtils.scale(30),
                Format = EntryXD.FormatType.Text,
                FontSize = ViewUtils.scale(DefaultFontSize)
            };

            var nsEvessLine = new HBox();

            nsEvessLine.PackStart(sequentialNumberLabel, false, false, 0);
            nsEvessLine.PackStart(_sequentialNumberEntry, false, false, 5);

            //event type line

            var eventNameLabel = new Label("Evento")
            {
                Xalign = 0, WidthRequest = ViewUtils.scale(DefaultLabelWidth)
            };

            eventNameLabel.SetLabelFont(fontSize: DefaultLabelFontSize);

            // Only event types that may be the target of a cancellation are offered.
            // GetFiscalEventTypes decides which ones.
            var fiscalEventTypes = GetFiscalEventTypes();

            // Each node carries the enum's numeric value as its Id, and IssueEvent casts that Id
            // back to FiscalEventType. The text shows the number, a dash and the enum's display
            // name, so a member with value N appears as "N - " followed by its name.
            _eventToCancelComboBox = new ComboBoxXD(fiscalEventTypes.Select(e => new Node((int)e, 0, $"{(int)e} - {e.GetEnumDisplayName()}")).ToList())
            {
                HasEntry = false,
                Active = fiscalEventTypes.Min(e => (int)e),
                WidthRequest = ViewUtils.scale(400),
                HeightRequest = ViewUtils.scale(30)
            };

            // The combo font is the skin's font name at the scaled default size, so the combo
            // matches the entries.
            _eventToCancelComboBox.SetFont(Pango.FontDescription.FromString($"{LoadedSkin.SkinFontName} {ViewUtils.scale(DefaultFontSize)}"));

            var eventLine = new HBox();

            eventLine.PackStart(eventNameLabel, false, false, 0);
            eventLine.PackStart(_eventToCancelComboBox, false, false, 5);

            //receipt number

            var receiptNumberLabel = new Label("N. Prot. Evento")
            {
                Xalign = 0, WidthRequest = ViewUtils.scale(DefaultLabelWidth)
            };

            receiptNumberLabel.SetLabelFont(fontSize: DefaultLabelFontSize);

            _receiptNumberEntry = new EntryXD()
            {
                WidthRequest = ViewUtils.scale(200),
                HeightRequest = ViewUtils.scale(30),
                Format = EntryXD.FormatType.Text,
                FontSize = ViewUtils.scale(DefaultFontSize)
            };

            var receiptNumberLine = new HBox();

            receiptNumberLine.PackStart(receiptNumberLabel, false, false, 0);
            receiptNumberLine.PackStart(_receiptNumberEntry, false, false, 5);

            // Rows stack in this order. The access key row uses PackStart's default packing, while
            // the others pass explicit padding of 15 or 0.
            container.PackStart(accessKeyLine);
            container.PackStart(nsEvessLine, false, false, 15);
            container.PackStart(eventLine, false, false, 0);
            container.PackStart(receiptNumberLine, false, false, 15);
        }

        /// <summary>
        /// Walks FiscalEventType in Enum.GetValues order, which follows the underlying values. It
        /// skips the event cancellation itself, the correction letter and both invoice cancellation
        /// kinds, so those four never appear in the combo.
        /// </summary>
        private List<FiscalEventType> GetFiscalEventTypes()
        {
            var eventTypes = new List<FiscalEventType>();

            foreach (var enumType in Enum.GetValues(typeof(FiscalEventType)))
            {
                var currentType = (FiscalEventType)enumType;

                if (currentType == FiscalEventType.EventCancellation || currentType == FiscalEventType.CorrectionLetter || currentType == FiscalEventType.InvoiceCancellation || currentType == FiscalEventType.InvoiceCancellationBySubstitution)
                {
                    continue;
                }

                eventTypes.Add((FiscalEventType)enumType);
            }

            return eventTypes;
        }

        /// <summary>
        /// Reads the trimmed fields and forwards them, with the selected event type, to the NFe
        /// manager. It depends on a prior successful Validate: int.Parse throws a FormatException
        /// for empty or non-numeric text.
        /// </summary>
        public FunctionResponse IssueEvent()
        {
            var eventKeyValue = _accessKeyEntry.Text.Trim();
            var eventSequentialNumber = int.Parse(_sequentialNumberEntry.Text.Trim());
            var eventReceiptNumber = _receiptNumberEntry.Text.Trim();
            var eventType = (FiscalEventType)_eventToCancelComboBox.ActiveNode.Id;
            
            return _viewModel._nfeManager.SendEventCancellation(eventKeyValue, eventSequentialNumber, eventReceiptNumber, eventType);
        }

        /// <summary>
        /// Checks the fields in form order and returns at the first failure, so the response holds
        /// at most one error. For example, a 43-character key yields only the 44-character message,
        /// and the sequence and receipt fields are not examined. A sequence of "abc" fails
        /// TryParse, and "0" parses but fails the positive check.
        /// </summary>
        public FunctionResponse Validate()
        {
            var response = new FunctionResponse(true);
            if (string.IsNullOrWhiteSpace(_accessKeyEntry.Text))
            {
                response.AppendError("Chave de Acesso é obrigatória");
                return response;
            }

            if (_accessKeyEntry.Text.Length != 44)
            {
                response.AppendError("Chave de Acesso deve ter 44 caracteres");
                return response;
            }

            if (string.IsNullOrWhiteSpace(_sequentialNumberEntry.Text))
            {
                response.AppendError("Número Sequencial do Evento é obrigatório");
                return response;
            }

            if (!int.TryParse(_sequentialNumberEntry.Text, out int sequenciaEvento) || sequenciaEvento <= 0)
            {
                response.AppendError("Número Sequencial do Evento inválido");
                return response;
            }

            if (string.IsNullOrWhiteSpace(_receiptNumberEntry.Text))
            {
                response.AppendError("Número do Protocolo do Evento é obrigatório");
                return response;
            }

            return response;
        }
    }
}
