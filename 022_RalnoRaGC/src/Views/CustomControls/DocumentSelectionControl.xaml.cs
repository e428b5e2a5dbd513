/*
 * Lets the user pick a document type, series and number. Init takes these three values from an
 * existing identifier, or else from the first entries of the supplied lists. It then wraps them in
 * a SalesDocument held by a new SalesDocumentPresenter and raises change notifications for every
 * bound property. Later changes to Type or Series are copied into the presenter's current
 * document, and Number is reloaded from the stored counter for that type and series pair. Init
 * must run before Type or Series is set, because their setters use the presenter that Init
 * creates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views.CustomControls
{
    public partial class DocumentSelectionControl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private List<XConfigDocumentsTypesBE> _docList;
        private List<XConfigDocumentsSeriesBE> _seriesList;

        private int _type;
        private int _series;
        private int _number;
        private DocumentIdentifier _selectedDocument;

        private SalesDocumentPresenter _presenter;
        public SalesDocumentPresenter Presenter { get { return _presenter; } }

        public DocumentSelectionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// With no selected document, both lists must be non-empty, since their first entries are
        /// read and the number starts at 0. With a selected document, docType stays null when no
        /// entry in docs has the matching Id.
        /// </summary>
        public void Init(List<XConfigDocumentsTypesBE> docs, List<XConfigDocumentsSeriesBE> series, DocumentIdentifier selectedDocument)
        {
            _docList = docs;
            _seriesList = series;
            _selectedDocument = selectedDocument;
            

            XConfigDocumentsTypesBE docType = null;

            if (_selectedDocument != null)
            {
                _type = _selectedDocument.Type;
                _series = _selectedDocument.Series;
                _number = _selectedDocument.Number;
                docType = docs.FirstOrDefault(x => x.Id == _type);
            }
            else
            {
                _type = _docList[0].Id;
                _series = _seriesList[0].Id;
                _number = 0;
                docType = _docList[0];
            }

            // A new presenter is built on every call, which is why Presenter itself is announced
            // as changed below.
            _presenter = new SalesDocumentPresenter(Data.Db.CurrentDatabase, default(EDocumentType), null);

            SalesDocument doc = new SalesDocument();
            doc.Type = _type;
            doc.Series = _series;
            doc.Number = _number;
            doc.TypeEntity = docType;
            doc.IsNew = false;
            _presenter.CurrentDocument = doc;

            // These are raised together so that bindings made before Init, which read null lists
            // and zero values, pick up the new state.
            OnPropertyChanged("Presenter");
            OnPropertyChanged("DocumentList");
            OnPropertyChanged("SeriesList");
            OnPropertyChanged("Number");
            OnPropertyChanged("Series");
            OnPropertyChanged("Type");
        }

        /// <summary>
        /// Sets Number to the stored counter value for the current type and series, or to 0 when no
        /// counter exists. The value is used as stored and is not incremented.
        /// </summary>
        private void UpdateNumber()
        {
            var counter = new Data.DocumentCounterProvider(Data.Db.CurrentDatabase).Get(_type, _series);
            if(counter != null)
            {
                _number = counter.Counter;
            } else
            {
                _number = 0;
            }
            OnPropertyChanged("Number");
        }
        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        public List<XConfigDocumentsTypesBE> DocumentList { get { return _docList; } }
        public List<XConfigDocumentsSeriesBE> SeriesList { get { return _seriesList; } }
        public int Number { get { return _number; } set { _number = value; OnPropertyChanged("Number"); }  }
        /// <summary>
        /// Setting Series or Type writes the value into the presenter's document and then refreshes
        /// Number, so any number typed in by hand is replaced.
        /// </summary>
        public int Series { get { return _series; } set { _series = value; _presenter.CurrentDocument.Series = _series; OnPropertyChanged("Series"); UpdateNumber(); } }
        public int Type { get { return _type; } set { _type = value; _presenter.CurrentDocument.Type = _type; OnPropertyChanged("Type"); UpdateNumber(); } }

       
    }
}
