using System;
using Newtonsoft.Json;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>
    /// Settings of the automatic backup task: the folder the backup is written to and, optionally,
    /// the FTP server it is also sent to.
    /// </summary>
    public class BackupTaskSettings : IConfig
    {
        public string Path { get; set; }

        public bool UseFTP { get; set; }

        public string Server { get; set; }

        public int Port { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string DestinationPath { get; set; }

        public bool UseSSL { get; set; }

        [JsonIgnore]
        public string Id
        {
            get { return typeof(BackupTaskSettings).Name; }
        }

        [JsonIgnore]
        public string SecondaryId
        {
            get { return string.Empty; }
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            BackupTaskSettings o;
            try
            {
                o = JsonConvert.DeserializeObject<BackupTaskSettings>(objectString);
            }
            catch (Exception)
            {
                return false;
            }

            if (o == null)
            {
                return false;
            }

            Path = o.Path;
            UseFTP = o.UseFTP;
            Server = o.Server;
            Port = o.Port;
            UserName = o.UserName;
            Password = o.Password;
            DestinationPath = o.DestinationPath;
            UseSSL = o.UseSSL;
            return true;
        }
    }
}
