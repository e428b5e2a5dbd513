using System;
using System.Web;
using RalnoRa.Service.Safe.Client;
using RalnoRa.Service.Safe.Model;

namespace RalnoRa.Service.Safe.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface ISignatureAccountManagementServiceApi : IApiAccessor
    {
        #region Synchronous Operations
        /// <summary>
        /// Cancels or Reverts Account
        /// </summary>
        /// <remarks>
        /// Account Management Service
        /// </remarks>
        /// <exception cref="RalnoRa.Service.Safe.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="sAFEAuthorization">The SAFE Access Token</param>
        /// <param name="authorization">The OpenId Access Token</param>
        /// <param name="cancelCitizenAccountRequestDto"></param>
        /// <returns></returns>
        void CancelCitizenAccountWithJWT(string sAFEAuthorization, string authorization, CancelCitizenAccountRequestDto cancelCitizenAccountRequestDto);

        /// <summary>
        /// Cancels or Reverts Account
        /// </summary>
        /// <remarks>
        /// Account Management Service
        /// </remarks>
        /// <exception cref="RalnoRa.Service.Safe.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="sAFEAuthorization">The SAFE Access Token</param>
        /// <param name="authorization">The OpenId Access Token</param>
        /// <param name="cancelCitizenAccountRequestDto"></param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> CancelCitizenAccountWithJWTWithHttpInfo(string sAFEAuthorization, string authorization, CancelCitizenAccountRequestDto cancelCitizenAccountRequestDto);
        /// <summary>
        /// Updates Security Credentials Token
        /// </summary>
        /// <remarks>
        /// Account Management Service
        /// </remarks>
        /// <exception cref="RalnoRa.Service.Safe.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="sAFEAuthorization">The SAFE Access Token</param>
        /// <param name="authorization">The OpenId Access Token</param>
        /// <param name="updateTokenRequestDto"></param>
        /// <returns>UpdateTokenResponseDto</returns>
        UpdateTokenResponseDto UpdateToken(string sAFEAuthorization, string authorization, UpdateTokenRequestDto updateTokenRequestDto);

        /// <summary>
        /// Updates Security Credentials Token
        /// </summary>
        /// <remarks>
        /// Account Management Service
        /// </remarks>
        /// <exception cref="RalnoRa.Service.Safe.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="sAFEAuthorization">The SAFE Access Token</param>
        /// <param name="authorization">The OpenId Access Token</param>
        /// <param name="updateTokenRequestDto"></param>
        /// <returns>ApiResponse of UpdateTokenResponseDto</returns>
        ApiResponse<UpdateTokenResponseDto> UpdateTokenWithHttpInfo(string sAFEAuthorization, string authorization, UpdateTokenRequestDto updateTokenRequestDto);
        #endregion Synchronous Operations
    }
}
