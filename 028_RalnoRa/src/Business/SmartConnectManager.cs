/*
 * Lets mobile devices authenticate with this terminal, either offline through a generated code or
 * through account credentials, and asks other terminals to start the same listener.
 * ListenForOfflineDevice and ListenForDevicesWithCredentials record state in
 * DeviceAuthenticationHelper and create a DeviceAuthenticationManager only when none is already
 * listening. RequestUdpInitialization either listens locally or sends a LaunchSmartConnectMessage
 * to the server whose TerminalId matches. When the manager reports a valid authentication, the
 * handler stores the device, raises the static events and lets the helper decide whether the
 * listener should stop. SetSmartReconnect compares the current local IPv4 address with the stored
 * one and flags this terminal's devices for resync when it changed.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities.DeviceAuth;
using System.Security;
using RalnoRa.Utils;
using RalnoRa.Entities;
using System.Net;
using System.Net.Sockets;
using RalnoRa.Data;
using RalnoRa.Data.DeviceAuth;
using Newtonsoft.Json;
using RalnoRa.Business.DeviceAuth;

namespace RalnoRa.Business
{
	public class SmartConnectManager
	{
		/// <summary>
		/// Replaced with a fresh client from SyncServiceFactory on every RequestUdpInitialization
		/// call.
		/// </summary>
		ISyncClient _client;
		/// <summary>
		/// Holds the manager created by the last start of a listener; it is replaced only when the
		/// static check finds no listener running.
		/// </summary>
		DeviceAuthenticationManager deviceAuthManager;
		public delegate void  DeviceAuthenticatedHandler();

		public delegate void OfflineDeviceAuthenticatedHandler();

		/// <summary>
		/// Static, so handlers attached anywhere hear authentications accepted by any instance;
		/// raised for every valid authentication, offline or not.
		/// </summary>
		public static event DeviceAuthenticatedHandler DeviceAuthenticated;

		/// <summary>
		/// Raised after DeviceAuthenticated, and only when the manager flagged that authentication
		/// as offline.
		/// </summary>
		public static event OfflineDeviceAuthenticatedHandler OfflineDeviceAuthenticated;

		public SmartConnectManager ()
		{
		}

		/// <summary>
		/// Each call sets a new GUID as the current auth code, so a code shown earlier stops
		/// matching; the caller gets the readable form of it. An already running listener is reused
		/// rather than restarted.
		/// </summary>
		public string ListenForOfflineDevice()
		{
			DeviceAuthenticationHelper.SetWaitingForDevice (true);

			string rand = Guid.NewGuid ().ToString ();
			DeviceAuthenticationHelper.SetCurrentAuthCodeAs (rand);
			NetworkDebugLog.WriteLine (NetworkDebugLog.EntryType.StartedListeningForOfflineDevicesWithAuthCode, rand);
			string readableAuth = DeviceAuthenticationHelper.GenerateOfflineCodeFromAuth (rand);

			// Only a newly created manager gets the handler attached; unlike
			// ListenForDevicesWithCredentials, this path neither calls SetSmartReconnect nor
			// handles reconnect requests.
			if (!DeviceAuthenticationManager.IsSmartConnectListeningForConnections ()) {
				deviceAuthManager = new DeviceAuthenticationManager ();
				deviceAuthManager.ListenForAuthenticationRequests ();
				deviceAuthManager.ValidAuthenticationReceived += DeviceAuthManager_ValidAuthenticationReceived;
			}
            
			return readableAuth;
		}

		public void StopListeningForOfflineDevice()
		{
			DeviceAuthenticationHelper.SetWaitingForDevice (false);
			string rand = DeviceAuthenticationHelper.GetCurrentAuthCode ();
			NetworkDebugLog.WriteLine (NetworkDebugLog.EntryType.StartedListeningForOfflineDevicesWithAuthCode, rand);
			// The waiting flag and the code are cleared before the stop check, so the helper sees
			// that no offline device is pending.
			DeviceAuthenticationHelper.SetCurrentAuthCodeAs (null);
			DeviceAuthenticationHelper.CheckIfServerShouldStop ();
		}

		/// <summary>
		/// For each credential of this terminal the local listener is started; repeated local
		/// credentials do nothing more once it runs. Other credentials go to the first available
		/// server with the same TerminalId, and a credential with no such server is skipped without
		/// notice. One message instance serves all sends.
		/// </summary>
		public void RequestUdpInitialization(List<TorveVoCredentials> credentials)
		{
			_client = SyncServiceFactory.MakeClient ();

			LaunchSmartConnectMessage message = new LaunchSmartConnectMessage ();

			foreach (TorveVoCredentials credential in credentials)
			{
				if (credential.Terminal == IniFile.Terminal)
				{
					ListenForDevicesWithCredentials ();
				}
				else
				{
					foreach (ServerIdentifier ServerID in NetworkSyncUtils.Connection.AvailableServers)
					{
						if (credential.Terminal == ServerID.TerminalId)
						{
							_client.SendIndividualMessage (ServerID, message.MakeDeliverable ());
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Single-credential form of the list overload, with debug log entries for the local and
		/// remote cases.
		/// </summary>
		public void RequestUdpInitialization(TorveVoCredentials credentials)
		{
			_client = SyncServiceFactory.MakeClient ();

			LaunchSmartConnectMessage message = new LaunchSmartConnectMessage ();

			if (credentials.Terminal == IniFile.Terminal)
			{
				NetworkDebugLog.WriteLine (NetworkDebugLog.EntryType.StartingSmartConnectUDPServiceForCurrentTerminal, Convert.ToString(IniFile.Terminal));
				ListenForDevicesWithCredentials ();
			}
			else
			{
				foreach (ServerIdentifier ServerID in NetworkSyncUtils.Connection.AvailableServers)
				{
					if (credentials.Terminal == ServerID.TerminalId)
					{
						NetworkDebugLog.WriteLine (NetworkDebugLog.EntryType.StartingSmartConnectUDPServiceForOtherTerminal, JsonConvert.SerializeObject(ServerID));
						_client.SendIndividualMessage (ServerID, message.MakeDeliverable ());
						break;
					}
				}
			}
		}

		/// <summary>
		/// Sets Authorization on the object passed in and returns that same object.
		/// </summary>
		public TorveVoCredentials FillAuthorizationCode(TorveVoCredentials credentials)
		{
			credentials.Authorization = GenerateHashForCredential (credentials);
			return credentials;
		}

		/// <summary>
		/// Builds a chain of MD5 hashes where each step hashes the previous result plus one more
		/// field: username, then password, then terminal as a decimal string (terminal 3 adds "3"),
		/// then CredentialId. Changing any input or the order changes the final code.
		/// </summary>
		string GenerateHashForCredential(TorveVoCredentials credentials)
		{
			string username = credentials.Username;
			string password = credentials.Password;
			string terminal = credentials.Terminal.ToString ();
			string credentialsId = credentials.CredentialId;

			string hashUsername = Hash.GetHash (username, Hash.HashType.MD5, null);
			string hashUsername_Password = Hash.GetHash (hashUsername + password, Hash.HashType.MD5, null);
			string hashPassword_Terminal = Hash.GetHash (hashUsername_Password + terminal, Hash.HashType.MD5, null);
			string hashHashTerminal_CredentialsId = Hash.GetHash (hashPassword_Terminal + credentialsId, Hash.HashType.MD5, null);

			return hashHashTerminal_CredentialsId;
		}

		public void ListenForDevicesWithCredentials()
		{
			if (!DeviceAuthenticationManager.IsSmartConnectListeningForConnections ()) {
				// Runs before the listener starts, so devices are flagged for resync before any of
				// them can connect after an address change.
				SetSmartReconnect ();
				deviceAuthManager = new DeviceAuthenticationManager ();
				deviceAuthManager.ListenForAuthenticationRequests ();
				deviceAuthManager.ValidAuthenticationReceived += DeviceAuthManager_ValidAuthenticationReceived;
				deviceAuthManager.SmartReconnectRequestReceived += DeviceAuthManager_SmartReconnectRequestReceived;
			}
		}

		/// <summary>
		/// A reconnect request only triggers the helper's stop check.
		/// </summary>
		void DeviceAuthManager_SmartReconnectRequestReceived (DeviceAuthenticationManager dam, DeviceAuthentication auth)
		{
			DeviceAuthenticationHelper.CheckIfServerShouldStop ();
		}

		/// <summary>
		/// Logs selected fields of the authentication, leaving out Token. The device is saved with
		/// isNew true, which appends it to the stored list.
		/// </summary>
		public void DeviceAuthManager_ValidAuthenticationReceived (DeviceAuthenticationManager dam, DeviceAuthentication auth)
		{
			NetworkDebugLog.WriteLine (NetworkDebugLog.EntryType.ReceivedValidDeviceAuthentication,
				JsonConvert.SerializeObject(new { auth.DeviceId, auth.ApplicationId, auth.Alias, auth.Terminal, auth.CredentialId, auth.NeedsResync }));
			DeviceAuthenticationProvider authProvider = new DeviceAuthenticationProvider ();
			authProvider.Save (auth, true);
			if (DeviceAuthenticated != null) {
				DeviceAuthenticated ();
			}
			if (dam.AuthenticatedOffline) {
				if (OfflineDeviceAuthenticated != null) {
					OfflineDeviceAuthenticated ();
				}
				// Cleared so the next authentication from this manager is not also reported as
				// offline.
				dam.AuthenticatedOffline = false;
			}
			DeviceAuthenticationHelper.CheckIfServerShouldStop ();
		}

		public bool SetSmartReconnect()
		{
			string realIp = NetworkSyncUtils.GetRealLocalIPV4 (true);
			TerminalNetworkInfo info = new TerminalNetworkInfo ();
			ConfigProvider configProvider = new ConfigProvider ();
			try
			{
				if (configProvider.Get(info))
				{
					if (info.LastUsedIP != realIp)
					{
						DeviceAuthenticationProvider provider = new DeviceAuthenticationProvider ();
						bool result = provider.SetNeedsResync ();
						info.LastUsedIP = realIp;
						configProvider.Save (info);
						return result;
					}
				}
				else
				{
					//first run. Set the ip as the first used.
					info.LastUsedIP = realIp;
					configProvider.Save (info);
				}
			}
			catch (Exception ex)
			{
				Log.Write (ex);
			}
			return false;
		}
	}
}
