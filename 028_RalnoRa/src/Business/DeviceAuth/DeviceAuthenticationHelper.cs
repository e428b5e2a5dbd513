/*
 * Holds the terminal's process-wide pairing state and decides whether the device authentication
 * listener needs to stay up. Static fields keep the waiting flag and the current authorization
 * code, which the listener reads to check offline codes. ServerShouldBeRunning is true when any of
 * three things holds: unexpired free credentials exist, stored pairings need a resync, or the
 * waiting flag is set.
 */
using System;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Data.DeviceAuth;
using RalnoRa.Devices.Helpers;
using RalnoRa.Entities;
using RalnoRa.Services.TorveVo;
using RalnoRa.Util.Helpers;
using RalnoRa.Utils;
using System.Net.Sockets;
using Newtonsoft.Json;
using RalnoRa.Entities.DeviceAuth;
using System.Collections.Generic;
using RalnoRa.Framework;
using RalnoRa.Business.Enumeradores;
using RalnoRa.Main.Misc;

namespace RalnoRa.Business.DeviceAuth
{
    public static class DeviceAuthenticationHelper
    {
        private static bool isWaitingForDevice;

        private static String currentAuthCode;

        public static void CheckIfServerShouldStop()
        {
            // Stops through a fresh manager instance, which works because the manager's socket,
            // thread and run flag are static.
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
                bool hasCredentialsAvailable = GetFreeCredentialsForCurrentTerminal().Count() > 0;

                DeviceAuthenticationProvider authProvider = new DeviceAuthenticationProvider();

                return hasCredentialsAvailable || authProvider.DevicesNeedResync() || IsWaitingForDevice();
            }
        }

        public static List<TorveVoCredentials> GetFreeCredentialsForCurrentTerminal()
        {
            TorveVoCredentialsProvider credsProv = new TorveVoCredentialsProvider();
            List<TorveVoCredentials> creds = credsProv.GetFreeCredentialsForTerminal(IniFile.Terminal);

            List<TorveVoCredentials> availableCreds = new List<TorveVoCredentials>();

            foreach (TorveVoCredentials c in creds)
            {
                // Only credentials whose ExpirationDate is strictly greater than the current time,
                // as converted by ToUnix, are kept, and the list may be empty.
                if (c.ExpirationDate > DateTime.Now.ToUnix(DateTime.Now))
                {
                    availableCreds.Add(c);
                }
            }

            return availableCreds;
        }

        public static bool NeedsResync()
        {
            DeviceAuthenticationProvider authProvider = new DeviceAuthenticationProvider();
            return authProvider.DevicesNeedResync();
        }

        public static void SetWaitingForDevice(bool value)
        {
            // Clears the stored code on every call, so SetCurrentAuthCodeAs must come after this
            // one or the code is lost.
            currentAuthCode = null;
            isWaitingForDevice = value;
        }

        public static bool IsWaitingForDevice()
        {
            return isWaitingForDevice;
        }

        public static void SetCurrentAuthCodeAs(String authCode)
        {
            currentAuthCode = authCode;
        }

        public static String GetCurrentAuthCode()
        {
            return currentAuthCode;
        }

        public static string GenerateOfflineCodeFromAuth(String authCode)
        {
            String offlineCode = null;

            String authHash = Hash.GetHash(authCode, Hash.HashType.MD5UTF8);

            // Takes the hash characters at indices 3, 11, 17, 5 and 29, in that order, so the code
            // is five characters long and the hash must be at least 30 long.
            offlineCode = authHash.Substring(3, 1) + authHash.Substring(11, 1) + authHash.Substring(17, 1) + authHash.Substring(5, 1) + authHash.Substring(29, 1);

            return offlineCode;
        }

        public static bool MatchOfflineCode(String offlineCode)
        {
            // The match ignores case because both sides go through ToUpper, and the expected code
            // is regenerated from the authorization code stored at call time.
            return offlineCode.ToUpper() == GenerateOfflineCodeFromAuth(currentAuthCode).ToUpper();
        }
    }
}
