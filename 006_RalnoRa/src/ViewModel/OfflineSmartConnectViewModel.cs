using System;
using RalnoRa.Business;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// Waits for a device to connect offline (the smart connections screen's "offline" option, as
    /// the POS's offline smart connect window does): the code to type on the device is shown while
    /// the terminal listens, and the screen is told when the device has authenticated.
    /// </summary>
    public class OfflineSmartConnectViewModel : BindableBase
    {
        private readonly SmartConnectManager _manager = new SmartConnectManager();

        public event Action OfflineConnectionReceived;

        /// <summary>The code to type on the device, upper-cased.</summary>
        public string AuthCode { get; private set; }

        /// <summary>
        /// Starts listening; a failure is logged and shown, and the screen stays open with no code
        /// so it can be cancelled.
        /// </summary>
        public void StartListeningForOfflineDevices()
        {
            SmartConnectManager.OfflineDeviceAuthenticated += OfflineDeviceAuthenticated;
            try
            {
                AuthCode = _manager.ListenForOfflineDevice().ToUpper();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "Smart Connect", Language.Translate(20540));
            }
            RaisePropertyChanged("AuthCode");
        }

        /// <summary>Stops listening (the manager's event is static: the handler is removed too).</summary>
        public void StopConnection()
        {
            SmartConnectManager.OfflineDeviceAuthenticated -= OfflineDeviceAuthenticated;
            _manager.StopListeningForOfflineDevice();
        }

        private void OfflineDeviceAuthenticated()
        {
            OfflineConnectionReceived?.Invoke();
        }
    }
}
