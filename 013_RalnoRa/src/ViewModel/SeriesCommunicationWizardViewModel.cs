using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The series communication wizard (telling the tax authority which series a company uses and
    /// getting their validation codes). Holds the rows the wizard works with: what is done with
    /// each series and which document types of it are communicated.
    /// </summary>
    public class SeriesCommunicationWizardViewModel
    {

        #region Members

        private readonly bool _processOnly;
        private readonly DbUniversal _db = Db.CurrentDatabase.Clone();
        private WizardState _state = new WizardState();
        private List<DocSerieCommunicationConfig> _counters = new List<DocSerieCommunicationConfig>();

        #endregion

        public SeriesCommunicationWizardViewModel() : this(false)
        {
        }

        /// <param name="processOnly">Only communicates the counters it is handed (ComunicateCounters):
        /// the series are not listed and no progress is read or kept.</param>
        public SeriesCommunicationWizardViewModel(bool processOnly)
        {
            _processOnly = processOnly;
            Natures = DocumentNature.GetATCUDDocumentNatureList();
            if (processOnly)
                return;

            SeriesToSelect = (GlobalVars.GlobalListXConfigDocumentsSeries ?? new List<XConfigDocumentsSeriesBE>())
                .Where(x => !x.Inactive)
                .Select(x => new SerieCommunicationConfig { Serie = x.Id, SerieDescription = x.Description })
                .ToList();

            // Progress of an earlier run of the wizard, kept until it is cleaned or the run ends.
            var provider = new ConfigProvider(_db);
            HasConfig = provider.ConfigExists(_state) && provider.Get(_state);
        }

        #region Texts

        public string WizardTitle => "Comunicação de séries";
        public string ConfigExists => "Existe uma comunicação de séries por terminar. Pretende continuá-la?";
        public string WizardBar1Title => "Introdução";
        public string WizardBar2Title => "Séries";
        public string WizardBar3Title => "Contadores";
        public string WizardBar4Title => "Comunicar";
        public string WizardSlide1Title => "Comunicação de séries à AT";
        public string WizardSlide1Message => "Este assistente comunica à AT as séries dos documentos e guarda os códigos de validação (ATCUD) devolvidos.\nCada série só pode ter um tipo de documento de cada natureza.";
        public string WizardSlide2Title => "Seleccione as séries";
        public string WizardSlide3Title => "Corrija os contadores em conflito";
        public string WizardColumnAction => "Acção";
        public string WizardColumnNewSerie => "Nova série";
        public string WizardColumnNewSerieDescription => "Descrição da nova série";
        public string WizardColumnReplaceDate => "Data de substituição";
        public string WizardColumnCounter => "Contador";
        public string ShowAll => "Mostrar todos";
        public string Proccess => "Comunicar";
        public string ProccessEnded => "A comunicação terminou.";
        public string ProccessEndedErrors => "A comunicação terminou com erros.";

        #endregion

        #region Properties

        /// <summary>A saved run of the wizard was found.</summary>
        public bool HasConfig { get; private set; }

        /// <summary>How far the saved run reached: 2 series chosen, 3 counters corrected.</summary>
        public int Slide => _state.Slide;

        public bool Proccessed => _state.Proccessed;

        public bool ComunicatedWithErrors { get; private set; }

        /// <summary>The warnings of the last validation, one a line.</summary>
        public string Warnings { get; private set; } = string.Empty;

        public List<SerieCommunicationConfig> SeriesToSelect { get; private set; }

        public List<DocumentNature> Natures { get; private set; }

        /// <summary>Every counter of the chosen series that is to be communicated.</summary>
        public List<DocSerieCommunicationConfig> CountersForVerify => _state.Counters;

        #endregion

        #region Saved progress

        public void CleanConfig()
        {
            new ConfigProvider(_db).Delete(_state);
            _state = new WizardState();
            _counters = new List<DocSerieCommunicationConfig>();
            HasConfig = false;
        }

        /// <summary>Keeps the progress for a later run, or forgets it once the communication ended.</summary>
        public void Close()
        {
            if (_processOnly)
                return;
            if (_state.Proccessed)
                new ConfigProvider(_db).Delete(_state);
            else
                SaveState();
        }

        private void SaveState()
        {
            if (!_processOnly)
                new ConfigProvider(_db).Save(_state);
        }

        #endregion

        #region Series

        /// <summary>Checks the rows of the saved series and gives them their saved actions.</summary>
        public void LoadSelectedSeries(List<Checkable> objects)
        {
            if (objects == null || _state.Series.Count == 0)
                return;
            foreach (Checkable row in objects)
            {
                var config = row.Object as SerieCommunicationConfig;
                if (config == null)
                    continue;
                SerieCommunicationConfig saved = _state.Series.FirstOrDefault(x => x.Serie == config.Serie);
                row.IsChecked = saved != null;
                if (saved != null)
                {
                    config.Action = saved.Action;
                    config.NewSerie = saved.NewSerie;
                    config.NewSerieDescription = saved.NewSerieDescription;
                    config.ReplaceDate = saved.ReplaceDate;
                }
            }
        }

        /// <summary>
        /// Keeps the chosen series. Validated, it gives false on an error, null when there are only
        /// warnings (in Warnings) and true otherwise.
        /// </summary>
        public bool? SaveSelectedSeries(List<SerieCommunicationConfig> series, bool validate)
        {
            _state.Series = (series ?? new List<SerieCommunicationConfig>()).Select(x => x.Clone()).ToList();
            bool? result = true;
            var warnings = new List<string>();
            if (validate)
            {
                if (_state.Series.Count == 0)
                    result = false;
                foreach (SerieCommunicationConfig config in _state.Series)
                {
                    string reason;
                    if (!ValidateSelectedSerieAction(config, config.Action, out reason))
                    {
                        result = false;
                        continue;
                    }
                    if (config.Action == SerieCommunicationAction.Comunicate)
                        continue;
                    int newSerie;
                    int.TryParse(config.NewSerie, out newSerie);
                    if (!ValidateSelectedSerieNewSerie(config, newSerie, out reason))
                        result = false;
                    bool? description = ValidateSelectedSerieNewSerieDescription(config, config.NewSerieDescription, out reason);
                    if (description == false)
                        result = false;
                    else if (description == null)
                        warnings.Add(reason);
                }
                if (result == true && warnings.Count > 0)
                    result = null;
                if (result != false)
                    _state.Slide = Math.Max(_state.Slide, 2);
            }
            Warnings = string.Join("\n", warnings);
            SaveState();
            return result;
        }

        public bool ValidateSelectedSerieAction(SerieCommunicationConfig config, SerieCommunicationAction action, out string invalidReason)
        {
            invalidReason = string.Empty;
            config.Action = action;
            if (action == SerieCommunicationAction.Comunicate)
            {
                config.NewSerie = null;
                config.NewSerieDescription = null;
                return true;
            }
            if (string.IsNullOrEmpty(config.NewSerie))
            {
                invalidReason = "Indique a nova série.";
                return false;
            }
            return true;
        }

        /// <summary>The new series is a number above zero, no series of the database and chosen for one series only.</summary>
        public bool ValidateSelectedSerieNewSerie(SerieCommunicationConfig config, int newSerie, out string invalidReason)
        {
            invalidReason = string.Empty;
            if (newSerie <= 0)
                invalidReason = "A nova série tem de ser um número maior que zero.";
            else if (SerieExists(newSerie))
                invalidReason = "A série " + newSerie + " já existe.";
            else if (_state.Series.Concat(SeriesToSelect ?? new List<SerieCommunicationConfig>())
                     .Any(x => x != config && x.Serie != config.Serie && x.Action != SerieCommunicationAction.Comunicate && x.NewSerie == newSerie.ToString()))
                invalidReason = "A série " + newSerie + " já foi escolhida para outra série.";
            if (invalidReason.Length > 0)
                return false;
            config.NewSerie = newSerie.ToString();
            return true;
        }

        /// <summary>False when empty; null (a warning) when another series has the same description.</summary>
        public bool? ValidateSelectedSerieNewSerieDescription(SerieCommunicationConfig config, string description, out string invalidReason)
        {
            invalidReason = string.Empty;
            if (string.IsNullOrWhiteSpace(description))
            {
                invalidReason = "Indique a descrição da nova série.";
                return false;
            }
            config.NewSerieDescription = description;
            if (SerieDescriptionExists(description))
            {
                invalidReason = "Já existe uma série com a descrição '" + description + "'.";
                return null;
            }
            return true;
        }

        /// <summary>
        /// Lists the counters of the chosen series to communicate (those of ATCUD document types;
        /// a communicated series only with its counters still without a validation code) and tells
        /// whether two of them of the same nature fall in one series. Without a conflict the
        /// counters step is done.
        /// </summary>
        public bool VerifySerieColisions()
        {
            var counters = new DocumentCounterProvider(_db).GetAll();
            var types = GlobalVars.GlobalListXConfigDocumentsTypes ?? new List<XConfigDocumentsTypesBE>();
            _state.Counters = new List<DocSerieCommunicationConfig>();
            foreach (SerieCommunicationConfig serie in _state.Series)
            {
                foreach (XConfigDocumentsCountersBE counter in counters.Where(x => x.SerieId == serie.Serie))
                {
                    XConfigDocumentsTypesBE type = types.FirstOrDefault(x => x.Id == counter.DocumentId);
                    if (type == null || type.Inactive || !type.IsATCUDDocument())
                        continue;
                    if (serie.Action == SerieCommunicationAction.Comunicate && !string.IsNullOrEmpty(counter.DocumentSeriesId))
                        continue;
                    _state.Counters.Add(new DocSerieCommunicationConfig { Doc = type.Id, Serie = serie.Clone(), Nature = type.InvoiceType ?? string.Empty });
                }
            }
            bool colisions = HasColisions(x => x.Serie.Serie);
            if (!colisions)
                _state.Slide = Math.Max(_state.Slide, 3);
            SaveState();
            return colisions;
        }

        #endregion

        #region Counters

        /// <summary>The counters in conflict, the ones the user corrects.</summary>
        public void SetCountersList(List<DocSerieCommunicationConfig> counters)
        {
            _counters = counters ?? new List<DocSerieCommunicationConfig>();
        }

        /// <summary>The counters to verify (all, or only those in conflict) by series and nature.</summary>
        public Dictionary<int, Dictionary<string, List<DocSerieCommunicationConfig>>> GetCountersDictionary(bool onlyInConflict)
        {
            return Group(onlyInConflict ? _counters : _state.Counters, x => x.Serie.Serie);
        }

        /// <summary>The counters to communicate by series (the one they go to, or their own) and nature.</summary>
        public Dictionary<int, Dictionary<string, List<DocSerieCommunicationConfig>>> GetCountersToComunicateDictionary(bool bySerieToCommunicate)
        {
            return Group(_state.Counters, x => bySerieToCommunicate ? TargetSerie(x) : x.Serie.Serie);
        }

        /// <summary>
        /// True while two counters of one nature fall in the same series or a new series is
        /// missing; null when only warnings remain (in Warnings); false when all is right.
        /// </summary>
        public bool? VerifyCounterColisions()
        {
            var warnings = new List<string>();
            bool colisions = _state.Counters.Any(x => x.Serie.Action != SerieCommunicationAction.Comunicate && TargetSerie(x) <= 0)
                             || HasColisions(TargetSerie);
            foreach (DocSerieCommunicationConfig counter in _counters.Where(x => x.Serie.Action != SerieCommunicationAction.Comunicate && string.IsNullOrWhiteSpace(x.Serie.NewSerieDescription)))
                warnings.Add("A nova série " + counter.Serie.NewSerie + " não tem descrição: fica com a da série " + counter.Serie.Serie + ".");
            Warnings = string.Join("\n", warnings.Distinct());
            if (colisions)
                return true;
            _state.Slide = Math.Max(_state.Slide, 3);
            SaveState();
            return warnings.Count > 0 ? (bool?)null : false;
        }

        /// <summary>Communicating a counter in its series is refused while another of its nature stays there.</summary>
        public bool ValidateSelectedCounterAction(DocSerieCommunicationConfig counter, SerieCommunicationAction action, out string error)
        {
            error = string.Empty;
            counter.Serie.Action = action;
            if (action != SerieCommunicationAction.Comunicate)
                return true;
            if (_state.Counters.Any(x => x != counter && x.Nature == counter.Nature && TargetSerie(x) == counter.Serie.Serie))
            {
                error = "A série " + counter.Serie.Serie + " já tem um contador de natureza " + counter.Nature + ".";
                return false;
            }
            return true;
        }

        /// <summary>
        /// The new series is a number above zero, no series of the database, and holds no other
        /// counter of the same nature; it takes the description another counter gave it.
        /// </summary>
        public bool ValidateSelectedCounterNewSerie(DocSerieCommunicationConfig counter, int newSerie, out string error)
        {
            error = string.Empty;
            if (newSerie <= 0)
                error = "A nova série tem de ser um número maior que zero.";
            else if (SerieExists(newSerie))
                error = "A série " + newSerie + " já existe.";
            else if (_state.Counters.Any(x => x != counter && x.Nature == counter.Nature && TargetSerie(x) == newSerie))
                error = "A série " + newSerie + " já tem um contador de natureza " + counter.Nature + ".";
            if (error.Length > 0)
                return false;
            counter.Serie.NewSerie = newSerie.ToString();
            if (string.IsNullOrWhiteSpace(counter.Serie.NewSerieDescription))
                counter.Serie.NewSerieDescription = _state.Counters.FirstOrDefault(x => x != counter && TargetSerie(x) == newSerie && !string.IsNullOrWhiteSpace(x.Serie.NewSerieDescription))?.Serie.NewSerieDescription;
            return true;
        }

        /// <summary>False when empty; null (a warning) when another counter names the same new series otherwise.</summary>
        public bool? ValidateSelectedCounterNewSerieDescription(DocSerieCommunicationConfig counter, string description, out string error)
        {
            error = string.Empty;
            if (string.IsNullOrWhiteSpace(description))
            {
                error = "Indique a descrição da nova série.";
                return false;
            }
            counter.Serie.NewSerieDescription = description;
            DocSerieCommunicationConfig other = _state.Counters.FirstOrDefault(x => x != counter && TargetSerie(x) == TargetSerie(counter)
                && !string.IsNullOrWhiteSpace(x.Serie.NewSerieDescription) && x.Serie.NewSerieDescription != description);
            if (other != null)
            {
                error = "A série " + counter.Serie.NewSerie + " tem a descrição '" + other.Serie.NewSerieDescription + "' noutro contador.";
                return null;
            }
            return SerieDescriptionExists(description) ? (bool?)null : true;
        }

        #endregion

        #region Communication

        /// <summary>
        /// Registers each counter's series at the tax authority on a worker thread, in the series
        /// it goes to (made first when new; a replaced series ends the day before the replacement).
        /// line gets 1 while a counter is sent, 2 with its validation code, 3 with the error; ended
        /// gets true when the run could not go on, on the caller's context.
        /// </summary>
        public Task ComunicateCounters(List<DocSerieCommunicationConfig> counters, Action<DocSerieCommunicationConfig, int, string> line, Action<bool> ended)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            ComunicatedWithErrors = false;
            return Task.Run(() =>
            {
                bool canceled = false;
                try
                {
                    var service = new SeriesCommunicationWebService();
                    var counterProvider = new DocumentCounterProvider(_db);
                    foreach (DocSerieCommunicationConfig config in counters)
                    {
                        line?.Invoke(config, 1, string.Empty);
                        string error;
                        try
                        {
                            error = Comunicate(service, counterProvider, config);
                        }
                        catch (Exception ex)
                        {
                            Log.Write(ex);
                            error = ex.Message;
                        }
                        if (error == null)
                            line?.Invoke(config, 2, config.ValidationCode);
                        else
                        {
                            ComunicatedWithErrors = true;
                            line?.Invoke(config, 3, error);
                        }
                    }
                    _state.Proccessed = true;
                    SaveState();
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    canceled = true;
                }
                if (context != null)
                    context.Post(x => ended?.Invoke(canceled), null);
                else
                    ended?.Invoke(canceled);
            });
        }

        /// <summary>Registers one counter; gives null or the error.</summary>
        private string Comunicate(SeriesCommunicationWebService service, DocumentCounterProvider counterProvider, DocSerieCommunicationConfig config)
        {
            int serieId = TargetSerie(config);
            if (serieId != config.Serie.Serie)
                CreateSerie(config, serieId);

            XConfigDocumentsCountersBE counter = counterProvider.Get(config.Doc, serieId);
            if (counter == null)
            {
                counterProvider.Save(new XConfigDocumentsCountersBE
                {
                    DocumentId = config.Doc,
                    SerieId = serieId,
                    CheckSum = Hash.GetHash(config.Doc + "0" + serieId + SolroMex.ClientVat)
                }, true);
                counter = counterProvider.Get(config.Doc, serieId);
            }
            // The series starts at the next number to issue (the counter is not saved).
            counter.Counter++;
            FunctionResponse response = service.RegisterCounter(counter);
            if (!response.Success)
                return string.Join("\n", response.ErrorList);
            counterProvider.UpdateDocumentSeriesId(counter);
            config.ValidationCode = counter.DocumentSeriesId;
            return null;
        }

        /// <summary>Makes the new series (a copy of the old one) unless made already.</summary>
        private void CreateSerie(DocSerieCommunicationConfig config, int serieId)
        {
            var provider = new DocumentSeriesProvider(_db);
            if (provider.Get(serieId) != null)
                return;
            XConfigDocumentsSeriesBE old = provider.Get(config.Serie.Serie);
            XConfigDocumentsSeriesBE serie = old != null ? old.Clone() : new XConfigDocumentsSeriesBE();
            bool replace = config.Serie.Action == SerieCommunicationAction.Replace;
            serie.Id = serieId;
            serie.Description = string.IsNullOrWhiteSpace(config.Serie.NewSerieDescription) ? (old?.Description ?? serieId.ToString()) : config.Serie.NewSerieDescription;
            serie.InitialDate = replace ? config.Serie.ReplaceDate.Date : DateTime.Today;
            serie.FinalDate = DateTime.MinValue;
            serie.NewSerieId = 0;
            provider.Save(serie, true);
            if (replace && old != null)
            {
                old.FinalDate = config.Serie.ReplaceDate.Date.AddDays(-1);
                old.NewSerieId = serieId;
                provider.Save(old, false);
            }
            GlobalVars.GlobalListXConfigDocumentsSeries?.Add(serie);
        }

        #endregion

        #region Helpers

        /// <summary>The series a counter is communicated in: its own, or the new one of its action.</summary>
        private static int TargetSerie(DocSerieCommunicationConfig counter)
        {
            if (counter.Serie.Action == SerieCommunicationAction.Comunicate)
                return counter.Serie.Serie;
            int serie;
            return int.TryParse(counter.Serie.NewSerie, out serie) ? serie : 0;
        }

        private bool HasColisions(Func<DocSerieCommunicationConfig, int> serie)
        {
            return _state.Counters.GroupBy(x => new { Serie = serie(x), x.Nature }).Any(x => x.Count() > 1);
        }

        private static Dictionary<int, Dictionary<string, List<DocSerieCommunicationConfig>>> Group(IEnumerable<DocSerieCommunicationConfig> counters, Func<DocSerieCommunicationConfig, int> serie)
        {
            return counters.GroupBy(serie).ToDictionary(x => x.Key, x => x.GroupBy(y => y.Nature).ToDictionary(y => y.Key, y => y.ToList()));
        }

        private static bool SerieExists(int serie)
        {
            return (GlobalVars.GlobalListXConfigDocumentsSeries ?? new List<XConfigDocumentsSeriesBE>()).Any(x => x.Id == serie);
        }

        private static bool SerieDescriptionExists(string description)
        {
            return (GlobalVars.GlobalListXConfigDocumentsSeries ?? new List<XConfigDocumentsSeriesBE>())
                .Any(x => string.Equals(x.Description?.Trim(), description.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The progress of the wizard, kept in the configurations until the run ends.</summary>
        public class WizardState : IConfig
        {
            public int Slide { get; set; }
            public bool Proccessed { get; set; }
            public List<SerieCommunicationConfig> Series { get; set; } = new List<SerieCommunicationConfig>();
            public List<DocSerieCommunicationConfig> Counters { get; set; } = new List<DocSerieCommunicationConfig>();

            [JsonIgnore]
            public string Id => "SERIESCOMMUNICATIONWIZARD";

            [JsonIgnore]
            public string SecondaryId => string.Empty;

            public string Serialize()
            {
                return JsonConvert.SerializeObject(this);
            }

            public bool Deserialize(string objectString)
            {
                try
                {
                    WizardState state = JsonConvert.DeserializeObject<WizardState>(objectString);
                    if (state == null)
                        return false;
                    Slide = state.Slide;
                    Proccessed = state.Proccessed;
                    Series = state.Series ?? new List<SerieCommunicationConfig>();
                    Counters = state.Counters ?? new List<DocSerieCommunicationConfig>();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        #endregion

        /// <summary>What the wizard does with a series.</summary>
        public enum SerieCommunicationAction
        {
            /// <summary>Communicate the series as it is.</summary>
            Comunicate = 0,
            /// <summary>Communicate it under a new series code.</summary>
            ChangeSerie = 1,
            /// <summary>Close it on a date and open a replacement series.</summary>
            Replace = 2
        }

        /// <summary>One series and what to do with it.</summary>
        public class SerieCommunicationConfig
        {
            public int Serie { get; set; }

            [DisplayNameLocalized("Série")]
            public string SerieDescription { get; set; }

            [DisplayNameLocalized("Acção")]
            public SerieCommunicationAction Action { get; set; } = SerieCommunicationAction.Comunicate;

            /// <summary>The new series code (ChangeSerie, Replace).</summary>
            [DisplayNameLocalized("Nova série")]
            public string NewSerie { get; set; }

            [DisplayNameLocalized("Descrição da nova série")]
            public string NewSerieDescription { get; set; }

            /// <summary>Day the replacement takes effect (Replace).</summary>
            [DisplayNameLocalized("Data de substituição")]
            public DateTime ReplaceDate { get; set; } = DateTime.Today;

            public SerieCommunicationConfig Clone()
            {
                return (SerieCommunicationConfig)MemberwiseClone();
            }
        }

        /// <summary>One document type of a series to communicate, with the tax authority's document nature code.</summary>
        public class DocSerieCommunicationConfig
        {
            public int Doc { get; set; }

            public SerieCommunicationConfig Serie { get; set; }

            /// <summary>Nature code of the document type at the tax authority (FT, FR, NC...).</summary>
            public string Nature { get; set; } = string.Empty;

            /// <summary>The validation code the authority returned; empty until communicated.</summary>
            public string ValidationCode { get; set; } = string.Empty;
        }
    }
}
