/*
 * Holds the route and parameter-name constants that the XDSvcApi attributes build their URLs from.
 * Being const, they can be joined inside attribute arguments, which accept only compile-time
 * constants. The last three are composed from the base routes above them.
 */
namespace RalnoRa.Business.TorveVoServiceInterface
{
	public static class XDSvcPath
	{
		public const string LICENCE_SVC_PATH = "/licence";
		public const string APPLICATION_INFO_SVC_PATH = "/applicationinfo";
		public const string LICENSE_REPOSITORY_SVC_PATH = "/licenserepository";
		public const string LICENSE_OBJECT_SVC_PATH = "/licenseobject";
		public const string USER_SVC_PATH = "/user";
		public const string TEST_SVC_PATH = "/hello";
		public const string MOBILE_CONFIGURATION_SVC_PATH = "/mobileconfig";
		public const string MOBILE_CREDENTIAL_SVC_PATH = "/myxdcredentials";
		public const string TORVEVO_UPDATER_SVC_PATH = "/hostupdater";
		public const string PLUGIN_AUTHORIZATION_SVC_PATH = "/pluginauth";
		public const string POS_ID_SVC_PATH = "/posid";
		public const string CUSTOMER_LOG_SVC_PATH = "/customerlog";
		public const string BILLING_SVC_PATH = "/billing";
		public const string UTILIZATION_LOG_SVC_PATH = "/utilizationlog";
		public const string SAT_AC_SIGNATURE_SVC_PATH = "/satacsignature";
		public const string TOKEN_PATH = "/oauth/token";
		public const string ID_PARAMETER = "id";
		public const string PASSWORD_PARAMETER = "password";
		public const string USERNAME_PARAMETER = "username";
		public const string APP_TYPE_PARAMETER = "apptype";
		/// <summary>
		/// Name of the query parameter in which GetPluginAuthorization sends its hash.
		/// </summary>
		public const string HASH_PARAMETER = "hash";
		/// <summary>
		/// Resolves to /licence/search/findByVatNumber.
		/// </summary>
		public const string LICENCE_VAT_NUMBER_SEARCH_PATH = LICENCE_SVC_PATH + "/search/findByVatNumber";
		public const string MOBILE_CREDENTIALS_MATCH_PATH = MOBILE_CREDENTIAL_SVC_PATH + "/match";
		/// <summary>
		/// Resolves to /myxdcredentials/search/findByUsernameAndAppId, the route of
		/// FindByUsernameAndAppId.
		/// </summary>
		public const string MOBILE_CREDENTIALS_SEARCH_PATH = MOBILE_CREDENTIAL_SVC_PATH + "/search/findByUsernameAndAppId";
	}
}
