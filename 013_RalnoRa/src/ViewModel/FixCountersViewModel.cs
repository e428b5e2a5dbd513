using System;
using RalnoRa.Business;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The repair of the document counters, unlocked by support: the terminal shows an execution
    /// code (ExecutionCode, made here) next to the company's tax number; support answers with the
    /// response code worked out from both (FixCountersManager.GenerateCryptoString); when the
    /// response typed in (ResponseCode) matches, every counter is set back to the highest number
    /// its documents carry (FixCountersManager.RunScripts).
    /// </summary>
    public class FixCountersViewModel : BindableBase
    {
        private readonly FixCountersManager _manager = new FixCountersManager();
        private string _executionCode;
        private string _responseCode;

        /// <summary>
        /// owner is the screen the view model serves (kept for the caller, not used here).
        /// </summary>
        public FixCountersViewModel(object owner)
        {
            Owner = owner;
        }

        public object Owner { get; }

        public string ExecutionCode
        {
            get { return _executionCode; }
            set { SetProperty(ref _executionCode, value, nameof(ExecutionCode)); }
        }

        public string ResponseCode
        {
            get { return _responseCode; }
            set { SetProperty(ref _responseCode, value, nameof(ResponseCode)); }
        }

        /// <summary>
        /// The value the response is worked out from besides the execution code: the company's tax
        /// number from the licence.
        /// </summary>
        public string UniqueCode => SolroMex.ClientVat ?? string.Empty;

        /// <summary>A new execution code (five letters or digits).</summary>
        public void GenerateCode()
        {
            ExecutionCode = _manager.GenerateRandomString();
        }

        /// <summary>
        /// The response typed in is the one support works out for this execution code and tax
        /// number (a tax number shorter than six characters cannot give one).
        /// </summary>
        public bool IsResponseValid()
        {
            if (string.IsNullOrEmpty(ExecutionCode) || string.IsNullOrEmpty(ResponseCode) || UniqueCode.Length < 6 || ExecutionCode.Length < 5)
            {
                return false;
            }

            return _manager.Validate(UniqueCode, ExecutionCode, ResponseCode);
        }

        /// <summary>
        /// Repairs the counters when the response is valid and tells the operator how it went;
        /// false when the response was refused or the repair failed.
        /// </summary>
        public bool ValidateResponseAndExecute()
        {
            if (!IsResponseValid())
            {
                MessageDispatcher.Show("Código de resposta inválido.", Constant.ApplicationName, MessageButton.OK, MessageImage.Warning);
                return false;
            }

            try
            {
                _manager.RunScripts();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.Show("Não foi possível corrigir os contadores: " + ex.Message, Constant.ApplicationName, MessageButton.OK, MessageImage.Error);
                return false;
            }

            MessageDispatcher.Show("Contadores corrigidos.", Constant.ApplicationName, MessageButton.OK, MessageImage.Information);
            return true;
        }
    }
}
