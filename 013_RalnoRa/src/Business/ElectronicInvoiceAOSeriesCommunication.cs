/*
 * Requests a new electronic invoice series from AGT for a document counter and stores the returned
 * series code on that counter. The request is built from the counter's invoice type, the series'
 * contingency indicator and the year of the series' start date. Each failure stage (null response,
 * unsuccessful call, missing data, reported errors, missing result or code) appends its own
 * message and returns early. The counter's Counter value is lowered before saving and restored in
 * finally, so the caller's object always keeps its original count while the stored record may hold
 * a lower one.
 */
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System;
using System.Threading.Tasks;
using System.Linq;

namespace RalnoRa.Business
{
    public class ElectronicInvoiceAOSeriesCommunication
    {
        /// <summary>
        /// Both collaborators are created once per instance and reused across calls.
        /// </summary>
        private readonly DocumentCounterProvider _counterProvider = new DocumentCounterProvider();
        private readonly AgtManager _agtService = new AgtManager();

        /// <summary>
        /// Registers a new counter with the AGT (Angola's Tax Authority) electronic invoice series.
        /// </summary>
        /// <param name="counter">The document counter to register.</param>
        /// <returns>A <see cref="FunctionResponse"/> containing the result of the registration operation.</returns>
        public async Task<FunctionResponse> RegisterCounterAsync(XConfigDocumentsCountersBE counter, XConfigDocumentsSeriesBE serie)
        {
            // The response starts out successful; each error path appends an error to it.
            var response = new FunctionResponse(true);

            if (counter == null)
            {
                response.AppendError("O contador não pode ser nulo.");
                return response;
            }

            // Kept so the finally block can restore it whatever path is taken, including
            // exceptions.
            int originalCounter = counter.Counter;

            // For a counter above 1 the saved value is one less; for example, 5 is saved as 4.
            // Values of 1 or below are not decremented here.
            if (counter.Counter > 1)
                counter.Counter--;

            try
            {
                // An indicator of 1 sends "N" and any other value sends "C". The year comes from
                // the series' InitialDate, not from today.
                var seriesRequestEntity = new SeriesRequest(
                    counter.InvoiceType, 
                    serie.ContingencyIndicator == 1 ? "N" : "C",
                    serie.InitialDate.Year.ToString()
                );

                // ConfigureAwait(false) means the rest of this method may run off the calling
                // thread.
                var apiResp = await _agtService.SerieRequestAsync(seriesRequestEntity).ConfigureAwait(false);

                if (apiResp == null)
                {
                    response.AppendError("Resposta da AGT é nula. Tente novamente.");
                    return response;
                }

                if (!apiResp.IsSuccessful)
                {
                    response.AppendError(AgtApiErrorMessageBuilder.GetErrorMessage(apiResp));
                    return response;
                }

                if (apiResp.Data == null)
                {
                    response.AppendError("Dados da resposta da AGT não foram retornados. Tente novamente.");
                    return response;
                }

                // Verifica se a resposta tem lista de erros
                if (apiResp.Data.ResponseErrorList?.Any() == true &&
                    apiResp.Data.ResponseErrorList[0] != null)
                {
                    // Null entries are skipped and a missing description becomes an empty line;
                    // for example, two errors give two lines joined by the newline.
                    var messageError = string.Join(Environment.NewLine,
                        apiResp.Data.ResponseErrorList
                            .Where(e => e != null)
                            .Select(e => e.DescriptionError ?? string.Empty));

                    response.AppendError(messageError);
                    return response;
                }

                // A successful call with no error list can still lack a result or a code, so both
                // are checked before the counter is touched.
                var result = apiResp.Data.seriesFEResult;
                if (result == null)
                {
                    response.AppendError("Erro na solicitação da série junto à AGT. Tente novamente.");
                    return response;
                }

                if (string.IsNullOrWhiteSpace(result.SeriesCode))
                {
                    response.AppendError("Código da série não foi informado pela AGT. Tente novamente.");
                    return response;
                }

                // Atualiza counter com resposta da AGT
                counter.DocumentSeriesId = result.SeriesCode;
                // The series is marked active only once a non-blank code has been received.
                counter.ATSeriesState = SeriesCommunicationState.Active;

                // An original counter of 1 is saved as 0; combined with the decrement above, the
                // stored value is always one less than the original when the original is 1 or
                // more.
                if (originalCounter == 1)
                    counter.Counter = 0;

                // The save happens while Counter still holds the adjusted value; the finally block
                // runs afterwards.
                _counterProvider.Save(counter, false);
            }
            catch (Exception ex)
            {
                // Unexpected exceptions, including any from Save, give a generic message to the
                // caller, and the details go to the log.
                response.AppendError("Erro inesperado ao registrar a série. Tente novamente.");
                Log.Write(ex);
            }
            finally
            {
                counter.Counter = originalCounter; // Restaura o valor original sempre
            }
            return response;
        }
    }
}
