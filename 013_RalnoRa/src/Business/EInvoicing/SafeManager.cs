/*
 * Manages a SAFE remote-signing account and uses it to sign PDF files in place. The account, the
 * loaded settings and the API client are static, so every SafeManager instance shares them, and
 * each constructor call reloads the settings and may replace the account. InitializeAccount stores
 * an account, refreshes its tokens if needed, then fetches its credential id and certificate
 * chain. SignPdf refreshes tokens if needed, parses the certificate chain and hands it to
 * SafeSigner. SafeSigner stamps the PDF and delegates the cryptographic step to
 * SafeServerSignature, which sends the hash through an authorize-then-sign pair of service calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using iTextSharp.text.pdf.security;
using RalnoRa.Data;
using RalnoRa.Entities.EInvoicing;
using RalnoRa.Framework;
using RalnoRa.Service.FA;
using RalnoRa.Service.Safe.Api;
using RalnoRa.Service.Safe.Client;
using RalnoRa.Service.Safe.Model;
using RalnoRa.Utils;

namespace RalnoRa.Business.EInvoicing
{
	public class SafeManager
	{
		internal const string ClientName = "YOUR_CLIENT_NAME";
		internal const string ClientPassword = "YOUR_CLIENT_PASSWORD";
		/// <summary>The SAFE signature service (a setting; by default this machine).</summary>
		internal static string BaseUrl { get; set; } = "http://localhost:8443/safe/";
		
		private static readonly SignatureServiceApi SignatureServiceClient = new(BaseUrl);
		private static readonly SafeAccountConfig Config = new();
		private static SafeAccount _account = new();

		public SafeManager()
		{
			new ConfigProvider().Get(Config);
			
			if (Config.SafeAccounts.Count > 0)
			{
				// Picks the saved account with the latest AccountExpirationDate; for example, of
				// accounts expiring in 10 and in 30 days, the 30-day one wins, and on a tie the
				// later entry in the dictionary is kept.
				_account = Config.SafeAccounts.Aggregate((x, y) => (x.Value.AccountExpirationDate > y.Value.AccountExpirationDate) ? x : y).Value;
			}
		}

		public void InitializeAccount(SafeAccount account)
		{
			_account = account;

			// Expiry dates must be recomputed before validation, because ValidateAccount compares
			// them with the current time.
			_account.UpdateTokenExpirationDates();

			if (ValidateAccount() is SafeAccountStatus.AccessTokenExpired)
			{
				// Tokens are refreshed before the credential and certificate requests, because
				// both of those requests send the access token.
				UpdateTokens();
			}

			SetCurrentAccountCredentialId();
			SetCurrentAccountCertificates();
		}

		public void SaveAccount()
		{
			// Only a fully valid account (tokens, credential id and certificates present and
			// unexpired) is persisted, so a half-initialized account is never written to the
			// settings.
			if (ValidateAccount() != SafeAccountStatus.Valid)
			{
				return;
			}

			// Keyed by Identifier, so saving the same account again overwrites its earlier entry.
			Config.SafeAccounts[_account.Identifier] = _account;
			new ConfigProvider().Save(Config);
		}

		/// <summary>
		/// The checks run in a fixed order and the first failure wins. An account whose access
		/// token expired and which has no credential id yet reports AccessTokenExpired, not
		/// Uninitialized. An expired refresh token is only reported once every earlier check has
		/// passed.
		/// </summary>
		public SafeAccountStatus ValidateAccount()
		{
			if (string.IsNullOrWhiteSpace(_account.RefreshToken))
			{
				return SafeAccountStatus.Undefined;
			}

			if (_account.AccountExpirationDate < DateTime.Now)
			{
				return SafeAccountStatus.AccountExpired;
			}

			if (_account.AccessTokenExpirationDate < DateTime.Now)
			{
				return SafeAccountStatus.AccessTokenExpired;
			}

			if (string.IsNullOrWhiteSpace(_account.CredentialId) || _account.Certificates == null)
			{
				return SafeAccountStatus.Uninitialized;
			}

			if (_account.RefreshTokenExpirationDate < DateTime.Now)
			{
				return SafeAccountStatus.RefreshTokenExpired;
			}

			return SafeAccountStatus.Valid;
		}

		private void SetCurrentAccountCredentialId()
		{
			var credentialsList = GetCredentialsList();

			// Only the first credential id returned by the service is used.
			_account.CredentialId = credentialsList[0];
		}

		private void SetCurrentAccountCertificates()
		{
			_account.Certificates = GetAccountCertificates();
		}

		public void SignPdf(string pdfPath)
		{
			var accountStatus = ValidateAccount();

			// Only an expired access token is handled here; any other status falls through to
			// signing.
			if (accountStatus is SafeAccountStatus.AccessTokenExpired)
			{
				UpdateTokens();
			}

			var parser = new Org.BouncyCastle.X509.X509CertificateParser();
			var certs = new List<Org.BouncyCastle.X509.X509Certificate>();

			// Certificates arrive as Base64 DER strings and are parsed in the order the service
			// returns them.
			foreach (var certificate in _account.Certificates)
			{
				var bytes = Convert.FromBase64String(certificate);
				var cert = parser.ReadCertificate(bytes);
				certs.Add(cert);
			}

			var signer = new SafeSigner(_account);
			signer.Sign(pdfPath, certs, CryptoStandard.Cms, "Faturação Eletrónica", SolroMex.ClientCity);
		}

		private static IEnumerable<string> GetAccountCertificates()
		{
			var authorization = $"Bearer {_account.AccessToken}";
			var basicAuthentication = $"Basic {Convert.ToBase64String(Encoding.UTF8.GetBytes(ClientName + ":" + ClientPassword))}";

			var credInfoClientData = new ClientDataRequestBaseDto(Guid.NewGuid().ToString(), ClientName);
			// The "chain" argument asks the service for the certificate chain of the current
			// credential.
			var credInfoRequest = new CredentialsInfoRequestDto(_account.CredentialId, "chain", credInfoClientData);

			var credentials = SignatureServiceClient.GetCredentialsInformation(authorization, basicAuthentication, credInfoRequest);

			return credentials.Cert.Certificates;
		}

		private List<string> GetCredentialsList()
		{
			var requestClientData = new ClientDataRequestBaseDto(Guid.NewGuid().ToString(), ClientName);
			var credentialsRequest = new CredentialsListRequestDto(requestClientData);

			var authorization = $"Bearer {_account.AccessToken}";

			var basicAuthentication = $"Basic {Convert.ToBase64String(Encoding.UTF8.GetBytes(ClientName + ":" + ClientPassword))}";
			CredentialsListResponseDto credentials = null;

			// Failed calls are parsed as JSON with error and error_description fields. For an
			// expired or revoked token, the tokens are refreshed and the call is retried once with
			// the new access token. For Unauthorized while no certificates are stored yet, the
			// method waits two seconds and calls itself again. Every other error is rethrown.
			try
			{
				credentials = SignatureServiceClient.GetCredentialsList(authorization, basicAuthentication, credentialsRequest);
			}
			catch (ApiException e)
			{
				var defErrorResponse = new
				{
					error = "",
					error_description= ""
				};

				var errorResponse = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(e.ErrorContent.ToString(), defErrorResponse);

				if (errorResponse.error == "Bad Request" && errorResponse.error_description == "The access or refresh token is expired or has been revoked")
				{
					UpdateTokens();

					credentials = SignatureServiceClient.GetCredentialsList($"Bearer {_account.AccessToken}", basicAuthentication, credentialsRequest);
				}
				else if (errorResponse.error == "Unauthorized" && _account.Certificates == null)
				{
					//alguns milisegundos para o SAFE guardar o certificado depois de registar uma nova conta Chave Movel Digital
					System.Threading.Thread.Sleep(2000);

					return GetCredentialsList();
				}
				else
				{
					throw;
				}
			}

			// Returns null if no response was obtained.
			return credentials?.CredentialIDs;
		}

		private void UpdateTokens()
		{
			var api = new SignatureAccountManagementServiceApi(BaseUrl);

			var basicAuthentication = $"Basic {Convert.ToBase64String(Encoding.UTF8.GetBytes(ClientName + ":" + ClientPassword))}";

			// Token renewal authenticates with the refresh token, not the access token.
			var authorization = $"Bearer {_account.RefreshToken}";

			var clientDataRequest = new ClientDataRequestBaseDto(Guid.NewGuid().ToString(), ClientName);

			var request = new UpdateTokenRequestDto(clientDataRequest, _account.CredentialId);

			UpdateTokenResponseDto data = api.UpdateToken(authorization, basicAuthentication, request);

			_account.AccessToken = data.NewAccessToken;
			_account.RefreshToken = data.NewRefreshToken;

			_account.UpdateTokenExpirationDates();

			// During InitializeAccount the credential id may still be empty, so ValidateAccount
			// returns Uninitialized here and nothing is saved yet.
			SaveAccount();
		}

		/// <summary>
		/// Every exception is logged and turned into false. On success the account is removed from
		/// the settings, replaced by an empty SafeAccount and the settings are saved.
		/// </summary>
		public bool CancelAccount()
		{
			try
			{
				var api = new SignatureAccountManagementServiceApi(BaseUrl);
			
				var basicAuthentication = $"Basic {Convert.ToBase64String(Encoding.UTF8.GetBytes(ClientName + ":" + ClientPassword))}";
			
				var authorization = $"Bearer {_account.AccessToken}";
			
				var clientDataRequest = new ClientDataRequestBaseDto(Guid.NewGuid().ToString(), ClientName);
			
				var request = new CancelCitizenAccountRequestDto(clientDataRequest, _account.CredentialId);
			
				api.CancelCitizenAccountWithJWT(authorization, basicAuthentication, request);

				if (Config.SafeAccounts.ContainsKey(_account.Identifier))
				{
					Config.SafeAccounts.Remove(_account.Identifier);
				}

				_account = new SafeAccount();

				new ConfigProvider().Save(Config);
				return true;
			}
			catch (Exception e)
			{
				Log.Write(e);
				return false;
			}
		}
		
		public int GetAccountSignatureLimit()
		{
			//450.000 Signature limit
			if (_account is { SignatureLimit: not 0 })
			{
				return _account.SignatureLimit;
			}

			return 450000;
		}

		public DateTime GetAccountExpirationDate()
		{
			// Returns DateTime.MinValue when there is no account.
			return _account?.AccountExpirationDate ?? DateTime.MinValue;
		}

		public string GetAccountEmail()
		{
			// Falls back to the logged-in user's email when the account or its email is null.
			return _account?.UserEmail ?? SystemSettings.CurrentUser.Email;
		}
	}


	internal class SafeServerSignature : IExternalSignature
	{
		private readonly SafeAccount _account;

		public SafeServerSignature(SafeAccount account)
		{
			_account = account;
		}

		public string GetHashAlgorithm()
		{
			return "SHA-256";
		}

		public string GetEncryptionAlgorithm()
		{
			return "RSA";
		}

		/// <summary>
		/// Hashes the message with SHA-256, prepends the fixed byte prefix and sends the Base64
		/// result through two calls. SignHashAuthorization returns a Sad value, which SignHash must
		/// then receive together with the same hash list. Only the first returned signature is
		/// decoded and returned.
		/// </summary>
		public byte[] Sign(byte[] message)
		{
			var authorization = $"Bearer {_account.AccessToken}";

			var basicAuthentication = $"Basic {Convert.ToBase64String(Encoding.UTF8.GetBytes(SafeManager.ClientName + ":" + SafeManager.ClientPassword))}";

			var hash = DigestAlgorithms.Digest(Org.BouncyCastle.Security.DigestUtilities.GetDigest(GetHashAlgorithm()), message);
			byte[] tmp = {0x30, 0x31, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05, 0x00, 0x04, 0x20 };
			// The buffer is the prefix followed by the 32-byte hash, for example 19 + 32 = 51
			// bytes.
			var message2 = new byte[tmp.Length + hash.Length];
			Buffer.BlockCopy(tmp, 0, message2, 0, tmp.Length);
			Buffer.BlockCopy(hash, 0, message2, tmp.Length, hash.Length);

			var hashString = Convert.ToBase64String(message2);

			var hashes = new List<string> { hashString };

			var signatureServiceApi = new SignatureServiceApi(SafeManager.BaseUrl);

			var signHashAuthorizationClientDataRequestDto = new SignHashAuthorizationClientDataRequestDto(Guid.NewGuid().ToString(), new List<string> { Guid.NewGuid().ToString() }, SafeManager.ClientName);

			var signHashAuthorizationRequestDto = new SignHashAuthorizationRequestDto(1, hashes, signHashAuthorizationClientDataRequestDto, _account.CredentialId);

			var signHashAuthorizationResponseDto = signatureServiceApi.SignHashAuthorization(authorization, basicAuthentication, signHashAuthorizationRequestDto);

			var sad = signHashAuthorizationResponseDto.Sad;

			var safeClientDataRequestBaseDto = new ClientDataRequestBaseDto(Guid.NewGuid().ToString(), SafeManager.ClientName);

			var safeSignHashRequestDto = new SignHashRequestDto(sad, hashes, "1.2.840.113549.1.1.11", safeClientDataRequestBaseDto, _account.CredentialId);

			var signHashResponseDto = signatureServiceApi.SignHash(authorization, basicAuthentication, safeSignHashRequestDto);

			var signature = Convert.FromBase64String(signHashResponseDto.Signatures[0]);

			return signature;
		}
	}

	
	internal class SafeSigner
	{
		private readonly SafeAccount _account;

		public SafeSigner(SafeAccount account)
		{
			_account = account;
		}

		/// <summary>
		/// The signed output is built in memory and written over the source file only after the
		/// reader is disposed, because the reader keeps the source file open until then.
		/// </summary>
		public void Sign(string pdfPath, ICollection<Org.BouncyCastle.X509.X509Certificate> chain, CryptoStandard subfilter, string reason, string location)
		{
			using var memoryStream = new System.IO.MemoryStream();

			using (var reader = new iTextSharp.text.pdf.PdfReader(pdfPath))
			{
				// The '\0' argument keeps the source PDF version.
				using var stamper = iTextSharp.text.pdf.PdfStamper.CreateSignature(reader, memoryStream, '\0');
				// Leaves memoryStream open when the stamper is disposed, so its bytes can still be
				// read below.
				stamper.Writer.CloseStream = false;

				var appearance = stamper.SignatureAppearance;

				appearance.Reason = reason;
				appearance.Location = location;

				IExternalSignature signature = new SafeServerSignature(_account);
				// The signature is detached, with no CRL, OCSP or timestamp client; 0 lets the
				// library estimate the size it reserves for the signature.
				MakeSignature.SignDetached(appearance, signature, chain, null, null, null, 0, subfilter);
			}

			System.IO.File.WriteAllBytes(pdfPath, memoryStream.ToArray());
		}
	}
}
