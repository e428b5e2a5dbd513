/*
 * Appends readable network diagnostics to network.log under Constant.PathLog, and does nothing
 * while IniFile.NetworkDebug is false. Callers pass an EntryType and one detail string. WriteLine
 * maps the type to a fixed message template, puts the detail into the template's {0} slot and
 * starts the line with a local timestamp. A static lock makes concurrent writers in this process
 * append one entry at a time, so entries do not interleave.
 */
using System;
using System.IO;

namespace RalnoRa.Utils
{
    public static class NetworkDebugLog
    {
        /// <summary>
        /// Each member selects one template in WriteLine. Members take implicit values from
        /// declaration order, but WriteLine matches them by name, so reordering or inserting
        /// members changes no log text here.
        /// </summary>
        public enum EntryType
        {
            // SERVER LIST:
            LogAddedServerToList,
            /// <summary>
            /// Its template expects the server being removed as the detail string.
            /// </summary>
            LogRemovedServerFromList,



            // Find server identifier IP
            UsingIpFromConfig,
            /// <summary>
            /// Like the other FailedTo members with an "Exception:" template, it expects the
            /// exception text as the detail.
            /// </summary>
            FailedToResolveDns,
            UsingIpFromNetworkSearch,
            FailedToFindIpUsingNetworkSearch,
            UsingIpFromNetworkInterfacesList,
            FailedToFindIpUsingNetworkInterface,
            /// <summary>
            /// Its detail is the IP address whose mask could not be found, not an exception.
            /// </summary>
            FailedToFindSubnetMask,
            CalculatedSubnetMaskFromAddress,
            CalculatedBroadcastIPFromSubnet,
            CreatedSelfIdentifierForMessageUse,
            MobileServerIdentifierFoundInDeviceConfigList,
            ValidatedNewServerIdentifier,
            /// <summary>
            /// Pairs with ValidatedNewServerIdentifier; both log the received identifier, and only
            /// the wording differs.
            /// </summary>
            FailedToValidateNewServerIdentifier,



            // Network port manager logs
            NewTerminalCloneFound,
            /// <summary>
            /// The four port members take the port number, already converted to a string, as the
            /// detail.
            /// </summary>
            SelectedTCPPortIsAvailable,
            SelectedTCPPortIsNotAvailable,
            SelectedUDPPortIsAvailable,
            SelectedUDPPortIsNotAvailable,
            StartedListeningForOfflineDevicesWithAuthCode,
            StoppedListeningForOfflineDevicesWithAuthCode,
            StartingSmartConnectUDPServiceForCurrentTerminal,
            StartingSmartConnectUDPServiceForOtherTerminal,
            /// <summary>
            /// The detail fills "running is {0}", so callers pass the service's running state as
            /// text.
            /// </summary>
            SmartConnectServiceStatusAfterDeviceReceived,
            ReceivedValidDeviceAuthentication,
            ReceivedSmartReconnectObject,
            ReceivedOnlineDeviceAuthenticationRequest,
            ReceivedOfflineDeviceAuthenticationRequest,
            ReceivedOldResyncInfo,


            // Broadcast service logs
            ReceivedDataThroughBroadcastService,
            /// <summary>
            /// Its detail is the exception the broadcast service threw.
            /// </summary>
            BroadcastServiceThrownException,

            // TCP service logs
            DirectMessageReceived,
            TCPServiceThrownException,
            /// <summary>
            /// Its template says the service will restart, with the detail appended after the
            /// colon.
            /// </summary>
            TCPServiceIsShuttingDown,



            // Client side logs
            UDPClientMessageBroadcast,
            /// <summary>
            /// The detail is the outgoing message data, which starts on its own line in the log.
            /// </summary>
            TCPClientSendingMessage,



            // Orders server logs
            OrdersMessageReceived,
            /// <summary>
            /// Pairs with OrdersMessageReceived, giving the outgoing side of the orders exchange.
            /// </summary>
            OrdersResponseSent
        }

