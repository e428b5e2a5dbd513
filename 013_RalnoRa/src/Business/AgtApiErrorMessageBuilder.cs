/*
 * Builds a Portuguese error text for the user from an AgtApiResponse. The text is a
 * status-specific sentence from a fixed table, then the response's error detail, then a retry
 * line. A status missing from the table, or a blank detail, falls back to the generic
 * communication-error sentence.
 */
using System.Collections.Generic;
using System.Net;

namespace RalnoRa.Business
{
    public static class AgtApiErrorMessageBuilder
    {
        const string DefaultSuffix = "\nTente novamente.";
        const string DefaultMessage = "Ocorreu um erro na comunicação com a AGT.";

        /// <summary>
        /// Only these eight statuses get their own sentence, and both timeout codes share one text.
        /// </summary>
        static readonly IReadOnlyDictionary<HttpStatusCode, string> StatusPrefixes = new Dictionary<HttpStatusCode, string>
        {
            [HttpStatusCode.InternalServerError] = "O serviço de faturação eletrónica está temporariamente indisponível.",
            [HttpStatusCode.BadRequest] = "Pedido inválido.",
            [HttpStatusCode.NotFound] = "Recurso não encontrado.",
            [HttpStatusCode.Unauthorized] = "Falha de autenticação no serviço de faturação.",
            [HttpStatusCode.Forbidden] = "Sem permissão para aceder ao serviço.",
            [HttpStatusCode.RequestTimeout] = "O pedido expirou.",
            [HttpStatusCode.GatewayTimeout] = "O pedido expirou.",
            [HttpStatusCode.ServiceUnavailable] = "Serviço em manutenção ou indisponível.",
        };

        public static string GetErrorMessage<T>(AgtApiResponse<T> response)
        {
            if (response == null)
                return "Ocorreu um erro na comunicação com a AGT." + DefaultSuffix;

            // Example: status 404 with ErrorMessage "[E1] X" yields "Recurso não encontrado. [E1]
            // X", followed by a newline and the retry text.
            var detortetail = string.IsNullOrWhiteSpace(response.ErrorMessage) ? DefaultMessage : response.ErrorMessage;
            var prefix = StatusPrefixes.TryGetValue(response.StatusCode, out var p) ? p : DefaultMessage;
            return $"{prefix} {detortetail}{DefaultSuffix}";
        }
    }
}
