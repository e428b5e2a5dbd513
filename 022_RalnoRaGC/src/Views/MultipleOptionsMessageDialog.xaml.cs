using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interação lógica para MultipleOptionsMessageDialog.xaml
    /// </summary>
    public partial class MultipleOptionsMessageDialog : DXWindow
    {
        /// <summary>
        /// Propriedade auxiliar para indentificar se a janela deve ser fechada.
        /// </summary>
        private bool _forceClose;

        /// <summary>
        /// Propriedade auxiliar para indentificar se a janela pode ser fechada sem nenhuma ação.
        /// </summary>
        private bool _allowCancel;

        /// <summary>
        /// Titulo da opção múltipla.
        /// </summary>
        private string _caption;

        /// <summary>
        /// Lista de opções para seleção.
        /// </summary>
        private List<Framework.MessageMultipleOption> _options;

        /// <summary>
        /// Lista das opções previamente selecionadas.
        /// </summary>
        private List<object> _selectedOptions = new List<object>();

        /// <summary>
        /// Lista das opções que foram selecionadas durante a execução.
        /// </summary>
        private List<Framework.MessageMultipleOption> _resultOptions = new List<Framework.MessageMultipleOption>();

        /// <summary>
        /// Classe para definir a janela de opção múltipla.
        /// </summary>
        /// <param name="allowCancel">Valor indicando se a janela pode ser fechada sem ação.</param>
        /// <param name="title">Título da janela.</param>
        /// <param name="caption">Titulo da opção múltipla.</param>
        /// <param name="options">Lista de opções para seleção.</param>
        public MultipleOptionsMessageDialog(bool allowCancel, string title, string caption, List<Framework.MessageMultipleOption> options)
        {
            // Only the close button follows allowCancel here; the Cancel button is set separately
            // after InitializeComponent, once the named controls exist.
            Utils.DXToolWindowStyle style = new Utils.DXToolWindowStyle()
            {
                CloseButton = allowCancel,
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/document.png",
                IconPathType = UriKind.Absolute
            };

            new Utils.DXToolWindow(this, style);

            // With a null or empty option list no fields are set, so Caption and Options stay null
            // and the window is flagged to close immediately.
            if (options != null && options.Count > 0)
            {
                _allowCancel = allowCancel;
                _caption = caption;
                _options = options;

                if (!string.IsNullOrEmpty(title))
                {
                    this.Title = title;
                }

                // Must run after _options is assigned: it copies every option whose Selected flag
                // is set into SelectedOptions, which the XAML binds as the list box's EditValue.
                SetOptionsSelected();
            }
            else
            {
                _forceClose = true;
            }

            // InitializeComponent comes after the fields are filled so the bindings to Caption,
            // Options and SelectedOptions read the final values.
            InitializeComponent();

            this.ButtonCancel.IsEnabled = allowCancel;

            if (this._forceClose)
            {
                // Closing once the window has loaded means a caller that shows this dialog with no
                // options gets it closed before it ever waits for input.
                this.Loaded += (s, e) => this.Close();
            }
        }

        /// <summary>
        /// Propriedade para obter o titulo da opção múltipla.
        /// </summary>
        public string Caption
        {
            get
            {
                return _caption;
            }
        }

        /// <summary>
        /// Propriedade para obter a lista de opções de seleção.
        /// </summary>
        public List<Framework.MessageMultipleOption> Options
        {
            get
            {
                return _options;
            }
        }

        /// <summary>
        /// Propriedade para definir a lista de opções de seleção.
        /// </summary>
        public List<object> SelectedOptions
        {
            get
            {
                return _selectedOptions;
            }
            set
            {
                _selectedOptions = value;
            }
        }

        /// <summary>
        /// Propriedade para obter a lista de opções selecionadas durante a execução.
        /// </summary>
        public List<Framework.MessageMultipleOption> ResultOptions
        {
            get
            {
                return _resultOptions;
            }
        }

        /// <summary>
        /// Método para definir as opções previamente selecionadas.
        /// </summary>
        private void SetOptionsSelected()
        {
            // Appends to the existing list, so options already placed in SelectedOptions are kept
            // and may appear twice.
            if (_options != null && _options.Count > 0 && _selectedOptions != null)
            {
                foreach (Framework.MessageMultipleOption option in _options)
                {
                    if (option.Selected)
                    {
                        _selectedOptions.Add(option);
                    }
                }
            }
        }

        #region Methods/Functions

        /// <summary>
        /// Evento para confirmar a seleção de uma ou mais opções.
        /// </summary>
        /// <param name="sender">Objeto que sofreu a ação.</param>
        /// <param name="e">Argumentos do evento.</param>
        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            ObservableCollection<object> selectedItems = this.ListBoxOptions.SelectedItems;

            // The cast assumes every selected item is a MessageMultipleOption, which holds because
            // the list box is bound to Options.
            _resultOptions = selectedItems.Cast<Framework.MessageMultipleOption>().ToList();
            if (_resultOptions != null && _resultOptions.Count > 0)
            {
                // Setting DialogResult closes a modal dialog; with nothing selected the window
                // stays open and only a warning is shown.
                this.DialogResult = true;
            }
            else
            {
                Framework.MessageDispatcher.ViewMessage(Framework.ViewMessageImage.Warning,
                                               RalnoRa.Utils.Localization.Language.Translate(36047),
                                               RalnoRa.Utils.Localization.Language.Translate(39412));
            }
        }

        /// <summary>
        /// Evento para confirmar a não seleção de opções.
        /// </summary>
        /// <param name="sender">Objeto que sofreu a ação.</param>
        /// <param name="e">Argumentos do evento.</param>
        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        #endregion Methods/Functions
    }
}
