/*
 * Wizard slide where each old series row is given the id of a new series. List holds the
 * SerieMatch rows and NewSeries holds the available new series keyed by id. Both are assigned from
 * outside through the bindable properties. CanNavigateNextSlide stops the wizard until every row's
 * NewSerie is a key of NewSeries. ChangeColumn keeps grid focus on the one editable column.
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
    /// Interaction logic for UpdateAOSeriesMatchWizardSlide.xaml
    /// </summary>
    public partial class UpdateAOSeriesMatchWizardSlide : UserControl, IWizardSlide, INotifyPropertyChanged
    {
        private ObservableCollection<SerieMatch> _list;
        /// <summary>
        /// Keyed by the new series id; the description value is what the grid can show for each id.
        /// </summary>
        private Dictionary<int, string> _newSeries;

        public UpdateAOSeriesMatchWizardSlide(string keyId)
        {
            KeyId = keyId;
            InitializeComponent();
        }

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        /// <summary>
        /// Setting either collection raises PropertyChanged so the XAML grid rebinds to the new
        /// instance.
        /// </summary>
        public ObservableCollection<SerieMatch> List
        {
            get { return _list; }
            set
            {
                _list = value;
                RaisePropertyChanged("List");
            }
        }

        public Dictionary<int, string> NewSeries
        {
            get { return _newSeries; }
            set
            {
                _newSeries = value;
                RaisePropertyChanged("NewSeries");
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
        /// Both List and NewSeries must be assigned before this runs, because the loop and the
        /// lookup do not check for null.
        /// </summary>
        public bool CanNavigateNextSlide()
        {
            // verificar se todas series tem mapeamento
            foreach (SerieMatch match in _list)
            {
                // Dictionary keys are unique, so the count is 0 or 1. A row left at the int
                // default 0 passes only if NewSeries has key 0. The first unmatched row shows a
                // warning and blocks navigation.
                if (_newSeries.Count(x => x.Key == match.NewSerie) < 1)
                {
                    MessageDispatcher.Show("Existem series antigas sem atribuição de nova serie.", "Atenção");
                    return false;
                }
            }

            return true;
        }

        #region EventHandler
        /// <summary>
        /// Any attempt to move to another column sends focus back to NewSerie, the only column the
        /// user maps.
        /// </summary>
        private void ChangeColumn(object sender, CurrentColumnChangedEventArgs e)
        {
            if (e != null && e.Source != null && e.Source is GridControl && e.NewColumn != null && e.NewColumn.FieldName != "NewSerie")
            {
                GridControl grid = (e.Source as GridControl);
                grid.CurrentColumn = grid.Columns.GetColumnByFieldName("NewSerie");
            }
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
        /// One grid row that pairs an existing series with the id chosen for its replacement.
        /// </summary>
        public class SerieMatch
        {
            public XConfigDocumentsSeriesBE OldSerie { get; set; }
            /// <summary>
            /// Display text "Id - Description", for example Id 3 with description "A" gives "3 -
            /// A"; it is null when no old series is set.
            /// </summary>
            public string OldSerieHolder
            {
                get
                {
                    if (OldSerie != null)
                        return OldSerie.Id.ToString() + " - " + OldSerie.Description;
                    return null;
                }
            }

            public int NewSerie { get; set; }
        }
        #endregion

    }
}
