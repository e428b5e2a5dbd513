using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.License;

namespace RalnoRa.Business
{
	public class TorveVoServiceManager
	{
		TorveVoMonoApi monoApi;

		public TorveVoServiceManager ()
		{
			monoApi = new TorveVoMonoApi ();
		}

		public void AddCredentials(List<TorveVoCredentials> credentialsList)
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

		public bool AddCredentials(TorveVoCredentials credentials)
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

		public List<TorveVoCredentials> MatchCredentials (TorveVoLogin login)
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

		public bool UpdateCredentials(TorveVoCredentials credentials)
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

		public bool AddOrUpdatePosIdentification(PosIdentification id)
		{
			try 
			{
				PosIdentification identification = monoApi.AddOrUpdatePosId (id.HardwareId, id.LicenceNumber, id);

				return identification != null ? true : false;
			} 
			catch (Exception ex) 
			{
				Log.Write (ex.Message);
				return false;
			}
		}

		public bool UpdateCustomerActivityLog (CustomerActivityLog activityLog)
		{
			try 
			{
				CustomerActivityLog updatedLog = monoApi.AddOrUpdateCustomerActivityLog (activityLog.LicenseNumber, activityLog);

				return updatedLog != null ? true : false;
			} 
			catch (Exception ex) 
			{
				Log.Write (ex.Message);
				return false;
			}
		}

		public bool RemoveCredentials(string credentialsId)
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

		public TorveVoCredentials GetCredentialsWithUserAndAppType(string username, int apptype)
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

		public void SayHello()
		{
			TorveVoCredentials result = monoApi.SayHello ();

			if (result != null)
				Console.WriteLine ("Connected successfully and returned random credentials with id " + result.CredentialId);
			else
				throw new Exception ("Unable to connect");
		}

		public BillingData GetBillingData(string licNumber)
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

		public bool AddOrUpdateBillingData(BillingData billing)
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

		public ApplicationInfo GetDbLicenceInfo (string number)
		{
			return monoApi.GetLicence (number);
		}

		public LicenseObject DownloadAvailableLicense(string number, Guid versionKey, int revision)
		{
			return monoApi.DownloadAvailableLicense (number, versionKey.ToString (), revision);
		}
		public UtilizationLog AddLogEntry (string licenseId, string moduleId, DateTime dateTime)
		{
			UtilizationLog log = new UtilizationLog ();
			log.LicenseId = licenseId;
			log.ModuleId = moduleId; 
			log.UsedOn = default(DateTime).ToUnix (dateTime);
			return monoApi.AddLogEntry (log);
		}
	}


}
