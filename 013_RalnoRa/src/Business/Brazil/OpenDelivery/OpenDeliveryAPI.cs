/*
 * Wraps the HTTP calls of an OpenDelivery partner API (merchant onboarding, status and updates,
 * event polling and acknowledgment, and order lifecycle actions) behind methods that return plain
 * results instead of throwing. A derived class supplies the authenticator and any per-request
 * headers. Every request URI is built by appending a relative endpoint to the base URL. Each call
 * passes its exact JSON body string to AddCustomHeaders before attaching that same string, so any
 * signature is computed over what is sent. Failures and exceptions become false, null or an empty
 * list.
 */
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using RestSharp.Serializers.NewtonsoftJson;
using System;
using System.Collections.Generic;
using System.Net;
using RalnoRa.Entities.Brazil.Keeta.KeetaMerchant;
using RalnoRa.Entities.Brazil.OpenDelivery;
using RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryOrder;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.OpenDelivery
{
    /// <summary>
    /// Classe base para clientes de APIs do padrão OpenDelivery
    /// Contém a infraestrutura comum a todos os parceiros OpenDelivery
    /// </summary>
    public abstract class OpenDeliveryAPI
    {
        /// <summary>
        /// Shared by every call. It is created once in the constructor with the partner's
        /// authenticator attached, so authentication happens inside the client rather than per
        /// method.
        /// </summary>
        protected readonly RestClient _client;
        protected readonly string _baseUrl;
        protected readonly string _clientId;
        protected readonly string _clientSecret;
        /// <summary>
        /// Not null-checked, unlike the credentials. The public methods here take their merchant id
        /// as a parameter rather than reading this field.
        /// </summary>
        protected readonly string _merchantId;
        /// <summary>
        /// Token endpoint of the partner's OAuth, for the authenticators that need it; null when
        /// the partner's authenticator knows its own.
        /// </summary>
        protected readonly string _tokenUrl;

        /// <summary>
        /// Cria o autenticador específico do parceiro
        /// Deve ser implementado por cada classe derivada
        /// </summary>
        protected abstract IAuthenticator CreateAuthenticator();

        /// <summary>
        /// Adiciona headers customizados específicos do parceiro
        /// Deve ser implementado por cada classe derivada
        /// </summary>
        /// <param name="request">Request RestSharp</param>
        /// <param name="uri">URI completa da requisição</param>
        /// <param name="bodyJson">Payload JSON (opcional, para cálculo de signature se necessário)</param>
        protected abstract void AddCustomHeaders(RestRequest request, Uri uri, string bodyJson = null);

        /// <summary>
        /// Chains to the full constructor with a null token URL, for partners whose authenticator
        /// knows its own endpoint.
        /// </summary>
        protected OpenDeliveryAPI(string baseUrl, string clientId, string clientSecret, string merchantId)
            : this(null, baseUrl, clientId, clientSecret, merchantId)
        {
        }

        protected OpenDeliveryAPI(string tokenUrl, string baseUrl, string clientId, string clientSecret, string merchantId)
        {
            // Set before the client is built, because CreateAuthenticator runs inside it.
            _tokenUrl = tokenUrl;
            // The credentials are validated before the client is built, so an override of
            // CreateAuthenticator sees them already set.
            _baseUrl = baseUrl ?? throw new ArgumentNullException(nameof(baseUrl));
            _clientId = clientId ?? throw new ArgumentNullException(nameof(clientId));
            _clientSecret = clientSecret ?? throw new ArgumentNullException(nameof(clientSecret));
            // No null check is made, so a null merchant id is accepted.
            _merchantId = merchantId;

            // Both callbacks run during this constructor call, before any derived constructor
            // body. A CreateAuthenticator override can therefore rely only on the fields assigned
            // above.
            _client = new RestClient(new Uri(_baseUrl), configureRestClient: options =>
            {
                options.Authenticator = CreateAuthenticator();
            }, configureSerialization: serializationConfig =>
            {
                // These settings apply only to bodies the client serializes itself. Every body in
                // this class is pre-serialized with JsonConvert and added as a string, so it is
                // sent exactly as built.
                serializationConfig.UseNewtonsoftJson(new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    DateFormatHandling = DateFormatHandling.IsoDateFormat
                });
            });
        }

        /// <summary>
        /// Faz onboarding (PUT) do merchant Keeta
        /// </summary>
        public bool PutMerchantOnboarding(string keetaMerchantId)
        {
            try
            {
                // Sends the body {"keetaMerchantId": ...}. Null values are ignored, so a null id
                // yields an empty object.
                var bodyJson = JsonConvert.SerializeObject(new { keetaMerchantId },
                    new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        DateFormatHandling = DateFormatHandling.IsoDateFormat
                    });

                // The same id is also sent in the query string.
                var uri = new Uri(_baseUrl + "merchantOnboarding?merchantId=" + keetaMerchantId);
                var request = new RestRequest(uri, Method.Put);

                AddCustomHeaders(request, uri, bodyJson);
                request.AddStringBody(bodyJson, DataFormat.Json);

                var response = _client.Execute(request);
                // Only 201 Created counts as success. A 200 or 204 response returns false.
                return response.StatusCode == HttpStatusCode.Created;
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this one logs the exception message before returning
                // false.
                Log.Write("[OpenDelivery.PutMerchantOnboarding] Exceção: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Verifica se o restaurante está disponível
        /// </summary>
        public virtual bool IsMerchantAvailable(string merchantId)
        {
            try
            {
                var uri = new Uri(_baseUrl + "merchantStatus?merchantId=" + merchantId);
                var request = new RestRequest(uri, Method.Get);

                AddCustomHeaders(request, uri);

                var response = _client.Execute(request);

                // A non-success HTTP status is treated as unavailable, just like an error.
                if (!response.IsSuccessful)
                    return false;

                var result = JsonConvert.DeserializeObject<dynamic>(response.Content);
                // Reads the "status" field dynamically. Missing content, a missing field or any
                // other value gives false. A JSON parse failure falls into the catch, which also
                // gives false.
                return result?.status?.ToString() == "SUCCESS";
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Atualiza informações do restaurante
        /// </summary>
        public virtual bool UpdateMerchant(string merchantId, object updateData)
        {
            try
            {
                // If updateData is null, the body is the literal JSON "null".
                var bodyJson = JsonConvert.SerializeObject(updateData,
                    new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                var uri = new Uri(_baseUrl + "merchantUpdate/" + merchantId);
                var request = new RestRequest(uri, Method.Post);

                AddCustomHeaders(request, uri, bodyJson);
                request.AddStringBody(bodyJson, DataFormat.Json);

                var response = _client.Execute(request);
                return response.IsSuccessful;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Atualiza status do restaurante
        /// </summary>
        public bool UpdateMerchantStatus(string merchantId, OpenDeliveryMerchantStatus merchantStatus)
        {
            MerchantUpdateRequest merchantUpdateRequest = new MerchantUpdateRequest()
            {
                MerchantStatus = merchantStatus
            };

            // Needs no try block of its own, because PostWithBody catches and returns false.
            return PostWithBody("merchantUpdate/" + merchantId, merchantUpdateRequest);
        }

        /// <summary>
        /// Busca eventos disponíveis para o restaurante
        /// </summary>
        public virtual List<OpenDeliveryEvent> GetEvents(string merchantId)
        {
            try
            {
                var uri = new Uri(_baseUrl + "events:polling");
                var request = new RestRequest(uri, Method.Get);
                // The merchant to poll is sent in a header, not in the query string.
                request.AddHeader("x-polling-merchants", merchantId);

                // This is called without a body, so any signature is computed with a null payload.
                AddCustomHeaders(request, uri);

                var response = _client.Execute(request);

                if (!response.IsSuccessful)
                    return new List<OpenDeliveryEvent>();

                var events = JsonConvert.DeserializeObject<List<OpenDeliveryEvent>>(response.Content);
                // A "null" response body deserializes to null, which is replaced by an empty list.
                // Callers therefore see the same empty result for an error as for no pending
                // events.
                return events ?? new List<OpenDeliveryEvent>();
            }
            catch
            {
                return new List<OpenDeliveryEvent>();
            }
        }

        /// <summary>
        /// Confirma recebimento de eventos
        /// </summary>
        public virtual bool AcknowledgeEvents(List<OpenDeliveryEventAcknowledgment> acknowledgments)
        {
            try
            {
                // Uses default serializer settings, so null properties are written out, unlike in
                // the onboarding body.
                var bodyJson = JsonConvert.SerializeObject(acknowledgments);

                var uri = new Uri(_baseUrl + "events/acknowledgment");
                var request = new RestRequest(uri, Method.Post);

                AddCustomHeaders(request, uri, bodyJson);
                request.AddStringBody(bodyJson, DataFormat.Json);

                var response = _client.Execute(request);
                return response.IsSuccessful;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Busca detalhes completos de um pedido
        /// </summary>
        public virtual OpenDeliveryOrder GetOrderDetails(string orderId)
        {
            try
            {
                var uri = new Uri(_baseUrl + "orders/" + orderId);
                var request = new RestRequest(uri, Method.Get);

                AddCustomHeaders(request, uri);

                var response = _client.Execute(request);

                if (!response.IsSuccessful)
                    return null;

                // Null is returned both on a failed request and on an empty body, so callers must
                // null-check the result.
                return JsonConvert.DeserializeObject<OpenDeliveryOrder>(response.Content);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Confirma aceitação do pedido
        /// </summary>
        public virtual bool ConfirmOrder(string orderId, string externalCode)
        {
            try
            {
                // The timestamp is UTC with milliseconds and a literal trailing Z.
                var body = new
                {
                    createdAt = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                    externalCode = externalCode
                };

                return PostWithBody($"orders/{orderId}/confirm", body);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Notifica que o pedido está pronto para retirada
        /// </summary>
        public virtual bool ReadyForPickup(string orderId)
        {
            return PostSimple($"orders/{orderId}/readyForPickup");
        }

        /// <summary>
        /// Notifica que o pedido foi entregue
        /// </summary>
        public virtual bool Delivered(string orderId)
        {
            // When the KeetaTest setting is on, this returns true without contacting the API.
            if (GlobalVars.SpecialSettings.KeetaTest)
                return true;

            return PostSimple($"orders/{orderId}/delivered");
        }

        /// <summary>
        /// Despacha o pedido para entrega (muda status para DELIVERY_ONGOING)
        /// Usado quando o pedido sai para entrega com motoqueiro próprio
        /// </summary>
        public virtual bool DispatchOrder(string orderId)
        {
            // Same test short-circuit as Delivered. No request is sent.
            if (GlobalVars.SpecialSettings.KeetaTest)
                return true;

            // Posts a delivery section marking the order DELIVERY_ONGOING, stamped with the
            // current UTC time in the same format ConfirmOrder uses.
            var body = new
            {
                deliverySection = new
                {
                    status = "DELIVERY_ONGOING",
                    message = "Pedido saiu para entrega",
                    createdAt = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ")
                }
            };

            return PostWithBody($"orders/{orderId}/dispatch", body);
        }

        /// <summary>
        /// Solicita cancelamento do pedido
        /// </summary>
        public virtual bool RequestCancellation(string orderId, string reason, string code)
        {
            try
            {
                var body = new
                {
                    reason = reason,
                    code = code,
                    orderCancellationTrigger = "MANUAL"
                };

                return PostWithBody($"orders/{orderId}/requestCancellation", body);
            }
            catch
            {
                return false;
            }
        }

        #region Helpers Privados

        /// <summary>
        /// Faz POST sem body
        /// </summary>
        protected virtual bool PostSimple(string endpoint)
        {
            try
            {
                // A relative endpoint such as "orders/42/readyForPickup" is resolved against the
                // base URL by string concatenation.
                var uri = new Uri(_baseUrl + endpoint);
                var request = new RestRequest(uri, Method.Post);

                // Passes a null body explicitly, so partners that sign requests sign an empty
                // payload.
                AddCustomHeaders(request, uri, null);

                // Any 2xx status is success here, unlike the Created-only check in
                // PutMerchantOnboarding.
                var response = _client.Execute(request);
                return response.IsSuccessful;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Faz POST com body JSON
        /// </summary>
        protected virtual bool PostWithBody(string endpoint, object body)
        {
            try
            {
                // A null body stays null rather than becoming the string "null". No body is
                // attached then, matching PostSimple.
                var bodyJson = body == null ? null : JsonConvert.SerializeObject(body);

                var uri = new Uri(_baseUrl + endpoint);
                var request = new RestRequest(uri, Method.Post);

                // The headers are computed from the same bodyJson string that is attached next, so
                // a signature covers the exact bytes sent.
                AddCustomHeaders(request, uri, bodyJson);

                if (bodyJson != null)
                    request.AddStringBody(bodyJson, DataFormat.Json);

                var response = _client.Execute(request);
                return response.IsSuccessful;
            }
            catch
            {
                // Serialization errors, URI format errors and transport errors all end here as
                // false.
                return false;
            }
        }

        #endregion
    }
}
