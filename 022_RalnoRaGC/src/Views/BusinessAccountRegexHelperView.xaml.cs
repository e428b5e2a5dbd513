/*
 * A regular-expression tester window that serves as its own DataContext and raises property-change
 * notifications for the pattern and sample text it binds. Changing either value marks the cached
 * matches as stale. Each click on the execute button then steps through the matches by selecting
 * the next one in SampleTextEdit, wrapping back to the first after the last. The pattern is
 * recompiled, case-insensitively, only after such a change. When there are no matches the
 * selection is cleared and a translated warning is shown. If no sample is given, a fixed word list
 * is used.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Lógica de interacção para BusinessAccountRegexHelperView.xaml
    /// </summary>
    public partial class BusinessAccountRegexHelperView : DevExpress.Xpf.Core.DXWindow, INotifyPropertyChanged
    {
        private string _regex;
        private string _sampleText;
        /// <summary>
        /// This starts true so that the first execute click compiles the pattern, even though the
        /// setters also set it.
        /// </summary>
        private bool _changedExpOrSample = true;
        /// <summary>
        /// These are the matches cached from the last compile and the index of the match the next
        /// click will select.
        /// </summary>
        private MatchCollection _matchCollection;
        private int _matchIndex;

        public string RegexText
        {
            get { return _regex; }
            set
            {
                _regex = value;
                _changedExpOrSample = true;
                RaisePropertyChanged("RegexText");
            }
        }

        public string SampleText
        {
            get { return _sampleText; }
            set
            {
                _sampleText = value;
                _changedExpOrSample = true;
                RaisePropertyChanged("SampleText");
            }
        }

        #region constructor

        public BusinessAccountRegexHelperView(string regex = null, string sample = null)
        {
            new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/document-import.png",
                IconPathType = UriKind.Absolute
            });

            DataContext = this;
            InitializeComponent();
            // The values are assigned through the properties after InitializeComponent, so the
            // notifications reach the bound editors and the cache is marked stale.
            SampleText = sample ?? localSampleText();
            RegexText = regex ?? null;
        }

        #endregion

        #region methods

        private void btClose_Click(object sender, RoutedEventArgs e)
        {
            // The window always closes with a true result, since the tester produces nothing for
            // its caller.
            DialogResult = true;
        }

        private void btExecuteNext_Click(object sender, RoutedEventArgs e)
        {
            RegexRecognition();
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Preenche a Sample Text com texto genérico para efectuar o teste à sintaxe da expressão regular.
        /// </summary>
        /// <returns>texto de exemplo</returns>
        private string localSampleText()
        {
            return "Name Vendas Compras Vencimentos Pagamentos Imóveis Prestação Aluguer Condomínio Seguro/Vigilância IMI/Taxa Lixo/Iluminação Garagem/Estacionamento Reformas/Manutençãomovel Utilidades Telecomunicações Luz Gás Água Internet Televisão Saúde Seguro de Saúde Seguro de Vida Consulta Médica Consulta Dentista Medicamentos Alimentação Supermercado Restaurantes VestuárioEmpregado/a Doméstica Lavandaria Cabeleireiro Transportes Prestação Carro/Leasing Combustível Seguro Carro Imposto de Circulação Transportes Publicos Manutenção/Mecânico Educação Mensalidade Escolar Material Escolar Propinas Transporte Escolar Lazer/Recreação Cinema Teatro Ginásio Viagens  Entretenimento Férias Advogado Pensões Contabilista Outros .";
        }

        private void ClearSampleText()
        {
            this.SampleText = string.Empty;
        }

        private void RegexRecognition()
        {
            // Any exception, such as a malformed pattern rejected by the Regex constructor, is
            // caught and ignored, so the selection stays as it was and no message appears.
            try
            {
                if (_regex != string.Empty && _sampleText != string.Empty)
                {
                    // The single-pass loop exists only so that break can skip the second selection
                    // block right after a fresh compile has already selected the first match.
                    do
                    {
                        // A recompile also happens when there is no cached collection yet, even if
                        // the stale flag was cleared.
                        if (_changedExpOrSample || _matchCollection == null)
                        {

                            _changedExpOrSample = false;
                            this._matchIndex = 0;
                            Regex regexFilter = new Regex(_regex, RegexOptions.IgnoreCase);

                            _matchCollection = regexFilter.Matches(_sampleText);

                            if (this._matchCollection.Count > 0)
                            {

                                System.Windows.Input.Keyboard.Focus(SampleTextEdit);
                                SampleTextEdit.Select(this._matchCollection[0].Index, this._matchCollection[0].Length);
                                SampleTextEdit.UpdateLayout();
                                // After selecting match 0, the index moves to 1, or wraps to 0
                                // when there is only one match, so the next click continues from
                                // there.
                                this._matchIndex++;
                                if (_matchIndex > this._matchCollection.Count - 1) { _matchIndex = 0; }
                                break;
                            }
                        }

                        // This runs on clicks with an unchanged pattern and sample. With 3 matches
                        // and the index at 1, the clicks select 1, then 2, then wrap to 0.
                        if (this._matchCollection.Count > 0)
                        {
                            System.Windows.Input.Keyboard.Focus(SampleTextEdit);
                            SampleTextEdit.Select(this._matchCollection[this._matchIndex].Index, this._matchCollection[this._matchIndex].Length);
                            SampleTextEdit.UpdateLayout();
                            this._matchIndex++;
                            if (_matchIndex > this._matchCollection.Count - 1) { _matchIndex = 0; }
                        }
                        else
                        {
                            System.Windows.Input.Keyboard.Focus(SampleTextEdit);
                            // An empty selection at offset 0 removes any highlight left from an
                            // earlier pattern before the warning is shown.
                            SampleTextEdit.Select(0, 0);
                            SampleTextEdit.UpdateLayout();
                            RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, Language.Translate(41127), Language.Translate(41129));
                        }

                    } while (false);

                }
            }
            catch (Exception)
            {
            }

        }

        #endregion
    }
}
