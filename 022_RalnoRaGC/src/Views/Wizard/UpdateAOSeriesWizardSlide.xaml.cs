/*
 * Wizard slide where existing document series are marked inactive and new series are defined.
 * ExistingSeries wraps each old series in OldSerie, which starts it as inactive. AllInactive
 * summarises those flags as a tri-state value for a header check box. NewSeries holds the series
 * being created. SelectNewSerie either selects an existing entry or adds a new one with the next
 * free id above both the global list and the ids already in use. CanNavigateNextSlide validates
 * the new series before the wizard may move on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// Interaction logic for UpdateAOSeriesWizardSlide.xaml
    /// </summary>
    public partial class UpdateAOSeriesWizardSlide : UserControl, IWizardSlide, INotifyPropertyChanged
    {
        private ObservableCollection<OldSerie> _existingSeries;
        private ObservableCollection<XConfigDocumentsSeriesBE> _newSeries;
        private XConfigDocumentsSeriesBE _newSerie;

        /// <summary>
        /// Computed once when the slide is constructed. LINQ Max throws on an empty sequence, so
        /// the global series list must hold at least one entry by then.
        /// </summary>
        private int _lastId = GlobalVars.GlobalListXConfigDocumentsSeries.Max(x => x.Id);
        private bool _inactiveChangedByCode;

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        public UpdateAOSeriesWizardSlide(string keyId)
        {
            KeyId = keyId;
            InitializeComponent();
        }

        /// <summary>
        /// AllInactive is also raised because its value derives from the replaced collection.
        /// </summary>
        public ObservableCollection<OldSerie> ExistingSeries
        {
            get { return _existingSeries; }
            set
            {
                _existingSeries = value;
                RaisePropertyChanged("ExistingSeries");
                RaisePropertyChanged("AllInactive");
            }
        }

        /// <summary>
        /// Returns false when the list is null or has no inactive series, true when every series is
        /// inactive, and null when mixed. For example, 2 of 3 inactive gives null. An empty list
        /// hits case 0 first and gives false.
        /// </summary>
        public bool? AllInactive
        {
            get
            {
                if (_existingSeries != null)
                {
                    switch (_existingSeries.Count(x => x.Inactive))
                    {
                        case 0: { return false; } break;
                        case var x when _existingSeries.Count == x: { return true; } break;
                        default: { return null; } break;
                    }
                }
                return false;
            }
            // Writes the value to each wrapper, and each wrapper raises its own Inactive change.
            // The value must be non-null and ExistingSeries must be assigned.
            set
            {
                foreach (OldSerie serie in _existingSeries)
                {
                    serie.Inactive = (bool)value;
                }
            }
        }

        /// <summary>
        /// The collection must be non-null. If it is empty, SelectNewSerie(null) adds a freshly
        /// numbered series, so the grid starts with one editable row.
        /// </summary>
        public ObservableCollection<XConfigDocumentsSeriesBE> NewSeries
        {
            get { return _newSeries; }
            set
            {
                _newSeries = value;
                RaisePropertyChanged("NewSeries");
                SelectNewSerie(_newSeries.FirstOrDefault());
            }
        }

        /// <summary>
        /// The series currently selected in the new-series grid; RemoveSerieClick removes this one.
        /// </summary>
        public XConfigDocumentsSeriesBE NewSerie
        {
            get { return _newSerie; }
            set
            {
                _newSerie = value;
                RaisePropertyChanged("NewSerie");
            }
        }

        public string KeyId { get; set; }

        public string NextButtonText
        {
            get { return null; }
        }

        public object Result
        {
            get { return null; }
        }

        public List<Button> ExtraButtons
        {
            get { return null; }
        }

        public void SlideLoaded()
        {

        }

        public void SlideUnLoaded()
        {

        }

        public bool CanNavigatePreviousSlide()
        {
            return true;
        }

        /// <summary>
        /// Checks run per series in this order: positive id, no clash with an existing global id,
        /// no duplicate among the new series, then a non-empty description. The first failure shows
        /// its message and blocks navigation.
        /// </summary>
        public bool CanNavigateNextSlide()
        {
            #region Checks para Series novas
            foreach (XConfigDocumentsSeriesBE serie in _newSeries)
            {
                if (serie.Id < 1)
                {
                    MessageDispatcher.Show("O Id da nova serie " + serie.Id.ToString() + " não é válido."
                        , "Atenção");
                    return false;
                }
                if (GlobalVars.GlobalListXConfigDocumentsSeries.Exists(x => x.Id == serie.Id))
                {
                    MessageDispatcher.Show("Já existe uma serie antiga com o Id => " + serie.Id.ToString() + "."
                        , "Atenção");
                    return false;
                }
                // The entry being checked is excluded, so only a second entry with the same id
                // counts as a duplicate.
                if (_newSeries.Any(x => x != serie && x.Id == serie.Id))
                {
                    MessageDispatcher.Show("Existem novos Ids duplicados (" + serie.Id.ToString() + ")."
                        , "Atenção");
                    return false;
                }
                if (String.IsNullOrEmpty(serie.Description))
                {
                    MessageDispatcher.Show("Existem novas series sem descrição.", "Atenção");
                    return false;
                }
            }
            #endregion
            return true;
        }

        #region EventHandler
        /// <summary>
        /// Eventos dos botões => Adicionar / Remover
        /// </summary>
        private void AddSerieClick(object sender, RoutedEventArgs e)
        {
            SelectNewSerie(); //Criar nova serie.
        }

        /// <summary>
        /// After removal the first remaining series is selected. If none remain, SelectNewSerie
        /// creates a new one, so this path never leaves the list empty.
        /// </summary>
        private void RemoveSerieClick(object sender, RoutedEventArgs e)
        {
            if (_newSerie != null)
            {
                _newSeries.Remove(_newSerie);
                //Selecionar a novo primeira nova serie
                SelectNewSerie(_newSeries.FirstOrDefault());
            }
        }

        /// <summary>
        /// Eventos da grelha das series antigas
        /// </summary>
        private void OldSerieCellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            if (e.Column.FieldName == "Inactive")
                if (e.OldValue != e.Value)
                {
                    e.Source.CommitEditing();
                    RaisePropertyChanged("AllInactive");
                }
        }

        /// <summary>
        /// Evento para forçar mostrar a celula editavel
        /// </summary>
        private void OldSeriesChangeColumn(object sender, CurrentColumnChangedEventArgs e)
        {
            if (e != null && e.Source != null && e.Source is GridControl && e.NewColumn != null && e.NewColumn.FieldName != "Inactive")
            {
                GridControl grid = (e.Source as GridControl);
                grid.CurrentColumn = grid.Columns.GetColumnByFieldName("Inactive");
                grid.View.ShowEditor();
            }
        }

        /// <summary>
        /// Evento para forçar mostrar a celula editavel
        /// </summary>
        private void NewSeriesChangeColumn(object sender, CurrentColumnChangedEventArgs e)
        {
            if (e != null && e.Source != null && e.Source is GridControl && e.NewColumn != null && e.NewColumn.FieldName != "Id" && e.NewColumn.FieldName != "Description")
            {
                GridControl grid = (e.Source as GridControl);
                grid.CurrentColumn = grid.Columns.GetColumnByFieldName("Description");
                grid.View.ShowEditor();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Método para colocar a serie em edição, ou para adicionar uma nova
        /// </summary>
        private void SelectNewSerie(XConfigDocumentsSeriesBE serie = null)
        {
            if (serie == null)
            {
                serie = new XConfigDocumentsSeriesBE();
                // New series take the software certification number converted to int.
                serie.CertificationNumber = Convert.ToInt32(Constant.SoftwareCertificateNumber);
                if (_newSeries.Count > 0)
                {
                    int max = _newSeries.Max(x => x.Id);
                    if (max > _lastId)
                        serie.Id = max + 1;
                    else
                        serie.Id = _lastId + 1;
                }
                else
                    serie.Id = _lastId + 1;
            }
            // A series that is already present is only selected, not added a second time.
            if (_newSeries.Count == 0 || !_newSeries.Contains(serie))
            {
                _newSeries.Add(serie);
            }
            NewSerie = serie;
        }

        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Inner Classes
        /// <summary>
        /// Bindable wrapper around an existing series entity; Inactive reads and writes the
        /// entity's own flag.
        /// </summary>
        public class OldSerie : INotifyPropertyChanged
        {
            XConfigDocumentsSeriesBE _serie;
            public OldSerie (XConfigDocumentsSeriesBE serie)
            {
                // Mutates the entity that is passed in, so each wrapped old series starts inactive
                // and AllInactive starts true for a non-empty list.
                serie.Inactive = true;
                _serie = serie;
            }
            public XConfigDocumentsSeriesBE Serie { get { return _serie; } }
            public bool Inactive { get { return _serie.Inactive; } set { _serie.Inactive = value; RaisePropertyChanged("Inactive"); } }

            public event PropertyChangedEventHandler PropertyChanged;
            public void RaisePropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

    }
}
