/*
 * Describes the remote licensing and account service as a Retrofit.Net interface. Each method's
 * Get, Post, Put or Delete attribute gives the HTTP verb and a route built from XDSvcPath
 * constants, and the library supplies the implementation that sends the request. Segments in
 * braces are filled from the parameter whose PathAttribute has the same name. A BodyAttribute
 * parameter becomes the request body, and QueryAttribute parameters are added to the query string.
 * Every call returns a RestSharp RestResponse<T> typed to the expected payload, so the HTTP
 * outcome and the deserialized data arrive together.
 */
using Retrofit.Net;
using Retrofit.Net.Attributes;
using Retrofit.Net.Attributes.Methods;
using Retrofit.Net.Attributes.Parameters;
using RestSharp;
using RalnoRa.Entities;
using RalnoRa.License;

namespace RalnoRa.Business.TorveVoServiceInterface
{
	public interface XDSvcApi 
	{
		/// <summary>
		/// Plain GET to /hello with no parameters.
		/// </summary>
		[GetAttribute(XDSvcPath.TEST_SVC_PATH)]
		RestResponse<TorveVoCredentials> SayHello ();

		/// <summary>
		/// POSTs the login to /myxdcredentials/match and expects a list, so one login can match
		/// several credential records.
		/// </summary>
		[PostAttribute (XDSvcPath.MOBILE_CREDENTIALS_MATCH_PATH)]
		RestResponse<System.Collections.Generic.List<TorveVoCredentials>> MatchCredentials([BodyAttribute] TorveVoLogin login) ;

		[PostAttribute(XDSvcPath.MOBILE_CREDENTIAL_SVC_PATH)]
		RestResponse<TorveVoCredentials> AddCredentials([BodyAttribute]TorveVoCredentials credentials);

		/// <summary>
		/// Sends the same verb to the same route as AddCredentials, so the two calls differ only in
		/// their name on the client side.
		/// </summary>
		[PostAttribute(XDSvcPath.MOBILE_CREDENTIAL_SVC_PATH)]
		RestResponse<TorveVoCredentials> UpdateCredentials([BodyAttribute]TorveVoCredentials credentials);

		/// <summary>
		/// The id fills the route segment, e.g. "42" gives /myxdcredentials/42/.
		/// </summary>
		[DeleteAttribute(XDSvcPath.MOBILE_CREDENTIAL_SVC_PATH  + "/{credentialId}/")]
		RestResponse<object> RemoveCredentials([PathAttribute("credentialId")]string credentialId);

		[GetAttribute(XDSvcPath.MOBILE_CONFIGURATION_SVC_PATH + "/{id}/")]
		RestResponse<TorveVoMobileId> GetMobileConfiguration([PathAttribute("id")]string id);

		/// <summary>
		/// The hwid segment is filled from the parameter named id, the licid segment from licid,
		/// and posid is sent as the body.
		/// </summary>
		[PutAttribute(XDSvcPath.POS_ID_SVC_PATH + "/{hwid}/{licid}")]
		RestResponse<PosIdentification> AddOrUpdatePosId([PathAttribute("hwid")] string id
			, [PathAttribute("licid")] string licid
			, [BodyAttribute]PosIdentification posid);

		[PutAttribute(XDSvcPath.CUSTOMER_LOG_SVC_PATH + "/{licid}")]
		RestResponse<CustomerActivityLog> AddOrUpdateCustomerActivityLog([PathAttribute("licid")] string licid
			, [BodyAttribute]CustomerActivityLog activityLog);

		/// <summary>
		/// The query keys username and apptype are written literally here and match
		/// USERNAME_PARAMETER and APP_TYPE_PARAMETER.
		/// </summary>
		[GetAttribute(XDSvcPath.MOBILE_CREDENTIALS_SEARCH_PATH)]
		RestResponse<TorveVoCredentials> FindByUsernameAndAppId([QueryAttribute("username")]string username, [QueryAttribute("apptype")] int apptype);

		/// <summary>
		/// campo(s) necessario(s) -> licnumber
		/// </summary>
		/// <returns>The data.</returns>
		/// <param name="licNumber">PathAttribute: licnumber. Entidade, tipo e numero.</param>
		[GetAttribute(XDSvcPath.BILLING_SVC_PATH + "/{licnumber}/")]
		RestResponse<BillingData> GetBillingData([PathAttribute("licnumber")] string licNumber);

