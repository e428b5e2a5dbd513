/*
 * A wizard slide that lists the documents chosen for cost distribution in a grid. The user adds
 * documents through the shared data object and removes them with a delete button placed in the net
 * amount column. Moving forward is blocked while the list is empty. The constructor makes the data
 * object the DataContext and then hooks the grid's Loaded event, where the error panel and label
 * are fetched and the column editors are replaced. CanNavigateNextSlide uses the panel and label
 * set in that handler, so it depends on the grid having loaded first.
 */
namespace RalnoRa.GC.Views {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.Editors.Settings;
    using DevExpress.Xpf.Grid;
    using RalnoRa.GC.Views.Wizard;
    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;

    /// <summary>
    /// Slide for the distribute costs wizard.
    /// </summary>
    public partial class DistributeCostsSelectDocuments : UserControl, IWizardSlide {
        private string _keyId;
        private DistributeCostsSelectDocumentsObject _dataContext;
        private StackPanel _errorStackPanel;
        private Label _errorLabel;

        public DistributeCostsSelectDocuments(string keyId, DistributeCostsSelectDocumentsObject dataContext) {
            _keyId = keyId;

            // Setting DataContext before InitializeComponent lets the XAML bindings resolve
            // against the data object as soon as the elements are created.
            this.DataContext = _dataContext = dataContext;

            InitializeComponent();
            // The handler replaces the editors of the TotalNetAmount and CreationDate columns and
            // looks up the error panel used by CanNavigateNextSlide.
            this.GridSelectedDocuments.Loaded += GridSelectedDocuments_Loaded;
        }

        #region IWizardSlide Members

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        public string KeyId {
            get { return _keyId; }
            set { this._keyId = value; }
        }

        /// <summary>
        /// Returns the live collection held by the data object, so documents removed with the
        /// grid's delete button are also gone from what the wizard reads.
        /// </summary>
        public object Result {
            get { return _dataContext.SelectedDocuments; }
        }

        public string NextButtonText {
            get { return null; }
        }

        public List<Button> ExtraButtons {
            get { return null; }
        }

        /// <summary>
        /// IsValid returns an empty string when at least one document is selected. Any other text
        /// is shown in the error panel and stops navigation. An empty result hides the panel again.
        /// </summary>
        public bool CanNavigateNextSlide() {
            if (!String.IsNullOrEmpty(_dataContext.IsValid())) {
                _errorStackPanel.Visibility = Visibility.Visible;
                _errorLabel.Content = _dataContext.IsValid();
                return false;
            }
            else {
                //Esconde o stackpanel de erros
                _errorStackPanel.Visibility = Visibility.Collapsed;
                return true;
            }
        }

        public bool CanNavigatePreviousSlide() {
            return true;
        }

        public void SlideLoaded() {

        }

        public void SlideUnLoaded() {

        }

        #endregion

        #region Edit Controls Events
        private void GridSelectedDocuments_Loaded(object sender, RoutedEventArgs e) {
            try {
                // The "Errors" panel comes from the resources, and its second child is taken as
                // the label for the validation text. A different child layout makes the cast
                // throw, and the catch below only logs it.
                _errorStackPanel = (StackPanel)this.FindResource("Errors");
                _errorLabel = (Label)_errorStackPanel.Children[1];

                // Adiciona botão de remoção à coluna do valor líquido
                GridColumn column = this.GridSelectedDocuments.Columns.GetColumnByFieldName("TotalNetAmount");
                if (column != null) {
                    //Cria o botão de remoção
                    ButtonInfo btInfo;
                    btInfo = new ButtonInfo {
                        GlyphKind = GlyphKind.Delete,
                        Content = global::RalnoRa.Utils.Localization.Language.Translate(37409)
                    };
                    btInfo.Click += new RoutedEventHandler(btInfo_DeleteSelectedDocuments);

                    //Cria o editor da coluna
                    TextEditSettings editor = (TextEditSettings)column.EditSettings;
                    ButtonEditSettings settings = new ButtonEditSettings {
                        AllowDefaultButton = false,
                        IsTextEditable = true
                    };
                    // Aplica mask e horizontalContentAlignment do amountEditor ao novo editor
                    if (editor != null) {
                        settings.Mask = editor.Mask;
                        settings.MaskType = editor.MaskType;
                        settings.MaskUseAsDisplayFormat = editor.MaskUseAsDisplayFormat;
                        settings.HorizontalContentAlignment = editor.HorizontalContentAlignment;
                    }
                    settings.Buttons.Add(btInfo);

                    column.EditSettings = settings;


                    // The handler detaches only when the net amount column was found; otherwise it
                    // runs again on every later Loaded event.
                    this.GridSelectedDocuments.Loaded -= GridSelectedDocuments_Loaded;
                }

                // Torna coluna Data de Emissão Read Only
                column = this.GridSelectedDocuments.Columns.GetColumnByFieldName("CreationDate");
                if (column != null) {
                    // Together with BeforeShowingEditor, which cancels editing for this column,
                    // this keeps the issue date read-only.
                    ButtonEditSettings settings = new ButtonEditSettings {
                        AllowDefaultButton = false,
                        IsTextEditable = false
                    };
                    column.EditSettings = settings;
                }
            }
            catch (Exception ex) {
                // A failure is logged and swallowed, so column settings applied before the
                // exception remain and the error panel fields can stay null.
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Remove o documento selecionado da lista de documentos a distribuir
        /// </summary>
        private void btInfo_DeleteSelectedDocuments(object sender, RoutedEventArgs e) {
            // Acts on the row tracked by SelectedDocument and does nothing when no row is
            // selected. The Guid is also removed from AddedDocuments so a later search can add the
            // same document again.
            if (_dataContext.SelectedDocument != null) {
                _dataContext.AddedDocuments.Remove(_dataContext.SelectedDocument.Guid);
                _dataContext.SelectedDocuments.Remove(_dataContext.SelectedDocument);
                _dataContext.SelectedDocument = null;
            }
        }
        #endregion

        #region UI Events
        private void uiAddDocument_Click(object sender, RoutedEventArgs e) {
            _dataContext.AddDocumentsToDistribute();

            // The grid is refreshed after the data object has appended any accepted documents to
            // SelectedDocuments.
            this.GridSelectedDocuments.RefreshData();
        }
        #endregion

        #region Custom Events
        /// <summary>
        /// Não permite editor na coluna Data de Emissão
        /// </summary>
        private void BeforeShowingEditor(object sender, ShowingEditorEventArgs e) {
            if (e.Column.FieldName == "CreationDate") {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Mostra apenas a sigla
        /// </summary>
        private void ComboBoxEdit_CustomDisplayText(object sender, CustomDisplayTextEventArgs e) {
            // A combo text such as "FTF - description" is cut at the first '-' and trimmed to
            // "FTF". Split always yields at least one element, so every non-empty text is replaced
            // and marked handled.
            string text = e.DisplayText;
            if (!String.IsNullOrEmpty(text)) {
                string[] result = text.Split('-');
                if (result.Length > 0) {
                    e.DisplayText = result[0].Trim();
                    e.Handled = true;
                }
            }
        }

        #endregion
    }
}
