namespace RalnoRa.Entities.DeviceAuth
{
    /// <summary>
    /// The mobile device a print job goes back to: the device, its credential and the licence
    /// token it connected with.
    /// </summary>
    public class MobileDevicePrintJobDeviceData
    {
        public string DeviceId { get; set; }

        public string CredentialId { get; set; }

        public string Token { get; set; }
    }
}
