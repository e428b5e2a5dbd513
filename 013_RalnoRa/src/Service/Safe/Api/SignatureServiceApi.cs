using RalnoRa.Service.Safe.Client;
using RalnoRa.Service.Safe.Model;

namespace RalnoRa.Service.Safe.Api
{
    /// <summary>
    /// The SAFE signature service: the citizen's credentials and certificates, and the two-step
    /// signature of document hashes (authorize, then sign). Every call needs the citizen's token
    /// (SAFEAuthorization) and the client's credentials (Authorization).
    /// </summary>
    public class SignatureServiceApi : ISignatureServiceApi
    {
        private const string Root = "/signatureService/api/v1";

        public SignatureServiceApi(string basePath)
        {
            Configuration = new Configuration(basePath);
            ExceptionFactory = SafeApiClient.DefaultExceptionFactory;
        }

        public SignatureServiceApi(Configuration configuration)
        {
            Configuration = configuration ?? new Configuration();
            ExceptionFactory = SafeApiClient.DefaultExceptionFactory;
        }

        public Configuration Configuration { get; set; }

        public ExceptionFactory ExceptionFactory { get; set; }

        public string GetBasePath()
        {
            return Configuration.BasePath;
        }

        public CredentialsInfoResponseDto GetCredentialsInformation(string sAFEAuthorization, string authorization, CredentialsInfoRequestDto credentialsInfoRequestDto)
        {
            return GetCredentialsInformationWithHttpInfo(sAFEAuthorization, authorization, credentialsInfoRequestDto).Data;
        }

        public ApiResponse<CredentialsInfoResponseDto> GetCredentialsInformationWithHttpInfo(string sAFEAuthorization, string authorization, CredentialsInfoRequestDto credentialsInfoRequestDto)
        {
            return SafeApiClient.Post<CredentialsInfoResponseDto>(Configuration, ExceptionFactory, "GetCredentialsInformation",
                Root + "/credentials/info", sAFEAuthorization, authorization, credentialsInfoRequestDto);
        }

        public CredentialsListResponseDto GetCredentialsList(string sAFEAuthorization, string authorization, CredentialsListRequestDto credentialsListRequestDto)
        {
            return GetCredentialsListWithHttpInfo(sAFEAuthorization, authorization, credentialsListRequestDto).Data;
        }

        public ApiResponse<CredentialsListResponseDto> GetCredentialsListWithHttpInfo(string sAFEAuthorization, string authorization, CredentialsListRequestDto credentialsListRequestDto)
        {
            return SafeApiClient.Post<CredentialsListResponseDto>(Configuration, ExceptionFactory, "GetCredentialsList",
                Root + "/credentials/list", sAFEAuthorization, authorization, credentialsListRequestDto);
        }

        public InfoResponseDto Info()
        {
            return InfoWithHttpInfo().Data;
        }

        public ApiResponse<InfoResponseDto> InfoWithHttpInfo()
        {
            return SafeApiClient.Send<InfoResponseDto>(Configuration, ExceptionFactory, "Info", Root + "/info",
                new System.Collections.Generic.Dictionary<string, string>(), null);
        }

        public SignHashResponseDto SignHash(string sAFEAuthorization, string authorization, SignHashRequestDto signHashRequestDto)
        {
            return SignHashWithHttpInfo(sAFEAuthorization, authorization, signHashRequestDto).Data;
        }

        public ApiResponse<SignHashResponseDto> SignHashWithHttpInfo(string sAFEAuthorization, string authorization, SignHashRequestDto signHashRequestDto)
        {
            return SafeApiClient.Post<SignHashResponseDto>(Configuration, ExceptionFactory, "SignHash",
                Root + "/signatures/signHash", sAFEAuthorization, authorization, signHashRequestDto);
        }

        public SignHashAuthorizationResponseDto SignHashAuthorization(string sAFEAuthorization, string authorization, SignHashAuthorizationRequestDto signHashAuthorizationRequestDto)
        {
            return SignHashAuthorizationWithHttpInfo(sAFEAuthorization, authorization, signHashAuthorizationRequestDto).Data;
        }

        public ApiResponse<SignHashAuthorizationResponseDto> SignHashAuthorizationWithHttpInfo(string sAFEAuthorization, string authorization, SignHashAuthorizationRequestDto signHashAuthorizationRequestDto)
        {
            return SafeApiClient.Post<SignHashAuthorizationResponseDto>(Configuration, ExceptionFactory, "SignHashAuthorization",
                Root + "/signatures/signHashAuthorization", sAFEAuthorization, authorization, signHashAuthorizationRequestDto);
        }
    }
}
