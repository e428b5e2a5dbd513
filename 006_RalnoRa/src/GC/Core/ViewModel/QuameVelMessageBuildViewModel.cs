using System.Collections.Generic;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Second step of a bulk SMS campaign: the column with the phone numbers and the message,
    /// where the file's columns are inserted as [Column] variables.
    /// </summary>
    public class QuameVelMessageBuildViewModel : BindableBase
    {
        private string _selectedVariable;

        public QuameVelMessageBuildViewModel(SmsImportSettings importSettings)
        {
            ImportSettings = importSettings;
        }

        public SmsImportSettings ImportSettings { get; private set; }

        /// <summary>
        /// The file's columns: the choices for the phone column and the variables.
        /// </summary>
        public List<string> Variables => ImportSettings.Columns;

        public string SelectedVariable
        {
            get { return _selectedVariable; }
            set { SetProperty(ref _selectedVariable, value, nameof(SelectedVariable)); }
        }

        public string PhoneColumn
        {
            get { return ImportSettings.PhoneColumn; }
            set { ImportSettings.PhoneColumn = value; RaisePropertyChanged(nameof(PhoneColumn)); }
        }

        public string Message
        {
            get { return ImportSettings.Message; }
            set { ImportSettings.Message = value; RaisePropertyChanged(nameof(Message)); }
        }

        /// <summary>
        /// Appends the selected column as a variable to the message.
        /// </summary>
        public void AddVar()
        {
            if (!string.IsNullOrEmpty(SelectedVariable))
                Message += "[" + SelectedVariable + "]";
        }

        /// <summary>
        /// The message as the file's first row gives it.
        /// </summary>
        public string GetMessagePreview()
        {
            return ImportSettings.Data.Rows.Count > 0 ? ImportSettings.GetMessage(ImportSettings.Data.Rows[0]) : Message;
        }

        /// <summary>
        /// False, with a message, while no phone column or no message is given.
        /// </summary>
        public bool Apply()
        {
            if (string.IsNullOrEmpty(PhoneColumn) || !Variables.Contains(PhoneColumn))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "XD SMS", "Escolha a coluna dos números de telefone.");
                return false;
            }
            if (string.IsNullOrWhiteSpace(Message))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "XD SMS", "Escreva a mensagem.");
                return false;
            }
            return true;
        }
    }
}
