using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// The settings of the submission of invoices to public entities (FEAP), one config row for
    /// every terminal: whether the operator is asked before a document goes, and whether the
    /// document's PDF is left out of the submission.
    /// </summary>
    public class PublicEntitiesSubmissionConfig : IConfig
    {
        [JsonIgnore]
        public string Id => "FEAPConfig";

        [JsonIgnore]
        public string SecondaryId => string.Empty;

        public bool AskBeforeSubmitting { get; set; } = true;

        public bool DoNotAttachPdfFile { get; set; }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                JsonConvert.PopulateObject(objectString, this);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Sends sales documents of public-entity customers to their e-invoicing platform. The
    /// customer's FEAPBroker is the id of the broker (the platform's connector) that takes the
    /// document; the brokers are registered by whoever provides them (RegisterBroker). A document
    /// goes with its PDF unless the settings leave it out.
    /// </summary>
    public class PublicEntitiesDocumentSubmissionManager
    {
        private static readonly List<IFEAPBroker> _brokers = new List<IFEAPBroker>();
        private static PublicEntitiesSubmissionConfig _config;
        private readonly DbUniversal _context;

        public PublicEntitiesDocumentSubmissionManager() : this(null)
        {
        }

        public PublicEntitiesDocumentSubmissionManager(DbUniversal context)
        {
            _context = context ?? Db.CurrentDatabase;
        }

        /// <summary>
        /// The registered brokers, one per id.
        /// </summary>
        public static List<IFEAPBroker> FEAPBrokers
        {
            get
            {
                lock (_brokers)
                {
                    return _brokers.ToList();
                }
            }
        }

        /// <summary>
        /// Adds a broker; one already registered under the same id is replaced.
        /// </summary>
        public static void RegisterBroker(IFEAPBroker broker)
        {
            if (broker == null)
                throw new ArgumentNullException(nameof(broker));

            lock (_brokers)
            {
                _brokers.RemoveAll(x => x.Id == broker.Id);
                _brokers.Add(broker);
            }
        }

        /// <summary>
        /// The settings, read from the current database the first time (defaults when none were
        /// saved).
        /// </summary>
        public static PublicEntitiesSubmissionConfig Config
        {
            get
            {
                if (_config == null)
                {
                    var config = new PublicEntitiesSubmissionConfig();
                    try
                    {
                        if (Db.CurrentDatabase != null)
                            new ConfigProvider(Db.CurrentDatabase).Get(config);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                    }
                    _config = config;
                }
                return _config;
            }
        }

        /// <summary>
        /// Saves the settings and makes them the ones in use.
        /// </summary>
        public bool SaveConfig(PublicEntitiesSubmissionConfig config)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));

            bool saved = new ConfigProvider(_context).InsertUpdate(config);
            if (saved)
                _config = config;
            return saved;
        }

        /// <summary>
        /// The settings dialog: asking before each submission and leaving the PDF out. Saved when
        /// the operator confirms.
        /// </summary>
        public void ShowConfig()
        {
            var current = Config;
            var ask = new RequestItem<bool>("Perguntar antes de submeter", current.AskBeforeSubmitting) { CaptionPosition = LabelPosition.Left };
            var noPdf = new RequestItem<bool>("Não anexar o ficheiro PDF", current.DoNotAttachPdfFile) { CaptionPosition = LabelPosition.Left };

            if (!MessageDispatcher.RequestData("Submissão de documentos a entidades públicas", ask, noPdf))
                return;

            var config = new PublicEntitiesSubmissionConfig
            {
                AskBeforeSubmitting = ask.Value,
                DoNotAttachPdfFile = noPdf.Value
            };
            if (!SaveConfig(config))
                MessageDispatcher.Show("Não foi possível gravar a configuração.", "Submissão de documentos", MessageButton.OK, MessageImage.Error);
        }

        /// <summary>
        /// Submits the document through its customer's broker, with the PDF at pdfFilePath
        /// (none when empty or when the settings leave it out).
        /// </summary>
        public FunctionResponse SubmitDocument(SalesDocument doc, string pdfFilePath)
        {
            if (doc == null)
                throw new ArgumentNullException(nameof(doc));

            var response = GetEngine(doc.Entity, out IFEAPBrokerSubmissionEngine engine);
            if (!response.Success)
                return response;

            return HasPdf(pdfFilePath) ? engine.SubmitDocument(doc, pdfFilePath) : engine.SubmitDocument(doc);
        }

        public FunctionResponse SubmitDocument(SalesDocument doc)
        {
            return SubmitDocument(doc, null);
        }

        /// <summary>
        /// Submits a POS document (header and lines) of the given customer, with the PDF at
        /// pdfFilePath (none when empty or when the settings leave it out).
        /// </summary>
        public FunctionResponse SubmitDocument(DocumentHeaderBE header, List<DocumentBodyBE> details, Entity customer, string pdfFilePath)
        {
            if (header == null)
                throw new ArgumentNullException(nameof(header));

            var response = GetEngine(customer, out IFEAPBrokerSubmissionEngine engine);
            if (!response.Success)
                return response;

            details = details ?? new List<DocumentBodyBE>();
            return HasPdf(pdfFilePath) ? engine.SubmitDocument(header, details, pdfFilePath) : engine.SubmitDocument(header, details);
        }

        private static bool HasPdf(string pdfFilePath)
        {
            return !string.IsNullOrWhiteSpace(pdfFilePath) && !Config.DoNotAttachPdfFile;
        }

        private FunctionResponse GetEngine(Entity customer, out IFEAPBrokerSubmissionEngine engine)
        {
            engine = null;
            var response = new FunctionResponse(true);
            if (customer == null)
            {
                response.AppendError("O documento não tem cliente.");
                return response;
            }

            IFEAPBroker broker = FEAPBrokers.FirstOrDefault(x => x.Id == customer.FEAPBroker);
            if (broker == null)
            {
                response.AppendError(string.Format("Não foi possível encontrar o broker com id {0}", customer.FEAPBroker));
                return response;
            }

            if (broker.Config != null && !broker.Config.Active)
            {
                response.AppendError(string.Format("A submissão pela plataforma {0} não está ativa.", broker.Name));
                return response;
            }

            engine = broker.CreateNew(_context);
            if (engine == null)
                response.AppendError(string.Format("A plataforma {0} não está disponível.", broker.Name));
            return response;
        }
    }
}