        /// <summary>
        /// Static, so every caller shares one lock; it guards only the file append, not the choice
        /// of template.
        /// </summary>
        private static readonly object logLock = new object();
        public static void WriteLine(EntryType type, string logText)
        {
            // Read on each call; when false, no template is chosen, nothing is formatted and the
            // file is not touched.
            if( IniFile.NetworkDebug )
            {
                // Stays empty for a type that has no case below, so such an entry holds only the
                // timestamp and the separator.
                string textToLog = "";

                // Only picks the template text; the detail string is not inserted until the format
                // call below.
                switch (type)
                {
                    case EntryType.LogAddedServerToList:
                        textToLog = "Adding server {0} to server list";
                        break;
                    case EntryType.LogRemovedServerFromList:
                        textToLog = "Removing server {0} from server list";
                        break;
                    case EntryType.UsingIpFromConfig:
                        textToLog = "Using IP {0} from config to communicate. Is the user using advanced network configuration?";
                        break;
                    case EntryType.FailedToResolveDns:
                        textToLog = "Failed to resolve dns when trying to find network IP from a database configuration. Exception: {0}";
                        break;
                    case EntryType.UsingIpFromNetworkSearch:
                        textToLog = "Using IP {0}, located using automated network search. Excellent!";
                        break;
                    case EntryType.FailedToFindIpUsingNetworkSearch:
                        textToLog = "Failed to find IP using automated network search. Is the network blocking invalid destinations? Exception: {0}";
                        break;
                    case EntryType.UsingIpFromNetworkInterfacesList:
                        textToLog = "Using IP {0}, located by searching through all the computer network interfaces";
                        break;
                    case EntryType.FailedToFindIpUsingNetworkInterface:
                        textToLog = "Failed to find IP using the computer's network interfaces. Unable to find a valid LAN ip to communicate. Exception: {0}";
                        break;
                    case EntryType.FailedToFindSubnetMask:
                        textToLog = "Failed to find subnet mask for ip address {0}";
                        break;
                    case EntryType.CalculatedSubnetMaskFromAddress:
                        textToLog = "Successfully calculated subnet mask {0} from IP address";
                        break;
                    case EntryType.CalculatedBroadcastIPFromSubnet:
                        textToLog = "Successfully calculated broadcast ip {0} from subnet mask";
                        break;
                    case EntryType.CreatedSelfIdentifierForMessageUse:
                        textToLog = "Self ServerIdentifier is: {0}";
                        break;
                    case EntryType.MobileServerIdentifierFoundInDeviceConfigList:
                        textToLog = "Valid mobile ServerIdentifier found in device config list: {0}";
                        break;
                    case EntryType.ValidatedNewServerIdentifier:
                        textToLog = "New valid ServerIdentifier received: {0}";
                        break;
                    case EntryType.FailedToValidateNewServerIdentifier:
                        textToLog = "New invalid ServerIdentifier received: {0}";
                        break;
                    case EntryType.NewTerminalCloneFound:
                        textToLog = "Found a new terminal clone: {0}";
                        break;
                    case EntryType.SelectedTCPPortIsAvailable:
                        textToLog = "TCP port {0} is available for use";
                        break;
                    case EntryType.SelectedTCPPortIsNotAvailable:
                        textToLog = "TCP port {0} is not available for use";
                        break;
                    case EntryType.SelectedUDPPortIsAvailable:
                        textToLog = "UDP port {0} is available for use";
                        break;
                    case EntryType.SelectedUDPPortIsNotAvailable:
                        textToLog = "UDP port {0} is not available for use";
                        break;
                    case EntryType.StartedListeningForOfflineDevicesWithAuthCode:
                        textToLog = "Started listening for offline devices using auth code {0}";
                        break;
                    case EntryType.StoppedListeningForOfflineDevicesWithAuthCode:
                        textToLog = "Stopped listening for offline devices using auth code {0}";
                        break;
                    case EntryType.StartingSmartConnectUDPServiceForCurrentTerminal:
                        textToLog = "Started smart connect UDP service current terminal ( {0} )";
                        break;
                    case EntryType.StartingSmartConnectUDPServiceForOtherTerminal:
                        textToLog = "Asked server identifier {0} to start smart connect UDP service";
                        break;
                    case EntryType.SmartConnectServiceStatusAfterDeviceReceived:
                        // The detail fills the sentence's middle, for example "True" gives
                        // "SmartConnect service running is True after ...".
                        textToLog = "(Online) SmartConnect service running is {0} after receiving device authentication";
                        break;
                    case EntryType.ReceivedValidDeviceAuthentication:
                        textToLog = "Valid device authentication received. Data: {0}";
                        break;
                    case EntryType.ReceivedSmartReconnectObject:
                        textToLog = "Received smart reconnect object with data: {0}";
                        break;
                    case EntryType.ReceivedOnlineDeviceAuthenticationRequest:
                        textToLog = "Received online device authentication request with data: {0}";
                        break;
                    case EntryType.ReceivedOfflineDeviceAuthenticationRequest:
                        textToLog = "Received offline device authentication request with data: {0}";
                        break;
                    case EntryType.ReceivedOldResyncInfo:
                        // The whole explanation is written into the log with every entry of this
                        // type, not just the received data.
                        textToLog = "Received old resync data: {0} Ignore previous reconnect info. Possible explanation: If a device sent a token through the DeviceAuthenticationManager, then it clearly doesn't need to resync. This can happen if a computer changes its IP adresss, and then goes back to the old one before all devices have resynced! So cool!";
                        break;
                    case EntryType.ReceivedDataThroughBroadcastService:
                        textToLog = "Received message through broadcast server with data: {0}";
                        break;
                    case EntryType.BroadcastServiceThrownException:
                        textToLog = "Broadcast service threw exception: {0}";
                        break;
                    case EntryType.DirectMessageReceived:
                        // The embedded newline puts the payload on its own line, so one entry
                        // spans several lines of the file.
                        textToLog = "TCP Server received a message with the following data:\n {0}";
                        break;
                    case EntryType.TCPServiceThrownException:
                        textToLog = "TCP service threw exception: {0}";
                        break;
                    case EntryType.TCPServiceIsShuttingDown:
                        // Logged when the service stops; the detail follows the colon after the
                        // restart notice.
                        textToLog = "TCP service has shutdown and is going to restart: {0}";
                        break;
                    case EntryType.UDPClientMessageBroadcast:
                        textToLog = "UDP client is broadcasting a message with the following data:\n {0}";
                        break;
                    case EntryType.TCPClientSendingMessage:
                        textToLog = "TCP Client is sending a message with the following data:\n {0}";
                        break;
                    case EntryType.OrdersMessageReceived:
                        textToLog = "Orders server received a message with the following data:\n {0}";
                        break;
                    case EntryType.OrdersResponseSent:
                        textToLog = "Orders server is sending a message with the following data:\n {0}";
                        break;
                }

                lock (logLock)
                {
                    // The template sits inside the format string, so {0} receives logText and {1}
                    // receives the timestamp placed first. For example, LogAddedServerToList with
                    // "srv1" writes "yyyy-MM-dd HH:mm:ss - Adding server srv1 to server list" and
                    // a newline. Braces inside logText are safe because it is an argument, not
                    // part of the format. PathLog is joined with no separator added, so it must
                    // end with one, and AppendAllText creates the file when it is missing.
                    File.AppendAllText( Constant.PathLog + "network.log", string.Format("{1} - " + textToLog + "\n", logText,DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));

                }
            }
        }
    }
}
