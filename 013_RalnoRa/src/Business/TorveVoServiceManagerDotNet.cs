/*
 * Implements TorveVoServiceManager over a REST proxy. The constructor picks a client id from
 * SolroMex.DefaultXDProg, builds an OAuth2 configuration from the account fields, and asks a
 * RestAdapter for an XDSvcApi proxy that every method then calls. Each method sends one request
 * and reduces the RestResponse to a bool, the Data object or null. Most methods catch every
 * exception, log it and return false or null, but SayHello, DownloadAvailableLicense and
 * AddLogEntry let exceptions through, and the two billing methods return without logging. Some
 * methods judge success by a non-null Data, others by an OK status.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using Retrofit.Net;
using Retrofit.Net.OAuth;
using RalnoRa.Business.TorveVoServiceInterface;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class TorveVoServiceManagerDotnet : TorveVoServiceManager
    {
        /// <summary>
        /// Created once in the constructor, and every call shares it with its OAuth2 configuration.
        /// The constructor sets clientId from SolroMex.DefaultXDProg before building that
        /// configuration, so changing the field later does not affect the proxy.
        /// </summary>
        private XDSvcApi     torveVoService;             

        /// <summary>
        /// Base address handed to the RestAdapter. The login resource below is passed separately to
        /// the OAuth2 configuration.
        /// </summary>
        private string torveVoBaseURL = "https://accountservice.example";              
        private string torveVoLoginResource = "/oauth/token";

        //this, in combination with username and password, determines who gets returned the information
        private string clientId = "";
        /// <summary>
        /// clientSecret, username and password, like clientId, are read only in the constructor to
        /// build the OAuth2 configuration, so changing them on a live object has no effect.
        /// </summary>
        private string clientSecret = "";
        private string username = "service.user@accountservice.example";
        private string password = "PASSWORD_PLACEHOLDER";

        // Constructor
        public TorveVoServiceManagerDotnet()
        {
            // Define the URI template where the RestAdapter will operate

            if (SolroMex.DefaultXDProg == XDProg.XDGestaoComercial)
                clientId = "CLIENT_ID_PLACEHOLDER_COMMERCIAL";
            else
                this.clientId = "CLIENT_ID_PLACEHOLDER_POS";

            // Create a configuration for the RestAdapter using proper username/pass
            OAuth2Configuration config = new OAuth2Configuration(username, password, torveVoLoginResource, clientId, clientSecret);

            // Create a RestAdapter passing the URI template and OAuth2 configuration
            RestAdapter restAdapter = new RestAdapter(torveVoBaseURL);

            // Create an XD service proxy from the RestAdapter passing the OAuth2 configuration for calls
            this.torveVoService = restAdapter.Create<XDSvcApi>(config);                       
        }

        /// <summary>
        /// Sends the credentials one by one and ignores each response. An exception stops the loop,
        /// so entries after the failing one are not sent, and the caller learns of this only
        /// through the log. A null list also ends in the catch.
        /// </summary>
        public override void AddCredentials(List<TorveVoCredentials> credentialsList)
        {
            try
            {
                foreach (TorveVoCredentials credentials in credentialsList)
                {                    
                    this.torveVoService.AddCredentials(credentials);
                }
            }
            catch (Exception e)
            {
                Log.Write(e);                
            }
        }

        /// <summary>
        /// Reports success whenever the service returns a body, without checking the status code.
        /// Exceptions are logged and give false.
        /// </summary>
        public override bool AddCredentials(TorveVoCredentials credentials)
        {
            try
            {
                RestResponse<TorveVoCredentials> resCredentialsCreated = this.torveVoService.AddCredentials(credentials);
                if (resCredentialsCreated.Data != null)
                    return true;
                return false;                    
            }
            catch (Exception e)
            {
                Log.Write(e);                
            }
            return false;
        }

        
        /// <summary>
        /// Returns null for a non-OK status, a missing body or an exception. Otherwise it returns a
        /// new list holding only credentials with a non-empty CredentialId, which is an empty list
        /// if none qualify.
        /// </summary>
        public override List<TorveVoCredentials> MatchCredentials(TorveVoLogin login)
        {
            try
            {
                RestResponse<List<TorveVoCredentials>> resTorveVoCredentials = this.torveVoService.MatchCredentials(login);
                if (resTorveVoCredentials.StatusCode != HttpStatusCode.OK)                
                    return null;

                if (resTorveVoCredentials.Data != null)                                    
                {
                    List<TorveVoCredentials> torveVoCredentialsList = new List<TorveVoCredentials>();

                    foreach (TorveVoCredentials credentials in resTorveVoCredentials.Data)
                    {
                        if (!string.IsNullOrEmpty(credentials.CredentialId))
                            torveVoCredentialsList.Add(credentials);
                    }                   

                    return torveVoCredentialsList;
                }
                return null;
            }
            catch (Exception e)
            {
                Log.Write(e);                
                return null;
            }
        }                

        /// <summary>
        /// Unlike MatchCredentials, no filtering is applied here. A non-OK status, a null body or
        /// an exception all give null.
        /// </summary>
        public override TorveVoCredentials MatchActiveCredentials(TorveVoLogin login)
        {
            try
            {
                RestResponse<TorveVoCredentials> resTorveVoCredentials = this.torveVoService.MatchActiveCredentials(login);
                if (resTorveVoCredentials.StatusCode != HttpStatusCode.OK)
                    return null;

                if (resTorveVoCredentials.Data != null)
                    return resTorveVoCredentials.Data;
                return null;

            }
            catch (Exception e)
            {
                Log.Write(e);                
                return null;
            }
        }         

        /// <summary>
        /// Success means a non-null body, as in the add methods; the status code is not checked.
        /// </summary>
        public override bool UpdateCredentials(TorveVoCredentials credentials)
        {
            try
            {
                RestResponse<TorveVoCredentials> resTorveVoCredentials = this.torveVoService.UpdateCredentials(credentials);
                if (resTorveVoCredentials.Data != null)
                    return true;
                return false;                
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
        }             

        /// <summary>
        /// Sends both HardwareId and LicenceNumber of id alongside the whole object. Only the
        /// exception message is logged here, not the full exception.
        /// </summary>
        public override bool AddOrUpdatePosIdentification(PosIdentification id)
        {
            try
            {
                RestResponse<PosIdentification> PosIdentifiton = this.torveVoService.AddOrUpdatePosId(id.HardwareId, id.LicenceNumber, id);
                if (PosIdentifiton.Data != null)
                    return true;
                return false;
            }
            catch (Exception e)
            {
                Log.Write(e.Message);
                return false;
            }
        }
        
        /// <summary>
        /// Keyed by the log's LicenseNumber. As in the method above, only the exception message is
        /// logged.
        /// </summary>
        public override bool UpdateCustomerActivityLog(CustomerActivityLog activityLog)
        {
            try
            {
                RestResponse<CustomerActivityLog> Response = this.torveVoService.AddOrUpdateCustomerActivityLog(activityLog.LicenseNumber, activityLog);
                if (Response.Data != null)
                    return true;
                return false;
            }
            catch (Exception e)
            {
                Log.Write(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Removal is judged only by an OK status, since the response body is typed as Object and
        /// never read.
        /// </summary>
        public override bool RemoveCredentials(string credentialsId)
        {
            try
            {
                RestResponse<Object> resCredentialsRemoved = this.torveVoService.RemoveCredentials(credentialsId);
                if (resCredentialsRemoved.StatusCode != HttpStatusCode.OK)
                    return false;                                    
                return true;                
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
        }

        /// <summary>
        /// The username parameter hides the field of the same name, so the lookup uses the caller's
        /// value, not the service account.
        /// </summary>
        public override TorveVoCredentials GetCredentialsWithUserAndAppType(string username, int apptype)
        {
            try
            {
                RestResponse<TorveVoCredentials> credentials = this.torveVoService.FindByUsernameAndAppId(username, apptype);
                if (credentials.StatusCode == HttpStatusCode.OK)
                    return credentials.Data;                
                return null;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }         

        /// <summary>
        /// Checks connectivity: it prints the returned credential id on success and throws when the
        /// body is null. Exceptions from the call itself are not caught.
        /// </summary>
        public override void SayHello()
        {
            RestResponse<TorveVoCredentials> Resp = this.torveVoService.SayHello();
            TorveVoCredentials credentials = Resp.Data;
            if (credentials != null)            
            {
                Console.WriteLine("Connected successfully and returned random credentials with id " + credentials.CredentialId);                
            }
            else
                throw new Exception("Unable to connect");              
        }

        /// <summary>
        /// A non-OK status and any exception both give null, and the exception is neither logged
        /// nor rethrown.
        /// </summary>
        public override BillingData GetBillingData(string licNumber)
        {
            try
            {
                RestResponse<BillingData> DataResponse = this.torveVoService.GetBillingData(licNumber);
                if (DataResponse.StatusCode != HttpStatusCode.OK)
                    return null;
                return DataResponse.Data;
            }
            catch (Exception)
            {                
                return null;
            }
        }

        /// <summary>
        /// Success is a non-null body. Exceptions are swallowed without logging, so a false result
        /// here leaves no logged cause.
        /// </summary>
        public override bool AddOrUpdateBillingData(BillingData billing)
        {
            try
            {
                RestResponse<BillingData> DataResponse = this.torveVoService.AddOrUpdateBillingData(billing);
                if (DataResponse.Data != null)
                    return true;
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The proxy call takes skipServerProcessing before deviceConfig, the reverse of this
        /// method's parameter order.
        /// </summary>
        public override bool UpdateHostDevice(string credentialsId, TorveVoMobileId deviceConfig, bool skipServerProcessing)
        {
            try
            {
                RestResponse<TorveVoMobileId> resTorveVoDevice = this.torveVoService.UpdateHostDevice(credentialsId, skipServerProcessing, deviceConfig);
                if (resTorveVoDevice.Data != null)
                    return true;
                return false;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
        }

        /// <summary>
        /// A non-OK status gives null even when a body arrived.
        /// </summary>
        public override TorveVoMobileId GetMobileIdentificationFromCredentials(string credentialsId)
        {
            try
            {
                RestResponse<TorveVoMobileId> resTorveVoDevice = this.torveVoService.GetMobileIdentificationFromCredentials(credentialsId);
                if (resTorveVoDevice.StatusCode != HttpStatusCode.OK)
                    return null;
                return resTorveVoDevice.Data;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }
        /// <summary>
        /// The version key is sent in its string form. With no try block, errors thrown by the
        /// proxy reach the caller, while a non-OK status gives null.
        /// </summary>
        public override LicenseObject DownloadAvailableLicense(string number, Guid versionKey, int revision)
        {
            RestResponse<LicenseObject> responseLicense = torveVoService.DownloadAvailableLicense(number, versionKey.ToString(), revision);

            if (responseLicense.StatusCode != HttpStatusCode.OK)
                return null;

            return responseLicense.Data;

        }

        /// <summary>
        /// Builds the log entry from the three arguments and returns the entry the service sends
        /// back, or null for a non-OK status. Exceptions are not caught.
        /// </summary>
        public override UtilizationLog AddLogEntry(string licenseId, string moduleId, DateTime dateTime)        
        {
            UtilizationLog utilizationLog = new UtilizationLog();
            utilizationLog.LicenseId = licenseId;
            utilizationLog.ModuleId = moduleId;
            // UsedOn comes from the ToUnix extension, called on a default DateTime with dateTime
            // as its argument.
            utilizationLog.UsedOn = default(DateTime).ToUnix(dateTime);

            RestResponse<UtilizationLog> responseLog = this.torveVoService.AddLogEntry(utilizationLog);
            
            if (responseLog.StatusCode != HttpStatusCode.OK)
                return null;
            
            return responseLog.Data;    
        }        
    }        
}
