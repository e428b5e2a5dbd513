/*
 * Builds the form for accepting or refusing an IBS/CBS debit on a document identified by its
 * access key, and sends that choice to the view model's NFe manager. Build creates the key entry
 * and a pair of grouped radio buttons that Validate and IssueEvent then read, so Build must run
 * first. Validate checks only the key. The choice needs no check, because exactly one button in a
 * GTK radio group is active.
 */
using Gtk;
using static XRest.SkinUtilsUI;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest.Interface.Brazil;

namespace XRest.UI_Forms.Brazil
{
    public class IbsCbsDebitAcceptanceBuilder : IFiscalEventDetailsHandler
    {
        private const int DefaultLabelWidth = 120;
        private const Font.FontSize DefaultLabelFontSize = Font.FontSize.Paragraph1;
        private const int DefaultFontSize = 9;

        private readonly ViewModel.Brazil.FiscalEventsManagementViewModel _viewModel;

        /// <summary>
        /// Assigned only in Build, so these stay null until the form has been built.
        /// </summary>
        private EntryXD _accessKeyEntry;
        private RadioButton _acceptanceButtonYes;
        private RadioButton _acceptanceButtonNo;

        public IbsCbsDebitAcceptanceBuilder(ViewModel.Brazil.FiscalEventsManagementViewModel viewModel)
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

            //acceptance

            var acceptanceLabel = new Label("Confirmação")
            {
                Xalign = 0, WidthRequest = ViewUtils.scale(DefaultLabelWidth)
            };

            acceptanceLabel.SetLabelFont(fontSize: DefaultLabelFontSize);

            _acceptanceButtonYes = new RadioButton("Aceitar Débito");
            // Each radio label takes the skin's font colour and the skin's font at the scaled
            // default size, matching the entry.
            _acceptanceButtonYes.Child.SetForegroundColor(LoadedSkin.SkinFontColor);

            _acceptanceButtonYes.Child.ModifyFont(
                Pango.FontDescription.FromString($"{LoadedSkin.SkinFontName} {ViewUtils.scale(DefaultFontSize)}"));

            // Passing the first button puts this one in the same group, so selecting one clears
            // the other. GTK makes a group's first button active at creation, so "Aceitar Débito"
            // starts selected.
            _acceptanceButtonNo = new RadioButton(_acceptanceButtonYes, "Recusar Débito");
            _acceptanceButtonNo.Child.SetForegroundColor(LoadedSkin.SkinFontColor);

            _acceptanceButtonNo.Child.ModifyFont(
                Pango.FontDescription.FromString($"{LoadedSkin.SkinFontName} {ViewUtils.scale(DefaultFontSize)}"));


            var acceptanceLine = new HBox();

            acceptanceLine.PackStart(acceptanceLabel, false, false, 0);
            acceptanceLine.PackStart(_acceptanceButtonYes, false, false, 5);
            acceptanceLine.PackStart(_acceptanceButtonNo, false, false, 5);

            container.PackStart(accessKeyLine);
            container.PackStart(acceptanceLine, false, false, 15);
        }


        /// <summary>
        /// Sends the trimmed key together with true when "Aceitar Débito" is active, or false when
        /// "Recusar Débito" is. The manager's response is returned as is.
        /// </summary>
        public FunctionResponse IssueEvent()
        {
            var accessKeyValue = _accessKeyEntry.Text.Trim();
            var acceptanceValue = _acceptanceButtonYes.Active;

            return _viewModel._nfeManager.SendIbsCbsDebitAcceptance(accessKeyValue, acceptanceValue);
        }

        /// <summary>
        /// Applies the same key checks as the cancellation form and stops at the first failure:
        /// empty or blank text comes first, then any length other than 44.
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


            return response;
        }
    }
}
