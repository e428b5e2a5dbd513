/*
 * Wraps a remote REST API for one business, identified by the VAT in the stored config. It
 * registers that business's access settings, manages share links with other VATs, and sends,
 * lists, fetches, acknowledges and rejects documents. Every request goes through one RestClient
 * whose AuthenticatorB2BApi adds a bearer token. Failures come back as false, null or an empty
 * collection, usually after the serialized response is logged; GetDocument instead rethrows parse
 * and validation errors. SaveAccessConfig is the only method that replaces the stored config, so
 * every later call uses the VAT saved there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Authenticators;
using RalnoRa.Entities;
using RalnoRa.Entities.B2B;
using RalnoRa.Utils;

namespace RalnoRa.Business.B2B
{
	public class B2BApiClient
	{
		/// <summary>
		/// Kept as a field so SaveAccessConfig can swap its credentials, and the same instance is
		/// the RestClient's authenticator, so the cached token is shared by all calls.
		/// </summary>
		private readonly AuthenticatorB2BApi _authB2BApi;
		private readonly RestClient _restClient;
		/// <summary>
		/// Holds this business's own VAT and credentials; it is not readonly because
		/// SaveAccessConfig replaces it after a successful save.
		/// </summary>
		private B2BConfig _b2bConfig;

		public B2BApiClient(B2BConfig b2bConfig)
		{
			// With a debugger attached, calls go to a local endpoint instead of the remote API,
			// and the token request uses the same base URL.
			var url = !Debugger.IsAttached ? "https://b2b-api.example/api" : "https://localhost:44307/api";

			_b2bConfig = b2bConfig ?? throw new ArgumentNullException(nameof(b2bConfig), "b2bConfig argument is required");
			_authB2BApi = new AuthenticatorB2BApi(b2bConfig, url);

			_restClient = new RestClient(new Uri(url), options => { options.Authenticator = _authB2BApi; });
		}

		public B2BAccessConfig GetAccessConfig()
		{
			// Returns null both when no record exists and on any other failed response, since only
			// IsSuccessful is checked and nothing is logged.
			var request = new RestRequest("business/access/{vat}").AddUrlSegment("vat", _b2bConfig.Vat);
			var b2bAccessConfigResponse = _restClient.Execute<B2BAccessConfig>(request);

			if (!b2bAccessConfigResponse.IsSuccessful)
			{
				return null;
			}

			return b2bAccessConfigResponse.Data;
		}

		public bool SaveAccessConfig(B2BConfig b2b)
		{
			// The authenticator is reset first, so the lookup and save below fetch a token with
			// the new credentials instead of the cached one.
			_authB2BApi.UpdateConfig(b2b);

			// This lookup still uses the previously stored VAT, because _b2bConfig is replaced
			// only at the end. A PUT is chosen only when that record exists and carries the same
			// VAT as the new config; otherwise a POST creates a record.
			var b2bAccessConfig = GetAccessConfig();
			RestRequest request;

			if (b2bAccessConfig != null && b2bAccessConfig.Vat.Equals(b2b.Vat))
			{
				request = new RestRequest("business/access/{vat}", Method.Put).AddUrlSegment("vat", b2b.Vat);
			}
			else
			{
				request = new RestRequest("business/access", Method.Post);
			}

			// This also writes the shareable code back onto b2b, so the caller's object changes
			// even if the request below fails.
			var b2B = BuildAccessConfigFromB2BConfig(b2b);
			request.AddJsonBody(b2B);

			var response = _restClient.Execute(request);

			if (!response.IsSuccessful)
			{
				Log.Write($"ZENSALIA SaveAccessConfig error: {JsonConvert.SerializeObject(response)}");
				return false;
			}

			_b2bConfig = b2b;
			return true;
		}

		public bool DeleteAccessConfig()
		{
			var request = new RestRequest("business/access/{vat}", Method.Delete).AddUrlSegment("vat", _b2bConfig.Vat);
			var response = _restClient.Execute(request);

			if (!response.IsSuccessful)
			{
				Log.Write($"ZENSALIA Delete error: {JsonConvert.SerializeObject(response)}");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Posts a link with this business as the first VAT and the target as the second; the
		/// target is sent exactly as given.
		/// </summary>
		public bool Subscribe(string vat)
		{
			if (string.IsNullOrEmpty(vat))
			{
				return false;
			}

			var sub = new B2BSubscriptionConfig(_b2bConfig.Vat, vat);
			var request = new RestRequest("business/shared", Method.Post).AddJsonBody(sub);
			var response = _restClient.Execute(request);

			if (!response.IsSuccessful)
			{
				Log.Write($"ZENSALIA SubscribeBussiness {vat} error: {JsonConvert.SerializeObject(response)}");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Same body as Subscribe, with the other business's share code added as a query parameter.
		/// </summary>
		public bool SubscribeWithSharedCode(string vat, string sharedCode)
		{
			if (string.IsNullOrEmpty(vat) || string.IsNullOrEmpty(sharedCode))
			{
				return false;
			}

			var sub = new B2BSubscriptionConfig(_b2bConfig.Vat, vat);
			var request = new RestRequest("business/shared/grant", Method.Post)
				.AddQueryParameter("ShareCode", sharedCode)
				.AddJsonBody(sub);
			var response = _restClient.Execute(request);

			if (!response.IsSuccessful)
			{
				Log.Write($"ZENSALIA SubscribeWithSharedCode {vat} error: {JsonConvert.SerializeObject(response)}");
				return false;
			}

			return true;
		}

		public bool Unsubscribe(string vat)
		{
			if (string.IsNullOrEmpty(vat))
			{
				return false;
			}

			// vat1 is this business and vat2 the other, the same order in which Subscribe builds
			// its body.
			var request = new RestRequest("business/shared", Method.Delete)
				.AddQueryParameter("vat1", _b2bConfig.Vat)
				.AddQueryParameter("vat2", StringUtils.GetAlphaNumeric(vat));
			var response = _restClient.Execute(request);

			if (!response.IsSuccessful)
			{
				Log.Write($"ZENSALIA UnsubscribeBussiness {vat} error: {JsonConvert.SerializeObject(response)}");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Any non-success status yields false, including not-found, and the response body is never
		/// read.
		/// </summary>
		public bool CheckIsPublicBusiness(string vat)
		{
			if (string.IsNullOrEmpty(vat))
			{
				return false;
			}

			var request = new RestRequest("business/access/public/{vat}").AddUrlSegment("vat", StringUtils.GetAlphaNumeric(vat));
			var response = _restClient.Execute(request);

			if (!response.IsSuccessful)
			{
				return false;
			}

			return true;
		}

		public bool Authorize(string vat)
		{
			if (string.IsNullOrEmpty(vat))
			{
				return false;
			}

			// The order is reversed here: vat1 is the other business and vat2 this one. No method
			// is given, so RestSharp's default GET is sent.
			var request = new RestRequest("business/shared/approve")
				.AddQueryParameter("vat1", StringUtils.GetAlphaNumeric(vat))
				.AddQueryParameter("vat2", _b2bConfig.Vat);
			var response = _restClient.Execute(request);

			if (!response.IsSuccessful)
			{
				Log.Write($"ZENSALIA AuthorizeBussiness {vat} error: {JsonConvert.SerializeObject(response)}");
				return false;
			}

			return true;
		}

		public bool Revoke(string vat)
		{
			if (string.IsNullOrEmpty(vat))
			{
				return false;
			}

			// Same vat1/vat2 order and default GET as Authorize.
			var request = new RestRequest("business/shared/revoke")
				.AddQueryParameter("vat1", StringUtils.GetAlphaNumeric(vat))
				.AddQueryParameter("vat2", _b2bConfig.Vat);
			var response = _restClient.Execute(request);

			if (!response.IsSuccessful)
			{
				Log.Write($"ZENSALIA RevokeBussiness {vat} error: {JsonConvert.SerializeObject(response)}");
				return false;
			}

			return true;
		}

		public HashSet<string> GetApprovedSubscriptions()
		{
			// Returns the other side of each link where this business is the origin, which is
			// Vat2; duplicates collapse in the set.
			var request = new RestRequest("business/shared/ori/{vat}").AddUrlSegment("vat", _b2bConfig.Vat);
			var response = _restClient.Execute<B2BSubscriptionConfig[]>(request);

			// An empty body is treated as a failure as well, so an empty set is returned instead
			// of one built from missing Data.
			if (!response.IsSuccessful || string.IsNullOrEmpty(response.Content))
			{
				Log.Write($"ZENSALIA GetAllApprovedSubscriptions error: {JsonConvert.SerializeObject(response)}");
				return new HashSet<string>();
			}

			return new HashSet<string>(response.Data.Select(x => x.Vat2));
		}

		public HashSet<string> GetPendingRequests()
		{
			// Requests are looked up with this business as the destination, so the other party is
			// Vat1.
			var request = new RestRequest("business/shared/requests/{vat}").AddUrlSegment("vat", _b2bConfig.Vat);
			var response = _restClient.Execute<B2BSubscriptionConfig[]>(request);

			if (!response.IsSuccessful || string.IsNullOrEmpty(response.Content))
			{
				Log.Write($"ZENSALIA GetAllPenddingRequests error: {JsonConvert.SerializeObject(response)}");
				return new HashSet<string>();
			}

			return new HashSet<string>(response.Data.Select(x => x.Vat1));
		}

		public HashSet<string> GetAuthorizedRequests()
		{
			var request = new RestRequest("business/shared/dest/{vat}").AddUrlSegment("vat", _b2bConfig.Vat);
			var response = _restClient.Execute<B2BSubscriptionConfig[]>(request);

			if (!response.IsSuccessful || string.IsNullOrEmpty(response.Content))
			{
				Log.Write($"ZENSALIA GetAllAuthorizedRequests error: {JsonConvert.SerializeObject(response)}");
				return new HashSet<string>();
			}

			return new HashSet<string>(response.Data.Select(x => x.Vat1));
		}

		public bool SendDocument(string vat, string documentId, string jsonFile)
		{
			if (string.IsNullOrEmpty(vat) || string.IsNullOrEmpty(documentId) || string.IsNullOrEmpty(jsonFile))
			{
				return false;
			}

			var file = Encoding.UTF8.GetBytes(jsonFile);

			// Sent as multipart form data: the three values become form fields and the JSON text
			// is attached as a UTF-8 byte file.
			var request = new RestRequest("document", Method.Post)
							.AddParameter("Vat", _b2bConfig.Vat)
							.AddParameter("DestinationVat", StringUtils.GetAlphaNumeric(vat))
							.AddParameter("DocumentId", documentId)
							.AddFile("file", file, "file"); // File inside a form data

			var response = _restClient.Execute(request);

			if (!response.IsSuccessful)
			{
				Log.Write($"ZENSALIA SendDocument {documentId} error: {JsonConvert.SerializeObject(response)}");
				return false;
			}

			return true;
		}

		public B2BDocumentInfoResponse[] GetPendingDocuments()
		{
			var request = new RestRequest("document/list/{vat}").AddUrlSegment("vat", _b2bConfig.Vat);
			var response = _restClient.Execute<B2BDocumentInfoResponse[]>(request);

			if (!response.IsSuccessful)
			{
				Log.Write($"ZENSALIA GetPendingDocuments error: {JsonConvert.SerializeObject(response)}");
				// On failure an empty array is returned rather than null.
				return Array.Empty<B2BDocumentInfoResponse>();
			}

			return response.Data;
		}

		public ItemTransactionDocument GetDocument(string documentId)
		{
			if (string.IsNullOrEmpty(documentId))
			{
				return null;
			}

			var request = new RestRequest("document/{documentId}").AddUrlSegment("documentId", documentId);
			var response = _restClient.Execute(request);

			if (!response.IsSuccessful)
			{
				Log.Write($"ZENSALIA GetDocument error: {JsonConvert.SerializeObject(response)}");
				return null;
			}

			try
			{
				// The JSON is checked before TypeNameHandling.Auto can instantiate any $type it
				// names. A B2BOperationException from the check reaches the catch below, which
				// logs it and rethrows.
				var type = GetDocumentType(response.Content);

				return JsonConvert.DeserializeObject(response.Content, type, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto }) as ItemTransactionDocument;
			}
			catch (Exception e)
			{
				Log.Write($"ZENSALIA GetDocument error: {e.Message}\n{JsonConvert.SerializeObject(response)}");
				throw;
			}
		}

		public bool SendDocumentReceivedConfirmation(string documentId, string acknowledgedBy)
		{
			if (string.IsNullOrEmpty(documentId))
			{
				return false;
			}

			// Downloaded is always true here, and acknowledgedBy is not checked, so it may be null
			// or empty.
			var documentAcknowledgement = new DocumentAcknowledgement
			{
				DocumentId = documentId,
				AcknowledgedBy = acknowledgedBy,
				Downloaded = true
			};
			var request = new RestRequest("document/{documentId}/events/acknowledgement/", Method.Post).AddUrlSegment("documentId", documentId).AddJsonBody(documentAcknowledgement);
			var response = _restClient.Execute(request);

			if (!response.IsSuccessful)
			{
				Log.Write($"ZENSALIA SendDocumentReceivedConfirmation {documentId} error: {JsonConvert.SerializeObject(response)}");
				return false;
			}

			return true;
		}

		public bool RejectDocument(string documentId, string rejectedBy, string reason)
		{
			if (string.IsNullOrEmpty(documentId))
			{
				return false;
			}

			// The rejection body has no document id; the id travels only in the URL segment.
			var documentRejection = new DocumentRejection
			{
				RejectedBy = rejectedBy,
				Reason = reason
			};
			var request = new RestRequest("document/{documentId}/events/rejection/", Method.Post).AddUrlSegment("documentId", documentId).AddJsonBody(documentRejection);
			var response = _restClient.Execute(request);

			if (!response.IsSuccessful)
			{
				Log.Write($"ZENSALIA RejectDocument {documentId} error: {JsonConvert.SerializeObject(response)}");
				return false;
			}

			return true;
		}

		private Type GetDocumentType(string json)
		{
			var jObject = JObject.Parse(json);

			// A document without TypeEntity.DocumentType is refused before any type name is
			// examined.
			if (jObject.SelectToken("TypeEntity.DocumentType") == null)
			{
				throw new B2BOperationException("Invalid document.");
			}

			// Every $type property at any depth must be a string naming a type that Type.GetType
			// resolves and IsDocumentContentType accepts; one non-string value or unresolved name
			// fails the whole document.
			foreach (var typeName in jObject.DescendantsAndSelf().OfType<JProperty>().Where(p => p.Name == "$type").Select(p => p.Value))
			{
				var namedType = typeName.Type == JTokenType.String ? Type.GetType(typeName.Value<string>(), false) : null;
				if (namedType == null || !IsDocumentContentType(namedType))
				{
					throw new B2BOperationException("Invalid document.");
				}
			}

			// The integer is cast to EDocumentType, so the Sales value maps to SalesDocument and
			// Purchase to PurchaseDocument. Any other number, including one outside the enum,
			// throws.
			return (EDocumentType)jObject["TypeEntity"].Value<int>("DocumentType") switch
			{
				EDocumentType.Sales => typeof(SalesDocument),
				EDocumentType.Purchase => typeof(PurchaseDocument),
				_ => throw new B2BOperationException("Unsupported document type")
			};
		}

		/// <summary>
		/// Accepts types from the document entities' assembly, primitives, enums, string, decimal
		/// and DateTime. Arrays are judged by their element type. Outside generic types pass only
		/// if they are IEnumerable and every type argument passes: List&lt;string&gt; and
		/// Dictionary&lt;string, decimal&gt; pass, while Nullable&lt;int&gt; fails because it is
		/// not IEnumerable.
		/// </summary>
		private static bool IsDocumentContentType(Type type)
		{
			if (type.IsArray)
			{
				return IsDocumentContentType(type.GetElementType());
			}

			if (type.IsGenericType && type.Assembly != typeof(ItemTransactionDocument).Assembly)
			{
				return typeof(System.Collections.IEnumerable).IsAssignableFrom(type) && type.GetGenericArguments().All(IsDocumentContentType);
			}

			return type.Assembly == typeof(ItemTransactionDocument).Assembly
				|| type.IsPrimitive
				|| type.IsEnum
				|| type == typeof(string)
				|| type == typeof(decimal)
				|| type == typeof(DateTime);
		}

		private B2BAccessConfig BuildAccessConfigFromB2BConfig(B2BConfig b2b)
		{
			// Only SharedCode mode keeps a code, and it reuses an existing one instead of
			// generating a new one on each save; every other mode clears it.
			if (b2b.BusinessAccess == B2BBusinessAccessType.SharedCode)
			{
				b2b.ShareableAuthCode ??= GenerateShareableAuthCode(b2b);
			}
			else
			{
				b2b.ShareableAuthCode = null;
			}

			return new B2BAccessConfig
			{
				Vat = b2b.Vat,
				TorveVoCredentialId = b2b.CredentialId,
				PublicSearch = b2b.BusinessAccess == B2BBusinessAccessType.Public,
				ShareableAuthCode = b2b.ShareableAuthCode
			};
		}

		/// <summary>
		/// The 32 random bytes become a 44-character Base64 string, and that string is passed
		/// through Hash.GetHash to form the code.
		/// </summary>
		private string GenerateShareableAuthCode(B2BConfig b2b)
		{
			// Hash{random bytes}, so each newly generated code is unrelated to earlier ones
			var randomBytes = new byte[32];
			using (var rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(randomBytes);
			}
			var code = Hash.GetHash(Convert.ToBase64String(randomBytes));
			return code;
		}
	}
}
