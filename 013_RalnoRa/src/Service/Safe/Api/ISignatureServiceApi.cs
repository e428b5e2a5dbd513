using System.Collections.Generic;
using System.Web;
using RalnoRa.Service.Safe.Client;
using RalnoRa.Service.Safe.Model;

namespace RalnoRa.Service.Safe.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface ISignatureServiceApi : IApiAccessor
    {
        #region Synchronous Operations
        /// <summary>
        /// Get Credentials Information
        /// </summary>
        /// <remarks>
        /// Assinatura Qualificada
        /// </remarks>
        /// <exception cref="RalnoRa.Service.Safe.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="sAFEAuthorization">The SAFE Access Token</param>
        /// <param name="authorization">The OpenId Access Token</param>
        /// <param name="credentialsInfoRequestDto"></param>
        /// <returns>CredentialsInfoResponseDto</returns>
        CredentialsInfoResponseDto GetCredentialsInformation(string sAFEAuthorization, string authorization, CredentialsInfoRequestDto credentialsInfoRequestDto);

        /// <summary>
        /// Get Credentials Information
        /// </summary>
        /// <remarks>
        /// Assinatura Qualificada
        /// </remarks>
        /// <exception cref="RalnoRa.Service.Safe.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="sAFEAuthorization">The SAFE Access Token</param>
        /// <param name="authorization">The OpenId Access Token</param>
        /// <param name="credentialsInfoRequestDto"></param>
        /// <returns>ApiResponse of CredentialsInfoResponseDto</returns>
        ApiResponse<CredentialsInfoResponseDto> GetCredentialsInformationWithHttpInfo(string sAFEAuthorization, string authorization, CredentialsInfoRequestDto credentialsInfoRequestDto);
        /// <summary>
        /// Get Credentials List
        /// </summary>
        /// <remarks>
        /// Assinatura Qualificada
        /// </remarks>
        /// <exception cref="RalnoRa.Service.Safe.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="sAFEAuthorization">The SAFE Access Token</param>
        /// <param name="authorization">The OpenId Access Token</param>
        /// <param name="credentialsListRequestDto"></param>
        /// <returns>CredentialsListResponseDto</returns>
        CredentialsListResponseDto GetCredentialsList(string sAFEAuthorization, string authorization, CredentialsListRequestDto credentialsListRequestDto);

        /// <summary>
        /// Get Credentials List
        /// </summary>
        /// <remarks>
        /// Assinatura Qualificada
        /// </remarks>
        /// <exception cref="RalnoRa.Service.Safe.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="sAFEAuthorization">The SAFE Access Token</param>
        /// <param name="authorization">The OpenId Access Token</param>
        /// <param name="credentialsListRequestDto"></param>
        /// <returns>ApiResponse of CredentialsListResponseDto</returns>
        ApiResponse<CredentialsListResponseDto> GetCredentialsListWithHttpInfo(string sAFEAuthorization, string authorization, CredentialsListRequestDto credentialsListRequestDto);
        /// <summary>
        /// Service Info
        /// </summary>
        /// <remarks>
        /// Assinatura Qualificada
        /// </remarks>
        /// <exception cref="RalnoRa.Service.Safe.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>InfoResponseDto</returns>
        InfoResponseDto Info();

        /// <summary>
        /// Service Info
        /// </summary>
        /// <remarks>
        /// Assinatura Qualificada
        /// </remarks>
        /// <exception cref="RalnoRa.Service.Safe.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of InfoResponseDto</returns>
        ApiResponse<InfoResponseDto> InfoWithHttpInfo();
        /// <summary>
        /// Sign Hash
        /// </summary>
        /// <remarks>
        /// Assinatura Qualificada
        /// </remarks>
        /// <exception cref="RalnoRa.Service.Safe.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="sAFEAuthorization">The SAFE Access Token</param>
        /// <param name="authorization">The OpenId Access Token</param>
        /// <param name="signHashRequestDto"></param>
        /// <returns>SignHashResponseDto</returns>
        SignHashResponseDto SignHash(string sAFEAuthorization, string authorization, SignHashRequestDto signHashRequestDto);

        /// <summary>
        /// Sign Hash
        /// </summary>
        /// <remarks>
        /// Assinatura Qualificada
        /// </remarks>
        /// <exception cref="RalnoRa.Service.Safe.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="sAFEAuthorization">The SAFE Access Token</param>
        /// <param name="authorization">The OpenId Access Token</param>
        /// <param name="signHashRequestDto"></param>
        /// <returns>ApiResponse of SignHashResponseDto</returns>
        ApiResponse<SignHashResponseDto> SignHashWithHttpInfo(string sAFEAuthorization, string authorization, SignHashRequestDto signHashRequestDto);
        /// <summary>
        /// Sign Hash Authorization
        /// </summary>
        /// <remarks>
        /// Assinatura Qualificada
        /// </remarks>
        /// <exception cref="RalnoRa.Service.Safe.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="sAFEAuthorization">The SAFE Access Token</param>
        /// <param name="authorization">The OpenId Access Token</param>
        /// <param name="signHashAuthorizationRequestDto"></param>
        /// <returns>SignHashAuthorizationResponseDto</returns>
        SignHashAuthorizationResponseDto SignHashAuthorization(string sAFEAuthorization, string authorization, SignHashAuthorizationRequestDto signHashAuthorizationRequestDto);

        /// <summary>
        /// Sign Hash Authorization
        /// </summary>
        /// <remarks>
        /// Assinatura Qualificada
        /// </remarks>
        /// <exception cref="RalnoRa.Service.Safe.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="sAFEAuthorization">The SAFE Access Token</param>
        /// <param name="authorization">The OpenId Access Token</param>
        /// <param name="signHashAuthorizationRequestDto"></param>
        /// <returns>ApiResponse of SignHashAuthorizationResponseDto</returns>
        ApiResponse<SignHashAuthorizationResponseDto> SignHashAuthorizationWithHttpInfo(string sAFEAuthorization, string authorization, SignHashAuthorizationRequestDto signHashAuthorizationRequestDto);
        #endregion Synchronous Operations
    }
}