		/// <summary>
		/// campo(s) necessario(s) -> billingDataId, customerName e vatNumber
		/// </summary>
		/// <returns>The data.</returns>
		/// <param name="billingData">Data.</param>
		[PutAttribute(XDSvcPath.BILLING_SVC_PATH)]
		RestResponse<BillingData> AddOrUpdateBillingData([BodyAttribute]BillingData billingData);

		[PutAttribute(XDSvcPath.TORVEVO_UPDATER_SVC_PATH + "/{credentialId}/")]
		RestResponse<TorveVoMobileId> UpdateHostDevice([PathAttribute("credentialId")]string credentialId, [BodyAttribute]TorveVoMobileId deviceConfig);

		/// <summary>
		/// Overload on the same PUT route that also puts skipServerProcessing in the query string.
		/// </summary>
		[PutAttribute(XDSvcPath.TORVEVO_UPDATER_SVC_PATH + "/{credentialId}/")]
		RestResponse<TorveVoMobileId> UpdateHostDevice([PathAttribute("credentialId")]string credentialId, [QueryAttribute("skipServerProcessing")] bool skipServerProcessing, [BodyAttribute]TorveVoMobileId deviceConfig);

		/// <summary>
		/// The route resolves to /myxdcredentials/match/active, and a single credential comes back
		/// rather than a list.
		/// </summary>
		[PostAttribute(XDSvcPath.MOBILE_CREDENTIALS_MATCH_PATH + "/active")]
		RestResponse<TorveVoCredentials> MatchActiveCredentials([BodyAttribute] TorveVoLogin login);

		[GetAttribute(XDSvcPath.MOBILE_CONFIGURATION_SVC_PATH + "/withCredentialId/{credentialId}/")]
		RestResponse<TorveVoMobileId> GetMobileIdentificationFromCredentials([PathAttribute("credentialId")]string credentialId);

		/// <summary>
		/// The body is a bare string hash, not an object.
		/// </summary>
		[PostAttribute(XDSvcPath.PLUGIN_AUTHORIZATION_SVC_PATH)]
		RestResponse<PluginAuthorization> AddPluginAuthorization([BodyAttribute] string hash);

		[GetAttribute(XDSvcPath.PLUGIN_AUTHORIZATION_SVC_PATH + "/withCredentialId/{credentialId}/")]
		RestResponse<PluginAuthorization> GetPluginAuthorization([QueryAttribute(XDSvcPath.HASH_PARAMETER)] string hash);

		[PostAttribute(XDSvcPath.UTILIZATION_LOG_SVC_PATH)]
		RestResponse<UtilizationLog> AddLogEntry([BodyAttribute] UtilizationLog logEntry);

		/// <summary>
		/// Three path segments in order: licence number, CNPJ and SAT serial number.
		/// </summary>
		[GetAttribute(XDSvcPath.SAT_AC_SIGNATURE_SVC_PATH + "/{licnumber}/{cnpj}/{serial}/")]
		RestResponse<RalnoRa.Entities.Brazil.SAT.SatAcSignature> CreateAcSignature([PathAttribute("licnumber")] string licNumber, [PathAttribute("cnpj")] string cnpj, [PathAttribute("serial")] string satSerialNumber);

		#region Routes from License
		/// <summary>
		/// The int revision is written into the URL after the two string segments.
		/// </summary>
		[GetAttribute(XDSvcPath.LICENSE_OBJECT_SVC_PATH + "/{number}/{versionkey}/{revision}/")]
		RestResponse<LicenseObject> DownloadAvailableLicense([PathAttribute("number")] string number, [PathAttribute("versionkey")] string versionkey, [PathAttribute("revision")] int revision);

		[GetAttribute(XDSvcPath.LICENCE_SVC_PATH + "/{number}/")]
		RestResponse<ApplicationInfo> GetLicence([PathAttribute("number")] string number);

		[GetAttribute(XDSvcPath.LICENCE_SVC_PATH + "/{number}/blacklist/")]
		RestResponse<System.Collections.Generic.List<Blacklist>> GetLicenseBlacklist([PathAttribute("number")] string number);
		#endregion
	}
}
