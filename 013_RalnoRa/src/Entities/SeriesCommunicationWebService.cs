using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The AT's document series service (ATCUD): registers the series of a document counter
    /// (its validation code becomes the counter's DocumentSeriesId), cancels or finishes it, and
    /// queries the series registered. The series is the counter's series id, of the class of its
    /// document type (SI invoices and notes, MG transport, PY receipts, WD the other documents).
    /// The user and password come from the series communication settings unless given.
    /// </summary>
    public class SeriesCommunicationWebService
    {
        public const string ServicePath = "SeriesWSService";
        private static readonly XNamespace At = "http://at.gov.pt/";
        private readonly ATWebServiceClient _client;

        public SeriesCommunicationWebService()
            : this(LoadConfig())
        {
        }

        /// <param name="password">The password as the settings keep it (encrypted with the user name).</param>
        public SeriesCommunicationWebService(string username, string password)
        {
            _client = new ATWebServiceClient(username, string.IsNullOrEmpty(password) ? string.Empty : SimpleCrypt.Decrypt(password, username));
        }

        private SeriesCommunicationWebService(SeriesCommunicationConfig config)
            : this(config.Username, config.Password)
        {
        }

        /// <summary>
        /// Registers the counter's series from the counter's number (at least 1) and the series'
        /// start date (today at the earliest); on success the counter holds its validation code and
        /// is active.
        /// </summary>
        public FunctionResponse RegisterCounter(XConfigDocumentsCountersBE counter)
        {
            return Apply(SeriesCommunicationOperation.Register, counter, SeriesCommunicationState.Active);
        }

        public FunctionResponse CancelSeriesOption(XConfigDocumentsCountersBE counter)
        {
            return Apply(SeriesCommunicationOperation.Cancel, counter, SeriesCommunicationState.Canceled);
        }

        public FunctionResponse FinishSeriesOption(XConfigDocumentsCountersBE counter)
        {
            return Apply(SeriesCommunicationOperation.Finish, counter, SeriesCommunicationState.Finished);
        }

        /// <summary>Cancels every active AT series of a series (one per document counter).</summary>
        public FunctionResponse CancelSeriesOption(int serieId)
        {
            return ApplyToSerie(serieId, CancelSeriesOption);
        }

        /// <summary>Finishes every active AT series of a series (one per document counter).</summary>
        public FunctionResponse FinishSeriesOption(int serieId)
        {
            return ApplyToSerie(serieId, FinishSeriesOption);
        }

        /// <summary>Sends one operation on the counter's series and gives the AT's answer.</summary>
        public SeriesCommunicationResp SubmiteOperation(SeriesCommunicationOperation operation, XConfigDocumentsCountersBE counter)
        {
            string serie = counter.SerieId.ToString(CultureInfo.InvariantCulture);
            string documentClass = DocumentClass(counter.DocumentTypeEntity);
            string documentType = counter.InvoiceType ?? counter.DocumentTypeKeyId;
            XElement request;
            switch (operation)
            {
                case SeriesCommunicationOperation.Register:
                    XConfigDocumentsSeriesBE series = GlobalVars.GlobalListXConfigDocumentsSeries?.FirstOrDefault(x => x.Id == counter.SerieId);
                    DateTime start = series != null && series.InitialDate > DateTime.Today ? series.InitialDate : DateTime.Today;
                    request = Operation("registarSerie",
                        Field("serie", serie), Field("tipoSerie", "N"), Field("classeDoc", documentClass), Field("tipoDoc", documentType),
                        Field("numInicialSeq", Math.Max(1, counter.Counter).ToString(CultureInfo.InvariantCulture)),
                        Field("dataInicioPrevUtiliz", start.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
                        Field("numCertSWFatur", Constant.SoftwareCertificateNumber), Field("meioProcessamento", "PI"));
                    break;
                case SeriesCommunicationOperation.Cancel:
                    request = Operation("anularSerie",
                        Field("serie", serie), Field("classeDoc", documentClass), Field("tipoDoc", documentType),
                        Field("codValidacaoSerie", counter.DocumentSeriesId), Field("motivo", "ER"), Field("declaracaoNaoEmissao", "true"));
                    break;
                case SeriesCommunicationOperation.Finish:
                    request = Operation("finalizarSerie",
                        Field("serie", serie), Field("classeDoc", documentClass), Field("tipoDoc", documentType),
                        Field("codValidacaoSerie", counter.DocumentSeriesId),
                        Field("seqUltimoDocEmitido", counter.Counter.ToString(CultureInfo.InvariantCulture)));
                    break;
                case SeriesCommunicationOperation.ChecksOperations:
                    request = Operation("consultarSeries",
                        Field("serie", serie), Field("classeDoc", documentClass), Field("tipoDoc", documentType),
                        Field("codValidacaoSerie", counter.DocumentSeriesId));
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(operation));
            }

            XElement answer = _client.Call(ServicePath, string.Empty, request);
            return new SeriesCommunicationResp(operation)
            {
                InfoResultOper = Read<OperationResultInfo>(answer, "infoResultOper") ?? new OperationResultInfo(),
                InfoSerie = Read<SeriesInfo>(answer, "infoSerie")
            };
        }

        /// <summary>The series registered that match the request (empty fields match all).</summary>
        public ConsultSeriesCommunicationResp ConsultOperation(ConsultSeriesRequest request)
        {
            XElement operation = Operation("consultarSeries",
                Field("serie", request.SerieField), Field("tipoSerie", request.TipoSerieField), Field("classeDoc", request.ClasseDocField),
                Field("tipoDoc", request.TipoDocField), Field("codValidacaoSerie", request.CodValidacaoSerieField),
                Field("dataRegistoDe", Date(request.DataRegistoDeField)), Field("dataRegistoAte", Date(request.DataRegistoAteField)),
                Field("estado", request.EstadoField), Field("meioProcessamento", request.MeioProcessamentoField));

            XElement answer = _client.Call(ServicePath, string.Empty, operation);
            return new ConsultSeriesCommunicationResp
            {
                InfoResultOper = Read<OperationResultInfo>(answer, "infoResultOper") ?? new OperationResultInfo(),
                InfoSerie = answer?.Descendants().Where(x => x.Name.LocalName == "infoSerie").Select(Deserialize<SeriesInfo>).ToArray()
            };
        }

        private FunctionResponse Apply(SeriesCommunicationOperation operation, XConfigDocumentsCountersBE counter, SeriesCommunicationState state)
        {
            var response = new FunctionResponse(true);
            SeriesCommunicationResp answer = SubmiteOperation(operation, counter);
            if (!answer.IsValidResponse)
            {
                response.AppendError(answer.InfoResultOper?.CodResultOper + " " + answer.InfoResultOper?.MsgResultOper);
                return response;
            }
            if (operation == SeriesCommunicationOperation.Register)
                counter.DocumentSeriesId = answer.InfoSerie?.CodValidacaoSerie;
            counter.ATSeriesState = state;
            return response;
        }

        private static FunctionResponse ApplyToSerie(int serieId, Func<XConfigDocumentsCountersBE, FunctionResponse> operation)
        {
            var response = new FunctionResponse(true);
            List<XConfigDocumentsCountersBE> counters = new DocumentCounterProvider().GetAll()
                .Where(x => x.SerieId == serieId && x.ATSeriesState == SeriesCommunicationState.Active).ToList();
            foreach (XConfigDocumentsCountersBE counter in counters)
            {
                FunctionResponse result = operation(counter);
                if (result.Success)
                    DataOperationsManager.OnUpdate(counter);
                else
                    response.AppendError(counter.DocumentDescriptionHolder + ": " + string.Join(" ", result.ErrorList));
            }
            return response;
        }

        private static string DocumentClass(XConfigDocumentsTypesBE type)
        {
            if (type == null)
                return "WD";
            if (type.IsShipmentDocument())
                return "MG";
            if (type.IsInvoice() || type.IsRectifyingFiscalDocument())
                return "SI";
            if (type.InvoiceType == "RC" || type.InvoiceType == "RG")
                return "PY";
            return "WD";
        }

        private static XElement Operation(string name, params XElement[] fields)
        {
            return new XElement(At + name, new XAttribute(XNamespace.Xmlns + "at", At.NamespaceName), fields.Where(x => x != null));
        }

        /// <summary>An unqualified field; none when the value is empty.</summary>
        private static XElement Field(string name, string value)
        {
            return string.IsNullOrEmpty(value) ? null : new XElement(name, value);
        }

        private static string Date(DateTime date)
        {
            return date == DateTime.MinValue ? null : date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        private static T Read<T>(XElement answer, string name) where T : class
        {
            XElement element = answer?.Descendants().FirstOrDefault(x => x.Name.LocalName == name);
            return element == null ? null : Deserialize<T>(element);
        }

        private static T Deserialize<T>(XElement element)
        {
            var serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(element.Name.LocalName) { Namespace = element.Name.NamespaceName });
            using (var reader = element.CreateReader())
                return (T)serializer.Deserialize(reader);
        }

        private static SeriesCommunicationConfig LoadConfig()
        {
            var config = new SeriesCommunicationConfig();
            new ConfigProvider().Get(config);
            return config;
        }
    }
}
