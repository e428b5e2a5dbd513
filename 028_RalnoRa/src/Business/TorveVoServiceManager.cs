/*
 * Wraps TorveVoMonoApi calls for credentials, mobile devices, POS identification, licences,
 * billing and usage logs. CreateNew chooses TorveVoServiceManagerDotnet on Windows, and most
 * members are virtual so that subclass can replace them. Most methods catch exceptions, log them
 * and return null or false; a few do not. GetBillingData and AddOrUpdateBillingData swallow
 * exceptions without logging. SayHello, GetDbLicenceInfo, DownloadAvailableLicense and AddLogEntry
 * let them reach the caller.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.License;

namespace RalnoRa.Business
{
	public class TorveVoServiceManager
	{
		/// <summary>
		/// One API client per manager, created in the constructor and used by every call.
		/// </summary>
		TorveVoMonoApi monoApi;

		public TorveVoServiceManager ()
		{
			monoApi = new TorveVoMonoApi ();
		}

		/// <summary>
		/// The account service client for this platform: the .NET one on Windows, this one elsewhere.
		/// </summary>
		public static TorveVoServiceManager CreateNew()
		{
			return Platform.IsWindows ? new TorveVoServiceManagerDotnet() : new TorveVoServiceManager();
		}

		/// <summary>
		/// An exception stops the loop at the failing credential; earlier ones stay added and the
		/// caller gets no result.
		/// </summary>
		public virtual void AddCredentials(List<TorveVoCredentials> credentialsList)
		{
			try 
			{
				foreach(TorveVoCredentials credentials in credentialsList)
				{
					monoApi.AddCredentials (credentials);
				}
			} 
			catch(Exception ex)
			{
				Log.Write (ex);
			}
		}

		/// <summary>
		/// True when the API returned the stored credentials, false when it returned null or threw.
		/// </summary>
		public virtual bool AddCredentials(TorveVoCredentials credentials)
		{
			try 
			{
				TorveVoCredentials newCredentials = monoApi.AddCredentials (credentials);
          
				return newCredentials != null ? true : false;
			} 
			catch(Exception ex)
			{
				Log.Write (ex);
				return false;
			}
		}

		public virtual List<TorveVoCredentials> MatchCredentials (TorveVoLogin login)
		{
			try 
			{
				return null;
			} 
			catch (Exception ex) 
			{
				Log.Write (ex);
				return null;
			}
		}

		/// <summary>
		/// The active credentials that match the login, or null.
		/// </summary>
		public virtual TorveVoCredentials MatchActiveCredentials(TorveVoLogin login)
		{
			try
			{
				return monoApi.MatchActiveCredentials(login);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return null;
			}
		}

		public virtual bool UpdateHostDevice(string credentialsId, TorveVoMobileId deviceConfig, bool skipServerProcessing)
		{
			try
			{
				// The API takes skipServerProcessing before deviceConfig, the reverse of this
				// method's parameters. Success means a non-null result.
				return monoApi.UpdateHostDevice(credentialsId, skipServerProcessing, deviceConfig) != null;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return false;
			}
		}

		/// <summary>Stores the mobile identification under its credential (CredentialsId).</summary>
		public virtual bool SaveMobileId(TorveVoMobileId mobileId)
		{
			// Always asks for server processing, passing false for skipServerProcessing.
			return UpdateHostDevice(mobileId.CredentialsId, mobileId, false);
		}

		public virtual TorveVoMobileId GetMobileIdentificationFromCredentials(string credentialsId)
		{
			try
			{
				return monoApi.GetMobileIdentificationFromCredentials(credentialsId);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return null;
			}
		}

		public virtual bool UpdateCredentials(TorveVoCredentials credentials)
		{
			try 
			{
				TorveVoCredentials updatedCredentials = monoApi.UpdateCredentials(credentials);

				return updatedCredentials != null ? true : false;
			} 
			catch (Exception ex)
			{
				Log.Write (ex);
				return false;
			}
		}

		public virtual bool AddOrUpdatePosIdentification(PosIdentification id)
		{
			try 
			{
				// The API is keyed by HardwareId and LicenceNumber; only the exception message is
				// logged.
				PosIdentification identification = monoApi.AddOrUpdatePosId (id.HardwareId, id.LicenceNumber, id);

				return identification != null ? true : false;
			} 
			catch (Exception ex) 
			{
				Log.Write (ex.Message);
				return false;
			}
		}

		public virtual bool UpdateCustomerActivityLog (CustomerActivityLog activityLog)
		{
			try 
			{
				// Keyed by the log's LicenseNumber; only the exception message is logged.
				CustomerActivityLog updatedLog = monoApi.AddOrUpdateCustomerActivityLog (activityLog.LicenseNumber, activityLog);

				return updatedLog != null ? true : false;
			} 
			catch (Exception ex) 
			{
				Log.Write (ex.Message);
				return false;
			}
		}

		public virtual bool RemoveCredentials(string credentialsId)
		{
			try 
			{
				return monoApi.RemoveCredentials (credentialsId);
			} 
			catch (Exception ex)
			{
				Log.Write (ex);
				return false;
			}
		}

		public virtual TorveVoCredentials GetCredentialsWithUserAndAppType(string username, int apptype)
		{
			try
			{
				return monoApi.FindByUsernameAndAppId (username, apptype);
			}
			catch (Exception ex)
			{
				Log.Write (ex);

				return null;
			}
		}

		/// <summary>
		/// Throws when the API returns null and lets API exceptions propagate; it only writes to
		/// the console on success.
		/// </summary>
		public virtual void SayHello()
		{
			TorveVoCredentials result = monoApi.SayHello ();

			if (result != null)
				Console.WriteLine ("Connected successfully and returned random credentials with id " + result.CredentialId);
			else
				throw new Exception ("Unable to connect");
		}

		/// <summary>
		/// Any exception yields null, and nothing is logged.
		/// </summary>
		public virtual BillingData GetBillingData(string licNumber)
		{
			try
			{
				return monoApi.GetBillingData (licNumber);
			} 
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Any exception yields false, and nothing is logged.
		/// </summary>
		public virtual bool AddOrUpdateBillingData(BillingData billing)
		{
			try
			{
				BillingData updatedBilling = monoApi.AddOrUpdateBillingData (billing);

				return updatedBilling != null ? true : false;
			} 
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Not virtual and has no exception handling, so API failures reach the caller.
		/// </summary>
		public ApplicationInfo GetDbLicenceInfo (string number)
		{
			return monoApi.GetLicence (number);
		}

		/// <summary>
		/// The restrictions the licence service holds for the licence, or null when it did not answer.
		/// </summary>
		public virtual List<Blacklist> GetLicenseBlacklist(string number)
		{
			try
			{
				return monoApi.GetLicenseBlacklist(number);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return null;
			}
		}

		public virtual LicenseObject DownloadAvailableLicense(string number, Guid versionKey, int revision)
		{
			// The version key is passed as the default hyphenated GUID string.
			return monoApi.DownloadAvailableLicense (number, versionKey.ToString (), revision);
		}
		public virtual UtilizationLog AddLogEntry (string licenseId, string moduleId, DateTime dateTime)
		{
			UtilizationLog log = new UtilizationLog ();
			log.LicenseId = licenseId;
			log.ModuleId = moduleId; 
			// UsedOn holds the value the ToUnix extension produces for dateTime; exceptions from
			// the API call propagate.
			log.UsedOn = default(DateTime).ToUnix (dateTime);
			return monoApi.AddLogEntry (log);
		}

		/// <summary>
		/// The software house signature (signAC) for activating a SAT of the taxpayer (CNPJ) under
		/// this licence, or null when the account service did not give one.
		/// </summary>
		public virtual RalnoRa.Entities.Brazil.SAT.SatAcSignature CreateAcSignature(string licenceNumber, string cnpj, string satSerialNumber)
		{
			try
			{
				return monoApi.CreateAcSignature(licenceNumber, cnpj, satSerialNumber);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return null;
			}
		}
	}


}
