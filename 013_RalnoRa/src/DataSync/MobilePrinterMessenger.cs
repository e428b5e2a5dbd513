/*
 * Sends a print job to the mobile printers tied to a device's license. OnCreate packs the text
 * content, the device and credential ids and the document type into a MobilePrintJob, then wraps
 * it as a Create SyncMessage. It then looks up servers by the device token and sends the
 * deliverable to each server whose DeviceType is "Mobile Printer".
 */
using System;
using System.Text;
using System.Collections.ObjectModel;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Entities.DeviceAuth;
using System.Web;
using RalnoRa.Utils;

namespace RalnoRa.DataSync
{
    public static class MobilePrinterMessenger
    {
        public static void OnCreate(StringBuilder content, MobileDevicePrintJobDeviceData deviceData, PrintJobDocumentType printJobDocumentType)
        {
            Console.WriteLine("DataSync Ini:MobilePrinterMessenger: OnCreate");

            // Without device data there is no token to look up servers by, so the job is dropped
            // with nothing logged beyond the entry line.
            if (deviceData == null)
            {
                return;
            }

            try 
            {
                // A null content throws here inside the try and is only written to the console.
                var mobilePrintJob = new MobilePrintJob()
                {
                    Content = content.ToString(),
                    DeviceId = deviceData.DeviceId, CredentialsId = deviceData.CredentialId,
                    DocumentType = (int)printJobDocumentType
                };
                var syncMessage = new SyncMessage
                {
                    Object = mobilePrintJob,
                    ObjectType = mobilePrintJob.GetType(),
                    Operation = SyncMessage.OperationType.Create
                };
                SendMessage(syncMessage.MakeDeliverable(), deviceData.Token);
            }
            catch (System.Exception e)
            {
                Console.WriteLine("DataSync Ini:MobilePrinterMessenger: OnCreate" + e.Message);
            }
        }

        private static void SendMessage(ServerIdentifier identifier, DeliverableMessage message)
        {
            RalnoRa.Utils.DataSync.DefaultClient.SendIndividualMessage(identifier, message, false);
        }

        /// <summary>
        /// Narrows the available servers to those matching the license token before the device type
        /// filter runs.
        /// </summary>
        private static void SendMessage(DeliverableMessage deliv, string token)
        {
            SendMessage(deliv, NetworkSyncUtils.Connection.GetCopyOfAvailableServerListForLicenseIdentification(token));
        }

        private static void SendMessage(DeliverableMessage deliv, ObservableCollection<ServerIdentifier> servers)
        {
            foreach (var server in servers)
            {
                if (server.DeviceType == "Mobile Printer")
                {
                    SendMessage(server, deliv);
                }
            }
        }
    }
}
