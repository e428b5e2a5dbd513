/*
 * Hosts the detail form for the selected fiscal event type and runs validation and issuing through
 * that form's handler. BuildDetailsForEventType swaps the handler: it removes and destroys the
 * previous widgets, asks the factory for a new handler and lets it fill the box. IssueEvent then
 * validates, issues and reports either an error or success in a dialog.
 */
using Gtk;
using RalnoRa.Business.Brazil.NFe.Base.Enum;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest.Factory.Brazil;
using XRest.Interface.Brazil;
using XRest.ViewModel.Brazil;

namespace XRest.UI_Forms.Brazil
{
    public class FiscalEventsDetailsView : BinContainer
    {
        private readonly VBox _mainVBox;
        private IFiscalEventDetailsHandler _currentBuilder;
        private readonly FiscalEventsManagementViewModel _viewModel;

        public FiscalEventsDetailsView(FiscalEventsManagementViewModel viewModel)
        {
            _mainVBox = new VBox();
            _viewModel = viewModel;
            Add(_mainVBox);
        }

        private void ClearVbox()
        {
            foreach (var child in _mainVBox.Children)
            {
                _mainVBox.Remove(child);
                child.Destroy();
            }
        }

        public void BuildDetailsForEventType(FiscalEventType eventType)
        {
            ClearVbox();

            // A value of -1 leaves the area empty with no handler. A later IssueEvent then returns
            // failure without showing any dialog.
            if ((int)eventType == -1)
            {
                _currentBuilder = null;
                return;
            }

            _currentBuilder = FiscalEventDetailsBuilderFactory.Create(eventType, _viewModel);
            _currentBuilder.Build(_mainVBox);
            ShowAll();
        }

        public FunctionResponse IssueEvent()
        {
            var response = new FunctionResponse(true);

            if (_currentBuilder == null)
            {
                response.Success = false;
                return response;
            }

            // Merging into the initially successful response carries the handler's errors over.
            // The event is issued only when validation left the response successful.
            response.Merge(_currentBuilder.Validate());

            if (!response.Success)
            {
                MessageDG.ShowError(WidgetUtil.GetActiveWindow(), "Erro", response.GetErrorMessage());
                return response;
            }

            response.Merge(_currentBuilder.IssueEvent());

            if (!response.Success)
            {
                MessageDG.ShowError(WidgetUtil.GetActiveWindow(), "Erro", response.GetErrorMessage());
                return response;
            }

            MessageDG.ShowSuccess(WidgetUtil.GetActiveWindow(), "Sucesso", "Evento emitido com sucesso");
            return response;
        }
    }
}
