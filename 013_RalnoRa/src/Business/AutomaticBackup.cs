using System;
using System.IO;
using System.Net;
using MySqlConnector;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// The scheduled backup: dumps the database into the configured folder and, when set, sends the
    /// dump to the FTP server as well.
    /// </summary>
    public class AutomaticBackup : ScheduledTask
    {
        public AutomaticBackup() : this(new BackupTaskSettings())
        {
        }

        public AutomaticBackup(IConfig settings) : base(settings)
        {
        }

        public override Guid TaskSchedulerId
        {
            get { return TaskSchedulerBackup.SchedulerId; }
        }

        private BackupTaskSettings BackupSettings
        {
            get { return Settings as BackupTaskSettings; }
        }

        public override FunctionResponse Execute(DateTime executionContextDate)
        {
            FunctionResponse response = new FunctionResponse { Success = true };
            BackupTaskSettings settings = BackupSettings;
            if (settings == null || string.IsNullOrEmpty(settings.Path))
            {
                response.AppendError("Backup folder not set.");
                return response;
            }

            try
            {
                Directory.CreateDirectory(settings.Path);
                string file = Path.Combine(settings.Path, $"{IniFile.DbName}_{executionContextDate:yyyyMMddHHmmss}.sql");
                using (MySqlConnection connection = new MySqlConnection($"server={IniFile.DbServer};user={IniFile.DbUser};port={IniFile.DbPort};pwd={IniFile.DbPassword};database={IniFile.DbName};convertzerodatetime=true;"))
                using (MySqlCommand command = new MySqlCommand())
                using (MySqlBackup backup = new MySqlBackup(command))
                {
                    command.Connection = connection;
                    connection.Open();
                    backup.ExportToFile(file);
                }

                if (settings.UseFTP)
                {
                    Upload(settings, file);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);
                response.AppendError(ex.Message);
            }

            return response;
        }

        private static void Upload(BackupTaskSettings settings, string file)
        {
            string url = settings.Port == 21 ? $"{settings.Server}/{settings.DestinationPath}" : $"{settings.Server}:{settings.Port}/{settings.DestinationPath}";
            if (!url.StartsWith("ftp://"))
            {
                url = "ftp://" + url;
            }

            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url.TrimEnd('/') + "/" + Path.GetFileName(file));
            request.Method = WebRequestMethods.Ftp.UploadFile;
            request.EnableSsl = settings.UseSSL;
            request.Credentials = new NetworkCredential(settings.UserName, settings.Password);
            using (Stream target = request.GetRequestStream())
            using (FileStream source = File.OpenRead(file))
            {
                source.CopyTo(target);
            }

            using (request.GetResponse())
            {
            }
        }

        public override ScheduledTask Clone()
        {
            BackupTaskSettings copy = new BackupTaskSettings();
            if (BackupSettings != null)
            {
                copy.Deserialize(BackupSettings.Serialize());
            }

            return new AutomaticBackup(copy)
            {
                Id = Id,
                Description = Description,
                Frequency = Frequency,
                StartTime = StartTime,
                EndDate = EndDate,
                DaysOfWeek = DaysOfWeek,
                DaysOfMonth = DaysOfMonth,
                Months = Months,
                MinutesInterval = MinutesInterval,
                Active = Active,
                RecoveryOption = RecoveryOption,
                NotifyOption = NotifyOption,
                Status = Status,
                IsEnabledToNotifyByEmail = IsEnabledToNotifyByEmail,
                EmailToNotify = EmailToNotify,
                ConfiguredEmailId = ConfiguredEmailId,
                IsEnabledToNotifyBySMS = IsEnabledToNotifyBySMS,
                PhoneNumberToNotify = PhoneNumberToNotify
            };
        }
    }
}
