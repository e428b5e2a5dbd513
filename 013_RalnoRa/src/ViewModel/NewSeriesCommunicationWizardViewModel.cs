/*
 * Drives a wizard that communicates one document series. Init lists every active ATCUD document
 * type together with the AT code of its nature. The selection is then stored through
 * SaveSelectedDocTypes and checked with VerifyDocTypesColisions. GetCountersToComunicateDictionary
 * groups the selected types by series and nature code, and it can only run after
 * SaveSelectedDocTypes, because it iterates the stored selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.ViewModel
{
    public class NewSeriesCommunicationWizardViewModel
    {
        #region Members

        private int _slide;
        private bool _proccessed;
        private XConfigDocumentsSeriesBE _currentSerie;
        private List<DocCommunicationConfig> _docTypesToSelect;
        private List<DocCommunicationConfig> _selectedDocTypes;
        private List<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig> _countersToComunicate;
        private List<DocumentNature> _natures;
        private List<XConfigDocumentsCountersBE> _counters;

        private Data.DocumentCounterProvider _counterProvider;
        private Data.DbUniversal _db = Data.Db.CurrentDatabase.Clone();
        private SeriesCommunicationWebService _webservice;

        #endregion

        public NewSeriesCommunicationWizardViewModel(XConfigDocumentsSeriesBE serie)
        {
            this._currentSerie = serie.Clone();

            this._counterProvider = new Data.DocumentCounterProvider(this._db);
            this._natures = DocumentNature.GetATCUDDocumentNatureList();

            Init();
        }

        #region Methods

        /// <summary>
        /// Builds one entry per active ATCUD document type. The nature is found by matching the
        /// type's InvoiceType to a nature KeyId, and with no match ATNatureKeyId stays null.
        /// </summary>
        private void Init()
        {
            this._slide = 0;

            var date = new RalnoRa.Framework.Date(DateTime.Today).DateTimeValue;

            this._docTypesToSelect = new List<DocCommunicationConfig>();
            var docType = new DocCommunicationConfig();

            // Inicialização de tipos de documentos que podem ser comunicados
            foreach (var doc in GlobalVars.GlobalListXConfigDocumentsTypes)
            {
                if (doc.IsATCUDDocument() && !doc.Inactive)
                {
                    docType = new DocCommunicationConfig();

                    docType.DocId = doc.Id;
                    docType.DocKeyId = doc.KeyId;
                    docType.DocDescription = doc.Description;

                    var nature = this._natures.FirstOrDefault(x => x.KeyId == doc.InvoiceType);
                    if (nature != null)
                    {
                        docType.ATNatureKeyId = nature.ATKeyId;
                    }

                    this._docTypesToSelect.Add(docType);
                }
            }
        }

        /// <summary>
        /// Keeps a reference to the caller's list and always returns true.
        /// </summary>
        public bool? SaveSelectedDocTypes(List<DocCommunicationConfig> list)
        {
            this._selectedDocTypes = list;
            return true;
        }

        #endregion

        #region Validations

        /// <summary>
        /// Each further type whose nature code was already seen adds one error, so three types
        /// sharing a code give two errors. HashSet accepts null, so two types without a code also
        /// collide. An empty selection leaves the set empty and adds the "select at least one"
        /// error.
        /// </summary>
        public FunctionResponse VerifyDocTypesColisions(List<DocCommunicationConfig> selectedDocTypes)
        {
            var fResponse = new FunctionResponse(true);
            fResponse.CanShowErrorMessage = true;
            HashSet<string> natures = new HashSet<string>();

            foreach (var doc in selectedDocTypes)
            {
                if (natures.Contains(doc.ATNatureKeyId) == true)
                {
                    fResponse.AppendError("Existe mais que um tipo de documento com a natureza '" + doc.ATNatureKeyId + "'.");
                }
                else
                {
                    natures.Add(doc.ATNatureKeyId);
                }
            }

            if (natures.Count == 0)
            {
                fResponse.AppendError("Tem de seleccionar pelo menos um tipo de documento a ser comunicado.");
            }

            return fResponse;
        }

        #endregion

        #region Send to Server

        /// <summary>
        /// Returns series id, then nature code, then entries, or null when nothing is selected.
        /// Every entry carries the current series id, so the outer dictionary has a single key.
        /// Example: A and B with code "FT" and C with "NC" give {series: {"FT": [A, B], "NC":
        /// [C]}}.
        /// </summary>
        public Dictionary<int, Dictionary<string, List<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>>> GetCountersToComunicateDictionary()
        {
            var result = new List<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>();

            // Preenchimento dos parâmetros de comunicação 
            var docSerie = new SeriesCommunicationWizardViewModel.SerieCommunicationConfig();
            foreach (var doc in this._selectedDocTypes)
            {
                docSerie = new SeriesCommunicationWizardViewModel.SerieCommunicationConfig();

                docSerie.Serie = this._currentSerie.Id;
                docSerie.SerieDescription = this._currentSerie.Description;
                docSerie.Action = SeriesCommunicationWizardViewModel.SerieCommunicationAction.Comunicate;

                result.Add(new SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig()
                {
                    Doc = doc.DocId,
                    Nature = doc.ATNatureKeyId ?? string.Empty,
                    Serie = docSerie
                });
            }

            // Agrupamento por Série e Código de Natureza
            if (result != null && result.Count > 0)
            {
                var res = new Dictionary<int, Dictionary<string, List<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>>>();
                foreach (var r in result)
                {
                    var serie = r.Serie.Serie;
                    // Nature is read from the new entry, set above from the selected type's AT code.
                    var nature = r.Nature;
                    var docId = r.Doc;

                    if (!res.ContainsKey(serie))
                    {
                        res.Add(serie, new Dictionary<string, List<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>>());
                    }

                    if (!res[serie].ContainsKey(nature))
                    {
                        res[serie].Add(nature, new List<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>());
                    }

                    res[serie][nature].Add(r);
                }

                return res;
            }
            return null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets Slide.
        /// </summary>
        public int Slide
        {
            get { return this._slide; }
        }

        /// <summary>
        /// Gets Proccessed.
        /// </summary>
        public bool Proccessed
        {
            get { return this._proccessed; }
        }

        /// <summary>
        /// Gets Natures.
        /// </summary>
        public List<DocumentNature> Natures
        {
            get { return this._natures; }
        }

        /// <summary>
        /// Gets DocTypesToSelect.
        /// </summary>
        public List<DocCommunicationConfig> DocTypesToSelect
        {
            get { return this._docTypesToSelect; }
        }

        /// <summary>
        /// Gets CountersToComunicate.
        /// </summary>
        public List<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig> CountersToComunicate
        {
            get { return this._countersToComunicate; }
        }

        public XConfigDocumentsSeriesBE CurrentSerie
        {
            get { return this._currentSerie; }
        }

        #endregion

        #region Embedded Stuff

        /// <summary>
        /// One selectable row of the wizard. The attributes supply the localized column headers,
        /// and Clone returns a shallow MemberwiseClone copy.
        /// </summary>
        public class DocCommunicationConfig
        {
            public int DocId { get; set; }

            [DisplayNameLocalized("Código")]
            public string DocKeyId { get; set; }

            [DisplayNameLocalized("Descrição")]
            public string DocDescription { get; set; }

            [DisplayNameLocalized("Código AT")]
            public string ATNatureKeyId { get; set; }

            public DocCommunicationConfig Clone()
            {
                return (DocCommunicationConfig)MemberwiseClone();
            }
        }

        #endregion
    }

    /// <summary>
    /// Where the communication of a document type's series stands in the series communication
    /// wizard: not tried yet, communicated, or failed.
    /// </summary>
    public enum DocCommunicationConfigStatus
    {
        Unknown = 0,
        Communicated = 1,
        Error = 2
    }
}
