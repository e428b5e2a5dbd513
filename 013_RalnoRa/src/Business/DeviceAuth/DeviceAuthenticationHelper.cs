/*
 * Holds the shared state of the device pairing flow and decides whether the UDP authentication
 * listener still has a reason to run. ServerShouldBeRunning is true when any of three things
 * holds: this terminal has unexpired free credentials, some stored device is flagged for resync,
 * or the waiting-for-device flag is set. The waiting flag and the current authorization code are
 * static, so every caller in the process sees the same values. SetWaitingForDevice clears the
 * code, which means SetCurrentAuthCodeAs must be called after it. The offline code is five
 * characters taken from a hash of that stored code.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Data.DeviceAuth;
using RalnoRa.Entities;

namespace RalnoRa.Business.DeviceAuth
{
    public static class DeviceAuthenticationHelper
    {
        /// <summary>
        /// Process-wide flag with no locking; it is written by the UI flow and by the listener
        /// thread after an offline pairing.
        /// </summary>
        private static bool isWaitingForDevice = false;
        private static string currentAuthCode = null;


        public static void CheckIfServerShouldStop()
        {
            if (!ServerShouldBeRunning)
            {
                DeviceAuthenticationManager dam = new DeviceAuthenticationManager();
                dam.StopListeningForAuthenticationRequests();
            }
        }

        public static bool ServerShouldBeRunning
        {
            get
            {
                // The checks run left to right and stop at the first true one, so the resync query
                // and the flag are read only when there are no usable free credentials.
                return GetFreeCredentialsForCurrentTerminal().Count > 0 || NeedsResync() || IsWaitingForDevice();
            }
        }

        public static List<TorveVoCredentials> GetFreeCredentialsForCurrentTerminal()
        {
            Data.TorveVoCredentialsProvider credentialsProvider = new Data.TorveVoCredentialsProvider(Data.DbContexts.NetworkSync);
            List<TorveVoCredentials> credentials = credentialsProvider.GetFreeCredentialsForTerminal(Utils.IniFile.Terminal);
            List<TorveVoCredentials> finalCredentials = new List<TorveVoCredentials>();
            foreach(TorveVoCredentials credential in credentials)
            {
                // Keeps a credential only when its ExpirationDate is strictly later than the
                // current time as converted by ToUnix.
                if(credential.ExpirationDate > Utils.Extensions.ToUnix(DateTime.Now, DateTime.Now))
                {
                    finalCredentials.Add(credential);
                }
            }
            return finalCredentials;
        }

        public static bool NeedsResync()
        {
            DeviceAuthenticationProvider provider = new DeviceAuthenticationProvider(Data.DbContexts.NetworkSync);
            return provider.DevicesNeedResync();
        }

        public static void SetWaitingForDevice(bool value)
        {
            // Any change to the waiting state drops the stored code, so a code set earlier has to
            // be set again.
            currentAuthCode = null;
            isWaitingForDevice = value;
        }

        public static bool IsWaitingForDevice()
        {
            return isWaitingForDevice;
        }

        public static void SetCurrentAuthCodeAs(string authCode)
        {
            currentAuthCode = authCode;
        }

        public static string GetCurrentAuthCode()
        {
            return currentAuthCode;
        }

        public static string GenerateOfflineCodeFromAuth(string authCode)
        {
            string hash = Utils.Hash.GetHash(authCode, Utils.Hash.HashType.MD5UTF8);
            // Takes the characters at positions 3, 11, 17, 5 and 29 in that order, so the hash
            // string must be at least 30 characters long.
            return hash.Substring(3, 1) + hash.Substring(11, 1) + hash.Substring(17, 1) + hash.Substring(5, 1) + hash.Substring(29, 1);
        }

        public static bool MatchOfflineCode(string offlineCode)
        {
            // Both sides are upper-cased, so the device may send the code in any letter case.
            return offlineCode.ToUpper() == GenerateOfflineCodeFromAuth(currentAuthCode).ToUpper();
        }
    }
}
