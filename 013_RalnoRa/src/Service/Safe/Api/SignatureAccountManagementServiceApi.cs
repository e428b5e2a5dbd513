using System;
using RalnoRa.Service.Safe.Client;
using RalnoRa.Service.Safe.Model;

namespace RalnoRa.Service.Safe.Api
{
    /// <summary>
    /// The SAFE account service: renews the citizen's token pair and cancels the signing account.
    /// </summary>
    public class SignatureAccountManagementServiceApi : ISignatureAccountManagementServiceApi
    {
        private const string Root = "/signatureAccountManagementService/api/v1";

        public SignatureAccountManagementServiceApi(string basePath)
        {
            Configuration = new Configuration(basePath);
            ExceptionFactory = SafeApiClient.DefaultExceptionFactory;
        }

        public SignatureAccountManagementServiceApi(Configuration configuration)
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

        public void CancelCitizenAccountWithJWT(string sAFEAuthorization, string authorization, CancelCitizenAccountRequestDto cancelCitizenAccountRequestDto)
        {
            CancelCitizenAccountWithJWTWithHttpInfo(sAFEAuthorization, authorization, cancelCitizenAccountRequestDto);
        }

        public ApiResponse<Object> CancelCitizenAccountWithJWTWithHttpInfo(string sAFEAuthorization, string authorization, CancelCitizenAccountRequestDto cancelCitizenAccountRequestDto)
        {
            return SafeApiClient.Post<Object>(Configuration, ExceptionFactory, "CancelCitizenAccountWithJWT",
                Root + "/accounts/cancelCitizenAccount", sAFEAuthorization, authorization, cancelCitizenAccountRequestDto);
        }

        public UpdateTokenResponseDto UpdateToken(string sAFEAuthorization, string authorization, UpdateTokenRequestDto updateTokenRequestDto)
        {
            return UpdateTokenWithHttpInfo(sAFEAuthorization, authorization, updateTokenRequestDto).Data;
        }

        public ApiResponse<UpdateTokenResponseDto> UpdateTokenWithHttpInfo(string sAFEAuthorization, string authorization, UpdateTokenRequestDto updateTokenRequestDto)
        {
            return SafeApiClient.Post<UpdateTokenResponseDto>(Configuration, ExceptionFactory, "UpdateToken",
                Root + "/accounts/updateToken", sAFEAuthorization, authorization, updateTokenRequestDto);
        }
    }
}
