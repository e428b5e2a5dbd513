using Newtonsoft.Json;
using RalnoRa.Entities;

namespace RalnoRa.Model
{
    /// <summary>
    /// Settings of the scheduled SAF-T export (SendSaftTask, form of TaskScheduleSAFT): the folder
    /// the files go to, the applications whose documents are exported (Portugal) and what is done
    /// with the files (e-mailed, submitted to the tax authority, uploaded to XD Cloud).
    /// </summary>
    public class SendSaftSettings : IConfig
    {
        public string Id => "SendSaftSettings";

        public string SecondaryId => string.Empty;

        public string Directory { get; set; }

        public bool XDGc { get; set; }

        public bool XDPos { get; set; }

        public bool XDRetail { get; set; }

        public bool XDRest { get; set; }

        public bool IsCloudExportEnabled { get; set; }

        public bool IsSendByEmailEnabled { get; set; }

        public bool IsSubmissionEnabled { get; set; }

        public bool Deserialize(string objectString)
        {
            try
            {
                JsonConvert.PopulateObject(objectString, this);
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
