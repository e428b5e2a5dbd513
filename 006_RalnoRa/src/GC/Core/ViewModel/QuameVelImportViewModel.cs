using System;
using System.Data;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// First step of a bulk SMS campaign: reads the chosen CSV file (';' or ',' separated, the
    /// first line naming the columns) into the import settings.
    /// </summary>
    public class QuameVelImportViewModel : BindableBase
    {
        private string _filePath;

        public string FilePath
        {
            get { return _filePath; }
            set { SetProperty(ref _filePath, value, nameof(FilePath)); }
        }

        public SmsImportSettings Settings { get; private set; }

        /// <summary>
        /// False, with a message, when no file is chosen, it cannot be read or it has no rows.
        /// </summary>
        public bool Apply()
        {
            if (string.IsNullOrEmpty(FilePath) || !File.Exists(FilePath))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "XD SMS", "Ficheiro não encontrado: " + FilePath);
                return false;
            }

            DataTable data = new DataTable();
            try
            {
                var config = new CsvConfiguration(CultureInfo.InvariantCulture) { DetectDelimiter = true, DetectDelimiterValues = new[] { ";", "," } };
                using (var reader = new StreamReader(FilePath))
                using (var csv = new CsvReader(reader, config))
                using (var dataReader = new CsvDataReader(csv))
                    data.Load(dataReader);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, "XD SMS", ex.Message);
                return false;
            }

            if (data.Rows.Count == 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "XD SMS", "O ficheiro não tem linhas: " + FilePath);
                return false;
            }

            Settings = new SmsImportSettings { FilePath = FilePath, Data = data };
            return true;
        }
    }
}
